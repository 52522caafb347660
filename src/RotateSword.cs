/*
 * Orbits a sword around its parent character and sets the character's sprite from the sword's
 * angle. Each Update turns the sword about the parent at OrbitSpeed, eases it toward radius and
 * passes the heading to CheckHeading, which picks one of sixteen directional sprites from the
 * invulnerable, blocking or normal set. LateUpdate then replaces any frame found in sprites with
 * the same-index frame of subSprites, the gender sheet HandleGenderChange loads from Resources.
 * Start takes radius and spin speed from WeaponStats, OnEnable and OnDisable attach and detach the
 * gender and weapon-change handlers, and testAnimation steps the sword to a target angle.
 */
using UnityEngine;
using System;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;

public class RotateSword : MonoBehaviour {

    /// <summary>
    /// Scratch result of the LateUpdate lookup: the current sprite's index in sprites, or -1 when
    /// it isn't there.
    /// </summary>
    int arrayIndex;
    /// <summary>
    /// When true, OnEnable reloads the gender sheet at once; on first activation that runs before
    /// Start.
    /// </summary>
    public bool checkOnEnable;
    /// <summary>
    /// Orbit rate in degrees per second passed to RotateAround; its sign sets the direction. Start
    /// overwrites it when ws.defaultSpin is above zero.
    /// </summary>
    public float OrbitSpeed;
    protected GameObject character;
    /// <summary>
    /// Renderer of the parent character, not of the sword: CheckHeading and LateUpdate write the
    /// character's frame through it. It and character stay null until Start runs.
    /// </summary>
    protected SpriteRenderer sr;
    /// <summary>
    /// Shield overlay, put on the Top sorting layer and enabled only in CheckHeading's blocking
    /// branch.
    /// </summary>
    public SpriteRenderer blockSprite;
	/// <summary>
	/// Lookup pair for LateUpdate: a frame at index i in sprites is shown as subSprites[i], so
	/// subSprites needs at least as many entries as sprites, in matching order.
	/// </summary>
	public Sprite[] sprites;
    public Sprite[] subSprites;
	
	//Shield Sprites
	public Sprite[] Ssprites;
	
	//Invulnerable Sprites
	public Sprite[] Isprites;
	
	//Invulnerable Sprites
	public Sprite[] IFsprites;
	
	//Normal Sprites
	public Sprite up, upright, right, downright, down, downleft, left, upleft;
	public Sprite downrighthalf, rightdownhalf, rightuphalf, uprighthalf, uplefthalf, leftuphalf, leftdownhalf, downlefthalf;
	
	//Shield Sprites
	public Sprite upS, uprightS, rightS, downrightS, downS, downleftS, leftS, upleftS;
	public Sprite downrighthalfS, rightdownhalfS, rightuphalfS, uprighthalfS, uplefthalfS, leftuphalfS, leftdownhalfS, downlefthalfS;
	
	// Invulnerable Sprites
	public Sprite upI, uprightI, rightI, downrightI, downI, downleftI, leftI, upleftI;
	public Sprite upIF, uprightIF, rightIF, downrightIF, downIF, downleftIF, leftIF, upleftIF;
	public Sprite downrighthalfI, rightdownhalfI, rightuphalfI, uprighthalfI, uplefthalfI, leftuphalfI, leftdownhalfI, downlefthalfI;
	public Sprite downrighthalfIF, rightdownhalfIF, rightuphalfIF, uprighthalfIF, uplefthalfIF, leftuphalfIF, leftdownhalfIF, downlefthalfIF;
	
	public bool rotating;
	/// <summary>
	/// Last angle of the sword's local x axis, in degrees from -180 to 180 as Atan2 returns it.
	/// </summary>
	public float heading = 0f;
	public float radius = 0f;
    Vector3 desiredPosition;
	
