using UnityEngine;

/// <summary>
/// Fires one animator trigger on request (the player's end-of-game pose).
/// </summary>
public class AnimTrigger : MonoBehaviour
{
	public Animator anim;
	public string triggerName = "Trigger";

	public void TriggerAnim()
	{
		anim.SetTrigger(triggerName);
	}
}
