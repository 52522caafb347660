using UnityEngine;

public class BossKnightPatrolTransitionCriteria
{
	private BossKnight owner;

	public BossKnightPatrolTransitionCriteria(BossKnight ownerEntity)
	{
		owner = ownerEntity;
	}

	/// <summary>
	/// The patrol's target is its marker, so the patrol lasts until the patrol state's timer runs
	/// out; then the knight pursues again. Death and a lost target come first.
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
		else if (owner.patrolState.timer <= 0f)
		{
			owner.logic.SwitchToState(3);
		}
	}
}
