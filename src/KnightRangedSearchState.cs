/*
 * Runs the ranged knight's Searching state. Enter starts a tagged coroutine that calls Search and
 * then sleeps updatesPerSecond seconds (5 by default), repeating while active. Update checks the
 * transitions each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;

public class KnightRangedSearchState : MonoBehaviour, AIState {
	public KnightRanged owner;
	public float updatesPerSecond = 5;
	
	private bool stateActive = false;
	private KnightRangedSearchTransitionCriteria stateTransition;
	
	public int stateID {
		get { return (int)EnemyState.Searching; }
	}
	
	void Awake () {
		stateTransition = new KnightRangedSearchTransitionCriteria(owner);
	}
	
	void Update () {
		if(stateActive) {
			stateTransition.CheckTransitions();
		}
	}

	public void Enter() {
		stateActive = true;

		Timing.RunCoroutine(RunSearch(),gameObject.GetInstanceID());
	}
	
	public void Execute() {

	}
	
	public void Exit() {
		stateActive = false;
	}

	IEnumerator <float>RunSearch()
	{
		// Exit only clears the flag, so the loop ends at its next wake-up rather than at once.
		while(stateActive)
		{
			Search();
			yield return Timing.WaitForSeconds(updatesPerSecond);
		}
	}
	
	void Search() {
		if(owner.targetMod.target == null){
		}
	}
}
