using UnityEngine;

/// <summary>
/// The ability menu's UI player's trigger, told which demo runs: in the dash demo an enemy it
/// reaches is cut down (in the others the demo's own shield, bolt or shot deals with it).
/// </summary>
public class UIBlockTrigger : MonoBehaviour
{
	public demoState dState;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (dState == demoState.dash && other.GetComponent<HealthScript>() != null)
		{
			other.GetComponent<HealthScript>().Damage(5);
		}
	}
}
