/*
 * Chases the current target. Enter restarts pathfinding and runs Path, a coroutine that watches
 * for the knight standing still and briefly enables a breaker collider when it does. Update checks
 * transitions each frame while active; once the owner reports the player dead, it makes one last
 * check and stops checking. Exit stops pathfinding and kills the tagged coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class KnightPursueState : MonoBehaviour, AIState
{

    public Knight owner;

    public float activePursuitRange = 16f;

    private bool stateActive;

    public CircleCollider2D spawnBreaker;

    private KnightPursueTransitionCriteria stateTransition;

    public int stateID
    {
        get
        {
            return 3;
        }
    }

    void Awake()
    {
        // Squared once on Awake, so the field holds 256 for the default 16 and code reading it
        // gets the squared range.
        activePursuitRange *= activePursuitRange;
        //State Transition Criteria
        stateTransition = new KnightPursueTransitionCriteria(owner);
    }

    void Update()
    {
        if (owner.playerDead && stateActive)
        {
            stateActive = false;
            stateTransition.CheckTransitions();
        }

        if (stateActive == true)
        {
            //Check if I should transition to another state
            stateTransition.CheckTransitions();
        }
    }

    public void Enter()
    {
        stateActive = true;
        owner.pathFindMod.StopPathing();
        if (!owner.pathFindMod.IsPathfinding)
        {
            Timing.RunCoroutine(Path(), gameObject.GetInstanceID());
            owner.pathFindMod.StartPathing();
        }
    }

    public void Execute()
    {

    }

    public void Exit()
    {
        stateActive = false;
        owner.pathFindMod.StopPathing();
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    IEnumerator<float> Path()
    {
        float checkPosTimer = 0f;
        Vector3 pos = transform.position;
        if (!owner.pathFindMod.IsPathfinding)
        {
            owner.pathFindMod.StartPathing();
        }


        // If the knight stays in one spot for 1 second of frame time, the breaker collider is
        // turned on briefly to help it get unstuck.
        while (owner.pathFindMod.IsPathfinding)
        {
            // Unity's Vector3 equality allows a tiny tolerance, so slight drift still counts as
            // standing still; at 60 frames per second the breaker fires after about 60 still
            // frames.
            if (pos == transform.position)
            {
                checkPosTimer += Time.deltaTime;
                if (checkPosTimer >= 1f)
                {
                    Timing.RunCoroutine(BreakerEnable(), gameObject.GetInstanceID());
                    // The timer restarts after each pulse, so a knight that stays stuck gets a
                    // pulse about every second.
                    checkPosTimer = 0f;
                }
            }
            else
            {
                pos = transform.position;
                checkPosTimer = 0f;
            }

            yield return Timing.WaitForOneFrame;
        }

    }

    IEnumerator<float> BreakerEnable()
    {
        spawnBreaker.enabled = true;
        yield return Timing.WaitForSeconds(.1f);

        spawnBreaker.enabled = false;
    }
}
