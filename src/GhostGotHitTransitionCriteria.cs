using UnityEngine;

public class GhostGotHitTransitionCriteria
{

    private Ghost owner;

    public GhostGotHitTransitionCriteria(Ghost ownerEntity)
    {

        owner = ownerEntity;
    }

    //check for transitions and do them.

    public void CheckTransitions()
    {
        // Only health is checked here, so the sole exit from this state is to Death once the ghost
        // is no longer alive.
        if (!owner.healthMod.Alive)
        {
            //go to dying state
            owner.logic.SwitchToState((int)Ghost.AIStates.Death);
        }

    }
}
