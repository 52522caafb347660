using UnityEngine;

/// <summary>
/// The ghost: builds its state table on Awake (it has no event table: its attack state handles
/// its own hits), and on each pool spawn (for a menu ghost, on enable) restores its health and
/// flies its attack pattern.
/// </summary>
public class Ghost : Enemy
{
	public enum AIStates
	{
		Attack = 2,
		Death = 5
	}

	public DamageMod damageMod;
	public HealthMod healthMod;
	public HealthMod healthscript;
	public AILogic logic;
	public bool menuMonster;

	public GhostAttackState attackState;
	public GhostDieState dieState;

	[HideInInspector]
	public AITransitionTable stateTransitionTable;

	void Awake()
	{
		stateTransitionTable = new AITransitionTable();
		stateTransitionTable.AddState((int)AIStates.Attack, attackState);
		stateTransitionTable.AddState((int)AIStates.Death, dieState);
		logic.dieState = dieState;
		logic.stateTransitionTable = stateTransitionTable;
	}

	void OnEnable()
	{
		// Menu ghosts get no spawn call.
		if (menuMonster)
			OnSpawned();
	}

	void OnSpawned()
	{
		healthMod.currentHealth = healthMod.maxHealth;
		logic.SwitchToState((int)AIStates.Attack);
	}
}
