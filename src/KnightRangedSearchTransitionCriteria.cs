/*
 * Leaves search for pursue as soon as any target is set, unless the knight is already dead.
 */
using UnityEngine;

public class KnightRangedSearchTransitionCriteria {

	private KnightRanged owner;

	public KnightRangedSearchTransitionCriteria (KnightRanged ownerEntity) {
		owner = ownerEntity;
	}

	public void CheckTransitions() {
		if (!owner.healthMod.Alive) {
			owner.logic.SwitchToState(KnightRangedStateID.DEAD);
		} else if (owner.targetMod.target != null ) {
			owner.logic.SwitchToState(KnightRangedStateID.PURSUE);
		}
	}
}
