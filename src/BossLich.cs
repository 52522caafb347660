/*
 * Drives the lich boss's arrival and wires up its AI. Awake finds scene objects and registers the
 * attack, search, teleport and die states, plus the got-hit event state, with AILogic. OnSpawned
 * hides the boss, blocks engagement and starts either the normal intro or the final-level intro.
 * The normal intro fades the music, loops an alarm, types the boss title and freezes the player
 * and camera. It then looks for an unblocked spot near the player, teleports in there, restores
 * control and switches to Attack. Endless mode skips the cutscene parts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class BossLich : Enemy{

	bool runSoundCoroutine;
	public AttackableMod attackable;
	public HealthMod healthMod;
	public AttackMod attackMod;
	public TargetMod targetMod;
	public LineOfSightMod losMod;
	public AILogic logic;
	/// <summary>
	/// Records whether god mode was already on before the intro forced it on, so the intro turns it
	/// off afterwards only if it was off to begin with.
	/// </summary>
	bool preserveGodMode;

	public BossLichAttackState attackState;
	public BossLichTeleportState teleportState;
	public BossLichSearchState searchState;
	public BossLichDieState dieState;
	public BossLichGotHitState gotHitState;

	public SpriteRenderer sr;
	public Animator anim;
	public CircleCollider2D cir2d;
	public BoxCollider2D box2d;
	public Transform spawnFX;
	public HealthMod healthscript;
	public GameObject shadow;
	PlayerControl pc;
	public GameObject spriteObj;
	float textScale;
	float origTextScale;
	dfLabel lastLabel;
	public Hover hover;
	
	dfLabel bossIntroLabel;
	dfTweenFloat bossLabelOut;
	public UIindicator pointer;
	public FollowCamera follow;
	public Transform cameraPoint;
	public Transform spawnTester;
	public Vector3[] offsets;
	public Transform player;
	public GameObject teleFX;
	EnemySpawner spawner;
	public Vector3 spawnOffset = new Vector3(0.0f, -0.4f, 0.0f);
	public float afterTeleWaitTime = 1.0f;
	public bool spawnDone;
	GameplayManager gm;
	internal EnemySounds sounds;

	PlaylistController plc;
	// get parts of the weapon for enabling/disabling 

	GameObject weapon;
	BoxCollider2D weaponBox;
	CircleCollider2D weaponCirc;
	EndlessSpawner endSpawner;

	public float alarmWait = 1.0f;

	/// <summary>
	/// The tables must be set up here, before AILogic is asked to switch state by OnSpawned's
	/// intro.
	/// </summary>
	void Awake () {
		plc = GameObject.FindGameObjectWithTag("PLC").GetComponent<PlaylistController>();
		sounds = GetComponent<EnemySounds>();

		SetupNormalStates();
		SetupEventStates();

		spawner = GameObject.FindGameObjectWithTag ("Spawner").GetComponent<EnemySpawner> ();
		follow = Camera.main.GetComponent<FollowCamera>();
		player = GameObject.FindGameObjectWithTag ("Player").transform;
		gm = GameObject.FindGameObjectWithTag ("Scripts2").GetComponent<GameplayManager>();
	}

	/// <summary>
	/// Runs each time the pooled boss is spawned, so all per-fight state is reset here rather than
	/// in Awake.
	/// </summary>
	void OnSpawned () {
		// endless spawner stuff

		if (AppOptions.endless) {
			endSpawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EndlessSpawner>();
			endSpawner.bossCount++;
			// Adds the value 3 for this boss. The die state removes one matching entry.
			endSpawner.bossSpawns.Add(3);
			endSpawner.PlayBossSoundtrack();
		}
	
		// Stays false until the intro finishes at the end of BossIntro.
		EnemySpawner.okToEngage = false;
		preserveGodMode = false;

		weapon = GameObject.FindGameObjectWithTag("Weapon");
		weaponBox = weapon.GetComponent<BoxCollider2D>();
		// weaponCirc is only looked up when the weapon has no box collider. Later enable and
		// disable calls use whichever one was found.
		if (weaponBox == null) {
			weaponCirc = weapon.GetComponent<CircleCollider2D>();
		}

		pointer.enablePointer = false;

		sr.enabled = false;
	
		box2d.enabled = false;
		cir2d.enabled = false;
		pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();
		textStrings = GameObject.FindGameObjectWithTag ("Dict").GetComponent <DialogContainer>().dialog;
		bossIntroLabel = GameObject.FindGameObjectWithTag ("BossLabel").GetComponent <dfLabel>();
		bossLabelOut = bossIntroLabel.GetComponent<dfTweenFloat>();
		if (!spawner.finalLevel) {
			// CancelWith ties the coroutine to this GameObject, and the instance ID tag lets other
			// code kill it by ID.
			Timing.RunCoroutine(BossIntro().CancelWith(gameObject), gameObject.GetInstanceID());
		}
		else {
			Timing.RunCoroutine(FinalBossIntro().CancelWith(gameObject), gameObject.GetInstanceID());
		}
	}

	IEnumerator<float> BossIntro() {

		if (!AppOptions.endless) {
			MasterAudio.FadeAllPlaylistsToVolume(0.0f, 1.0f);

			yield return Timing.WaitForSeconds(1.0f);

			// Tagged "AlarmSound" so the intro can kill it by name once the boss has appeared.
			Timing.RunCoroutine(AlarmSound(), gameObject.GetInstanceID(), "AlarmSound");

			yield return Timing.WaitForSeconds(1.0f);
			gm.swarmLabelUp = true;

			// Key 2330 is looked up in the dialog dictionary. If it is missing, retrievedText
			// becomes null.
			textStrings.TryGetValue(2330, out retrievedText);
			FastString introText = new FastString(32);
			introText.Set(retrievedText);
			bossIntroLabel.Text = string.Empty;
			bossIntroLabel.IsVisible = true;
			bossIntroLabel.Opacity = 1f;
			CoroutineHandle handle = Timing.RunCoroutine(Typewriter(introText));
			// Blocks until the whole title has been typed out.
			yield return Timing.WaitUntilDone(handle);

			yield return Timing.WaitForSeconds(1.0f);

			pc.controlsEnabled = false;
			if (AppOptions.isGodMode) {
				preserveGodMode = true;
			}
			// The player is made invulnerable while controls and camera tracking are off.
			AppOptions.isGodMode = true;
			if(weaponBox != null){
				weaponBox.enabled = false;
			}else{
				weaponCirc.enabled = false;
			}

			follow.tracking = false;
		
			yield return Timing.WaitForSeconds(1.0f);
		}
		else {
			// In endless mode there is no cutscene, only 2.5 s of alarm before the spawn search.
			Timing.RunCoroutine(AlarmSound(), gameObject.GetInstanceID(), "AlarmSound");
			yield return Timing.WaitForSeconds(2.5f);
			runSoundCoroutine = false;
			Timing.KillCoroutines("AlarmSound");
		}
	
		// Shuffles in place, so each spawn tries the offsets in a new random order.
		ShuffleArray(offsets);
	
		Transform tester = PoolBoss.SpawnInPool(spawnTester, player.position + offsets[0] + spawnOffset, Quaternion.identity);
		int count = 0;
		SpawnTester st = tester.GetComponent<SpawnTester>();

		// Gives the tester a short time to report whether its first spot is blocked.
		yield return Timing.WaitForSeconds(0.1f);
	
		// Tries each offset once, one frame apart. With 3 offsets, it tests 0, 1 and 2; after the
		// third block, count reaches 3 and the fallback is used. An empty offsets array throws at
		// offsets[0].
		while (true) {
			if (!st.blocked) {
				break;
			}
			count++;
			if (count == offsets.Length) {
				Debug.Log ("Can't find a safe spot");
				// Random.Range with int arguments excludes its upper bound, so the index runs from
				// 0 to Length - 2.
				tester.position = spawner.safetySpawns [Random.Range (0, spawner.safetySpawns.Length - 1)].position;
				break;
			}
			// Cleared before moving, so a stale true from the last spot is not read at the new
			// one.
			st.blocked = false;
			tester.position = player.position + offsets [count] + spawnOffset;
			yield return Timing.WaitForOneFrame;
		}
		transform.position = tester.position;
		PoolBoss.Despawn(tester);

		if (!AppOptions.endless) {
			// Pans the camera to the chosen spot over the same 1 s that the next wait covers.
			iTween.MoveTo(Camera.main.gameObject, new Vector3(transform.position.x, transform.position.y, Camera.main.transform.position.z), 1.0f);
			yield return Timing.WaitForSeconds(1.0f);

			bossLabelOut.Play();
		}
		MasterAudio.PlaySound3DAtTransformAndForget (sounds.bossTeleportInSound, transform);
		MasterAudio.PlaySound3DAtTransformAndForget (sounds.bossTeleportSweet, transform);
		Transform breaker = PoolBoss.SpawnInPool(teleportState.breakerVol, tester.position, Quaternion.identity);
		// Enlarges this breaker's collider by 1.5x for the 0.1 s it exists.
		breaker.GetComponent<CircleCollider2D>().radius *= 1.5f;
		yield return Timing.WaitForSeconds(0.1f);
		MasterAudio.PlaySound3DAtTransformAndForget (sounds.bossTeleportInSound, transform);
		teleportState.TeleportIn();
		PoolBoss.Despawn(breaker);
		runSoundCoroutine = false;
		// Setting the flag ends the alarm loop at its next check, and the kill stops it at once.
		Timing.KillCoroutines("AlarmSound");
		if (!AppOptions.endless) {
			// Restores the saved music volume after the fade to 0 at the start of the intro.
			plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
			MasterAudio.StartPlaylist("Lich Playlist");
	
		
			yield return Timing.WaitForSeconds(afterTeleWaitTime);

			gm.swarmLabelUp = false;

			follow.tracking = true;
			pointer.enablePointer = true;

		
			pc.controlsEnabled = true;
			// Only turns god mode off if the intro was the one that turned it on.
			if (!preserveGodMode) {
				AppOptions.isGodMode = false;
			}

		}
		EnemySpawner.okToEngage = true;

	
		if(weaponBox != null){
			weaponBox.enabled = true;
		}else{
			weaponCirc.enabled = true;
		}

	
		// Hands control to the AI. From here the attack state and its transition criteria drive
		// the boss.
		logic.SwitchToState((int)StateIDs.Attack);
	
	}

	/// <summary>
	/// On the final level the boss appears where it already stands, with no spot search. After the
	/// announcement it waits for player controls to be re-enabled elsewhere before attacking.
	/// </summary>
	IEnumerator<float> FinalBossIntro() {
		Transform breaker = PoolBoss.SpawnInPool(teleportState.breakerVol, transform.position, Quaternion.identity);
		breaker.GetComponent<CircleCollider2D>().radius *= 1.5f;
		yield return Timing.WaitForSeconds(0.1f);
		MasterAudio.PlaySound3DAtTransformAndForget (sounds.bossTeleportInSound, transform);
		teleportState.TeleportIn();
		PoolBoss.Despawn(breaker);
		yield return Timing.WaitForSeconds(afterTeleWaitTime);
		MasterAudio.PlaySound3DAtTransformAndForget (sounds.bossAnnounceSound, null);
		spawnDone = true;
		while (!pc.controlsEnabled) {
			yield return Timing.WaitForOneFrame;
		}
		pointer.enablePointer = true;
		logic.SwitchToState((int)StateIDs.Attack);
	}

	/// <summary>
	/// Shrinks the label's text scale so the given text fits its size, and leaves the label visible
	/// and empty for the typewriter.
	/// </summary>
	public IEnumerator<float> TestScale(string text, dfLabel dialog)
	{		
		// The first call, or a call on a new label, records the starting scale. Later calls
		// restore it, so repeated calls measure from the original and do not keep shrinking.
		if (origTextScale == 0f || dialog != lastLabel) {
			origTextScale = dialog.TextScale;
			lastLabel = dialog;
		} else {
			dialog.TextScale = origTextScale;
		}
		
		dialog.IsVisible = false;
		dialog.Text = text;
		
		using( var renderer = dialog.obtainRenderer(false) )
		{
			var extents   = renderer.MeasureString( text ).RoundToInt();
			
			// convert to *actual* pixel size of the label
			var contSize  = new Vector2( extents.x, extents.y);
			
			float multiplier = 0f;
			if( contSize.x > dialog.Size.x ) multiplier = dialog.Size.x / contSize.x;
			// Uses whichever axis needs the smaller factor. For a 200-wide label measuring 400
			// wide, the factor is 0.5.
			if( contSize.y > dialog.Size.y && (multiplier == 0f || dialog.Size.y / contSize.y < multiplier) ) multiplier = dialog.Size.y / contSize.y;
			if( multiplier != 0f ) {
				// Snaps to a whole font pixel size. For FontSize 24, scale 1 and factor 0.3, 7.2
				// floors to 7, so the final factor is 7/24, about 0.29.
				int size = Mathf.FloorToInt(dialog.Font.FontSize * dialog.TextScale * multiplier );
				multiplier = size / ( dialog.Font.FontSize * dialog.TextScale );
				dialog.TextScale *= multiplier;
			}
		}
		
		Debug.Log("Final text scale: " + dialog.TextScale);
		textScale = dialog.TextScale;
		dialog.Text = string.Empty;
		// Fixes the scale so the label keeps the fitted value instead of rescaling itself.
		dialog.TextScaleMode = dfTextScaleMode.None;
		dialog.IsVisible = true;
		dialog.TextScale = textScale;
		yield return Timing.WaitForOneFrame;
	}

	Dictionary<int, string> textStrings;
	string retrievedText;
	/// <summary>
	/// Fits the full text first, then reveals it one character every 0.1 s with a typing sound.
	/// </summary>
	IEnumerator<float> Typewriter(FastString text) {
		FastString holderLabel = new FastString(32);
		holderLabel.Set(string.Empty);
		CoroutineHandle handle = Timing.RunCoroutine(TestScale(text.ToString(), bossIntroLabel));
		yield return Timing.WaitUntilDone(handle);
		foreach(char c in text.ToString()) {
			MasterAudio.PlaySoundAndForget (sounds.typewriterSound);
			holderLabel.Append(c.ToString());
			bossIntroLabel.Text = holderLabel.ToString();
			yield return Timing.WaitForSeconds(0.1f);
		}
		
		
		yield return Timing.WaitForOneFrame;
	}



	#region AI

	[HideInInspector]
	public AITransitionTable stateTransitionTable;
	public AITransitionTable aiEventTransitionTable;
	/// <summary>
	/// Maps each StateIDs value to its state component so AILogic can switch by ID.
	/// </summary>
	void SetupNormalStates() {
		//create transition table governing state transitions
		stateTransitionTable = new AITransitionTable();
		stateTransitionTable.AddState((int)StateIDs.Attack, attackState);
		stateTransitionTable.AddState((int)StateIDs.Search, searchState);
		stateTransitionTable.AddState((int)StateIDs.Teleport, teleportState);

		stateTransitionTable.AddState((int)StateIDs.Die, dieState);

		//set the logic to use the new tables
		logic.stateTransitionTable = stateTransitionTable;
		
	}
	
	/// <summary>
	/// Got-hit is reached through the event table under AIComponentState.Hit, not through the
	/// normal states.
	/// </summary>
	void SetupEventStates() {
		//create the transition table
		aiEventTransitionTable = new AITransitionTable();
		//create the state transitions
		aiEventTransitionTable.AddState((int)AILogic.AIComponentState.Hit, gotHitState);
		logic.eventTransitionTable = aiEventTransitionTable;
	}

	#endregion
	/// <summary>
	/// Swaps each element with one at a lower index. Random.Range with ints excludes i, so rnd runs
	/// from 0 to i - 1.
	/// </summary>
	void ShuffleArray<T>(T[] arr){
		for(int i = arr.Length - 1; i > 0; i--){
			int rnd = Random.Range(0, i);
			T temp = arr[i];
			arr[i] = arr[rnd];
			arr[rnd] = temp;
		}
	}


	/// <summary>
	/// Repeats the alarm every alarmWait seconds until runSoundCoroutine is cleared.
	/// </summary>
	IEnumerator<float> AlarmSound() {
		Debug.Log ("running alarmsound()");
		runSoundCoroutine = true;
		while (runSoundCoroutine) {
			MasterAudio.PlaySoundAndForget (sounds.bossAlarmSound);
			yield return Timing.WaitForSeconds(alarmWait);
		}
	}
}
