/*
 * Picks the ranged knight's way out of escape: death is checked first and wins, sending it to
 * DEAD; otherwise any non-null target sends it to PURSUE, and with neither it stays.
 */
using UnityEngine;

public class KnightRangedEscapeTransitionCriteria
{

    private KnightRanged owner;

    public KnightRangedEscapeTransitionCriteria(KnightRanged ownerEntity)
    {
        owner = ownerEntity;
    }

    public void CheckTransitions()
    {
        //Check for Dying
        if (owner.healthMod.Alive == false)
        {
            owner.logic.SwitchToState(KnightRangedStateID.DEAD);
            return;
        }

        //Check if a target has been found
        if (owner.targetMod.target != null)
        {
            owner.logic.SwitchToState(KnightRangedStateID.PURSUE);
            return;
        }
    }
}
