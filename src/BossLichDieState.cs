/*
 * Lich death sequence. Enter spawns a reward chest, reports the kill, then plays a darkening,
 * flashing, exploding death until a fade calls FadeDone. FadeDone sets spriteDead, which ends the
 * flash and explosion loops and despawns the boss.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class BossLichDieState : MonoBehaviour, AIState {
	
	public BossLich owner;
	public SpriteRenderer deathSprite;
	public Transform spritePivot;
	public Transform deathFX;
	public Transform deathFX2;
	public CircleCollider2D cir2d;
	public Animator anim;
	public SpriteRenderer sr;
	public HealthMod healthMod;

	GameEvents events;
	HitByAbility hitAbility;
	EndlessSpawner endSpawner;
	bool stateActive;
	internal Transform transform;
	/// <summary>
	/// Static, so one value is shared by every instance and can be read without a reference.
	/// </summary>
	public static bool dead;
	bool spriteDead;
	EnemySpawner spawner;
	
	public GameObject shadow;
	
	public int stateID{ get{ return (int)StateIDs.Die; } }

	public GameObject spriteObj;

	public float flashTime = 0.3f;
	public float solidTime = 0.3f;
	public float explodeTime = 0.5f;

	public Transform[] deathFXSpawners;
	public Transform chestPrefab;
	public GameObject staffFX;
	public SpriteRenderer staffSR;
	public SpriteRenderer deathBack;
	public StaffSpin staffSpin;
	
	
	void Awake() {
	
		transform = GetComponent<Transform>();
		dead = false;
		events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
		hitAbility = GetComponent<HitByAbility>();
	}
	void OnSpawned() {
		if (AppOptions.endless) {
			endSpawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EndlessSpawner>();
		}
		spawner = GameObject.FindGameObjectWithTag ("Spawner").GetComponent<EnemySpawner> ();
		spriteDead = false;
		dead = false;
	}
	
	#region AIState implementation
	
	public void Enter ()
	{
		stateActive = true;
		dead = true;
		Die();
	}
	
	public void Execute ()
	{
		
	}
	
	public void Exit ()
	{
		
	}

	#endregion
	void Die (){
		if (!AppOptions.endless) {
			Debug.Log ("Engaging bullet time");
			// Outside endless mode bullet time starts here; in endless mode PlayOnce starts it.
			BulletTime.engageBT = true;
		}
		MasterAudio.PlaySound3DFollowTransformAndForget (owner.sounds.deathSound, transform);
		// Stops coroutines tagged with this object's instance ID before the death coroutines
		// start.
		Timing.KillCoroutines(gameObject.GetInstanceID());
		Transform chest = PoolBoss.SpawnInPool(chestPrefab, new Vector3(transform.position.x, transform.position.y, -2f), Quaternion.identity);
		spawner.bossChest = chest;
		chest.GetComponent<SpriteRenderer>().color = Color.white;
		events.BossKilled ((int)Enemy.EnemyID.Lich, transform.position, transform);
		// Gives extra credit when the killing hit came from an ability or a dash.
		if (hitAbility.hitByAbility || PlayerControl.isDashing) {
			events.AbilityKill ();
		}
			
		cir2d.enabled = false;
		Timing.RunCoroutine(PlayOnce ("Death"));
	}

	IEnumerator<float> PlayOnce(string boolName)
	{
		MasterAudio.FadeAllPlaylistsToVolume(0f, 1f);
		if (AppOptions.endless) {
			endSpawner.bossCount--;
			// Removes one entry of 3, matching the one added when the boss spawned.
			endSpawner.bossSpawns.Remove(3);
			endSpawner.StopBossSoundtrack();
			Debug.Log ("Engaging bullettime");
			BulletTime.engageBT = true;
		}
		Debug.Log ("Dying");
		sr.enabled = false;
		deathSprite.enabled = true;
		staffSpin.StartSpin();
		staffFX.SetActive(true);
		staffSR.enabled = true;
		if (owner.teleportState.staffParticles.activeSelf) {
			owner.teleportState.StopParticles (owner.teleportState.staffParticles);
		}
		// boolName here is the animator bool name "Death".
		anim.SetBool (boolName, true);
		
		// Parented to the boss, so it moves with it until stopped at the end.
		Transform bgFX = PoolBoss.Spawn(deathFX2, transform.position, Quaternion.identity, transform);
		iTween.ColorTo (deathSprite.gameObject, Color.black, 1.0f);
		yield return Timing.WaitForSeconds(1.0f);
		Timing.RunCoroutine (Flash ());
		Timing.RunCoroutine (Explode ());
		// After 4 s the fade calls FadeDone on this object, which ends Flash and Explode.
		iTween.FadeTo (deathSprite.gameObject, iTween.Hash ("alpha", 0f, "time", 4.0f, "oncompletetarget", gameObject, "oncomplete", "FadeDone"));
		iTween.FadeTo (shadow, 0.0f, 5f);

		
		anim.SetBool (boolName, false);
		yield return Timing.WaitForSeconds(1.0f);
		MasterAudio.StopAllPlaylists();
		// Outside endless mode and the final level, every non-boss enemy with a Damage component
		// takes 10 damage. Otherwise the music is reset.
		if (!AppOptions.endless && !spawner.finalLevel) {
			GameObject[] enemies = GameObject.FindGameObjectsWithTag ("Enemy");
			if (enemies != null && enemies.Length > 0) {
				for (int i = 0; i < enemies.Length; i++) {
					AttackableMod attackable = enemies [i].GetComponent<AttackableMod> ();
					if (attackable != null && !attackable.isBoss) {
						Damage damage = enemies [i].GetComponent<Damage> ();
						if (damage != null) {
							damage.ReceiveDamage (10, false);
						}
					}
				}
			}
		} else {
			GameObject.FindGameObjectWithTag("Scripts2").GetComponent<TileFadeOut>().ResetMusic ();
		}
		yield return Timing.WaitForSeconds(2.5f);
		
		// Catches any exception from stopping bgFX and logs it instead of letting it escape the
		// coroutine.
		try{
			owner.teleportState.StopParticles (bgFX.gameObject);
		} catch(System.Exception e){
			Debug.Log ("Exception caught: " + e);
		}
	}
	public void FadeDone(){
	
		spriteDead = true; 
		PoolBoss.Despawn(transform);
		
		Debug.Log ("Done and despawned");
	}

	IEnumerator<float> Flash(){
		// Loops until FadeDone: hidden for flashTime, then shown for solidTime.
		while(!spriteDead){
			deathSprite.enabled = false;
			yield return Timing.WaitForSeconds(flashTime);
			deathSprite.enabled = true;
			yield return Timing.WaitForSeconds(solidTime);
		}
	}

	IEnumerator<float> Explode(){
		while (!spriteDead) {
			MasterAudio.PlaySound3DFollowTransformAndForget (owner.sounds.bossExplodeSound, transform);
			// Random.Range with ints excludes the upper bound, so any spawner can be chosen.
			PoolBoss.SpawnInPool(deathFX, deathFXSpawners[Random.Range(0, deathFXSpawners.Length)].position, Quaternion.identity);
		
			yield return Timing.WaitForSeconds(explodeTime);
		}
	}
}
