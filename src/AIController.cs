using UnityEngine;

/// <summary>
/// A walking character's pace: AIPathing moves at its own speed times this factor, so lowering it
/// slows the walk.
/// </summary>
public class AIController : MonoBehaviour
{
	public float speed = 1f;
}
