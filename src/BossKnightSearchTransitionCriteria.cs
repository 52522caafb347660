/*
 * Decides how the boss knight leaves its search: a dead knight goes to state 5, and one with a
 * target pursues (3).
 */
using UnityEngine;

public class BossKnightSearchTransitionCriteria
{
	private BossKnight owner;

	public BossKnightSearchTransitionCriteria(BossKnight ownerEntity)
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
