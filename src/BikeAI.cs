/*
 * Drives a pooled enemy that, on spawn, snaps its offset to the player (or, for intro variants,
 * the UI player) onto one axis and dashes along it, then wanders in 0.75-unit steps. A periodic
 * raycast that finds the player ahead triggers a shake-then-dash, and a damaging hit triggers a
 * delayed dash at the player. Every coroutine runs under the GameObject's instance ID, so each
 * state change kills that whole group and starts the next coroutine. Update consumes hit flags
 * from a Damage component, routes them to one of three Damage overloads, and runs the death
 * sequence once when HealthScript reports death.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PlayFab.ClientModels;
using DarkTonic.MasterAudio;
using MEC;
using PathologicalGames;
public class BikeAI : MonoBehaviour {
	
	/// <summary>
	/// Set on spawn and cleared at death; BikeAIControl's wander loop keeps running only while it
	/// is true.
	/// </summary>
	private bool runCoroutines;
    
	/// <summary>
	/// Values 1, 2 and 3 pick paletteTexs[0], [1] and [2] on spawn; any other value leaves the
	/// palette texture unchanged.
	/// </summary>
	public int typeInt;
	public UIindicator pointer;
	public Transform shadow;
	public Animator anim;
	public Vector3 travelDir;
	private int animDir;
	/// <summary>
	/// Cooldown counted down in Update; the collision and damage paths act only when it is at or
	/// below zero and reset it to delay (0.1 s), so one contact can't register on consecutive
	/// frames.
	/// </summary>
	private float baseTime;
	GameEvents events;
	/// <summary>
	/// Facing code shared with the animator's "Direction" int: 1 up, 2 right, 3 down, 4 left.
	/// Damage(int, Vector3) reads it to decide which side is exposed.
	/// </summary>
	private int directionInt;
	public HealthScript healthscript;
	Vector3 lastDirection;
	public bool deathChecked;
	Vector3 relativePosition;
	/// <summary>
	/// Axis last chosen by PickRandomDir or InstantDash; Damage(int, Collision2D) compares contact
	/// normals against it to decide whether the shield blocks.
	/// </summary>
	public Vector3 direction;
	/// <summary>
	/// When false, the shield check never blocks and the shadow is shrunk on spawn.
	/// </summary>
	public bool shielded = true;
	private float delay = 0.1f;
	private float raycastTimer;
	public float h = 0.5f;
	public LayerMask layerMask = 65536;
	public float travelSpeed = 2f;
	public float raycastFreq = 0.25f;
	bool hit;
	Color startColor;
	public Transform coinPrefab;
	Vector3 playerPosition;
	Vector3 initialCharge;
	int x, y;
	public Damage dmgScript;
	public Transform hitFX1, hitFX2;
	public Transform blockFX;
	public Transform deathFX;
	public Transform dashFX;
	public Transform dashFXUI;
	public Transform deathFXUI;
	public Transform blockFXUI;
	public Transform spawnFXUI;
	public int hitForce = 100;
	public bool dumbNut;
	public bool introNut;
	/// <summary>
	/// Set when a player-triggered or damage-triggered dash is queued and cleared when wandering
	/// restarts; while set, Update skips the player scan and hits don't fire the "Hit" trigger.
	/// </summary>
	bool hitDashing;
	public Vector3 shakeVector;
	public float shakeTimer;
	public float shakeStrength;
	public float shakeVibrato;
	public DeathSpawn ds;
    public SpriteRenderer sr;
    /// <summary>
    /// True until the spawn dash finishes its movement loop; together with hitDashing it makes a
    /// breakable collision stop the dash and damage the breakable.
    /// </summary>
    bool firstCharge;
    /// <summary>
    /// MoveToPoint and DashAtPlayer both stop their movement loops as soon as this goes false,
    /// which the breakable collision path does.
    /// </summary>
    bool safeToMove = true;
    bool hitBreakable = false;
    public CircleCollider2D breaker;
    /// <summary>
    /// Dash effect spawned as a child during a dash; despawned on death or when a dash is cut short
    /// by a breakable.
    /// </summary>
    private Transform dfx;
    Transform player;
	public Transform spawnFX;
	public bool menuMonster;
	WeaponStats wstats;
	HitByAbility hitAbility;
	Transform demo1, demo2;
	bool targetDemo1;
	bool charging;
	public FlashRed redScript;
	/// <summary>
	/// Once set, Update stops its own red pulse and redScript's repeated flashing is used instead.
	/// </summary>
	bool aboutToDie;
	public Transform invulnHitEffect;
	public bool flashRed = true; 
    public Texture2D[] paletteTexs;
    public EnemySounds sounds;
    [SoundClip]
    public string shieldHitSound = "Player - Hit Enemy Shield 07";
	public Transform[] introPositions;
	public Transform uiPlayer;
	AbilityMenu abilityMenu;
	void Start(){
		introPositions = new Transform[2];
		hitAbility = GetComponent<HitByAbility>();
	}
	/// <summary>
	/// Resets per-life state so a reused instance starts fresh, then picks the opening move. The
	/// colour is set to white before startColor is read below, so startColor is white.
	/// </summary>
	void OnSpawned(){
		runCoroutines = true;
		if(introNut){
			demo1 = GameObject.Find("DemoPlacement2").transform;
			demo2 = GameObject.Find("DemoPlacement3").transform;
			abilityMenu = GameObject.Find("AbilityGroup").GetComponent<AbilityMenu>();
		}
		if(!shielded){
			shadow.localScale = new Vector3(0.75f, 0.75f, 1f);
		}
		hit = false;
		aboutToDie = false;
		safeToMove = true;
		hitBreakable = false;
		GetComponent<Renderer>().material.color = Color.white;
        breaker.enabled = false;
        sr.enabled = false;
        switch(typeInt){
		    case 1:
                sr.material.SetTexture("_PaletteTex", paletteTexs[0]);
                break;
		    case 2:
                sr.material.SetTexture("_PaletteTex", paletteTexs[1]);
                break;
		    case 3:
                sr.material.SetTexture("_PaletteTex", paletteTexs[2]);
                break;
        }
		if(!menuMonster){
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.spawnSound, transform);
		}
        firstCharge = true;
		transform.localScale = Vector3.one;
        healthscript = GetComponent<HealthScript>();
		healthscript.hp = healthscript.maxHP;
		healthscript.dead = false;
		GetComponent<CircleCollider2D>().enabled = true;
		deathChecked = false;
		if(!introNut && !dumbNut){
	    	// Spawn effect is offset 2 units in -z from the enemy; intro and dumbNut variants use
	    	// the UI effect instead.
	    	PoolBoss.SpawnInPool(spawnFX, new Vector3(transform.position.x, transform.position.y, transform.position.z - 2f), Quaternion.identity);
		}
		else{
	    	PoolBoss.SpawnInPool(spawnFXUI, new Vector3(transform.position.x, transform.position.y, transform.position.z - 2f), Quaternion.identity);
		}
		events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
        startColor = GetComponent<Renderer>().material.color;
        raycastTimer = raycastFreq;
		direction = new Vector3(0, 0, 0);
		lastDirection = new Vector3(0, 0, 0);
        player = GameObject.Find("Character").transform;
		if(!introNut){
        	DLog.Log("Not intronut");
			playerPosition = player.position;
		}
		else{
			uiPlayer = GameObject.FindGameObjectWithTag("UIPlayer").transform;
			DLog.Log("Intronut");
			playerPosition = uiPlayer.position;
		}
		// Snap example: offset (3, -5) has |y| = 5 as the larger part and y < 0, so initialCharge
		// becomes (0, -1, 0) and directionInt 3. On a tie between |x| and |y|, the horizontal
		// branch wins.
		initialCharge = playerPosition - transform.position;
        float maxV3 = Mathf.Max(Mathf.Abs(initialCharge.x), Mathf.Abs(initialCharge.y));
        if(Mathf.Abs(initialCharge.x) == maxV3){
            if(initialCharge.x < 0){
                initialCharge.x = -1f;
                initialCharge.y = 0f;
                initialCharge.z = 0f;
                directionInt = 4;
                anim.SetInteger("Direction", 4);
            }
            else{
                initialCharge.x = 1f;
                initialCharge.y = 0f;
                initialCharge.z = 0f;
                directionInt = 2;
                anim.SetInteger("Direction", 2);
            }
                
        }
        else{
            if(initialCharge.y < 0){
                initialCharge.x = 0f;
                initialCharge.y = -1f;
                initialCharge.z = 0f;
                directionInt = 3;
                anim.SetInteger("Direction", 3);
            }
            else{
                initialCharge.x = 0f;
                initialCharge.y = 1f;
                initialCharge.z = 0f;
                directionInt = 1;
                anim.SetInteger("Direction", 1);
            }
        }
		GetComponent<Renderer>().material.color = Color.white;
		sr.enabled = true;
        DLog.Log("Made it to dash section");
        // Menu monsters start wandering at once. Intro variants dash to demo2 in 0.3 s. Ordinary
        // ones dash 3 units along the snapped axis in 0.5 s. Non-menu dumbNut ones start no
        // coroutine here.
        if(!menuMonster){
			if(!introNut && !dumbNut){
				Timing.RunCoroutine(DashAtPlayer(transform.position, transform.position + initialCharge*3f, 0.5f), gameObject.GetInstanceID());
			}
			else if(!dumbNut){
				Timing.RunCoroutine(DashAtPlayer(transform.position, demo2.position, 0.3f), gameObject.GetInstanceID());
			}
		}
		else{
			Timing.RunCoroutine(BikeAIControl(), gameObject.GetInstanceID());
		}
	}
	void LateUpdate(){
		// Runs after the frame's updates, so for these variants this scale overrides the
		// Vector3.one set at spawn and death.
		if(introNut || dumbNut){
			transform.localScale = new Vector3(0.65f, 0.65f, 1f);
		}
	}
	void OnEnable(){
		// Menu monsters run the spawn and despawn handlers from enable and disable.
		if(menuMonster){
			OnSpawned();
		}
	}
	void OnDisable(){
		if(menuMonster){
			OnDespawned();
		}
	}
	void OnDespawned(){
        DLog.Log("Despawn");
        // Because all coroutines are tagged with this instance ID, this stops every one the
        // instance started.
        Timing.KillCoroutines(gameObject.GetInstanceID());
	}

    // Update is called once per frame
    void Update()
    {
        baseTime -= Time.deltaTime;
        raycastTimer -= Time.deltaTime;
        // Flags are cleared as they are consumed so each hit is applied once; ignoreShield hits go
        // to the plain overload, which has no facing check.
        if(dmgScript.hitWithShot){
            dmgScript.hitWithShot = false;
            Damage(dmgScript.dmgValue, dmgScript.contactPoint);
        }
        if(dmgScript.hit && dmgScript.ignoreShield){
            dmgScript.hit = false;
            dmgScript.ignoreShield = false;
            Damage(dmgScript.dmgValue);
        }
		// deathChecked keeps this block to once per life; the coroutines are killed before
		// PlayOnce is started under the same ID, so PlayOnce survives.
		if(healthscript.dead && !deathChecked){
			if(dfx != null){
				PoolBoss.Despawn(dfx);
			}
            runCoroutines = false;
			deathChecked = true;
			DLog.Log("Killing coroutine");
			Timing.KillCoroutines(gameObject.GetInstanceID());
			GetComponent<CircleCollider2D>().enabled = false;
            if(!introNut && !dumbNut){
				PoolBoss.SpawnInPool(deathFX, new Vector3(transform.position.x, transform.position.y, transform.position.z - 2f), Quaternion.identity);
			}
			else{
				PoolBoss.SpawnInPool(deathFXUI, new Vector3(transform.position.x, transform.position.y, transform.position.z + 2f), Quaternion.identity);
			}
			// ds.OnDeath is skipped for objects carrying an IsMenuMonster component.
			if(gameObject.GetComponent<IsMenuMonster>() == null){
				ds.OnDeath();
			}

			if(pointer != null){
				pointer.OnDeath();
			}
			Timing.RunCoroutine(PlayOnce("Death"), gameObject.GetInstanceID());
		}
		// Every raycastFreq seconds, unless dead or already dash-queued, probes ahead along
		// travelDir for the player.
		if(!healthscript.dead && raycastTimer<=0 && !hitDashing ){
            RaycastHit2D rayHit = CheckForCollisions(travelDir*2f);
			if(rayHit.transform != null){
				if(rayHit.transform.name == "Character"){
					hitDashing = true;
					DLog.Log("Killing coro");
                    Timing.KillCoroutines(gameObject.GetInstanceID());
                    // After the shake, dashes 2 units along travelDir over 0.5 s.
                    Timing.RunCoroutine(PlayerHitDash(transform.position, transform.position + travelDir*2f, 0.5f), gameObject.GetInstanceID());
				}
			}
		    raycastTimer = raycastFreq;
        }
		// PingPong over 0.25 divided by 0.25 gives 0..1 on a 0.5 s cycle; for example, Time.time
		// 0.3 gives PingPong 0.2 and lerp 0.8. A new FlashRed starts on each frame this holds, and
		// the first to finish after 0.5 s clears hit.
		if(!healthscript.dead && hit && !aboutToDie){
			float lerp = Mathf.PingPong(Time.time, 0.25f) / 0.25f;
			GetComponent<Renderer>().material.color = Color.Lerp(startColor, Color.red, lerp);   
			Timing.RunCoroutine(FlashRed(), gameObject.GetInstanceID());
		}
		
    }
	/// <summary>
	/// Shakes for shakeTimer seconds with an alert sound and starts the dash 0.1 s before the shake
	/// ends; charging is true only during the wait.
	/// </summary>
	IEnumerator<float> PlayerHitDash(Vector3 pos, Vector3 tar, float time){
		charging = true;
		transform.DOShakePosition(shakeTimer, shakeStrength, 9, 90);
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(sounds.alertSound, transform);
		yield return Timing.WaitForSeconds(shakeTimer - 0.1f);
		charging = false;
		Timing.RunCoroutine(DashAtPlayer(pos, tar, time), transform.gameObject.GetInstanceID());
	}
	/// <summary>
	/// Random.Range with int bounds excludes the upper value, so rolls are 1..8. Rolls 1 to 4 give
	/// a fixed axis at 1/8 each, and 5 to 8 (half the time) give the axis toward the player,
	/// snapped the same way as in OnSpawned. Writes direction and directionInt as side effects.
	/// </summary>
	Vector3 PickRandomDir(){
        int travelDecide = Random.Range(1,9);
		switch(travelDecide){
		    case 1:
				direction = Vector3.up;
				directionInt = 1;
                break;
		    case 2:
				direction = Vector3.right;
				directionInt = 2;
                break;
		    case 3:
				direction = Vector3.down;
				directionInt = 3;
                break;
		    case 4:
				direction = Vector3.left;
				directionInt = 4;
                break;
		    case 5:
		    case 6:
		    case 7:
		    case 8:
				playerPosition = player.position;
				direction = playerPosition - transform.position;
                float maxV3 = Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
                if(Mathf.Abs(direction.x) == maxV3){
                    if(direction.x < 0){
						direction = Vector3.left;
				        directionInt = 4;
                    }
                    else{
						direction = Vector3.right;
				        directionInt = 2;
                    }
                        
                }
                else{
                    if(direction.y < 0){
						direction = Vector3.down;
				        directionInt = 3;
                    }
                    else{
						direction = Vector3.up;
				        directionInt = 1;
                    }
                }
                break;
            default:
                break;
        }
		return direction;
	}

	IEnumerator<float> BikeAIControl (){
		if(introNut){
			DLog.Log("Waiting in bikeAIcontrol");
			yield return Timing.WaitForSeconds(1f);
			Transform target;
			// Dashes toward whichever demo placement is farther from the enemy.
			if(Vector3.Distance(transform.position, demo1.position) >
			   Vector3.Distance(transform.position, demo2.position)){
				target = demo1;
			}
			else{
				target = demo2;
			}
			Timing.RunCoroutine(DashAtPlayer(transform.position, target.position, 0.3f), transform.gameObject.GetInstanceID());
		}
		else if(!healthscript.dead){
			travelDir = PickRandomDir();
			hitDashing = false;
            // Each pass probes 0.75 units ahead. If the way is clear it steps, and if blocked it
            // rerolls until the axis changes, then steps. A fresh axis is picked after every step
            // whether or not it was blocked.
            while(runCoroutines == true){
				RaycastHit2D rayHit = CheckForCollisions(travelDir*0.75f);
				if(rayHit.transform == null){
                    safeToMove = true;
					anim.SetInteger("Direction", directionInt);
					// MoveToPoint runs under the same ID, and WaitUntilDone holds this loop until
					// the step ends, so a kill by ID stops both.
					CoroutineHandle handle = Timing.RunCoroutine(MoveToPoint(this.transform.position, this.transform.position + travelDir*0.75f, travelSpeed), gameObject.GetInstanceID());
					yield return Timing.WaitUntilDone(handle);
				}
				else{
					lastDirection = travelDir;
					// PickRandomDir can return the blocked axis again, so it is retried once per
					// frame until it differs.
					while(travelDir == lastDirection){
						travelDir = PickRandomDir();
						yield return Timing.WaitForOneFrame;
					}
					anim.SetInteger("Direction", directionInt);
					CoroutineHandle handle = Timing.RunCoroutine(MoveToPoint(this.transform.position, this.transform.position + travelDir*0.75f, travelSpeed), gameObject.GetInstanceID());
					yield return Timing.WaitUntilDone(handle);
				}
				travelDir = PickRandomDir();
                yield return Timing.WaitForOneFrame;
			}
		}
	}
	/// <summary>
	/// Branches are checked in order: breakable (with cooldown and hitBreakable guard), blocker (no
	/// cooldown), weapon, then the player while invulnerable.
	/// </summary>
	void OnCollisionEnter2D (Collision2D coll){
		if(baseTime <= 0 && coll.transform.tag == "Breakable" && !hitBreakable){
            safeToMove = false;
            hitBreakable = true;
			Timing.RunCoroutine(BreakablePause(), gameObject.GetInstanceID()); 
        	baseTime = delay;
            // Only a collision during a dash or the spawn charge stops the body, removes the dash
            // effect and deals 10 damage to the breakable.
            if(hitDashing || firstCharge){
			    DLog.Log("Killing coro");
                Timing.KillCoroutines(gameObject.GetInstanceID());
                GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				if(dfx!=null){
					PoolBoss.Despawn(dfx);
				}
                BreakableScript bs = coll.gameObject.GetComponent<BreakableScript>();
                if(bs != null){
                    coll.gameObject.GetComponent<BreakableScript>().Damage(coll.contacts[0].point, 10);
                }
            }
            DLog.Log("Killing coro");
            // Either way, all coroutines stop and WaitAndRevert resumes wandering after 0.5 s.
            Timing.KillCoroutines(gameObject.GetInstanceID());
            Timing.RunCoroutine(WaitAndRevert(), gameObject.GetInstanceID()); 
		}
		else if (coll.gameObject.tag == "Blocker"){
			DLog.Log("WOOL: I hit a blocker " + gameObject.name);
            Timing.KillCoroutines(gameObject.GetInstanceID());
			// Restarting BikeAIControl picks a new random axis immediately.
			Timing.RunCoroutine(BikeAIControl(), gameObject.GetInstanceID());
		}
        else if (baseTime <= 0 && coll.contacts[0].collider.tag == "Weapon"){
            baseTime = delay;
            WeaponStats ws = coll.contacts[0].collider.gameObject.GetComponent<WeaponStats>();
            int weaponDamage = 0;
            if(ws != null){
				weaponDamage = ws.Damage();
            }
            // The collision overload decides shield blocking from the contact normal and reads
            // damage from the contact's WeaponStats.
            Damage(weaponDamage, coll);
		}		
        else if (baseTime <= 0 && coll.contacts[0].collider.gameObject.tag == "Player" && PowerUpManager.isInvulnerable){
            baseTime = delay;
			Damage(1);
			int angle = Random.Range(0,4) * 90;
			if(invulnHitEffect != null){
				PoolBoss.SpawnInPool(invulnHitEffect, coll.contacts[0].point, Quaternion.Euler(0,0,angle));
			}
		}
	}
	/// <summary>
	/// Any trigger contact with a Breakable-tagged object deals 10 damage to it at that object's
	/// own position.
	/// </summary>
	void OnTriggerEnter2D(Collider2D coll){	
		if(coll.transform.tag == "Breakable"){
			DLog.Log("Darknut got stuck, breaking free");
			BreakableScript bs = coll.gameObject.GetComponent<BreakableScript>();
			if(bs != null){
				coll.gameObject.GetComponent<BreakableScript>().Damage(coll.transform.position, 10);
			}
		}	
	}
    /// <summary>
    /// Clears the breakable flags after 2 s.
    /// </summary>
    IEnumerator<float> BreakablePause(){
        yield return Timing.WaitForSeconds(2f);
        safeToMove = true;
        hitBreakable = false;
    }
    /// <summary>
    /// Clears the breakable flags after 0.5 s and restarts wandering.
    /// </summary>
    IEnumerator<float> WaitAndRevert(){
        yield return Timing.WaitForSeconds(0.5f);
        hitBreakable = false;
        safeToMove = true;
        Timing.RunCoroutine(BikeAIControl(), transform.gameObject.GetInstanceID());
    }
	/// <summary>
	/// After 0.5 s, fires "HitDone", clears hit and moves the colour 35% of the way back toward
	/// startColor.
	/// </summary>
	IEnumerator<float> FlashRed(){
		yield return Timing.WaitForSeconds(0.5f);
		anim.SetTrigger("HitDone");
        hit = false;
        GetComponent<Renderer>().material.color = Color.Lerp(GetComponent<Renderer>().material.color, startColor, 0.35f);
	}
	/// <summary>
	/// Pulses the named animator bool for one frame, waits 1 s for the death animation, hides the
	/// sprite, reports the kill and returns the object to the pool.
	/// </summary>
	IEnumerator<float> PlayOnce(string boolName){
		events.MonsterScorePop(2, transform.position);
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(sounds.deathSound);
		anim.StopPlayback();
		anim.SetBool(boolName, true);
		yield return Timing.WaitForOneFrame;
		anim.SetBool(boolName, false);
		yield return Timing.WaitForSeconds(1f);
		sr.enabled = false;
		transform.localScale = Vector3.one;
		events.MonsterKill(2, this.transform);
		// The kill also counts as an ability kill if the enemy was hit by an ability or the player
		// is dashing at this moment.
		if(hitAbility.hitByAbility || PlayerControl.isDashing){
			events.AbilityKill();
		}
		PoolBoss.Despawn(transform);
	}
	/// <summary>
	/// The cast distance is fixed at 1 against layerMask; the debug ray is drawn with dir's own
	/// length and stays visible for 2 s.
	/// </summary>
	RaycastHit2D CheckForCollisions(Vector3 dir){		
			RaycastHit2D coll = Physics2D.Raycast(transform.position, dir, 1, layerMask);
			Debug.DrawRay(this.transform.position, dir*1, Color.green, 2f);
		return coll;
	}
	/// <summary>
	/// time is the step's duration, because rate is 1/time: travelSpeed 2 moves 0.75 units in 2 s.
	/// If the step ends having moved less than 0.1 units, the breaker collider is enabled for 0.1
	/// s.
	/// </summary>
	IEnumerator<float> MoveToPoint( Vector3 startPos, Vector3 targetPos, float time ) {
		float i = 0.0f;
		float rate = 1.0f/time;
		while ( i < 1.0f && safeToMove) {
			i += Time.deltaTime * rate;
			transform.position = Vector3.Lerp( startPos, targetPos, i );
			yield return Timing.WaitForOneFrame;
		}
		if(Vector3.Distance(startPos, transform.position) < 0.1f){
			breaker.enabled = true;
			yield return Timing.WaitForSeconds(0.1f);
			breaker.enabled = false;
		}
	}
	/// <summary>
	/// Moves by rigidbody velocity rather than by setting the position, so the physics collision
	/// callbacks fire during the dash.
	/// </summary>
	IEnumerator<float> DashAtPlayer( Vector3 startPos, Vector3 targetPos, float time) {
		if(!introNut){
			dfx = PoolBoss.Spawn(dashFX, new Vector3(transform.position.x, transform.position.y, transform.position.z - 3f), Quaternion.identity, transform);
		}
		else{
			dfx = PoolBoss.Spawn(dashFXUI, new Vector3(transform.position.x, transform.position.y, transform.position.z - 3f), Quaternion.identity, transform);
		}
        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(sounds.dashSound, transform);

		var targetDir = (targetPos - startPos).normalized;
		// This local shadows the field and only feeds the animator. Exact equality matches only
		// axis-aligned targets; any other direction sets 0.
		int directionInt = 0;
		if(targetDir == Vector3.up){directionInt = 1;}
		else if(targetDir == Vector3.right){directionInt = 2;}
		else if(targetDir == Vector3.down){directionInt = 3;}
		else if(targetDir == Vector3.left){directionInt = 4;}
		anim.SetInteger("Direction", directionInt);
		// Windup Start
		float i = 0.0f;
		float rate = 1.0f/time;
		if(introNut){
			abilityMenu.raiseShield = true;
		}
		var rb2d = GetComponent<Rigidbody2D>();

		while (i < 1.0f && safeToMove) {
			i += Time.deltaTime * rate;
			Vector2 targetPosV2 = targetPos - startPos;
			// Velocity is the offset times rate: an offset of (3, 0) with time 0.5 gives rate 2
			// and 6 units/s, covering 3 units over the 0.5 s.
			rb2d.velocity = targetPosV2 * rate;
			yield return 0.0f;

		}
        firstCharge = false;
		// After a full run i is at least 1, so wandering resumes after about a second; if
		// safeToMove stopped the loop early, the wait is the partial i.
		yield return Timing.WaitForSeconds(i);
		Timing.RunCoroutine(BikeAIControl(), transform.gameObject.GetInstanceID());
	}
	/// <summary>
	/// Queued after a damaging hit: waits 1 s, snaps the current player offset to an axis as in
	/// OnSpawned (also updating direction for shield checks), then dashes 3 units over 0.5 s.
	/// </summary>
	IEnumerator<float> InstantDash(){
		hitDashing = true;
		yield return Timing.WaitForSeconds(1f);
		playerPosition = GameObject.FindGameObjectWithTag("Player").transform.position;
		initialCharge = playerPosition - transform.position;
        float maxV3 = Mathf.Max(Mathf.Abs(initialCharge.x), Mathf.Abs(initialCharge.y));
        if(Mathf.Abs(initialCharge.x) == maxV3){
            if(initialCharge.x < 0){
                initialCharge.x = -1f;
                initialCharge.y = 0f;
                initialCharge.z = 0f;
                directionInt = 4;
				direction = Vector3.left;
                anim.SetInteger("Direction", 4);
            }
            else{
                initialCharge.x = 1f;
                initialCharge.y = 0f;
                initialCharge.z = 0f;
                directionInt = 2;
				direction = Vector3.right;
                anim.SetInteger("Direction", 2);
            }
                
        }
        else{
            if(initialCharge.y < 0){
                initialCharge.x = 0f;
                initialCharge.y = -1f;
                initialCharge.z = 0f;
                directionInt = 3;
				direction = Vector3.down;
                anim.SetInteger("Direction", 3);
            }
            else{
                initialCharge.x = 0f;
                initialCharge.y = 1f;
                initialCharge.z = 0f;
                directionInt = 1;
				direction = Vector3.up;
                anim.SetInteger("Direction", 1);
            }
        }
        Timing.RunCoroutine(DashAtPlayer(transform.position, transform.position + initialCharge*3f, 0.5f), transform.gameObject.GetInstanceID());
	}
	/// <summary>
	/// Waits the given seconds, then starts wandering.
	/// </summary>
	IEnumerator<float> WaitIntro(float seconds){
        yield return Timing.WaitForSeconds(seconds);
		Timing.RunCoroutine(BikeAIControl(), transform.gameObject.GetInstanceID());
	}
	/// <summary>
	/// Returns the object to the pool immediately.
	/// </summary>
	void RemoveDead(){
        PoolBoss.Despawn(transform);
	}
	/// <summary>
	/// WeaponStats is looked up lazily by tag. aboutToDie is set when one more maximum-damage hit
	/// would kill: for example, hp 3 and maxDamage 3 gives 0, so flashing starts.
	/// </summary>
	public void Damage(int dmg){
		if(wstats == null){
			wstats = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
		}
        baseTime = delay;
        healthscript.Damage(dmg);
        if(!healthscript.dead){
			MasterAudio.PlaySoundAndForget(sounds.damageSound);

			if(healthscript.hp - wstats.maxDamage <= 0){
				aboutToDie = true;
				redScript.RepeatFlashing(this.gameObject);
			}
			hit = true;
		}
	}
	/// <summary>
	/// Blocking compares the facing axis with the contact normal. Facing right (1, 0) with normal
	/// (-1, 0) gives a dot of -1, so the hit is blocked. A normal of (0, 1) gives 0, so the hit
	/// lands. Special ability values 3 and 6, or an unshielded enemy, always take damage.
	/// </summary>
	public void Damage(int dmg, Collision2D contact){
		float facingDot = Vector3.Dot(direction.normalized, contact.contacts[0].normal.normalized);
        WeaponStats wps = contact.contacts[0].collider.gameObject.GetComponent<WeaponStats>();
        if(wps == null){
            wps = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
        }
        if(facingDot > -0.5f || wps.specialAbility == 3 || wps.specialAbility == 6 || !shielded){
            PoolBoss.SpawnInPool(hitFX1, contact.contacts[0].point, Quaternion.identity);
            PoolBoss.SpawnInPool(hitFX2, contact.contacts[0].point, Quaternion.identity);
            baseTime = delay;
            int tempDmg = wps.Damage();
            healthscript.Damage(tempDmg);
            if(!healthscript.dead){
                MasterAudio.PlaySoundAndForget(sounds.damageSound);
                int angle = Random.Range(0,4) * 90;
                Transform clone = PoolBoss.SpawnInPool(wps.hitEffect, contact.contacts[0].point, Quaternion.Euler(0, 0, angle));
                if(wps.sizeUpEffect){
                    // Enlarges the effect by 5% in x and y, and adds 1 to z.
                    clone.transform.localScale += new Vector3(clone.localScale.x*0.05f, clone.localScale.y*0.05f, 1f);
                }
                if(!hitDashing && direction == Vector3.down){
                    anim.SetTrigger("Hit");
                }
                // hp has already been reduced here, so this checks whether another hit of the same
                // size would kill: hp 2 after a hit of 2 gives 0.
                if(healthscript.hp - tempDmg <= 0){
                    aboutToDie = true;
                    redScript.RepeatFlashing(this.gameObject);
                }
                hit = true;
            }
            DLog.Log("Stop all coro");
            // A landed hit interrupts any coroutine and queues InstantDash.
            Timing.KillCoroutines(gameObject.GetInstanceID());
            Timing.RunCoroutine(InstantDash(), gameObject.GetInstanceID());
		}
		else{
            MasterAudio.PlaySoundAndForget(sounds.shieldHitSound);
            PoolBoss.SpawnInPool(blockFX, contact.contacts[0].point, Quaternion.identity);
            // A blocked hit pushes the other body directly away from the enemy with a force of
            // 1000 * 0.25 = 250.
            Vector3 relats = transform.position - contact.transform.position;
			if(contact.gameObject.GetComponent<Rigidbody2D>() != null){
				contact.gameObject.GetComponent<Rigidbody2D>().AddForce(-relats.normalized * 1000f * 0.25f);
			}
		}
	}
	/// <summary>
	/// Deals 1 damage only when the contact is behind the facing side, whatever dmg is. x is 1 when
	/// the contact is at or left of centre, and y is 1 when it is at or below centre. Facing right
	/// (2), a contact to the left gives x = 1, so the hit lands.
	/// </summary>
	public void Damage(int dmg, Vector3 contactPoint){
		if(wstats == null){
			wstats = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
		}
		if(contactPoint.x > transform.position.x){x = 0;}
		else{x = 1;}
		if(contactPoint.y > transform.position.y){y = 0;}
		else{y = 1;}
		switch(directionInt){
			case 1:
			if(y == 1){
				baseTime = delay;
				healthscript.Damage(1);
				if(!healthscript.dead){
					MasterAudio.PlaySoundAndForget(sounds.damageSound);
					if(healthscript.hp - wstats.maxDamage <= 0){
						aboutToDie = true;
						redScript.RepeatFlashing(this.gameObject);
					}
					hit = true;
				}
			}
			break;
			case 2:
			if(x == 1){
				baseTime = delay;
				healthscript.Damage(1);
				if(!healthscript.dead){
					MasterAudio.PlaySoundAndForget(sounds.damageSound);
					if(healthscript.hp - wstats.maxDamage <= 0){
						aboutToDie = true;
						redScript.RepeatFlashing(this.gameObject);
					}
					hit = true;
				}
			}
			break;
			case 3:
			if(y == 0){
				baseTime = delay;
				healthscript.Damage(1);
				if(!healthscript.dead){
					MasterAudio.PlaySoundAndForget(sounds.damageSound);
					if(healthscript.hp - wstats.maxDamage <= 0){
						aboutToDie = true;
						redScript.RepeatFlashing(this.gameObject);
					}
					hit = true;
				}
			}
			break;
			case 4:
			if(x == 0){
				baseTime = delay;
				healthscript.Damage(1);
				if(!healthscript.dead){
					MasterAudio.PlaySoundAndForget(sounds.damageSound);
					if(healthscript.hp - wstats.maxDamage <= 0){
						aboutToDie = true;
						redScript.RepeatFlashing(this.gameObject);
					}
					hit = true;
				}
			}
			break;
		}
	}
	/// <summary>
	/// Hides the sprite without despawning.
	/// </summary>
	public void DisableAfterAnim(){
		sr.enabled = false;
	}
}
