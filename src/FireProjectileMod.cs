using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;

/// <summary>
/// Fires an enemy's projectiles from the pool. SetupTargets aims the next shots along a heading,
/// numbered as AIPathing numbers them; without one they go at the player. Fire sends out volley
/// shots volleyInterval apart and clears isFiring after the last. Each shot flies for lifeTime
/// seconds and counts in the scene's ProjBoss while out.
/// </summary>
public class FireProjectileMod : MonoBehaviour
{
	public Transform projectile;
	public float projectileSpeed = 4f;
	public float lifeTime = 3f;
	public int volley = 1;
	public float volleyInterval = 0.25f;
	public bool isFiring;

	private int heading;

	public void SetupTargets(int direction)
	{
		heading = Mathf.Abs(direction);
	}

	public void Fire()
	{
		isFiring = true;
		Timing.RunCoroutine(FireVolley(), gameObject.GetInstanceID());
	}

	IEnumerator<float> FireVolley()
	{
		for (int i = 0; i < volley; i++)
		{
			if (i > 0)
				yield return Timing.WaitForSeconds(volleyInterval);
			Timing.RunCoroutine(Fly(Aim()));
		}
		isFiring = false;
	}

	/// <summary>
	/// Runs untagged, so the shot lives on when its caster's coroutines are killed.
	/// </summary>
	IEnumerator<float> Fly(Vector2 dir)
	{
		EnemySounds sounds = GetComponent<EnemySounds>();
		if (sounds != null)
			MasterAudio.PlaySound3DAtTransformAndForget(sounds.fireProjSound, transform);
		ProjBoss projBoss = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<ProjBoss>();
		Transform shot = PoolBoss.SpawnInPool(projectile, transform.position, Quaternion.identity);
		Rigidbody2D rb = shot.GetComponent<Rigidbody2D>();
		rb.velocity = dir * projectileSpeed;
		if (projBoss != null)
			projBoss.activeProjectiles++;
		yield return Timing.WaitForSeconds(lifeTime);
		if (projBoss != null)
			projBoss.activeProjectiles--;
		PoolBoss.Despawn(shot);
	}

	Vector2 Aim()
	{
		switch (heading)
		{
			case 9: return Vector2.up;
			case 8: return new Vector2(1, 1).normalized;
			case 7: return Vector2.right;
			case 6: return new Vector2(1, -1).normalized;
			case 5: return -Vector2.up;
			case 4: return new Vector2(-1, -1).normalized;
			case 3: case 2: return -Vector2.right;
			case 1: return new Vector2(-1, 1).normalized;
		}
		Vector2 toPlayer = GameObject.FindGameObjectWithTag("Player").transform.position - transform.position;
		return toPlayer.normalized;
	}
}
