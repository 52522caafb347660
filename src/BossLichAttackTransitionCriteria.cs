/*
 * Checked each frame in the attack state. Death takes priority and switches to Die; otherwise
 * losing the target falls back to Search.
 */
using UnityEngine;

public class BossLichAttackTransitionCriteria 
{
	private BossLich owner;

	public BossLichAttackTransitionCriteria(BossLich ownerEntity)
	{
		owner = ownerEntity;
	}

	public void CheckTransitions()
	{
		if(!owner.healthMod.Alive)
		{
			owner.logic.SwitchToState((int)StateIDs.Die);
		} else if(owner.targetMod.target == null){
			owner.logic.SwitchToState((int)StateIDs.Search);
		}
	}
}
