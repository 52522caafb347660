/*
 * Runs a tutorial shopkeeper character. It loads localized lines from a dictionary component and
 * types them one character at a time into a pooled speech bubble, with talk sounds and optional
 * shakes. It moves the character with tweens or path finding. NewFlowIntro is the scripted
 * sequence: it spawns the bubble, calls PlayDialog and waits on the Tutorial's okToProceed flag,
 * which Typewriter sets when a line finishes. The bubble fields (speech, speechSprite, dialog) are
 * shared by the spawn, typing and contract steps, so SpawnSpeech must run before PlayDialog or
 * ContractSpeech. A separate pooled indicator follows the character and hides while the game is
 * paused, the store is open or the player is dead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DG.Tweening;
using DarkTonic.MasterAudio;
using MEC;

public class IntroOldManStore : MonoBehaviour
{
	public dfSpriteAnimation	tiltAnim;
	public dfSpriteAnimation	vpadAnim;
	public dfSpriteAnimation	stickAnim;
		
	public bool			    bStoreVisited;
	public bool         solid;
	public float        timeAvailable = 10.0f;
	public Transform	indicatorPrefab;
	dfSprite            indicatorSprite;
	public storeTrigger st;
	Transform           indicator;
	public int 			level = 1;
	public int 			walkSeconds = 5;
	public int 			talkSeconds = 3;
	dfFollowObject		followScript;
	
	public dfGUIManager 	manager;
	
	public PathFindMod pathFindMod;
	public TargetMod targetMod;
	Transform target;
	public AIController aicontrol;
	public FlipArt 		flipScript;
	
	public Animator anim;
	
	public GameObject	spawnFX;
	
	public bool nextWave;
	public bool introStore;
	public bool atIntroSpot;
	
	public Transform	speechBubble;
	public dfTweenFloat	flash;
	Transform	speech;
	dfSprite	speechSprite;
	float		left;

	dfLabel	dialog;
	[SoundGroup] public string 	talkSound;
	[SoundGroup] public string  shakeSound;
	public float			delaySound = 0.1f;
	bool					playSound = false;
	/// <summary>
	/// GetStrings fills these localized lines and PlayDialog picks them by number. The PlayDialog
	/// number does not match the field suffix: for example, 7 plays dialog6 and 34 plays dialog34.
	/// </summary>
	FastString dialog1;
	FastString dialog2;
	FastString dialog3;
	FastString dialog4;
	FastString dialog5;
	FastString dialogControls;
	FastString dialog6;
	FastString dialog7;
	FastString dialog8;
	FastString dialog19;
	FastString dialog20;
	FastString dialog21;
	FastString dialog22;
	FastString dialog34;
	FastString dialog35;
	FastString dialog36;
	FastString dialog9;
	FastString dialog10;
	FastString dialog11;
	FastString dialog12;
	FastString dialog13;
	FastString dialog14;
	FastString dialog15;
	FastString dialog16;
	FastString dialog17;
	FastString dialog18;
	FastString tutIntroStr;
	FastString touchIntroStr;
	FastString tiltIntroStr;
	FastString joyIntroStr;
	FastString switchControlStr;
	FastString comingOutStr;
	internal FastString helloStr;
	internal FastString foundStr;
	internal FastString tryAgainStr;
	internal FastString contStr;
	FastString hitDialog1;
	FastString hitDialog2;
	FastString hitDialog3;
	public Vector3	shakeAmount;
	public float	shakeTime;
	public int		shakeVibrato;
	public int		shakeRandom;
	GameplayManager	gm;
	/// <summary>
	/// Width of the first bubble spawned. 0 means it has not been captured yet; after that, every
	/// spawn resets the pooled bubble to this width.
	/// </summary>
	float originalWidth;
	Tutorial tut;
	float textScale;
	/// <summary>
	/// Label scale before any fit-to-box shrink. 0 means it has not been captured yet.
	/// </summary>
	float origTextScale;
	dfLabel lastLabel;
	/// <summary>
	/// Set when Typewriter reads a backslash, so the next character is read as a command. Because
	/// it is a field, it carries over from one typed line to the next.
	/// </summary>
	bool escapeCharacter;

	Dictionary<int, string> textStrings;
	/// <summary>
	/// Scratch value for TryGetValue. A missing key leaves it null rather than holding the previous
	/// line.
	/// </summary>
	string retrievedText;

	void Start()
	{
		gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
		
		// The inspector value of manager is always replaced by this tag lookup.
		manager = GameObject.FindGameObjectWithTag("UIManager").GetComponent<dfGUIManager>();
	}
	
	void OnSpawned()
	{
		// Reruns GetStrings and resets playSound and nextWave on every spawn, so a reused instance
		// starts fresh.
		if(Tutorial.inTutorial && flipScript != null)
			flipScript.enabled = false;
		
		tut = GameObject.FindGameObjectWithTag("Tutorial").GetComponent<Tutorial>();

		playSound = false;

		GetStrings();
		
		anim.SetInteger("Direction", 7);
		// RevertAnim puts Direction back to 0, so the value 7 only drives a single transition.
		Timing.RunCoroutine(RevertAnim("Direction").CancelWith(gameObject));
		
		nextWave = false;
		
		if(tut.moveOnFromControls)
			Timing.RunCoroutine(IntroStoreTour().CancelWith(gameObject), gameObject.GetInstanceID());
	}

	void OnEnable()
	{
		// The matching unsubscribe in OnDisable stops a disabled pooled instance from rebuilding
		// its strings on a language change.
		GameEvents.changedLanguage += GetStrings;
	}

	void OnDisable()
	{
		GameEvents.changedLanguage -= GetStrings;
	}

	void GetStrings()
	{
		// Each call allocates new FastStrings before filling them from the current language's
		// dictionary.
		dialog1 = new FastString(32);
		dialog2 = new FastString(32);
		dialog3 = new FastString(32);
		dialog4 = new FastString(32);
		dialog5 = new FastString(32);
		dialogControls = new FastString(32);
		dialog6 = new FastString(32);
		dialog7 = new FastString(32);
		dialog8 = new FastString(32);
		dialog19 = new FastString(32);
		dialog20 = new FastString(32);
		dialog21 = new FastString(32);
		dialog22 = new FastString(32);
		dialog34 = new FastString(32);
		dialog35 = new FastString(32);
		dialog36 = new FastString(32);

		dialog9 = new FastString(32);
		dialog10 = new FastString(32);
		dialog11 = new FastString(32);
		dialog12 = new FastString(32);
		dialog14 = new FastString(32);
		dialog15 = new FastString(32);
		dialog16 = new FastString(32);
		dialog17 = new FastString(32);
		dialog18 = new FastString(32);
		tutIntroStr = new FastString(32);
		touchIntroStr = new FastString(32);
		tiltIntroStr = new FastString(32);
		joyIntroStr = new FastString(32);
		switchControlStr = new FastString(32);
		comingOutStr = new FastString(32);
		helloStr = new FastString(32);
		foundStr = new FastString(32);
		tryAgainStr = new FastString(32);
		contStr = new FastString(32);
		hitDialog1 = new FastString(32);
		hitDialog2 = new FastString(32);
		hitDialog3 = new FastString(32);

		textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		// Every field is filled by key from the DialogContainer dictionary. Some fields share a
		// key, so they show the same text: dialog5 and dialog15 both read 2380, and dialog18 and
		// dialog19 both read 2387.
		textStrings.TryGetValue(2340, out retrievedText);
		Debug.Log("FS: dialog1 rt: " + retrievedText);
		dialog1.Set(retrievedText);
		Debug.Log("FS: dialog1 FS: " + dialog1.ToString());
		textStrings.TryGetValue(2355, out retrievedText);
		dialog2.Set(retrievedText);
		textStrings.TryGetValue(2360, out retrievedText);
		dialog3.Set(retrievedText);
		textStrings.TryGetValue(2370, out retrievedText);
		dialog4.Set(retrievedText);
		textStrings.TryGetValue(2380, out retrievedText);
		dialog5.Set(retrievedText);
		textStrings.TryGetValue(2371, out retrievedText);
		dialog6.Set(retrievedText);
		textStrings.TryGetValue(2372, out retrievedText);
		dialog7.Set(retrievedText);
		textStrings.TryGetValue(2373, out retrievedText);
		dialog8.Set(retrievedText);
		textStrings.TryGetValue(2374, out retrievedText);
		dialog9.Set(retrievedText);
		textStrings.TryGetValue(2375, out retrievedText);
		dialog10.Set(retrievedText);
		textStrings.TryGetValue(2376, out retrievedText);
		dialog11.Set(retrievedText);
		textStrings.TryGetValue(2377, out retrievedText);
		dialog12.Set(retrievedText);
		textStrings.TryGetValue(2379, out retrievedText);
		dialog14.Set(retrievedText);
		textStrings.TryGetValue(2380, out retrievedText);
		dialog15.Set(retrievedText);
		textStrings.TryGetValue(2381, out retrievedText);
		dialog16.Set(retrievedText);
		textStrings.TryGetValue(2385, out retrievedText);
		dialog17.Set(retrievedText);
		textStrings.TryGetValue(2387, out retrievedText);
		dialog18.Set(retrievedText);
		textStrings.TryGetValue(2387, out retrievedText);
		dialog19.Set(retrievedText);
		textStrings.TryGetValue(2388, out retrievedText);
		dialog20.Set(retrievedText);
		textStrings.TryGetValue(2389, out retrievedText);
		dialog21.Set(retrievedText);
		textStrings.TryGetValue(8100, out retrievedText);
		dialog34.Set(retrievedText);
		textStrings.TryGetValue(8105, out retrievedText);
		dialog35.Set(retrievedText);
		textStrings.TryGetValue(8095, out retrievedText);
		dialog36.Set(retrievedText);

		textStrings.TryGetValue(2391, out retrievedText);
		hitDialog1.Set(retrievedText);
		textStrings.TryGetValue(2392, out retrievedText);
		hitDialog2.Set(retrievedText);
		textStrings.TryGetValue(2393, out retrievedText);
		hitDialog3.Set(retrievedText);

		textStrings.TryGetValue(8090, out retrievedText);
		tutIntroStr.Set(retrievedText);
		textStrings.TryGetValue(8110, out retrievedText);
		switchControlStr.Set(retrievedText);
		textStrings.TryGetValue(8130, out retrievedText);
		helloStr.Set(retrievedText);
		Debug.Log("FS: hellowStr rt: " + helloStr.ToString());
		textStrings.TryGetValue(8150, out retrievedText);
		foundStr.Set(retrievedText);
		textStrings.TryGetValue(8160, out retrievedText);
		tryAgainStr.Set(retrievedText);
		textStrings.TryGetValue(8190, out retrievedText);
		dialog22.Set(retrievedText);
	}

	/// <summary>
	/// Each frame it cancels pathing and zeroes velocity, holding the character in place until
	/// targetMod reports a distance of 3 or less. Half a second after that, it sets atIntroSpot.
	/// </summary>
	IEnumerator<float> IntroStoreTour()
	{
		pathFindMod.StopPathing();
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;

		while(targetMod.Distance > 3.0f)
		{
			pathFindMod.StopPathing();

			GetComponent<Rigidbody2D>().velocity = Vector2.zero;

			yield return 0;
		}

		yield return Timing.WaitForSeconds(0.5f);

		atIntroSpot = true;
	}
	
	/// <summary>
	/// Scripted intro: a greeting, a tween to the store spot, three lines each gated on
	/// okToProceed, then a tween back to the spawn point and a despawn.
	/// </summary>
	public IEnumerator<float> NewFlowIntro()
	{
		SpawnSpeech();

		yield return Timing.WaitForSeconds(0.5f);

		PlayDialog(29);

		yield return Timing.WaitForSeconds(2.5f);

		ContractSpeech();

		// The tween and the wait after it both last 1.5 s, so the next bubble spawns as the move
		// ends.
		DOTween.To(()=> transform.position, x=> transform.position = x, gm.storeTargetPos.position, 1.5f).SetEase(Ease.OutCubic);
		
		anim.SetInteger("Direction", 5);
		
		yield return Timing.WaitForSeconds(1.5f);

		SpawnSpeech();

		yield return Timing.WaitForSeconds(0.5f);

		// The flag is cleared before each PlayDialog and Typewriter sets it true when typing ends,
		// so each loop waits for its own line. The opening line (29) uses a fixed 2.5 s wait
		// instead.
		tut.okToProceed = false;

		PlayDialog(23);

		while(!tut.okToProceed)
			yield return 0;

		yield return Timing.WaitForSeconds(0.5f);

		tut.okToProceed = false;
		
		PlayDialog(36);

		while(!tut.okToProceed)
			yield return 0;
		
		yield return Timing.WaitForSeconds(1.0f);

		tut.okToProceed = false;

		PlayDialog(34);

		while(!tut.okToProceed)
			yield return 0;
		
		yield return Timing.WaitForSeconds(0.5f);

		ContractSpeech();

		yield return Timing.WaitForSeconds(0.5f);

		DOTween.To(()=> transform.position, x=> transform.position = x, gm.storeSpawnPos.position, 1.5f).SetEase(Ease.InOutCubic);

		anim.SetInteger("Direction", 9);
		
		yield return Timing.WaitForSeconds(1.5f);
		
		// Despawns once the 1.5 s return tween has finished; OnDespawned then stops the talk sound
		// and pathing.
		PoolBoss.Despawn(transform);
	}
	
	public void ExpandSpeechTween(float x)
	{
		speechSprite.Width = x;
	}
	
	/// <summary>
	/// Needs a live bubble from SpawnSpeech. ContractSpeechTweenDone reads speech and dialog 0.6 s
	/// later, so a SpawnSpeech inside that window would have the new bubble cleared and despawned
	/// instead.
	/// </summary>
	public void ContractSpeech()
	{	
		speech.GetComponent<dfTweenFloat>().Play();
		
		Timing.RunCoroutine(ContractSpeechTweenDone().CancelWith(gameObject));
	}
	
	public void SpawnSpeech()
	{
		Debug.Log("Spawning speech bubble");
		// The bubble is parented under the UI manager and follows this object through
		// dfFollowObject.
		speech = PoolBoss.Spawn(speechBubble, transform.position, Quaternion.identity, manager.transform);

		// Slot 3 of the gameplay manager's tutorialObjs is overwritten with each new bubble.
		gm.tutorialObjs[3] = speech;
		
		dfFollowObject bubbleFollow = speech.GetComponent<dfFollowObject>();
		speechSprite = speech.GetComponent<dfSprite>();
		
		// A pooled bubble may keep the 175 width from its last use, so later spawns restore the
		// first captured width before the widening tween.
		if(originalWidth == 0.0f)
		{
			originalWidth = speechSprite.Width;
		}
		else
		{
			speechSprite.Width = originalWidth;
		}
		
		dialog = speech.GetComponentInChildren<dfLabel>();
		dialog.TextAlignment = TextAlignment.Center;
		// dialog is reassigned here, so PlayDialog and Typewriter always write to the current
		// bubble's label.
		dialog.Height = 140;

		bubbleFollow.attach = this.gameObject;

		bubbleFollow.enabled = true;
		
		left = speechSprite.Position.x;
		
		speech.localScale = new Vector3(2.0f, 2.0f, 1.0f);
		
		speech.GetComponent<dfSprite>().Opacity = 1.0f;

		Debug.Log("Speech width: " + speechSprite.Width);

		// Widens the bubble to 175 over 0.5 s. SetRecyclable(false) stops DOTween from reusing
		// this tween object.
		DOTween.To(()=> speechSprite.Width, x=> speechSprite.Width = x, 175, 0.5f).SetRecyclable(false);

		// The bubble stays hidden for 0.1 s and is then shown at full opacity.
		Timing.RunCoroutine(DelaySpeechVisibility());
	}

	IEnumerator<float> DelaySpeechVisibility()
	{
		yield return Timing.WaitForSeconds(0.1f);
		Debug.Log("Delay speech visibility");
		speech.GetComponent<dfSprite>().IsVisible = true;
		speech.GetComponent<dfSprite>().Opacity = 1.0f;
	}
	
	IEnumerator<float> ContractSpeechTweenDone()
	{
		yield return Timing.WaitForSeconds(0.6f);
		
		dialog.Text = string.Empty;
		
		speech.GetComponent<dfFollowObject>().attach = null;
		speech.GetComponent<dfFollowObject>().enabled = false;
		PoolBoss.Despawn(speech);
	}

	/// <summary>
	/// Waits while layer 0 is in a transition, then one more frame, so the animator evaluates the
	/// new value at least once before the parameter is cleared to 0.
	/// </summary>
	IEnumerator<float> RevertAnim(string animName)
	{
		while(anim.IsInTransition(0))
			yield return 0;

		yield return 0;

		anim.SetInteger(animName, 0);
	}

	/// <summary>
	/// Shrinks the label's TextScale so the whole line fits the label's size. It measures with the
	/// label hidden and then empties the text, so Typewriter can type into a box already scaled for
	/// the full line.
	/// </summary>
	public IEnumerator<float> TestScale(string text)
	{
		// Restoring the original scale on each call stops shrinks from compounding from one line
		// to the next.
		if(origTextScale == 0.0f)
			origTextScale = dialog.TextScale;
		else
			dialog.TextScale = origTextScale;

		dialog.IsVisible = false;

		dialog.Text = text;

		using(var renderer = dialog.obtainRenderer())
		{
			var size = renderer.MeasureString(text).RoundToInt();
			
			var textDimensions = new Vector2(size.x, size.y);
			
			var overage = 0f;
			
			// Is the text is too wide?
			if (textDimensions.x > dialog.Size.x)
			{
				// The smaller of the width and height ratios wins. For example, if a 400-wide text
				// goes in a 200-wide label and the height fits, overage is 0.5.
				overage = dialog.Size.x / textDimensions.x;
			}
			
			// Is the text is too high?
			if (textDimensions.y > dialog.Size.y && (overage == 0f || dialog.Size.y / textDimensions.y < overage))
			{
				overage = dialog.Size.y / textDimensions.y;
			}
			
			if (overage != 0f)
			{
				// The scale is snapped to a whole font size. With font size 20, scale 1 and
				// overage 0.47, floor(9.4) gives 9, overage becomes 9/20 = 0.45, and TextScale
				// ends at 0.45.
				var finalFontSize = Mathf.FloorToInt(dialog.Font.FontSize * dialog.TextScale * overage);
				overage = finalFontSize / (dialog.Font.FontSize * dialog.TextScale);
				dialog.TextScale = dialog.TextScale * overage;
			}
		}

		textScale = dialog.TextScale;

		dialog.Text = string.Empty;
		dialog.TextScaleMode = dfTextScaleMode.None;
		dialog.IsVisible = true;

		yield return 0;
	}

	/// <summary>
	/// Types the line into the label at one character per 0.03 s and loops the talk sound while
	/// typing. It can shake the label at the end or partway through, and it sets okToProceed when
	/// finished. newScale is not read.
	/// </summary>
	IEnumerator<float> Typewriter(FastString text, bool shake = false, bool delayShake = false, float shakeDelayTime = 0.0f, bool forceScale = false, bool forceJapaneseScale = false, float newScale = 1.0f)
	{
		Debug.Log("FS: dialog1 in typewriter: " + text.ToString());
		// With forceScale set, the fit-to-box pass is skipped and the label keeps whatever scale
		// it last had, unless a language branch below sets one.
		if(!forceScale)
			Timing.RunCoroutine(TestScale(text.ToString()).CancelWith(gameObject));
		yield return 0;

		// && binds tighter than ||, so this means (forceScale and Chinese) or (forceJapaneseScale
		// and Japanese). Whenever forceJapaneseScale is true, the scale ends at 1.2, including for
		// Chinese.
		if(forceScale && AppOptions.gLanguage == gameLanguage.chineseT || forceScale && AppOptions.gLanguage == gameLanguage.chineseS || forceJapaneseScale && AppOptions.gLanguage == gameLanguage.japanese)
		{
			dialog.TextScale = 1.5f;
			dialog.TextScaleOverride = 1.5f;
			if(forceJapaneseScale)
				dialog.TextScale = 1.2f;
		}

		else if(forceScale && AppOptions.gLanguage == gameLanguage.korean)
		{
			dialog.TextScale = 1.0f;
			dialog.TextScaleOverride = 1.0f;
		}
		
		if(delayShake)
			Timing.RunCoroutine(MidShake(shakeDelayTime).CancelWith(this.gameObject));

		// This tag lets the sound loop be killed after typing. KillCoroutines with this tag stops
		// every coroutine that carries it.
		Timing.RunCoroutine(DialogSound().CancelWith(this.gameObject), "DialogSound");
		
		FastString holderLabel = new FastString(32);
		holderLabel.Clear();
		Debug.Log("FS: holderLabel: " + holderLabel);
		string _text = text.ToString();

		for(int i = 0; i < _text.Length; i++)
		{
			char c = _text[i];

			// At each space, SoundPause stops the talk sound and, after delaySound, clears
			// playSound so DialogSound starts it again for the next word.
			if(c.ToString() == " ")
				Timing.RunCoroutine(SoundPause().CancelWith(this.gameObject));
			
			switch(c.ToString())
			{
			// The backslash itself is never shown. After it, n adds a line break, w pauses, and
			// any other character is typed normally.
			case "\\":
				escapeCharacter = true;
				break;
			default:
				if(escapeCharacter && c.ToString() == "n")
				{
					escapeCharacter = false;
					// Adds the two characters backslash and n to the label text, not a newline
					// character.
					holderLabel.Append("\\n");
					dialog.Text = holderLabel.ToString();
				}

				else if(escapeCharacter && c.ToString() == "w")
				{
					escapeCharacter = false;
					// Pauses 0.75 s without adding text or waiting the usual 0.03 s.
					yield return Timing.WaitForSeconds(0.75f);
				}

				else
				{
					escapeCharacter = false;
					holderLabel.Append(c.ToString());
					dialog.Text = holderLabel.ToString();
					yield return Timing.WaitForSeconds(0.03f);
				}
				break;
			}
		}
		Timing.KillCoroutines("DialogSound");
		
		MasterAudio.StopAllOfSound(talkSound);
		
		if(shake)
		{
			dialog.transform.DOShakePosition(shakeTime, shakeAmount, shakeVibrato, shakeRandom);
			MasterAudio.PlaySoundAndForget(shakeSound);
		}

		// NewFlowIntro's wait loops key on this flag. It is set only after typing and any end
		// shake have started.
		tut.okToProceed = true;

		yield return 0;
	}
	
	/// <summary>
	/// Shakes partway through a line; shakeDelayTime is measured from the start of typing.
	/// </summary>
	IEnumerator<float> MidShake(float shakeDelay)
	{
		yield return Timing.WaitForSeconds(shakeDelay);
		
		dialog.transform.DOShakePosition(shakeTime, shakeAmount, shakeVibrato, shakeRandom);
		MasterAudio.PlaySoundAndForget(shakeSound);
	}
	
	IEnumerator<float> SoundPause()
	{
		MasterAudio.StopAllOfSound(talkSound);
		
		yield return Timing.WaitForSeconds(delaySound);
		
		playSound = false;
	}
	
	/// <summary>
	/// Runs until killed by its tag. It starts the talk sound whenever playSound is false and then
	/// sets it true, so the sound restarts only after SoundPause clears the flag.
	/// </summary>
	IEnumerator<float> DialogSound()
	{
		while(true)
		{
			if(!playSound)
			{
				MasterAudio.PlaySound3DAtTransformAndForget(talkSound, null);
				playSound = true;
			}
			yield return 0;
		}
	}
	
	/// <summary>
	/// Plays a hit reaction line. Numbers other than 1 to 3 only play the talk animation and clear
	/// the label.
	/// </summary>
	public void PlayHitDialog(int num)
	{
		anim.SetInteger("Direction", 10);
		Timing.RunCoroutine(RevertAnim("Direction").CancelWith(gameObject));
		dialog.Text = string.Empty;
		
		switch(num)
		{
		case 1:
			Timing.RunCoroutine(Typewriter(hitDialog1, delayShake: true, shakeDelayTime: 0.3f, forceJapaneseScale: true, newScale: 1.1f).CancelWith(gameObject));
			break;
		case 2:
			Timing.RunCoroutine(Typewriter(hitDialog2, shake: true).CancelWith(gameObject));
			break;
		case 3:
			Timing.RunCoroutine(Typewriter(hitDialog3, delayShake: true, shakeDelayTime: 0.2f).CancelWith(gameObject));
			break;
		}
	}
	
	/// <summary>
	/// Maps a dialog number to a line and its typing options. It needs a bubble from SpawnSpeech,
	/// since it writes to dialog straight away.
	/// </summary>
	public void PlayDialog(int num, bool playAnim = true)
	{
		Debug.Log("Playing dialog " + num);
		
		if(playAnim)
		{
			anim.SetInteger("Direction", 10);
			Timing.RunCoroutine(RevertAnim("Direction").CancelWith(gameObject));
		}
		
		Debug.Log("Test tutorial log");
		
		dialog.Text = string.Empty;
		
		// Numbers without a case, such as 14, only clear the label. Cases that do not set
		// TextAlignment keep the label's last alignment, which SpawnSpeech sets to centre.
		switch(num)
		{
		case 1:
			dialog.TextAlignment = TextAlignment.Center;
			Timing.RunCoroutine(Typewriter(dialog1, forceJapaneseScale: true));
			break;
		case 2:
			dialog.TextAlignment = TextAlignment.Center;
			Timing.RunCoroutine(Typewriter(dialog2, shake: true, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 3:
			dialog.TextAlignment = TextAlignment.Center;
			Timing.RunCoroutine(Typewriter(dialog3, newScale: 1.1f, forceJapaneseScale: true));
			break;
		case 4:
			Timing.RunCoroutine(Typewriter(dialog4));
			break;
		case 5:
			Timing.RunCoroutine(Typewriter(dialog5));
			break;
		case 6:
			Timing.RunCoroutine(Typewriter(dialogControls));
			break;
		case 7:
			dialog.TextAlignment = TextAlignment.Center;
			Timing.RunCoroutine(Typewriter(dialog6, shake: true, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 8:
			dialog.TextAlignment = TextAlignment.Center;
			Timing.RunCoroutine(Typewriter(dialog7));
			break;
		case 9:
			dialog.TextAlignment = TextAlignment.Center;
			Timing.RunCoroutine(Typewriter(dialog8));
			break;
		case 10:
			Timing.RunCoroutine(Typewriter(dialog9));
			break;
		case 11:
			dialog.TextAlignment = TextAlignment.Center;
			Timing.RunCoroutine(Typewriter(dialog10));
			break;
		case 12:
			Timing.RunCoroutine(Typewriter(dialog11, delayShake: true, shakeDelayTime: 0.3f, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 13:
			Timing.RunCoroutine(Typewriter(dialog12, forceScale: true, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 15:
			Timing.RunCoroutine(Typewriter(dialog14));
			break;
		case 16:
			Timing.RunCoroutine(Typewriter(dialog15, shake: true));
			break;
		case 17:
			Timing.RunCoroutine(Typewriter(dialog16, forceScale: true));
			break;	
		case 18:
			Timing.RunCoroutine(Typewriter(dialog17));
			break;
		case 19:
			Timing.RunCoroutine(Typewriter(dialog18));
			break;
		case 20:
			Timing.RunCoroutine(Typewriter(dialog19));
			break;
		case 21:
			Timing.RunCoroutine(Typewriter(dialog20, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 22:
			Timing.RunCoroutine(Typewriter(dialog21, forceJapaneseScale: true, newScale: 1.1f));
			break;

		case 23:
			Timing.RunCoroutine(Typewriter(tutIntroStr, forceScale: true));
			break;
		case 24:
			Timing.RunCoroutine(Typewriter(touchIntroStr));
			break;
		case 25:
			Timing.RunCoroutine(Typewriter(tiltIntroStr));
			break;
		case 26:
			Timing.RunCoroutine(Typewriter(joyIntroStr));
			break;
		case 27:
			Timing.RunCoroutine(Typewriter(switchControlStr));
			break;
		case 28:
			Timing.RunCoroutine(Typewriter(comingOutStr));
			break;
		case 29:
			Timing.RunCoroutine(Typewriter(helloStr, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 30:
			Timing.RunCoroutine(Typewriter(foundStr));
			break;
		case 31:
			Timing.RunCoroutine(Typewriter(tryAgainStr));
			break;
		case 32:
			Timing.RunCoroutine(Typewriter(contStr));
			break;
		case 33:
			Timing.RunCoroutine(Typewriter(dialog22));
			break;
		case 34:
			Timing.RunCoroutine(Typewriter(dialog34, forceScale: true, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 35:
			Timing.RunCoroutine(Typewriter(dialog35, forceJapaneseScale: true, newScale: 1.1f));
			break;
		case 36:
			Timing.RunCoroutine(Typewriter(dialog36, shake: true, delayShake: true, shakeDelayTime: 0.75f));
			break;
		}
	}

	public void ResetToDown()
	{
		anim.SetInteger("Direction", 5);
		
		Timing.RunCoroutine(RevertAnim("Direction").CancelWith(gameObject));
	}

	public void BubbleOut()
	{
	}

	public void DisableTutorial()
	{
		// Kills only coroutines tagged with this instance ID; in this class that is
		// IntroStoreTour.
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}
	
	/// <summary>
	/// Sets the path target and starts walking there. With despawn set on an active object, it
	/// despawns after a fixed 1.5 s whether or not the target was reached.
	/// </summary>
	public void Leave(Transform target, bool despawn = false)
	{
		targetMod.target = target;

		pathFindMod.StartPathing();
		
		if(despawn && gameObject.activeSelf)
			Timing.RunCoroutine(DespawnAfterWalk().CancelWith(this.gameObject));
	}

	IEnumerator<float> DespawnAfterWalk()
	{
		yield return Timing.WaitForSeconds(1.5f);

		PoolBoss.Despawn(transform);
	}

	/// <summary>
	/// Also despawns the indicator if one was deployed, so it does not outlive the character.
	/// </summary>
	void OnDespawned()
	{		
		MasterAudio.StopAllOfSound(talkSound);
		if(indicator != null)
			PoolBoss.Despawn(indicator);
		pathFindMod.StopPathing();
	}
	
	/// <summary>
	/// Returns a copy with one character swapped, e.g. ("cat", 0, 'b') gives "bat". An index
	/// outside the string throws IndexOutOfRangeException.
	/// </summary>
	public string ReplaceString(string input, int index, char newChar)
	{
		char[] chars = input.ToCharArray();
		chars[index] = newChar;
		return new string(chars);
	}
	
	/// <summary>
	/// Spawns the indicator under the UI manager and hands its sprite to UIIndicatorCop. The
	/// indicator follows this object and starts hidden; IndicatorVisible shows it after 0.1 s.
	/// </summary>
	public void DeployIndicator()
	{
		indicator = PoolBoss.SpawnInPool(indicatorPrefab, transform.position, Quaternion.identity);
		indicatorSprite = indicator.GetComponent<dfSprite>();

		flash = indicator.GetComponent<dfTweenFloat>();

		indicator.parent = manager.transform;
	
		indicatorSprite.enabled = true;
		indicatorSprite.IsVisible = false;

		UIIndicatorCop uicop = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<UIIndicatorCop>();

		uicop.storeIndicator = indicatorSprite;
		
		followScript = indicator.GetComponent<dfFollowObject>();
		followScript.attach = gameObject;
		followScript.enabled = true;
		
		Timing.RunCoroutine(IndicatorVisible().CancelWith(this.gameObject));
	}

	IEnumerator<float> IndicatorVisible()
	{
		yield return Timing.WaitForSeconds(0.1f);

		indicatorSprite.IsEnabled = true;
		
		indicatorSprite.IsVisible = true;
		indicatorSprite.Opacity = 1.0f;

		bool playing = true;

		flash.Play();

		bool checkedForPause = false;
		bool checkedForStore = false;
		bool checkedForDeath = false;

		// Turning the follow script off and back on across one frame restarts it with this object
		// attached.
		followScript.enabled = false;

		yield return 0;

		followScript.enabled = true;

		// playing is never set false, so the loop ends only when CancelWith stops it. Each checked
		// flag records that the sprite was hidden for that reason, so it is shown once that reason
		// clears.
		while(playing)
		{
			if(pauseButton.isPaused && !checkedForPause)
			{
				checkedForPause = true;
				indicatorSprite.IsVisible = false;
			}
			if(StoreScript.storeActive && !checkedForStore)
			{
				checkedForStore = true;
				indicatorSprite.IsVisible = false;
			}
			if(PlayerHealth.playerIsDead && !checkedForDeath)
			{
				checkedForDeath = true;
				indicatorSprite.IsVisible = false;
			}
			if(!pauseButton.isPaused && checkedForPause)
			{
				// Unpausing also clears the store flag. If the store is still open, the next frame
				// hides the sprite again.
				checkedForPause = false;
				checkedForStore = false;
				indicatorSprite.IsVisible = true;
			}
			if(!StoreScript.storeActive && checkedForStore)
			{
				checkedForStore = false;
				indicatorSprite.IsVisible = true;
			}
			if(!PlayerHealth.playerIsDead && checkedForDeath)
			{
				checkedForDeath = false;
				indicatorSprite.IsVisible = true;
			}
			yield return 0;
		}
	}

	/// <summary>
	/// Outside the tutorial, it stops the tour and walks the character to the store destination,
	/// despawning it 1.5 s later.
	/// </summary>
	public void IndicatorOff()
	{
		indicatorSprite.enabled = false;

		if(!Tutorial.inTutorial)
		{
			Timing.KillCoroutines(gameObject.GetInstanceID());
			Leave(gm.storeDest, true);
		}
	}
}
