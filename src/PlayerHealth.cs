/*
 * Keeps the player's hit points in step with a row of HUD heart sprites and runs the whole death
 * sequence. Enemy collisions damage the health component, and the static healthChange flag makes
 * the next Update redraw the hearts. When the health component reports death, Update starts the
 * Death coroutine once. Death either runs a free resurrection or opens a store purchase and waits
 * on the static waitingForIAP and IAPres flags, which other code sets. Every coroutine started
 * with this object's instance ID as its tag can be stopped at once, which ResetGame and a new
 * death both do. ResetGame then replays Start with flags that skip the one-time lookups.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Heyzap;
using MEC;
using DG.Tweening;

public class PlayerHealth : MonoBehaviour {
	public Camera uiCam;
	public ScreenCapture screenCap;
	public CaptureMethod capMethod;
	public Texture2D capture;

	public ActiveUIControl auic;
	public static bool playerIsDead;
	private PlayerControl pc;
	private UIIndicatorCop uiCop;
	public HealthScript hscript;
	public UnlockManager unlockMan;
	/// <summary>
	/// Fixed pool of eight heart slots. enabledHearts always holds a leading run of these, and each
	/// heart stands for 2 hit points.
	/// </summary>
	public dfSprite[] hearts = new dfSprite[8];
	public dfSprite[] enabledHearts;
	public dfPanel healthPanel;
	public int maxHP;
	private InventoryManager im;
	public float delay = 0.1f;
	private float baseTime;
	private Color startColor;
	public bool hit;
	private bool dead;
	public Animator anim;
	private bool invulnerableFlash;
	/// <summary>
	/// Set by collision code and read and cleared by Update, so the hearts are redrawn at most once
	/// per frame.
	/// </summary>
	public static bool healthChange;
	public AudioClip hitSound;
	public Transform resurrectFX;
	public dfSprite uiItem1;
	public dfSprite uiItem2;
	public Transform shadow;
	public SpriteRenderer shadowSR;
	private GameEvents events;
	private ScoreCalculator score;
	public int throwForce = 5000;
	public float throwTime = 0.5f;
	public GameObject deathsplosion;
	public GameObject resDeathSplosion;
	public GameObject deathsplodeHalf;
	public Transform deathFX;
	public SpriteRenderer sr;
	public FadeObjectInOut fade;
	public HUDIntro hud;
	/// <summary>
	/// Static copy of deathCostExternal, overwritten on every Start so other code can read the cost
	/// without a reference to this object.
	/// </summary>
	public static int deathIAPcost = 3000;
	/// <summary>
	/// Chosen in Update when death is detected; it steers Death into the free-resurrection branch
	/// and is cleared when that branch finishes.
	/// </summary>
	public bool resurrected;
	public Transform bombTrigger;
	private GameplayManager gm;
	public GameObject baseWeapon;
	public float resWaitTime = 0.5f;
	public string killName;
	public float resSoundWaitTime = 0.5f;
	public HealthMod healthMod;
	public GameStats gs;
	private bool bWonGame;
	public Transform gainFX;
	public float heartSizeX;
	public float heartSizeY;
	public bool projectileHit;
	public int killNameKey;
	public Transform startPoint;
	SpawnCop sc;
	private bool restarted;
	/// <summary>
	/// Death loops on this after opening the store; the loop only ends once code outside this class
	/// sets it back to false.
	/// </summary>
	public static bool waitingForIAP;
	/// <summary>
	/// Outcome of the store wait: true resurrects the player, false runs the final death.
	/// </summary>
	public static bool IAPres;
	/// <summary>
	/// QuestResultsPresentation waits until outside code sets this, then clears it again for the
	/// next run.
	/// </summary>
	public bool questResultsOver;
	private float originalDrag;
	private StoreScript store;
	private PlaylistController plc;
	private Color shadowColor;
	/// <summary>
	/// Volumes of four audio buses saved at death before they are faded to zero, so either
	/// resurrection path can restore them.
	/// </summary>
	public float[] busVolumes;
	public Moments.Recorder gifRecorder;
	public SocialSharing sharing;
	public Texture2D snapshot;
	public int deathCostExternal = 3000;

	//decouple from scriptsholder for demo copy
	private GameObject scriptsHolder;

	[SoundGroupAttribute]public string playerDamageSound;
	[SoundGroupAttribute]public string playerDeathSound;
	[SoundGroupAttribute]public string playerDeathVoice;
	[SoundGroupAttribute]public string playerHitVoice;
	[SoundGroupAttribute]public string playerFemaleDeathVoice;
	[SoundGroupAttribute]public string playerFemaleHitVoice;

	[SoundGroupAttribute]public string soundResurrectionStart;
	[SoundGroupAttribute]public string soundResurrectionStop;
	[SoundGroupAttribute]public string soundResurrectionChime;
	[SoundGroupAttribute]public string soundResurrectionFX;

	/// <summary>
	/// Set by ResetGame just before it calls Start, so Start skips rebuilding the hearts that
	/// ResetGame has already rebuilt.
	/// </summary>
	bool resetGame;

	Dictionary<int, string> textStrings;
	string retrievedText;

	/// <summary>
	/// restarted is false on the first Awake, so the scene lookups run once. ResetGame sets it
	/// before calling Start so the cached references are kept.
	/// </summary>
	void Awake(){
		if(!restarted){
			plc = GameObject.FindGameObjectWithTag("PLC").GetComponent<PlaylistController>();
			pc = GameObject.FindGameObjectWithTag ("Player").GetComponent<PlayerControl> ();
			uiCop = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<UIIndicatorCop>();
			gs = GameObject.FindGameObjectWithTag("Scripts").GetComponent<GameStats>();
			store = GameObject.FindGameObjectWithTag("StoreUI").GetComponent<StoreScript>();
			im = GameObject.FindGameObjectWithTag("Inventory").GetComponent<InventoryManager>();
			scriptsHolder = GameObject.FindGameObjectWithTag ("Scripts2");
		}
	}
	void Start () {
		playerIsDead = false;
		originalDrag = GetComponent<Rigidbody2D>().drag;
		questResultsOver = false;

		// Copied on every Start, so a value set in the inspector replaces whatever the static held
		// from an earlier run.
		deathIAPcost = deathCostExternal;
		waitingForIAP = false;
		IAPres = false;


		// A screenshot texture from an earlier run is destroyed here, so a restart does not keep
		// it.
		if(snapshot != null){
			Destroy(snapshot);
		}

		if(!restarted){
			gm = scriptsHolder.GetComponent<GameplayManager>();
			score = scriptsHolder.GetComponent<ScoreCalculator>();
			events = scriptsHolder.GetComponent<GameEvents>();
			sc = scriptsHolder.GetComponent<SpawnCop>();
			startColor = GetComponent<Renderer>().material.color;
			shadowColor = shadow.GetComponent<SpriteRenderer>().color;
		}
		// Integer division gives one heart per 2 hp. For example, hp 6 gives 3 hearts and hp 7
		// also gives 3. The hp value must be at most twice the 8 slots, or hearts[i] goes out of
		// range.
		if(!resetGame){
			maxHP = hscript.hp;
			int heartCount = hscript.hp/2;
			enabledHearts = new dfSprite[heartCount];

			for(int i = 0; i < heartCount; i++) {
				hearts[i].IsVisible = true;
				enabledHearts[i] = hearts[i];
			}

			// Passing true redraws the hearts without setting hit, so no red flash plays at
			// startup.
			HealthChange(true);
		}else{
			resetGame = false;
		}
		anim.enabled = false;
		restarted = false;
	}
	/// <summary>
	/// Subscriptions are paired with OnDisable, so a disabled player gets no heart, win or reset
	/// events.
	/// </summary>
	void OnEnable(){
		GameEvents.pickupHeart += HandleHeartPickup;
		GameEvents.gameWon += GameWon;
		GameEvents.gameReset += ResetGame;
	}
	void OnDisable(){
		GameEvents.pickupHeart -= HandleHeartPickup;
		GameEvents.gameWon -= GameWon;
		GameEvents.gameReset -= ResetGame;
	}
	/// <summary>
	/// Puts the player back in its starting state after a gameReset event. The flags set here must
	/// come before the call to Start below, because Start reads them.
	/// </summary>
	void ResetGame(){
		if(snapshot != null){
			Destroy(snapshot);
		}
		resetGame = true;
		playerIsDead = false;
		questResultsOver = false;
		IAPres = false;
		waitingForIAP = false;
		restarted = true;
		// Stops Death, ResetDrag, RotateWeapon, FlashRed and FlashYellow, which were all started
		// with this tag, so no earlier death step runs on after the reset.
		Timing.KillCoroutines(this.gameObject.GetInstanceID());
		dead = false; hit = false;

		//fade back to normal (or subdued)
		iTween.FadeTo(this.gameObject, iTween.Hash("alpha", 1f, "time", 0.25f, "includechildren", false, "ignoretimescale", true));
		shadow.GetComponent<SpriteRenderer>().material.color = shadowColor;

		//reset health
		hscript.maxHP = hscript.baseMaxHP;
		hscript.hp = hscript.baseMaxHP;
		// First shows every non-null slot; the loop below then marks only the first baseMaxHP/2
		// slots as enabled.
		for(int i = 0; i < hearts.Length; i++){
			if(hearts[i] != null){
				hearts[i].IsVisible = true;
			}
		}

		maxHP = hscript.hp;
		int heartCount = hscript.hp/2;
		enabledHearts = new dfSprite[heartCount];
		
		for(int i = 0; i < heartCount; i++) {
			hearts[i].IsVisible = true;
			enabledHearts[i] = hearts[i];
		}
		// Sets the sprite on each slot: the enabled slots get the full sprite and the rest get the
		// covered one.
		ResetHealthChange();
		// Start runs with restarted and resetGame both true, so it only resets the flags, drag,
		// IAP cost and animator. It then clears both flags again.
		Start ();
		pc.EnableControls();

		//bring the player back, and the sword thrown at death back above it, shown and orbiting again
		ResetPosition();
		// On a final death the weapon was unparented and thrown. Here it is parented back, placed
		// radius units above the player and set orbiting again.
		GameObject weapon = GameObject.FindGameObjectWithTag("Weapon");
		RotateSword rs = weapon.GetComponent<RotateSword>();
		iTween.Stop(weapon);
		weapon.transform.parent = transform;
		weapon.transform.localPosition = Vector3.up * rs.radius;
		weapon.transform.localRotation = Quaternion.identity;
		weapon.GetComponent<SpriteRenderer>().enabled = true;
		weapon.GetComponent<Collider2D>().enabled = true;
		rs.rotating = true;

		//reset lin drag
		GetComponent<Rigidbody2D>().drag = originalDrag;

		// Redraws the hearts from the restored hp.
		HealthChange(true);
		gameObject.GetComponent<CircleCollider2D>().enabled = true;
		sr.color = Color.white;
		deathsplosion.SetActive(false);
		// Clears the per-environment heart flags that HealthAdd sets, so the hearts can be earned
		// again.
		sc.forestHeart = false;
		sc.townHeart = false;
		sc.dungHeart = false;
		sc.throneHeart = false;
	}
	/// <summary>
	/// On a win, sends an analytics event under the same "PlayerDeath" name and keys as the
	/// final-death branch, using the sword's name as the weapon. It also clears the FirstTime
	/// preference.
	/// </summary>
	void GameWon(){
		bWonGame = true;
		GameObject sword = GameObject.FindGameObjectWithTag("Weapon");
		bool prem = false;
		if(DKUnityIAP.hasPremium){
			prem = true;
		}

		Analytics.CustomEvent("PlayerDeath", new Dictionary<string, object> {
			{"Session Gold", PlayerStats.sessionGold},
			{"Spent Gold", PlayerStats.spentSessionGold},
			{"Level died on", EnemySpawner.currentLevelNumber},
			{"Killed by", killName},
			{"Own Premium", prem},
			{"Weapon", sword.name},
			{"Times Played", AppOptions.timesPlayed},
			{"Time", gs.timer},
			{"EndlessMode", AppOptions.endless},
			{"Hearts", enabledHearts.Length}
		});

		if(SPrefs.GetInt("FirstTime") == 1){
			SPrefs.SetInt("FirstTime", 0);
		}

	}
	void Update(){
	 	// Debug option: while enabled, pressing "v" or touching with two or more fingers deals 1
	 	// damage on each frame it holds.
	 	if(AppOptions.doubleTouchKill){
			if(Input.GetKeyDown("v") ||Input.touchCount > 1){
				hscript.Damage(1);
			}
		}
		if(healthChange){
			healthChange = false;
			HealthChange(false);
		}

		// Damage cooldown. It counts down in scaled time, and OnCollisionEnter2D only applies
		// damage once it is at or below zero.
		baseTime -= Time.deltaTime;
		// The local dead flag makes this branch run only once per death, even though hscript.dead
		// stays true until a resurrection clears it.
		if(hscript.dead && !dead){
			playerIsDead = true;
			// Holding item id 6 in either held slot, or demo mode, marks the death as a free
			// resurrection.
			if (((InventoryManager.heldItems[0] == 6) || (InventoryManager.heldItems[1] == 6))|| AppOptions.demoMode){
				Debug.Log("Resurrection");
				dead = true;
				resurrected = true;
			}
			dead = true;
			// Earlier tagged coroutines, such as a red flash, are stopped before Death starts so
			// they cannot change the colour during the sequence.
			Timing.KillCoroutines(this.gameObject.GetInstanceID());
			Timing.RunCoroutine(Death(), this.gameObject.GetInstanceID());
		}
		if (hit && !dead) {
			projectileHit = false;
			// PingPong over 0.25 seconds, divided by 0.25, gives a 0..1 blend toward red. For
			// example, Time.time 0.1 gives 0.4 and 0.35 gives 0.6.
			float lerp = Mathf.PingPong(Time.time, 0.25f) / 0.25f;
			GetComponent<Renderer>().material.color = Color.Lerp(startColor, Color.red, lerp);
			// A new FlashRed starts on every frame while hit is true, so several can overlap. The
			// first to finish its half-second wait clears hit, which ends the pulsing.
			Timing.RunCoroutine(FlashRed(), this.gameObject.GetInstanceID());
		}
		// The invulnerableFlash guard keeps only one FlashYellow running. FlashYellow clears the
		// guard when invulnerability ends.
		if(PowerUpManager.isInvulnerable && !invulnerableFlash){
			invulnerableFlash = true;
			Timing.RunCoroutine(FlashYellow(), this.gameObject.GetInstanceID());
		}
	}
	
	/// <summary>
	/// Undoes the drag of 10 that Death sets, three seconds after it was set.
	/// </summary>
	IEnumerator<float> ResetDrag(){
		yield return Timing.WaitForSeconds(3f);
		gameObject.GetComponent<Rigidbody2D>().drag = originalDrag;
	}

	/// <summary>
	/// Runs one death. It freezes the player, mutes gameplay audio and slows time, then either
	/// resurrects for free or goes through the store purchase to a paid resurrection or a final
	/// death.
	/// </summary>
	IEnumerator<float> Death(){
		shadowSR.color = Color.clear;

		events.CallDeathEvent();
		Debug.Log ("Death!");
		uiCop.DisablePointers();
		events.PauseTimer();

		HZInterstitialAd.Fetch();

		// If the key is missing, TryGetValue sets retrievedText to null, so killName becomes null.
		if(projectileHit){
			textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
			
			textStrings.TryGetValue(killNameKey, out retrievedText);
			killName = retrievedText;
		}

		//freeze the player movement physics
		gameObject.GetComponent<Rigidbody2D>().drag = 10;
		Timing.RunCoroutine(ResetDrag(), this.gameObject.GetInstanceID());

		//reset the UI bloom
		sr.material.color = Color.white;


		// iTween calls UpdateTimeScale each step, easing timeScale toward 0.25 over half a second.
		// The name lets the store branch stop it before DOTween takes over timeScale.
		iTween.ValueTo(gameObject, iTween.Hash("from", Time.timeScale, "to", 0.25f, "time", 0.5f, "onupdate", "UpdateTimeScale", "easetype", iTween.EaseType.easeInQuart, "name", "InitialBT"));

		MasterAudio.PlaySoundAndForget(playerDeathSound);
		if(AppOptions.bGlobalIsMale){
			MasterAudio.PlaySoundAndForget(playerDeathVoice);
		}else{
			MasterAudio.PlaySoundAndForget(playerFemaleDeathVoice);
		}

		// Volumes are saved before the fades below set them to zero. Otherwise the restore on
		// resurrection would bring back silence.
		busVolumes = new float[4];
		busVolumes[0] = MasterAudio.GrabBusByName("ENMNorm").volume;
		busVolumes[1] = MasterAudio.GrabBusByName("Boss").volume;
		busVolumes[2] = MasterAudio.GrabBusByName("ENMDeath").volume;
		busVolumes[3] = MasterAudio.GrabBusByName("SFX").volume;

		MasterAudio.FadeBusToVolume("ENMNorm", 0 , 0.1f);
		MasterAudio.FadeBusToVolume("Boss", 0 , 0.1f);
		MasterAudio.FadeBusToVolume("ENMDeath", 0 , 0.1f);
		MasterAudio.FadeBusToVolume("SFX", 0 , 0.1f);
		// The weapon is looked up once here, and both branches below hide, disable and restore
		// this same object.
		GameObject weapon = GameObject.FindGameObjectWithTag ("Weapon");
		yield return Timing.WaitForSeconds(0.25f);

		Debug.Log("Checking for death skip!");

			// Free path, chosen by Update from the held item or by demo mode. No store purchase is
			// shown.
			if(resurrected || AppOptions.demoMode){
				Debug.Log("Starting resurrect");
				pc.DisableControls(false);

				events.PlayerResurrected();
				
				resDeathSplosion.SetActive(true);
				if(resDeathSplosion.GetComponent<SpriteRenderer>().sortingLayerName != "Top"){
					resDeathSplosion.GetComponent<SpriteRenderer>().sortingLayerName = "Top";
				}
				resDeathSplosion.GetComponent<Animator>().SetTrigger("Explode");
				weapon.GetComponent<SpriteRenderer>().enabled = false;


				// The weapon may carry a box or a circle collider. The box is checked first, and
				// the same choice is used again when the collider is re-enabled.
				BoxCollider2D weapBox = weapon.GetComponent<BoxCollider2D>();
				if(weapBox == null){
					weapon.GetComponent<CircleCollider2D>().enabled = false;
				}else{
					weapBox.enabled = false;
				}

				PoolBoss.SpawnInPool(deathFX, this.gameObject.transform.position, Quaternion.identity);
				gameObject.GetComponent<CircleCollider2D>().enabled = false;
				Debug.Log ("yielding for wait time");
				yield return Timing.WaitForSeconds(resWaitTime);

				//I know this is hacky but gl
				Debug.Log ("Waiting for .25f");
				yield return Timing.WaitForSeconds(0.25f);
				
				Debug.Log ("Changing timescale");
				// The "Time" id lets DOTween.Complete("Time") end this tween later, so two tweens
				// never drive timeScale at once.
				DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0, 2f).SetId("Time");
				
				// have to use old school wait since timescale is 0 below
				Debug.Log ("Starting non yield waits");
				// These waits use realtimeSinceStartup, so they still end while the tween above
				// drives timeScale to zero.
				float endingTime = Time.realtimeSinceStartup + 2f;
				while (Time.realtimeSinceStartup < endingTime)
				{
					yield return Timing.WaitForOneFrame;
				}
				Debug.Log ("done waiting for first realtime");

				Debug.Log ("Spawn res FX");
				// In demo mode, im.Resurrect() is skipped.
				if(!AppOptions.demoMode){
					im.Resurrect();
				}
				PoolBoss.SpawnInPool(resurrectFX, this.gameObject.transform.position, Quaternion.identity);
				MasterAudio.PlaySoundAndForget("Item - HealthGain");
				MasterAudio.PlaySoundAndForget("Item - ResFX");
				Debug.Log("Done waiting");

				endingTime = Time.realtimeSinceStartup + 1.5f;
				while (Time.realtimeSinceStartup < endingTime)
				{
					yield return Timing.WaitForOneFrame;
				}
				Debug.Log("Done waiting for second realtime");
				
				//respawn
				PoolBoss.SpawnInPool(bombTrigger, transform.position, Quaternion.identity);
				AppOptions.isGodMode = true;
				// Forces the slow-down tween to finish before the speed-up tween starts. For
				// example, a timeScale left at 0.3 jumps to 0 and then rises to 1 over 0.5
				// seconds.
				DOTween.Complete("Time");
				DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1f, 0.5f).SetId("Time");
				dead = false;
				hscript.HealAll();
				hscript.dead = false;
				weapon.GetComponent<SpriteRenderer>().enabled = true;

				if(weapBox == null){
					weapon.GetComponent<CircleCollider2D>().enabled = true;
				}else{
					weapBox.enabled = true;
				}
				shadowSR.color = shadowColor;

				Timing.RunCoroutine(KillParticles(), this.gameObject.GetInstanceID());

				PlayerHealth.playerIsDead = false;
				pc.EnableControls();
				pc.controlsEnabled = true;
				events.ResurrectSoft();
				GetComponent<Rigidbody2D>().drag = originalDrag;
				events.PauseTimer();
				
				//reset controls?
				GetComponent<PlayerControl>().enabled = true;
				GetComponent<CircleCollider2D>().enabled = true;
				
				// Puts the four buses back to the volumes saved at the start of Death.
				MasterAudio.SetBusVolumeByName("ENMNorm", busVolumes[0]);
				MasterAudio.SetBusVolumeByName("Boss", busVolumes[1]);
				MasterAudio.SetBusVolumeByName("ENMDeath", busVolumes[2]);
				MasterAudio.SetBusVolumeByName("SFX", busVolumes[3]);

				yield return Timing.WaitForSeconds(0.5f);
				AppOptions.isGodMode = false;
				MasterAudio.PlaySoundAndForget(soundResurrectionStop);
				uiCop.EnablePointers();
				resurrected = false;
				Debug.Log("Ressurection done");
			}else{
				Debug.Log ("We're not skipping the iap!");
				
				//actual death
				pc.EnableControls();
				resurrected = false;
				resDeathSplosion.SetActive(true);
				if(!resDeathSplosion.GetComponent<Animator>().enabled){
					resDeathSplosion.GetComponent<Animator>().enabled = true;
				}
				if(resDeathSplosion.GetComponent<SpriteRenderer>().sortingLayerName != "Top"){
					resDeathSplosion.GetComponent<SpriteRenderer>().sortingLayerName = "Top";
				}
				resDeathSplosion.GetComponent<Animator>().SetTrigger("Explode");
				weapon.GetComponent<SpriteRenderer>().enabled = false;


				BoxCollider2D weapBox2 = weapon.GetComponent<BoxCollider2D>();
				if(weapBox2 == null){
					weapon.GetComponent<CircleCollider2D>().enabled = false;
				}else{
					weapBox2.enabled = false;
				}
				
				PoolBoss.SpawnInPool(deathFX, this.gameObject.transform.position, Quaternion.identity);
				gameObject.GetComponent<CircleCollider2D>().enabled = false;
				Debug.Log ("yielding for wait time");
				yield return Timing.WaitForSeconds(resWaitTime);

				Debug.Log ("Waiting for .25f");
				yield return Timing.WaitForSeconds(0.25f);
				
				Debug.Log ("Changing timescale");
				// The iTween slow-down from the start of Death is stopped so that only the DOTween
				// below drives timeScale.
				iTween.StopByName("InitialBT");
				DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 0, 2f).SetId("Time");
				
				// have to use old school wait since timescale is 0 below
				Debug.Log ("Starting non yield waits");
				float endingTime = Time.realtimeSinceStartup + 0.25f;
				while (Time.realtimeSinceStartup < endingTime)
				{
					yield return Timing.WaitForOneFrame;
				}

				Debug.Log("Saving gif");
				// The recorder is paused before saving, so the clip ends at the moment of death.
				gifRecorder.Pause();
				gifRecorder.Save();

				endingTime = Time.realtimeSinceStartup + 1f;
				while (Time.realtimeSinceStartup < endingTime)
				{
					yield return Timing.WaitForOneFrame;
				}

				// This flag must be set before store.DeathIAP() is called, so that a store answer
				// given at once is not lost before the loop starts.
				waitingForIAP = true;
				store.onDeathIAP = true;
				Debug.Log("Timescale: " + Time.timeScale);
				Debug.LogWarning("Entering IAP wait with IAP bool: " + waitingForIAP);
				pc.controlsEnabled = false;
				store.DeathIAP();
				while(waitingForIAP){
					yield return Timing.WaitForOneFrame;
				}
				Debug.LogWarning("Out of IAP wait");
				iTween.StopByName("MidBT");
				
				// Paid resurrection. It uses a longer 2.5-second speed-up and realtime waits, so
				// ResSounds and the effects play while time is still slow.
				if(IAPres){
					DOTween.Complete("Time");
					Debug.LogWarning("Bought an IAP resurrect");
					Timing.RunCoroutine(ResSounds(), this.gameObject.GetInstanceID());
					IAPres = false;
					DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1f, 2.5f).SetId("Time");
					resDeathSplosion.GetComponent<Animator>().enabled = true;

					//I know this is hacky but gl
					Debug.Log ("Waiting for .25 again");
					yield return Timing.WaitForSeconds(0.25f);

					// The player is moved back inside the teleport area before the resurrection
					// effect spawns at its position.
					CheckPosition();

					//resurrect
					PoolBoss.SpawnInPool(resurrectFX, this.gameObject.transform.position, Quaternion.identity);
					Debug.Log("Done waiting");
					
					endingTime = Time.realtimeSinceStartup + 3f;
					while (Time.realtimeSinceStartup < endingTime)
					{
						yield return Timing.WaitForOneFrame;
					}
					Debug.Log("Done waiting for second realtime");
					
					//respawn
					PoolBoss.SpawnInPool(bombTrigger, transform.position, Quaternion.identity);
					AppOptions.isGodMode = true;

					yield return Timing.WaitForSeconds(0.5f);

					dead = false;
					hscript.HealAll();
					hscript.dead = false;
					weapon.GetComponent<SpriteRenderer>().enabled = true;
					if(weapBox2 == null){
						weapon.GetComponent<CircleCollider2D>().enabled = true;
					}else{
						weapBox2.enabled = true;
					}
					
					Timing.RunCoroutine(KillParticles(), this.gameObject.GetInstanceID());
					
					resDeathSplosion.SetActive(false);
					pc.EnableControls();

					//make shadow renderer back on when resurrected
					shadowSR.color = shadowColor;

					events.ResurrectSoft();
					GetComponent<Rigidbody2D>().drag = originalDrag;
					events.PauseTimer();
					//reset controls?
					GetComponent<PlayerControl>().enabled = true;
					GetComponent<CircleCollider2D>().enabled = true;
					
					MasterAudio.SetBusVolumeByName("ENMNorm", busVolumes[0]);
					MasterAudio.SetBusVolumeByName("Boss", busVolumes[1]);
					MasterAudio.SetBusVolumeByName("ENMDeath", busVolumes[2]);
					MasterAudio.SetBusVolumeByName("SFX", busVolumes[3]);
					
					yield return Timing.WaitForSeconds(0.5f);
					AppOptions.isGodMode = false;
					MasterAudio.PlaySoundAndForget(soundResurrectionStop);
					uiCop.EnablePointers();
					// Only the paid path reports the resurrection to the score calculator.
					score.HandleResurrection();
					Debug.Log("Ressurection done");
				}else{
					//actually die
					if(AppOptions.endless){
						// Which spawner is told to stop its pause depends on the game mode.
						GameObject.FindGameObjectWithTag("Spawner").GetComponent<EndlessSpawner>().StopPause();
					}else{
						GameObject.FindGameObjectWithTag("Spawner").GetComponent<EnemySpawner>().StopPause();
					}
					DOTween.Complete("Time");
					Debug.LogWarning("Didn't buy a resurrect so dying!");
					PoolBoss.SpawnInPool(deathFX, this.gameObject.transform.position, Quaternion.identity);

					MasterAudio.PlaySoundAndForget(playerDeathSound);
					if(AppOptions.bGlobalIsMale){
						MasterAudio.PlaySoundAndForget(playerDeathVoice);
					}else{
						MasterAudio.PlaySoundAndForget(playerFemaleDeathVoice);
					}

					resDeathSplosion.SetActive(false);
					deathsplosion.SetActive(true);
					
					pc.DisableControls(false);
					
					bool prem = false;
					// HealthMod is set to zero here, because the collision code only copies hp
					// into it while hp is above zero.
					healthMod.currentHealth = 0;
					if(DKUnityIAP.hasPremium){
						prem = true;
					}
					
					Debug.LogWarning("Sending analytics event: " + PlayerStats.sessionGold + " " + EnemySpawner.currentLevelNumber + " " + killName + " " + prem + " " + weapon.name + " " + AppOptions.timesPlayed + " " + gs.timer);
					
					// Sends the final-death analytics event with the kill name, which may have
					// come from a NameHolder collision or a dialog key.
					Analytics.CustomEvent("PlayerDeath", new Dictionary<string, object> {
						{"Session Gold", PlayerStats.sessionGold},
						{"Spent Gold", PlayerStats.spentSessionGold},
						{"Level died on", EnemySpawner.currentLevelNumber},
						{"Killed by", killName},
						{"Own Premium", prem},
						{"Weapon", weapon.name},
						{"Times Played", AppOptions.timesPlayed},
						{"Time", gs.timer},
						{"EndlessMode", AppOptions.endless},
						{"Hearts", enabledHearts.Length}
					});
					events.PlayerDied();
					if(deathsplosion.GetComponent<SpriteRenderer>().sortingLayerName != "Top"){
						deathsplosion.GetComponent<SpriteRenderer>().sortingLayerName = "Top";
						Debug.LogWarning("Null layer on splosion");
					}
					// Both fades run over one second on DOTween, and the explosion scales up from
					// zero over 0.25 seconds.
					gameObject.GetComponent<SpriteRenderer>().DOFade(0, 1);
					shadow.GetComponent<SpriteRenderer>().DOFade(0, 1);
					iTween.ScaleFrom(deathsplosion, iTween.Hash("scale", Vector2.zero, "time", 0.25f, "easetype", iTween.EaseType.easeInSine));
					gameObject.GetComponent<CircleCollider2D>().enabled = false;
					// The weapon is unparented and stops orbiting, then is moved toward the point
					// at its right vector times throwForce. For example, facing +x with 5000 gives
					// x = 5000. RotateWeapon spins it until ResetGame stops the tagged coroutines.
					weapon.transform.parent = null;
					weapon.GetComponent<RotateSword>().rotating = false;
					iTween.MoveTo(weapon, weapon.transform.right * throwForce, throwTime);
					Timing.RunCoroutine(RotateWeapon(weapon), this.gameObject.GetInstanceID());
					hud.HUDOutro();
					
					// Snaps time to 0.1 for a short hit-stop, then tweens back to 1 over 0.25
					// seconds.
					Time.timeScale = 0.1f;
					yield return Timing.WaitForSeconds(0.15f);
					
					DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1f, 0.25f).SetId("Time");
					//fade out regular death sounds

					MasterAudio.FadeAllPlaylistsToVolume(0, 0.25f);
					yield return Timing.WaitForSeconds(0.25f);
					// Music is set back to the saved preference volume before the score playlist
					// starts.
					plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
					MasterAudio.StartPlaylist("Score Playlist");

					// This run has no instance-ID tag, unlike the coroutines above.
					Timing.RunCoroutine(QuestResultsPresentation());
					
					yield return Timing.WaitForSeconds(2f);
					PoolBoss.DespawnAllOfPrefab(deathFX);
				}
			}
	}


	/// <summary>
	/// Renders each enabled camera, in Camera.allCameras order, into one screen-sized render
	/// texture, then copies the pixels into a new ARGB32 texture. The caller owns the returned
	/// texture.
	/// </summary>
	public Texture2D getScreenshot() {
		List<Camera> cameras = new List<Camera>(Camera.allCameras);
		RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
		// ReadPixels below reads from the active render texture, so rt must stay active until the
		// copy is done. Active is then set back to null before rt is destroyed.
		RenderTexture.active = rt;
		foreach(var c in cameras) {
			if(!c.enabled) continue;
			float oldFOV = c.fov;
			
			c.targetTexture = rt;
			c.Render();
			
			//returning FOV to previous value to avoid weird UI deformations
			c.targetTexture = null;
			c.fov = oldFOV;
		}
		Texture2D screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
		screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
		screenshot.Apply();
		RenderTexture.active = null;
		Destroy(rt);
		return screenshot;
	}


	/// <summary>
	/// Any axis outside the teleport area is pulled back to half a unit inside it. For example,
	/// with xMin -8, an x of -9.2 becomes -7.5. A position already inside is left alone.
	/// </summary>
	void CheckPosition(){
		WizardTeleportArea wt = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
		if(this.transform.position.x < wt.teleportArea.xMin){
			transform.position = new Vector3(wt.teleportArea.xMin + .5f, transform.position.y, transform.position.z);
		}
		if(this.transform.position.x > wt.teleportArea.xMax){
			transform.position = new Vector3(wt.teleportArea.xMax - .5f, transform.position.y, transform.position.z);
		}
		if(this.transform.position.y < wt.teleportArea.yMin){
			transform.position = new Vector3(transform.position.x, wt.teleportArea.yMin + .5f, transform.position.z);
		}
		if(this.transform.position.y > wt.teleportArea.yMax){
			transform.position = new Vector3(transform.position.x, wt.teleportArea.yMax - .5f, transform.position.z);
		}
	}

	/// <summary>
	/// The weapon is moved too, because after a final death it is no longer a child of the player.
	/// </summary>
	public void ResetPosition(){
		GameObject weapon = GameObject.FindGameObjectWithTag("Weapon");
		transform.position = startPoint.position;
		weapon.transform.position = startPoint.position;
	}

	/// <summary>
	/// Spins the weapon 1440 degrees per scaled second, which is four turns a second. It slows with
	/// timeScale and never ends by itself.
	/// </summary>
	IEnumerator<float> RotateWeapon(GameObject weap){
		while(true){
			
			weap.transform.Rotate(0, 0, 1440 * Time.deltaTime);
			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Shows the score UI and quest results, waits for outside code to set questResultsOver, then
	/// waits one more frame and calculates the scores.
	/// </summary>
	IEnumerator<float> QuestResultsPresentation(){
		Debug.Log("Quests available");
		auic.OnScoreEnable();
		unlockMan.BringInResults();
		Debug.Log ("Waiting for quest results over");
		while(!questResultsOver){
			yield return Timing.WaitForOneFrame;
		}

		yield return Timing.WaitForOneFrame;
		score.CalcScores();
		// Cleared so the next death waits afresh.
		questResultsOver = false;
	}
	
	IEnumerator<float> KillParticles(){
		yield return Timing.WaitForOneFrame;
	}
	IEnumerator<float> MoveResFX(Transform fx){
		yield return Timing.WaitForOneFrame;
	}
	
	/// <summary>
	/// Called by name from the iTween "onupdate" hook in Death.
	/// </summary>
	void UpdateTimeScale(float value){
		Time.timeScale = value;
	}

	/// <summary>
	/// After half a second it clears hit, which stops the pulse in Update, and blends 35% back
	/// toward startColor. After another half second it sets the colour to white.
	/// </summary>
	IEnumerator<float> FlashRed() {
		yield return Timing.WaitForSeconds(0.5f);
		hit = false;
		GetComponent<Renderer>().material.color = Color.Lerp(GetComponent<Renderer>().material.color, startColor, 0.35f);
		yield return Timing.WaitForSeconds(0.5f);
		GetComponent<Renderer>().material.color = Color.white;
	}
	IEnumerator<float> FlashYellow(){
		// One cycle is 0.1 seconds yellow, 0.1 seconds normal and one extra frame. Invulnerability
		// is checked only between cycles.
		while(PowerUpManager.isInvulnerable){
		GetComponent<Renderer>().material.color = Color.yellow;
		yield return Timing.WaitForSeconds(0.1f);
		GetComponent<Renderer>().material.color = startColor;
		yield return Timing.WaitForSeconds(0.1f);
			yield return Timing.WaitForOneFrame;
		}
		invulnerableFlash = false;
		yield return Timing.WaitForOneFrame;
	}
	
	/// <summary>
	/// Waits for the given time in scaled deltaTime, so the wait stretches while timeScale is below
	/// 1.
	/// </summary>
	IEnumerator<float> Wait(float duration) {
		float timer = 0;
		while(timer < duration) {
			yield return Timing.WaitForOneFrame;
			timer += Time.deltaTime;
		}
	}

	void OnCollisionEnter2D(Collision2D coll){
		// Contacts where otherCollider is tagged Weapon are ignored. Blocking or invulnerability
		// also resets the cooldown, so damage stays held off for delay seconds after the last
		// blocked contact.
		if(coll.contacts[0].otherCollider.tag != null && coll.contacts[0].otherCollider.tag != "Weapon"){
			if(PlayerControl.blockButton || PowerUpManager.isInvulnerable){
				baseTime = delay;
				return;
			}
			if(coll.contacts[0].collider.tag != null){
				// Damage needs the cooldown to have run out, the contact collider to be tagged
				// Enemy and mayhem to be off. Each hit takes 1 hp, which is half a heart.
				if(baseTime <= 0 && coll.contacts[0].collider.tag == "Enemy" && !MayhemTest.inMayhem){
					if(Tutorial.inTutorial){
						Tutorial.playerHit = true;
					}
					baseTime = delay;
					hscript.Damage(1);
					MasterAudio.PlaySoundAndForget(playerDamageSound);
					if(AppOptions.bGlobalIsMale){
						MasterAudio.PlaySoundAndForget(playerHitVoice);
					}else{
						MasterAudio.PlaySoundAndForget(playerFemaleHitVoice);
					}
					if(hscript.hp > 0){
						healthMod.currentHealth = hscript.hp;
					}else{
						//get killer name for death provider

						if(coll.contacts[0].collider.transform.GetComponent<NameHolder>() != null){
							Debug.Log("Killer is: " + coll.contacts[0].collider.transform.GetComponent<NameHolder>().retrievedName);
							try{
								killName = coll.contacts[0].collider.transform.GetComponent<NameHolder>().retrievedName;
							}catch(System.Exception e){
								Debug.Log("Exception caught: " + e);
							}
						}
					}
					// Update reads this flag on the next frame to redraw the hearts and start the
					// red flash.
					healthChange = true;
					hit = true;
				}
			}
		}
	}

	/// <summary>
	/// Heart i covers hp 2i+1 and 2i+2. For example, hp 5 gives hearts 0 and 1 full, heart 2 half
	/// and heart 3 hidden. Passing false also sets hit, which starts the red flash.
	/// </summary>
	void HealthChange(bool positive){
		if(!positive){
			hit = true;
		}
		for(int i = 0; i < enabledHearts.Length; i++){
			int heartTotal = (i+1)*2;
			if(hscript.hp > (heartTotal-1)){
				enabledHearts[i].SpriteName = "gui_hud_heart_full";
				enabledHearts[i].IsVisible = true;
			}else if(hscript.hp == (heartTotal-1)){
				Debug.Log("EnabledH: Changing " + enabledHearts[i].gameObject.name +"to half");
				enabledHearts[i].SpriteName = "gui_hud_heart_half";
				enabledHearts[i].IsVisible = true;
			}else{
				Debug.Log("EnabledH: Changing " + enabledHearts[i].gameObject.name +"to invisible");
				enabledHearts[i].IsVisible = false;
			}
		}
	}

	/// <summary>
	/// hLength counts down once per slot, so the first enabledHearts.Length slots get the full
	/// sprite and the rest get the covered one. For example, 3 enabled of 8 gives slots 0-2 full
	/// and 3-7 covered.
	/// </summary>
	void ResetHealthChange(){
		int hLength = enabledHearts.Length;
		
		for(int i = 0; i < hearts.Length; i ++){
			Debug.Log ("EnabledH: " + hLength);
			if(hLength <= 0 && hearts[i] != null){
				Debug.Log("EnabledH changing " + hearts[i].gameObject.name + " to covered");
				hearts[i].SpriteName = "gui_hud_heart_0";
			}else if(hearts[i] != null){
				hearts[i].SpriteName = "gui_hud_heart_full";
			}
			hLength--;
		}
	}

	public void HealthAdd(){
		events.HeartGain();
		// Environments 1 to 4 each set their own SpawnCop heart flag. Any other value sets none.
		switch (TileFadeOut.currentEnviron){
		case 1:
			sc.forestHeart = true;
			break;
		case 2:
			sc.townHeart = true;
			break;
		case 3:
			sc.dungHeart = true;
			break;
		case 4:
			sc.throneHeart = true;
			break;
		}
		int originalLength = enabledHearts.Length;

		// Adds the next slot from hearts to the enabled run. This needs fewer than 8 enabled
		// hearts, or hearts[newIndex] goes out of range.
		System.Array.Resize<dfSprite>(ref enabledHearts, originalLength+1);
		int newIndex = enabledHearts.Length-1;
		enabledHearts[newIndex] = hearts[newIndex];

		// One heart adds 2 hp to the maximum, and hp is refilled to the new maximum.
		hscript.maxHP += 2;
		hscript.hp = hscript.maxHP;

		HealthChange(true);


		enabledHearts[newIndex].SpriteName = "gui_hud_heart_full";
		// The gain effect spawns heartSizeX to the right of the new heart and heartSizeY below it.
		PoolBoss.SpawnInPool(gainFX, new Vector3(enabledHearts[newIndex].transform.position.x + heartSizeX, enabledHearts[newIndex].transform.position.y - heartSizeY, enabledHearts[newIndex].transform.position.z), Quaternion.identity);
		Debug.Log("HP changed to: " + maxHP + " out of max " + maxHP);
	}
	/// <summary>
	/// Adds the pickup's value and caps it at maxHP. For example, maxHP 6, hp 5 and value 2 gives
	/// 7, which is capped to 6.
	/// </summary>
	void HandleHeartPickup(int value){
		hscript.hp += value;
		if(hscript.hp > hscript.maxHP){
			hscript.hp = hscript.maxHP;
		}
		HealthChange(true);
	}

	/// <summary>
	/// Heals one heart, 2 hp, with the same cap at maxHP.
	/// </summary>
	public void BoughtHeartHeal(){
		hscript.hp += 2;
		if(hscript.hp > hscript.maxHP){
			hscript.hp = hscript.maxHP;
		}
		HealthChange(true);
	}

	/// <summary>
	/// Waits resSoundWaitTime in realtime between the chime and the start sound, so the gap holds
	/// while timeScale is near zero.
	/// </summary>
	public IEnumerator<float> ResSounds(){
		
		MasterAudio.PlaySoundAndForget(soundResurrectionChime);

		float endingTime = Time.realtimeSinceStartup + resSoundWaitTime;
		while (Time.realtimeSinceStartup < endingTime)
		{
			yield return Timing.WaitForOneFrame;
		}
		MasterAudio.PlaySoundAndForget(soundResurrectionStart);
	}

	/// <summary>
	/// End-of-game path without the death animation. It stops the timer and controls, leaves the
	/// weapon spinning where it is rather than throwing it, and starts the score playlist and quest
	/// results.
	/// </summary>
	public void EndGameDeathCopy(){
		GameObject weapon = GameObject.FindGameObjectWithTag("Weapon");
		GameStats gs = GameObject.FindGameObjectWithTag("Scripts").GetComponent<GameStats>();
		gs.timeStarted = false;
		pc.DisableControls(false);

		healthMod.currentHealth = 0;
		gameObject.GetComponent<CircleCollider2D>().enabled = false;
		weapon.transform.parent = null;
		weapon.GetComponent<RotateSword>().rotating = false;
		Timing.RunCoroutine(RotateWeapon(weapon), this.gameObject.GetInstanceID());
		hud.HUDOutro();

		plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
		MasterAudio.StartPlaylist("Score Playlist");
		Timing.RunCoroutine(QuestResultsPresentation());
				
		return;
	}
}
