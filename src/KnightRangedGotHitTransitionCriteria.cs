/*
 * Chooses the state after a hit with no other condition: dead if health is gone, otherwise escape.
 */
using UnityEngine;

public class KnightRangedGotHitTransitionCriteria {

	private KnightRanged owner;

	public KnightRangedGotHitTransitionCriteria (KnightRanged ownerEntity) {
		owner = ownerEntity;
	}

	public void CheckTransitions() {
		if (!owner.healthMod.Alive) {
			owner.logic.SwitchToState(KnightRangedStateID.DEAD);
		} else {
            DLog.Log("Swtiching to escape");
			owner.logic.SwitchToState(KnightRangedStateID.ESCAPE);
		}
	}
}
