using UnityEngine;

public class BossKnightAttackTransitionCriteria
{
	private BossKnight owner;

	public BossKnightAttackTransitionCriteria(BossKnight ownerEntity)
	{
		owner = ownerEntity;
	}

	/// <summary>
	/// Death first, then target loss, then a dead target (patrol), then range and sight (pursue).
	/// The attack state decides when this is checked, so a charge or dash is not cut short.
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
		else if (!owner.targetMod.targetHealth.Alive)
		{
			owner.patrolState.timer = owner.patrolState.patrolTimer;
			owner.logic.SwitchToState(1);
		}
		else if (owner.targetMod.Distance > owner.attackMod.attackModeDistance || !owner.losMod.HaveSight)
		{
			owner.logic.SwitchToState(3);
		}
	}
}
