/*
 * Picks the next state while pursuing, and the first match wins. No target leads to search; a dead
 * target or one beyond activePursuitRange leads to patrol; one nearer than attackModeDistance
 * leads to attack. Example: range 10, attack distance 3, distance 5 leaves the state unchanged.
 */
using UnityEngine;

public class KnightRangedPursueTransitionCriteria {

	private KnightRanged owner;

	public KnightRangedPursueTransitionCriteria (KnightRanged ownerEntity) {
		owner = ownerEntity;
	}

	public void CheckTransitions() {
		if (!owner.healthMod.Alive) {
			owner.logic.SwitchToState(KnightRangedStateID.DEAD);
		} else if (owner.targetMod.target == null) {
			owner.logic.SwitchToState(KnightRangedStateID.SEARCH);
		} else if (!owner.targetMod.targetHealth.Alive) {
			owner.logic.SwitchToState(KnightRangedStateID.PATROL);
		} else if (owner.targetMod.Distance > owner.pursueState.activePursuitRange) {
			owner.logic.SwitchToState(KnightRangedStateID.PATROL);
		} else if (owner.targetMod.Distance < owner.attackMod.attackModeDistance) {
			owner.logic.SwitchToState(KnightRangedStateID.ATTACK);
		}
	}
}
