/*
 * Ranged knight's hit reaction. Enter stops pathing and this object's tagged coroutines and
 * re-enables flipping; the transition criteria then hand off on the next Update.
 */
using UnityEngine;
using MEC;
using DarkTonic.MasterAudio;

public class KnightRangedGotHitState : MonoBehaviour, AIState {
    public KnightRanged owner;
    public PathFindMod aiPath;
    public FlipArt flip;

	bool stateActive;
	private KnightRangedGotHitTransitionCriteria stateTransition;

	//counstructor
	public KnightRangedGotHitState () {
	}

	public int stateID {
		get { return (int)AIStateID.GOT_HIT_STATE; }
	}

	//unity methods
	void Awake () {
		stateTransition = new KnightRangedGotHitTransitionCriteria(owner);
	}

	/// <summary>
	/// The criteria always switch state, so this state lasts only until the first Update after
	/// Enter.
	/// </summary>
	void Update() {
		if(stateActive) {
			stateTransition.CheckTransitions();
		}
	}

	public void Enter() {
        stateActive = true;
        aiPath.StopPathing();
        Timing.KillCoroutines(gameObject.GetInstanceID());
        flip.enabled = true;
	}

    public void Execute() {
		
	}


	public void Exit () {
        stateActive = false;
	}
}
