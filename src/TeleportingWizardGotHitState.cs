/*
 * Holds the wizard in GotHit. Enter only raises the active flag, and while it is raised Update
 * runs the criteria each frame; the only switch those criteria make is to Dead.
 */
using UnityEngine;

public class TeleportingWizardGotHitState : MonoBehaviour, AIState {
	public TeleportingWizard owner;
	public GameObject stunnedLandingEffect;
	
	private bool stateActive = false;
	private TeleportingWizardGotHitTransitionCriteria stateTransition;
	
	public int stateID {
		get { return (int)EnemyState.GotHit; }
	}
	
	void Awake () {
		stateTransition = new TeleportingWizardGotHitTransitionCriteria(owner);
	}
	
	void Update () {
		if(stateActive) {
			stateTransition.CheckTransitions();
		}
	}

	public void Enter() {
		stateActive = true;
	}
	
	public void Execute() {

	}
	
	public void Exit() {
		stateActive = false;
	}
	
	private void ShowStunnedLandingEffect() {

	}
}
