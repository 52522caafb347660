using UnityEngine;
using System.Collections.Generic;
using MEC;
using DG.Tweening;
using DarkTonic.MasterAudio;

/// <summary>
/// Death state for the ghost: stops its flight, plays its effect and sound, reports the kill (4,
/// the ghost's number) and returns it to the pool; menu ghosts skip the death spawn.
/// </summary>
public class GhostDieState : MonoBehaviour, AIState
{
	public Ghost owner;
	public Transform deathFX;
	public SpriteRenderer sr;
	public DeathSpawn ds;

	private GameEvents events;
	private HitByAbility hitAbility;
	private EnemySounds sounds;

	public int stateID
	{
		get { return (int)Ghost.AIStates.Death; }
	}

	void Awake()
	{
		sounds = GetComponent<EnemySounds>();
		hitAbility = GetComponent<HitByAbility>();
		events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
	}

	public void Enter()
	{
		// Stops the attack state's loops, which share this instance ID.
		Timing.KillCoroutines(gameObject.GetInstanceID());
		PoolBoss.SpawnInPool(deathFX, transform.position, Quaternion.identity);
		Timing.RunCoroutine(PlayOnce());
	}

	public void Execute()
	{
	}

	public void Exit()
	{
	}

	IEnumerator<float> PlayOnce()
	{
		MasterAudio.PlaySoundAndForget(sounds.deathSound);
		events.MonsterScorePop(4, transform.position);
		sr.DOFade(0, 0.3f);
		yield return Timing.WaitForSeconds(1f);
		sr.color = Color.white;
		events.MonsterKill(4, transform);
		if (hitAbility.hitByAbility || PlayerControl.isDashing)
			events.AbilityKill();
		if (!owner.menuMonster)
			ds.OnDeath();
		PoolBoss.Despawn(transform);
	}
}
