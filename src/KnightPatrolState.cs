/*
 * Makes the knight wander the game field. Patrol picks a random point inside the field's
 * teleportArea, spawns a pooled marker there and makes it the target, so pathfinding walks toward
 * it. The PatrolState coroutine keeps pathing until aiPath reports the path complete, then idles
 * for three seconds, swaps the marker for a new random one and repeats. If the knight still stands
 * where it was when the state began, it is moved to a random spot with spawn effects at both ends.
 * Update checks transitions every frame while the state is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class KnightPatrolState : MonoBehaviour, AIState
{

    public Knight owner;

    private bool stateActive;

    private KnightPatrolTransitionCriteria stateTransition;

    private Transform target;

    public Animator anim;

    public Transform targetObj;

    public AIPathing aiPath;

    private WizardTeleportArea gameField;

    public bool idling = false;

    private Vector3 pos;

    private Vector2 patrolTarget = Vector3.zero;

    public int stateID
    {
        get
        {
            return 1;
        }
    }

    void Awake()
    {
        //State Transition Criteria
        stateTransition = new KnightPatrolTransitionCriteria(owner);

        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }

    void OnEnable()
    {
        // The game field is looked up again on these static events, so gameField follows whichever
        // object holds the tag at that time; OnDisable removes the handlers.
        GameEvents.levelChangeTo += HandleLevelChange;
        GameEvents.monstersEnabled += HandleEnable;
    }

    void OnDisable()
    {
        GameEvents.levelChangeTo -= HandleLevelChange;
        GameEvents.monstersEnabled -= HandleEnable;
    }

    public void HandleLevelChange(int num)
    {
        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }

    void Update()
    {
        if (stateActive == true)
        {
            //Check if I should transition to another state
            stateTransition.CheckTransitions();
        }
    }

    public void HandleEnable()
    {
        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
    }

    public void Enter()
    {
        stateActive = true;
        //Slow me down
        aiPath.speed *= 0.5f;
        Patrol();
    }

    public void Execute()
    {

    }

    public void Exit()
    {
        Timing.KillCoroutines(gameObject.GetInstanceID());
        // Undoes the halving in Enter, so Enter and Exit must stay paired, e.g. speed 4 becomes 2
        // on Enter and 4 again here.
        aiPath.speed *= 2f;
        // Patrol points the target at a pooled marker, so on leaving, the marker goes back to its
        // pool and the target goes back to the player.
        PoolBoss.Despawn(target);
        owner.targetMod.target = GameObject.FindGameObjectWithTag("Player").transform;
        stateActive = false;
    }

    void Patrol()
    {
        patrolTarget = PickSpot();
        target = PoolBoss.SpawnInPool(targetObj, patrolTarget, Quaternion.identity);
        owner.targetMod.target = target;

        // Recorded only here, so the stuck check in PatrolState compares against where the knight
        // stood on entering the state.
        pos = transform.position;
        Timing.RunCoroutine(PatrolState(), gameObject.GetInstanceID());
    }

    IEnumerator<float> PatrolState()
    {

        while (stateActive)
        {
            if (!aiPath.pathComplete)
            {
                if (!owner.pathFindMod.IsPathfinding)
                {
                    owner.pathFindMod.StartPathing();
                }
                yield return Timing.WaitForOneFrame;
            }
            else
            {
                //Reset target
                idling = true;
                //Idle Animation
                anim.SetInteger("Idle", aiPath.direction);
                // RevertAnim sets Idle back to -1 once the animator is out of transition, so the
                // integer acts as a one-shot.
                Timing.RunCoroutine(RevertAnim("Idle"), gameObject.GetInstanceID());

                yield return Timing.WaitForSeconds(3);
                // The old marker goes back to the pool before a new one is spawned, so each patrol
                // keeps one marker out at a time.
                PoolBoss.Despawn(target);

               patrolTarget = PickSpot();
               target = PoolBoss.SpawnInPool(targetObj, patrolTarget, Quaternion.identity);
                owner.targetMod.target = target;

                idling = false;

                // Cleared so the next pass takes the walking branch toward the new marker.
                aiPath.pathComplete = false;

                if (pos == transform.position)
                {
                    DLog.LogWarning("Moving because I haven't moved");
                    PoolBoss.SpawnInPool(owner.spawnFX, transform.position, Quaternion.identity);
                    transform.position = PickSpot();
                    PoolBoss.SpawnInPool(owner.spawnFX, transform.position, Quaternion.identity);
                }
            }
        }
    }

    /// <summary>
    /// Reverts the animation.
    /// </summary>
    /// <param name="animName">Anim name.</param>
    IEnumerator<float> RevertAnim(string animName)
    {
        while (anim.IsInTransition(0))
        {
            yield return Timing.WaitForOneFrame;
        }
        yield return Timing.WaitForOneFrame;
        anim.SetInteger(animName, -1);
    }

    //newer based on gamefield
    Vector2 PickSpot()
    {

        Vector2 spot = Vector2.zero;

        spot.x = UnityEngine.Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
        spot.y = UnityEngine.Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);


        return spot;

    }

}
