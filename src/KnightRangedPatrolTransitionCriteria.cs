/*
 * Picks the patrolling knight's next state, checking in priority order: death leads to the dead
 * state, a missing or dead target leads to search, a target inside the active pursuit range leads
 * to pursuit, and one inside attack-mode distance leads to attack.
 */
using UnityEngine;

public class KnightRangedPatrolTransitionCriteria {

	private KnightRanged owner;

	public KnightRangedPatrolTransitionCriteria (KnightRanged ownerEntity) {
		owner = ownerEntity;
	}

	public void CheckTransitions() {
        // Nothing is checked while the player is dead or this is a menu monster, so the patrol
        // keeps running in those cases.
        if (!owner.playerDead && !owner.menuMonster)
        {
            DLog.Log("Checking patrol conditions");
            if (!owner.healthMod.Alive)
            {
                owner.logic.SwitchToState(KnightRangedStateID.DEAD);
            }
            else if (owner.targetMod.target == null)
            {
                owner.logic.SwitchToState(KnightRangedStateID.SEARCH);
            }
            else if (!owner.targetMod.targetHealth.Alive)
            {
                owner.logic.SwitchToState(KnightRangedStateID.SEARCH);
            }
            else if (owner.targetMod.Distance < owner.pursueState.activePursuitRange)
            {
                // Pursuit range is tested before attack distance, so attack is reached only when
                // the target lies outside pursuit range yet inside attack-mode distance.
                owner.logic.SwitchToState(KnightRangedStateID.PURSUE);
            }
            else if (owner.targetMod.Distance < owner.attackMod.attackModeDistance)
            {
                owner.logic.SwitchToState(KnightRangedStateID.ATTACK);
            }
        }
	}
}
