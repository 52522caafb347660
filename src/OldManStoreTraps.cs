using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using DG.Tweening;
using DarkTonic.MasterAudio;

public class OldManStoreTraps : MonoBehaviour {


	
	private bool escapeCharacter;
	private bool okToProceed;
	private float originalWidth;

	public bool bStoreVisited;

	public bool solid;
	public Transform indicatorPrefab;
	private dfSprite indicatorSprite;

	public storeTrigger st;

	private Transform indicator;

	private dfFollowObject followScript;

	public dfGUIManager manager;

	public PathFindMod pathFindMod;
	public TargetMod targetMod;

	private Transform target;

	public AIController aicontrol;
	public Animator anim;
	public GameObject spawnFX;
	public bool nextWave;

	public bool introStore;
	public bool atIntroSpot;
	public Transform speechBubble;
	public dfTweenFloat flash;
	private Transform speech;
	
	private dfSprite speechSprite;
	private float left;
	private dfLabel dialog;

	//Lookup
	public PlayerControl pc;
	private FollowCamera camFollow;

	private string dialog1;
	private string dialog2;
	private string dialog3;
	private string dialog4;
	private string dialog5;

	private string endDialog1;
	private string endDialog2;
	private string endDialog3;
	private Transform trapCamPoint;

	public bool finalStore;

	private ScoreCalculator score;
	private GameplayManager gm;
	private EnemySpawner spawner;

	public float endTimer;
	private AnimTrigger animTrigger;

	private bool rotateText;
	private Transform dzkTrans;
	public int constantRotSpeed = 250;
	private float textScale;
	private float origTextScale;
	private dfLabel lastLabel;

	public float timeAvailable = 10f;
	public int level = 1;
	public int walkSeconds = 5;
	public int talkSeconds = 3;
	public Vector3 offset = new Vector3(1, 0, 0);
	private GameEvents events;

	public float scaleTime = 1f;
	public float waitTime = 1f;

	Dictionary<int, string> textStrings;
	string retrievedText;

	bool inMap;

	//SOUND STUFF
	bool readyToTalk;
	bool callPlayed;

	[SoundGroup]
	public string soundStoreSpawn;

	[SoundGroup]
	public string soundStoreCall;

	[SoundGroup]
	public string soundStoreDespawn;

	[SoundGroup]
	public string talkSound;

	public float talkDelay = 0.5f;
	bool playSound;

	public float delaySound = 0.1f;

	PlaylistController plc;
	bool playing;
	public Transform player;
	UIIndicatorCop uiCop;
	public Transform camTarget;

	void OnSpawned() {
		okToProceed = false;
		player = GameObject.FindGameObjectWithTag("Player").transform;
		if (finalStore) {
			plc = GameObject.FindGameObjectWithTag("PLC").GetComponent<PlaylistController>();
			plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
			MasterAudio.StartPlaylist("Title Playlist");
		}
		playSound = false;
		inMap = false;
		MasterAudio.PlaySound3DAtTransformAndForget(soundStoreSpawn, null);

		if (!AdManager.incAdAvailable) {
			#if UNITY_ANDROID
			Heyzap.HZIncentivizedAd.Fetch();
			#endif
		}


		spawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EnemySpawner>();


		
		if (spawner.finalLevel) {
			finalStore = true;
		}

		DLog.Log("Final store? " + finalStore);

		GameObject scripts = GameObject.FindGameObjectWithTag("Scripts2");
		uiCop = scripts.GetComponent<UIIndicatorCop>();
		if (finalStore) {
			score = scripts.GetComponent<ScoreCalculator>();
		}


		gm = scripts.GetComponent<GameplayManager>();
		
		trapCamPoint = GameObject.FindGameObjectWithTag("TrapCamPoint").transform;
		
		manager = GameObject.FindGameObjectWithTag("UIManager").GetComponent<dfGUIManager>();
		pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();
		animTrigger = GameObject.FindGameObjectWithTag("Player").GetComponent<AnimTrigger>();
		GetStrings();
		anim.SetInteger("Direction", 7);
		Timing.RunCoroutine(RevertAnim("Direction"));
		nextWave = false;
		if (transform.position.z > -1) {
			transform.position = new Vector3(transform.position.x, transform.position.y, -1);
		}
		pathFindMod.StartPathing();
		Timing.RunCoroutine(IntroStoreTour(), gameObject.GetInstanceID());
	}

