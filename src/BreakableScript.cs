/*
 * Breakable scenery that takes damage from weapon contacts, from the player during an
 * invulnerability power-up and from direct Damage calls. It swaps to a damage sprite at half
 * health and breaks when health reaches zero. Every damage path lowers health and then runs
 * CheckForDeath. On the first zero crossing, CheckForDeath fades the sprite, disables the active
 * collider, spawns effects and calls the DeathSpawn, then either schedules a timed regrow or
 * despawns to the pool. Start caches the components, starting health and sprite, which Respawn and
 * the Wait coroutine later restore.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DarkTonic.MasterAudio;
using MEC;
using DG.Tweening;

public class BreakableScript : MonoBehaviour {

	/// <summary>
	/// Hit cooldown. Update lowers it every frame, and collision hits are accepted only at or below
	/// zero, after which it is set to delay. With 0.25, at most one collision hit lands per quarter
	/// second.
	/// </summary>
	private float baseTime;
	private float delay = 0.25f;
	
	public int health;
	private int originalHealth;
	/// <summary>
	/// Rounded-up threshold for the damage sprite: a starting health of 5 gives 3, and 4 gives 2.
	/// </summary>
	private int halfHealth;
	
	public bool death;
	private bool deathChecked;
	public bool spriteChanged;
	private SpriteRenderer sr;
	private BoxCollider2D bc2d;
	
	private CircleCollider2D cir2d;
	/// <summary>
	/// True when there is no BoxCollider2D, so the CircleCollider2D is the one toggled on break and
	/// respawn.
	/// </summary>
	private bool cirCollider;
	
	public Sprite damageSprite;
	private Sprite originalSprite;
	private bool hasDamageSprite;
	private int specialUrn;
	private GameEvents events;
	private WeaponStats ws;
	public Transform player;
	
	public Transform breakableFX;
	public Transform halfDmgFX;
	public Transform spawnFX;
	public Transform hitFX;
	public bool enemyDeath;
	private GameplayManager gm;
	public int backForce;
	public DeathSpawn ds;
	public float randomRespawnTimeMin;
	public float randomRespawnTimeMax;
	public bool bSpawnItem = true;
	
	private bool started;

	[SoundGroupAttribute]
	public string deathSoundName;
	[SoundGroupAttribute]
	public string hitSoundName;

	void Start () {
		gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
		player = GameObject.FindGameObjectWithTag("Player").transform;
		sr = GetComponent<SpriteRenderer>();
		bc2d = GetComponent<BoxCollider2D>();
		if (bc2d == null){
			cir2d = GetComponent<CircleCollider2D>();
			cirCollider = true;
		}
		originalSprite = sr.sprite;
		originalHealth = health;
		events = GameObject.Find("Scripts").GetComponent<GameEvents>();
		if (damageSprite != null){
			hasDamageSprite = true;
		}
		halfHealth = Mathf.CeilToInt(health / 2f);
		ws = GetWeaponStats();
		started = true;
	}
	
	void OnEnable(){
		GameEvents.weaponChangeEvent += HandleWeaponChangeEvent;
		GameEvents.gameReset += HandleGameReset;
		// Start sets started, so the first enable skips Respawn. Later enables, such as reuse
		// after WaitAndDestroy despawns the object, restore full health, sprite and collider.
		if (started){
			Respawn();
		}
	}
	
	void OnDisable(){
		GameEvents.weaponChangeEvent -= HandleWeaponChangeEvent;
		GameEvents.gameReset -= HandleGameReset;
	}
	
	void HandleWeaponChangeEvent (int specialAbility)
	{
		// Fetched again so damage uses the stats on whatever object is now tagged Weapon.
		ws = GetWeaponStats();
	}

	void HandleGameReset ()
	{
		if (this.gameObject.activeSelf){
			Respawn();
		}
	}
	
	void Update () {
		baseTime -= Time.deltaTime;
	}
	
	void OnCollisionEnter2D (Collision2D coll){


		// Only weapon contacts, or the player while invulnerable, deal damage, and only once the
		// cooldown has run out.
		if (baseTime <= 0 && coll.contacts[0].collider.tag == "Weapon"){
			PoolBoss.SpawnInPool(hitFX, coll.contacts[0].point, Quaternion.identity);
			int dmg = 0;
			// A specialAbility of 2 replaces the weapon's own Damage() with a flat 20.
			if (ws.specialAbility == 2){
				dmg = 20;
			}else{
				dmg = ws.Damage();
			}
			// Rotates the hit effect by a random multiple of 90 degrees: 0, 90, 180 or 270.
			int angle = Random.Range(0, 4) * 90;
			Transform clone = PoolBoss.SpawnInPool(ws.hitEffect, coll.contacts[0].point, Quaternion.Euler(0,0,angle));
			if (ws.sizeUpEffect){
				clone.transform.localScale += new Vector3(clone.localScale.x * 0.05f, clone.localScale.y * 0.05f, 1);
			}
			baseTime = delay;

			health -= dmg;
			CheckForDeath();
			// After a killing blow deathChecked is already true, so the hit sound is skipped and
			// only the death sound plays.
			if (!deathChecked){
				MasterAudio.PlaySoundAndForget(hitSoundName);
			}
			// Pushes the player away from this object, toward the colliding object, by backForce.
			player.GetComponent<Rigidbody2D>().AddForce((coll.transform.position - transform.position) * backForce);
		}else if (baseTime <= 0 && (coll.contacts[0].collider.tag == "Player") && PowerUpManager.isInvulnerable){
			PoolBoss.SpawnInPool(hitFX, coll.contacts[0].point, Quaternion.identity);
			int dmg = 1;
			baseTime = delay;
			health -= dmg;
			CheckForDeath();
			if (!deathChecked){
				MasterAudio.PlaySoundAndForget(hitSoundName);
			}
			player.GetComponent<Rigidbody2D>().AddForce((coll.transform.position - transform.position) * backForce);
		}
	}
	
	/// <summary>
	/// Code-driven damage that ignores the cooldown but still resets it, and plays no hit sound.
	/// </summary>
	public void Damage(Vector3 contact, int dmg){
		PoolBoss.SpawnInPool(hitFX, contact, Quaternion.identity);

		baseTime = delay;

		health -= dmg;
		CheckForDeath();
			int angle = Random.Range(0, 4) * 90;
			PoolBoss.SpawnInPool(gm.projHitEffect, contact, Quaternion.Euler(0,0,angle));
	}
	
	void LerpAlpha(){
				ShortcutExtensions43.DOFade(sr, 0.0f, 0.5f);

	}
	
	void CheckForDeath(){
		// Runs before the death test, so a single hit from full health to zero still swaps in the
		// damage sprite and its effect.
		CheckForDmgSprite();
		if (health <= 0){
			// The death sound plays on every call with health at or below zero. The breaking steps
			// below run once per life, guarded by deathChecked.
			MasterAudio.PlaySoundAndForget(deathSoundName);
			if (!deathChecked){
				// A set enemyDeath suppresses the BrokeObject event for this one break and is then
				// cleared. Breaks during the tutorial also skip it.
				if (!enemyDeath){
				if (!Tutorial.inTutorial){
				events.BrokeObject(1, transform.position);
				}
				}else{
				enemyDeath = false;	
				}
				death = true;
				LerpAlpha();
				// A nonzero minimum respawn time makes the object regrow in place. A zero minimum
				// returns it to the pool after two seconds.
				if (randomRespawnTimeMin != 0){
					Timing.RunCoroutine(Wait(1));
				}else{				
					Timing.RunCoroutine(WaitAndDestroy());
				}
				if (cirCollider){
					cir2d.enabled = false;
				}else{
					bc2d.enabled = false;
				}
				PoolBoss.SpawnInPool(breakableFX, transform.position, Quaternion.identity);
				if (bSpawnItem){
				ds.OnDeath();
				}
				deathChecked = true;
			}
		}
	}
	
	void CheckForDmgSprite(){
		if (health <= halfHealth && spriteChanged == false && hasDamageSprite == true){
			spriteChanged = true;
			sr.sprite = damageSprite;
			if (halfDmgFX != null){
				PoolBoss.SpawnInPool(halfDmgFX, transform.position, Quaternion.identity);
			}else{
				PoolBoss.SpawnInPool(breakableFX, transform.position, Quaternion.identity);
			}
		}
	}
	
	/// <summary>
	/// Regrow in place: after the random delay, health, sprite and deathChecked are restored, but
	/// the collider stays off for a further 1.5 seconds.
	/// </summary>
	IEnumerator<float> Wait(float duration) {
	 	yield return Timing.WaitForSeconds(duration);
		if (cirCollider){
			cir2d.enabled = false;
		}else{
			bc2d.enabled = false;
		}
	 	yield return Timing.WaitForSeconds(Random.Range(randomRespawnTimeMin, randomRespawnTimeMax));
		PoolBoss.SpawnInPool(spawnFX, transform.position, Quaternion.identity);
		
	 	 sr.sprite = originalSprite;
		 sr.color = new Color(1f, 1f, 1f, 1f);
		 health = originalHealth;
		 deathChecked = false;
		spriteChanged = false;
				ShortcutExtensions43.DOFade(sr, 1f, 0.1f);
		yield return Timing.WaitForSeconds(1.5f);
		if (cirCollider){
			cir2d.enabled = true;
		}else{
			bc2d.enabled = true;
		}
	}

	/// <summary>
	/// Full reset used on enable and on game reset. Unlike Wait, it re-enables the collider at once
	/// and clears death.
	/// </summary>
	public void Respawn(){
		 sr.sprite = originalSprite;
		 sr.color = new Color(1f, 1f, 1f, 1f);
		 health = originalHealth;
		 deathChecked = false;
		spriteChanged = false;
		death = false;
		ShortcutExtensions43.DOFade(sr, 1f, 0.1f);
		if (cirCollider){
			cir2d.enabled = true;
		}else{
			bc2d.enabled = true;
		}
	}
	
	IEnumerator<float> WaitAndDestroy() {
	 	yield return Timing.WaitForSeconds(2);
			PoolBoss.Despawn(transform);
	}
	
	WeaponStats GetWeaponStats(){
		return GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
	}

}
