using UnityEngine;

/// <summary>
/// The sword's numbers, read by what it hits: damage rolled between minDamage and maxDamage, stun
/// time, hit effect, orbit radius (and the radius under a reach potion), default spin speed, and
/// the weapon's special ability number.
/// </summary>
public class WeaponStats : MonoBehaviour
{
	public int minDamage = 1;
	public int maxDamage = 1;
	public float stunDuration = 0.5f;
	public Transform hitEffect;
	public bool sizeUpEffect;
	public float radius;
	public float reachOffset;
	public float defaultSpin;
	public int specialAbility;

	/// <summary>
	/// Both bounds can be rolled.
	/// </summary>
	public int Damage()
	{
		return Random.Range(minDamage, maxDamage + 1);
	}
}