	void GetStrings() {
		textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		textStrings.TryGetValue(2610, out retrievedText);
		dialog1 = retrievedText;
		textStrings.TryGetValue(2620, out retrievedText);
		dialog2 = retrievedText;
		textStrings.TryGetValue(2640, out retrievedText);
		endDialog1 = retrievedText;
		textStrings.TryGetValue(2650, out retrievedText);
		endDialog2 = retrievedText;
		textStrings.TryGetValue(2660, out retrievedText);
		endDialog3 = retrievedText;
	}

	void OnEnable () {
		GameEvents.changedLanguage += GetStrings;
	}
	void OnDisable () {
		GameEvents.changedLanguage -= GetStrings;
	}

	IEnumerator<float> IntroStoreTour() {

		bool shouldPlayScene = false;
		if (SPrefs.HasKey("TrapsScenePlayed")) {
			//already played, dingus
			DLog.Log("You have seen this scene before");
			shouldPlayScene = false;
			GetComponent<CircleCollider2D>().enabled = true;
		}
		else {
			DLog.Log("You have not played this scene.");
			shouldPlayScene = true;
			
		}

		if (!shouldPlayScene && !finalStore) {
			//Have played once, should spawn indicator up top...
			indicator = PoolBoss.SpawnInPool(indicatorPrefab, transform.position, Quaternion.identity);
			indicatorSprite = indicator.GetComponent<dfSprite>();
			flash = indicator.GetComponent<dfTweenFloat>();
			indicator.parent = manager.transform;
			indicatorSprite.enabled = true;
			indicatorSprite.IsVisible = false;
			followScript = indicator.GetComponent<dfFollowObject>();
			followScript.attach = gameObject;
			followScript.enabled = true;
			Timing.RunCoroutine(IndicatorVisible(), gameObject.GetInstanceID());
		}

		while (MayhemTest.inMayhem == true) {
			yield return Timing.WaitForOneFrame;
		}

		camFollow = Camera.main.GetComponent<FollowCamera>();
		camTarget = GameObject.FindGameObjectWithTag("TrapCamPoint").transform;
		targetMod.target = camTarget.Find("StorePoint");
		DLog.Log("Target name: " + targetMod.target.name);
		yield return Timing.WaitForSeconds(1f);
		if (shouldPlayScene || finalStore) {
				DLog.Log("Disabling controls from traps store");
				pc.controlsEnabled = false;
				camFollow.tracking = false;

				GameObject weap = GameObject.FindGameObjectWithTag("Weapon");
				BoxCollider2D box2d = weap.GetComponent<BoxCollider2D>();
				CircleCollider2D cir2d = weap.GetComponent<CircleCollider2D>();
				if (box2d != null) {
					box2d.enabled = false;
				}
				if (cir2d != null) {
					cir2d.enabled = false;
				}
				
				Camera.main.transform.DOMove(new Vector3(targetMod.target.position.x, targetMod.target.position.y, Camera.main.transform.position.z), 1f).SetId(170);
				Vector3 playerPoint = camTarget.Find("PlayerPoint").position;
				if (finalStore) {
					events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
					DLog.Log("Moving player", Color.green);
					player.DOMove(playerPoint, 1f);
				}
				else {
					player.DOMove(camTarget.Find("PlayerPoint").position, 1f);

					gm.hudIntro.HUDOutro();
				}
				DLog.Log("Should be moving camera");
		}

		while (pathFindMod.aiPathing.TargetReached == false) {
			yield return Timing.WaitForOneFrame;
		}
		DLog.Log("Reached spot");
		pathFindMod.StopPathing();
		
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		yield return Timing.WaitForSeconds(0.5f);
		if (shouldPlayScene || finalStore) {
			DLog.Log("Should be playing scene");
			SpawnSpeech();
			atIntroSpot = true;
			DLog.Log("Is final store? " + finalStore);
			if (!finalStore) {
				yield return Timing.WaitForSeconds(0.6f);
				PlayDialog(1);
				yield return Timing.WaitForSeconds(4.5f);
				while (okToProceed == false) 
					yield return Timing.WaitForOneFrame;
						okToProceed = false;
				Camera.main.transform.DOMove(new Vector3(trapCamPoint.position.x, trapCamPoint.position.y, Camera.main.transform.position.z), 1f).SetId(170);
				yield return Timing.WaitForSeconds(0.25f);
				gm.traps1.SetActive(true);
				foreach (Transform child in gm.traps1.transform) {
					child.gameObject.SetActive(true);
					child.GetComponent<TrapTimeOut>().EnableTrap();
					iTween.FadeFrom(child.gameObject, 0, 1);
					PoolBoss.SpawnInPool(spawnFX.transform, child.position, Quaternion.identity);
					yield return Timing.WaitForSeconds(0.25f);
				}

				yield return Timing.WaitForSeconds(0.5f);

				Camera.main.transform.DOMove(new Vector3(targetMod.target.position.x, targetMod.target.position.y, Camera.main.transform.position.z), 1f).SetId(170);
				yield return Timing.WaitForSeconds(0.25f);
				PlayDialog(2);
				yield return Timing.WaitForSeconds(4.5f);
				while (okToProceed == false) 
					yield return Timing.WaitForOneFrame;
						okToProceed = false;
				BubbleOut();
				gm.hudIntro.EnableHUD(true);
				yield return Timing.WaitForSeconds(0.25f);
                GetComponent<CircleCollider2D>().enabled = true;
				Camera.main.transform.DOMove(new Vector3(pc.transform.position.x, pc.transform.position.y, Camera.main.transform.position.z), 1f).SetId(170);
				yield return Timing.WaitForSeconds(1f);

				
				pc.controlsEnabled = true;
				camFollow.tracking = true;
				pc.transform.GetComponent<CircleCollider2D>().enabled = true;
				GameObject weap = GameObject.FindGameObjectWithTag("Weapon");
				BoxCollider2D box2d = weap.GetComponent<BoxCollider2D>();
				CircleCollider2D cir2d = weap.GetComponent<CircleCollider2D>();
				if (box2d != null) {
					box2d.enabled = true;
				}
				if (cir2d != null) {
					cir2d.enabled = true;
				}

				nextWave = true;

				//Spawn your indicator after you leave...
				indicator = PoolBoss.SpawnInPool(indicatorPrefab, transform.position, Quaternion.identity);
				
				indicatorSprite = indicator.GetComponent<dfSprite>();
				uiCop.storeIndicator = indicatorSprite;
				flash = indicator.GetComponent<dfTweenFloat>();
				indicator.parent = manager.transform;
				indicatorSprite.enabled = true;
				indicatorSprite.IsVisible = false;
				followScript = indicator.GetComponent<dfFollowObject>();
				followScript.attach = gameObject;
				followScript.enabled = true;
				Timing.RunCoroutine(IndicatorVisible(), gameObject.GetInstanceID());

				yield return Timing.WaitForSeconds(5);
				PoolBoss.SpawnInPool(spawnFX.transform, transform.position, Quaternion.identity);
				PoolBoss.Despawn(indicator);
				PoolBoss.Despawn(transform);
				SPrefs.SetInt("TrapsScenePlayed", 1);

			}
			else {
				DLog.Log("Final store seq");
				yield return Timing.WaitForSeconds(0.6f);
				PlayDialog(6);
				DLog.Log("Dialog 6");
				yield return Timing.WaitForSeconds(4);
				while (okToProceed == false) 
						yield return Timing.WaitForOneFrame;
						okToProceed = false;
				PlayDialog(7);
				DLog.Log("Dialog 7");
				yield return Timing.WaitForSeconds(4);
				while (okToProceed == false) 
						yield return Timing.WaitForOneFrame;
						okToProceed = false;
				PlayDialog(8);
				DLog.Log("Dialog 8");
				yield return Timing.WaitForSeconds(3);
				DLog.Log("Done with Dialogs");
				okToProceed = false;
				BubbleOut();
				pc.rs.enabled = false;
				CoroutineHandle handle = Timing.RunCoroutine(gm.EndGameFireworks());
				
				
				yield return Timing.WaitUntilDone(handle);

				yield return Timing.WaitForSeconds(0.5f);
				DLog.LogWarning("Triggering anim");
				animTrigger.TriggerAnim();
				yield return Timing.WaitForSeconds(endTimer);
				pc.gameObject.GetComponent<PlayerHealth>().EndGameDeathCopy();
				yield return Timing.WaitForSeconds(0.5f);
			}
		}
		else {
			nextWave = true;
			gm.traps1.SetActive(true);
			foreach (Transform child in gm.traps1.transform) {
					child.gameObject.SetActive(true);
					child.GetComponent<TrapTimeOut>().EnableTrap();
					iTween.FadeFrom(child.gameObject, 0, 1);
					PoolBoss.SpawnInPool(spawnFX.transform, child.position, Quaternion.identity);
					yield return Timing.WaitForSeconds(0.25f);
			}
			yield return Timing.WaitForSeconds(4f);
			PoolBoss.Despawn(indicator);
			PoolBoss.SpawnInPool(spawnFX.transform, transform.position, Quaternion.identity);
			PoolBoss.Despawn(transform);
		}
	}

