/*
 * Picks where the melee knight's attack state goes next; the plain numbers are
 * KnightRangedStateID's (5 dead, 4 search, 1 patrol, 3 pursue), and when no test matches, the
 * knight keeps attacking.
 */
using UnityEngine;

public class KnightAttackTransitionCriteria
{
    private Knight owner;

    public KnightAttackTransitionCriteria(Knight ownerEntity)
    {
        owner = ownerEntity;
    }

    /// <summary>
    /// Death first, then target loss, then range and sight, as for the ranged knight.
    /// </summary>
    public void CheckTransitions()
    {
        if (!owner.healthMod.Alive)
        {
            owner.logic.SwitchToState(5);
        }
        else if (owner.targetMod.target == null || !owner.targetMod.targetHealth.Alive)
        {
            owner.logic.SwitchToState(4);
        }
        else if (owner.targetMod.Distance > owner.pursueState.activePursuitRange)
        {
            owner.logic.SwitchToState(1);
        }
        else if (owner.targetMod.Distance > owner.attackMod.attackModeDistance || !owner.losMod.HaveSight)
        {
            owner.logic.SwitchToState(3);
        }
    }
}
