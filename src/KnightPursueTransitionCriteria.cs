using UnityEngine;

public class KnightPursueTransitionCriteria
{
    private Knight owner;

    public KnightPursueTransitionCriteria(Knight ownerEntity)
    {
        owner = ownerEntity;
    }

    /// <summary>
    /// Death, lost target, then a dead or far target sends it back to patrol; within attack
    /// distance it attacks, otherwise it keeps pursuing.
    /// </summary>
    public void CheckTransitions()
    {
        if (!owner.healthMod.Alive)
        {
            owner.logic.SwitchToState(5);
        }
        else if (owner.targetMod.target == null)
        {
            owner.logic.SwitchToState(4);
        }
        else if (!owner.targetMod.targetHealth.Alive || owner.targetMod.Distance > owner.pursueState.activePursuitRange)
        {
            owner.logic.SwitchToState(1);
        }
        else if (owner.targetMod.Distance < owner.attackMod.attackModeDistance)
        {
            owner.logic.SwitchToState(2);
        }
    }
}
