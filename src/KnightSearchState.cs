/*
 * Search state for Knight. While active, Update runs the search transition criteria every frame,
 * and Enter starts a tagged coroutine that calls Search and then waits updatesPerSecond seconds,
 * in a loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class KnightSearchState : MonoBehaviour, AIState
{

    public Knight owner;

    public float updatesPerSecond = 5f;

    private bool stateActive;

    private KnightSearchTransitionCriteria stateTransition;

    public int stateID
    {
        get
        {
            return 4;
        }
    }

    void Awake()
    {

        //State Transition Criteria
        stateTransition = new KnightSearchTransitionCriteria(owner);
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
        DLog.Log("Enter Search: " + Time.time);
        stateActive = true;
        Timing.RunCoroutine(RunSearch(), gameObject.GetInstanceID());
    }

    public void Execute()
    {

    }

    public void Exit()
    {
        stateActive = false;
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    IEnumerator<float> RunSearch()
    {

        // The loop ends on its own once Exit clears stateActive, and Exit also kills it by tag, so
        // a stale loop cannot keep running into a later entry.
        while (stateActive == true)
        {

            Search();
            yield return Timing.WaitForSeconds(updatesPerSecond);
        }
    }

    void Search()
    {
        if (owner.targetMod.target == null)
        {

        }
    }
}