	// Auto-Rotate variables
	public bool testRotate = true;
	public float blockTimer;
	float curTime;
	public float radiusSpeed = 0.5f;
	Transform rotationPivotTransform;
	/// <summary>
	/// Degrees per second for testRotation's steps; Start forces it to 500 whatever the inspector
	/// holds, about 8.33 degrees a step at 60 frames per second.
	/// </summary>
	public float angularSpeed;
	/// <summary>
	/// Sword angle shifted onto 0..360 by Mathf.Abs(heading + 180), the scale testRotation compares
	/// its target against.
	/// </summary>
	private float currentRotationAngle;
	private Vector3 rotationAxis;
	
	//New Sword Damage
	public WeaponStats ws;
	
	public bool hijackBlockButton;
	public int counterSpin;
	Vector3 flippedScale = new Vector3(-1f, -1f, 1f);
    /// <summary>
    /// Flipped by EngageInvulnerability; CheckHeading tests it first, so invulnerability wins over
    /// blocking.
    /// </summary>
    public bool isInvulnerable;

    public string spriteSheetName;
    [SoundGroup]
    public string ambientSpinSound;

	// Use this for initialization
	void Start () {

        blockSprite.GetComponent<SpriteRenderer>().sortingLayerName = "Top";

        // A zero radius in WeaponStats keeps the inspector value; ws must be assigned before
        // Start.
        if (ws.radius != 0) {
            radius = ws.radius;
        }
		
		//Hide open hands
		blockSprite.enabled = false;
		
		//Find Parent of Sword
		character = transform.parent.gameObject;
        sr = character.GetComponent<SpriteRenderer>();
        DLog.Log("SR name: " + sr.transform.name);
		currentRotationAngle = 0f;
		angularSpeed = 500;

        DLog.Log("Handle gender change in RotateSword");
        // Loads the gender sheet into subSprites before the first LateUpdate; the argument isn't
        // read.
        HandleGenderChange(1);

        // Check Default Spin in WeaponStats to see if we need to
        // re-adjust the spin for the player
        if (ws.defaultSpin > 0) {
            // RotateAround with a negative angle about +z turns clockwise in the default 2D view,
            // so the clockwise option negates the spin: defaultSpin 300 gives OrbitSpeed -300. A
            // defaultSpin of zero or less keeps the inspector OrbitSpeed.
            if (AppOptions.spinClockwise) {
                OrbitSpeed = -ws.defaultSpin;
                DLog.Log("spin clockwise = true. Default: " + ws.defaultSpin + " Adjusted: " + OrbitSpeed);
            }
            else {
                OrbitSpeed = ws.defaultSpin;
                DLog.Log("spin clockwise = false. Default: " + ws.defaultSpin + " Adjusted: " + OrbitSpeed);
            }
        }
	}//end start

    void OnEnable() {
        // Subscribes to static events; OnDisable removes both handlers, so a disabled or destroyed
        // sword isn't called and re-enabling doesn't add a second copy.
        GameEvents.genderChanged += HandleGenderChange;

        GameEvents.weaponChangeEvent += HandleWeaponChangeEvent;
        
        if (checkOnEnable) {
            HandleGenderChange(0);
        }
    }

    void OnDisable() {
        GameEvents.weaponChangeEvent -= HandleWeaponChangeEvent;
        GameEvents.genderChanged -= HandleGenderChange;
    }

    void HandleWeaponChangeEvent(int specialability) {
        // Re-fetches WeaponStats from the object tagged Weapon; radius and spin speed, read only
        // in Start, are not re-applied.
        ws = GameObject.FindGameObjectWithTag("Weapon").GetComponent<WeaponStats>();
    }