	public void ExpandSpeech(float x) {
		speechSprite.Width = x;
	}

	private IEnumerator<float> RevertAnim (string animName) {
		while (anim.IsInTransition(0))
			yield return Timing.WaitForOneFrame;
		yield return Timing.WaitForOneFrame;
		anim.SetInteger(animName, 0);
	}

	public IEnumerator<float> TestScale(string text, dfLabel dialog) {

		if (origTextScale != 0 && dialog == lastLabel) {
			dialog.TextScale = origTextScale;
		}
		else {
			origTextScale = dialog.TextScale;
		}

		
		dialog.IsVisible = false;
		
		dialog.Text = text;
		using (var renderer = dialog.obtainRenderer()) {
			var size = renderer.MeasureString(text).RoundToInt();
			Vector2 maxSize = new Vector2(size.x, size.y);

			float ratio = 0f;

			if (maxSize.x > dialog.Size.x)
				ratio = dialog.Size.x / maxSize.x;

			if (maxSize.y > dialog.Size.y && (ratio == 0f || dialog.Size.y / maxSize.y < ratio))
				ratio = dialog.Size.y / maxSize.y;

			if (ratio != 0f)
			{
				var maxSz = Mathf.FloorToInt((dialog.Font.FontSize * dialog.TextScale * ratio));
				ratio = (float)maxSz / (dialog.Font.FontSize * dialog.TextScale);

				dialog.TextScale = dialog.TextScale * ratio;
			}
		}

		DLog.Log("Final text scale: " + dialog.TextScale);
		textScale = dialog.TextScale;
		dialog.Text = string.Empty;
		dialog.TextScaleMode = dfTextScaleMode.None;
		dialog.IsVisible = true;

		dialog.TextScale = textScale;
		yield return Timing.WaitForOneFrame;
	}

