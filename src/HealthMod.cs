using UnityEngine;

/// <summary>
/// An AI character's health: damage lowers currentHealth, and the character is alive while it is
/// above zero. It starts at maxHealth, and again each time it comes out of the pool.
/// </summary>
public class HealthMod : MonoBehaviour
{
	public float maxHealth = 1f;
	public float currentHealth;

	public bool Alive
	{
		get { return currentHealth > 0f; }
	}

	void Awake()
	{
		currentHealth = maxHealth;
	}

	void OnSpawned()
	{
		currentHealth = maxHealth;
	}

	/// <summary>
	/// The attacker is named by callers that have one; the damage is the same either way.
	/// </summary>
	public void RegisterDamage(float damage, Transform attacker = null)
	{
		currentHealth -= damage;
	}
}