    /// <summary>
    /// The int argument isn't read; every call recomputes the gender and reloads the sheet.
    /// </summary>
    public void HandleGenderChange(int num) {
        DLog.Log("Starting - " + AppOptions.bGlobalIsMale);
        // A saved RestartGender overrides the global flag: 0 means male, any other value female.
        // Without the key, bGlobalIsMale stays as it is.
        if (SPrefs.HasKey("RestartGender")) {
            if (SPrefs.GetInt("RestartGender") == 0) {
                AppOptions.bGlobalIsMale = true;
            }
            else {
                AppOptions.bGlobalIsMale = false;
            }
        }

        if (AppOptions.bGlobalIsMale) {
            spriteSheetName = "char_knight01_spin";
        }
        else {
            spriteSheetName = "char_knight02_spin";
        }

        DLog.Log("Sprite sheet name: " + spriteSheetName);

        subSprites = Resources.LoadAll<Sprite>("Characters/" + spriteSheetName);
    }
	
	// Rotate Sword around Character
	void Update () {
		
		if (rotating) {
			// RotateAround moves and turns the sword together, so transform.right keeps tracking
			// its angle around the character.
			transform.RotateAround(character.transform.position, Vector3.forward, OrbitSpeed * Time.deltaTime);
			// Target point: radius units from the character along the sword's current direction.
			// MoveTowards moves at most deltaTime * radiusSpeed toward it, so a change of radius
			// eases in: going from 1 to 2 units at radiusSpeed 0.5 takes about two seconds.
			desiredPosition = (transform.position - character.transform.position).normalized * radius + character.transform.position;
			transform.position = Vector3.MoveTowards(transform.position, desiredPosition, Time.deltaTime * radiusSpeed);

            // Heading is 0 when the sword's x axis points along world +x and grows
            // counterclockwise, up to ±180.
            heading = Mathf.Atan2(transform.right.y, transform.right.x) * Mathf.Rad2Deg;
            CheckHeading(heading);
		}
		
	}
	
	public void EngageInvulnerability(){
	    isInvulnerable = !isInvulnerable;
		if (isInvulnerable) {
            DLog.Log("Invulnerable is male?: " + AppOptions.bGlobalIsMale);
            if (AppOptions.bGlobalIsMale)
                spriteSheetName = "InvincibleMale";
            else
                spriteSheetName = "InvincibleFemale";

			
		}
		else {
            if (AppOptions.bGlobalIsMale) {
                spriteSheetName = "char_knight01_spin";
            }
            else {
                spriteSheetName = "char_knight02_spin";
            }

            
		}

        DLog.Log("Sprite sheet name: " + spriteSheetName);
	}

