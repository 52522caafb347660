/*
 * Checked each frame in the teleport state. Death switches to Die first; otherwise losing the
 * target falls back to Search.
 */
using UnityEngine;

public class BossLichTeleportTransitionCriteria 
{
	private BossLich owner;

	public BossLichTeleportTransitionCriteria(BossLich ownerEntity)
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
