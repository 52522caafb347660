/*
 * Knight boss search state. While active, Update asks the transition criteria each frame whether
 * to leave, and Enter starts a coroutine that calls Search repeatedly until Exit clears
 * stateActive.
 */
using UnityEngine;
using System.Collections;

public class BossKnightSearchState : MonoBehaviour, AIState 
{
	public BossKnight owner;

	bool stateActive;
	BossKnightSearchTransitionCriteria stateTransition;

	public int stateID{ get{ return (int)StateIDs.Search ; } }
	public float updatesPerSecond = 5.0f;

	void Awake() {
		stateTransition = new BossKnightSearchTransitionCriteria(owner);
	}
	
	void Update(){
		if (stateActive){
			//check state transition conditions
			stateTransition.CheckTransitions();
		}
	}

	#region AIState implementation
	
	public void Enter ()
	{
		stateActive = true;

		StartCoroutine ("RunSearch");
	}

	public void Execute ()
	{

	}
	
	public void Exit ()
	{
		stateActive = false;
	}
	
	IEnumerator RunSearch ()
	{

		// The flag is only checked after each wait, so the loop ends one wait after Exit. If Exit
		// is followed by Enter within that wait, two loops run at once.
		while (stateActive) {
			Search ();
			
			yield return new WaitForSeconds (updatesPerSecond);
		}
	}
	
	void Search ()
	{
		if (owner.targetMod.target == null) {
			return;
		}
	}
	#endregion
}