	private IEnumerator<float> Typewriter(string text) {
		FastString holderLabel = new FastString(32);
		
		holderLabel.Set(string.Empty);

		CoroutineHandle handle = Timing.RunCoroutine(TestScale(text.ToString(), dialog));
		yield return Timing.WaitUntilDone(handle);

		if (AppOptions.gLanguage == gameLanguage.chineseT || AppOptions.gLanguage == gameLanguage.chineseS) {
		dialog.TextScale = 1.25f;
		}
		else if (AppOptions.gLanguage == gameLanguage.japanese) {
		dialog.TextScale = 1.10f;
		}

		Timing.RunCoroutine(DialogSound(), "DialogSound");

		foreach (char c in text) {

			string cStr = c.ToString();


			if (cStr == " ") {
				//Pause sound
				Timing.RunCoroutine(SoundPause());
			}

			if (cStr == @"\") {
				escapeCharacter = true;
			}
			else { //not a backslash
				if (escapeCharacter == true && cStr == "n") { //preceding backslash, skip line
					escapeCharacter = false;
					holderLabel.Append(@"\n");
					dialog.Text = holderLabel.ToString();
				}
				else {
					escapeCharacter = false;
					holderLabel.Append(c.ToString());
					dialog.Text = holderLabel.ToString();
					yield return Timing.WaitForSeconds(0.03f);
				}
			}
		}
		Timing.KillCoroutines("DialogSound");
		DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(talkSound);
		okToProceed = true;
		DLog.Log("Ok to proceed from typewriter");

		yield return Timing.WaitForOneFrame;
	}

	private IEnumerator<float> DialogSound() {
		while (true) {
			if (playSound == false) {
				MasterAudio.PlaySoundAndForget(talkSound);
				playSound = true;
			}
			yield return Timing.WaitForOneFrame;
		}
		
	}

	private IEnumerator<float> SoundPause() {
		DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(talkSound);
		yield return Timing.WaitForSeconds(delaySound);
		playSound = false;
	}

	public void PlayDialog (int num) {
		anim.SetInteger("Direction", 10);
		Timing.RunCoroutine(RevertAnim("Direction"));
		dialog.Text = string.Empty;
		dialog.TextAlignment = TextAlignment.Center;
		dialog.TextScale = gm.OldManTextScale;

		switch (num) {
		case 1:
		
		DLog.Log("Playing d1: " + dialog1);
		Timing.RunCoroutine(Typewriter(dialog1));
		break;
		case 2:
		Timing.RunCoroutine(Typewriter(dialog2));
		break;
		case 3:
		Timing.RunCoroutine(Typewriter(dialog3));
		break;
		case 4:
		Timing.RunCoroutine(Typewriter(dialog4));
		break;
		case 5:
		Timing.RunCoroutine(Typewriter(dialog5));
		break;
		case 6:
		Timing.RunCoroutine(Typewriter(endDialog1));
		break;
		case 7:
		Timing.RunCoroutine(Typewriter(endDialog2));
		break;
		case 8:
		Timing.RunCoroutine(EndDialog());
		break;

		}
	}

