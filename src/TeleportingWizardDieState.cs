/*
 * Plays the teleporting wizard's death and returns it to the pool. Die stops the wizard's tagged
 * coroutines, disables its collider, spawns the death effect and runs PlayOnce. PlayOnce plays the
 * sound, awards score, pulses the death animation bool for one frame, and shrinks and fades the
 * sprite and shadow over 0.3 seconds. After a second it restores colour and scale, reports the
 * kill, triggers the death spawn for non-menu wizards, and despawns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class TeleportingWizardDieState : MonoBehaviour, AIState {

	public Transform spritePivot;
	public Animator anim;
	public CircleCollider2D cir2d;
	public Transform deathFX;
	public SpriteRenderer sr;
	public SpriteRenderer shadowSR;
	public DeathSpawn ds;

	private HitByAbility hitAbility;
	private GameEvents events;
	private EnemySounds sounds;
	private bool stateActive = false;
	internal Transform transform;

	public int stateID {
		get { return (int)EnemyState.Dead; }
	}
	
	void Awake () {
		sounds 	= GetComponent<EnemySounds>();

		transform 	= GetComponent<Transform> ();
		hitAbility 	= GetComponent<HitByAbility>();
		events = GameObject.FindGameObjectWithTag ("Scripts2").GetComponent <GameEvents> ();
	}
	
	public void Enter() {
		stateActive = true;

		Die ();
	}
	
	public void Execute() {

	}
	
	public void Exit() {
		stateActive = false;
	}

	public void Die()
	{
		Timing.KillCoroutines (gameObject.GetInstanceID());
		cir2d.enabled = false;

		PoolBoss.SpawnInPool (deathFX, spritePivot.position, Quaternion.identity);

		// Started without the instance tag, so kills by instance ID elsewhere cannot cut the death
		// sequence short.
		Timing.RunCoroutine(PlayOnce ("Death"));
	}

	IEnumerator<float> PlayOnce(string boolName)
	{
		MasterAudio.PlaySoundAndForget(sounds.deathSound);

		events.MonsterScorePop(7,transform.position);
		
		anim.SetBool(boolName, true);
			
		// MAKE MONSTER DISSAPEAR
		transform.DOScale (Vector3.zero, 0.3f);
		sr.DOFade(0, 0.3f);
		shadowSR.DOFade (0, 0.3f);
		
		yield return Timing.WaitForOneFrame;
		
		// Held true for one frame only, so the animator sees a single pulse.
		anim.SetBool(boolName, false);
		yield return Timing.WaitForSeconds(1f);
		
		// Colour and scale are restored while the sprite is disabled, so the pooled object is
		// ready for reuse; OnSpawned enables the sprite again.
		sr.enabled = false;
		sr.color = Color.white;	

		shadowSR.color = Color.white;


		transform.localScale = Vector3.one;

		events.MonsterKill(7,transform);
		
		// Counts as an ability kill if the last hit came from an ability or the player is dashing
		// at this moment.
		if (hitAbility.hitByAbility || PlayerControl.isDashing){
			events.AbilityKill();
		}
		
		if(GetComponent<IsMenuMonster>() == null)
			ds.OnDeath ();
		
		PoolBoss.Despawn (transform);
	}
}
