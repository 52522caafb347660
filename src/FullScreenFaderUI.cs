using UnityEngine;

/// <summary>
/// The full-screen cover behind a menu's panel: its fade in and fade out tweens.
/// </summary>
public class FullScreenFaderUI : MonoBehaviour
{
	public dfTweenFloat inTween;
	public dfTweenFloat outTween;
}
