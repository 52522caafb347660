using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;

/// <summary>
/// The boss knight: builds its state tables on Awake. Each pool spawn resets its look and health,
/// marks the spawn done (the final level's intro waits for that) and, once
/// the player has control, sets it pursuing. In endless mode it enters the boss count that its die
/// state takes it out of again.
/// </summary>
public class BossKnight : Enemy
{
	public HealthMod healthMod;
	public AttackMod attackMod;
	public TargetMod targetMod;
	public LineOfSightMod losMod;
	public PathFindMod pathFindMod;
	public MoveToTargetMod moveToTargetMod;
	public AttackableMod attackableMod;
	public AILogic logic;

	public BossKnightPatrolState patrolState;
	public BossKnightAttackState attackState;
	public BossKnightPursueState pursueState;
	public BossKnightSearchState searchState;
	public BossKnightDieState dieState;
	public BossKnightGotHitState gotHitState;

	[HideInInspector]
	public AITransitionTable stateTransitionTable;
	public AITransitionTable aiEventTransitionTable;

	public SpriteRenderer sr;
	public GameObject shadow;
	public CircleCollider2D colCir2d;
	public CircleCollider2D trigCir2d;
	public Transform spawnFX;
	public UIindicator pointer;
	public bool spawnDone;

	internal EnemySounds sounds;
	PlayerControl pc;
	EndlessSpawner endSpawner;

	void Awake()
	{
		sounds = GetComponent<EnemySounds>();
		SetupNormalStates();
		SetupEventStates();
	}

	void OnDespawned()
	{
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}

	void OnSpawned()
	{
		if (AppOptions.endless)
		{
			// BossKnightDieState removes this same value, 2.
			endSpawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EndlessSpawner>();
			endSpawner.bossCount++;
			endSpawner.bossSpawns.Add(2);
			endSpawner.PlayBossSoundtrack();
		}
		spawnDone = false;
		healthMod.currentHealth = healthMod.maxHealth;
		sr.enabled = true;
		sr.color = Color.white;
		shadow.SetActive(true);
		colCir2d.enabled = true;
		trigCir2d.enabled = true;

		pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();

		MasterAudio.PlaySound3DAtTransformAndForget(sounds.spawnSound, transform);
		PoolBoss.SpawnInPool(spawnFX, transform.position, Quaternion.identity);
		Timing.RunCoroutine(Engage().CancelWith(gameObject), gameObject.GetInstanceID());
	}

	IEnumerator<float> Engage()
	{
		spawnDone = true;
		while (!pc.controlsEnabled)
		{
			yield return Timing.WaitForOneFrame;
		}
		if (pointer != null)
			pointer.enablePointer = true;
		logic.SwitchToState(pursueState.stateID);
	}

	void SetupNormalStates()
	{
		stateTransitionTable = new AITransitionTable();
		stateTransitionTable.AddState(patrolState.stateID, patrolState);
		stateTransitionTable.AddState(attackState.stateID, attackState);
		stateTransitionTable.AddState(pursueState.stateID, pursueState);
		stateTransitionTable.AddState(searchState.stateID, searchState);
		stateTransitionTable.AddState(dieState.stateID, dieState);
		stateTransitionTable.AddState(gotHitState.stateID, gotHitState);

		logic.dieState = dieState;
		logic.stateTransitionTable = stateTransitionTable;
	}

	/// <summary>
	/// A hit interrupts any state through the got-hit event.
	/// </summary>
	void SetupEventStates()
	{
		aiEventTransitionTable = new AITransitionTable();
		aiEventTransitionTable.AddState((int)AILogic.AIComponentState.Hit, gotHitState);
		logic.eventTransitionTable = aiEventTransitionTable;
	}
}
