/*
 * Decides each frame whether to leave the attack state: death is checked first, and otherwise
 * losing the target sends the wizard to Searching.
 */
using UnityEngine;

public class TeleportingWizardAttackTransitionCriteria {
	private TeleportingWizard owner;
	
	public TeleportingWizardAttackTransitionCriteria(TeleportingWizard ownerEntity) {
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
