/*
 * Holds the knight in its hit state: Enter marks the state active and, unless this is the UI
 * version, stops pathfinding, and while active each Update hands the decision to leave to
 * KnightGotHitTransitionCriteria.
 */
using UnityEngine;

public class KnightGotHitState : MonoBehaviour, AIState
{

    public Knight owner;

    private KnightGotHitTransitionCriteria stateTransition;

    private bool stateActive;

    public int stateID
    {
        get
        {
            return 6;
        }
    }

    void Awake()
    {

        //State Transition Criteria
        stateTransition = new KnightGotHitTransitionCriteria(owner);
    }

    void Update()
    {
        if (stateActive == true)
        {
            //Check if I should transition to another state
            stateTransition.CheckTransitions();

        }
    }

    public void Enter()
    {
        stateActive = true;
        if (owner.uiVersion == false)
            owner.pathFindMod.StopPathing();
    }

    public void Execute()
    {

    }

    public void Exit()
    {
        stateActive = false;
    }
}