	IEnumerator<float> EndDialog() {
		dfLabel dzk = dialog.transform.Find("FinalSpeechLabel").GetComponent<dfLabel>();
		dfLabel dzk2 = dialog.transform.Find("FinalSpeechLabel2").GetComponent<dfLabel>();
		dzkTrans = dzk.transform;
		rotateText = true;
		dzk.transform.localScale = new Vector2(5, 5);
		iTween.ScaleTo(dzk.transform.gameObject, iTween.Hash("scale", Vector3.one,
													  "time", scaleTime));
		dzk.IsVisible = true;
		dzk2.IsVisible = false;
		
		yield return Timing.WaitForSeconds(waitTime);
		rotateText = false;
		dzk.IsVisible = false;
		dzk2.IsVisible = true;
		events.GameEndReached();
	}

	void Update() {
		if (rotateText) {
			dzkTrans.Rotate(0, 0, constantRotSpeed * Time.deltaTime);
		}
	}

	public void BubbleOut() {
		dfTweenFloat[] flash = speech.GetComponents<dfTweenFloat>();
		flash[0].Play();
	}

	public void DisableTutorial() {
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}

	public void Leave(Transform target) {
		DLog.Log("Is this target getting called?");
		targetMod.target = target;
		pathFindMod.StartPathing();
	}

	public void PlayCallSound() {
		if (readyToTalk && !callPlayed) {
			StartCoroutine(PlayCallSounds());
		}
	}

	IEnumerator PlayCallSounds() {
		callPlayed = true;
		yield return StartCoroutine (MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
		yield return StartCoroutine (MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
		yield return new WaitForSeconds(talkDelay);
		yield return StartCoroutine (MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
		yield return StartCoroutine (MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
	}

	IEnumerator<float> IndicatorVisible() {
		yield return Timing.WaitForSeconds(0.1f);
		indicatorSprite.IsEnabled = true;
		indicatorSprite.IsVisible = true;
		indicatorSprite.Opacity = 1f;
		playing = true;
		flash.Play();
		bool checkedForPause = false;
		bool checkedForStore = false;
		followScript.enabled = false;
			yield return Timing.WaitForOneFrame;
			followScript.enabled = true;
	while (playing) {
			if (pauseButton.isPaused == true && !checkedForPause)  {
				checkedForPause = true;
				checkedForStore = true;
				indicatorSprite.IsVisible = false;
			}
			if (StoreScript.storeActive == true && !checkedForStore) {
				checkedForStore = true;
				indicatorSprite.IsVisible = false;
			}

			if (pauseButton.isPaused == false && checkedForPause) {
				DLog.Log("tripped3", Color.yellow);
				checkedForPause = false;
				checkedForStore = false;
				indicatorSprite.IsVisible = true;
			}

			if (StoreScript.storeActive == false && checkedForStore) {
				DLog.Log("tripped4", Color.magenta);
				checkedForStore = false;
				indicatorSprite.IsVisible = true;
			}

			yield return Timing.WaitForOneFrame;
		}
	}



	 void OnDespawned() {
    	Timing.KillCoroutines(gameObject.GetInstanceID());
    	if (indicator != null) {
    		PoolBoss.Despawn(indicator);
    	}
    }
			
	public void SpawnSpeech() {
		DLog.Log("Spawning speech bubble");
		speech = PoolBoss.Spawn(speechBubble, transform.position, Quaternion.identity, manager.transform);
		dfFollowObject speechFollow = speech.GetComponent<dfFollowObject>();
		speechSprite = speech.GetComponent<dfSprite>();
		if (originalWidth == 0) {
			originalWidth = speechSprite.Width;
		}
		else {
			speechSprite.Width = originalWidth;
		}
		dialog = speech.GetComponentInChildren<dfLabel>();
		dialog.TextAlignment = TextAlignment.Center;
		dialog.Width = 311;

		speechFollow.attach = gameObject;
		speechFollow.enabled = true;
		left = speechSprite.Position.x;


		speech.localScale = new Vector3(2, 2, 1);
		speechSprite.Opacity = 1;
		speechSprite.ZOrder = 99;
		speechSprite.IsVisible = true;
		
		DLog.Log("Speech scale: " + speech.localScale);

		DOTween.To(() => speechSprite.Size, x => speechSprite.Size = x, new Vector2(175, speechSprite.Size.y), 0.5f);
	}

	public void ExpandSpeechTween(float x) {
		speechSprite.Width = x;
	}
}
