/*
 * Pooled slime enemy that hops between points on the game field and slides toward or around the
 * player until killed. OnSpawned resets health and flags and starts JumpNowInitial, and every
 * coroutine here is tagged with this object's instance ID so Timing.KillCoroutines can stop the
 * whole chain at once. JumpNowInitial makes an opening jump, then loops while alive, choosing each
 * turn between a parabolic jump (ChangePosition, then SampleParabola) and ground movement
 * (MovementAfterJump, then MoveToPoint). Hits from collisions or from the Damage component's hit
 * flag go through Damage, which restarts the loop. Update notices death and runs PlayOnce, which
 * reports the kill and despawns. Each jump waits for AnimDone to set animDone.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class spawnedSlimeAI : MonoBehaviour {

	public float jumpSpeed = 0.1f;
	
	public float waitTime = 0.5f;
	
	public float moveSpeedMin = 1.25f;
	public float moveSpeedMax = 2.0f;
	public float constMoveSpeed = 2.0f;
	public float moveSpeedMult;
	private Vector3 newPos;
	private Vector3 startPos;
	public Vector3[] offsets;
	
	public Vector3 initialJumpPos;
	public bool initialJump = true;
	
	private float baseTime;
	/// <summary>
	/// Hit cooldown for weapon and invulnerable-player contacts: one second between accepted hits.
	/// </summary>
	private float delay = 1f;
	/// <summary>
	/// Progress of the current jump from 0 toward jumpTime. SampleParabola resets it and advances
	/// it each frame.
	/// </summary>
	private float curTime;
	
	public Animator anim;
	public HealthScript healthscript;
	private GameEvents events;
	private bool deathChecked;
	private Transform player;
	private bool safe;
	public UIinstantiate ui;
	public Damage damageScript;
	
	public DeathSpawn ds;
	public GameObject hitFX;
	public Transform hitFXpixel1;
	public Transform hitFXpixel2;
	public Transform hitFXpixel3;
	public Transform flashFX;
	public GameObject spawnFX;
	public bool hitWeapon;
	public bool hitInvuln;
	public GameObject shadow;
	public AudioClip hitSound;
	
	public SpriteRenderer sr;
	private string srSorting;
	
	public CircleCollider2D cir2d;
	
	/// <summary>
	/// When true, the next JumpNowInitial run skips its opening waitTime pause. It is set on spawn
	/// and after a survived hit, and cleared when used.
	/// </summary>
	private bool fromHit;
	/// <summary>
	/// Blocks further bump restarts from Blocker, Enemy or Breakable contacts until the first jump
	/// of a JumpNowInitial run has landed and waitTime has passed.
	/// </summary>
	private bool colliderStop;
	
	public float h = 0.5f;
	private float jumpTime = 1.0f;
	
	/// <summary>
	/// Set by AnimDone and consumed by the jump code, which polls it each frame before triggering
	/// Jump.
	/// </summary>
	private bool animDone;
	
	public WizardTeleportArea gameField;
	
	public UIindicator pointer;
	
	public Transform deathFX1;
	public Transform deathFX2;
	public Transform deathFX3;
	public Texture2D slimeTexture;
	
	public EnemySounds sounds;
	
	private bool moving;
	private bool firstJump = true;
	private bool moveSoundPlaying;
	private bool waitingForSound;
	public float soundWaitTime = 0.25f;
	private bool jumpSoundPlaying;
	private bool landSoundPlaying;
	
	private HitByAbility hitAbility;

	void Start () {

		gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
		sr = GetComponent<SpriteRenderer>();
		srSorting = sr.sortingLayerName;
		player = GameObject.FindGameObjectWithTag("Player").transform;
		events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
		
		hitAbility = GetComponent<HitByAbility>();
	
	}
	
	void OnSpawned (){
		
		MasterAudio.PlaySound3DAtTransformAndForget(sounds.spawnSound, transform);
		
		sr.material.SetTexture("_PaletteTex", slimeTexture);
	
		cir2d.enabled = false;
		transform.localScale = Vector3.one;
		anim.SetTrigger("ResetToIdle");
		DLog.Log ("Initial jump prep");
		sr.enabled = true;
		healthscript = GetComponent<HealthScript>();
		healthscript.hp = healthscript.maxHP;
		healthscript.dead = false;
			deathChecked = false;
			fromHit = true;
			
			// These are cleared here because killing the tagged coroutines on hit or death can
			// stop MovingSounds before it clears waitingForSound.
			waitingForSound = false;
			jumpSoundPlaying = false;
			landSoundPlaying = false;
			moveSoundPlaying = false;
			
			Timing.RunCoroutine(JumpNowInitial(), gameObject.GetInstanceID());

		
	}
	
	IEnumerator<float> JumpNowInitial(){
		transform.localScale = Vector3.one;
		if (healthscript.dead){ yield break; }
		if (fromHit){
			fromHit = false;
		}else{
			yield return Timing.WaitForSeconds(waitTime);
		}
		curTime = 0;
		// firstJump is never set back to true, so ForceJump is used only on this instance's first
		// run. Later runs, including after hits and respawns, use JumpPrep.
		if (firstJump){
			anim.SetTrigger("ForceJump");
			firstJump = false;
		}else{
			anim.SetTrigger("JumpPrep");
		}
		yield return Timing.WaitForOneFrame;
		// The opening jump goes to initialJumpPos, nudged by CheckSafety. initialJump is cleared
		// and not reset in OnSpawned, so later runs take the branch below and pick their target
		// with ChangePosition.
		if (initialJump){
			newPos = initialJumpPos;
			startPos = transform.position;
			CheckSafety();
			if (!safe){
				initialJumpPos = Vector2.zero;
			}
			initialJump = false;
			
			
		}else{
			while(!animDone){yield return Timing.WaitForOneFrame;}
			animDone = false;
			anim.SetTrigger("Jump");
			ChangePosition();
		}
		CoroutineHandle handle = Timing.RunCoroutine(SampleParabola(startPos, newPos, h, curTime), gameObject.GetInstanceID());	
		yield return Timing.WaitUntilDone(handle);		


		yield return Timing.WaitForSeconds(waitTime);
			colliderStop = false;
			// Main loop: while the spawner disallows engagement it idles one frame at a time.
			// Otherwise it waits waitTime, then flips a coin between another jump and ground
			// movement, and waits for either to finish.
			while (!healthscript.dead){
				if (!EnemySpawner.okToEngage){
					
					yield return Timing.WaitForOneFrame;
					
				}else{
					yield return Timing.WaitForSeconds(waitTime);
					if (Random.Range(0, 2) == 0){
						curTime = 0;
						DLog.Log ("Set jump prep");
						anim.SetTrigger("JumpPrep");
						while(!animDone){yield return Timing.WaitForOneFrame;}
							animDone = false;
							anim.SetTrigger("Jump");
							ChangePosition();
						CoroutineHandle handle2 = Timing.RunCoroutine(SampleParabola(startPos, newPos, h, curTime), gameObject.GetInstanceID());	
						yield return Timing.WaitUntilDone(handle2);
					}else{
					CoroutineHandle handle3 = Timing.RunCoroutine(MovementAfterJump(), gameObject.GetInstanceID());	
					yield return Timing.WaitUntilDone(handle3);
				}
			}
		
		}
			
		}
	
	
	void Update () {
		baseTime -= Time.deltaTime;

		// Damage arriving through the Damage component is polled here, and the flag is cleared so
		// each hit is applied once.
		if (damageScript.hit){ 
			damageScript.hit = false;	
			Damage(damageScript.dmgValue);
		}
		// deathChecked makes the death sequence run once, and killing the tagged coroutines stops
		// any jump or movement in flight. Death effects exist only for maxHP 1 to 3; any other
		// value spawns none.
		if (healthscript.dead == true && deathChecked == false){
			deathChecked = true;
			Timing.KillCoroutines(gameObject.GetInstanceID());
				cir2d.enabled = false;
				switch(healthscript.maxHP){
			case 1:
				PoolBoss.SpawnInPool(deathFX1, transform.position, Quaternion.identity);
			break;
			case 2:
			PoolBoss.SpawnInPool(deathFX2, transform.position, Quaternion.identity);
			break;
			case 3:
			PoolBoss.SpawnInPool(deathFX3, transform.position, Quaternion.identity);
			break;
			}
			pointer.OnDeath();
			Timing.RunCoroutine(PlayOnce("Death"));
		}
	}
	
	void ChangePosition(){
		startPos = transform.position;
		// One time in four the target is the player's position plus a random offset, with no
		// raycast check. Otherwise a random point in the teleport area is tested with a ray from
		// the camera. When the ray hits an object on layer 10, 9 or 11, the method calls itself to
		// draw a new point.
		if (Random.Range(0, 4) == 0){
			newPos = player.position + offsets[Random.Range(0, offsets.Length)];
		}else{
		newPos.x = Random.Range(gameField.teleportArea.xMin, gameField.teleportArea.xMax);
		newPos.y = Random.Range(gameField.teleportArea.yMin, gameField.teleportArea.yMax);
		newPos.z = -1;
		Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(newPos));
		RaycastHit2D hit = Physics2D.GetRayIntersection(ray, 1000f);
		if (hit){
		if (hit.transform.gameObject.layer == 10 || hit.transform.gameObject.layer == 9 || hit.transform.gameObject.layer == 11){
			ChangePosition();
		}
		
		}	
	}
	}
	
	/// <summary>
	/// Shifts newPos by the offsets in order, cumulatively, until the camera ray through it hits
	/// nothing or hits an object outside layers 10, 11, 13 and 20. Example with offsets (1,0) and
	/// (0,1): a blocked point is retried at +(1,0). If that is blocked too, newPos moves to +(1,1)
	/// and i reaches 2, so the loop stops with safe false without testing that last point.
	/// </summary>
	void CheckSafety(){
		safe = false;
		int i = 0;
		while (!safe){
			Ray ray = Camera.main.ScreenPointToRay(Camera.main.WorldToScreenPoint(newPos));
		RaycastHit2D hit = Physics2D.GetRayIntersection(ray, 1000f);
		if (hit){
		int layer = hit.transform.gameObject.layer;
		if (layer == 10 || layer == 11 || layer == 13 || layer == 20){
			newPos += offsets[i];
			i++;
			if (i >= offsets.Length){
				DLog.Log ("Checked all offsets and nothing safe");
				break;
			}
			
		}else{
				if (i > 5){
					DLog.Log ("Safe on i: " + i);
				}
				safe = true;
			}
			}else{
				if (i > 5){
					DLog.Log ("Safe on i: " + i);
				}
				safe = true;
			}	
		}
		
	}
	
	
	IEnumerator<float> MovementAfterJump(){
		if (!healthscript.dead){
		
		anim.SetTrigger("ResetToIdle");
		
		
		Vector3 dir = Vector3.zero;
		// Plain distance to the player. Within 10 units the slime heads toward the player at 1.5
		// times the gap; farther away it continues along its last jump vector.
		float distFrom = Mathf.Sqrt((transform.position - player.position).sqrMagnitude);
		if (distFrom <= 10){
			dir = player.position - transform.position;
			dir *= 1.5f;
		}else{
			dir = newPos - startPos;
		}
		Debug.DrawRay(transform.position, dir, Color.green, 5);
			// MoveToPoint treats the vector as a per-second velocity, so dir scaled by 0.75 is
			// applied for constMoveSpeed seconds. Half the time a random wander of length 2 to 3
			// follows, lasting between moveSpeedMin and moveSpeedMax seconds.
			CoroutineHandle handle = Timing.RunCoroutine(MoveToPoint(newPos, dir * 0.75f, constMoveSpeed), gameObject.GetInstanceID());	
			yield return Timing.WaitUntilDone(handle);
			yield return Timing.WaitForSeconds(waitTime);
			if (Random.Range(0, 2) == 0){
			dir = Random.insideUnitCircle;
				dir.Normalize();
				dir *= Random.Range(2f, 3f);
				CoroutineHandle handle2 = Timing.RunCoroutine(MoveToPoint(transform.position, dir, Random.Range(moveSpeedMin, moveSpeedMax)), gameObject.GetInstanceID());	
				yield return Timing.WaitUntilDone(handle2);
			}
		}
			
	}

	/// <summary>
	/// Moves along the straight line from start to end and adds an arc. parabolicT maps progress
	/// 0..1 onto -1..1, so the lift 1 - parabolicT² is zero at both ends and the full height at the
	/// midpoint; at progress 0.25 it is 0.75 of the height. For roughly level ends the lift is
	/// vertical; otherwise it follows a vector perpendicular to the travel direction.
	/// </summary>
	IEnumerator<float> SampleParabola(Vector3 start, Vector3 end, float height, float t)
	{
		sr.sortingLayerName = "Top";
		curTime = 0f;
		if (!healthscript.dead){
			while(curTime < jumpTime)
			{			
				float parabolicT = curTime * 2 - 1;
				// The collider stays off for the whole flight and returns 0.1 seconds after
				// landing, so the slime has no collisions while airborne.
				cir2d.enabled = false;
				Vector3 result;
				if (Mathf.Abs(start.y - end.y) < 0.1f)
				{
					//start and end are roughly level, pretend they are - simpler solution with less steps
					Vector3 travelDirection = end - start;
					result = start + curTime * travelDirection;
					result.y += (-parabolicT * parabolicT + 1) * height;
					// The shadow follows the slime's x but stays at the straight-line height,
					// clamped to a local y of at most -0.05.
					shadow.transform.position = new Vector3(transform.position.x, result.y, -1f);
							if (shadow.transform.localPosition.y > -0.05f){
								shadow.transform.localPosition = new Vector3(shadow.transform.localPosition.x, -0.05f, -1);
							}
				}
				else
				{
					//start and end are not level, gets more complicated
					Vector3 travelDirection = end - start;
					Vector3 levelDirection = end - new Vector3(start.x, end.y, start.z);
					Vector3 right = Vector3.Cross(travelDirection, levelDirection);
					Vector3 up = Vector3.Cross(right, travelDirection);
					if (end.y > start.y) up = -up;
					result = start + curTime * travelDirection;
					shadow.transform.position = new Vector3(transform.position.x, result.y, -1f);
							if (shadow.transform.localPosition.y > -0.05f){
								shadow.transform.localPosition = new Vector3(shadow.transform.localPosition.x, -0.05f, -1);
							}
					result += (-parabolicT * parabolicT + 1) * height * up.normalized;
				}	
				transform.position = result;
	
				// With jumpTime 1 and jumpSpeed 0.1, a jump lasts about 1 / 1.1 ≈ 0.91 seconds.
				// During the last 0.25 of progress, JumpHoldDone fires every frame.
				curTime += Time.deltaTime * (1 + jumpSpeed);
				if ((jumpTime - curTime) < 0.25f){
					anim.SetTrigger("JumpHoldDone");
				}
				yield return Timing.WaitForOneFrame;
			}
			//end of jump
			MasterAudio.PlaySound3DAtTransformAndForget(sounds.landSound, null);
			yield return Timing.WaitForSeconds(0.1f);
			if (shadow.transform.localPosition.y != -0.05f){
								shadow.transform.localPosition = new Vector3(shadow.transform.localPosition.x, -0.05f, -1);
							}
			cir2d.enabled = true;
			sr.sortingLayerName = srSorting;
		}
	}
	
	
	/// <summary>
	/// Frame-driven delay that adds Time.deltaTime after each yielded frame until duration is
	/// reached.
	/// </summary>
	IEnumerator<float> Wait(float duration)
	{
	 float timer = 0;
	 
	 while (timer < duration)
	 {
		 yield return Timing.WaitForOneFrame;
		 timer += Time.deltaTime;
	 }
	}
	
	/// <summary>
	/// Death sequence: lowers BossSlimeAI.slimesSpawned, pops the score and pulses the given
	/// animator bool for one frame. After a second it hides the sprite, resets the scale and
	/// reports the kill, plus an ability kill when hit by an ability or while the player dashes,
	/// then returns the object to the pool.
	/// </summary>
	IEnumerator<float> PlayOnce(string boolName) {
		MasterAudio.PlaySoundAndForget(sounds.deathSound);
		BossSlimeAI.slimesSpawned--;
		events.MonsterScorePop(1, transform.position);
		anim.StopPlayback();
		anim.SetBool(boolName, true);
		yield return Timing.WaitForOneFrame;
		ds.OnDeath();
		anim.SetBool(boolName, false);
		yield return Timing.WaitForSeconds(1.0f);
		sr.enabled = false;
		transform.localScale = new Vector3(1f, 1f, 1f);
		events.MonsterKill(1, transform);
		if (hitAbility.hitByAbility || PlayerControl.isDashing){
		events.AbilityKill();
		}
		PoolBoss.Despawn(transform);
	}
	
	void OnCollisionEnter2D(Collision2D coll){

	
		// A bump into a blocker, enemy or breakable cancels the current move and restarts the
		// loop, at most once until colliderStop is cleared.
		if (colliderStop == false){
			if (coll.gameObject.tag == "Blocker" || coll.gameObject.tag == "Enemy" || coll.gameObject.tag == "Breakable"){
				colliderStop = true;
				Timing.KillCoroutines(gameObject.GetInstanceID());
					Timing.RunCoroutine(JumpNowInitial(), gameObject.GetInstanceID());
			}
		}

		if (baseTime <= 0 && coll.contacts[0].collider.tag == "Weapon"){
			baseTime = delay;
			PoolBoss.SpawnInPool(flashFX, transform.position, Quaternion.identity);
			switch(healthscript.maxHP){
			case 1:
			PoolBoss.SpawnInPool(hitFXpixel1, coll.contacts[0].point, Quaternion.identity);
			break;
			case 2:
			PoolBoss.SpawnInPool(hitFXpixel2, coll.contacts[0].point, Quaternion.identity);
			break;
			case 3:
			PoolBoss.SpawnInPool(hitFXpixel3, coll.contacts[0].point, Quaternion.identity);
			break;
			}
			// Damage is read from the WeaponStats on the contacting collider's own object.
			int dmg = coll.contacts[0].collider.gameObject.GetComponent<WeaponStats>().Damage();
			hitWeapon = true;
			Damage (dmg);
		}else if (baseTime <= 0 && (coll.contacts[0].collider.tag == "Player") && PowerUpManager.isInvulnerable){
				switch(healthscript.maxHP){
					case 1:
					PoolBoss.SpawnInPool(hitFXpixel1, coll.contacts[0].point, Quaternion.identity);
					break;
					case 2:
					PoolBoss.SpawnInPool(hitFXpixel2, coll.contacts[0].point, Quaternion.identity);
					break;
					case 3:
					PoolBoss.SpawnInPool(hitFXpixel3, coll.contacts[0].point, Quaternion.identity);
					break;
				}
					baseTime = delay;
					hitInvuln = true;
					Damage(1);
		}
	}
	void RemoveDead(){
	DLog.Log ("Trying to destroy");
	anim.StopPlayback();
	PoolBoss.Despawn(transform);
	}
	
	/// <summary>
	/// A surviving hit plays the damage sound, kills every tagged coroutine and restarts the loop
	/// with fromHit set, so the next jump starts without the opening pause. A lethal hit is left
	/// for Update to handle.
	/// </summary>
	public void Damage(int dmg){
		healthscript.Damage(dmg);
		if (!healthscript.dead){
			MasterAudio.PlaySound3DAtTransformAndForget(sounds.damageSound, null);
			anim.SetTrigger("Hit");
			Timing.KillCoroutines(gameObject.GetInstanceID());

			fromHit = true;
			Timing.RunCoroutine(JumpNowInitial(), gameObject.GetInstanceID());
		}
	}
	
	/// <summary>
	/// Translates by velocity per second for time seconds, since rate = 1 / time: with time 2,
	/// progress reaches 1 after about two seconds. PingPong scales each step between 0.1 and 0.75
	/// for a pulsing crawl, and moveSpeedMult adds a proportional boost.
	/// </summary>
	IEnumerator<float> MoveToPoint (Vector3 start, Vector3 velocity, float time) {
    float progress = 0.0f;
    float rate = 1.0f / time;
   
		
		moving = true;
		float mod = 0.1f;
    while ( progress < 1.0f ) {
			mod = PingPong(Time.time * 4, 0.1f, 0.75f);
			progress += Time.deltaTime * rate;
		transform.Translate(velocity * Time.deltaTime * mod * (1 + moveSpeedMult));
      yield return Timing.WaitForOneFrame;
    }  
		moving = false;
  }
  
  /// <summary>
  /// Plays the move sound only while MoveToPoint is running.
  /// </summary>
  public void PlayMoveSound(){
		if (moving){
				MasterAudio.PlaySound3DFollowTransform(sounds.slimeMoveSound, transform); 
		}
  }
  
  	IEnumerator ChainSounds()
	{
		while (true){
			yield return StartCoroutine(MasterAudio.PlaySound3DFollowTransformAndWaitUntilFinished(sounds.slimeMoveSound, transform));
		
			yield return Timing.WaitForSeconds(soundWaitTime);
		}
    }
  
  
  
  	public void MoveSoundPlayed(){
		if (!waitingForSound){
		Timing.RunCoroutine(MovingSounds(), gameObject.GetInstanceID());
		}
	}
	/// <summary>
	/// Holds waitingForSound for soundWaitTime, so MoveSoundPlayed ignores calls during that
	/// window.
	/// </summary>
	IEnumerator<float> MovingSounds(){
		waitingForSound = true;
		yield return Timing.WaitForSeconds(soundWaitTime);
		moveSoundPlaying = false;
		waitingForSound = false;
	}
  
  /// <summary>
  /// The jump and land flags clear each other, so each sound plays once per jump-land cycle however
  /// often it is requested.
  /// </summary>
  public void PlayJumpSound(){
	landSoundPlaying = false;
		if (jumpSoundPlaying == false){
			MasterAudio.PlaySound3DAtTransformAndForget(sounds.jumpSound, null);
			jumpSoundPlaying = true;
		}

  
}

	public void PlayLandSound(){
	jumpSoundPlaying = false;
	if (landSoundPlaying == false){
		landSoundPlaying = true;
		MasterAudio.PlaySound3DAtTransformAndForget(sounds.landSound, null);
	}
}

	/// <summary>
	/// Oscillates between aMin and aMax. With 0.1 and 0.75 the span is 0.65, and Time.time * 4
	/// sweeps it in about 0.16 seconds.
	/// </summary>
	private float PingPong(float aValue, float aMin, float aMax){
    return Mathf.PingPong(aValue, aMax - aMin) + aMin;
}

public void DisableAfterAnim(){
	sr.enabled = false;
}

/// <summary>
/// Releases the jump code waiting on animDone.
/// </summary>
public void AnimDone(){
		animDone = true;
	}
	
}
