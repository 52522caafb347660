/*
 * Wires up the ranged knight's state machine and resets it on each spawn. Awake builds the normal
 * transition table from the seven state components, builds a separate event table holding only the
 * got-hit state under eStateID, hands both to AILogic and switches to PURSUE. Static game events
 * set the player-dead flag and rerun the spawn setup. OnSpawned restores visuals, picks a palette
 * from max health and starts in PURSUE, or in PATROL for a menu monster.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;

public class KnightRanged : Enemy
{

    public HealthMod healthMod;
    public AttackMod attackMod;
    public TargetMod targetMod;
    public LineOfSightMod losMod;
    public PathFindMod pathFindMod;
    public AILogic logic;

    public KnightRangedAttackState attackState;
    public KnightRangedSearchState searchState;
    public KnightRangedPatrolState patrolState;
    public KnightRangedPursueState pursueState;
    public KnightRangedDieState dieState;
    public KnightRangedGotHitState gotHitState;
    public KnightRangedEscapeState escapeState;

    [HideInInspector]
    public AITransitionTable stateTransitionTable;

    public AITransitionTable aiEventTransitionTable;

    public SpriteRenderer sr;
    public Animator anim;
    public CircleCollider2D cir2d;

    private GameplayManager gm;

    public HealthMod healthscript;

    public GameObject shadow;

    public AIPathing aiPath;

    public Transform spawnFX;

    public bool menuMonster;

    internal bool playerDead;

    public Texture2D[] paletteTexs;

    internal EnemySounds sounds;

    void Awake()
    {
        sounds = GetComponent<EnemySounds>();
        // The tables are handed to AILogic before the first SwitchToState call below.
        SetupNormalStates();

        //The Event StateTransitionTable
        SetupEventStates();

        logic.SwitchToState(KnightRangedStateID.PURSUE);
    }

    void OnEnable()
    {
        GameEvents.playerDead += HandlePlayerDeath;
        GameEvents.monstersEnabled += HandleEnable;
    }

    void OnDisable()
    {
        GameEvents.playerDead -= HandlePlayerDeath;
        GameEvents.monstersEnabled -= HandleEnable;

        // For menu monsters, disabling also kills the coroutines tagged with this GameObject's
        // instance ID.
        if (menuMonster)
            OnDespawned();
    }

    void HandleEnable()
    {
        OnSpawned();
    }

    void OnDespawned()
    {
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    public void HandlePlayerDeath()
    {
        DLog.Log("Dead player");
        // Within this class the flag is only ever set to true, here and in OnSpawned, and never
        // cleared.
        playerDead = true;
    }

    void OnSpawned()
    {

        if (!menuMonster)
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.spawnSound, transform);
        //Get gm
        gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();

        // Reading the flag from GameplayManager covers a player death that happened before this
        // knight subscribed to the event.
        if (gm.playerDead)
        {
            playerDead = true;
        }

        // maxHealth is truncated to int before matching, e.g. 3 picks paletteTexs[1], and values
        // other than 1, 2 or 3 leave the current palette. Reading sr.material gives this renderer
        // its own material instance, so the change does not spread to others.
        switch ((int)healthscript.maxHealth)
        {
            case 2:
                sr.material.SetTexture("_PaletteTex", paletteTexs[0]);
                break;
            case 3:
                sr.material.SetTexture("_PaletteTex", paletteTexs[1]);
                break;
            case 1:
                sr.material.SetTexture("_PaletteTex", paletteTexs[2]);
                break;
        }

        //Reset Anim Hit
        anim.ResetTrigger("Hit");
        //Enable sprite
        transform.localScale = Vector3.one;
        // Restores scale, visibility and colour so a reused pooled instance starts fully visible.
        sr.enabled = true;
        sr.color = Color.white;
        shadow.SetActive(true);

        shadow.GetComponent<SpriteRenderer>().color = Color.white;
        cir2d.enabled = true;
        aiPath.CallRotate(Vector3.zero);

        PoolBoss.SpawnInPool(spawnFX, transform.position, Quaternion.identity);

        if (!menuMonster)
        {
            logic.SwitchToState(KnightRangedStateID.PURSUE);
        }
        else
        {
            logic.SwitchToState(KnightRangedStateID.PATROL);
        }

    }

    void SetupNormalStates()
    {
        //Create StateTransition 
        stateTransitionTable = new AITransitionTable();

        //Tell what monster state machine will be using
        stateTransitionTable.AddState(KnightRangedStateID.ATTACK, attackState);
        stateTransitionTable.AddState(KnightRangedStateID.SEARCH, searchState);
        stateTransitionTable.AddState(KnightRangedStateID.PATROL, patrolState);
        stateTransitionTable.AddState(KnightRangedStateID.PURSUE, pursueState);
        stateTransitionTable.AddState(KnightRangedStateID.DEAD, dieState);

        stateTransitionTable.AddState(KnightRangedStateID.ESCAPE, escapeState);
        stateTransitionTable.AddState(KnightRangedStateID.GOTHIT, gotHitState);

        //send to the AILogic class for State Switching 
        logic.dieState = dieState;

        logic.stateTransitionTable = stateTransitionTable;

    }

    void SetupEventStates()
    {

        aiEventTransitionTable = new AITransitionTable();
        //Relevant States for how he could be interrupted by the Stunned State
        aiEventTransitionTable.AddState(eStateID.GOTHIT, gotHitState);

        logic.eventTransitionTable = aiEventTransitionTable;
    }


}
