using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;

/// <summary>
/// Melee knight: builds its state tables on Awake and resets its look and state when taken from
/// the pool. uiVersion knights (menus) stay silent, patrol, and skip the death spawn.
/// </summary>
public class Knight : Enemy
{
    public HealthMod healthMod;
    public AttackMod attackMod;
    public TargetMod targetMod;
    public LineOfSightMod losMod;
    public PathFindMod pathFindMod;
    public AttackableMod attackableMod;
    public AILogic logic;

    public KnightAttackState attackState;
    public KnightSearchState searchState;
    public KnightPatrolState patrolState;
    public KnightPursueState pursueState;
    public KnightDieState dieState;
    public KnightGotHitState gotHitState;

    [HideInInspector]
    public AITransitionTable stateTransitionTable;

    public AITransitionTable aiEventTransitionTable;

    public SpriteRenderer sr;
    public Animator anim;
    public CircleCollider2D cir2d;
    public GameObject shadow;
    public AIPathing aiPath;
    public Transform spawnFX;

    public bool uiVersion;

    internal bool playerDead;

    internal EnemySounds sounds;

    private GameplayManager gm;

    void Awake()
    {
        sounds = GetComponent<EnemySounds>();
        SetupNormalStates();
        SetupEventStates();
    }

    void OnEnable()
    {
        GameEvents.playerDead += HandlePlayerDeath;
    }

    void OnDisable()
    {
        GameEvents.playerDead -= HandlePlayerDeath;
    }

    void OnDespawned()
    {
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    public void HandlePlayerDeath()
    {
        playerDead = true;
    }

    void OnSpawned()
    {
        if (!uiVersion)
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.spawnSound, transform);
        gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
        // A player death before this spawn was missed by the event.
        playerDead = gm.playerDead;

        // Restores what the death sequence hid, faded and shrank.
        anim.ResetTrigger("Hit");
        transform.localScale = Vector3.one;
        sr.enabled = true;
        sr.color = Color.white;
        shadow.SetActive(true);
        cir2d.enabled = true;
        aiPath.CallRotate(Vector3.zero);

        PoolBoss.SpawnInPool(spawnFX, transform.position, Quaternion.identity);

        logic.SwitchToState(uiVersion ? patrolState.stateID : pursueState.stateID);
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
        aiEventTransitionTable.AddState(eStateID.GOTHIT, gotHitState);
        logic.eventTransitionTable = aiEventTransitionTable;
    }
}
