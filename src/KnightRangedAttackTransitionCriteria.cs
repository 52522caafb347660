using UnityEngine;

public class KnightRangedAttackTransitionCriteria
{
    private KnightRanged owner;

    public KnightRangedAttackTransitionCriteria(KnightRanged ownerEntity)
    {
        owner = ownerEntity;
    }

    /// <summary>
    /// Order matters: death first, then target loss, then range. The range checks assume Distance
    /// uses the same squared units as activePursuitRange.
    /// </summary>
    public void CheckTransitions()
    {
        //Check for Dying
        if (owner.healthMod.Alive == false)
        {
            owner.logic.SwitchToState(KnightRangedStateID.DEAD);
            return;
        }

        //Check for target being lost
        if (owner.targetMod.target == null)
        {
            owner.logic.SwitchToState(KnightRangedStateID.SEARCH);
            return;
        }

        //Check if target is dead
        if (owner.targetMod.targetHealth.Alive == false)
        {
            owner.logic.SwitchToState(KnightRangedStateID.SEARCH);
            return;
        }

        //Check if Target is outside of how far the knight will wander
        if (owner.targetMod.Distance > owner.pursueState.activePursuitRange)
        {
            owner.logic.SwitchToState(KnightRangedStateID.PATROL);
            return;
        }

        //Check if target in attack range
        if (owner.targetMod.Distance > owner.attackMod.attackModeDistance)
        {
            owner.logic.SwitchToState(KnightRangedStateID.PURSUE);
            return;
        }
        //Check if target in sight
        if (owner.losMod.HaveSight == false)
        {
            owner.logic.SwitchToState(KnightRangedStateID.PURSUE);
            return;
        }
    }
}
