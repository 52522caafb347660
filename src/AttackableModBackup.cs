/*
 * Applies weapon collisions and direct hits to an enemy's HealthMod and runs a stun period through
 * AILogic. A collision counts only once baseTime, counted down each frame in Update, has reached
 * zero. It then resets that gate, spawns hitFX, passes the weapon's stats to RegisterHitFromWeapon
 * and starts a knockback. Each hit that lands while not Invulnerable restarts the stun, killing
 * any stun still running.
 */
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using Ixlalio.GameEventResponse;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;
using AmplitudeSDK;
using Ixlalio.SceneNavigator;
using MEC;
using WellFired;


/// <summary>
/// Simpler variant handling weapon collisions and direct hits only, with no effects, sounds or
/// flashing.
/// </summary>
public class AttackableModBackup : MonoBehaviour {
	public bool Invulnerable { get; private set; }
	public HealthMod healthMod;
	public AILogic logic;
	public GameObject hitFX;
	private AttackableMod cachedAttackableMod;
	public bool stunned;
	public float hitDelay = 0.1f;
	/// <summary>
	/// Starting at 0.1 means collision hits are ignored for about the first 0.1 s of updates.
	/// </summary>
	private float baseTime = 0.1f;
	public bool revertAfterStunned = true;
	public int postStunnedState;
	public int addForce = 100;
	private CoroutineHandle stunHandle;

	void Update(){
		baseTime -= Time.deltaTime;
	}

	public void GoInvulnerable()
	{
		Invulnerable = true;
	}

	public void StopInvulnerable()
	{
		Invulnerable = false;
	}

	public void RegisterHit(float damage, float stunDuration)
	{
		if (!Invulnerable)
		{
			healthMod.RegisterDamage(damage);
			if(stunned)	Timing.KillCoroutines(stunHandle);
			// Killed through its handle, not the instance-id tag, because the invulnerability
			// timer and knockback coroutines share that tag.
			stunHandle = Timing.RunCoroutine(BeStunned(stunDuration), gameObject.GetInstanceID());
		}
	}

	public void RegisterHitFromWeapon(WeaponStats ws)
	{
		if (!Invulnerable)
		{
			healthMod.RegisterDamage(ws.Damage());
			if(stunned)	Timing.KillCoroutines(stunHandle);
			stunHandle = Timing.RunCoroutine(BeStunned(ws.stunDuration), gameObject.GetInstanceID());
		}
	}

	//STUNNED
	private IEnumerator<float> BeStunned(float stunDuration)
	{
		stunned = true;
		// Raised before the wait so AILogic sits in its Hit state for the stun; a restarted stun
		// raises it again.
		logic.RegisterEvent((int)AILogic.AIComponentState.Hit);

		yield return Timing.WaitForSeconds(stunDuration);
		
		// Reverts or switches state even if the enemy has died while stunned.
		if(revertAfterStunned)
			logic.Revert();
		else
			logic.SwitchToState(postStunnedState);
		stunned = false;
	}

	public void GoInvulnerableForSeconds(float time)
	{
		Timing.RunCoroutine(InvulnerabilityTimer(time), gameObject.GetInstanceID());
	}

	private IEnumerator<float> InvulnerabilityTimer(float time)
	{
		GoInvulnerable();
		yield return Timing.WaitForSeconds(time);
		StopInvulnerable();
	}
	
	void OnCollisionEnter2D(Collision2D coll){
		if (baseTime <= 0 && coll.contacts[0].collider.tag == "Weapon") {
			DLog.Log("Hit");
			// This happens before the Invulnerable check inside RegisterHitFromWeapon, so a
			// blocked hit still spawns hitFX, pushes the enemy back and closes the gate for
			// hitDelay.
			baseTime = hitDelay;
			PoolBoss.SpawnInPool(hitFX.transform, coll.contacts[0].point, Quaternion.identity);
			RegisterHitFromWeapon(coll.contacts[0].collider.gameObject.GetComponent<WeaponStats>());
			Timing.RunCoroutine(DoKnockback(coll), gameObject.GetInstanceID());
		}
	}
	
	IEnumerator<float> DoKnockback(Collision2D coll)
	{
		Vector3 dir = this.transform.position - coll.transform.position;
		Rigidbody2D rb2d = this.GetComponent<Rigidbody2D>();
		if(rb2d  != null) rb2d.AddForce(dir.normalized * addForce);
		
		yield return Timing.WaitForSeconds(.25f);
		
		// Stops all movement 0.25 s after the push, cutting off any velocity gained meanwhile.
		if(rb2d  != null) rb2d.velocity = Vector2.zero;
	}
}
