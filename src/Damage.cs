using UnityEngine;

/// <summary>
/// Lets other objects hurt this enemy: ReceiveDamage leaves the amount here and raises hit, and the
/// enemy's own script takes the damage on its next Update and clears the flag. ignoreShield marks
/// damage that gets past a shield; hitWithShot and contactPoint describe a hit by a shot.
/// </summary>
public class Damage : MonoBehaviour
{
	public bool hit;
	public int dmgValue;
	public bool ignoreShield;
	public bool hitWithShot;
	public Vector3 contactPoint;

	public void ReceiveDamage(int dmg, bool ignoreShield = true)
	{
		dmgValue = dmg;
		this.ignoreShield = ignoreShield;
		hit = true;
	}
}
