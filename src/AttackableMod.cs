/*
 * Applies incoming damage to an enemy and drives its hit reactions. Several entry points (weapon
 * collisions, projectiles, external calls and plain damage calls) check Invulnerable, pass damage
 * to healthMod, spawn pooled effects and sounds, and start a stun coroutine, a knockback
 * coroutine, or both, on the Timing scheduler. The stun coroutine puts logic into its Hit state,
 * waits, then reverts or switches to postStunnedState if the enemy is still alive. A shared
 * baseTime countdown, lowered every frame in Update and reset to hitDelay on collision hits,
 * throttles repeated contacts, while the hit flag is raised on damage and cleared when a stun or
 * knockback coroutine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using Ixlalio.GameEventResponse;
using UnityEngine;
using Random = UnityEngine.Random;
using DarkTonic.MasterAudio;
using DG.Tweening;
using AmplitudeSDK;
using Ixlalio.SceneNavigator;
using MEC;
using WellFired;


public class AttackableMod : MonoBehaviour {
	/// <summary>
	/// Changed by GoInvulnerable, StopInvulnerable and the timed coroutine; while true, most damage
	/// paths play a shield reaction instead of dealing damage, but RegisterHitUI ignores it and
	/// ExternalDamage ignores it in demo mode.
	/// </summary>
	public bool Invulnerable { get; private set; }
	public HealthMod healthMod;
	public AILogic logic;
	public PathFindMod aipath;
	/// <summary>
	/// Raised whenever damage lands and cleared at the end of BeStunned or of a 0.25 s knockback
	/// coroutine, whichever finishes later wins.
	/// </summary>
	internal bool hit = false;
	public GameObject hitFX;
	public GameObject invulnHitFX;
	private AttackableMod cachedAttackableMod;
	public SpriteRenderer sr;
	public Animator anim;
	public FlipArt flip;
	private bool aboutToDie;
	public bool isGhost = false;
	public bool isBoss = false;
	public bool flashRed;
	public GameObject spriteObj;
	public HealthMod healthScript;
	public FlashRed redScript;
	private WeaponStats weaponStats;
	private GameplayManager gm;
	public GameObject owner;
	public bool stunned;
	/// <summary>
	/// Reloaded into baseTime after a collision hit; with the default 0.1, a second weapon contact
	/// within 0.1 s of the first is ignored.
	/// </summary>
	public float hitDelay = 0.1f;
	/// <summary>
	/// Counts down every frame and may go negative; only the collision handlers require it to be at
	/// or below zero, and its starting 0.1 also blocks contacts in the first 0.1 s.
	/// </summary>
	private float baseTime = 0.1f;
	public bool revertAfterStunned = true;
	/// <summary>
	/// State index handed to logic.SwitchToState after a stun, used only when revertAfterStunned is
	/// false.
	/// </summary>
	public int postStunnedState = 7;
	/// <summary>
	/// Impulse that knocks this enemy back, whereas addForceInvuln instead pushes the hitting
	/// object away when this enemy is invulnerable.
	/// </summary>
	public int addForce = 100;
	public int addForceInvuln = 500;
	private EnemySounds sounds;
	public HitByAbility hitAbility;
	/// <summary>
	/// Handle of the current BeStunned run, killed before a new one starts so only the latest stun
	/// timer finishes.
	/// </summary>
	private CoroutineHandle stunHandle;
	
	private void Start(){
		// gm supplies the shared projectile and invulnerability hit effects, so the object tagged
		// Scripts2 must exist before those hit paths run.
		gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
	}

	void OnEnable(){
		GameEvents.weaponChangeEvent += HandleWeaponChange;
	}
	
	void OnDisable(){
		GameEvents.weaponChangeEvent -= HandleWeaponChange;
	}
	
	/// <summary>
	/// Re-reads WeaponStats from the object tagged Weapon on each weapon change; ProjectileHit and
	/// ExternalHit also fill it lazily if no change event has fired yet.
	/// </summary>
	void HandleWeaponChange(int _num){
		weaponStats = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
	}

	void Update(){
		baseTime -= Time.deltaTime;
	}

	/// <summary>
	/// Until this runs, sounds stays null and every damage or shield sound call is skipped; owner
	/// must be set beforehand.
	/// </summary>
	public void OnSpawned(){
		aboutToDie = false;
		sounds = owner.GetComponent<EnemySounds>();
	}

	public void GoInvulnerable()
	{
		Invulnerable = true;
	}
	

	public void StopInvulnerable()
	{
		Invulnerable = false;
	}

	public void RegisterHit(float damage, float stunDuration, bool ability=false)
	{
		// Bosses lose exactly 1 health per hit whatever was requested, so a 12-damage hit still
		// removes 1.
		if (isBoss) {
			damage = 1f;
		}
		if (!Invulnerable)
		{
			hit = true;
			healthMod.RegisterDamage(damage);
			
			UpdateAbilityHit(ability);

			if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
			// Killing the earlier stun restarts the timer from now; otherwise the older coroutine
			// could end the stun and clear hit before the new duration runs out.
			if(stunned)	Timing.KillCoroutines(stunHandle);
			stunHandle = Timing.RunCoroutine(BeStunned(stunDuration), "BeStunned");

		}
	}

	/// <summary>
	/// Only health changes here: no invulnerability check, boss cap, stun, sound or effect.
	/// </summary>
	public void RegisterHitUI(float damage)
	{
		hit = true;
		healthMod.RegisterDamage(damage);
	}


	public void RegisterHitFromWeapon(WeaponStats ws)
	{
		if (!Invulnerable)
		{
			hit = true;
			float damage = ws.Damage();
			// The boss cap is applied after ws.Damage() is read, so the weapon's value is ignored
			// for bosses.
			if (isBoss) {
				damage = 1f;
			}
			healthMod.RegisterDamage(damage);
			if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
			if(stunned)	Timing.KillCoroutines(stunHandle);
			stunHandle = Timing.RunCoroutine(BeStunned(ws.stunDuration), "BeStunned");
		}
	}

	public void RegisterHitFromProjectile(int dmg, bool ability=false)
	{
		DLog.Log("Register hit from projectile");
		if (!Invulnerable)
		{
			hit = true;
			if (isBoss) {
				dmg = 1;
			}
			healthMod.RegisterDamage(dmg);
			
			UpdateAbilityHit(ability);

			if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
			if(stunned)	Timing.KillCoroutines(stunHandle);
			
			// Projectile stuns always last 0.5 s; the ability flag only reaches HitByAbility.
			stunHandle = Timing.RunCoroutine(BeStunned(.5f), "BeStunned");
		}
	}

	//AI STUNNED
	private IEnumerator<float> BeStunned(float stunDuration)
	{
		DLog.Log("RK: Be stunned coro");
		
		// Pathing stops before the Hit state is registered, so the enemy does not keep moving
		// during the stun.
		if(aipath != null){
			aipath.StopPathing();
		}

		if(flip != null && flip.disableFlip)
			flip.disableFlip = false;
		stunned = true;
		logic.RegisterEvent((int)AILogic.AIComponentState.Hit);
		// The Hit state is entered before this wait; if health ran out meanwhile, no state change
		// is requested afterwards and only the flags are cleared.
		yield return Timing.WaitForSeconds(stunDuration);
		DLog.Log("RK: Healthmod alive? " + healthMod.Alive);
		if (healthMod.Alive)
		{
			DLog.Log("RK: Revert? " + revertAfterStunned);
			if(revertAfterStunned){
				logic.Revert();
				DLog.Log("RK: Reverting state");
			}
			else{
				DLog.Log("RK: Post stunned state: " + postStunnedState);
				logic.SwitchToState(postStunnedState);
			}
		}
		
		hit = false;
		stunned = false;
					
	}

	public void GoInvulnerableForSeconds(float time)
	{
		// Overlapping calls each run their own timer, so invulnerability ends when the
		// first-finishing timer calls StopInvulnerable.
		Timing.RunCoroutine(InvulnerabilityTimer(time), gameObject.GetInstanceID(), "InvulnerabilityTimer");
	}

	private IEnumerator<float> InvulnerabilityTimer(float time)
	{
		GoInvulnerable();
		yield return Timing.WaitForSeconds(time);
		StopInvulnerable();
	}
	
	void OnCollisionEnter2D(Collision2D coll){
		// Only the first contact point is examined; its collider's tag picks either the weapon
		// branch or the branch for player contact while PowerUpManager.isInvulnerable is set, and
		// both need the cooldown expired.
		if (baseTime <= 0 && coll.contacts[0].collider.tag == "Weapon") {
			DLog.Log("Hit detected", Color.blue);
			if(!Invulnerable) {
				hit = true;
				baseTime = hitDelay;
				PoolBoss.SpawnInPool(hitFX.transform, coll.contacts[0].point, Quaternion.identity);
				WeaponStats _ws = coll.contacts[0].collider.gameObject.GetComponent<WeaponStats>();
				// Damage, damage sound and stun come from RegisterHitFromWeapon; the rest of this
				// block adds effects, flashing and knockback.
				RegisterHitFromWeapon(_ws);

				// Integer Random.Range excludes the upper bound, so the angle is 0, 90, 180 or
				// 270.
				int randomAngle = Random.Range(0, 4) * 90;
				Transform effect = PoolBoss.SpawnInPool(_ws.hitEffect, coll.contacts[0].point, Quaternion.Euler(0, 0, randomAngle));
				// Grows the effect by 5% in x and y but adds a flat 1 to z, so a scale of (2, 2,
				// 1) becomes (2.1, 2.1, 2).
				if(_ws.sizeUpEffect) effect.localScale += new Vector3(effect.localScale.x * .05f, effect.localScale.y * .05f, 1f);

				if (flashRed) {
					// Health is read after the damage was applied; with 3 health left and
					// minDamage 3, 3 - 3 <= 0 starts continuous flashing, otherwise a single blink
					// plays unless flashing is already running.
					if (healthScript.currentHealth - _ws.minDamage <= 0 && !aboutToDie) {
						redScript.RepeatFlashing(spriteObj);
					} else if (!redScript.flashing) {
						redScript.BlinkRed(spriteObj);
					}
				}

				// The hit animation and a fresh damage sound only play while health remains above
				// zero.
				if (healthMod.currentHealth > 0)
				{
					anim.SetTrigger("Hit");
					MasterAudio.StopAllSoundsOfTransform(transform);
					if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
				}
				
				// Pushes this enemy away from the colliding object and clears hit after 0.25 s; it
				// runs under this object's instance ID tag.
				Timing.RunCoroutine(DoKnockback(coll), gameObject.GetInstanceID());
			} else {
				DLog.Log("Hit invulnerable enemy");
				if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.shieldHitSound);	
				PoolBoss.SpawnInPool(invulnHitFX.transform, coll.contacts[0].point, Quaternion.identity);
	
				//shield knock back
				Rigidbody2D rb2d = coll.gameObject.GetComponent<Rigidbody2D>();
				// Pushes the attacker's rigidbody away from this enemy instead of knocking the
				// enemy back.
				if(rb2d != null) rb2d.AddForce((coll.transform.position - transform.position).normalized * addForceInvuln);
			}
		} else if (baseTime <= 0 && coll.contacts[0].collider.tag == "Player" && PowerUpManager.isInvulnerable) {
			
			// Player contact during the power-up deals a flat 1 damage without any stun, uses
			// gm.invulnHitEffect and tests flashing against that 1 damage.
			if(!Invulnerable) {
				DLog.Log("Damage from invulerability");
				hit = true;
				baseTime = hitDelay;
				PoolBoss.SpawnInPool(hitFX.transform, coll.contacts[0].point, Quaternion.identity);
				healthMod.RegisterDamage(1f);
				int randomAngle = Random.Range(0, 4) * 90;
				PoolBoss.SpawnInPool(gm.invulnHitEffect, coll.contacts[0].point, Quaternion.Euler(0, 0, randomAngle));

				if (flashRed) {
					if (healthScript.currentHealth - 1 <= 0 && !aboutToDie) {
						redScript.RepeatFlashing(spriteObj);
					} else if (!redScript.flashing) {
						redScript.BlinkRed(spriteObj);
					}
				}

				if (healthMod.currentHealth > 0)
				{
					anim.SetTrigger("Hit");
					MasterAudio.StopAllSoundsOfTransform(transform);
					if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
				}
				
				Timing.RunCoroutine(DoKnockback(coll), gameObject.GetInstanceID());
			} else {
				DLog.Log("Hit invulnerable enemy with your own invulnerability");
				if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.shieldHitSound);	
				PoolBoss.SpawnInPool(invulnHitFX.transform, coll.contacts[0].point, Quaternion.identity);
				
				//shield knock back
				Rigidbody2D rb2d = coll.gameObject.GetComponent<Rigidbody2D>();
				if(rb2d != null) rb2d.AddForce((coll.transform.position - transform.position).normalized * addForceInvuln);
			}
		}
	}

	/// <summary>
	/// Ghosts ignore projectiles entirely. Otherwise the hit FX appears at this enemy's position
	/// and the projectile effect at pos, and the animation, sound and knockback below run even when
	/// the enemy is invulnerable.
	/// </summary>
	public void ProjectileHit(Vector3 pos, bool ability=false) {
		if(weaponStats == null){
			weaponStats = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
		}
		
		if(!isGhost){
			PoolBoss.SpawnInPool(hitFX.transform, transform.position, Quaternion.identity);

			if(!Invulnerable) {
				hit = true;
				// A flat 1 damage is dealt here, so bosses and normal enemies lose the same
				// amount.
				healthMod.RegisterDamage(1f);

				UpdateAbilityHit(ability);

				int randomAngle = Random.Range(0, 4) * 90;
				PoolBoss.SpawnInPool(gm.projHitEffect, pos, Quaternion.Euler(0, 0, randomAngle));

				if (flashRed) {
					if (healthScript.currentHealth - weaponStats.minDamage <= 0 && !aboutToDie) {
						redScript.RepeatFlashing(spriteObj);
					} else if (!redScript.flashing) {
						redScript.BlinkRed(spriteObj);
					}
				}
				
				if(stunned)	Timing.KillCoroutines(stunHandle);
				stunHandle = Timing.RunCoroutine(BeStunned(.5f), "BeStunned");
			}

			if (healthMod.currentHealth > 0)
			{
				anim.SetTrigger("Hit");
				MasterAudio.StopAllSoundsOfTransform(transform);
				if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
			}

			Timing.RunCoroutine(ProjKnockback(pos), gameObject.GetInstanceID());
		}
	}
	
	/// <summary>
	/// Repeats the weapon branch of OnCollisionEnter2D for a collision passed in directly; there is
	/// no player-invulnerability branch here.
	/// </summary>
	public void CollisionReplacement(Collision2D coll){
		if (baseTime <= 0 && coll.contacts[0].collider.tag == "Weapon") {
			if(!Invulnerable) {
				hit = true;
				baseTime = hitDelay;
				PoolBoss.SpawnInPool(hitFX.transform, coll.contacts[0].point, Quaternion.identity);
				WeaponStats _ws = coll.contacts[0].collider.gameObject.GetComponent<WeaponStats>();
				RegisterHitFromWeapon(_ws);

				int randomAngle = Random.Range(0, 4) * 90;
				Transform effect = PoolBoss.SpawnInPool(_ws.hitEffect, coll.contacts[0].point, Quaternion.Euler(0, 0, randomAngle));
				if(_ws.sizeUpEffect) effect.localScale += new Vector3(effect.localScale.x * .05f, effect.localScale.y * .05f, 1f);

				if (flashRed) {
					if (healthScript.currentHealth - _ws.minDamage <= 0 && !aboutToDie) {
						redScript.RepeatFlashing(spriteObj);
					} else if (!redScript.flashing) {
						redScript.BlinkRed(spriteObj);
					}
				}

				if (healthMod.currentHealth > 0)
				{
					anim.SetTrigger("Hit");
					MasterAudio.StopAllSoundsOfTransform(transform);
					if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
				}
				
				Timing.RunCoroutine(DoKnockback(coll), gameObject.GetInstanceID());
			} else {
				DLog.Log("Hit invulnerable enemy");
				if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.shieldHitSound);	
				PoolBoss.SpawnInPool(invulnHitFX.transform, coll.contacts[0].point, Quaternion.identity);
	
				//shield knock back
				Rigidbody2D rb2d = coll.gameObject.GetComponent<Rigidbody2D>();
				if(rb2d != null) rb2d.AddForce((coll.transform.position - transform.position).normalized * addForceInvuln);
			}
		}
	}

	/// <summary>
	/// Fixed 1 damage with a 0.5 s stun; weaponStats is looked up lazily as in ProjectileHit.
	/// </summary>
	public void ExternalHit(Collider2D coll, bool ability=false) {
		if(weaponStats == null){
			weaponStats = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
		}
		// Unlike ProjectileHit, a successful hit causes no knockback, and the stun is restarted
		// before the animation check.
		if(!Invulnerable) {
			hit = true;
			baseTime = hitDelay;
			PoolBoss.SpawnInPool(hitFX.transform, coll.transform.position, Quaternion.identity);
			hit = true;
			healthMod.RegisterDamage(1f);
			
			UpdateAbilityHit(ability);

			int randomAngle = Random.Range(0, 4) * 90;
			PoolBoss.SpawnInPool(gm.projHitEffect, coll.transform.position, Quaternion.Euler(0, 0, randomAngle));

			if (flashRed) {
				if (healthScript.currentHealth - weaponStats.minDamage <= 0 && !aboutToDie) {
					redScript.RepeatFlashing(spriteObj);
				} else if (!redScript.flashing) {
					redScript.BlinkRed(spriteObj);
				}
			}

			if(stunned)	Timing.KillCoroutines(stunHandle);
			stunHandle = Timing.RunCoroutine(BeStunned(.5f), "BeStunned");

			if (healthMod.currentHealth > 0)
			{
				anim.SetTrigger("Hit");
				MasterAudio.StopAllSoundsOfTransform(transform);
				if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
			}
		}else {
			DLog.Log("Hit invulnerable enemy");
			if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.shieldHitSound);	
			PoolBoss.SpawnInPool(invulnHitFX.transform, coll.transform.position, Quaternion.identity);

			//shield knock back
			Rigidbody2D rb2d = coll.gameObject.GetComponent<Rigidbody2D>();
			if(rb2d != null) rb2d.AddForce((coll.transform.position - transform.position).normalized * addForceInvuln);
		}
	}

	public void ExternalDamage(int dmg, Vector3 pos, bool ability=false) {
		// In demo mode damage gets through even while invulnerable; both branches knock the enemy
		// in a random direction.
		if (!Invulnerable || AppOptions.demoMode) {
			DLog.Log("Damaging enemy... with ability? " + ability);
			hit = true;
			baseTime = hitDelay;
			PoolBoss.SpawnInPool(hitFX.transform, pos, Quaternion.identity);
			hit = true;
			DLog.Log(gameObject.name + " HealthMod health b4: " + healthMod.currentHealth);
			healthMod.RegisterDamage(dmg);
			DLog.Log(gameObject.name + " HealthMod health after: " + healthMod.currentHealth);
			
			UpdateAbilityHit(ability);

			int randomAngle = Random.Range(0, 4) * 90;
			PoolBoss.SpawnInPool(gm.projHitEffect, pos, Quaternion.Euler(0, 0, randomAngle));

			if (flashRed) {
				// Compares dmg against health after the damage, so dmg 2 leaving 2 health gives 2
				// - 2 <= 0 and starts repeated flashing.
				if (healthScript.currentHealth - dmg <= 0 && !aboutToDie) {
					redScript.RepeatFlashing(spriteObj);
				} else if (!redScript.flashing) {
					redScript.BlinkRed(spriteObj);
				}
			}

			if(stunned)	Timing.KillCoroutines(stunHandle);
			stunHandle = Timing.RunCoroutine(BeStunned(.5f), "BeStunned");

			if (healthMod.currentHealth > 0)
			{
				anim.SetTrigger("Hit");
				MasterAudio.StopAllSoundsOfTransform(transform);
				if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.damageSound);
			}

			Timing.RunCoroutine(DoKnockbackFromCenter(), gameObject.GetInstanceID());
		}else {
			DLog.Log("Hit invulnerable enemy");
			if(sounds != null)	MasterAudio.PlaySoundAndForget(sounds.shieldHitSound);	
			PoolBoss.SpawnInPool(invulnHitFX.transform, pos, Quaternion.identity);
			
			Timing.RunCoroutine(DoKnockbackFromCenter(), gameObject.GetInstanceID());
		}
	}

	IEnumerator<float> DoKnockback(Collision2D coll)
	{
		// Points from the colliding object to this enemy; only x and y reach the 2D force.
		Vector3 dir = this.transform.position - coll.transform.position;
		Rigidbody2D rb2d = this.GetComponent<Rigidbody2D>();
		if(rb2d  != null) rb2d.AddForce(dir.normalized * addForce);

		yield return Timing.WaitForSeconds(.25f);
		
		hit = false;
	}
	
	IEnumerator<float> DoKnockbackFromCenter()
	{
		// A zero-length sample normalizes to zero and applies no force.
		Vector3 dir = (Vector3)Random.insideUnitCircle;
		Rigidbody2D rb2d = this.GetComponent<Rigidbody2D>();
		if(rb2d  != null) rb2d .AddForce(dir.normalized * addForce);
		
		yield return Timing.WaitForSeconds(.25f);
		
		hit = false;
	}
	
	IEnumerator<float> ProjKnockback(Vector3 pos)
	{
		Vector3 dir = this.transform.position - pos;
		Rigidbody2D rb2d = this.GetComponent<Rigidbody2D>();
		if(rb2d  != null) rb2d.AddForce(dir.normalized * addForce);
		
		yield return Timing.WaitForSeconds(.25f);

		hit = false;		
	}

	public void SRDisable(){
		sr.enabled = false;
	}

	/// <summary>
	/// Gets the component on first use, then records whether the latest damage came from an
	/// ability.
	/// </summary>
	void UpdateAbilityHit(bool ability){
		if(hitAbility == null){
			hitAbility = GetComponent<HitByAbility>();
		}
		hitAbility.hitByAbility = ability;
	}
}