	/// <summary>
	/// Maps heading to one of sixteen 22.5-degree sectors centred on multiples of 22.5, checked in
	/// order. Example: heading -40 lies in [-56.25, -33.75) and picks upright. Heading 0 picks up
	/// and negative headings pick the right-side frames. The down sector wraps: below -168.75 or
	/// from 168.75 up; exactly 180 matches no branch and leaves the sprite as it was.
	/// </summary>
	public void CheckHeading(float heading){
		if (isInvulnerable) {
            blockSprite.enabled = false;
            if (heading < 11.25 && heading >= -11.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? upI : upIF;
            }
            else if (heading < -11.25 && heading >= -33.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? uprighthalfI : uprighthalfIF;
            }
            else if (heading < -33.75 && heading >= -56.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? uprightI : uprightIF;
            }
            else if (heading < -56.25 && heading >= -78.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? rightuphalfI : rightuphalfIF;
            }
            else if (heading < -78.75 && heading >= -101.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? rightI : rightIF;
            }
            else if (heading < -101.25 && heading >= -123.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? rightdownhalfI : rightdownhalfIF;
            }
            else if (heading < -123.75 && heading >= -146.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? downrightI : downrightIF;
            }
            else if (heading < -146.25 && heading >= -168.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? downrighthalfI : downrighthalfIF;
            }
            else if (heading < -168.75 && heading >= -180f) {
                sr.sprite = AppOptions.bGlobalIsMale ? downI : downIF;
            }

            else if (heading < 180f && heading >= 168.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? downI : downIF;
            }
            else if (heading < 168.75 && heading >= 146.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? downlefthalfI : downlefthalfIF;
            }
            else if (heading < 146.25 && heading >= 123.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? downleftI : downleftIF;
            }
            else if (heading < 123.75 && heading >= 101.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? leftdownhalfI : leftdownhalfIF;
            }
            else if (heading < 101.25 && heading >= 78.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? leftI : leftIF;
            }
            else if (heading < 78.75 && heading >= 56.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? leftuphalfI : leftuphalfIF;
            }
            else if (heading < 56.25 && heading >= 33.75) {
                sr.sprite = AppOptions.bGlobalIsMale ? upleftI : upleftIF;
            }
            else if (heading < 33.75 && heading >= 11.25) {
                sr.sprite = AppOptions.bGlobalIsMale ? uplefthalfI : uplefthalfIF;
            }
		}	
        else if (PlayerControl.blockButton || hijackBlockButton) {
            blockSprite.enabled = true;
            if (heading < 11.25 && heading >= -11.25) {
                sr.sprite = up;
                blockSprite.sprite = upS;
            }
            else if (heading < -11.25 && heading >= -33.75) {
                sr.sprite = uprighthalf;
                blockSprite.sprite = uprighthalfS;
            }
            else if (heading < -33.75 && heading >= -56.25) {
                sr.sprite = upright;
                blockSprite.sprite = uprightS;
            }
            else if (heading < -56.25 && heading >= -78.75) {
                sr.sprite = rightuphalf;
                blockSprite.sprite = rightuphalfS;
            }
            else if (heading < -78.75 && heading >= -101.25) {
                sr.sprite = right;
                blockSprite.sprite = rightS;
            }
            else if (heading < -101.25 && heading >= -123.75) {
                sr.sprite = rightdownhalf;
                blockSprite.sprite = rightdownhalfS;
            }
            else if (heading < -123.75 && heading >= -146.25) {
                sr.sprite = downright;
                blockSprite.sprite = downrightS;
            }
            else if (heading < -146.25 && heading >= -168.75) {
                sr.sprite = downrighthalf;
                blockSprite.sprite = downrighthalfS;
            }
            else if (heading < -168.75 && heading >= -180f) {
                sr.sprite = down;
                blockSprite.sprite = downS;
            }

            else if (heading < 180f && heading >= 168.75) {
                sr.sprite = down;
                blockSprite.sprite = downS;
            }
            else if (heading < 168.75 && heading >= 146.25) {
                sr.sprite = downlefthalf;
                blockSprite.sprite = downlefthalfS;
            }
            else if (heading < 146.25 && heading >= 123.75) {
                sr.sprite = downleft;
                blockSprite.sprite = downleftS;
            }
            else if (heading < 123.75 && heading >= 101.25) {
                sr.sprite = leftdownhalf;
                blockSprite.sprite = leftdownhalfS;
            }
            else if (heading < 101.25 && heading >= 78.75) {
                sr.sprite = left;
                blockSprite.sprite = leftS;
            }
            else if (heading < 78.75 && heading >= 56.25) {
                sr.sprite = leftuphalf;
                blockSprite.sprite = leftuphalfS;
            }
            else if (heading < 56.25 && heading >= 33.75) {
                sr.sprite = upleft;
                blockSprite.sprite = upleftS;
            }
            else if (heading < 33.75 && heading >= 11.25) {
                sr.sprite = uplefthalf;
                blockSprite.sprite = uplefthalfS;
            }

		}
		else {
            blockSprite.enabled = false;
            if (heading < 11.25 && heading >= -11.25) {
                sr.sprite = up;
                // The spin sound fires on every frame the heading is in the up sector, and not
                // while Time.timeScale is zero.
                if (Time.timeScale > 0f) {
                    MasterAudio.PlaySoundAndForget(ambientSpinSound);
                }
            }
            else if (heading < -11.25 && heading >= -33.75) {
                sr.sprite = uprighthalf;
            }
            else if (heading < -33.75 && heading >= -56.25) {
                sr.sprite = upright;
            }
            else if (heading < -56.25 && heading >= -78.75) {
                sr.sprite = rightuphalf;
            }
            else if (heading < -78.75 && heading >= -101.25) {
                sr.sprite = right;
            }
            else if (heading < -101.25 && heading >= -123.75) {
                sr.sprite = rightdownhalf;
            }
            else if (heading < -123.75 && heading >= -146.25) {
                sr.sprite = downright;
            }
            else if (heading < -146.25 && heading >= -168.75) {
                sr.sprite = downrighthalf;
            }
            else if (heading < -168.75 && heading >= -180f) {
                sr.sprite = down;
            }

            else if (heading < 180f && heading >= 168.75) {
                sr.sprite = down;
            }
            else if (heading < 168.75 && heading >= 146.25) {
                sr.sprite = downlefthalf;
            }
            else if (heading < 146.25 && heading >= 123.75) {
                sr.sprite = downleft;
            }
            else if (heading < 123.75 && heading >= 101.25) {
                sr.sprite = leftdownhalf;
            }
            else if (heading < 101.25 && heading >= 78.75) {
                sr.sprite = left;
            }
            else if (heading < 78.75 && heading >= 56.25) {
                sr.sprite = leftuphalf;
            }
            else if (heading < 56.25 && heading >= 33.75) {
                sr.sprite = upleft;
            }
            else if (heading < 33.75 && heading >= 11.25) {
                sr.sprite = uplefthalf;
            }
        }
	}//end checkheading
	
