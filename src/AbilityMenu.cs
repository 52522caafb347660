/*
 * Runs the ability-selection screen of the main menu. It pops six ability buttons in and out,
 * saves the chosen ability, and loops a short scripted demo of that ability using a UI character
 * and pooled enemies. BringInAbilities starts BringIn, which calls SetupDemos (the character
 * reveal) and TweenUp (the buttons). A button handler then locks in the choice, types the ability
 * name and calls DoDemo, which waits for demoReady before starting one demo coroutine. Every
 * tagged MEC coroutine uses this GameObject's instance ID, so one KillCoroutines call stops them
 * all, and runCoroutines is the loop flag the demos check. Locked abilities open an unlock/buy
 * panel; dismissing it refreshes the buttons from unlockMan. GameplayWithUnlocks separately runs
 * the quest presentation before a game starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MEC;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

/// <summary>
/// Awake looks up objects tagged MMRoot, Player, Scripts2, GoldStore and Dict (the last in
/// GetText). FindGameObjectWithTag returns null when a tag is absent, so the GetComponent call
/// right after it throws.
/// </summary>
public class AbilityMenu : MonoBehaviour
{
	/// <summary>
	/// When true, GameplayWithUnlocks shows the highest-level banner even on a first play or when
	/// no highest level is stored.
	/// </summary>
	public bool testingHighest;
	public dfLabel yourHighestLabel;
	public dfLabel yourHighestInt;
	public int rightLabelMove;
	public int leftLabelMove;
	public float rightMoveTime;
	public float leftMoveTime;
	public float highestDelay;
	public float highestInitialDelay;
	public Ease highestEase;
	/// <summary>
	/// The sprite is switched through its enabled flag, not IsVisible. ButtonsNonInteractive turns
	/// it on; ButtonsInteractive, AbilitiesOut, GameReset and Awake turn it off.
	/// </summary>
	public dfSprite skillInputBlocker;
	public dfLabel skillNameLabel;
	public HUDIntro hud;
	public dfPanel hudRoot;
	public CoinDoublerScript cds;
	public dfSprite mmRootSprite;
	public dfSprite skillSpriteRoot;
	public dfSprite blockSprite;
	public dfSprite boltSprite;
	public dfSprite bombSprite;
	public dfSprite shotSprite;
	public dfSprite dashSprite;
	public dfSprite teleportSprite;
	/// <summary>
	/// The five *DisStr names are given to the tweening sprite in TweenUp when an ability's unlock
	/// flag is false. The *EnStr names are used when it is true, and again when a demo resumes
	/// after the unlock panel.
	/// </summary>
	public string shotDisStr;
	public string dashDisStr;
	public string teleDisStr;
	public string bombDisStr;
	public string blockDisStr;
	public string shotEnStr;
	public string dashEnStr;
	public string teleEnStr;
	public string bombEnStr;
	public string blockEnStr;
	/// <summary>
	/// Each overlay's IsVisible is read as the ability's locked state. LockDownSelection and
	/// RegisterQuests show the real button only while its overlay is hidden. Bolt has no overlay.
	/// </summary>
	public dfSprite shotDisabled;
	public dfSprite dashDisabled;
	public dfSprite teleportDisabled;
	public dfSprite bombDisabled;
	public dfSprite blockDisabled;
	public dfSprite darkBackground;
	public dfSprite characterSelect;
	public dfSprite femaleKnight;
	public dfSprite maleKnight;
	public dfButton backButton;
	public dfButton fwdButton;
	public dfButton blockButton;
	public dfButton boltButton;
	public dfButton bombButton;
	public dfButton shotButton;
	public dfButton dashButton;
	public dfButton teleportButton;
	public dfButton unlockExitBtn;
	public dfButton unlockTeleExitBtn;
	/// <summary>
	/// Every demo loop runs while this is true. Each place that kills the tagged coroutines clears
	/// it, and DoDemoCor sets it again just before starting a new demo.
	/// </summary>
	private bool runCoroutines = true;
	public dfLabel chooseLabel;
	public dfLabel skillsLabel;
	public dfTweenVector3 scrollBarIn;
	public dfTweenVector3 scrollBarOut;
	public dfTweenVector3 contButtonIn;
	public dfTweenFloat darkIn;
	public dfTweenFloat darkOut;
	public GameObject UICharIntro;
	public GameObject gameCharIntro;
	public Vector3 dropCharOrigPos;
	public Vector3 gameShadowOffset;
	public PlayerSpriteSwap gameReskin;
	public float buttonScaleUpTime;
	public float buttonDelayTime;
	public Transform UIPlayer;
	/// <summary>
	/// Set by SetupDemos. Each On*Hit handler calls SetupDemos only while this is false, so the
	/// character reveal is not restarted on every press. AbilitiesOut and UnlockMenuIn clear it.
	/// </summary>
	private bool bDemoStarted = false;
	public Transform demoStart;
	public Transform initialPlacement;
	public Transform abilityTarget1;
	public Transform abilityTarget2;
	public Transform abilityTarget3;
	public Transform boltPrefab;
	public Transform boltFXforUI;
	public Transform bombPrefab;
	public Transform dashFXforUI;
	public Transform teleportFX;
	public Transform teleportFX2;
	public Transform[] shotTargets;
	/// <summary>
	/// ShotDemo writes this twice per loop: first the slime's jump target, then the slime's actual
	/// position just before the shot spawns. Being static, there is one value for all instances.
	/// </summary>
	public static Vector3 shotTarget;
	public Transform shotPrefab;
	public Transform shotSpawnFX;
	public Transform shotTrailFX;
	public Sprite right;
	public Sprite left;
	public float swordNudgeAmount;
	public float darkInDelay;
	/// <summary>
	/// charWaitTime is the delay in Dismiss before the back and forward buttons work again.
	/// questWaitTime is how long GameplayWithUnlocks waits before fading in the tap-to-dismiss
	/// label.
	/// </summary>
	public float charWaitTime = 1.0f;
	public float questWaitTime = 3.0f;
	public float iTweenTime;
	public float doTweenTime;
	public float UICharRevealTime;
	public Vector3 teleNudgeAmount;
	public Vector3 UICharOffset;
	public Vector3 bombNudgeAmount;
	public UnlockManager unlockMan;
	public CharSelectMenu controlsMenu;
	public MainMenuScript mmScript;
	private GameplayManager gm;
	public RotateSword sword;
	public RotateSword mainSword;
	public DisableRendering dr;
	public DisableRendering gameDr;
	public PlayerSpriteSwap reskinScript;
	public PlayerSpriteSwap demoReskinScript;
	public StoreScript store;
	/// <summary>
	/// Guards contButtonIn so the continue button tweens in only once per visit. BringInAbilities
	/// resets it.
	/// </summary>
	public bool contButton = false;
	public Animator charAnim;
	public Animator gameCharAnim;
	public dfSprite unlockSprite;
	public dfSprite premiumBtnSprite;
	public dfButton premiumBtn;
	public dfButton buyButton;
	public dfButton buyButtonCenter;
	public dfLabel buyButtonPrice;
	public dfLabel buyButtonCenterPrice;
	public dfTweenFloat unlockIn;
	public dfTweenFloat unlockOut;
	public AbilitySelection selectedAbility;
	public dfLabel unlockLabel;
	public dfLabel unlockLabel2;
	public dfLabel abilityNameLabel;
	public dfLabel unlockQuestionLabel;
	public dfSprite abilityUnlockSprite;
	private Vector3 uiCharPos;
	public SpriteRenderer uiCharBlockSprite;
	/// <summary>
	/// False until SetupDemosCo finishes the reveal; DoDemoCor waits on it. Each demo coroutine
	/// also forces it true after a 0.25 s wait, so a demo never waits on it longer than that.
	/// </summary>
	private bool demoReady = false;
	internal bool launchCoinStore;
	private MainMenuSounds sounds;
	private PlayerControl pc;
	public bool unlockUp = false;
	private int unlockZorder;
	public dfSprite fullCover;
	public FullScreenFaderUI fullCoverScript;
	/// <summary>
	/// Every SpriteRenderer under UIPlayer, UIPlayer's own included, collected once in Awake.
	/// Renderers added to the hierarchy later are not in the array.
	/// </summary>
	private SpriteRenderer[] srs;
	public dfSprite scrollBar;
	public bool restarting = false;
	private Vector2 originalCharScale;
	/// <summary>
	/// DetectTouch counts taps in touchCount while skippable is true, and sets skipQuests on the
	/// second tap. GameplayWithUnlocks opens and closes the skippable window.
	/// </summary>
	int touchCount = 0;
	bool skippable;
	bool skipQuests = false;
	public dfSprite inputBlocker;
	internal int unlockMenuZorder;
	internal bool dropAnimPlaying = false;
	/// <summary>
	/// Set when a demo coroutine is started, and cleared whenever the demo is killed or the unlock
	/// panel opens. DoDemo and DoDemoCor read it to decide whether to restart.
	/// </summary>
	private bool demoRunning;

	void Awake()
	{
		movingMenu = false;
		skillNameLabel.Text = string.Empty;
		skillInputBlocker.enabled = false;
		animRunning = false;
		demoRunning = false;
		inputBlocker.gameObject.SetActive(false);
		originalCharScale = UICharIntro.transform.localScale;
		demoReady = false;
		launchCoinStore = false;
		blockSprite.IsVisible = false;
		boltSprite.IsVisible = false;
		bombSprite.IsVisible = false;
		shotSprite.IsVisible = false;
		dashSprite.IsVisible = false;
		teleportSprite.IsVisible = false;
		blockButton.IsVisible = false;
		boltButton.IsVisible = false;
		bombButton.IsVisible = false;
		shotButton.IsVisible = false;
		dashButton.IsVisible = false;
		teleportButton.IsVisible = false;
		blockButton.IsInteractive = false;
		boltButton.IsInteractive = false;
		bombButton.IsInteractive = false;
		shotButton.IsInteractive = false;
		dashButton.IsInteractive = false;
		teleportButton.IsInteractive = false;
		chooseLabel.IsVisible = false;
		skillsLabel.IsVisible = false;
		darkBackground.IsVisible = false;
		dashDisabled.IsVisible = false;
		shotDisabled.IsVisible = false;
		teleportDisabled.IsVisible = false;
		blockDisabled.IsVisible = false;
		bombDisabled.IsVisible = false;
		touchCount = 0;
		runCoroutines = true;
		// The shadow's authored scale is captured before it is hidden. SetupDemosCo restores it
		// after growing the shadow from zero.
		shadowScale = introShadow.localScale;
		introShadow.gameObject.SetActive(false);
		// Puts the intro character at its starting offset above demoStart, so the first reveal in
		// SetupDemosCo begins there.
		UICharIntro.transform.position = demoStart.position + UICharOffset;
		sounds = GameObject.FindGameObjectWithTag("MMRoot").GetComponent<MainMenuSounds>();
		pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();
		gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
		gs = GameObject.FindGameObjectWithTag("GoldStore").GetComponent<GoldStoreScript>();
		unlockZorder = unlockSprite.ZOrder;
		// Must run before the DisableRendering call below, which loops over this array.
		srs = UIPlayer.gameObject.GetComponentsInChildren<SpriteRenderer>();
		spawnedList = new List<Transform>();
		// Stored as a local position; GameplayWithUnlocks puts the drop-in character back to it
		// before each intro.
		dropCharOrigPos = gameCharIntro.transform.localPosition;
		DisableRendering();
	}

	/// <summary>
	/// Runs after every Awake in the scene, so GetText reads the dictionary only once all objects
	/// have initialised.
	/// </summary>
	void Start()
	{
		yourHighestLabel.gameObject.SetActive(false);
		yourHighestInt.gameObject.SetActive(false);
		GetText();
	}

	/// <summary>
	/// Fills the ability strings and the highest-level label from the shared dialog dictionary. It
	/// runs again on every changedLanguage event. A missing key makes TryGetValue set retrievedText
	/// to null, so that string or label becomes null.
	/// </summary>
	void GetText()
	{
		textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		textStrings.TryGetValue(1392, out retrievedText);
		DLog.Log("Got bolt string: " + retrievedText);
		boltStr = retrievedText;
		textStrings.TryGetValue(1391, out retrievedText);
		blockStr = retrievedText;
		textStrings.TryGetValue(1395, out retrievedText);
		bombStr = retrievedText;
		textStrings.TryGetValue(1393, out retrievedText);
		shotStr = retrievedText;
		textStrings.TryGetValue(1396, out retrievedText);
		dashStr = retrievedText;
		textStrings.TryGetValue(1394, out retrievedText);
		teleStr = retrievedText;
		textStrings.TryGetValue(8200, out retrievedText);
		yourHighestLabel.Text = retrievedText;
	}

	/// <summary>
	/// The subscriptions are paired with OnDisable, so a disabled menu gets no reset or language
	/// events and re-enabling does not add a second handler.
	/// </summary>
	void OnEnable()
	{
		GameEvents.gameReset += GameReset;
		GameEvents.changedLanguage += GetText;
	}

	void OnDisable()
	{
		GameEvents.gameReset -= GameReset;
		GameEvents.changedLanguage -= GetText;
	}

	/// <summary>
	/// Returns the menu to its entry state after a game reset: hides the highest-level labels,
	/// clears the motion flags, and restores the drop-in character and the UI character scale.
	/// </summary>
	void GameReset()
	{
		yourHighestLabel.gameObject.SetActive(false);
		yourHighestInt.gameObject.SetActive(false);
		runCoroutines = true;
		gameCharIntro.transform.position = dropCharOrigPos;
		skillInputBlocker.enabled = false;
		movingMenu = false;
		animRunning = false;
		demoRunning = false;
		UICharIntro.transform.localScale = originalCharScale;
	}

	/// <summary>
	/// Makes the chosen ability show as a static sprite in its button's place. First every tween
	/// sprite is hidden and each button whose locked overlay is hidden is re-shown; bolt always is.
	/// Then the selected button is hidden and made non-interactive, and its sprite is shown. With
	/// controls == 1 the sprite also takes focus.
	/// </summary>
	public void LockDownSelection(dfButton selectedButton, dfSprite selectedSprite)
	{
		blockSprite.IsVisible = false;
		boltSprite.IsVisible = false;
		bombSprite.IsVisible = false;
		shotSprite.IsVisible = false;
		dashSprite.IsVisible = false;
		teleportSprite.IsVisible = false;
		if (!blockDisabled.IsVisible)
		{
			blockButton.IsVisible = true;
			blockButton.IsInteractive = true;
		}
		boltButton.IsVisible = true;
		if (!bombDisabled.IsVisible)
		{
			bombButton.IsVisible = true;
			bombButton.IsInteractive = true;
		}
		if (!shotDisabled.IsVisible)
		{
			shotButton.IsVisible = true;
			shotButton.IsInteractive = true;
		}
		if (!dashDisabled.IsVisible)
		{
			dashButton.IsVisible = true;
			dashButton.IsInteractive = true;
		}
		if (!teleportDisabled.IsVisible)
		{
			teleportButton.IsVisible = true;
			teleportButton.IsInteractive = true;
		}
		boltButton.IsInteractive = true;
		selectedButton.IsVisible = false;
		selectedButton.IsInteractive = false;
		selectedSprite.IsVisible = true;
		if (AppOptions.controls == 1)
		{
			selectedSprite.Focus();
		}
		if (AppOptions.enableBotStat)
			store.events.BotWasIncremented(ActiveMenu.Ability);
	}

	/// <summary>
	/// Entry point for showing the menu. ScaleSpritesDown has to run before BringIn so TweenUp's
	/// From() tweens start from the full 2×2 scale. runCoroutines is set again so the demo loops
	/// can run.
	/// </summary>
	public void BringInAbilities()
	{
		movingMenu = false;
		abilitiesIn = true;
		contButton = false;
		DLog.Log("BringInAbilities() called in AbilityMenu.cs", Color.magenta);
		UIPlayer.gameObject.SetActive(true);
		restarting = false;
		unlockUp = false;
		mainSword.rotating = false;
		ScaleSpritesDown();
		skillSpriteRoot.IsVisible = true;
		runCoroutines = true;
		Timing.RunCoroutine(BringIn(), this.gameObject.GetInstanceID());
	}

	/// <summary>
	/// Leaves the menu. contPress true means the continue button, false means going back. If
	/// restarting is set, only cleanup runs: the scroll bar, the start of the game and the
	/// navigation all stay untouched.
	/// </summary>
	public void AbilitiesOut(bool contPress)
	{
		runCoroutines = false;
		skillInputBlocker.enabled = false;
		movingMenu = true;
		abilitiesIn = false;
		DLog.Log("AbilitiesOut and in game? " + GameplayManager.inGame, Color.magenta);
		unlockUp = false;
		DLog.Log("Stop all coroutines called", Color.magenta);
		// Kills every coroutine tagged with this instance ID before CleanUp is started under the
		// same tag. In the reverse order the kill would also stop CleanUp.
		Timing.KillCoroutines(this.gameObject.GetInstanceID());
		runCoroutines = false;
		Timing.RunCoroutine(CleanUp(initialPlacement.position), this.gameObject.GetInstanceID());
	    bDemoStarted = false;
	    demoRunning = false;
        DLog.Log("Player position before: " + UIPlayer.position, Color.yellow);
        UIPlayer.position = initialPlacement.position;
         DLog.Log("Player position after: " + UIPlayer.position, Color.yellow);
        introShadow.position = initialPlacement.position + shadowOffset;
		if (restarting)
		{
			UIPlayer.gameObject.SetActive(false);
		}
		// Outside a game, deals 5 damage to every Enemy-tagged object that has a HealthScript and
		// no IsMenuMonster. Inside a game the enemies are left alone.
		if (!GameplayManager.inGame)
		{
			DLog.Log("Should be killing all enemies", Color.magenta);
			var enemies = GameObject.FindGameObjectsWithTag("Enemy");
			foreach (var enemy in enemies)
			{
				if (!enemy.GetComponent<IsMenuMonster>() && enemy.GetComponent<HealthScript>())
				{
					enemy.GetComponent<HealthScript>().Damage(5);
				}
			}
		}
		else
		{
			DLog.Log("Should NOT be killing all enemies", Color.magenta);
		}
		DisableRendering();
		Timing.RunCoroutine(TweenDown(), this.gameObject.GetInstanceID());
		if (!restarting)
		scrollBarOut.Play();
		chooseLabel.IsVisible = false;
		skillsLabel.IsVisible = false;
		DLog.Log("Abilities out. Restarting? " + restarting);
		if (!restarting)
		{
			// Continue starts the game directly unless premium is owned outside endless mode. In
			// that case the menu darkens and switches to the level state instead.
			if (contPress)
			{
				if (!DKUnityIAP.hasPremium || AppOptions.endless)
				{
					gm.StartGame();
				}
				else
				{
					darkOut.Play();
					mmScript.mmState = mainMenuState.level;
				}
			}
			else
			{
				darkOut.Play();
				controlsMenu.moveToControls = true;
			}
		}
	}

	/// <summary>
	/// Sets the menu state and shows the labels and scroll bar. After 0.5 s it starts the character
	/// reveal (SetupDemos) and the button pop-in (TweenUp) side by side.
	/// </summary>
	IEnumerator<float> BringIn()
	{
		MenuState.UpdateMenuState(ActiveMenu.Ability);
		DLog.Log("BringIn() in abilities menu.cs", Color.magenta);
		demoReady = false;
		chooseLabel.IsVisible = true;
		skillsLabel.IsVisible = true;
		scrollBarIn.Play();
		textStrings.TryGetValue(1880, out retrievedText);
		skillsLabel.Text = retrievedText;
		yield return Timing.WaitForSeconds(0.5f);
		SetupDemos();
		Timing.RunCoroutine(TweenUp(), this.gameObject.GetInstanceID());
	}

	/// <summary>
	/// Restores the saved ability, pops the buttons in one at a time, then auto-selects an ability
	/// without the click sound. With buttonDelayTime 0.2 and buttonScaleUpTime 0.3, bolt starts at
	/// 0.15 s, block at 0.35 s, and so on, teleport at 1.15 s; the handler fires at 1.45 s.
	/// </summary>
	IEnumerator<float> TweenUp()
	{
		int abilityNum = 0;
		DLog.Log("Abcheck: abilitynum from options: " + AppOptions.playerSpecial);
		DLog.Log("AbCheck: Default ability: " + SPrefs.GetInt("DefaultAbility"));
		// A stored value from 1 to 6 is copied into playerSpecial; any other stored value leaves
		// playerSpecial as it was but still marks the ability as set. With no key, bolt (2) is
		// used and bAbilitySet is left as it was.
		if (SPrefs.HasKey("DefaultAbility"))
		{
			AppOptions.bAbilitySet = true;
				switch (SPrefs.GetInt("DefaultAbility"))
				{
					case 1:
						AppOptions.playerSpecial = 1;
						break;
					case 2:
						AppOptions.playerSpecial = 2;
						break;
						case 4:
						DLog.Log("Setting ability to bomb");
						AppOptions.playerSpecial = 4;
						break;
				case 3:
						AppOptions.playerSpecial = 3;
						break;
					case 5:
						AppOptions.playerSpecial = 5;
						break;
					case 6:
						AppOptions.playerSpecial = 6;
						break;
				}
		}
		else
		{
			AppOptions.playerSpecial = 2;
		}
		abilityNum = AppOptions.playerSpecial;
		DLog.Log("abcheck: abilityNum: " + abilityNum);
		// The buttons become interactive before they are visible. Each VisibleX callback later
		// makes its button visible or shows the locked overlay instead.
		MakeInteractive();
		yield return Timing.WaitForSeconds(0.15f);
		// From() tweens the scale up from zero to the current scale. OnComplete then swaps the
		// sprite for the real button through VisibleBolt.
		boltSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime).From().OnComplete(VisibleBolt);
		boltSprite.IsVisible = true;
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		// This shows the disabled sprite when the stored unlock flag is false, and the enabled one
		// otherwise. AbilityLocked returns the flag itself, and true means unlocked.
		if (!AbilityLocked("BlockUnlock"))
		{
			DLog.Log("Block sprite locked");
			blockSprite.SpriteName = blockDisStr;
		}
		else
			blockSprite.SpriteName = blockEnStr;
		blockSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime).From().OnComplete(VisibleBlock);
		blockSprite.IsVisible = true;
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		if (!AbilityLocked("BombUnlock"))
		{
			bombSprite.SpriteName = bombDisStr;
		}
		else
			bombSprite.SpriteName = bombEnStr;
		bombSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime).From().OnComplete(VisibleBomb);
		bombSprite.IsVisible = true;
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		if (!AbilityLocked("ShotUnlock"))
		{
			shotSprite.SpriteName = shotDisStr;
		}
		else
			shotSprite.SpriteName = shotEnStr;
		shotSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime).From().OnComplete(VisibleShot);
		shotSprite.IsVisible = true;
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		if (!AbilityLocked("DashUnlock"))
		{
			dashSprite.SpriteName = dashDisStr;
		}
		else
			dashSprite.SpriteName = dashEnStr;
		dashSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime).From().OnComplete(VisibleDash);
		dashSprite.IsVisible = true;
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		if (!AbilityLocked("TeleUnlock"))
		{
			teleportSprite.SpriteName = teleDisStr;
		}
		else
			teleportSprite.SpriteName = teleEnStr;
		teleportSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime).From().OnComplete(VisibleTeleport);
		teleportSprite.IsVisible = true;
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		// This last wait uses buttonScaleUpTime, not buttonDelayTime, so the teleport tween has
		// finished before an ability is selected.
		yield return Timing.WaitForSeconds(buttonScaleUpTime);
		DLog.Log("Is ability set? " + AppOptions.bAbilitySet, Color.magenta);
		if (AppOptions.bAbilitySet)
		{
			DLog.Log("Playerspecial: " + AppOptions.playerSpecial, Color.magenta);
			// The numbers match the DefaultAbility values: 1 block, 2 bolt, 3 shot, 4 bomb, 5
			// dash, 6 teleport. skipSound makes the chosen handler skip its click sound once.
			skipSound = true;
			switch (AppOptions.playerSpecial)
			{
				case 1:
					OnBlockHit();
					break;
				case 2:
					OnBoltHit();
					break;
				case 3:
					OnShotHit();
					break;
					case 4:
					OnBombHit();
					break;
				case 5:
					OnDashHit();
					break;
				case 6:
					OnTeleportHit();
					break;
			}
			if (!contButton)
			{
				contButtonIn.Play();
				contButton = true;
			}
		}
		else
		{
			skipSound = true;
			OnBoltHit();
			if (!contButton)
			{
				contButtonIn.Play();
				contButton = true;
			}
		}
		backButton.Invalidate();
		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Reverses TweenUp, starting with teleport. Each InvisibleX hides the button and shows the
	/// plain sprite, which then shrinks to zero. The whole run takes seven buttonDelayTime waits.
	/// </summary>
	IEnumerator<float> TweenDown()
	{
		yield return Timing.WaitForSeconds(buttonDelayTime);
		InvisibleTeleport();
		teleportSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime);
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		InvisibleDash();
		dashSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime);
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		InvisibleShot();
		shotSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime);
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		InvisibleBomb();
		bombSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime);
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		InvisibleBlock();
		blockSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime);
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		InvisibleBolt();
		boltSprite.transform.DOScale(Vector3.zero, buttonScaleUpTime);
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		yield return Timing.WaitForSeconds(buttonDelayTime);
		DLog.Log("Tween down done");
	}

	/// <summary>
	/// Invalidate makes each dfButton redraw with its new interactive state.
	/// </summary>
	void MakeInteractive()
	{
		blockButton.IsInteractive = true;
		boltButton.IsInteractive = true;
		bombButton.IsInteractive = true;
		shotButton.IsInteractive = true;
		dashButton.IsInteractive = true;
		teleportButton.IsInteractive = true;
		blockButton.Invalidate();
		boltButton.Invalidate();
		bombButton.Invalidate();
		shotButton.Invalidate();
		dashButton.Invalidate();
		teleportButton.Invalidate();
		backButton.IsInteractive = true;
		backButton.Invalidate();
	}

	/// <summary>
	/// OnComplete callback of the block pop-in tween. It replaces the sprite with either the button
	/// or the locked overlay, depending on the block unlock flag. Array.IndexOf returns -1 for a
	/// key that is not in the array, and -1 is not a valid index here.
	/// </summary>
	void VisibleBlock()
	{
		var question = Array.IndexOf(unlockMan.rewardStorageKeys, "BlockUnlock");
		if (unlockMan.localUnlocks[question])
		{
			DLog.Log("Block button should be visible");
			blockButton.IsVisible = true;
			blockDisabled.IsVisible = false;
		}
		else
		{
			blockDisabled.IsVisible = true;
			blockButton.IsVisible = false;
			DLog.Log("Block button should not be visible: " +  blockButton.IsVisible);
		}
		blockSprite.IsVisible = false;
	}

	/// <summary>
	/// Bolt has no unlock check, so its button always appears.
	/// </summary>
	void VisibleBolt()
	{
		boltButton.IsVisible = true;
		boltSprite.IsVisible = false;
	}

	void VisibleBomb()
	{
		var question = Array.IndexOf(unlockMan.rewardStorageKeys, "BombUnlock");
		if (unlockMan.localUnlocks[question])
		{
			bombButton.IsVisible = true;
			bombDisabled.IsVisible = false;
		}
		else
		{
			bombDisabled.IsVisible = true;
			bombButton.IsVisible = false;
		}
		bombSprite.IsVisible = false;
	}

	void VisibleShot()
	{
		shotSprite.IsVisible = false;
		var question = Array.IndexOf(unlockMan.rewardStorageKeys, "ShotUnlock");
		if (unlockMan.localUnlocks[question])
		{
			shotButton.IsVisible = true;
			shotDisabled.IsVisible = false;
		}
		else
		{
			shotDisabled.IsVisible = true;
			shotButton.IsVisible = false;
		}
	}

	void VisibleDash()
	{
		dashSprite.IsVisible = false;
		var question = Array.IndexOf(unlockMan.rewardStorageKeys, "DashUnlock");
		if (unlockMan.localUnlocks[question])
		{
			dashButton.IsVisible = true;
			dashDisabled.IsVisible = false;
		}
		else
		{
			dashDisabled.IsVisible = true;
			dashButton.IsVisible = false;
		}
	}

	/// <summary>
	/// Teleport also counts as unlocked when premium is owned, even if its unlock flag is false.
	/// </summary>
	void VisibleTeleport()
	{
		teleportSprite.IsVisible = false;
		var question = Array.IndexOf(unlockMan.rewardStorageKeys, "TeleUnlock");
		DLog.Log("Teleport unlocked: " + unlockMan.localUnlocks[question] + " at index: " + question, Color.yellow);
		if (unlockMan.localUnlocks[question] || DKUnityIAP.hasPremium)
		{
			teleportButton.IsVisible = true;
			teleportDisabled.IsVisible = false;
		}
		else
		{
			teleportDisabled.IsVisible = true;
			teleportButton.IsVisible = false;
		}
	}

	/// <summary>
	/// TweenUp uses this to choose each sprite name before the matching VisibleX callback looks up
	/// the same flag again.
	/// </summary>
	bool AbilityLocked(string storageKey)
	{
		var question = Array.IndexOf(unlockMan.rewardStorageKeys, storageKey);
		return unlockMan.localUnlocks[question];
	}

	/// <summary>
	/// When restarting, the sprite stays hidden as well, so nothing visible shrinks on the way out.
	/// </summary>
	void InvisibleBlock()
	{
		blockDisabled.IsVisible = false;
		blockButton.IsVisible = false;
		blockButton.IsInteractive = false;
		blockSprite.IsVisible = restarting ? false : true;
	}

	void InvisibleBolt()
	{
		boltButton.IsVisible = false;
		boltButton.IsInteractive = false;
		boltSprite.IsVisible = restarting ? false : true;
	}

	void InvisibleBomb()
	{
		bombDisabled.IsVisible = false;
		bombButton.IsVisible = false;
		bombButton.IsInteractive = false;
		bombSprite.IsVisible = restarting ? false : true;
	}

	void InvisibleShot()
	{
		shotDisabled.IsVisible = false;
		shotButton.IsVisible = false;
		shotButton.IsInteractive = false;
		shotSprite.IsVisible = restarting ? false : true;
	}

	void InvisibleDash()
	{
		dashDisabled.IsVisible = false;
		dashButton.IsVisible = false;
		dashButton.IsInteractive = false;
		dashSprite.IsVisible = restarting ? false : true;
	}

	void InvisibleTeleport()
	{
		teleportDisabled.IsVisible = false;
		teleportButton.IsVisible = false;
		teleportButton.IsInteractive = false;
		teleportSprite.IsVisible = restarting ? false : true;
	}

	/// <summary>
	/// Resets the six tween sprites to full scale and hides every sprite, button, overlay and
	/// label, so BringIn starts from an empty screen.
	/// </summary>
	void ScaleSpritesDown()
	{
		DLog.Log("ScaleSpritesDown()");
		// The value is 2×2. TweenUp's From() tweens go from zero to this
		// scale.
		var fullScale = new Vector3(2f, 2f, 1f);
		blockSprite.IsVisible = false;
		blockSprite.transform.localScale = fullScale;
		boltSprite.IsVisible = false;
		boltSprite.transform.localScale = fullScale;
		bombSprite.IsVisible = false;
		bombSprite.transform.localScale = fullScale;
		shotSprite.IsVisible = false;
		shotSprite.transform.localScale = fullScale;
		dashSprite.IsVisible = false;
		dashSprite.transform.localScale = fullScale;
		teleportSprite.IsVisible = false;
		teleportSprite.transform.localScale = fullScale;
		blockSprite.IsVisible = false;
		boltSprite.IsVisible = false;
		bombSprite.IsVisible = false;
		shotSprite.IsVisible = false;
		dashSprite.IsVisible = false;
		teleportSprite.IsVisible = false;
		blockButton.IsVisible = false;
		boltButton.IsVisible = false;
		bombButton.IsVisible = false;
		shotButton.IsVisible = false;
		dashButton.IsVisible = false;
		teleportButton.IsVisible = false;
		blockButton.IsInteractive = false;
		boltButton.IsInteractive = false;
		bombButton.IsInteractive = false;
		shotButton.IsInteractive = false;
		dashButton.IsInteractive = false;
		teleportButton.IsInteractive = false;
		chooseLabel.IsVisible = false;
		skillsLabel.IsVisible = false;
		darkBackground.IsVisible = false;
		dashDisabled.IsVisible = false;
		shotDisabled.IsVisible = false;
		teleportDisabled.IsVisible = false;
		blockDisabled.IsVisible = false;
		bombDisabled.IsVisible = false;
	}

	/// <summary>
	/// Shows the dark background and the rotating sword, then starts the reveal. bDemoStarted is
	/// set first, so a button press during the reveal does not start a second one.
	/// </summary>
	public void SetupDemos()
	{
		DLog.Log("SetupDemos", Color.magenta);
		bDemoStarted = true;
		darkBackground.IsVisible = true;
			sword.gameObject.GetComponent<SpriteRenderer>().enabled = true;
			sword.rotating = true;
			sword.hijackBlockButton = false;
		backButton.Invalidate();
		DLog.Log("Unlock menu zorder: " + unlockSprite.ZOrder);
		Timing.RunCoroutine(SetupDemosCo(), this.gameObject.GetInstanceID());
	}

	/// <summary>
	/// Runs before gameplay. It reskins the drop-in character, shows the start unlocks and waits to
	/// be dismissed, starts the unlocks out, and may show the highest level. Unless fromTutorial is
	/// set, it then drops the character onto the gameplay shadow. iTween.Stop() with no arguments
	/// stops every iTween in the scene.
	/// </summary>
	public IEnumerator<float> GameplayWithUnlocks(bool fromTutorial = false)
	{
		DLog.Log("Ability menu setting up gameplay");
        DOTween.Kill(gameObject, false);
        iTween.Stop();
		if (AppOptions.bGlobalIsMale)
		{
			gameReskin.LoadSprites("MaleIntro");
			DLog.Log("Should be male");
		}
		else
		{
			gameReskin.LoadSprites("FemaleIntro");
			DLog.Log("Should be female");
		}
		unlockMan.questStartBackground.ZOrder++;
		yield return Timing.WaitForOneFrame;
		unlockMan.BringInStartUnlocks();
		float timer = questWaitTime;
		skipQuests = false;
		skippable = true;
		// Waits up to questWaitTime seconds. A double tap (skipQuests) or skipQuestPresentation
		// ends the wait early.
		while (timer >= 0 && !skipQuests && !skipQuestPresentation)
		{
			timer -= Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		}
		unlockMan.tapToDismissLabel.Opacity = 0;
		unlockMan.tapToDismissLabel.IsVisible = true;
		if (!skipQuests && !skipQuestPresentation && AppOptions.controls != 1)
		{
			// The tween carries id 43 so the line after the next loop can complete it. It is not
			// started when the wait was skipped or when controls == 1.
			DOTween.To(() => unlockMan.tapToDismissLabel.Opacity, x => unlockMan.tapToDismissLabel.Opacity = x, 1f, 0.3f).SetId(43);
		}
		// Only skipQuestPresentation, which is set outside this method, ends this loop. A double
		// tap alone does not get past it.
		while (!skipQuestPresentation)
		{
			yield return Timing.WaitForOneFrame;
		}
		// Completing id 43 jumps the label to full opacity, so the fade-out below always starts
		// from a settled value.
		DOTween.Complete(43);
		if (unlockMan.tapToDismissLabel.Opacity > 0)
		{
			DOTween.To(() => unlockMan.tapToDismissLabel.Opacity, x => unlockMan.tapToDismissLabel.Opacity = x, 0f, 0.3f);
		}
		DLog.Log("Loop done");
		skippable = false;
		inputBlocker.IsVisible = false;
		inputBlocker.gameObject.SetActive(false);
		if (!skipQuestPresentation)
		{
			yield return Timing.WaitForSeconds(2.5f);
		}
		if (!fromTutorial)
		{
			gm.ShadowIn();
			yield return Timing.WaitForSeconds(0.5f);
		}
		skipQuestPresentation = false;
		unlockMan.StartUnlocksOut();
		var highestLvl = 0;
		if (AppOptions.mode == 2)
			highestLvl = SPrefs.GetInt("HighestLevelCampaign");
		else
			highestLvl = SPrefs.GetInt("HighestLevelEndless");
		DLog.Log("Highest - Problematic check. mode: " + AppOptions.mode + " highestLvl: " + highestLvl + " FirstTime: " + SPrefs.GetInt("FirstTime"));

		// && binds tighter than ||, so this reads (highestLvl > 0 && FirstTime == 0) ||
		// testingHighest. Mode 2 reads the campaign key; every other mode reads the endless key.
		if (highestLvl > 0 && SPrefs.GetInt("FirstTime") == 0 || testingHighest)
		{
			Timing.RunCoroutine(gm.HighestLevel(highestLvl.ToString()), this.gameObject.GetInstanceID());
		}
		else
		{
			DLog.Log("No highest level since first time playing");
		}
		if (!fromTutorial)
		{
			DLog.Log("Dropping in character for game intro");
			gameCharIntro.transform.localPosition = dropCharOrigPos;
			gameCharIntro.SetActive(true);
			gameDr.EnableRenderer();
			gameCharAnim.SetTrigger("Intro");
			UIPlayer.gameObject.SetActive(false);
			DLog.Log("In game? " + GameplayManager.inGame);
			// Moves the drop-in character in world space to the gameplay shadow plus
			// gameShadowOffset, over doTweenTime with tweenEase.
			DOTween.To(() => gameCharIntro.transform.position, x => gameCharIntro.transform.position = x, gm.shadow.transform.position + gameShadowOffset, doTweenTime)
			.SetEase(tweenEase);
		}
	}

	/// <summary>
	/// Reveals the UI character. The intro object moves from the offset start down to demoStart
	/// over iTweenTime while the shadow grows from zero. After UICharRevealTime, control passes to
	/// UIPlayer, and 0.2 s later demoReady lets DoDemoCor begin.
	/// </summary>
	private IEnumerator<float> SetupDemosCo()
	{
		DLog.Log("SetupDemosCo()", Color.magenta);
		demoReady = false;
		DLog.Log("Calling reskin with " + AppOptions.bGlobalIsMale);
		if (AppOptions.bGlobalIsMale)
		{
			reskinScript.LoadSprites("MaleIntro");
			DLog.Log("Should be male");
		}
		else
		{
			reskinScript.LoadSprites("FemaleIntro");
			DLog.Log("Should be female");
		}
		UICharIntro.transform.position = demoStart.position + UICharOffset;
		UICharIntro.SetActive(true);
		introShadow.gameObject.SetActive(true);
		introShadow.position = demoStart.position + shadowOffset;
		introShadow.localScale = Vector3.zero;
		introShadow.GetComponent<SpriteRenderer>().enabled = true;
		// purchaseOut means the menu is coming back from the unlock panel. The sword renderer is
		// hidden in that case, and both branches enable the character renderer.
		if (purchaseOut)
		{
			dr.EnableRenderer();
			var swordRenderer = sword.gameObject.GetComponent<SpriteRenderer>();
			swordRenderer.enabled = false;
		}
		else
		{
			dr.EnableRenderer();
		}
		animRunning = true;
		charAnim.SetTrigger("Intro");
		iTween.MoveTo(UICharIntro, demoStart.position, iTweenTime);
		DOTween.To(()=> introShadow.localScale, x => introShadow.localScale = x, introShadowScale, iTweenTime);
		darkIn.Play();
		DLog.Log("yielding for charRevealTime - " + UICharRevealTime);
		yield return Timing.WaitForSeconds(UICharRevealTime);
		DLog.Log("Done yielding");
		// The shadow is reparented to UIPlayer so it follows the character during demos, and it is
		// given back the scale captured in Awake.
		UIPlayer.transform.position = demoStart.position;
		introShadow.parent = UIPlayer;
		introShadow.position = UIPlayer.position + shadowOffset;
		introShadow.localScale = shadowScale;
		EnableRendering();
		DLog.Log("yielding for .5f");
		yield return Timing.WaitForSeconds(0.2f);
		DLog.Log("Setting demo ready to true");
		demoReady = true;
		// After the unlock panel, the demo for the saved ability is started directly here rather
		// than through DoDemo. The enabled sprite name is restored, because TweenUp may have set
		// the disabled one before the unlock. Bolt has no disabled sprite, so its case skips that
		// step.
		if (purchaseOut)
		{
			ButtonsInteractive();
			DLog.Log("Coming out of purchase menu and playerspecial: " + AppOptions.playerSpecial, Color.magenta);
			purchaseOut = false;
			demoRunning = true;
			switch (AppOptions.playerSpecial)
			{
				case 1:
					Timing.RunCoroutine(BlockDemo(), this.gameObject.GetInstanceID());
					SPrefs.SetInt("DefaultAbility", 1);
					blockSprite.SpriteName = blockEnStr;
					LockDownSelection(blockButton, blockSprite);
					Timing.RunCoroutine(Typewriter(blockStr));
					break;
				case 2:
					Timing.RunCoroutine(BoltDemo(), this.gameObject.GetInstanceID());
					SPrefs.SetInt("DefaultAbility", 2);
					LockDownSelection(boltButton, boltSprite);
					DLog.Log("Typing bolt str1: " + boltStr);
					Timing.RunCoroutine(Typewriter(boltStr));
					break;
				case 3:
					Timing.RunCoroutine(ShotDemo(), this.gameObject.GetInstanceID());
					SPrefs.SetInt("DefaultAbility", 3);
					shotSprite.SpriteName = shotEnStr;
					LockDownSelection(shotButton, shotSprite);
					Timing.RunCoroutine(Typewriter(shotStr));
					break;
				case 4:
					Timing.RunCoroutine(BombDemo(), this.gameObject.GetInstanceID());
					SPrefs.SetInt("DefaultAbility", 4);
					bombSprite.SpriteName = bombEnStr;
					LockDownSelection(bombButton, bombSprite);
					Timing.RunCoroutine(Typewriter(bombStr));
					break;
				case 5:
					Timing.RunCoroutine(DashDemo(), this.gameObject.GetInstanceID());
					SPrefs.SetInt("DefaultAbility", 5);
					dashSprite.SpriteName = dashEnStr;
					LockDownSelection(dashButton, dashSprite);
					Timing.RunCoroutine(Typewriter(dashStr));
					break;
				case 6:
					Timing.RunCoroutine(TeleportDemo(), this.gameObject.GetInstanceID());
					SPrefs.SetInt("DefaultAbility", 6);
					teleportSprite.SpriteName = teleEnStr;
					LockDownSelection(teleportButton, teleportSprite);
					Timing.RunCoroutine(Typewriter(teleStr));
					break;
			}
		}
	}

	/// <summary>
	/// Passes cheat = true, so RegisterQuests treats every ability as unlocked. Only the buttons
	/// change; unlockMan's flags are not touched.
	/// </summary>
	private void UnlockAll()
	{
		RegisterQuests(true);
	}

	/// <summary>
	/// Every On*Hit handler follows this order. It reports that continue is available, plays the
	/// click sound unless skipSound is set, saves the ability number and sets it as current, locks
	/// the selection and types the name. It then starts the reveal if needed, (re)starts the demo,
	/// and brings in the continue button once. Block is 1.
	/// </summary>
	public void OnBlockHit()
	{
		gm.events.ContinueAvailable(ActiveMenu.Ability);
		if (!skipSound)
			MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		skipSound = false;
		SPrefs.SetInt("DefaultAbility", 1);
		AppOptions.playerSpecial = 1;
		AppOptions.bAbilitySet = true;
		LockDownSelection(blockButton, blockSprite);
		Timing.RunCoroutine(Typewriter(blockStr));
		if (!bDemoStarted)
		{
			SetupDemos();
		}
		DoDemo();
		if (!contButton)
		{
			contButtonIn.Play();
			contButton = true;
		}
	}

	/// <summary>
	/// Bolt is ability 2, the same number TweenUp falls back to when nothing is saved.
	/// </summary>
	public void OnBoltHit()
	{
		gm.events.ContinueAvailable(ActiveMenu.Ability);
		if (!skipSound)
			MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		skipSound = false;
		SPrefs.SetInt("DefaultAbility", 2);
		AppOptions.playerSpecial = 2;
		AppOptions.bAbilitySet = true;
		LockDownSelection(boltButton, boltSprite);
		DLog.Log("Typing bolt str2: " + boltStr);
		Timing.RunCoroutine(Typewriter(boltStr));
		DLog.Log("bDemoStarted? " + bDemoStarted);
		if (!bDemoStarted)
		{
			SetupDemos();
		}
		DoDemo();
		if (!contButton)
		{
			contButtonIn.Play();
			contButton = true;
		}
	}

	/// <summary>
	/// Bomb is 4, although it comes third in the pop-in order.
	/// </summary>
	public void OnBombHit()
	{
		gm.events.ContinueAvailable(ActiveMenu.Ability);
		DLog.Log("Bomb button hit");
		if (!skipSound)
			MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		skipSound = false;
		SPrefs.SetInt("DefaultAbility", 4);
		DLog.Log("Setting ability to bomb");
		AppOptions.playerSpecial = 4;
		AppOptions.bAbilitySet = true;
		LockDownSelection(bombButton, bombSprite);
		Timing.RunCoroutine(Typewriter(bombStr));
		if (!bDemoStarted)
		{
			SetupDemos();
		}
		DoDemo();
		if (!contButton)
		{
			contButtonIn.Play();
			contButton = true;
		}
	}

	/// <summary>
	/// Shot is 3.
	/// </summary>
	public void OnShotHit()
	{
		gm.events.ContinueAvailable(ActiveMenu.Ability);
		if (!skipSound)
			MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		skipSound = false;
		SPrefs.SetInt("DefaultAbility", 3);
		AppOptions.playerSpecial = 3;
		AppOptions.bAbilitySet = true;
		LockDownSelection(shotButton, shotSprite);
		Timing.RunCoroutine(Typewriter(shotStr));
		if (!bDemoStarted)
		{
			SetupDemos();
		}
		DoDemo();
		if (!contButton)
		{
			contButtonIn.Play();
			contButton = true;
		}
	}

	/// <summary>
	/// Dash is 5.
	/// </summary>
	public void OnDashHit()
	{
		gm.events.ContinueAvailable(ActiveMenu.Ability);
		if (!skipSound)
			MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		skipSound = false;
		SPrefs.SetInt("DefaultAbility", 5);
		AppOptions.playerSpecial = 5;
		AppOptions.bAbilitySet = true;
		LockDownSelection(dashButton, dashSprite);
		Timing.RunCoroutine(Typewriter(dashStr));
		if (!bDemoStarted)
		{
			SetupDemos();
		}
		DoDemo();
		if (!contButton)
		{
			contButtonIn.Play();
			contButton = true;
		}
	}

	/// <summary>
	/// Teleport is 6.
	/// </summary>
	public void OnTeleportHit()
	{
		gm.events.ContinueAvailable(ActiveMenu.Ability);
		if (!skipSound)
			MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		skipSound = false;
		SPrefs.SetInt("DefaultAbility", 6);
		AppOptions.playerSpecial = 6;
		AppOptions.bAbilitySet = true;
		LockDownSelection(teleportButton, teleportSprite);
		Timing.RunCoroutine(Typewriter(teleStr));
		if (!bDemoStarted)
		{
			SetupDemos();
		}
		DoDemo();
		if (!contButton)
		{
			contButtonIn.Play();
			contButton = true;
		}
	}

	public void StopAll()
	{
		DLog.Log("Stop all coroutines called", Color.magenta);
		Timing.KillCoroutines(this.gameObject.GetInstanceID());
		runCoroutines = false;
	}

	/// <summary>
	/// Without a running demo, this only starts DoDemoCor. With one running, it first kills every
	/// coroutine under this instance ID: the demo, its DoDemoCor loop and any CleanUp, plus
	/// BringIn, TweenUp or SetupDemosCo if they are still running. It then starts a fresh
	/// DoDemoCor.
	/// </summary>
	private void DoDemo()
	{
		DLog.Log("Do demo");
		if (!demoRunning)
		{
			DLog.Log("No demo running");
			Timing.RunCoroutine(DoDemoCor(), this.gameObject.GetInstanceID(), "DoDemoCor");
		}
		else
		{
			DLog.Log("Demo was running so setting changedemo to true");
			DLog.Log("Stop all coroutines called", Color.magenta);
			Timing.KillCoroutines(this.gameObject.GetInstanceID());
			runCoroutines = false;
			demoRunning = false;
			Timing.RunCoroutine(DoDemoCor(), this.gameObject.GetInstanceID(), "DoDemoCor");
		}
	}

	/// <summary>
	/// Waits for demoReady, then checks once a second. Whenever demoRunning is false, it starts the
	/// demo for the current playerSpecial. The loop ends only when changeDemo is true; otherwise it
	/// lasts until the tag is killed.
	/// </summary>
	private IEnumerator<float> DoDemoCor()
	{
		DLog.Log("DoDemoCor started");
		while (!demoReady)
		{
			yield return Timing.WaitForOneFrame;
		}
		DLog.Log("DoDemoCor started");
		while (!changeDemo)
		{
			if (!demoRunning)
			{
				demoRunning = true;
				runCoroutines = true;
				switch (AppOptions.playerSpecial)
				{
					case 1:
						Timing.RunCoroutine(BlockDemo(), this.gameObject.GetInstanceID());
						break;
					case 2:
						Timing.RunCoroutine(BoltDemo(), this.gameObject.GetInstanceID());
						break;
					case 3:
						Timing.RunCoroutine(ShotDemo(), this.gameObject.GetInstanceID());
						break;
						case 4:
						Timing.RunCoroutine(BombDemo(), this.gameObject.GetInstanceID());
						break;
					case 5:
						Timing.RunCoroutine(DashDemo(), this.gameObject.GetInstanceID());
						break;
					case 6:
						Timing.RunCoroutine(TeleportDemo(), this.gameObject.GetInstanceID());
						break;
				}
			}
			yield return Timing.WaitForSeconds(1.0f);
		}
	}

	/// <summary>
	/// Resets the demo state before each demo. It clears the block state, kills the demo enemies
	/// and every DOTween tween in the scene, and walks UIPlayer back to startPos. If UIPlayer is
	/// more than 0.05 units away (2D distance, z ignored), it tweens there over 0.5 s. The whole
	/// step takes 0.5 or 1.0 s.
	/// </summary>
	private IEnumerator<float> CleanUp(Vector3 startPos)
	{
		uibt.dState = demoState.none;
		playerMoving = false;
		raiseShield = false;
		animRunning = false;
		if (sword.hijackBlockButton)
		{
			sword.hijackBlockButton = false;
			sword.gameObject.GetComponent<SpriteRenderer>().enabled = true;
		}
		sword.rotating = true;
		KillDemoEnemies();
		DOTween.KillAll();
		UIPlayer.GetComponent<SpriteRenderer>().DOColor(Color.white, 0.1f);
		sword.gameObject.GetComponent<Renderer>().material.color = Color.white;
		if (Vector2.Distance(startPos, UIPlayer.position) > 0.05f)
		{
			UIPlayer.transform.DOMove(startPos, 0.5f);
			yield return Timing.WaitForSeconds(0.5f);
		}
		yield return Timing.WaitForSeconds(0.5f);
		// Snaps to startPos if the tween was cut short or did not reach the spot.
		if (Vector2.Distance(startPos, UIPlayer.position) > 0.05f)
		{
			UIPlayer.position = startPos;
		}
	}

	/// <summary>
	/// Deals 5 damage to each Enemy-tagged object that has a HealthScript and no IsMenuMonster, the
	/// same filter AbilitiesOut uses.
	/// </summary>
	private void KillDemoEnemies()
	{
		var enemies = GameObject.FindGameObjectsWithTag("Enemy");
		foreach (var enemy in enemies)
		{
			if (enemy.GetComponent<HealthScript>() != null && enemy.GetComponent<IsMenuMonster>() == null)
			{
				enemy.GetComponent<HealthScript>().Damage(5);
			}
		}
	}

	/// <summary>
	/// Spawns one enemy at horizTargets[0] once, at 0.65 scale. Each loop waits until raiseShield
	/// is set, then shows the shield for 0.5 s: the block sound plays, the sword is hidden and
	/// hijackBlockButton is set. raiseShield is cleared first so that each raise is handled once.
	/// </summary>
	private IEnumerator<float> BlockDemo()
	{
		while(!demoReady)
		{
			yield return Timing.WaitForSeconds(0.25f);
			demoReady = true;
		}
		var handle = Timing.RunCoroutine(CleanUp(demoStart.position), this.gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		uibt.dState = demoState.block;
		sword.gameObject.GetComponent<Renderer>().material.color = Color.white;
		var darknutSpawned = false;
		var spawned = transform;
		while (runCoroutines)
		{
			if (!darknutSpawned)
			{
				spawned = PoolBoss.SpawnInPool(uiDarkNut, horizTargets[0].position, Quaternion.identity);
				var bikeAI = spawned.gameObject.GetComponent<BikeAI>();
				spawned.localScale = new Vector3(0.65f, 0.65f, 1f);
				darknutSpawned = true;
				if (!spawnedList.Contains(spawned))
				{
					spawnedList.Add(spawned);
				}
			}
			while (!raiseShield)
			{
				yield return Timing.WaitForOneFrame;
			}
			raiseShield = false;
			uiCharBlockSprite.color = Color.white;
			sword.hijackBlockButton = true;
			MasterAudio.PlaySoundAndForget(pc.soundBlockActivate);
			sword.gameObject.GetComponent<SpriteRenderer>().enabled = false;
			yield return Timing.WaitForSeconds(0.5f);
			sword.hijackBlockButton = false;
			sword.gameObject.GetComponent<SpriteRenderer>().enabled = true;
			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Each loop spawns a slime at a random uiSpawns point, aimed at a random uiSpawnTargets point.
	/// After its waitTime plus 1.5 s, a bolt is fired toward it. The angle is atan2 in degrees plus
	/// pc.angleFix; for a slime straight above, that is 90 + angleFix. Integer Random.Range
	/// excludes its upper bound, so every index is in range, but empty arrays throw.
	/// </summary>
	private IEnumerator<float> BoltDemo()
	{
		DLog.Log("Bolt demo!");
		while (!demoReady)
		{
			DLog.Log("Waiting for demo ready");
			yield return Timing.WaitForSeconds(0.25f);
			demoReady = true;
		}
		var handle = Timing.RunCoroutine(CleanUp(demoStart.position), this.gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		yield return Timing.WaitForSeconds(0.5f);
		while (runCoroutines)
		{
			var spawned = PoolBoss.SpawnInPool(uiSlime, uiSpawns[UnityEngine.Random.Range(0, uiSpawns.Length)].position, Quaternion.identity);
			if (!spawnedList.Contains(spawned))
			{
				spawnedList.Add(spawned);
			}
			var cslime = spawned.gameObject.GetComponent<CinemaSlime>();
			cslime.abilitySlime = true;
			cslime.initialJumpPos = uiSpawnTargets[UnityEngine.Random.Range(0, uiSpawnTargets.Length)].position;
			yield return Timing.WaitForSeconds(cslime.waitTime + 1.5f);
			MasterAudio.PlaySoundAndForget(pc.soundBoltFire);
			var dir = (spawned.position - UIPlayer.position).normalized;
			float angle = Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg + pc.angleFix;
			var bolt = PoolBoss.SpawnInPool(boltPrefab, UIPlayer.transform.position, Quaternion.Euler(0f, 0f, angle));
			bolt.localScale = new Vector3(0.65f, 0.6f, 1f);
			PoolBoss.SpawnInPool(boltFXforUI, bolt.transform.position, bolt.transform.localRotation);
			bolt.gameObject.layer = 12;
			yield return Timing.WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));
			spawnedList.Remove(spawned);
		}
	}

	/// <summary>
	/// OnComplete callback for BombDemo's moves. It clears playerMoving so the demo's wait loops
	/// can go on.
	/// </summary>
	private void MovementBool()
	{
		DLog.Log("MovementBool()", Color.magenta);
		playerMoving = false;
	}

	/// <summary>
	/// Walks the player between abilityTarget3 and abilityTarget2. Each move sends a slime to that
	/// target, raised by the 0.25 offset, and a bomb is dropped at player + bombNudgeAmount 0.5 s
	/// after arrival. The moves are tagged 54–56 so DOTween can address them by id. The move back
	/// to target3 at the end of the loop overlaps with the next slime spawn.
	/// </summary>
	private IEnumerator<float> BombDemo()
	{
		DLog.Log("BombDemo()");
		while (!demoReady)
		{
			yield return Timing.WaitForSeconds(0.25f);
			demoReady = true;
		}
		var spawned = transform;
		CinemaSlime cslime1 = null;
		CinemaSlime cslime2 = null;
		Vector3 offset = new Vector3(0f, 0.25f, 0f);
		var handle = Timing.RunCoroutine(CleanUp(demoStart.position), this.gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		yield return Timing.WaitForSeconds(0.5f);
		playerMoving = true;
		UIPlayer.transform.DOMove(abilityTarget3.position, 0.5f).OnComplete(MovementBool).SetId(54);
		while (runCoroutines)
		{
			spawned = PoolBoss.SpawnInPool(uiSlime, uiSpawns[UnityEngine.Random.Range(0, uiSpawns.Length)].position, Quaternion.identity);
			if (!spawnedList.Contains(spawned))
			{
				spawnedList.Add(spawned);
			}
			if (spawned != null)
			{
			    cslime1 = spawned.gameObject.GetComponent<CinemaSlime>();
			    cslime1.abilitySlime = true;
			    cslime1.initialJumpPos = abilityTarget3.position + offset;
			}
			while (playerMoving)
			{
				yield return Timing.WaitForOneFrame;
			}
			yield return Timing.WaitForSeconds(0.5f);
			MasterAudio.PlaySoundAndForget(pc.soundBombDrop);
			spawned = PoolBoss.SpawnInPool(bombPrefab, UIPlayer.transform.position + bombNudgeAmount, Quaternion.identity);
			spawned.localScale = new Vector3(0.65f, 0.65f, 1f);
			playerMoving = true;
			UIPlayer.transform.DOMove(abilityTarget2.position, 0.8f).OnComplete(MovementBool).SetId(55);
			if (cslime1 != null && spawnedList.Contains(cslime1.transform))
			{
				spawnedList.Remove(cslime1.transform);
			}
			spawned = PoolBoss.SpawnInPool(uiSlime, uiSpawns[UnityEngine.Random.Range(0, uiSpawns.Length)].position, Quaternion.identity);
			if (!spawnedList.Contains(spawned))
			{
				spawnedList.Add(spawned);
			}
			cslime2 = spawned.gameObject.GetComponent<CinemaSlime>();
			cslime2.abilitySlime = true;
			cslime2.initialJumpPos = abilityTarget2.position + offset;
			while (playerMoving)
			{
				yield return Timing.WaitForOneFrame;
			}
			yield return Timing.WaitForSeconds(0.5f);
			MasterAudio.PlaySoundAndForget(pc.soundBombDrop);
			spawned = PoolBoss.SpawnInPool(bombPrefab, UIPlayer.transform.position + bombNudgeAmount, Quaternion.identity);
			spawned.localScale = new Vector3(0.65f, 0.65f, 1f);
			playerMoving = true;
			UIPlayer.transform.DOMove(abilityTarget3.position, 0.8f).OnComplete(MovementBool).SetId(56);
			if (spawnedList.Contains(cslime2.transform))
			{
				spawnedList.Remove(cslime2.transform);
			}
		}
	}

	/// <summary>
	/// Each loop spawns a slime aimed at a random uiSpawnTargets point. After its waitTime plus
	/// 1.25 s, shotTarget is updated to where the slime actually is, and a shot spawns at the
	/// player with no rotation.
	/// </summary>
	private IEnumerator<float> ShotDemo()
	{
		while(!demoReady)
		{
			yield return Timing.WaitForSeconds(0.25f);
			demoReady = true;
		}
		var handle = Timing.RunCoroutine(CleanUp(demoStart.position), this.gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		uibt.dState = demoState.shot;
		var spawned = transform;
		CinemaSlime cslime = null;
		while (runCoroutines)
		{
			spawned = PoolBoss.SpawnInPool(uiSlime, uiSpawns[UnityEngine.Random.Range(0, uiSpawns.Length)].position, Quaternion.identity);
			if (!spawnedList.Contains(spawned))
			{
				spawnedList.Add(spawned);
			}
			cslime = spawned.gameObject.GetComponent<CinemaSlime>();
			cslime.abilitySlime = true;
			shotTarget = uiSpawnTargets[UnityEngine.Random.Range(0, uiSpawnTargets.Length)].position;
			cslime.initialJumpPos = shotTarget;
			yield return Timing.WaitForSeconds(cslime.waitTime + 1.25f);
			shotTarget = cslime.transform.position;
			MasterAudio.PlaySoundAndForget(pc.soundShotFire);
			PoolBoss.SpawnInPool(shotPrefab, UIPlayer.transform.position, Quaternion.identity);
			if (spawnedList.Contains(spawned))
			{
				spawnedList.Remove(spawned);
			}
			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Dashes the player from abilityTarget2 to abilityTarget3 and back, and places an enemy at the
	/// far end of each dash. The sword is put ws.radius from the player toward the target. For a
	/// target straight right, dir (1,0) gives atan2 0, so angle −90 and the sword lands at (x +
	/// radius, y).
	/// </summary>
	private IEnumerator<float> DashDemo()
	{
		while(!demoReady)
		{
			yield return Timing.WaitForSeconds(0.25f);
			demoReady = true;
		}
		var handle = Timing.RunCoroutine(CleanUp(abilityTarget2.position), this.gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		uibt.dState = demoState.dash;
		var sr = UIPlayer.GetComponent<SpriteRenderer>();
		var UIweapon = sword.gameObject;
		WeaponStats ws = UIweapon.GetComponent<WeaponStats>();
		Vector3 dir = new Vector3(0, 0, 0);
		float angle = 0f;
		Vector3 newPos = new Vector3(0, 0, 0);
		var spawned = PoolBoss.SpawnInPool(uiDumbNut, abilityTarget3.position, Quaternion.identity);
		spawned.GetComponent<BikeAI>().anim.SetInteger("Direction", 2);
		if (!spawnedList.Contains(spawned))
		{
			spawnedList.Add(spawned);
		}
		DLog.Log("DDemo: Running dash demo");
		while (runCoroutines)
		{
			DLog.Log("DDemo: Coroutine started");
			yield return Timing.WaitForSeconds(1.0f);
			sword.rotating = false;
			sr.sprite = right;

			dir = (abilityTarget3.position - UIPlayer.position).normalized;
			angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
			newPos = new Vector3(UIPlayer.position.x - ws.radius * Mathf.Sin(angle * Mathf.Deg2Rad), UIPlayer.position.y + ws.radius * Mathf.Cos(angle * Mathf.Deg2Rad), UIPlayer.position.z);
			UIweapon.transform.position = newPos;
			UIweapon.transform.localEulerAngles = new Vector3(0, 0, angle);
			MasterAudio.PlaySoundAndForget(pc.soundDash);
			iTween.MoveTo(UIPlayer.gameObject, iTween.Hash("position", abilityTarget3.position, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine));
			var dfx = PoolBoss.SpawnInPool(dashFXforUI, UIPlayer.transform.position, Quaternion.Euler(0f, 0f, angle));
			dfx.parent = UIPlayer.transform;
			yield return Timing.WaitForSeconds(0.5f);
			sword.rotating = true;
			spawnedList.Remove(spawned);
			spawned = PoolBoss.SpawnInPool(uiDumbNut, abilityTarget2.position, Quaternion.identity);
			spawned.GetComponent<BikeAI>().anim.SetInteger("Direction", 4);
			if (!spawnedList.Contains(spawned))
			{
				spawnedList.Add(spawned);
			}
			yield return Timing.WaitForSeconds(1.5f);
			sword.rotating = false;
			sr.sprite = left;

			dir = (abilityTarget2.position - UIPlayer.position).normalized;
			angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
			newPos = new Vector3(UIPlayer.position.x - ws.radius * Mathf.Sin(angle * Mathf.Deg2Rad), UIPlayer.position.y + ws.radius * Mathf.Cos(angle * Mathf.Deg2Rad), UIPlayer.position.z);
			UIweapon.transform.position = newPos;
			UIweapon.transform.localEulerAngles = new Vector3(0, 0, angle);
			MasterAudio.PlaySoundAndForget(pc.soundDash);
			iTween.MoveTo(UIPlayer.gameObject, iTween.Hash("position", abilityTarget2.position, "time", 0.5f, "easetype", iTween.EaseType.easeInOutSine));
			// Clears the previous dash effect's particle children before a new one is spawned, so
			// two trails are not shown at once.
			foreach (Transform child in dfx)
			{
				child.GetComponent<ParticleSystem>().Clear();
			}
			dfx = PoolBoss.SpawnInPool(dashFXforUI, UIPlayer.transform.position, Quaternion.Euler(0f, 0f, angle));
			dfx.parent = UIPlayer.transform;
			yield return Timing.WaitForSeconds(0.5f);
			sword.rotating = true;
			spawnedList.Remove(spawned);
			spawned = PoolBoss.SpawnInPool(uiDumbNut, abilityTarget3.position, Quaternion.identity);
			spawned.GetComponent<BikeAI>().anim.SetInteger("Direction", 2);
			if (!spawnedList.Contains(spawned))
			{
				spawnedList.Add(spawned);
			}
			yield return Timing.WaitForSeconds(0.5f);
			foreach (Transform child in dfx)
			{
				child.GetComponent<ParticleSystem>().Clear();
			}
			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Teleports the player between abilityTarget3 and abilityTarget2, damaging the enemy at the
	/// destination and respawning one at the other target. i alternates, so the first pass goes to
	/// target3 and respawns at target2 with Direction 4; the next pass reverses this with Direction
	/// 2. One cycle takes about 2.5 s plus a frame.
	/// </summary>
	private IEnumerator<float> TeleportDemo()
	{
		while(!demoReady)
		{
			yield return Timing.WaitForSeconds(0.25f);
			demoReady = true;
		}
		var handle = Timing.RunCoroutine(CleanUp(abilityTarget2.position), this.gameObject.GetInstanceID());
		yield return Timing.WaitUntilDone(handle);
		var i = 0;
		var uiPlayerSR = UIPlayer.gameObject.GetComponent<SpriteRenderer>();
		Vector2 portTarget = Vector2.zero;
		Vector3 enemyTarget = Vector3.zero;
		var spawned = PoolBoss.SpawnInPool(uiDumbNut, abilityTarget3.position, Quaternion.identity);
		spawned.GetComponent<BikeAI>().anim.SetInteger("Direction", 2);
		var hs = spawned.gameObject.GetComponent<HealthScript>();
		if (!spawnedList.Contains(spawned))
		{
			spawnedList.Add(spawned);
		}
		yield return Timing.WaitForSeconds(1.0f);
		while (runCoroutines)
		{
			if (i == 0)
			{
				i++;
				portTarget = abilityTarget3.position;
				enemyTarget = abilityTarget2.position;
			}
			else
			{
				i--;
				portTarget = abilityTarget2.position;
				enemyTarget = abilityTarget3.position;
			}
			MasterAudio.PlaySoundAndForget(pc.soundTeleportOut);
			PoolBoss.SpawnInPool(teleportFX, UIPlayer.transform.position, Quaternion.identity);
			PoolBoss.SpawnInPool(teleportFX2, UIPlayer.transform.position + teleNudgeAmount, Quaternion.identity);
			uiPlayerSR.DOColor(Color.black, 0.5f);
			yield return Timing.WaitForSeconds(0.5f);
			uiPlayerSR.DOColor(Color.clear, 0.5f);
			hs.Damage(5);
			if (spawnedList.Contains(spawned))
			{
				spawnedList.Remove(spawned);
			}
			UIPlayer.transform.position = portTarget;
			MasterAudio.PlaySoundAndForget(pc.soundTeleportIn);
			PoolBoss.SpawnInPool(teleportFX, UIPlayer.transform.position, Quaternion.identity);
			PoolBoss.SpawnInPool(teleportFX2, UIPlayer.transform.position + teleNudgeAmount, Quaternion.identity);
			uiPlayerSR.DOColor(Color.white, 0.5f);
			yield return Timing.WaitForSeconds(0.5f);
			spawned = PoolBoss.SpawnInPool(uiDumbNut, enemyTarget, Quaternion.identity);
			if (i == 0)
			{
				spawned.GetComponent<BikeAI>().anim.SetInteger("Direction", 2);
			}
			else
			{
				spawned.GetComponent<BikeAI>().anim.SetInteger("Direction", 4);
			}
			if (!spawnedList.Contains(spawned))
			{
				spawnedList.Add(spawned);
			}
			hs = spawned.gameObject.GetComponent<HealthScript>();
			yield return Timing.WaitForSeconds(1.5f);
			yield return Timing.WaitForOneFrame;
		}
	}

	/// <summary>
	/// Tap handlers for the locked overlays. They lock the back and forward buttons, then open the
	/// unlock panel with their own codes: teleport 1, shot 2, dash 3, block 4, bomb 5. These do not
	/// match the DefaultAbility numbering.
	/// </summary>
	public void DisabledTeleport()
	{
		backButton.IsInteractive = false;
		fwdButton.IsInteractive = false;
		backButton.Invalidate();
		fwdButton.Invalidate();
		selectedAbility = AbilitySelection.Teleport;
		UnlockMenuIn(1);
	}

	public void DisabledShot()
	{
		backButton.IsInteractive = false;
		fwdButton.IsInteractive = false;
		backButton.Invalidate();
		fwdButton.Invalidate();
		selectedAbility = AbilitySelection.Shot;
		UnlockMenuIn(2);
	}

	public void DisabledDash()
	{
		backButton.IsInteractive = false;
		fwdButton.IsInteractive = false;
		backButton.Invalidate();
		fwdButton.Invalidate();
		DLog.Log("Disabled dash hit");
		selectedAbility = AbilitySelection.Dash;
		UnlockMenuIn(3);
	}

	public void DisabledBlock()
	{
		backButton.IsInteractive = false;
		fwdButton.IsInteractive = false;
		backButton.Invalidate();
		fwdButton.Invalidate();
		selectedAbility = AbilitySelection.Block;
		UnlockMenuIn(4);
	}

	public void DisabledBomb()
	{
		backButton.IsInteractive = false;
		fwdButton.IsInteractive = false;
		backButton.Invalidate();
		fwdButton.Invalidate();
		DLog.Log("Disabled bomb hit");
		selectedAbility = AbilitySelection.Bomb;
		UnlockMenuIn(5);
	}

	/// <summary>
	/// Opens the unlock/buy panel for code i. It stops the demo and every tagged coroutine, hides
	/// the character, and layers unlockSprite just above hudRoot and the full-screen cover just
	/// below it. With controls == 1, input stays ignored until UnlockInDone.
	/// </summary>
	private void UnlockMenuIn(int i)
	{        
		if (AppOptions.controls == 1)
		{
			InControlInputAdapter.ignoreInput = true;
		}
		if (!topRightIn)
		{
			hud.gameObject.SetActive(true);
			topRightIn = true;
			hud.TopRightIn();
		}
		if (UICharIntro.activeSelf)
		{
			UICharIntro.SetActive(false);
		}
		KillDemoEnemies();
		demoRunning = false;
		textStrings.TryGetValue(3611, out retrievedText);
		unlockMan.unlockLabel1.Text = retrievedText;
		textStrings.TryGetValue(3620, out retrievedText);
		unlockMan.unlockLabel2.Text = retrievedText;
		textStrings.TryGetValue(1960, out retrievedText);
		unlockMan.returnLabel.Text = retrievedText;
		unlockSprite.ZOrder = hudRoot.ZOrder + 1;
		unlockMenuZorder = unlockSprite.ZOrder;
		store.abilityUnlocks = true;
		unlockUp = true;
		unlockMan.abilityRewardSection.IsVisible = false;
		unlockMan.abilityBuySection.IsVisible = true;
		unlockMan.abilityBuySection.Opacity = 1f;
		fullCover.gameObject.SetActive(true);
		fullCover.IsVisible = true;
		fullCover.IsInteractive = true;
		fullCover.ZOrder = hudRoot.ZOrder - 1;
		fullCoverScript.inTween.Play();
		DLog.Log("Stop all coroutines called", Color.magenta);
		Timing.KillCoroutines(this.gameObject.GetInstanceID());
		runCoroutines = false;
		bDemoStarted = false;
		UIPlayer.position = initialPlacement.position;
		DisableRendering();
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		launchCoinStore = true;
		// Teleport gets its own exit button and menu state, and every other code gets the common
		// one. The switch below calls UpdateMenuState again with AbilityUnlock and the overlay, so
		// that call is the last state set.
		if (i == 1)
		{
			MenuState.UpdateMenuState(ActiveMenu.TeleUnlock);
			textStrings.TryGetValue(2390, out retrievedText);
			unlockExitBtn.IsVisible = false;
			unlockExitBtn.IsInteractive = false;
			unlockTeleExitBtn.IsVisible = true;
			unlockTeleExitBtn.IsInteractive = true;
		}
		else
		{
			MenuState.UpdateMenuState(ActiveMenu.AbilityUnlock);
			textStrings.TryGetValue(1026, out retrievedText);
			unlockExitBtn.IsVisible = true;
			unlockExitBtn.IsInteractive = true;
			unlockTeleExitBtn.IsVisible = false;
			unlockTeleExitBtn.IsInteractive = false;
		}
		unlockLabel.Text = retrievedText;
		textStrings.TryGetValue(6410, out retrievedText);
		unlockQuestionLabel.Text = retrievedText;
		unlockLabel2.Text = retrievedText;
		// The price shown is skipPrices at the quest's questLevel. For example, a questLevel of 2
		// shows skipPrices[2]. Teleport shows the side buy button with the premium button; the
		// others use the centred buy button only. A code outside 1–5 matches no case, so price,
		// icon and name keep the last values.
		var question = 0;
		switch (i)
		{
			case 1:
				MenuState.UpdateMenuState(ActiveMenu.AbilityUnlock, teleportDisabled);
				question = Array.IndexOf(unlockMan.rewardStorageKeys, "TeleUnlock");
				DLog.Log("Index: " + question);
				DLog.Log("unlockman quest level: " + unlockMan.questArray[question].questLevel);
				DLog.Log("Unlock man quest price: " + unlockMan.skipPrices[unlockMan.questArray[question].questLevel]);
				buyButtonPrice.Text = unlockMan.skipPrices[unlockMan.questArray[question].questLevel].ToString();
				abilityUnlockSprite.SpriteName = "gui_skills_40x44_0000";
				textStrings.TryGetValue(1490, out retrievedText);
				abilityNameLabel.Text = retrievedText;
				premiumBtnSprite.IsVisible = true;
				buyButton.IsVisible = true;
				buyButtonCenter.IsVisible = false;
				break;
			case 2:
				MenuState.UpdateMenuState(ActiveMenu.AbilityUnlock, shotDisabled);
				question = Array.IndexOf(unlockMan.rewardStorageKeys, "ShotUnlock");
				buyButtonCenterPrice.Text = unlockMan.skipPrices[unlockMan.questArray[question].questLevel].ToString();
				abilityUnlockSprite.SpriteName = "gui_skills_40x44_0002";
				textStrings.TryGetValue(1430, out retrievedText);
				abilityNameLabel.Text = retrievedText;
				premiumBtnSprite.IsVisible = false;
				buyButton.IsVisible = false;
				buyButtonCenter.IsVisible = true;
				break;
			case 3:
				MenuState.UpdateMenuState(ActiveMenu.AbilityUnlock, dashDisabled);
				question = Array.IndexOf(unlockMan.rewardStorageKeys, "DashUnlock");
				buyButtonCenterPrice.Text = unlockMan.skipPrices[unlockMan.questArray[question].questLevel].ToString();
				abilityUnlockSprite.SpriteName = "gui_skills_40x44_0003";
				textStrings.TryGetValue(1470, out retrievedText);
				abilityNameLabel.Text = retrievedText;
				premiumBtnSprite.IsVisible = false;
				buyButton.IsVisible = false;
				buyButtonCenter.IsVisible = true;
				break;
			case 4:
				MenuState.UpdateMenuState(ActiveMenu.AbilityUnlock, blockDisabled);
				question = Array.IndexOf(unlockMan.rewardStorageKeys, "BlockUnlock");
				buyButtonCenterPrice.Text = unlockMan.skipPrices[unlockMan.questArray[question].questLevel].ToString();
				abilityUnlockSprite.SpriteName = "gui_skills_40x44_0004";
				textStrings.TryGetValue(1390, out retrievedText);
				abilityNameLabel.Text = retrievedText;
				premiumBtnSprite.IsVisible = false;
				buyButton.IsVisible = false;
				buyButtonCenter.IsVisible = true;
				break;
			case 5:
				MenuState.UpdateMenuState(ActiveMenu.AbilityUnlock, bombDisabled);
				question = Array.IndexOf(unlockMan.rewardStorageKeys, "BombUnlock");
				buyButtonCenterPrice.Text = unlockMan.skipPrices[unlockMan.questArray[question].questLevel].ToString();
				abilityUnlockSprite.SpriteName = "gui_skills_40x44_0005";
				textStrings.TryGetValue(1410, out retrievedText);
				abilityNameLabel.Text = retrievedText;
				premiumBtnSprite.IsVisible = false;
				buyButton.IsVisible = false;
				buyButtonCenter.IsVisible = true;
				break;
		}
		unlockSprite.gameObject.SetActive(true);
		unlockSprite.IsVisible = true;
		unlockIn.Play();
	}

	/// <summary>
	/// Enables controller input again when controls == 1. The HUD, character and enemy steps repeat
	/// those of UnlockMenuIn and change nothing on a second run.
	/// </summary>
	public void UnlockInDone()
	{
		if (AppOptions.controls == 1)
		{
			mmScript.events.ReadyButtons(ActiveMenu.AbilityUnlock);
			InControlInputAdapter.ignoreInput = false;
		}
		if (!topRightIn)
		{
			hud.gameObject.SetActive(true);
			topRightIn = true;
			hud.TopRightIn();
		}
		if (UICharIntro.activeSelf)
		{
			UICharIntro.SetActive(false);
		}
		KillDemoEnemies();
		demoRunning = false;
	}

	/// <summary>
	/// Opens the gold store. calledFromTeleportUnlock later makes DismissUnlock skip the back sound
	/// and makes Dismiss skip the demo restart.
	/// </summary>
	public void PremiumTeleportButton()
	{
		gs.calledFromTeleportUnlock = true;
		gs.calledFromMain = true;
		gs.StoreEnable();
	}

	public void DismissUnlock()
	{
		runCoroutines = true;
		store.abilityUnlocks = false;
		MenuState.UpdateMenuState(ActiveMenu.Ability);
		DLog.Log("Unlock menu zorder: " + unlockSprite.ZOrder);
		if (!gs.calledFromTeleportUnlock)
		{
		MasterAudio.PlaySoundAndForget(sounds.soundMenuBack);
		}
		Timing.RunCoroutine(Dismiss(), this.gameObject.GetInstanceID());
	}

	/// <summary>
	/// Closes the unlock panel. It slides the HUD top-right out, sets purchaseOut so RegisterQuests
	/// and SetupDemosCo can pick up a bought ability, and refreshes the buttons. After charWaitTime
	/// it restores navigation and the panel's z-order, and restarts the demo unless the panel came
	/// from the teleport store path.
	/// </summary>
	private IEnumerator<float> Dismiss()
	{
		if (topRightIn)
		{
			hud.gameObject.SetActive(true);
			topRightIn = false;
			Timing.RunCoroutine(hud.TopRightVis(), this.gameObject.GetInstanceID());
		}
		gs.calledFromMain = false;
		purchaseOut = true;
		RegisterQuests();
		store.abilityUnlocks = false;
		DLog.Log("Unlock menu zorder: " + unlockSprite.ZOrder);
		DLog.Log("Ability unlock menu state before cover out: " + MenuState.mState);
		fullCover.IsInteractive = false;
		fullCoverScript.outTween.Play();
		unlockOut.Play();
		unlockSprite.IsInteractive = false;
			yield return Timing.WaitForSeconds(charWaitTime);
			backButton.IsInteractive = true;
			fwdButton.IsInteractive = true;
			backButton.Invalidate();
			fwdButton.Invalidate();
		DLog.Log("Unlock menu zorder: " + unlockSprite.ZOrder);
		unlockSprite.ZOrder = 26;
		unlockSprite.IsVisible = false;
		unlockSprite.gameObject.SetActive(false);
		if (!gs.calledFromTeleportUnlock)
		{
		SetupDemos();
		}
	}

	public void CoverTweenOutDone()
	{
	}

	/// <summary>
	/// After premium is granted, shows teleport as unlocked if the ability menu is current, and
	/// closes the unlock panel if it is visible.
	/// </summary>
	public void BoughtPremium()
	{
		DLog.Log("Reward premium function called", Color.yellow);
		unlockMan.RewardPremium();
		if (mmScript.mmState == mainMenuState.ability)
		{
			teleportDisabled.IsVisible = false;
			teleportButton.IsVisible = true;
			if (unlockSprite.IsVisible)
			{
				DismissUnlock();
			}
		}
	}

	/// <summary>
	/// Puts UIPlayer at demoStart and shows its renderers and shadow, without the intro reveal.
	/// </summary>
	public void MoveUICharacter()
	{
		DLog.Log("MoveUICharacter and is unlockUp? " + unlockUp, Color.cyan);
		UIPlayer.position = demoStart.position;
		EnableRendering();
	}

	/// <summary>
	/// Ends any block-demo shield state first, so the sword renderer is on again. Then it turns off
	/// every cached renderer and the shadow.
	/// </summary>
	public void DisableRendering()
	{
		if (sword.hijackBlockButton)
		{
			sword.hijackBlockButton = false;
			sword.gameObject.GetComponent<SpriteRenderer>().enabled = true;
		}
		DLog.Log("DisableRendering", Color.cyan);
		foreach (var sr in srs)
		{
			sr.GetComponent<SpriteRenderer>().enabled = false;
		}
		introShadow.GetComponent<SpriteRenderer>().enabled = false;
	}

	/// <summary>
	/// Skips any renderer whose GameObject is named exactly "BlockSprite", which keeps its current
	/// state. The colour reset to opaque white undoes the teleport demo's black and clear fades.
	/// </summary>
	private void EnableRendering()
	{
		foreach (var sr in srs)
		{
			if (sr.gameObject.name != "BlockSprite")
			{
				sr.GetComponent<SpriteRenderer>().enabled = true;
				sr.color = new Color(1f, 1f, 1f, 1f);
			}
		}
		introShadow.GetComponent<SpriteRenderer>().enabled = true;
	}

	/// <summary>
	/// Hides the tween sprites, scroll bar, knight portraits and dark background; the buttons and
	/// overlays are left as they are.
	/// </summary>
	public void ClearMenuRendering()
	{
		blockSprite.IsVisible = false;
		boltSprite.IsVisible = false;
		bombSprite.IsVisible = false;
		shotSprite.IsVisible = false;
		dashSprite.IsVisible = false;
		teleportSprite.IsVisible = false;
		scrollBar.IsVisible = false;
		femaleKnight.IsVisible = false;
		maleKnight.IsVisible = false;
		darkBackground.IsVisible = false;
	}

	/// <summary>
	/// For each lockable ability (bolt has none), an unlocked flag or cheat hides the overlay and
	/// shows the button. The button is not shown while the tween sprite is visible, because that
	/// sprite marks the current selection. On return from a purchase, boughtAbilityID, numbered
	/// like playerSpecial, selects that ability.
	/// </summary>
	public void RegisterQuests(bool cheat = false)
	{
		if (unlockMan.localUnlocks[unlockMan.GetQuestIndex("BlockUnlock")] || cheat)
		{
			blockDisabled.IsVisible = false;
			blockDisabled.IsInteractive = false;
			if (!blockSprite.IsVisible)
			{
				blockButton.IsVisible = true;
				blockButton.IsInteractive = true;
			}
			if (purchaseOut && boughtAbilityID == 1)
			{
				LockDownSelection(blockButton, blockSprite);
			}
		}
		if (unlockMan.localUnlocks[unlockMan.GetQuestIndex("BombUnlock")] || cheat)
		{
			bombDisabled.IsVisible = false;
			bombDisabled.IsInteractive = false;
			if (!bombSprite.IsVisible)
			{
				bombButton.IsVisible = true;
				bombButton.IsInteractive = true;
			}
			if (purchaseOut && boughtAbilityID == 4)
			{
				LockDownSelection(bombButton, bombSprite);
			}
		}
		if (unlockMan.localUnlocks[unlockMan.GetQuestIndex("ShotUnlock")] || cheat)
		{
			shotDisabled.IsVisible = false;
			shotDisabled.IsInteractive = false;
			if (!shotSprite.IsVisible)
			{
				shotButton.IsVisible = true;
				shotButton.IsInteractive = true;
			}
			if (purchaseOut && boughtAbilityID == 3)
			{
				LockDownSelection(shotButton, shotSprite);
			}
		}
		if (unlockMan.localUnlocks[unlockMan.GetQuestIndex("DashUnlock")] || cheat)
		{
			dashDisabled.IsVisible = false;
			dashDisabled.IsInteractive = false;
			if (!dashSprite.IsVisible)
			{
				dashButton.IsVisible = true;
				dashButton.IsInteractive = true;
			}
			if (purchaseOut && boughtAbilityID == 5)
			{
				LockDownSelection(dashButton, dashSprite);
			}
		}
		if (unlockMan.localUnlocks[unlockMan.GetQuestIndex("TeleUnlock")] || cheat)
		{
			teleportDisabled.IsVisible = false;
			teleportDisabled.IsInteractive = false;
			if (!teleportSprite.IsVisible)
			{
				teleportButton.IsVisible = true;
				teleportButton.IsInteractive = true;
			}
			if (purchaseOut && boughtAbilityID == 6)
			{
				LockDownSelection(teleportButton, teleportSprite);
			}
		}
		// Cleared so a later call does not select the bought ability again.
		boughtAbilityID = 0;
	}

	/// <summary>
	/// Switches the buttons and their overlays together; bolt has no overlay.
	/// </summary>
	public void AnimationInteractiveSwitch(bool result)
	{
		DLog.Log("Are buttons interactive?: " + result);
		teleportDisabled.IsInteractive = result;
		teleportButton.IsInteractive = result;
		shotButton.IsInteractive = result;
		shotDisabled.IsInteractive = result;
		dashButton.IsInteractive = result;
		dashDisabled.IsInteractive = result;
		bombButton.IsInteractive = result;
		bombDisabled.IsInteractive = result;
		boltButton.IsInteractive = result;
		blockDisabled.IsInteractive = result;
		blockButton.IsInteractive = result;
	}

	/// <summary>
	/// The first tap in the skippable window only counts; the second skips. Trace: touchCount 0
	/// gives count 1; the next tap sets skipQuests, closes the window and resets the count to 0.
	/// </summary>
	public void DetectTouch()
	{
		DLog.Log("Detected score touch && touchcount: " + touchCount);
		if (skippable && touchCount > 0)
		{
			DLog.Log("Stopping sequence");
			skipQuests = true;
			skippable = false;
			touchCount = 0;
		}
		if (skippable)
		{
			touchCount++;
		}
	}

	public bool waitingForAd;
	private bool topRightIn = false;
	internal bool purchaseOut;
	public bool changeDemo = false;
	private bool animRunning = false;
	internal int boughtAbilityID;
	/// <summary>
	/// Set outside this code; it ends both waits in GameplayWithUnlocks, which clears it
	/// afterwards.
	/// </summary>
	internal bool skipQuestPresentation;
	public Transform introShadow;
	private Vector2 shadowScale;
	public Vector3 introShadowScale;
	public Vector3 shadowOffset;
	public Transform uiSlime;
	public Transform uiDarkNut;
	public Transform uiDumbNut;
	/// <summary>
	/// uiSpawns and uiSpawnTargets are indexed with Random.Range(0, Length), so an empty array
	/// throws in the demos.
	/// </summary>
	public Transform[] uiSpawns;
	public Transform[] uiSpawnTargets;
	public Transform[] horizTargets;
	/// <summary>
	/// Created again in Awake, so any list assigned in the inspector is replaced. Demos add each
	/// spawned enemy and remove it once it has been handled.
	/// </summary>
	public List<Transform> spawnedList;
	string boltStr;
	string blockStr;
	string bombStr;
	string shotStr;
	string dashStr;
	string teleStr;
	/// <summary>
	/// BlockDemo waits for this and clears it; the code here never sets it true.
	/// </summary>
	public bool raiseShield = false;
	private bool playerMoving = false;
	public UIBlockTrigger uibt;
	public dfSprite textBanner;
	public dfTweenFloat bannerIn;
	public dfTweenFloat bannerOut;
	/// <summary>
	/// One-shot flag set by TweenUp and consumed by the next On*Hit call.
	/// </summary>
	bool skipSound;
	GoldStoreScript gs;
	string abilityName;
	bool typeName;
	int x;
	float curTime;
	public float waitTime;
	bool abilitiesIn;
	float touchTime;
	bool unlocksCheated;
	internal bool movingMenu;
	/// <summary>
	/// Types the name into skillNameLabel one character every 0.01 s. It is started without the
	/// instance-ID tag, so tag kills leave it running. A null name, for example from a missing
	/// dictionary key, throws when it is enumerated.
	/// </summary>
	IEnumerator<float> Typewriter (string name)
	{
		abilityName = name;
		skillNameLabel.Text = string.Empty;
		x = 0;
		curTime = 0;
		typeName = true;
		var fastString = new FastString(32);
		fastString.Set(string.Empty);
		foreach (var letter in name)
		{
			fastString.Append(letter.ToString());
			skillNameLabel.Text = fastString.ToString();
			yield return Timing.WaitForSeconds(0.01f);
		}
		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Turns off skillInputBlocker so the skill buttons accept input.
	/// </summary>
	public void ButtonsInteractive()
	{
		DLog.Log("Buttons are interactive!", Color.cyan);
		skillInputBlocker.enabled = false;
	}

	/// <summary>
	/// Turns on skillInputBlocker so the skill buttons stop taking input.
	/// </summary>
	public void ButtonsNonInteractive()
	{
		skillInputBlocker.enabled = true;
		DLog.Log("Buttons are NOT interactive!", Color.cyan);
	}

	public float gameplayScaleAdjust = 0.66f;
    /// <summary>
    /// Ease used for the drop-in character's move in GameplayWithUnlocks.
    /// </summary>
    public DG.Tweening.Ease tweenEase;

    Dictionary<int, string> textStrings;
	/// <summary>
	/// Shared scratch value for every TryGetValue call; each lookup overwrites it, and a missing
	/// key leaves it null.
	/// </summary>
	string retrievedText;
}
