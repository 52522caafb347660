using UnityEngine;

/// <summary>
/// What a dead enemy or broken object leaves behind: with dropChance percent, one of drops, picked
/// at random, spawned from its pool where this object stands.
/// </summary>
public class DeathSpawn : MonoBehaviour
{
	public Transform[] drops;
	public int dropChance = 100;

	public void OnDeath()
	{
		if (drops == null || drops.Length == 0 || Random.Range(0, 100) >= dropChance)
		{
			return;
		}
		PoolBoss.SpawnInPool(drops[Random.Range(0, drops.Length)], transform.position, Quaternion.identity);
	}
}
