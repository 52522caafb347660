/*
 * Moves a searching knight to state 5 once its health is gone, or to 3 once TargetMod holds a
 * target; otherwise it keeps searching.
 */
using UnityEngine;

public class KnightSearchTransitionCriteria
{
    private Knight owner;

    public KnightSearchTransitionCriteria(Knight ownerEntity)
    {
        owner = ownerEntity;
    }

    public void CheckTransitions()
    {
        if (!owner.healthMod.Alive)
        {
            owner.logic.SwitchToState(5);
        }
        else if (owner.targetMod.target != null)
        {
            owner.logic.SwitchToState(3);
        }
    }
}
