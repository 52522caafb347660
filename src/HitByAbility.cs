using UnityEngine;

/// <summary>
/// Whether the last hit on this enemy came from the player's special ability, so its kill can be
/// counted as an ability kill.
/// </summary>
public class HitByAbility : MonoBehaviour
{
	public bool hitByAbility;
}
