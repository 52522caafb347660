/*
 * Checked each frame in Searching: death first, then a present and living target, which sends the
 * wizard to Teleporting rather than straight to Attacking.
 */
using UnityEngine;

public class TeleportingWizardSearchTransitionCriteria {
	private TeleportingWizard owner;
	
	public TeleportingWizardSearchTransitionCriteria(TeleportingWizard ownerEntity) {
		owner = ownerEntity;
	}
	
	public void CheckTransitions () {
		if (!owner.healthMod.Alive) {
			owner.logic.SwitchToState((int)EnemyState.Dead);
		}
		else if (owner.targetMod.target != null && owner.targetMod.targetHealth.Alive) {
			owner.logic.SwitchToState((int)EnemyState.Teleporting);
		}
	}
}
