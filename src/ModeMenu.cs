/*
 * Drives the main menu's mode-selection screen, where the player picks Campaign, Endless or
 * Advanced. Start and GameReset read unlock flags from UnlockManager to choose coloured or
 * black-and-white sprite sets. ModeSelectIn and then ModeSelectIn2 bring the screen in and restore
 * the choice saved in SPrefs "DefaultMode", and the three Pressed handlers swap which mode
 * background is tweened in, tracked by bgState. Pressing a locked mode starts a coroutine that
 * opens an unlock window after waitForLocked seconds; PurchaseOut and UnlockTweensDone close it,
 * and AdvancedBought or EndlessBought mark the mode unlocked. ModeMenuOut and then ModeSelectOut2
 * leave toward character select or the main menu depending on moveToControls, and the contButton
 * flag keeps the continue button from being shown or hidden twice in a row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class ModeMenu : MonoBehaviour {

    //External references
    public dfTweenVector3 scrollbarIn, scrollBarOut, btnBackTweenOut;

    //No access dots
    public dfTweenFloat endlessIn, endlessOut, campaignIn, campaignOut, advancedIn, advancedOut;
    public dfTweenFloat unlockIn, unlockOut, unlockCovIn, unlockCovOut;

    public dfButton btnAdvanced, btnEndless, btnCampaign, btnBack, btnFwd, unlockBuyBtn;
    public dfSprite btnAdvanSprite, btnEndSprite, btnCampSprite, unlockCov;
    public dfSprite mainBackground, endlessBackground, campaignBackground, advancedBackground;

    public dfLabel chooseLabel, modeLabel, campLabel, endlessLabel, advancedLabel, lockedLabel, endLockedLabel;

    public dfLabel buyHeaderLabel, unlockButtonLabel;

    public dfSprite rootSprite;

    public dfSprite scrollbar, unlockRoot;

    //Strings for normal mode sprite swaps
    public string strAdvUnlockDown, strAdvUnlockUp, strAdvUnlockFocus;

    public string strEndUnlockDown, strEndUnlockFocus, strEndUnlockUp;

    //Strings for sprite changing on unlock
    public string endlessBW, endlessCol, advancedBW, advancedCol;

    //Sprite swaps for buttons when locked 
    public string strAdvLockDown, strAdvLockUp, strAdvLockFocus;

    public string strEndLockDown, strEndLockUp, strEndLockFocus;

    /// <summary>
    /// Seconds the locked-mode coroutines wait after a locked mode is pressed before the unlock
    /// window appears.
    /// </summary>
    public float waitForLocked = 1.0f;

    //Scripts
    public MainMenuScript mmScript;
    public MainMenuSounds mmSounds;
    public StoreScript store;
    public StoreSounds storeSounds;
    public HUDIntro hud;
    public LogoRotateTweens mainMenu;
    public CharSelectMenu charMenu;
    public UnlockManager unlockMan;
    /// <summary>
    /// True while the continue button is shown; each path checks it before calling ContButtonIn or
    /// ContButtonOut, so each tween and ContinueAvailable event fires once per change.
    /// </summary>
    private bool contButton;
    public dfTweenVector3 contButtonIn, contButtonOut;
    public GenericButtonPositions menuButtons;

    /// <summary>
    /// Found by the "MMRoot" tag in Start and GameReset; PurchaseOut plays its back sound, so Start
    /// must have run first.
    /// </summary>
    MainMenuSounds sounds;

    //Use to decide going fwd or back
    public bool moveToControls, movingBack;
	/// <summary>
	/// Set to 0 on start and reset, 1 for campaign, 2 for endless, 3 for advanced; read here only
	/// in log output.
	/// </summary>
	int chosenMode;
    /// <summary>
    /// When cheatAdvancedUnlock is set, Start and GameReset take the unlocked branch for both
    /// Advanced and Endless, whatever UnlockManager stores.
    /// </summary>
    public bool cheatAdvancedUnlock, cheatEndlessUnlock;

    bool advancedBackIn;
    /// <summary>
    /// The Pressed handlers branch on these flags; Start and GameReset set them from UnlockManager,
    /// and the Bought methods turn them true.
    /// </summary>
    internal bool advancedUnlocked;
    internal bool endlessUnlocked;

    /// <summary>
    /// This numbering differs from AppOptions.mode, where 1 is endless, 2 campaign and 3 advanced,
    /// so the two values must not be cast into each other.
    /// </summary>
    public enum Background { Advanced = 1, Endless = 2, Campaign = 3 }
	/// <summary>
	/// Names the mode background currently tweened in; the Pressed handlers play this one's out
	/// tween and the new one's in tween, and skip the in tween when it is already current.
	/// </summary>
	public Background bgState;
    /// <summary>
    /// True while the HUD top-right panel has been brought in for a locked-mode prompt; PurchaseOut
    /// clears it and restores the HUD.
    /// </summary>
    bool topRightIn;

    public dfSprite modeBtnRoot;

    /// <summary>
    /// Filled in Start from modeBtnRoot's scene position: the in tween ends there and the out tween
    /// starts there, and the other end of each is offset by half the screen height.
    /// </summary>
    public dfTweenVector3 modeBtnsIn;
    public dfTweenVector3 modeBtnsOut;

    /// <summary>
    /// Text table taken from the "Dict" object; retrievedText is the shared out target for every
    /// lookup in GetStrings.
    /// </summary>
    Dictionary<int, string> textStrings;
    string retrievedText;

    /// <summary>
    /// Loads the label text, sets each mode button to its unlocked or locked sprite set, hides the
    /// mode controls until ModeSelectIn, and computes the mode button tweens.
    /// </summary>
    void Start()
    {        
        advancedBackIn = false;

        chosenMode = 0;

        GetStrings();

       
        //Mode unlock button swap stuff
        int i = System.Array.IndexOf(unlockMan.rewardStorageKeys, "AdvancedUnlock");
        DLog.Log("Is advanced unlocked: " + unlockMan.localUnlocks[i]);
        DLog.Log("Are we cheating the unlock " + cheatEndlessUnlock);
        // Unlocked gives the coloured background and unlock sprites; the selected-state sprite
        // takes the pressed image so it looks held down.
        if (unlockMan.localUnlocks[i] || cheatAdvancedUnlock)
        {
            advancedBackground.SpriteName = advancedCol;
			btnAdvanced.BackgroundSprite = strAdvUnlockUp;
			btnAdvanced.PressedSprite = strAdvUnlockDown;
			btnAdvanced.FocusSprite = strAdvUnlockFocus;

            btnAdvanSprite.SpriteName = strAdvUnlockDown;
            advancedUnlocked = true;
        }
        else
        {
            advancedBackground.SpriteName = advancedBW;
            btnAdvanced.BackgroundSprite = strAdvLockUp;
            btnAdvanced.PressedSprite = strAdvLockDown;
            btnAdvanced.FocusSprite = strAdvLockFocus;

            btnAdvanSprite.SpriteName = strAdvLockDown;
            advancedUnlocked = false;
        }

        // Same key lookup and sprite swap for Endless, choosing between the coloured and
        // black-and-white endless backgrounds.
        i = System.Array.IndexOf(unlockMan.rewardStorageKeys, "EndlessUnlock");
        DLog.Log("Using index: " + (i) + ", is endless unlocked: " + unlockMan.localUnlocks[i]);
        DLog.Log("Are we cheating the unlock " + cheatEndlessUnlock);
        if (unlockMan.localUnlocks[i] || cheatAdvancedUnlock)
        {
            endlessBackground.SpriteName = endlessCol;
			btnEndless.BackgroundSprite = strEndUnlockUp;
			btnEndless.PressedSprite = strEndUnlockDown;
			btnEndless.FocusSprite = strEndUnlockFocus;

			btnEndSprite.SpriteName = strEndUnlockDown;
            endlessUnlocked = true;
        }
        else
        {
            endlessBackground.SpriteName = endlessBW;
			btnEndless.BackgroundSprite = strEndLockUp;
			btnEndless.PressedSprite = strEndLockDown;
			btnEndless.FocusSprite = strEndLockFocus;

            btnEndSprite.SpriteName = strEndLockDown;
            endlessUnlocked = false;
        }

        movingBack = false;

        sounds = GameObject.FindGameObjectWithTag("MMRoot").GetComponent<MainMenuSounds>();


        //Turn off sprites
        btnAdvanced.IsVisible = false;
        // These stay hidden until ModeSelectIn shows the sprites and ModeSelectIn2 swaps in the
        // buttons.
        btnAdvanSprite.IsVisible = false;
        btnCampaign.IsVisible = false;
        btnCampSprite.IsVisible = false;
        btnEndless.IsVisible = false;
        btnEndSprite.IsVisible = false;
        chooseLabel.IsVisible = false;
        modeLabel.IsVisible = false;
        lockedLabel.IsVisible = false;

        // Both tweens meet at the scene position, so the layout as designed is where the buttons
        // rest on screen.
        modeBtnsIn.EndValue = modeBtnRoot.Position;
        modeBtnsOut.StartValue = modeBtnRoot.Position;

        // The off-screen point keeps x and shifts y by half the screen height; for example,
        // position (0, 200) on a 1080-pixel-high screen gives (0, -340). The out tween ends at the
        // same point, so in and out mirror each other.
        modeBtnsIn.StartValue = new Vector2(modeBtnRoot.Position.x, modeBtnRoot.Position.y - (Screen.height/2));
        modeBtnsOut.EndValue = modeBtnsIn.StartValue;



    }

    /// <summary>
    /// Subscribes to the static game events; OnDisable removes the same handlers, so a disabled
    /// menu is not called and re-enabling does not add a second subscription.
    /// </summary>
    void OnEnable() {
        GameEvents.gameReset += GameReset;
        GameEvents.changedLanguage += GetStrings;
    }

    void OnDisable() {
        GameEvents.gameReset -= GameReset;
        GameEvents.changedLanguage -= GetStrings;
    }

    /// <summary>
    /// Reloads every label from the dictionary, from Start and again on each changedLanguage event.
    /// A missing key makes TryGetValue set retrievedText to null, so that label gets null text
    /// instead of keeping its old text.
    /// </summary>
    void GetStrings() {

        textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;

        //Campaign
        textStrings.TryGetValue(3370, out retrievedText);
        campLabel.Text = retrievedText;

        //Advanced
        textStrings.TryGetValue(3390, out retrievedText);
        advancedLabel.Text = retrievedText;

        //Endless
        textStrings.TryGetValue(3380, out retrievedText);
        endlessLabel.Text = retrievedText;

        //Unlock
        textStrings.TryGetValue(6410, out retrievedText);
        unlockButtonLabel.Text = retrievedText;

        // One text serves both the Advanced and the Endless locked labels.
        textStrings.TryGetValue(1525, out retrievedText);
        lockedLabel.Text = retrievedText ;
        endLockedLabel.Text = retrievedText;

    }

    /// <summary>
    /// Repeats Start's unlock sprite selection and hiding, so a reset reflects unlocks recorded
    /// since load; it leaves the mode button tweens as Start computed them. A change to either
    /// method must be mirrored in the other.
    /// </summary>
    void GameReset()
    {
        advancedBackIn = false;

        chosenMode = 0;

        //Mode unlock button swap stuff
        int i = System.Array.IndexOf(unlockMan.rewardStorageKeys, "AdvancedUnlock");
        if (unlockMan.localUnlocks[i] || cheatAdvancedUnlock)
        {
            advancedBackground.SpriteName = advancedCol;
            btnAdvanced.BackgroundSprite = strAdvUnlockUp;
            btnAdvanced.PressedSprite = strAdvUnlockDown;
            btnAdvanced.FocusSprite = strAdvUnlockFocus;

            btnAdvanSprite.SpriteName = strAdvUnlockDown;
            advancedUnlocked = true;
        }
        else
        {
            advancedBackground.SpriteName = advancedBW;
            btnAdvanced.BackgroundSprite = strAdvLockUp;
            btnAdvanced.PressedSprite = strAdvLockDown;
            btnAdvanced.FocusSprite = strAdvLockFocus;

            btnAdvanSprite.SpriteName = strAdvLockDown;

            advancedUnlocked = false;
        }

        i = System.Array.IndexOf(unlockMan.rewardStorageKeys, "EndlessUnlock");
        DLog.Log("Is endless unlocked: " + unlockMan.localUnlocks[i]);
        DLog.Log("Are we cheating the unlock " + cheatEndlessUnlock);
        if (unlockMan.localUnlocks[i] || cheatAdvancedUnlock)
        {
            endlessBackground.SpriteName = endlessCol;
            btnEndless.BackgroundSprite = strEndUnlockUp;
            btnEndless.PressedSprite = strEndUnlockDown;
            btnEndless.FocusSprite = strEndUnlockFocus;

            btnEndSprite.SpriteName = strEndUnlockDown;
            endlessUnlocked = true;
        }
        else
        {
            endlessBackground.SpriteName = endlessBW;
            btnEndless.BackgroundSprite = strEndLockUp;
            btnEndless.PressedSprite = strEndLockDown;
            btnEndless.FocusSprite = strEndLockFocus;

            btnEndSprite.SpriteName = strEndLockDown;

            endlessUnlocked = false;
        }
            

        movingBack = false;

        sounds = GameObject.FindGameObjectWithTag("MMRoot").GetComponent<MainMenuSounds>();

        //Turn off sprites
        btnAdvanced.IsVisible = false;
        btnAdvanSprite.IsVisible = false;
        btnCampaign.IsVisible = false;
        btnCampSprite.IsVisible = false;
        btnEndless.IsVisible = false;
        btnEndSprite.IsVisible = false;
        chooseLabel.IsVisible = false;
        modeLabel.IsVisible = false;

        lockedLabel.IsVisible = false;
    }

    /// <summary>
    /// First step of bringing the screen in: sets the menu state to mode, shows the non-interactive
    /// selected-state sprites and labels, and plays the button and scrollbar in tweens. Clearing
    /// contButton lets the next selection show the continue button again.
    /// </summary>
    public void ModeSelectIn()
    {
        mmScript.mmState = mainMenuState.mode;
        MenuState.UpdateMenuState(ActiveMenu.Mode);

        btnAdvanSprite.IsVisible = true;
        btnCampSprite.IsVisible = true;
        btnEndSprite.IsVisible = true;
        rootSprite.IsVisible = true;
        contButton = false;

        DLog.Log("Moving mode menu");

        chooseLabel.IsVisible = true;
        modeLabel.IsVisible = true;
        scrollbar.IsVisible = true;


        modeBtnsIn.Play();
        scrollbarIn.Play();
    }

    /// <summary>
    /// Second step: swaps the sprites for the real buttons and makes them and the back button
    /// interactive, then restores a saved choice or falls back to Campaign.
    /// </summary>
    public void ModeSelectIn2()
    {
        btnAdvanSprite.IsVisible = false;
        btnCampSprite.IsVisible = false;
        btnEndSprite.IsVisible = false;

        btnAdvanced.IsVisible = true;
        btnCampaign.IsVisible = true;
        btnEndless.IsVisible = true;

		btnAdvanced.IsInteractive = true;
		btnCampaign.IsInteractive = true;
		btnEndless.IsInteractive = true;

		btnBack.IsInteractive = true;
		btnBack.Invalidate ();

        //Resets mode after leaving mode menu and going back in
        if (SPrefs.GetInt("DefaultMode", 0) != 0)
        {
            AppOptions.modeSet = true;
            switch (SPrefs.GetInt("DefaultMode"))
            {
                case 1:
                    AppOptions.mode = 2;
                    break;

                case 2:
                    AppOptions.mode = 1;
                    break;

                case 3:
                    AppOptions.mode = 3;
                    break;
            }
        }
        else
            AppOptions.modeSet = false;

        DLog.Log("Mode set?: " + AppOptions.modeSet);

        // Falls back to Campaign when nothing is saved, when AppOptions.controls is 1, or when bot
        // stats are enabled; this branch does not change AppOptions.mode.
        if (!AppOptions.modeSet || AppOptions.controls == 1 || AppOptions.enableBotStat)
        {      
            //Placed to not overwrite mode when bot stat stuff is enabled      	
            campaignBackground.IsVisible = true;
			campaignIn.Play();
			bgState = Background.Campaign;
			PreviousSelection(btnCampaign, btnCampSprite);

            DLog.Log("Calling increment bot event");
            if (AppOptions.enableBotStat)
            {
                store.events.BotWasIncremented(ActiveMenu.Mode);
            }
            if (!contButton)
            {
                contButtonIn.Play();
                contButton = true;
                mainMenu.events.ContinueAvailable(ActiveMenu.Mode);
            }
        }
        else
        {
            DLog.Log("Mode : " + AppOptions.mode);
            // Brings in the saved mode's background, selects its button and hides its locked
            // label; a mode outside 1 to 3 brings in no background.
            switch (AppOptions.mode)
            {
                case 1:
                    endlessBackground.IsVisible = true;
                    endlessIn.Play();
                    bgState = Background.Endless;
                    endLockedLabel.IsVisible = false;
                    PreviousSelection(btnEndless, btnEndSprite);
                    break;

                case 2:
                    campaignBackground.IsVisible = true;
                    campaignIn.Play();
                    bgState = Background.Campaign;
                    PreviousSelection(btnCampaign, btnCampSprite);
                    break;

                case 3:
                    advancedBackground.IsVisible = true;
                    advancedIn.Play();
                    bgState = Background.Advanced;
                    lockedLabel.IsVisible = false;
                    PreviousSelection(btnAdvanced, btnAdvanSprite);
                    break;
            }
            if (!contButton)
            {
                contButtonIn.Play();
                contButton = true;
                mainMenu.events.ContinueAvailable(ActiveMenu.Mode);
            }
        }

        // With controls set to 1, input is unblocked here, once the buttons are in place and one
        // of them has focus.
        if (AppOptions.controls == 1)
        {
            InControlInputAdapter.blockPresses = false;
            InControlInputAdapter.ignoreInput = false;

            DLog.Log("block presses set to: " + InControlInputAdapter.blockPresses, Color.cyan);
        }
    }

    //Using "Due to m_TriggerMode == TweenTrigger.Custom in tween, you need to tell us when." https://www.daikonforge.com/dftween/manual/DFTween_3.html
    public void MenuInTweenDone()
    {
        DLog.Log("Done with menu in tween in mode menu");
        // Clears the press block so input resumes once the in tween finishes.
        InControlInputAdapter.blockPresses = false;
    }

    public void MenuOutTweenDone()
    {
        // The root is hidden and disabled only after the out tween, so it stays visible while the
        // tween plays.
        rootSprite.IsVisible = false;
        rootSprite.IsInteractive = false;
    }

    /// <summary>
    /// Keeps the screen's display rule: each unselected mode shows its interactive button, and the
    /// selected mode hides its button and shows its pressed-look sprite, which takes focus so
    /// controller navigation starts there. It also shows the continue button if it is not already
    /// shown.
    /// </summary>
    void PreviousSelection(dfButton selectedButton, dfSprite selectedSprite)
    {
        btnCampaign.IsVisible = true;
		btnCampaign.IsInteractive = true;
        btnCampSprite.IsVisible = false;
        btnEndless.IsVisible = true;
		btnEndless.IsInteractive = true;
        btnEndSprite.IsVisible = false;
        btnAdvanced.IsVisible = true;
		btnAdvanced.IsInteractive = true;
        btnAdvanSprite.IsVisible = false;

        selectedButton.IsVisible = false;
		selectedButton.IsInteractive = false;
        selectedSprite.IsVisible = true;
        selectedSprite.Focus();

        if (!contButton)
        {
            contButton = true;
            menuButtons.ContButtonIn();
            mainMenu.events.ContinueAvailable(ActiveMenu.Mode);
        }
    }
		

    /// <summary>
    /// Campaign needs no unlock, so a press always selects it: it saves DefaultMode 1, sets
    /// AppOptions.mode to 2 and endless to false, tweens out the previous background and tweens in
    /// the campaign one.
    /// </summary>
    public void CampaignPressed()
    {
        // Re-enables every mode button first, in case a locked-mode press left them
        // non-interactive.
        ButtonsInteractive();

        DLog.Log("Chosen mode: " + chosenMode);

        MasterAudio.PlaySoundAndForget(mmSounds.soundButtonClickMajor);
        SPrefs.SetInt("DefaultMode", 1);

        switch (bgState)
        {
            case Background.Endless:
                btnEndless.IsVisible = false;
				btnEndless.IsInteractive = false;
                btnEndSprite.IsVisible = true;
                endlessOut.Play();
                break;

            case Background.Advanced:
                btnAdvanced.IsVisible = true;
				btnAdvanced.IsInteractive = true;
                btnAdvanSprite.IsVisible = false;
                advancedOut.Play();
                advancedBackIn = false;
                break;
        }

        //Although it will never be elsewhere...
        //But just in case there is an error (we cant be to sure)
        //Its where it always is
        campaignBackground.IsVisible = true;

        // The in tween plays only on a change, so a repeated press does not restart it.
        if (bgState != Background.Campaign)
        {
            campaignIn.Play();
            bgState = Background.Campaign;
        }

        AppOptions.modeSet = true;
        //For game IsRealDay() function
        AppOptions.mode = 2;

        chosenMode = 1;
        btnCampaign.IsVisible = false;
		btnCampaign.IsInteractive = false;
        btnCampSprite.IsVisible = true;
        //For controls, focus btnSprite
        if (AppOptions.controls == 1)
        {
            btnCampSprite.Focus();
        }
        btnEndless.IsVisible = true;
		btnEndless.IsInteractive = true;
        btnEndSprite.IsVisible = false;
        // Campaign turns endless play off; Endless and Advanced both set it true.
        AppOptions.endless = false;

        if (!contButton)
        {
            contButton = true;
            menuButtons.ContButtonIn();
            mainMenu.events.ContinueAvailable(ActiveMenu.Mode);
        }
    }
    /// <summary>
    /// Tweens the previous background out and the Endless one in whether or not Endless is
    /// unlocked. Unlocked saves DefaultMode 2, sets AppOptions.mode to 1 and endless to true,
    /// selects the button and shows the continue button. Locked disables the mode buttons, brings
    /// the HUD top-right in once, hides the continue button and starts EndlessLocked to open the
    /// unlock window.
    /// </summary>
    public void EndlessPressed()
    {
        DLog.Log("Chosen mode: " + chosenMode);

        MasterAudio.PlaySoundAndForget(mmSounds.soundButtonClickMajor);

        DLog.Log("Endless Unlocked? :" + endlessUnlocked);

        //Not in advanced mode
        unlockMan.advancedMode = false;

        switch (bgState)
        {
            case Background.Campaign:
                btnCampaign.IsVisible = true;
				btnCampaign.IsInteractive = true;
                btnCampSprite.IsVisible = false;
                campaignOut.Play();
                break;

            case Background.Advanced:
                btnAdvanced.IsVisible = true;
				btnAdvanced.IsInteractive = true;
                btnAdvanSprite.IsVisible = false;
                advancedOut.Play();
                advancedBackIn = false;
                break;
        }

        if (endlessUnlocked)
        {       
            AppOptions.modeSet = true;
            AppOptions.mode = 1;

            //Setting to actually decide if its actually endless
            AppOptions.endless = true;
            SPrefs.SetInt("DefaultMode", 2);

            chosenMode = 2;
            endLockedLabel.IsVisible = false;

            btnCampaign.IsVisible = true;
			btnCampaign.IsInteractive = true;
            btnCampSprite.IsVisible = false;

            btnEndless.IsVisible = false;
			btnEndless.IsInteractive = false;
            btnEndSprite.IsVisible = true;
            //For controls, focus btnSprite
            if (AppOptions.controls == 1)
            {
                btnEndSprite.Focus();
            }

            if (!contButton)
            {
                contButton = true;
                menuButtons.ContButtonIn();
                mainMenu.events.ContinueAvailable(ActiveMenu.Mode);
            }
        }
        else
        {
            ButtonsNonInteractive();

            // topRightIn keeps repeated locked presses from re-running the HUD in tween;
            // PurchaseOut resets it.
            if (!topRightIn)
            {
                hud.gameObject.SetActive(true);
                topRightIn = true;
                hud.TopRightIn();
            }

            DLog.Log("Cont button? " + (contButton));
            if (contButton)
            {
                contButton = false;
                menuButtons.ContButtonOut();
            }
        }
           
        // In the locked case this shows the black-and-white background chosen in Start or
        // GameReset.
        endlessBackground.IsVisible = true;
        if (bgState != Background.Endless)
        {
            endlessIn.Play();
            bgState = Background.Endless;
        }
            
        if (!endlessUnlocked)
        {
            Timing.RunCoroutine(EndlessLocked());
        }
    }
    /// <summary>
    /// Same flow as EndlessPressed, for Advanced. Unlocked saves DefaultMode 3, sets
    /// AppOptions.mode to 3, endless to true and UnlockManager's advanced mode; locked shows the
    /// locked label and starts AdvancedLocked. In both cases the previous background tweens out
    /// before the Advanced one tweens in.
    /// </summary>
    public void AdvancedPressed()
    {
        DLog.Log("Chosen mode: " + chosenMode);

        MasterAudio.PlaySoundAndForget(mmSounds.soundButtonClickMajor);

        DLog.Log("Advanced Unlocked? :" + advancedUnlocked);

        if (advancedUnlocked)
        {
            unlockMan.advancedMode = true;
            DLog.Log("Mode set");

            AppOptions.modeSet = true;
            AppOptions.mode = 3;
            SPrefs.SetInt("DefaultMode", 3);

            chosenMode = 3;
            advancedBackIn = true;

            //Setting to actually decide if its actually endless
            AppOptions.endless = true;
            lockedLabel.IsVisible = false;

            btnCampaign.IsVisible = true;
			btnCampaign.IsInteractive = true;
            btnCampSprite.IsVisible = false;

            btnEndless.IsVisible = true;
			btnEndless.IsInteractive = true;
            btnEndSprite.IsVisible = false;

            btnAdvanced.IsVisible = false;
			btnAdvanced.IsInteractive = false;
            btnAdvanSprite.IsVisible = true;

            // Each branch plays the previous background's out tween itself while bgState still
            // names the old mode; bgState is updated only further down.
            if (bgState == Background.Endless)
            {
                btnEndless.IsVisible = true;
				btnEndless.IsInteractive = true;
                btnEndSprite.IsVisible = false;
                endlessOut.Play();
            }
            else if (bgState == Background.Campaign)
            {
                btnCampaign.IsVisible = true;
				btnCampaign.IsInteractive = true;
                btnCampSprite.IsVisible = false;
                campaignOut.Play();
            }
            //For controls, focus btnSprite
            if (AppOptions.controls == 1)
            {
                DLog.Log("Focusing adv sprite");
                btnAdvanSprite.Focus();
                DLog.Log("Focusing adv sprite? " + dfGUIManager.ActiveControl.name);
            }

            if (!contButton)
            {
                contButton = true;
                menuButtons.ContButtonIn();
                mainMenu.events.ContinueAvailable(ActiveMenu.Mode);
            }
        }
        else
        {
            ButtonsNonInteractive();

            if (!topRightIn)
            {
                hud.gameObject.SetActive(true);
                hud.hudRootVisible();
                topRightIn = true;
                hud.TopRightIn();
            }


            if (bgState == Background.Endless)
            {
                btnEndless.IsVisible = true;
				btnEndless.IsInteractive = true;
                btnEndSprite.IsVisible = false;
                endlessOut.Play();
            }
            else if (bgState == Background.Campaign)
            {
                btnCampaign.IsVisible = true;
				btnCampaign.IsInteractive = true;
                btnCampSprite.IsVisible = false;
                campaignOut.Play();
            }
            // Shown only after a locked press; AdvancedBought hides it again.
            lockedLabel.IsVisible = true;

            if (contButton)
            {
                contButton = false;
                menuButtons.ContButtonOut();
            }
        }

        advancedBackground.IsVisible = true;
        if (bgState != Background.Advanced)
        {
            advancedIn.Play();
            bgState = Background.Advanced;
        }

        advancedBackIn = true;
        if (!advancedUnlocked)
        {
            Timing.RunCoroutine(AdvancedLocked());
        }
    }

	/// <summary>
	/// Makes both the buttons and their selected-state sprites interactive, and invalidates each so
	/// dfGUI redraws it in its new state.
	/// </summary>
	void ButtonsInteractive(){
		btnCampaign.IsInteractive = true;
		btnCampSprite.IsInteractive = true;
		btnCampaign.Invalidate ();
		btnCampSprite.Invalidate ();

		btnEndless.IsInteractive = true;
		btnEndSprite.IsInteractive = true;
		btnEndless.Invalidate ();
		btnEndSprite.Invalidate ();

		btnAdvanced.IsInteractive = true;
		btnAdvanSprite.IsInteractive = true;
		btnAdvanced.Invalidate ();
		btnAdvanSprite.Invalidate ();
	}

	/// <summary>
	/// Counterpart used when a locked mode is pressed; it sets the flags without invalidating the
	/// controls.
	/// </summary>
	void ButtonsNonInteractive(){
		btnCampaign.IsInteractive = false;
		btnCampSprite.IsInteractive = false;

		btnEndless.IsInteractive = false;
		btnEndSprite.IsInteractive = false;


		btnAdvanced.IsInteractive = false;
		btnAdvanSprite.IsInteractive = false;
	}
		
    /// <summary>
    /// Coroutine run on MEC Timing. It blocks the back and forward buttons, switches the menu state
    /// to ModeUnlock and loads the advanced labels at once, then after waitForLocked seconds
    /// activates the unlock window and its cover and tweens them in.
    /// </summary>
    IEnumerator<float> AdvancedLocked()
    {
        btnBack.IsInteractive = false;
        btnFwd.IsInteractive = false;
        btnBack.Invalidate();
        btnFwd.Invalidate();

        MenuState.UpdateMenuState(ActiveMenu.ModeUnlock);

        unlockMan.LoadModeUnlockLabels(true);
        // Tells UnlockManager which mode a purchase from this window is for; EndlessLocked sets it
        // true.
        unlockMan.buyingEndlessMode = false;
             
        yield return Timing.WaitForSeconds(waitForLocked);

        unlockRoot.gameObject.SetActive(true);
        unlockCov.gameObject.SetActive(true);

        // Stacks the window above the cover and both above the back button; for example, a back
        // button ZOrder of 10 gives the cover 12 and the window 14.
        unlockRoot.ZOrder = btnBack.ZOrder + 4;
        unlockCov.ZOrder = btnBack.ZOrder + 2;

        unlockCov.IsVisible = true;
        unlockCovIn.Play();

        unlockRoot.IsVisible = true;
        unlockIn.Play();
            
        //For controls, focus btnSprite
        if (AppOptions.controls == 1)
        {
            // The buy button takes focus so a controller can act in the window straight away.
            unlockBuyBtn.Focus();
            DLog.Log("Trying to focus buy button: " + dfGUIManager.ActiveControl);
        }


    }
        
    /// <summary>
    /// Same as AdvancedLocked, for Endless: UnlockManager is told Endless is being bought, and
    /// every label in the window refreshes its fonts before it shows.
    /// </summary>
    IEnumerator<float> EndlessLocked()
    {
        //Stop from incrementing/after fwd is pressed while tweening
        btnBack.IsInteractive = false;
        btnFwd.IsInteractive = false;
        btnBack.Invalidate();
        btnFwd.Invalidate();

        MenuState.UpdateMenuState(ActiveMenu.ModeUnlock);

        unlockMan.LoadModeUnlockLabels(false);
		unlockMan.buyingEndlessMode = true;

        yield return Timing.WaitForSeconds(waitForLocked);

        unlockRoot.gameObject.SetActive(true);
        unlockCov.gameObject.SetActive(true);

        unlockRoot.ZOrder = btnBack.ZOrder + 4;
        unlockCov.ZOrder = btnBack.ZOrder + 2;

        // Collects every label under the window, nested ones included, so each can refresh its
        // fonts before the window appears.
        dfLabel[] allLabels = unlockRoot.transform.GetComponentsInChildren<dfLabel>();

        foreach(dfLabel i in allLabels)
        {
            //Label won't center properly without this
            i.CheckFonts();
        }

        DLog.Log("unlockButtonLabel1 position: " + unlockButtonLabel.Position);

        unlockCov.IsVisible = true;
        unlockCovIn.Play();

        unlockRoot.IsVisible = true;
        unlockIn.Play();

        //Label won't center properly without this
        unlockButtonLabel.CheckFonts();
        unlockButtonLabel.Invalidate();

        DLog.Log("unlockButtonLabel2 position: " + unlockButtonLabel.Position);

        //For controls, focus btnSprite
        if (AppOptions.controls == 1)
        {
            unlockBuyBtn.Focus();
            DLog.Log("Trying to focus buy button: " + dfGUIManager.ActiveControl);
        }
    }

    /// <summary>
    /// Applies Advanced's unlocked sprite set, hides its locked label and sets advancedUnlocked, so
    /// the next AdvancedPressed takes the unlocked branch. It also records the unlock in
    /// UnlockManager and stores 1 in SPrefs under the "AdvancedUnlock" entry. It does not select
    /// the mode.
    /// </summary>
    public void AdvancedBought()
    {
        DLog.Log("AdvancedBought in ModeMenu");

        advancedBackground.SpriteName = advancedCol;
        btnAdvanced.BackgroundSprite = strAdvUnlockUp;
        btnAdvanced.PressedSprite = strAdvUnlockDown;
        btnAdvanced.FocusSprite = strAdvUnlockFocus;

        btnAdvanSprite.SpriteName = strAdvUnlockDown;

        lockedLabel.IsVisible = false;
        advancedUnlocked = true;

        // As in Start, the key must be present, or indexing with -1 throws.
        int index = System.Array.IndexOf(unlockMan.rewardStorageKeys, "AdvancedUnlock");
        unlockMan.localUnlocks[index] = true;

        SPrefs.SetInt(unlockMan.rewardStorageKeys[index], 1);
    }

    /// <summary>
    /// Endless counterpart of AdvancedBought; it records the unlock under the "EndlessUnlock" entry
    /// and hides the Endless locked label.
    /// </summary>
    public void EndlessBought()
    {
        DLog.Log("EndlessBought in ModeMenu");

        endlessBackground.SpriteName = endlessCol;
        btnEndless.BackgroundSprite = strEndUnlockUp;
        btnEndless.PressedSprite = strEndUnlockDown;
        btnEndless.FocusSprite = strEndUnlockFocus;

        btnEndSprite.SpriteName = strEndUnlockDown;

        endLockedLabel.IsVisible = false;
        endlessUnlocked = true;

        int index = System.Array.IndexOf(unlockMan.rewardStorageKeys, "EndlessUnlock");
        unlockMan.localUnlocks[index] = true;
        DLog.Log(string.Empty + unlockMan.rewardStorageKeys[index]);

        SPrefs.SetInt(unlockMan.rewardStorageKeys[index], 1);
    }

    /// <summary>
    /// Starts leaving the screen: disables the mode buttons, tweens out the current background, the
    /// mode buttons and the scrollbar, and hides the continue button. When mmState is no longer
    /// mode, the main background is also made visible.
    /// </summary>
    public void ModeMenuOut()
    {

        if (mmScript.mmState == mainMenuState.mode)
		{
			btnAdvanced.IsInteractive = false;
			btnCampaign.IsInteractive = false;
			btnEndless.IsInteractive = false;
		}
        else
        {
            DLog.Log("Main background visible2");
            mainBackground.IsVisible = true;
			btnAdvanced.IsInteractive = false;
			btnCampaign.IsInteractive = false;
			btnEndless.IsInteractive = false;
        }

        switch (bgState)
        {
            case Background.Advanced:
                advancedOut.Play();
                break;

            case Background.Campaign:
                campaignOut.Play();
                break;

            case Background.Endless:
                endlessOut.Play();
                break;
        }

        DLog.Log("Mode menu out function and moving back? " + movingBack);
        //Move to char menu or swap back?
        if (movingBack)
        {
            DLog.Log("Moving mode menu out");

            movingBack = false;

            btnBackTweenOut.Play();
        }


        modeBtnsOut.Play();
        DLog.Log("ScrollbarOut playing");
        scrollBarOut.Play();

        if (contButton)
        {
            menuButtons.ContButtonOut();
            contButton = false;
        }

    }



    /// <summary>
    /// Second step of leaving: hides every mode control, then hands over to character select when
    /// moveToControls is set, or otherwise hides the root and brings the main menu back.
    /// </summary>
    public void ModeSelectOut2()
    {
        DLog.Log("Mode select out 2");

        //if "movingback", don't. Would "veto out" the previous in animation. The animation happens too fast
        if (!moveToControls)
        {
            btnBack.IsVisible = false;
        }

        btnAdvanced.IsVisible = false;
        btnAdvanSprite.IsVisible = false;
        btnCampaign.IsVisible = false;
        btnCampSprite.IsVisible = false;
        btnEndless.IsVisible = false;
        btnEndSprite.IsVisible = false;
        chooseLabel.IsVisible = false;
        modeLabel.IsVisible = false;

        if (moveToControls)
        {
            DLog.Log("Move to char here");
            charMenu.BringInCharSelect();
        }
        else
        {
            rootSprite.IsVisible = false;
            DLog.Log("Going back to main menu");
            mainMenu.ComingBack();
            
        }
    }

    /// <summary>
    /// Tween completion hook that hides the campaign background and leaves bgState unchanged.
    /// </summary>
    public void CampaignTweenDone()
    {
        campaignBackground.IsVisible = false;
    }

    /// <summary>
    /// Same hook for the endless background.
    /// </summary>
    public void EndlessTweenDone()
    {
        endlessBackground.IsVisible = false;
    }

    /// <summary>
    /// Same hook for the advanced background.
    /// </summary>
    public void AdvancedTweenDone()
    {
        advancedBackground.IsVisible = false;
    }
        
    /// <summary>
    /// Closes the unlock window. It re-enables back and forward, sets the menu state back to Mode,
    /// plays the back sound, restores the HUD top-right if a locked press brought it in, tells the
    /// store the mode purchase flow is done, tweens out the window and cover, and makes the mode
    /// buttons interactive again. UnlockTweensDone does the final hiding.
    /// </summary>
    public void PurchaseOut() {

        DLog.Log("PurchaseOut in mode menu");


        btnBack.IsInteractive = true;
        btnFwd.IsInteractive = true;
        btnBack.Invalidate();
        btnFwd.Invalidate();

        MenuState.UpdateMenuState(ActiveMenu.Mode);

        MasterAudio.PlaySoundAndForget(sounds.soundMenuBack);

        if (topRightIn)
        {
            hud.gameObject.SetActive(true);
            topRightIn = false;
            MEC.Timing.RunCoroutine(hud.TopRightVis());
        }

        store.ModeIAPDone();

        unlockCovOut.Play();
        unlockOut.Play();

        ButtonsInteractive();
    }
        
    /// <summary>
    /// Runs once the window's out tweens end: hides the window and cover and resets UnlockManager's
    /// unlock window, then hands focus back through ReadyButtons with the current menu state.
    /// </summary>
    public void UnlockTweensDone()
    {
        DLog.Log("UnlockTweensDone() in mode menu");
        unlockCov.IsVisible = false;
        unlockCov.IsInteractive = false;
        unlockRoot.IsVisible = false;

        unlockMan.ResetUnlockWindow();
        
        //Sends signal for focus to come back on native device
        store.events.ReadyButtons(MenuState.mState);
    }

}
