/*
 * Tracks the boss knight's damage stage. Enter plays a voice line, halts pathing and turns on
 * invulnerability; Execute raises healthStage as health falls; Update runs the transition checks
 * while the state is active.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class BossKnightGotHitState: MonoBehaviour, AIState {
	public int stateID{
		get{return 6;}
	}
	
	public BossKnight owner;
	public float invulnTime = 1f;
	
	private bool stateActive;
	BossKnightGotHitTransitionCriteria stateTransition;
	public int healthStage;
	public int hpInterval;
	
	public AttackableMod attackable;

    void Awake() {
		stateTransition = new BossKnightGotHitTransitionCriteria(owner);
		hpInterval = Mathf.RoundToInt(owner.healthMod.maxHealth / 3);
		healthStage = 1;
    }
    
    void Update() {
        if (stateActive) {
        	stateTransition.CheckTransitions();
        }
    }

    public void Enter() {
    	
    	
    	MasterAudio.PlaySoundAndForget(owner.sounds.bossKnightVoice);
        stateActive = true;
        owner.pathFindMod.StopPathing();
        attackable.GoInvulnerable();
    }
    
    public void Execute() {
    	// Raises healthStage by at most one per call once health reaches the next threshold. With
    	// maxHealth 90 and hpInterval 30, stage 1 ends at 60 or below and stage 2 at 30 or below.
    	if (owner.healthMod.currentHealth <= owner.healthMod.maxHealth - (hpInterval*healthStage)){
    		healthStage ++;
    	}
    }
    
    public void Exit() {
        stateActive = false;
    }
}
