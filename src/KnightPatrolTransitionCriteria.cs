using UnityEngine;

public class KnightPatrolTransitionCriteria
{
    private Knight owner;

    public KnightPatrolTransitionCriteria(Knight ownerEntity)
    {
        owner = ownerEntity;
    }

    /// <summary>
    /// Nothing is checked while the player is dead or for a UI knight, so the patrol keeps running.
    /// </summary>
    public void CheckTransitions()
    {
        if (!owner.playerDead && !owner.uiVersion)
        {
            if (!owner.healthMod.Alive)
            {
                owner.logic.SwitchToState(5);
            }
            else if (owner.targetMod.target == null || !owner.targetMod.targetHealth.Alive)
            {
                owner.logic.SwitchToState(4);
            }
            else if (owner.targetMod.Distance < owner.pursueState.activePursuitRange)
            {
                owner.logic.SwitchToState(3);
            }
            else if (owner.targetMod.Distance < owner.attackMod.attackModeDistance)
            {
                owner.logic.SwitchToState(2);
            }
        }
    }
}
