/*
 * Checked each frame while the boss is hit; its only transition is to Die once the boss's health
 * says it is dead.
 */
using UnityEngine;

public class BossLichGotHitTransitionCriteria 
{
	private BossLich owner;
	public bool checkForStun;

	public BossLichGotHitTransitionCriteria(BossLich ownerEntity)
	{
		owner = ownerEntity;
	}

	public void CheckTransitions()
	{



		if(!owner.healthMod.Alive)
		{
			owner.logic.SwitchToState((int)StateIDs.Die);
		}
	}
}
