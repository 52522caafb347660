using UnityEngine;

public class BossKnightPursueTransitionCriteria
{
	private BossKnight owner;

	public BossKnightPursueTransitionCriteria(BossKnight ownerEntity)
	{
		owner = ownerEntity;
	}

	/// <summary>
	/// Death, lost target, then a dead or far target sends it to patrol (for a full patrolTimer);
	/// within attack distance it attacks, otherwise it keeps pursuing.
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
		else if (!owner.targetMod.targetHealth.Alive || owner.targetMod.Distance > owner.pursueState.activePursuitRange)
		{
			owner.patrolState.timer = owner.patrolState.patrolTimer;
			owner.logic.SwitchToState(1);
		}
		else if (owner.targetMod.Distance < owner.attackMod.attackModeDistance)
		{
			owner.logic.SwitchToState(2);
		}
	}
}
