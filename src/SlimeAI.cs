/*
 * Drives a pooled slime enemy. When the global monstersEnabled event fires, it resets health,
 * collider, tint and palette. It then runs a MEC coroutine loop that alternates between parabolic
 * jumps and sliding moves until the health script reports death. Nearly every MEC coroutine is
 * tagged with the object's instance ID, so damage, blocking collisions and death can kill the
 * running behaviour at once and restart JumpNowInitial. Jumps wait for the AnimDone animation
 * event before launching, use a DOTween jump whose completion sets arrived, and move a shadow in
 * step. Update polls a damage flag and the death flag; death plays effects, raises score and kill
 * events, then despawns the object to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class SlimeAI : MonoBehaviour
{
	/// <summary>
	/// Landing point of the tutorial slime's single jump away from the player.
	/// </summary>
	public Vector3 tutJumpTarget = new Vector3(13, -8, 0);
	public bool tutorialJumpawaySlime = false;
	/// <summary>
	/// The tutorial slime polls until the player is within this distance before it jumps.
	/// </summary>
	public float playerDist;
	private Vector3 newPos;
	private Vector3 startPos;
	/// <summary>
	/// Random offsets added to the player position in one of ChangePosition's targeting cases.
	/// </summary>
	public Vector3[] offsets;
	/// <summary>
	/// DOTween jump duration in seconds. Each jump re-rolls it within ±20% of its current value, so
	/// it drifts: 2.0 may become 1.6 to 2.4, and the next roll starts from that.
	/// </summary>
	public float speed = 2.0f;
	public float waitTime = 0.5f;
	public float moveSpeedMin = 1.25f;
	public float moveSpeedMax = 2.0f;
	public float constMoveSpeed = 2.0f;
	/// <summary>
	/// MoveToPoint scales its translation by (1 + moveSpeedMult), so 0 leaves speed unchanged.
	/// </summary>
	public float moveSpeedMult;
	private float delay = 1;
	/// <summary>
	/// Hit cooldown timer. Update counts it down every frame, and a weapon or invulnerable-player
	/// hit only registers once it is at or below 0, then resets it to delay (1 s).
	/// </summary>
	private float baseTime = 0;
	/// <summary>
	/// In the random-field case of ChangePosition, the target is re-rolled until it lies within
	/// this distance of the slime.
	/// </summary>
	public float jumpDistance = 1.25f;
	public float h = 0.5f;
	private float curTime = 0;
	private float jumpTime = 1;
	public Animator anim;
	public HealthScript healthscript;
	private GameEvents events;
	/// <summary>
	/// Makes the death handling in Update run once per life; OnSpawned clears it.
	/// </summary>
	private bool deathChecked = false;
	private Transform player;
	public UIinstantiate ui;
	public Damage damageScript;
	public DeathSpawn ds;
	public GameObject hitFX;
	public Transform hitFXpixel1;
	public Transform hitFXpixel2;
	public Transform hitFXpixel3;
    public GameObject spawnFX;
	public bool hitWeapon = false;
	public bool hitInvuln = false;
	bool firstJump = true;
	public GameObject shadow;
	public AudioClip hitSound;
	public SpriteRenderer sr;
	/// <summary>
	/// Set by the AnimDone animation event. Jump coroutines spin on it after JumpPrep and clear it
	/// before triggering Jump.
	/// </summary>
	bool animDone = false;
	bool aboutToDie = false;
	/// <summary>
	/// Set by Damage so the restarted JumpNowInitial waits 1 second instead of waitTime.
	/// </summary>
	bool fromHit = false;
	/// <summary>
	/// While true, bumping into blockers no longer restarts the behaviour loop. It is cleared after
	/// the first jump and pause in JumpNowInitial.
	/// </summary>
	bool colliderStop = false;
	public Transform invulnHitEffect;
	/// <summary>
	/// Sorting layer restored on landing; while airborne the sprite sits on "Top".
	/// </summary>
	string srSorting = "Breakables";
	public WizardTeleportArea gameField;
	private bool moving = false;
	public float soundWaitTime = 0.25f;
	bool moveSoundPlaying = false;
	bool jumpSoundPlaying = false;
	bool landSoundPlaying = false;
	bool waitingForSound = false;
	/// <summary>
	/// False while airborne. JumpComplete sets it through the DOTween OnComplete callback, which
	/// ends the SampleParabola loop.
	/// </summary>
	public bool arrived = false;
	private HitByAbility hitAbility;
	public UIindicator pointer;
	public Transform deathFX1;
	public Transform deathFX2;
	public Transform deathFX3;
    /// <summary>
    /// Menu slimes play no spawn sound, never target the player, wander to random field points, and
    /// stop their coroutines when disabled.
    /// </summary>
    public bool menuMonster = false;

    public FlashRed redScript;

    public EnemySounds sounds;

    /// <summary>
    /// Picked by maxHP: 1 uses index 0, 2 uses index 2, 3 uses index 1, so at least three entries
    /// are needed.
    /// </summary>
    public Texture2D[] paletteTexs;

	// Use this for initialization
	void Start ()
	{
		hitAbility = GetComponent<HitByAbility> ();

	}

	/// <summary>
	/// Only subscribes here; the actual reset and behaviour start happen when GameEvents raises
	/// monstersEnabled.
	/// </summary>
	void OnEnable(){
		GameEvents.monstersEnabled+=HandleEnable;
	}

	void OnDisable(){
		// Unsubscribing keeps the static event from calling back into a disabled, pooled instance.
		GameEvents.monstersEnabled-=HandleEnable;
        if (menuMonster) {
            OnDespawned();
        }
	}

	void HandleEnable ()
	{

		OnSpawned ();
	}

	void OnDespawned(){
		// Stops both MEC coroutines tagged with this instance and Unity coroutines such as
		// ChainSounds.
		Timing.KillCoroutines (gameObject.GetInstanceID());
		StopAllCoroutines ();
	}

	/// <summary>
	/// Resets all per-life state, because pooled objects are reused. It looks up scene objects by
	/// tag, and a missing tag makes these lookups throw.
	/// </summary>
	void OnSpawned ()
	{
		arrived = false;
		iTween.Init (gameObject);
		iTween.Init (shadow);
		aboutToDie = false;
		gameField = GameObject.FindGameObjectWithTag ("GameField").GetComponent<WizardTeleportArea> ();

		player = GameObject.FindGameObjectWithTag ("Player").transform;

		events = GameObject.FindGameObjectWithTag ("Scripts2").GetComponent<GameEvents> ();


		animDone = false;
		transform.localScale = Vector3.one;
		anim.SetTrigger ("ResetToIdle");
		sr.enabled = true;
		healthscript = GetComponent<HealthScript> ();
		healthscript.hp = healthscript.maxHP;
		healthscript.dead = false;
		// The tutorial slime starts with no collider, so it cannot be hit or bumped before it
		// leaves.
		if (!tutorialJumpawaySlime) {
			GetComponent<CircleCollider2D> ().enabled = true;
		} else {
			GetComponent<CircleCollider2D> ().enabled = false;
		}
		deathChecked = false;
		// Fades back in from the clear colour that the death sequence leaves behind.
		iTween.ColorTo (gameObject, Color.white, 0.5f);
		iTween.ColorTo (shadow, Color.white, 0.5f);
        // Any maxHP other than 1 to 3 keeps whatever palette the material already has.
        switch (healthscript.maxHP) {
        case 1:
            sr.material.SetTexture("_PaletteTex", paletteTexs[0]);
            break;
        case 2:
            sr.material.SetTexture("_PaletteTex", paletteTexs[2]);
            break;
        case 3:
            sr.material.SetTexture("_PaletteTex", paletteTexs[1]);
            break;
        
        }

		PoolBoss.SpawnInPool (spawnFX.transform, transform.position, Quaternion.identity);

        if (!menuMonster) {

            MasterAudio.PlaySound3DAtTransformAndForget(sounds.spawnSound, transform, 1f, null, 0f, null);
        }

		waitingForSound = false;
		jumpSoundPlaying = false;
		landSoundPlaying = false;
		moveSoundPlaying = false;


        // Each coroutine is tagged with the instance ID so that later KillCoroutines calls can
        // stop it. CancelWith ties its lifetime to this object.
        if (!tutorialJumpawaySlime)
        {
            Timing.RunCoroutine(JumpNowInitial().CancelWith(gameObject), gameObject.GetInstanceID());
        }
        else
        {
            Timing.RunCoroutine(TutorialJumpAway().CancelWith(gameObject), gameObject.GetInstanceID());
        }

	}

	/// <summary>
	/// Polls every 0.1 s until the player comes within playerDist, then flags the tutorial, plays
	/// one jump to tutJumpTarget, and returns the slime to the pool.
	/// </summary>
	IEnumerator<float> TutorialJumpAway(){
		transform.localScale = Vector3.one;
		DLog.Log ("player dist before loop: " + Vector2.Distance(player.position, transform.position) + " and playerDist: " + playerDist);
		while (Vector2.Distance (player.position, transform.position) > playerDist) {
			DLog.Log ("player dist: " + Vector3.Distance (player.position, transform.position));
			yield return Timing.WaitForSeconds (0.1f);
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
		}
		DLog.Log ("Player dist after loop");
		// Requires an object tagged "Tutorial" that carries a Tutorial component.
		GameObject.FindGameObjectWithTag ("Tutorial").GetComponent<Tutorial> ().slimeJumped = true;

		curTime = 0;

		anim.SetTrigger ("JumpPrep");
		while (!animDone) {

			yield return Timing.WaitForOneFrame;
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
		}
		animDone = false;
		anim.SetTrigger ("Jump");
		newPos = tutJumpTarget;
		var handle = Timing.RunCoroutine (SampleParabola (startPos, newPos, h, curTime).CancelWith(gameObject), gameObject.GetInstanceID ());
		yield return Timing.WaitUntilDone (handle);
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
		// JumpComplete re-enables the collider on landing, so it is switched off again here to
		// keep the leaving slime untouchable.
		GetComponent<CircleCollider2D> ().enabled = false;

		yield return Timing.WaitForSeconds (waitTime);
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
		Timing.KillCoroutines (gameObject.GetInstanceID ());
		PoolBoss.Despawn (transform); 

	}

	/// <summary>
	/// Main behaviour loop, restarted from scratch by Damage and by blocking collisions. It waits
	/// for the static okToEngage gate, pauses, makes one guaranteed jump, then on each waitTime
	/// tick picks a jump or a slide until dead.
	/// </summary>
	IEnumerator<float> JumpNowInitial ()
	{

		transform.localScale = Vector3.one;

		while (!EnemySpawner.okToEngage) {
			yield return Timing.WaitForOneFrame;
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
		}

		// A dead slime is already handled by Update, so the loop never starts.
		if (healthscript.dead) {
			yield break;
		}

		if (fromHit) {

			yield return Timing.WaitForSeconds (1);
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
			fromHit = false;

		} else {
			yield return Timing.WaitForSeconds (waitTime);
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
		}

		curTime = 0;

		anim.SetTrigger ("JumpPrep");

		// Advances only when the animation raises AnimDone; if that event never fires, the slime
		// waits here indefinitely.
		while (!animDone) {

			yield return Timing.WaitForOneFrame;
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
		}

		animDone = false;

		anim.SetTrigger ("Jump");

		// Must run before SampleParabola, because it fills startPos and newPos, which are passed
		// in on the next line.
		ChangePosition ();
		var handl = Timing.RunCoroutine (SampleParabola (startPos, newPos, h, curTime).CancelWith(gameObject), gameObject.GetInstanceID ());
		yield return Timing.WaitUntilDone (handl);
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
		yield return Timing.WaitForSeconds (waitTime);
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
		// Re-arms collision restarts only after the first jump and pause have finished.
		colliderStop = false;
		while (!healthscript.dead) {
			yield return Timing.WaitForSeconds (waitTime);
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
			// The integer Random.Range excludes its maximum, so this is a 50% coin flip between
			// jumping and sliding.
			if (Random.Range (0, 2) == 0) {
				curTime = 0;

				anim.SetTrigger ("JumpPrep");
				while (!animDone) {
					yield return Timing.WaitForOneFrame;
					if (gameObject == null && gameObject.activeInHierarchy) {
						yield break;
					}
				}

				animDone = false;

				anim.SetTrigger ("Jump");

				ChangePosition ();
				var han = Timing.RunCoroutine (SampleParabola (startPos, newPos, h, curTime).CancelWith(gameObject), gameObject.GetInstanceID ());

				yield return Timing.WaitUntilDone (han);
				if (gameObject == null && gameObject.activeInHierarchy) {
					yield break;
				}
			} else {

				var handle = Timing.RunCoroutine (MovementAfterJump().CancelWith(gameObject), gameObject.GetInstanceID ());

				yield return Timing.WaitUntilDone (handle);
				if (gameObject == null && gameObject.activeInHierarchy) {
					yield break;
				}

			}

		}
	}

	/// <summary>
	/// Runs every frame to poll the damage flag and the death state set by other components.
	/// </summary>
	void Update ()
	{

		baseTime -= Time.deltaTime;

		if (damageScript != null && damageScript.hit) {
			// Clearing the flag before applying damage ensures each flagged hit is applied exactly
			// once.
			damageScript.hit = false;
			Damage (damageScript.dmgValue);
		}

		if (healthscript.dead && !deathChecked) {
			deathChecked = true;
			// Stops the behaviour loop and movement sounds before the death sequence begins.
			Timing.KillCoroutines (gameObject.GetInstanceID ());
			StopCoroutine ("ChainSounds");
			DLog.Log ("Disabling cir col");
			CircleCollider2D cir = GetComponent<CircleCollider2D> ();
			if (cir != null)
				cir.enabled = false;
			// The effect mapping follows the same mismatched order as the palettes: maxHP 2 uses
			// deathFX3 and 3 uses deathFX2.
			switch (healthscript.maxHP) {
			case 1:
				PoolBoss.SpawnInPool (deathFX1, transform.position, Quaternion.identity);
				break;
			case 2:
				PoolBoss.SpawnInPool (deathFX3, transform.position, Quaternion.identity);
				break;
			case 3:
				PoolBoss.SpawnInPool (deathFX2, transform.position, Quaternion.identity);
				break;

			}
			iTween.ColorTo (gameObject, Color.clear, 0.3f);
			iTween.ColorTo (shadow, Color.clear, 0.3f);

			if (pointer != null)
				pointer.OnDeath ();
			// Started without the instance tag, so KillCoroutines on the instance ID does not cut
			// the death sequence short.
			Timing.RunCoroutine (PlayOnce ("Death"));
		}
	}

	/// <summary>
	/// Picks the next jump target. A still player is targeted directly by slimes with maxHP above 1
	/// half the time; otherwise there is a 1-in-4 chance of landing at a random offset from the
	/// player. Failing both, the slime picks a nearby random point.
	/// </summary>
	void ChangePosition ()
	{ 
		startPos = transform.position;

		if (!menuMonster && player.GetComponent<Rigidbody2D> ().velocity == Vector2.zero && Random.Range (0, 2) == 0 && healthscript.maxHP > 1) {
			newPos = player.position;

		} else if (Random.Range (0, 4) == 0 && !menuMonster) {
			newPos = player.position + offsets [Random.Range (0, offsets.Length)];

		} else {
			newPos.x = Random.Range (gameField.teleportArea.xMin, gameField.teleportArea.xMax);
			newPos.y = Random.Range (gameField.teleportArea.yMin, gameField.teleportArea.yMax);
			newPos.z = -1;


			// Each candidate has length up to 2 × jumpDistance (unit circle ≤ 1, times 1–2). With
			// jumpDistance 1.25, a roll of 2.0 is rejected and one of 1.1 is kept.
			while (Vector3.Distance (transform.position, newPos) > jumpDistance) {
				Vector3 randDir = Random.insideUnitCircle * jumpDistance * Random.Range (1f, 2f);
				newPos = transform.position + randDir;


			}

			// Turns the world point into a camera ray so that GetRayIntersection finds any 2D
			// collider drawn under that spot.
			Ray ray = Camera.main.ScreenPointToRay (Camera.main.WorldToScreenPoint (newPos));

			RaycastHit2D hit = Physics2D.GetRayIntersection (ray, 1000);

		
			if (hit) {


				// Landing on layers 9, 10 or 11 is refused: ChangePosition calls itself until a
				// target is found that does not hit those layers. A retry may land in any of the
				// three cases.
				if (hit.transform.gameObject.layer == 10 || hit.transform.gameObject.layer == 9 || hit.transform.gameObject.layer == 11) {
				
					ChangePosition ();

				}

			}
		}

	}

	/// <summary>
	/// Returns a uniform point inside the game field's teleport rectangle, at z = −1.
	/// </summary>
	Vector3 RandomPosition ()
	{
		Vector3 randomPos = Vector3.zero;
		randomPos.x = Random.Range (gameField.teleportArea.xMin, gameField.teleportArea.xMax);
		randomPos.y = Random.Range (gameField.teleportArea.yMin, gameField.teleportArea.yMax);
		randomPos.z = -1;
		return randomPos;
	}

	/// <summary>
	/// Slides after a landing. Within 10 units of the player it heads toward them at 1.5× the
	/// offset, menu slimes head for a random field point, and otherwise the slime repeats the last
	/// jump's vector. It may then add a short random slide.
	/// </summary>
	IEnumerator<float> MovementAfterJump ()
	{
		if (!healthscript.dead) {
			anim.SetTrigger ("ResetToIdle");
			Vector3 dir = Vector3.zero;
			if (!menuMonster && Mathf.Sqrt ((transform.position - player.position).sqrMagnitude) <= 10) {
				dir = player.position - transform.position;
				dir *= 1.5f;
			} else if (menuMonster) {
				dir = RandomPosition () - transform.position;
			} else {
				dir = newPos - startPos;
			}

			Debug.DrawRay (transform.position, dir, Color.green, 5);
		
			// With the player 4 units away, dir has length 6, so the velocity passed in is 4.5
			// units/s over constMoveSpeed seconds, before MoveToPoint's pulsing factor.
			var handle = Timing.RunCoroutine (MoveToPoint (newPos, dir*0.75f, constMoveSpeed).CancelWith(gameObject), gameObject.GetInstanceID ());
			yield return Timing.WaitUntilDone (handle);
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}


			yield return Timing.WaitForSeconds (waitTime);
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
			if (Random.Range (0, 2) == 0) {
				dir = Random.insideUnitCircle;
				dir.Normalize ();
				// A random direction scaled to a length of 2–3 units, moved over a random time
				// between moveSpeedMin and moveSpeedMax.
				dir *= Random.Range (2f, 3f);

				var han = Timing.RunCoroutine (MoveToPoint (transform.position, dir, Random.Range (moveSpeedMin, moveSpeedMax)).CancelWith(gameObject), gameObject.GetInstanceID ());
				yield return Timing.WaitUntilDone (han);
				if (gameObject == null && gameObject.activeInHierarchy) {
					yield break;
				}
			}
		}
	}



	/// <summary>
	/// Launches a DOTween jump and, until arrived is set, moves and scales the shadow to match. The
	/// sprite is raised to "Top" and its collider is off while airborne.
	/// </summary>
	IEnumerator<float> SampleParabola (Vector3 start, Vector3 end, float height, float t)
	{

		bool landingAnim = false;
		float totalDist = Vector3.Distance (start, end);
		end = new Vector3 (end.x, end.y, -1f);
		sr.sortingLayerName = "Top";
		GetComponent<CircleCollider2D> ().enabled = false;

		Vector3 endShadow = end + new Vector3 (0, -0.05f, -1);
		arrived = false;
		speed = Random.Range (speed * 0.8f, speed * 1.2f);
		float speedRemaining = speed;
		Vector2 shadowScale = shadow.transform.localScale;
		if (!healthscript.dead) {

			// Arc height is a random 0.2–0.35 with one bounce, and the duration is the freshly
			// rolled speed. OnJumpComplete fires when the tween ends.
			transform.DOJump (end, Random.Range (0.2f, 0.35f), 1, speed, false).OnComplete (OnJumpComplete);
			while (!arrived) {
				speedRemaining -= Time.deltaTime;
				speedRemaining = Mathf.Clamp (speedRemaining, 0, 10);
				// Fraction of flight time left, running from 1 down to 0.
				float distPercent = speedRemaining / speed;
				// Shadow y tracks the share of the x distance covered. If start.x equals
				// endShadow.x, InverseLerp returns 0 and the shadow stays at start.y.
				shadow.transform.position = new Vector2 (transform.position.x, Mathf.Lerp (start.y, endShadow.y, Mathf.InverseLerp (start.x, endShadow.x, transform.position.x)));
				// The shadow shrinks from its original scale to 0.3 at mid-flight, then grows
				// back. At distPercent 0.75 it is halfway between 0.3 and the original size.
				if (distPercent <= 0.5f) {
					shadow.transform.localScale = new Vector2 (Mathf.Lerp (shadowScale.x, 0.3f, distPercent * 2f), Mathf.Lerp (shadowScale.y, 0.3f, distPercent * 2f));
				} else {
					shadow.transform.localScale = new Vector2 (Mathf.Lerp (0.3f, shadowScale.x, (distPercent - 0.5f) * 2f), Mathf.Lerp (0.3f, shadowScale.y, (distPercent - 0.5f) * 2f));
				}

				// Plays the landing cue once, when less than 30% of the flight time remains.
				if (distPercent < 0.3f && !landingAnim) {
					landingAnim = true;
                    MasterAudio.PlaySound3DAtTransformAndForget(sounds.landSound, null, 1f, null, 0f, null);
					anim.SetTrigger ("JumpHoldDone");

				}


				yield return Timing.WaitForOneFrame;
				if (gameObject == null && gameObject.activeInHierarchy) {
					yield break;
				}

			}
		}


		yield return Timing.WaitForOneFrame;
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
	}

	void OnJumpComplete ()
	{
		// The tagged coroutine is only started while the object is active in the hierarchy.
		if (gameObject.activeInHierarchy) {
			Timing.RunCoroutine (JumpComplete().CancelWith(gameObject), gameObject.GetInstanceID ());
		}
	}

	IEnumerator<float> JumpComplete ()
	{



		// Ends the SampleParabola loop and makes the slime hittable again.
		arrived = true;
		GetComponent<CircleCollider2D> ().enabled = true;
		shadow.transform.localPosition = new Vector3 (shadow.transform.localPosition.x, -0.05f, -1);
        MasterAudio.PlaySound3DAtTransformAndForget(sounds.landSound, null, 1f, null, 0f, null);
		anim.SetTrigger ("JumpHoldDone");

		yield return Timing.WaitForSeconds (0.1f);
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
		// Re-snaps the shadow after 0.1 s, then restores the normal sorting layer.
		if (shadow.transform.localPosition.y != -0.05f) {
			shadow.transform.localPosition = new Vector3 (shadow.transform.localPosition.x, -0.05f, -1);
		}
		GetComponent<CircleCollider2D> ().enabled = true;
		sr.sortingLayerName = srSorting;
	}

	/// <summary>
	/// Frame-counted wait: adds each frame's deltaTime until the total reaches duration.
	/// </summary>
	IEnumerator<float> Wait (float duration)
	{
		float timer = 0f;
		while (timer < duration) {
			yield return Timing.WaitForOneFrame; 


			timer += Time.deltaTime;
		}

		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
	}

	/// <summary>
	/// Death sequence. It holds the named animator bool for one frame, fires death effects and
	/// events, hides the sprite after 1 s, and despawns.
	/// </summary>
	IEnumerator<float> PlayOnce (string boolName)
	{

        MasterAudio.PlaySoundAndForget(sounds.deathSound, 1f, null, 0f, null);

		if (!Tutorial.inTutorial) {
			events.MonsterScorePop (1, transform.position);
		}
		anim.StopPlayback ();
		anim.SetBool (boolName, true);

		// A kill made during a dash counts as an ability kill now. Clearing hitByAbility stops the
		// check further down from counting it twice.
		if (PlayerControl.isDashing) {
			DLog.Log ("QCL: Dash kill");
			events.AbilityKill ();
			hitAbility.hitByAbility = false;
		}

		yield return Timing.WaitForOneFrame;
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}

		ds.OnDeath ();

		anim.SetBool (boolName, false);


		yield return Timing.WaitForSeconds (1f);
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
		sr.enabled = false;
		transform.localScale = new Vector3 (1f, 1f, 1f);
		events.MonsterKill (1, transform);
		if (hitAbility.hitByAbility) {
			DLog.Log ("QCL: Calling hitbyability event");
			events.AbilityKill ();
		}
		PoolBoss.Despawn (transform); 



	}



	/// <summary>
	/// Bumping a Blocker, Enemy or Breakable restarts the behaviour loop once until colliderStop is
	/// cleared. Weapon contacts, and player contacts during invulnerability, deal damage subject to
	/// the baseTime cooldown.
	/// </summary>
	void OnCollisionEnter2D (Collision2D coll)
	{
		if (!colliderStop) {
			if (coll.gameObject.tag == "Blocker" || coll.gameObject.tag == "Enemy" || coll.gameObject.tag == "Breakable") {
				colliderStop = true;
				Timing.KillCoroutines (gameObject.GetInstanceID ());
				StopCoroutine ("ChainSounds");
				Timing.RunCoroutine (JumpNowInitial().CancelWith(gameObject), gameObject.GetInstanceID ());
			}
		}
		if (baseTime <= 0 && coll.contacts [0].collider.tag == "Weapon") {
			baseTime = delay;


			switch (healthscript.maxHP) {
			case 1:

				PoolBoss.SpawnInPool (hitFXpixel1, coll.contacts [0].point, Quaternion.identity);


				break;
			case 2:
				PoolBoss.SpawnInPool (hitFXpixel3, coll.contacts [0].point, Quaternion.identity);
				break;
			case 3:
				PoolBoss.SpawnInPool (hitFXpixel2, coll.contacts [0].point, Quaternion.identity);
				break;

			}

			WeaponStats wep = coll.contacts [0].collider.gameObject.GetComponent<WeaponStats> ();
			int dmg = wep.Damage ();
			hitWeapon = true;
			this.Damage (dmg);
            MasterAudio.PlaySound3DAndForget(sounds.damageSound, null, false, 1f, null, 0f, null);
			// Rotates the hit effect by 0, 90, 180 or 270 degrees.
			int angle = Random.Range (0, 4) * 90;
			Transform hitFXWep = PoolBoss.SpawnInPool (wep.hitEffect, coll.contacts [0].point, Quaternion.Euler (0, 0, angle));
			if (wep.sizeUpEffect) {
				// Grows x and y by 5% and adds 1 to z, so a scale of (1,1,1) becomes
				// (1.05,1.05,2).
				hitFXWep.transform.localScale += new Vector3 (hitFXWep.localScale.x * 0.05f, hitFXWep.localScale.y * 0.05f, 1);
			}
		} else if (baseTime <= 0 && coll.contacts [0].collider.tag == "Player" && PowerUpManager.isInvulnerable) {
			switch (healthscript.maxHP) {
			case 1:
				PoolBoss.SpawnInPool (hitFXpixel1, coll.contacts [0].point, Quaternion.identity);
				break;
			case 2:
				PoolBoss.SpawnInPool (hitFXpixel3, coll.contacts [0].point, Quaternion.identity);
				break;
			case 3:
				PoolBoss.SpawnInPool (hitFXpixel2, coll.contacts [0].point, Quaternion.identity);
				break;
			}
			baseTime = delay;
			hitInvuln = true;
			// Contact with an invulnerable player always deals 1 damage.
			this.Damage (1);
			int angle = Random.Range (0, 4) * 90;
			if (invulnHitEffect != null) {
				PoolBoss.SpawnInPool (invulnHitEffect, coll.contacts [0].point, Quaternion.Euler (0, 0, angle));
			}
		}
	}

	void RemoveDead ()
	{
		DLog.Log ("Trying to destroy");
		anim.StopPlayback ();
		PoolBoss.Despawn (transform);
	}

	/// <summary>
	/// Applies damage through the health script. If the slime survives, it flashes and restarts the
	/// behaviour loop with the 1-second post-hit pause.
	/// </summary>
	public void Damage (int dmg)
	{

		healthscript.Damage (dmg);
		
		if (!healthscript.dead) {
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.damageSound, transform, 1f, null, 0f, null);
			anim.SetTrigger ("Hit");
			// hp is read after healthscript.Damage, so this looks one hit ahead. If that call
			// lowers hp by dmg, maxHP 3 hit for 1 leaves 2 (2−1=1, blink red), and the next hit
			// leaves 1 (1−1=0, steady flashing).
			if (healthscript.hp - dmg <= 0) {
				aboutToDie = true;
				redScript.RepeatFlashing (gameObject);
				
			} else {
				redScript.BlinkRed (gameObject);
			}
			Timing.KillCoroutines (gameObject.GetInstanceID ());
			StopCoroutine ("ChainSounds");
			fromHit = true;
			Timing.RunCoroutine (JumpNowInitial().CancelWith(gameObject), gameObject.GetInstanceID ());
		}

	}
		




	/// <summary>
	/// Slides for `time` seconds, since progress rises at 1/time per second (time 2 gives 0.5/s). A
	/// time of 0 gives an infinite rate, so the loop ends after one frame.
	/// </summary>
	IEnumerator<float> MoveToPoint (Vector3 start, Vector3 velocity, float time)
	{
		moving = true;
		float progress = 0;
		float rate = 1 / time;
		float mod = 0.1f;
		// Unity cannot start a coroutine on an inactive object, so the sound loop only starts when
		// the object is active.
		if (gameObject.activeSelf)
			StartCoroutine ("ChainSounds");
		while (progress < 1) {

			// Speed factor oscillating between 0.10 and 0.75 at four times game time, which gives
			// the slime its pulsing crawl.
			mod = PingPong (Time.time * 4f, 0.10f, 0.75f);
			progress += Time.deltaTime * rate;
			// This translates by the vector itself, not toward a point. Over time/rate seconds the
			// total movement is roughly velocity times the average mod times time.
			transform.Translate (velocity * Time.deltaTime * mod * (1 + moveSpeedMult));
			yield return Timing.WaitForOneFrame;

			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}

		}
		StopCoroutine ("ChainSounds");
		moving = false;
	}

	public void PlayMoveSound ()
	{
		// Plays only while MoveToPoint is running.
		if (moving) {
            MasterAudio.PlaySound3DFollowTransform(sounds.slimeMoveSound, transform, 1f, null, 0f, null, false, false);

		}
	
	}

	/// <summary>
	/// Started and stopped by name so the StopCoroutine("ChainSounds") calls elsewhere can end it.
	/// It repeats the move sound, waiting for each play to finish, until stopped.
	/// </summary>
	IEnumerator ChainSounds ()
	{
		while (true) {
            yield return StartCoroutine(MasterAudio.PlaySound3DFollowTransformAndWaitUntilFinished(sounds.slimeMoveSound, transform, 1f, null, 0f, null));
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
			yield return Timing.WaitForSeconds (soundWaitTime);
			if (gameObject == null && gameObject.activeInHierarchy) {
				yield break;
			}
		}
	}

	public void MoveSoundPlayed ()
	{
		// The waitingForSound gate lets at most one cooldown run at a time; MovingSounds clears
		// the flags after soundWaitTime.
		if (!waitingForSound) {
			Timing.RunCoroutine (MovingSounds().CancelWith(gameObject), gameObject.GetInstanceID ());
		}
	}

	IEnumerator<float> MovingSounds ()
	{
		waitingForSound = true;
		yield return Timing.WaitForSeconds (soundWaitTime);
		if (gameObject == null && gameObject.activeInHierarchy) {
			yield break;
		}
		moveSoundPlaying = false;
		waitingForSound = false;
	}

	/// <summary>
	/// Jump and land sounds latch each other: each plays once, and only the opposite call re-arms
	/// it, so repeated calls within one phase play no extra sounds.
	/// </summary>
	public void PlayJumpSound ()
	{
		landSoundPlaying = false;
		if (!jumpSoundPlaying) {
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.jumpSound, transform, 1f, null, 0f, null);
			jumpSoundPlaying = true;
		}

	}

	public void PlayLandSound ()
	{
		jumpSoundPlaying = false;
		if (!landSoundPlaying) {
			landSoundPlaying = true;
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.landSound, transform, 1f, null, 0f, null);
		}
	}


	/// <summary>
	/// Shifts Mathf.PingPong into [aMin, aMax]. With 0.10 and 0.75, a value of 0.8 gives
	/// PingPong(0.8, 0.65) = 0.5, plus 0.10, so 0.6.
	/// </summary>
	float PingPong (float aValue, float aMin, float aMax)
	{
		return Mathf.PingPong (aValue, aMax - aMin) + aMin;
	}

	public void DisableAfterAnim ()
	{
		sr.enabled = false;
	}

	public void AnimDone ()
	{
		// Releases the jump coroutines waiting after the JumpPrep trigger.
		animDone = true;
	}

	/// <summary>
	/// After 7 seconds, if the object is still active, enables and spawns the off-screen indicator
	/// on this object's UIindicator.
	/// </summary>
	public IEnumerator<float> PointerTimer(){
		DLog.Log("Starting pointertimer");
		yield return Timing.WaitForSeconds(7);
		if(gameObject == null && gameObject.activeInHierarchy){
			yield break;
		}
		if(gameObject.activeSelf){
			GetComponent<UIindicator>().enablePointer = true;
			GetComponent<UIindicator>().SpawnIndicator();
		}


	}



}
