using UnityEngine;

/// <summary>
/// The pause button; isPaused is set while the game is paused.
/// </summary>
public class pauseButton : MonoBehaviour
{
	public static bool isPaused;
}
