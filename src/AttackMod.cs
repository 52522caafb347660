using UnityEngine;

/// <summary>
/// An enemy's attack: it attacks once its target is nearer than attackModeDistance (in the units
/// of TargetMod.Distance), and its blow deals damage.
/// </summary>
public class AttackMod : MonoBehaviour
{
	public float attackModeDistance = 4f;
	public float damage = 1f;
}