	public void testAnimation(float deg){
		Timing.RunCoroutine(testRotation(deg));
	}
	
	private IEnumerator<float> testRotation(float deg){
		if (currentRotationAngle < deg){
			// Calculate the delta angle
			float deltaAngle = angularSpeed * Time.deltaTime;
			DLog.Log("Current Angle: " + currentRotationAngle + " /delta: " + deltaAngle + " /Target: " + deg);
			// Increment the angle
			while (currentRotationAngle + deltaAngle <= deg){
				transform.RotateAround(character.transform.position, Vector3.forward, deltaAngle);
				heading = Mathf.Atan2(transform.right.y, transform.right.x) * Mathf.Rad2Deg;
				// Mathf.Abs(heading + 180) maps -180..180 onto 0..360: heading -90 gives 90,
				// heading 90 gives 270.
				currentRotationAngle = Mathf.Abs(heading + 180f);
				CheckHeading(heading);
			 	yield return Timing.WaitForOneFrame;
			}
		}
		else {
			// Calculate the delta angle
			float deltaAngle = angularSpeed * Time.deltaTime;
			DLog.Log("Current Angle: " + currentRotationAngle + " /delta: " + deltaAngle + " /Target: " + deg);
			// Increment the angle
			while (currentRotationAngle - deltaAngle >= deg){
				transform.RotateAround(character.transform.position, Vector3.forward, -deltaAngle);
				heading = Mathf.Atan2(transform.right.y, transform.right.x) * Mathf.Rad2Deg;
				currentRotationAngle = Mathf.Abs(heading + 180f);
				CheckHeading(heading);
			 	yield return Timing.WaitForOneFrame;
			}
		}
		
		// Save the final rotation
		currentRotationAngle = Mathf.Abs(Mathf.Atan2(transform.right.y, transform.right.x) * Mathf.Rad2Deg + 180f);
		// testRotate is cleared once the rotation ends; the angle recomputed just above keeps
		// currentRotationAngle in step with the final pose.
		testRotate = false;
	}

    /// <summary>
    /// Runs after Update and animation, so it has the last word on the frame: a sprite found in
    /// sprites is swapped for the subSprites entry at the same index, and any other sprite stays.
    /// </summary>
    void LateUpdate() {
        if (sr != null) {
            arrayIndex = Array.IndexOf(sprites, sr.sprite);
            if (arrayIndex != -1) {
                sr.sprite = subSprites[arrayIndex];
            }

        }
    }
}
