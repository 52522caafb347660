/*
 * Lich got-hit state. Entering kills the running attack coroutines, sets the attack's abort flag
 * and makes the boss invulnerable. Execute advances healthStage each time health falls past
 * another third of maximum, and the attack state uses it to speed up.
 */
using UnityEngine;

public class BossLichGotHitState : MonoBehaviour, AIState 
{
	public BossLich owner;	
	public AttackableMod attackable;
	public GameObject stunnedLandingEffect;
	public int healthStage;
	public int hpInterval;



	bool stateActive;
	BossLichGotHitTransitionCriteria stateTransition;
	public Animator anim;
	public int stateID{ get{ return (int)StateIDs.GotHit; } }
	
	void Awake () 
	{
		stateTransition = new BossLichGotHitTransitionCriteria(owner);
		// With maxHealth 300, hpInterval is 100.
		hpInterval = Mathf.RoundToInt(owner.healthMod.maxHealth / 3f);
		healthStage = 1;
	}
	
	void Update () 
	{
		if(stateActive)
		{
			//check state transition conditions
			stateTransition.CheckTransitions();
			
		}
	}
	
	#region AIState implementation
	
	public void Enter ()
	{
		MEC.Timing.KillCoroutines(gameObject.GetInstanceID());
		MEC.Timing.KillCoroutines("Attack");
		owner.attackState.killCoroutines = true;

		stateActive = true;
		ShowStunnedLandingEffect ();
		
		//Go invulnerable
		owner.attackable.GoInvulnerable();
	}
	
	public void Execute ()
	{

		// At stage 1 the threshold is 300 - 100 = 200. At 200 HP or less the stage becomes 2 and
		// the next threshold is 100. It rises by at most one per call.
		if (owner.healthMod.currentHealth <= owner.healthMod.maxHealth - (hpInterval * healthStage)) {
			healthStage++;
		}


	}
	
	public void Exit ()
	{
		anim.SetTrigger("Idle");
		stateActive = false;
	}
	#endregion
	
	void ShowStunnedLandingEffect ()
	{
	}

}
