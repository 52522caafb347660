/*
 * Holds the wizard in Searching with no behaviour of its own. While active, Update runs the
 * criteria every frame, and they move it on once it dies or has a living target.
 */
using UnityEngine;

public class TeleportingWizardSearchState : MonoBehaviour, AIState {
	public TeleportingWizard owner;

	private bool stateActive = false;
	private TeleportingWizardSearchTransitionCriteria stateTransition;
	
	public int stateID {
		get { return (int)EnemyState.Searching; }
	}
	
	void Awake () {
		stateTransition = new TeleportingWizardSearchTransitionCriteria(owner);
	}
	
	void Update () {
		if(stateActive) {
			stateTransition.CheckTransitions();
		}
	}

	public void Enter() {
		stateActive = true;

		Search ();
	}
	
	public void Execute() {
	
	}
	
	public void Exit() {
		stateActive = false;
	}

	private void Search() {

	}
}
