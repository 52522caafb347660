/*
 * Drives the player body: each physics step reads one input source chosen by AppOptions.controls
 * (a gamepad-style device, accelerometer tilt, an on-screen stick, or a testing bot's target) and
 * turns it into speed-capped forces on the Rigidbody2D. Pressing the special button runs one of
 * six abilities picked by AppOptions.playerSpecial; most spawn pooled objects through PoolBoss,
 * and the longer ones run as MEC coroutines tagged with this object's instance ID. Bolt, shot and
 * dash share one aiming order: stick direction first, then current velocity, then the nearest
 * enemy. Dash and Telefrag switch controlsEnabled off while they run, which stops FixedUpdate from
 * steering, and switch it back on at the end. GameEvents handlers refresh the cached weapon, the
 * ability delays and the teleport field when the game changes them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;
using DG.Tweening;
using InControl;

public class PlayerControl : MonoBehaviour
{
    // Tank settings
    public int angleFix = 45;
    public float moveForce = 365f;         // Amount of force added to move the player left and right.
	public float moveForceTouch = 365f;
    public float maxSpeed = 5f;            // The fastest the player can travel in the x axis.

	//Special Settings
	public float blockDelay = 3f;
	public float boltDelay = 3f;
	public float lightningDelay = 2f;
	public float shotDelay = 3f;
	public float dashDelay = 5f;
	public float teleDelay = 5f;
	public float bombDelay = 5f;

	public float TiltSpeed = 5f;
	public float verticalTiltBias = 1.5f;

	public bool specialAvailable = true;
	public float dashForce = 100f;
	public float dashTime = 0.5f;
	public float dashRecoverTime = 0.5f;
	/// <summary>
	/// While false, specials whiff: SpecialButton only plays the abilityWhiff sound and does
	/// nothing else.
	/// </summary>
	private bool touchAvailable = false;
	private Vector2 stickVal;
	private Vector3 mousePos;
	private float mouseDistanceX;
	private float mouseDistanceY;


    public RotateSword rs;
	public GameObject mayhemGuide;

    private GameObject weapon;
    private GameObject weaponSwap;
	public WeaponList wl;
    public GameObject storeUI;

	public bool controlsEnabled = true;
	public float accelSmoothingFactor = 0.05f;

	/// <summary>
	/// Length of a block in seconds. BlockButton keeps the weapon hidden until curTime passes this
	/// value.
	/// </summary>
	public float blockTimer;
	public float abilityDelay;
	/// <summary>
	/// Shared with BlockButton as its elapsed-time counter. It is reset to 0 after each block, so a
	/// block always starts counting from zero.
	/// </summary>
	private float curTime; 
	public float abilityEnableTimer;
	public Transform bombPrefab;
	public Transform playerShotPrefab;
	/// <summary>
	/// Static so other scripts can read where the last bolt or shot was aimed. It is written only
	/// inside SpecialButton.
	/// </summary>
	public static Vector3 shotTarget;
	public Transform lightningBolt;
	private Transform player;
	private WizardTeleportArea field;
        public dfGUIManager manager;
	public Camera uiCam;

	public float abilityQuotient;

 	[SoundGroup]
	public string soundBoltFire;
	[SoundGroup]
	public string soundBlockActivate;
	[SoundGroup]
	public string soundBlockHit;
	[SoundGroup]
	public string soundShotFire;
	[SoundGroup]
	public string soundBombDrop;
	[SoundGroup]
	public string soundTeleportOut;
	[SoundGroup]
	public string soundTeleportIn;
	[SoundGroup]
	public string soundDash;
	[SoundGroup]
	public string abilityWhiff;

	public GameObject teleFX;
	public GameObject teleCollider;
	public CircleCollider2D mainCollider;
	private bool speedChanged = false;
	private float originalMoveForce;

	/// <summary>
	/// Per-step horizontal and vertical input factors computed by FixedUpdate for whichever control
	/// mode is active.
	/// </summary>
	private float h = 0f;
	private float v = 0f;
	/// <summary>
	/// Resting accelerometer offsets measured by TiltCalibration. Tilt mode subtracts them so the
	/// pose the device was held in counts as neutral.
	/// </summary>
	public static float xCalibration = 0f;
	public static float yCalibration = 0f;

	public Transform teleportTrigger;
	public Transform teleportFX;
	public Transform teleportFX2;
	public Transform bombFX;
	public Transform dashFX;
	public Transform boltFX;
	public Transform poolBoss;
	public FollowCamera cameraScript;
	public GameObject teleportTarget;

	private Vector2 touchPos;
	private float tapTimer;
	public float tapTimerDefault = 0.1f;

	/// <summary>
	/// Scale applied to stick input, so a full deflection of 1 gives h = 0.6 and v = 0.7 before
	/// force is applied.
	/// </summary>
	public float stickDamperMultX = 0.6f;
	public float stickDamperMultY = 0.7f;
	/// <summary>
	/// Camera smoothing used while Telefrag runs. Telefrag restores the smoothing to 8 when it
	/// finishes.
	/// </summary>
	public float telefragSmooth = 2f;
	public float sensitivityMult = 1f;

	public static bool calibratedTilt = false;
	/// <summary>
	/// Static flag that stays true for the duration of a block, so other scripts can tell that a
	/// block is active.
	/// </summary>
	public static bool blockButton = false;
	
	/// <summary>
	/// Static flag set when a dash starts and cleared when it ends. Weapon and ability changes also
	/// clear it.
	/// </summary>
	public static bool isDashing;

	public Vector2 vel;

	public TouchManager tm;
	public GameObject stick;

	InputDevice inputDevice;

    public SpecialAbilityUI specialUI;
	public TouchStickControl ts;

	public Tutorial tutorial;
    
	/// <summary>
	/// Resets the static flags, which would otherwise keep their values from an earlier scene. It
	/// also caches scene objects by tag and loads the delays for the current special.
	/// </summary>
	void Start()
	{
		isDashing = false;
		touchAvailable = false;
		blockButton = false;
        DLog.Log("Controls: " + AppOptions.controls);
		originalMoveForce = moveForce;

		player = GameObject.FindGameObjectWithTag ("Player").transform;
		weapon = GameObject.FindGameObjectWithTag ("Weapon");
		tm = GameObject.FindGameObjectWithTag("InControl").GetComponent<TouchManager>();
		// The on-screen stick is taken as the second child of the TouchManager object. It stays
		// visible only in control mode 3.
		stick = tm.transform.GetChild(1).gameObject;

		SetSpecial ();

		field = GameObject.FindGameObjectWithTag ("GameField").GetComponent<WizardTeleportArea> ();

		if (AppOptions.controls != 3) {
			stick.SetActive (false);
		}
	}

	// Disable controls no matter what state the inventory is in
	public void DisableControls(bool visible)
	{
        controlsEnabled = false;
		if (!visible && AppOptions.controls == 3) {
			stick.SetActive (false);
		}
    }

	/// <summary>
	/// Also clears PlayerHealth.playerIsDead, so calling this after a death brings the player back
	/// under control. The stick is shown only when touch mode is selected.
	/// </summary>
	public void EnableControls()
	{
		PlayerHealth.playerIsDead = false;
        DLog.Log("Controls enabled");
		if (AppOptions.controls == 3) {
			stick.SetActive (true);
		} else {
			stick.SetActive (false);
		}
		controlsEnabled = true;
	}
	/// <summary>
	/// Subscribes on enable and unsubscribes on disable. Keeping these paired stops a disabled or
	/// destroyed player from still receiving game events.
	/// </summary>
	void OnEnable()
	{
		GameEvents.weaponChangeEvent += HandleWeaponChange;
		GameEvents.abilityChangeEvent += HandleAbilityChange;
		GameEvents.levelChangeTo += HandleLevelChange;
	}

	void OnDisable()
	{
		GameEvents.weaponChangeEvent -= HandleWeaponChange;
		GameEvents.abilityChangeEvent -= HandleAbilityChange;
		GameEvents.levelChangeTo -= HandleLevelChange;
	}

	/// <summary>
	/// Re-finds the weapon by tag because Dash reads the cached reference. A dash that was in
	/// progress is marked as over.
	/// </summary>
	private void HandleWeaponChange(int specialNum)
	{
		isDashing = false;
    	weapon = GameObject.FindGameObjectWithTag ("Weapon");
	}
	private void HandleAbilityChange(int specialNum)
	{
		isDashing = false;
        DLog.Log("PlayerControl.cs handling ability change");
		SetSpecial ();
    }

	/// <summary>
	/// Maps playerSpecial 1 to 6 onto block, bolt, shot, bomb, dash and teleport delays. Both the
	/// cooldown and its timer start full. Any other value leaves both fields unchanged.
	/// </summary>
	public void SetSpecial()
	{
		switch (AppOptions.playerSpecial) {
        case 1:
                abilityDelay = blockDelay;
                abilityEnableTimer = blockDelay;
                break;
		case 2:
			abilityDelay = boltDelay;
			abilityEnableTimer = boltDelay;
			break;
		case 3:
			abilityDelay = shotDelay;
			abilityEnableTimer = shotDelay;
			break;
		case 4:
			abilityDelay = bombDelay;
			abilityEnableTimer = bombDelay;
			break;
		case 5:
			abilityDelay = dashDelay;
			abilityEnableTimer = dashDelay;
			break;
		case 6:
			abilityDelay = teleDelay;
			abilityEnableTimer = teleDelay;
			break;
		}
	}

	/// <summary>
	/// Runs on the MEC scheduler rather than Unity's, because TiltCalibration yields MEC frame
	/// waits.
	/// </summary>
	public void CalibrateTiltInput()
	{
		Timing.RunCoroutine(TiltCalibration(), gameObject.GetInstanceID());
	}

	/// <summary>
	/// Averages ten accelerometer samples, one per frame, into xCalibration and yCalibration. For
	/// example, samples of x = 0.1 and 0.3 alternating give an average of 0.2, which tilt mode then
	/// treats as zero.
	/// </summary>
	public IEnumerator<float> TiltCalibration()
	{
		DLog.Log("x: " + Input.acceleration.normalized.x + " y: " + Input.acceleration.normalized.y);
		int i = 0;
		float[] x = new float[10];
		float[] y = new float[10];
		float xSum = 0;
		float ySum = 0;
		while(i < 10)
		{
			x[i] = Input.acceleration.normalized.x;
			y[i] = Input.acceleration.normalized.y;
			i++;
			yield return Timing.WaitForOneFrame;
		}

		for(int j = 0; j < 10; j++)
		{
			xSum += x[j];
			ySum += y[j];
		}

		xCalibration = xSum/10;
		yCalibration = ySum/10;
		DLog.Log("Avg x: " + xCalibration + " Avg y: " + yCalibration);
		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Pins the player to z = -2 after all other updates, since dashes and teleports write
	/// positions that can carry a different z.
	/// </summary>
	void LateUpdate()
    { 
		if (transform.position.z != -2) {
			transform.position = new Vector3 (transform.position.x, transform.position.y, -2);
		}
    }

	/// <summary>
	/// Only control mode 1 reads buttons here. Because &amp;&amp; binds tighter than ||, the
	/// special fires when Action1 or the right trigger is held in game while not paused, or when
	/// the right trigger is held during the tutorial. Holding the button calls SpecialButton on
	/// every frame, and specialAvailable limits how often it can act.
	/// </summary>
	void Update()
	{ 
		if (AppOptions.controls == 1 && controlsEnabled) {
			if (InputManager.ActiveDevice.GetControl (InputControlType.Action1) && GameplayManager.inGame && !pauseButton.isPaused || InputManager.ActiveDevice.GetControl(InputControlType.RightTrigger) && GameplayManager.inGame && !pauseButton.isPaused || InputManager.ActiveDevice.GetControl(InputControlType.RightTrigger) && Tutorial.inTutorial) {
				DLog.Log ("Fire1 pressed");
				SpecialButton ();
			} else if (InputManager.ActiveDevice.GetControl(InputControlType.RightBumper) && Tutorial.inTutorial) {
				if (tutorial.abilityButton.IsVisible) {
					tutorial.OnAbilityBtnHit ();
				}
			} 
			else if(InputManager.ActiveDevice.GetControl(InputControlType.Command) && Tutorial.inTutorial)
			{
					if(tutorial.exitButton.IsVisible)
					{
						tutorial.OnExitBtnHit();
					}
			}
		}
	}

	/// <summary>
	/// Returns the world position of the closest object tagged Enemy, found by a linear scan of
	/// distances. With no enemies it returns a random vector of length 1, which callers then use as
	/// if it were a target point.
	/// </summary>
	private Vector3 PickNearestEnemy()
	{
		DLog.Log ("Picking nearest enemy");
		GameObject[] allEnemies = GameObject.FindGameObjectsWithTag ("Enemy");
		GameObject nearestObj = null;
		float nearestDist = Mathf.Infinity;

		if (allEnemies.Length > 0) {
			foreach (GameObject enemy in allEnemies) {
				float curDist = Vector3.Distance (enemy.transform.position, transform.position);
				if (curDist < nearestDist) {
					nearestObj = enemy;
					nearestDist = curDist;
				}
			}
			return nearestObj.transform.position;
		} else {
			DLog.Log ("No enemies nearby");
			return new Vector3 (Random.Range (-1f, 1f), Random.Range(-1f, 1f), 0f).normalized;
		}

	}

	public void AbilityWhiff()
	{
		MasterAudio.PlaySoundAndForget (abilityWhiff);
	}
	/// <summary>
	/// One press runs only the ability chosen by AppOptions.playerSpecial. Each case resets
	/// abilityEnableTimer to that ability's delay and tells specialUI to toggle, so the UI can show
	/// the cooldown.
	/// </summary>
	public void SpecialButton()
	{
		DLog.Log ("Pressing special button with special case: " + AppOptions.playerSpecial);
		if(!specialAvailable)
		{
			DLog.Log("Special not available");
			MasterAudio.PlaySoundAndForget (abilityWhiff);
		} else {

			switch (AppOptions.playerSpecial) {
	        case 1:
	                DLog.Log("Block button");
	                MasterAudio.PlaySoundAndForget(soundBlockActivate);
                    specialAvailable = false;
                    Timing.RunCoroutine(BlockButton(), gameObject.GetInstanceID());
                    abilityEnableTimer = blockDelay;
                    specialUI.AbilityToggle();
	                break;
			case 2:
                DLog.Log("Case 2");
				specialAvailable = false;

				// Aim order outside tilt mode: stick direction, then current velocity, then the
				// nearest enemy. Tilt mode has no stick, so it starts from velocity. Directions
				// are first moved into local space, normalized, and then placed one unit from the
				// player.
				if (AppOptions.controls != 2) {
					if (inputDevice.Direction.X != 0 || inputDevice.Direction.Y != 0) {
						Vector2 tmpShotTarget = new Vector2 (inputDevice.Direction.X, inputDevice.Direction.Y);
						tmpShotTarget = transform.InverseTransformDirection (tmpShotTarget);
						shotTarget = transform.position + (Vector3)tmpShotTarget.normalized;
					} else {
						if (GetComponent<Rigidbody2D> ().velocity != Vector2.zero) {
							Vector2 inputVec = GetComponent<Rigidbody2D>().velocity;
							inputVec = transform.InverseTransformDirection (inputVec);

                            shotTarget = transform.position + (Vector3)inputVec.normalized; 
                        } else {
							shotTarget = PickNearestEnemy ();
						}
					}
				}
				else {
					if (GetComponent<Rigidbody2D> ().velocity != Vector2.zero) {
						Vector2 inputVec = GetComponent<Rigidbody2D>().velocity;
						inputVec = transform.InverseTransformDirection (inputVec);
						shotTarget = transform.position + (Vector3)inputVec.normalized; 
					} else {
						shotTarget = PickNearestEnemy ();
					}
				}

				// The bolt's rotation comes from the aim direction plus angleFix. For example,
				// aiming straight up gives atan2 = 90°, so the bolt spawns at 135°. The bolt is
				// parented to the player, so it moves along with it.
				Vector3 dir = (shotTarget - player.position).normalized;
				float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg + angleFix; 
				Transform bolt = PoolBoss.Spawn(lightningBolt, transform.position, Quaternion.Euler(0, 0, angle), transform);
				MasterAudio.PlaySoundAndForget(soundBoltFire);
				PoolBoss.Spawn(boltFX, bolt.position, bolt.localRotation, transform);
                abilityEnableTimer = boltDelay;
                specialUI.AbilityToggle();
                break;
			case 3:
				specialAvailable = false;

				if (AppOptions.controls != 2) {
					if (inputDevice.Direction.X != 0 || inputDevice.Direction.Y != 0) {
						Vector2 tmpShotTarget = new Vector2 (inputDevice.Direction.X, inputDevice.Direction.Y);
						tmpShotTarget = transform.InverseTransformDirection (tmpShotTarget);
						shotTarget = transform.position + (Vector3)tmpShotTarget.normalized;
					} else {
						if (GetComponent<Rigidbody2D> ().velocity != Vector2.zero) {
							Vector2 inputVec = GetComponent<Rigidbody2D>().velocity;
							inputVec = transform.InverseTransformDirection (inputVec);
                            shotTarget = transform.position + (Vector3)inputVec.normalized; 
						} else {
							shotTarget = PickNearestEnemy ();
						}
					}
				}
				else {
					if (GetComponent<Rigidbody2D> ().velocity != Vector2.zero) {
						Vector2 inputVec = GetComponent<Rigidbody2D>().velocity;
						inputVec = transform.InverseTransformDirection (inputVec);
						shotTarget = transform.position + (Vector3)inputVec.normalized; 
					} else {
						shotTarget = PickNearestEnemy ();
					}
				}
                abilityEnableTimer = shotDelay;
                MasterAudio.PlaySoundAndForget(soundShotFire);
                // The shot spawns with no rotation. Its direction is left to whatever reads the
                // static shotTarget.
                PoolBoss.SpawnInPool(playerShotPrefab, transform.position, Quaternion.identity);
                specialUI.AbilityToggle();
                break;
			case 4:
				specialAvailable = false;
                abilityEnableTimer = bombDelay;
                MasterAudio.PlaySoundAndForget(soundBombDrop);
				PoolBoss.SpawnInPool(bombFX, transform.position, Quaternion.identity);
				PoolBoss.SpawnInPool (bombPrefab, transform.position, Quaternion.identity);
                specialUI.AbilityToggle();
                break;
			case 5:
				// The dash is flagged before its coroutine starts, so isDashing is already true on
				// the same frame the button is pressed.
				isDashing = true;
                abilityEnableTimer = dashDelay;
                MasterAudio.PlaySoundAndForget(soundDash);
                Timing.RunCoroutine(Dash(dashForce), gameObject.GetInstanceID());
                specialUI.AbilityToggle();
                break;
			case 6:
                abilityEnableTimer = teleDelay;
                Timing.RunCoroutine(Telefrag(), gameObject.GetInstanceID());
                specialUI.AbilityToggle();
                break;
			}	
		
		}

	}

	/// <summary>
	/// Hides the weapon sprite and turns off its collider for blockTimer seconds. The collider is
	/// the BoxCollider2D when one exists, otherwise the CircleCollider2D. Both are turned back on
	/// afterwards. If no weapon is found, blockButton goes back to false straight away.
	/// </summary>
	IEnumerator<float> BlockButton()
	{
		blockButton = true;
      	BoxCollider2D box = null;
		CircleCollider2D cir = null;
		weapon = GameObject.FindGameObjectWithTag ("Weapon");
		bool boxCol = true;
		if (weapon != null) {
			SpriteRenderer sr = weapon.GetComponent<SpriteRenderer> ();

			box = weapon.GetComponent<BoxCollider2D> ();
			if (box == null) {
				boxCol = false;
				cir = weapon.GetComponent<CircleCollider2D> ();
			}
			sr.enabled = false;
			if (boxCol) {
				box.enabled = false;
			} else {
				cir.enabled = false;
			}
			

			DLog.Log ("Weapon name: " + weapon.name + " SR enabled: " + sr.enabled + " Box enabled: " + (boxCol ? box.enabled : cir.enabled));
			// Counts up frame time in the curTime field. With blockTimer = 1 and 60 fps, the loop
			// runs about 61 frames.
			while (curTime <= blockTimer) {
				curTime += Time.deltaTime;
				yield return Timing.WaitForOneFrame;
			}

			sr.enabled = true;
			if (boxCol) {
				box.enabled = true;
			} else {
				cir.enabled = true;
			}
			curTime = 0;
		}
		blockButton = false;
    }

	/// <summary>
	/// Teleports in timed stages. Input, the collider and velocity are turned off, and the player
	/// fades to black for 0.5 s. It then fades to clear while the camera moves to the target
	/// marker. After 0.3 s the player moves to the target and a trigger spawns there. The player
	/// fades back to white over 1 s, and only then are the camera, controls and collider restored.
	/// </summary>
	IEnumerator<float> Telefrag()
	{
		Vector2 portTarget;
		portTarget = PickTeleportPoint();
		teleportTarget.transform.position = portTarget;

		controlsEnabled = false;
		cameraScript.xSmooth = telefragSmooth;
		cameraScript.ySmooth = telefragSmooth;
		// The main collider stays off until the very end, so the player cannot be hit while fading
		// out, moving and fading back in.
		mainCollider.enabled = false;

		GetComponent<Rigidbody2D> ().velocity = new Vector2 (0, 0);

		MasterAudio.PlaySoundAndForget(soundTeleportOut);

			PoolBoss.SpawnInPool(teleportFX, transform.position, Quaternion.identity);
			PoolBoss.SpawnInPool(teleportFX2, transform.position, Quaternion.identity);
		iTween.ColorTo (gameObject, iTween.Hash ("color", Color.black, "time", 0.5f, "includechildren", false));
		yield return Timing.WaitForSeconds(0.5f);

		iTween.ColorTo (gameObject, iTween.Hash ("color", Color.clear, "time", 0.5f, "includechildren", false));
		cameraScript.ChangeTarget(teleportTarget.transform);
		yield return Timing.WaitForSeconds(0.3f);
		// The trigger is spawned at the target just before the player arrives there.
		PoolBoss.SpawnInPool(teleportTrigger, portTarget, Quaternion.identity);
		transform.position = portTarget;

		MasterAudio.PlaySoundAndForget(soundTeleportIn);

			PoolBoss.SpawnInPool(teleportFX, transform.position, Quaternion.identity);
			PoolBoss.SpawnInPool(teleportFX2, transform.position, Quaternion.identity);

		Hashtable ht = new Hashtable ();
		ht.Add ("x", 0.25f);
		ht.Add ("y", 0.25f);
		ht.Add ("time", 1.0f);
		iTween.ColorTo (gameObject, iTween.Hash ("color", Color.white, "time", 1.0f, "includechildren", false));
		yield return Timing.WaitForSeconds(1f);
		cameraScript.xSmooth = 8f;
		cameraScript.ySmooth = 8f;
		cameraScript.ChangeTarget (transform);
		controlsEnabled = true;
		mainCollider.enabled = true;
		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Turns off sword rotation and steering, then places the weapon in front of the player along
	/// the dash direction. The player then moves toward a target 2 units away (or the nearest
	/// enemy) for at most dashTime seconds.
	/// </summary>
	IEnumerator<float> Dash(float dashForce)
	{ 
		RotateSword rs = weapon.GetComponent<RotateSword>();
		WeaponStats ws = weapon.GetComponent<WeaponStats>();
		rs.rotating = false;
		controlsEnabled = false;

		Vector3 dashTarget = new Vector3();
		if (AppOptions.controls != 2) {
			if (inputDevice.Direction.X != 0 || inputDevice.Direction.Y != 0) {
				Vector2 tmpShotTarget = new Vector2 (inputDevice.Direction.X, inputDevice.Direction.Y);
				tmpShotTarget = transform.InverseTransformDirection (tmpShotTarget);
				dashTarget = transform.position + (Vector3)tmpShotTarget.normalized * 2f;

			} else {
				if (GetComponent<Rigidbody2D> ().velocity != Vector2.zero) {
					Vector2 inputVec = GetComponent<Rigidbody2D>().velocity;
					inputVec = transform.InverseTransformDirection (inputVec);
					dashTarget = transform.position + (Vector3)inputVec.normalized * 2f; 
				} else {
					dashTarget = PickNearestEnemy ();
				}
			}
		} 
		else {
			if (GetComponent<Rigidbody2D> ().velocity != Vector2.zero) {
				Vector2 inputVec = GetComponent<Rigidbody2D>().velocity;
				inputVec = transform.InverseTransformDirection (inputVec);
				dashTarget = transform.position + (Vector3)inputVec.normalized * 2f; 
			} else {
				dashTarget = PickNearestEnemy ();
			}
		}


        Vector3 dir = (dashTarget - player.position).normalized;
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90; 
		// The weapon sits at radius ws.radius around the player. Because the angle is shifted by
		// -90°, -sin and cos turn back into cos and sin of the aim direction. For example, aiming
		// right gives angle = -90, so the weapon goes to (px + r, py).
		weapon.transform.position = new Vector3(player.position.x - (ws.radius * Mathf.Sin(angle * Mathf.Deg2Rad)), player.position.y + (ws.radius * Mathf.Cos(angle * Mathf.Deg2Rad)), -1);
        weapon.transform.localEulerAngles = new Vector3(0, 0, angle);
		GetComponent<Rigidbody2D> ().velocity = new Vector2 (0, 0);
        float weaponAngle = Mathf.Atan2(weapon.transform.right.y, weapon.transform.right.x) * Mathf.Rad2Deg;
    	rs.CheckHeading(weaponAngle);

		Transform dfx = PoolBoss.Spawn (dashFX, transform.position, Quaternion.Euler (0, 0, angle), transform);
		
		float curTime = 0;
		while(curTime <= dashTime)
		{
			// The velocity is set again every frame in proportion to the remaining distance, so
			// the dash slows as it closes in. The loop stops early only when that product is
			// exactly zero.
			GetComponent<Rigidbody2D> ().velocity = (dashTarget - transform.position) * dashForce;	
			curTime += Time.deltaTime;
			if (GetComponent<Rigidbody2D> ().velocity == Vector2.zero) {
				break;
			}
			yield return Timing.WaitForOneFrame;
		}
		// A dash that is still moving when the loop ends gets dashRecoverTime seconds before
		// control comes back. A dash that stopped dead skips this wait.
		if (GetComponent<Rigidbody2D> ().velocity != Vector2.zero) {
			yield return Timing.WaitForSeconds (dashRecoverTime);
		}

		isDashing = false;
		Timing.RunCoroutine (KillParticles (dfx), gameObject.GetInstanceID ());
		rs.rotating = true;
		controlsEnabled = true;
		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// After 0.1 s, and for as long as controls stay disabled, pushes against dir with a quarter of
	/// dashForce whenever the body has come to a complete stop.
	/// </summary>
	IEnumerator<float> KeepDashing(Vector3 dir)
	{
		yield return Timing.WaitForSeconds (0.1f);
		while (!controlsEnabled) {
			if (GetComponent<Rigidbody2D>().velocity == Vector2.zero) {
				DLog.Log ("Zero");
			GetComponent<Rigidbody2D> ().AddForce (-dir * (dashForce * 0.25f));
			}
			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Stops new emission, then waits 3 s so the existing particles can play out. It then parents
	/// the effect back under poolBoss and turns emission back on, so the pooled instance emits the
	/// next time it is spawned, before despawning it.
	/// </summary>
	IEnumerator<float> KillParticles(Transform fx)
	{
		ParticleSystem[] ps = fx.GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < ps.Length; i++)
		{
			ps[i].enableEmission = false;
		}

		yield return Timing.WaitForSeconds(3f);

		fx.parent = poolBoss;
		for(int i = 0; i < ps.Length; i++)
		{
			ps[i].enableEmission = true;
		}

		PoolBoss.Despawn (fx);
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so this picks 0, 1 or 2 with equal chance:
	/// a random enemy, a random breakable, or a random point in the field. The first two fall back
	/// to a random point when no object with that tag exists.
	/// </summary>
	private Vector3 PickTeleportPoint()
	{
		int targetKind = Random.Range(0,3);
        Vector3 teleTarget = Vector3.zero;
		switch(targetKind)
		{
			case 0:
			DLog.Log("Teleporting to enemy");
                GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");

                if (enemies.Length == 0) {
                    teleTarget = PickRandomPoint();
                } else {
                    teleTarget = enemies[Random.Range(0, enemies.Length)].transform.position;
                }

				break;
			case 1:
			DLog.Log("Teleporting to breakable");
				GameObject[] breakables = GameObject.FindGameObjectsWithTag("Breakable");
                if (breakables.Length == 0) {
                    teleTarget = PickRandomPoint();
                } else {
                    teleTarget = breakables[Random.Range(0, breakables.Length)].transform.position;
                }
				break;
			case 2:
			DLog.Log("Teleporting to random");
				teleTarget.x = Random.Range(field.teleportArea.xMin, field.teleportArea.xMax);

				teleTarget.y = Random.Range(field.teleportArea.yMin, field.teleportArea.yMax);
				teleTarget.z = -1;
				break;
		}

        return teleTarget;
	}

	/// <summary>
	/// Draws x and y uniformly inside the current field's teleportArea and sets z to -1.
	/// </summary>
	private Vector3 PickRandomPoint()
	{
        Vector3 point = Vector3.zero; 
        point.x = Random.Range(field.teleportArea.xMin, field.teleportArea.xMax);
        point.y = Random.Range(field.teleportArea.yMin, field.teleportArea.yMax);
		point.z = -1f;
        return point;
    }

	/// <summary>
	/// Each level can bring its own game field, so the teleport area is looked up again on every
	/// level change.
	/// </summary>
	private void HandleLevelChange(int id)
	{
		field = GameObject.FindGameObjectWithTag ("GameField").GetComponent<WizardTeleportArea>();
	}

	/// <summary>
	/// Applies movement only while controls are enabled. Each mode computes h and v and adds force
	/// on an axis only while h·velocity is below maxSpeed. For example, h = 0.6 at vx = 10 gives 6,
	/// so no more force is added. Each axis is then clamped on its own, so vx = -7.2 becomes -5.
	/// </summary>
	void FixedUpdate()
	{
		if (controlsEnabled) {
			if (AppOptions.enableBotStat) {
				if (TestingBot.enemyTarget != null) {
					mousePos = TestingBot.targetPoint;

					mousePos.z = -1;

					mouseDistanceX = mousePos.x - transform.position.x;
					mouseDistanceY = mousePos.y - transform.position.y;	

					Rigidbody2D rb2 = GetComponent<Rigidbody2D>();

					// The bot steers toward its target point, with force proportional to the
					// distance. For example, a target 10 units to the right gives h = 2.
					h = mouseDistanceX / 5;
					v = mouseDistanceY / 4;

					if (h * rb2.velocity.x < maxSpeed)
						rb2.AddForce (Vector2.right * h * moveForceTouch * sensitivityMult);

					if (v * rb2.velocity.y < maxSpeed)
						rb2.AddForce (Vector2.up * v * moveForceTouch * sensitivityMult);

					if (Mathf.Abs(rb2.velocity.x) > maxSpeed)
						rb2.velocity = new Vector2 (Mathf.Sign (rb2.velocity.x) * maxSpeed, rb2.velocity.y);

					if (Mathf.Abs(rb2.velocity.y) > maxSpeed)
						rb2.velocity = new Vector2 (rb2.velocity.x, Mathf.Sign (rb2.velocity.y) * maxSpeed);
				}
			} 
			else if (AppOptions.controls == 1) {
				inputDevice = InputManager.ActiveDevice;

				// In mode 1 the touch device is skipped, so the on-screen stick cannot move the
				// player while a controller mode is selected.
				if (inputDevice == TouchManager.Device) {
					return;
				}
				h = inputDevice.Direction.X * stickDamperMultX;
				v = inputDevice.Direction.Y * stickDamperMultY;


				if (h * GetComponent<Rigidbody2D> ().velocity.x < maxSpeed)
					GetComponent<Rigidbody2D> ().AddForce (Vector2.right * h * moveForce * sensitivityMult);

				if (v * GetComponent<Rigidbody2D> ().velocity.y < maxSpeed)
					GetComponent<Rigidbody2D> ().AddForce (Vector2.up * v * moveForce * sensitivityMult);

				if (Mathf.Abs(GetComponent<Rigidbody2D> ().velocity.x) > maxSpeed)
					GetComponent<Rigidbody2D> ().velocity = new Vector2 (Mathf.Sign (GetComponent<Rigidbody2D> ().velocity.x) * maxSpeed, GetComponent<Rigidbody2D> ().velocity.y);

				if (Mathf.Abs(GetComponent<Rigidbody2D> ().velocity.y) > maxSpeed)
					GetComponent<Rigidbody2D> ().velocity = new Vector2 (GetComponent<Rigidbody2D> ().velocity.x, Mathf.Sign (GetComponent<Rigidbody2D> ().velocity.y) * maxSpeed);
			}

			else if (AppOptions.controls == 2) {
				// Tilt input is the calibrated offset scaled by frame time, TiltSpeed and, for the
				// vertical axis only, verticalTiltBias. For example, x = 0.3 with a calibration of
				// 0.1, a time step of 0.02 and TiltSpeed 5 gives h = 0.02.
				h = Input.acceleration.normalized.x - xCalibration;
				v = Input.acceleration.normalized.y - yCalibration;


				h *= Time.deltaTime;

				h *= TiltSpeed;

				v *= Time.deltaTime;

				v *= TiltSpeed;
				v *= verticalTiltBias;

				if (h * GetComponent<Rigidbody2D> ().velocity.x < maxSpeed)
					GetComponent<Rigidbody2D> ().AddForce (Vector2.right * h * moveForce * sensitivityMult);

				if (v * GetComponent<Rigidbody2D> ().velocity.y < maxSpeed)
					GetComponent<Rigidbody2D> ().AddForce (Vector2.up * v * moveForce * sensitivityMult);

				if (Mathf.Abs(GetComponent<Rigidbody2D> ().velocity.x) > maxSpeed)
					GetComponent<Rigidbody2D> ().velocity = new Vector2 (Mathf.Sign (GetComponent<Rigidbody2D> ().velocity.x) * maxSpeed, GetComponent<Rigidbody2D> ().velocity.y);

				if (Mathf.Abs(GetComponent<Rigidbody2D> ().velocity.y) > maxSpeed)
					GetComponent<Rigidbody2D> ().velocity = new Vector2 (GetComponent<Rigidbody2D> ().velocity.x, Mathf.Sign (GetComponent<Rigidbody2D> ().velocity.y) * maxSpeed);

			} else if (AppOptions.controls == 3) {
				
				// Touch mode reads the TouchManager's virtual device directly. It also stores that
				// device in inputDevice, which SpecialButton and Dash use for aiming.
				inputDevice = TouchManager.Device;


				h = inputDevice.Direction.X * stickDamperMultX;
				v = inputDevice.Direction.Y * stickDamperMultY;


				if (h * GetComponent<Rigidbody2D> ().velocity.x < maxSpeed)
					GetComponent<Rigidbody2D> ().AddForce (Vector2.right * h * moveForce * sensitivityMult);

				if (v * GetComponent<Rigidbody2D> ().velocity.y < maxSpeed)
					GetComponent<Rigidbody2D> ().AddForce (Vector2.up * v * moveForce * sensitivityMult);

				if (Mathf.Abs(GetComponent<Rigidbody2D> ().velocity.x) > maxSpeed)
					GetComponent<Rigidbody2D> ().velocity = new Vector2 (Mathf.Sign (GetComponent<Rigidbody2D> ().velocity.x) * maxSpeed, GetComponent<Rigidbody2D> ().velocity.y);

				if (Mathf.Abs(GetComponent<Rigidbody2D> ().velocity.y) > maxSpeed)
					GetComponent<Rigidbody2D> ().velocity = new Vector2 (GetComponent<Rigidbody2D> ().velocity.x, Mathf.Sign (GetComponent<Rigidbody2D> ().velocity.y) * maxSpeed);
			}
		}
	}


}
