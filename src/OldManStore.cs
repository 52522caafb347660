/*
 * A pooled character walks a path while a flashing UI indicator follows it on screen. StoreTour
 * alternates a walk phase of walkSeconds with, while bStoreVisited is false, a stop-and-talk phase
 * of talkSeconds. Both StoreTour and Wait watch pathFindMod.aiPathing.pathComplete and, once it is
 * set, despawn the character and its indicator, lingering up to six seconds for st.nextWave on the
 * first store. Coroutines tagged with the game object's instance ID can be killed together in
 * OnDespawned. readyToTalk and callPlayed gate PlayCallSound so each phase plays its call sequence
 * at most once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;

public class OldManStore : MonoBehaviour {

	// STORE STUFFS
	public 	bool 				bStoreVisited;
	private float 				timer;
	public 	float 				timeAvailable = 10f;
	public 	int 				walkSeconds = 5;
	public 	int 				talkSeconds = 3;
	public 	bool				solid;

	// INDICATOR STUFFS
	public 	Transform 			indicatorPrefab;
	private dfSprite 			indicatorSprite;
	public 	storeTrigger		st;
	private Transform 			indicator;
	private dfFollowObject 		followScript;
	public 	dfGUIManager 		manager;

	public 	PathFindMod			pathFindMod;
	public 	TargetMod			targetMod;
	private EnemySpawner		spawner;
	private Transform			target;
	public	AIController		aicontrol;
	
	private bool				playing;
	public 	Animator			anim;
	public 	GameObject			spawnFX;
	/// <summary>
	/// Captured in Awake so OnDespawned can restore aicontrol.speed after StoreTour has lowered it
	/// to 0.66.
	/// </summary>
	private	float				originalSpeed;
	public	bool				nextWave;
	public	bool				firstStore;
	public	dfTweenFloat		flash;
	private TileFadeOut			level;
	public	AIPathing			aiPath;
	private	bool				readyToTalk;
	private bool				callPlayed;
	private	UIIndicatorCop		uiCop;
	public  float				talkDelay = 0.5f;

	public 	Transform			forestEndPoints;
	public	Transform			townEndPoints;
	public	Transform			dungEndPoints;
	public	Transform			throneEndPoints;


	[SoundGroupAttribute]
	public string soundStoreSpawn;
	[SoundGroupAttribute]
	public string soundStoreSpawn1st;
	[SoundGroupAttribute]
	public string soundStoreCall;
	[SoundGroupAttribute]
	public string soundStoreDespawn;

	/// <summary>
	/// Each tagged object looked up here must exist, or GetComponent is called on null. aicontrol
	/// must already be assigned, because its speed is read at the end.
	/// </summary>
	void Awake () {
		GameObject go = GameObject.FindGameObjectWithTag("Scripts2");
		level = go.GetComponent<TileFadeOut>();
		uiCop = go.GetComponent<UIIndicatorCop>();
		st = this.GetComponent<storeTrigger>();
		manager = GameObject.FindGameObjectWithTag("UIManager").GetComponent<dfGUIManager>();
		spawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EnemySpawner>();

		originalSpeed = aicontrol.speed;
	}

	void OnSpawned () {
		Timing.RunCoroutine (InitAnim());
		readyToTalk = false;
		callPlayed = false;

		// Requests an incentivized ad whenever AdManager reports none available at spawn.
		if (!AdManager.incAdAvailable) {
			Heyzap.HZIncentivizedAd.Fetch();
		}

		if (firstStore) {
			MasterAudio.PlaySoundAndForget(soundStoreSpawn1st);
		} else {
			MasterAudio.PlaySoundAndForget(soundStoreSpawn);
		}

		nextWave = false;
		timer = timeAvailable;
		
		// The indicator is parented under the UI manager and kept invisible until IndicatorVisible
		// reveals it 0.1 seconds later.
		indicator = PoolBoss.SpawnInPool (indicatorPrefab, transform.position, Quaternion.identity);
		indicatorSprite = indicator.GetComponent<dfSprite>();
		flash = indicator.GetComponent<dfTweenFloat>();
		indicator.parent = manager.transform;
		indicatorSprite.enabled = true;
		indicatorSprite.IsVisible = false;
		uiCop.storeIndicator = indicatorSprite;

		followScript = indicator.GetComponent<dfFollowObject>();
		followScript.attach = this.gameObject;
		followScript.enabled = true;
		
		Timing.RunCoroutine(IndicatorVisible(), this.gameObject.GetInstanceID());

		// StoreTour later rotates toward targetMod.target.position, so this target must be
		// non-null by then.
		targetMod.target = target;

		// For the first store, a previously completed path is reset so that StoreTour's loop runs
		// again.
		if (firstStore) {
			pathFindMod.aiPathing.pathComplete = false;
		}

		pathFindMod.StartPathing();

		Timing.RunCoroutine(StoreTour(), this.gameObject.GetInstanceID());
		
	}

	/// <summary>
	/// Sets Direction to 7, then RevertAnim sets it back to 0. It runs untagged, so the despawn
	/// kill does not stop it.
	/// </summary>
	IEnumerator<float> InitAnim() {
		anim.SetInteger ("Direction", 7);
		yield return Timing.WaitForSeconds(0.10f);
		Timing.RunCoroutine(RevertAnim("Direction"));
	}

	void OnDespawned () {
		// Kills only coroutines started with this tag; untagged ones such as RevertAnim keep
		// running.
		Timing.KillCoroutines (this.gameObject.GetInstanceID());
		aicontrol.speed = originalSpeed;

		if (indicator != null) { PoolBoss.Despawn (indicator); }
		pathFindMod.StopPathing();
	}

	public void IndicatorOff() {
		indicatorSprite.enabled = false;
	}

	/// <summary>
	/// Each checked flag makes a hide or show happen once per change of pause, store or death
	/// state, not every frame. Unpausing also clears checkedForStore, so the store check runs again
	/// on the next frame. The loop ends when StoreTour clears playing.
	/// </summary>
	IEnumerator<float> IndicatorVisible() {
		yield return Timing.WaitForSeconds(0.10f);

		indicatorSprite.IsEnabled = true;
		indicatorSprite.IsVisible = true;
		indicatorSprite.Opacity = 1;

		playing = true;
		flash.Play();
		
		bool checkedForPause = false;
		bool checkedForStore = false;
		bool checkedForDeath = false;
		followScript.enabled = false;
		yield return Timing.WaitForOneFrame;
		followScript.enabled = true;

		while (playing) {

			if (pauseButton.isPaused && !checkedForPause) {
				checkedForPause = true;
				indicatorSprite.IsVisible = false;
			}

			if (StoreScript.storeActive && !checkedForStore) {
				checkedForStore = true;
				indicatorSprite.IsVisible = false;
			}

			if (PlayerHealth.playerIsDead && !checkedForDeath) {
				checkedForDeath = true;
				indicatorSprite.IsVisible = false;
			}

			if (!pauseButton.isPaused && checkedForPause) {
				checkedForPause = false;
				checkedForStore = false;
				indicatorSprite.IsVisible = true;
			}

			if (!StoreScript.storeActive && checkedForStore) {
				checkedForStore = false;
				indicatorSprite.IsVisible = true;
			}

			if (!PlayerHealth.playerIsDead && checkedForDeath) {
				checkedForDeath = false;
				indicatorSprite.IsVisible = true;
			}

			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Example with walkSeconds 5 and talkSeconds 3 while the store is unvisited. Each cycle walks
	/// about 5 seconds, talks about 3, then waits 0.2 seconds before pathing resumes. Once
	/// bStoreVisited is true, a cycle is only the walk at speed 0.66.
	/// </summary>
	IEnumerator<float> StoreTour() {

		while (!pathFindMod.aiPathing.pathComplete) {

			flash.EndValue = 0.80f;
			readyToTalk = true;

			CoroutineHandle handle;
			handle = Timing.RunCoroutine(Wait(walkSeconds), this.gameObject.GetInstanceID());
			// Wait carries the same tag, so OnDespawned kills both this coroutine and the one it
			// is waiting on.
			yield return Timing.WaitUntilDone(handle);
			
			readyToTalk = false;
			// Resetting callPlayed lets PlayCallSound fire again in the next phase.
			callPlayed = false;

			// Initiate STORE section
			if (!bStoreVisited) {
				pathFindMod.StopPathing();
				GetComponent<Rigidbody2D>().velocity = Vector3.zero;
				readyToTalk = true;
				DLog.Log ("Calling talk anims");
				anim.SetInteger ("Direction", 10);
				Timing.RunCoroutine(RevertAnim("Direction"));
				indicatorSprite.IsVisible = true;
				flash.EndValue = 1.0f;
				
				handle = Timing.RunCoroutine(Wait(talkSeconds), this.gameObject.GetInstanceID());
				yield return Timing.WaitUntilDone(handle);
				
				readyToTalk = false;
				callPlayed = false;
				anim.SetInteger ("Direction", 7);
				Timing.RunCoroutine(RevertAnim("Direction"));

				yield return Timing.WaitForSeconds(0.2f);

				// Turns back toward the target before pathing resumes after the talk.
				aiPath.CallRotate(targetMod.target.position);
				pathFindMod.StartPathing();
			} else {
				aicontrol.speed = 0.66f;
			} 
		}

		// Reached only if this loop finds pathComplete true. Wait normally clears the flag itself
		// when it handles the path end.
		bStoreVisited = false;
		playing = false;

		if (!firstStore) {
			PoolBoss.SpawnInPool (spawnFX.transform, base.transform.position, Quaternion.identity);
			PoolBoss.Despawn (indicator);
			DLog.Log ("Store guy despawning - not first store");
			PoolBoss.Despawn (transform);
		} else {
			// called when the character walks away offscreen
			DLog.Log ("First store ending?");
			GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			anim.SetInteger ("Direction", 10);
			Timing.RunCoroutine(RevertAnim("Direction"));

			// waiting for the next wave
			for (int i=0; i<6; i++) {
				yield return Timing.WaitForSeconds(1.0f);
				if (st.nextWave) {
					break;
				}
			}
			
			// Once the next wave spawns, the store guy can go away
			PoolBoss.SpawnInPool (spawnFX.transform, base.transform.position, Quaternion.identity);
			PoolBoss.Despawn (indicator);
			PoolBoss.Despawn (transform);
		}
	}

	/// <summary>
	/// Polls each frame until the position exactly equals the target's, then plays the talk
	/// direction and reverts it.
	/// </summary>
	IEnumerator<float> IntroStoreTour() {
		while (transform.position != targetMod.target.position) {
			yield return Timing.WaitForOneFrame;
		}
		DLog.Log ("Calling talk direction");
		anim.SetInteger ("Direction", 10);
		Timing.RunCoroutine(RevertAnim("Direction"));

	}

	/// <summary>
	/// Adds Time.deltaTime after each frame until the total reaches duration. It checks
	/// pathComplete at the start of every frame.
	/// </summary>
	IEnumerator<float> Wait (float duration) {
		float timer = 0f;
		while (timer < duration) {

			if (pathFindMod.aiPathing.pathComplete) {
				pathFindMod.StopPathing();
				// Clearing the flag here keeps it from ending the next spawn's StoreTour loop
				// immediately.
				pathFindMod.aiPathing.pathComplete = false;
				bStoreVisited = false;
				if (!firstStore) {
					PoolBoss.SpawnInPool (spawnFX.transform, base.transform.position, Quaternion.identity);
					PoolBoss.Despawn (indicator);
					PoolBoss.Despawn (transform);
				} else {
					// called when the character walks away offscreen
					DLog.Log ("First store ending after wait?");
					GetComponent<Rigidbody2D>().velocity = Vector3.zero;
					anim.SetInteger ("Direction", 10);
					Timing.RunCoroutine(RevertAnim("Direction"));
					
					// waiting for the next wave
					for (int i=0; i<6; i++) {
						yield return Timing.WaitForSeconds(1.0f);
						if (st.nextWave) {
							break;
						}
					}
					
					// Once the next wave spawns, the store guy can go away
					PoolBoss.SpawnInPool (spawnFX.transform, base.transform.position, Quaternion.identity);
					PoolBoss.Despawn (indicator);
					PoolBoss.Despawn (transform);
				}
			}

			yield return Timing.WaitForOneFrame;
			timer += Time.deltaTime;
		}
	}

	/// <summary>
	/// Waits out any transition on layer 0 plus one frame, then zeroes the parameter. Direction
	/// values therefore behave as one-shot triggers.
	/// </summary>
	IEnumerator<float> RevertAnim (string animName) {
		while (anim.IsInTransition (0)) {
			yield return Timing.WaitForOneFrame;
		}
		yield return Timing.WaitForOneFrame;
		anim.SetInteger (animName, 0);
	}

	/// <summary>
	/// Meant to be called from outside. It does nothing outside a talk window or once that window's
	/// sequence has started.
	/// </summary>
	public void PlayCallSound () {
		if (readyToTalk && !callPlayed) {
			StartCoroutine(PlayCallSounds());
		}
	}

	/// <summary>
	/// callPlayed is set before the first yield, so repeated PlayCallSound calls in the same frame
	/// do not start a second sequence. Started with Unity's StartCoroutine rather than MEC, it is
	/// not stopped by the tag kill. It plays two calls back to back, pauses talkDelay (0.5 seconds
	/// by default), then plays two more.
	/// </summary>
	IEnumerator PlayCallSounds () {
		callPlayed = true;
		yield return StartCoroutine(MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
		yield return StartCoroutine(MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
		yield return new WaitForSeconds(talkDelay);
		yield return StartCoroutine(MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
		yield return StartCoroutine(MasterAudio.PlaySoundAndWaitUntilFinished(soundStoreCall));
	}
}
