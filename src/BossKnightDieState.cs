/*
 * Runs the knight boss's death sequence when the state machine enters this state. Enter sets the
 * shared dead flag and calls Die, which plays the death sound, disables the collider and starts
 * PlayOnce. PlayOnce updates endless-mode boss counts, spawns the reward chest, reports the kill,
 * swaps in the death sprite, then starts the Flash and Explode loops and fades the sprite. Those
 * loops run until FadeDone sets spriteDead and despawns the object. OnSpawned must run before
 * Enter, because PlayOnce relies on the spawner references it finds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class BossKnightDieState : MonoBehaviour, AIState {
	public int stateID{
		get{return 5;}
	}
	
	public float flashTime = .3f;
	public float solidTime = .3f;
	public float explodeTime = .5f;
	
	public BossKnight owner;
	public Transform spritePivot;
	public Transform deathFX;
	public Transform deathFX2;
	/// <summary>
	/// Static, so it is shared by every knight instance; it is reset on Awake and OnSpawned.
	/// </summary>
	public static bool dead;
	private bool stateActive;
	public CircleCollider2D cir2d;
	public Animator anim;
	public SpriteRenderer sr;
	bool spriteDead;
	
	private Transform dfx2;
	
	public Transform[] deathFXSpawners;
	public Transform chestPrefab;
	EnemySpawner spawner;
	public SpriteRenderer staffSR;
	public StaffSpin staffSpin;
	public SpriteRenderer deathSprite;
	public GameEvents events;
	private EndlessSpawner endSpawner;
	private HitByAbility hitAbility;
	
	public HealthMod healthMod;
	public GameObject shadow;
	public GameObject spriteObj;
	
	 [HideInInspector]
    internal new Transform transform;

    void Awake()
    {
        transform = GetComponent<Transform>();
        dead = false;
        events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
        hitAbility = GetComponent<HitByAbility>();
    }

    void OnSpawned()
    {
    	// endSpawner is looked up only in endless mode, and PlayOnce reads it only under the same
    	// check.
    	if (AppOptions.endless){
    		endSpawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EndlessSpawner>();
    	}
    	spawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EnemySpawner>();
    	spriteDead = false;
    	dead = false;
    }

    public void Enter() {
        stateActive = true;
        dead = true;
        Die();
    }
    
    public void Execute() {
    	
    }
    
    public void Exit() {
    }

    void Die()
    {
		if (!AppOptions.endless){
			DLog.Log ("Engaging bullet time");
			BulletTime.engageBT = true;
		}
		MasterAudio.PlaySound3DFollowTransformAndForget (owner.sounds.deathSound, transform);
		// Ends any flash or explode loops left running from an earlier pass before the death
		// sequence restarts.
		StopAllCoroutines();
		cir2d.enabled = false;
		StartCoroutine(PlayOnce("Death"));
	}
	
	IEnumerator PlayOnce(string boolName) {
		if (owner.pointer != null)
			owner.pointer.OnDeath();

		
		if (AppOptions.endless){
    		endSpawner.bossCount --;
    		// Removes the value 2 from bossSpawns; BossKilled below is also passed 2.
    		endSpawner.bossSpawns.Remove(2);
    		endSpawner.StopBossSoundtrack();
    		
    	}
    	MasterAudio.FadeAllPlaylistsToVolume(0, 1);
    	// The chest is spawned at z -2.
    	Transform chest = PoolBoss.SpawnInPool(chestPrefab, new Vector3(transform.position.x, transform.position.y, -2f), Quaternion.identity);
		spawner.bossChest = chest;
		
		SpriteRenderer chestSR = chest.GetComponent<SpriteRenderer>();
		// Recolors the chest only when it has a SpriteRenderer.
		if (chestSR != null)
			chest.GetComponent<SpriteRenderer>().color = Color.white;
			
		events.BossKilled(2, transform.position, transform);
    	
		// Reports an ability kill when hitAbility.hitByAbility is set or PlayerControl.isDashing
		// is true at the moment of death.
		if (hitAbility.hitByAbility || PlayerControl.isDashing){
			events.AbilityKill();
		}
		
		DLog.Log ("Dying");

		sr.enabled = false;
		deathSprite.enabled = true;
		
		
		staffSpin.StartSpin();
		staffSR.enabled = true;
		
		if (!AppOptions.endless){
			DLog.Log ("Engaging bullettime");
			BulletTime.engageBT = true;
		}
		
		anim.SetBool(boolName, true);
		
		// Disabling both owner circles stops the corpse from colliding or firing triggers during
		// the long fade.
		owner.colCir2d.enabled = false;
		owner.trigCir2d.enabled = false;
		
		yield return new WaitForSeconds(.1f);
		
		DLog.Log ("playing deathfx2");
		// Spawned as a child of this transform and kept in dfx2 so FadeDone can despawn it along
		// with the boss.
		dfx2 = PoolBoss.Spawn(deathFX2, transform.position, Quaternion.identity, transform);
		
		// The one-second darkening matches the wait that follows, so Flash starts on a fully black
		// sprite.
		deathSprite.DOColor(Color.black, 1f);
		
		yield return new WaitForSeconds (1f);
		
		StartCoroutine(Flash());
		StartCoroutine(Explode());

		// FadeDone despawns this object, which ends the Flash and Explode loops because they check
		// spriteDead.
		deathSprite.DOFade(0, 4f).OnComplete( FadeDone );
		shadow.GetComponent<SpriteRenderer>().DOFade(0, 5f);
		anim.SetBool(boolName, false);
		yield return new WaitForSeconds (1f);
		yield return new WaitForSeconds (1f);
		
		MasterAudio.StopAllPlaylists();
		
		// Outside endless mode and the final level, every other object tagged Enemy takes 10
		// damage; otherwise the music is reset.
		if (!AppOptions.endless && !spawner.finalLevel){
			GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
			
			if (enemies.Length > 0){
				for (int i = 0; i < enemies.Length; i++){
					if (enemies[i] != null && enemies[i] != this.gameObject){
						Damage damageScript = enemies[i].GetComponent<Damage>();
						if (damageScript != null){
							damageScript.ReceiveDamage(10, false);
						}
					}
				}
			}
		}else{
			GameObject.FindGameObjectWithTag("Scripts2").GetComponent<TileFadeOut>().ResetMusic();
		}
		yield return new WaitForSeconds (2.5f);
	}
	
	public void FadeDone(){
		// Set before despawning so the Flash and Explode loops exit at their next check.
		spriteDead = true;
		PoolBoss.Despawn(dfx2);
		PoolBoss.Despawn(transform);
		DLog.Log ("Done and despawned");
	}
	
	IEnumerator Flash(){
		// Each cycle hides the sprite for flashTime and then shows it for solidTime, which is 0.6
		// seconds with the defaults.
		while (!spriteDead){
			deathSprite.enabled = false;
			yield return new WaitForSeconds(flashTime);
			deathSprite.enabled = true;
			yield return new WaitForSeconds(solidTime);
		}
	}
	
	IEnumerator Explode(){
		while (!spriteDead){
			MasterAudio.PlaySound3DFollowTransformAndForget(owner.sounds.bossExplodeSound, transform);
			// deathFXSpawners must not be empty, because Random.Range(0, 0) returns 0 and indexing
			// an empty array throws. With explodeTime 0.5, this spawns two explosions per second.
			PoolBoss.SpawnInPool(deathFX, deathFXSpawners[Random.Range(0, deathFXSpawners.Length)].position, Quaternion.identity);
			yield return new WaitForSeconds(explodeTime);
		}
	}
}
