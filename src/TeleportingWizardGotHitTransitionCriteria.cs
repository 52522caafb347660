/*
 * While the got-hit state is active, its only transition is to Dead once the health module reports
 * the wizard is not alive.
 */
using UnityEngine;

public class TeleportingWizardGotHitTransitionCriteria {
	
	public bool checkForStun;
	private TeleportingWizard owner;
	
	public TeleportingWizardGotHitTransitionCriteria(TeleportingWizard ownerEntity) {
		owner = ownerEntity;
	}
	
	public void CheckTransitions () {
		if (!owner.healthMod.Alive) {
			owner.logic.SwitchToState((int)EnemyState.Dead);
		}
	}
}
