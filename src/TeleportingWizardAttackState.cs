/*
 * Runs one attack cycle of the teleporting wizard, then hands control back to teleporting. Enter
 * starts Attack under this object's instance ID. Attack triggers the attack animation, waits
 * PauseDuration, stops the alert sound, and fires a projectile if the shared projectile count
 * allows. It then waits PauseDuration again, ends the animation, and after one more second
 * switches to Teleporting; with the default 1.5 that is 4 seconds in all. Exit kills the coroutine
 * part way if the criteria switch state first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;

public class TeleportingWizardAttackState : MonoBehaviour, AIState {
	public TeleportingWizard owner;
	public FireProjectileMod fireProjectileMod;
	public Animator anim;
	public bool attacking;
	public float PauseDuration = 1.5f;

	private TeleportingWizardAttackTransitionCriteria stateTransition;
	private bool stateActive = false;
	private ProjBoss projBoss;
	internal Transform transform;
	internal Rigidbody2D rigidbody2D;
	
	public int stateID {
		get { return (int)EnemyState.Attacking; }
	}
	
	void Awake () {
		transform 		= GetComponent<Transform>();
		rigidbody2D 	= GetComponent<Rigidbody2D>();

		stateTransition = new TeleportingWizardAttackTransitionCriteria(owner);
	}

	void OnSpawned()
	{
		// Looked up on spawn; Attack reads it, so a spawn must come before the first attack.
		projBoss = GameObject.FindGameObjectWithTag ("Scripts2").GetComponent <ProjBoss> ();

		DLog.Log("Projboss: " + projBoss.name);
	}
	
	void Update () {
		if(stateActive) {
			stateTransition.CheckTransitions();
		}
	}

	public void Enter() {
		stateActive = true;

		Timing.RunCoroutine(Attack (), gameObject.GetInstanceID ());
	}
	
	public void Execute() {

	}
	
	public void Exit() {
		stateActive = false;

		owner.losMod.StopTrackLOS ();
		Timing.KillCoroutines (gameObject.GetInstanceID ());
		// If the attack is cut short, AttackDone is still sent so the animator leaves its attack
		// pose.
		if(attacking) anim.SetTrigger("AttackDone");
		attacking = false;
	}

	IEnumerator<float> Attack()
	{
		attacking = true;

		anim.SetTrigger("Attack");

		yield return Timing.WaitForSeconds(PauseDuration);

		// Stop Attack Sound
		MasterAudio.StopSoundGroupOfTransform(transform, owner.sounds.alertSound);

		// Fire Projectile
		if(projBoss.activeProjectiles < projBoss.maxProjectiles)
		{
			// The cap is shared through ProjBoss, so when the active count is at its maximum this
			// cycle fires nothing but still runs its full timing.
			fireProjectileMod.Fire ();
		}

		// Attack Cooldown
		yield return Timing.WaitForSeconds(PauseDuration);

		DLog.Log("Attack done");

		anim.SetTrigger("AttackDone");
		attacking = false;
		yield return Timing.WaitForSeconds(1f);
		owner.logic.SwitchToState((int)EnemyState.Teleporting);
	}

	/// <summary>
	/// Plays the alert sound that Attack stops after its first pause.
	/// </summary>
	public void PlayAttackSound()
	{
		MasterAudio.PlaySound3DAtTransformAndForget(owner.sounds.alertSound, transform);
	}
}
