using UnityEngine;

public class KnightGotHitTransitionCriteria
{
    private Knight owner;

    public KnightGotHitTransitionCriteria(Knight ownerEntity)
    {
        owner = ownerEntity;
    }

    /// <summary>
    /// A hit that killed goes to the die state; otherwise the knight stays stunned until the stun
    /// ends (normally the stun's end reverts it first) and then pursues.
    /// </summary>
    public void CheckTransitions()
    {
        if (!owner.healthMod.Alive)
        {
            owner.logic.SwitchToState(5);
        }
        else if (!owner.attackableMod.stunned)
        {
            owner.logic.SwitchToState(3);
        }
    }
}
