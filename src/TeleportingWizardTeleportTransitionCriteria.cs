/*
 * Checked each frame while teleporting: death switches to Dead first, and otherwise a missing
 * target sends the wizard to Searching.
 */
using UnityEngine;

public class TeleportingWizardTeleportTransitionCriteria {
	private TeleportingWizard owner;
	
	public TeleportingWizardTeleportTransitionCriteria(TeleportingWizard ownerEntity) {
		owner = ownerEntity;
	}
	
	public void CheckTransitions () {
		if (!owner.healthMod.Alive) {
			owner.logic.SwitchToState((int)EnemyState.Dead);
		}
		else if(owner.targetMod.target == null){
			owner.logic.SwitchToState((int)EnemyState.Searching);
		}
	}
}
