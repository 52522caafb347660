/*
 * Checked each frame in the search state. Death switches to Die first; otherwise a target that
 * exists and is alive sends the boss to Teleport.
 */
using UnityEngine;

public class BossLichSearchTransitionCriteria 
{
	private BossLich owner;

	public BossLichSearchTransitionCriteria(BossLich ownerEntity)
	{
		owner = ownerEntity;
	}

	public void CheckTransitions()
	{
		if(!owner.healthMod.Alive)
		{
			owner.logic.SwitchToState((int)StateIDs.Die);
		} else if(owner.targetMod.target != null && owner.targetMod.targetHealth.Alive){
			owner.logic.SwitchToState((int)StateIDs.Teleport);
		}
	}
}
