/*
 * Drives a main-menu sequence of screens for gender choice, control-scheme choice and tilt
 * calibration, and routes the shared Back and Continue buttons through the mode, ability and level
 * screens held by other components. Each screen change has two steps: a first method starts slide
 * and fade tweens, and a separate public Part2 method then reads mmScript.mmState to decide what
 * appears next. Choices go both to AppOptions and to the SPrefs keys "DefaultGender" and
 * "DefaultControls", so reopening a screen replays the saved choice through the same press
 * methods. Label text comes from a number-keyed dictionary that is reloaded on language change,
 * and each label is revealed by a coroutine that first shrinks the text to fit and then types it
 * one character at a time. The contButton flag records whether the continue button is showing, so
 * each press method tweens it in only once.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using MEC;
using DarkTonic.MasterAudio;

/// <summary>
/// The public fields at the end of the class are used directly, without null checks, from Awake
/// onward, so each must be assigned before the object wakes.
/// </summary>
public class CharSelectMenu : MonoBehaviour {

	/// <summary>
	/// Target of OnMainDisable, called from Dismiss only when mmEnabledForCalib is set.
	/// </summary>
	public ActiveUIControl am;
	/// <summary>
	/// Cleared by Dismiss after it calls am.OnMainDisable, so the main panel is disabled once per
	/// calibration that set this flag.
	/// </summary>
	internal bool mmEnabledForCalib;
	/// <summary>
	/// Last scale chosen by TestScale; it is written back to the label after the label's Text is
	/// cleared.
	/// </summary>
	private float textScale;
	/// <summary>
	/// The label's TextScale before any fitting. Zero means not yet captured, and the value is
	/// reused while the same label is fitted again, so repeated shrinks start from the original
	/// size and do not compound.
	/// </summary>
	private float origTextScale;
	/// <summary>
	/// Played by vpadPressDefault when touch pad becomes the selected scheme.
	/// </summary>
	public dfTweenPlayableBase touchAnim;
	/// <summary>
	/// Played by TiltPressDefault when tilt becomes the selected scheme.
	/// </summary>
	public dfTweenPlayableBase tiltAnim;
	/// <summary>
	/// Played by JoyPressDefault when joystick becomes the selected scheme.
	/// </summary>
	public dfTweenPlayableBase joyAnim;
	/// <summary>
	/// Label whose starting scale is held in origTextScale; a different label makes TestScale
	/// capture a new one.
	/// </summary>
	private dfLabel lastLabel;

	/// <summary>
	/// Puts every element in its hidden starting state, then Setup records tween endpoints from the
	/// current layout, then GetStrings fills the static labels. GameObject.FindGameObjectWithTag
	/// returns null when no object has the tag, so the "MMRoot", "Scripts2", "Dict" and "Player"
	/// objects must exist when this runs.
	/// </summary>
	private void Awake() {
		ctrlTextLabel.Text = string.Empty;
		moveToAbilities = false;

		sounds = GameObject.FindGameObjectWithTag("MMRoot").GetComponent<MainMenuSounds>();
		// Keeps the calibration sprite's starting name before anything changes it.
		cablibBaseString = calibBase.SpriteName;
		sounds = GameObject.FindGameObjectWithTag("MMRoot").GetComponent<MainMenuSounds>();
		gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();

		twirlCover.IsVisible = false;

		maleLabel.Text = string.Empty;
		femaleLabel.Text = string.Empty;

		charSelectMain.IsVisible = false;

		btnBack.IsVisible = false;
		btnBack.IsInteractive = false;
		btnContinue.IsInteractive = false;
		btnContinue.IsVisible = false;

		scrollBarSprite.IsVisible = false;

		maleButton.IsVisible = false;
		femaleButton.IsVisible = false;

		femaleSpriteGO.GetComponent<dfSprite>().IsVisible = false;
		maleSpriteGO.GetComponent<dfSprite>().IsVisible = false;

		chooseLabel.IsVisible = true;
		knightLabel.IsVisible = true;

		maleAnim.IsVisible = false;
		femaleAnim.IsVisible = false;

		// Backgrounds stay visible at zero opacity so MalePress and FemalePress can fade them by
		// tweening Opacity alone.
		maleBackground.IsVisible = true;
		maleBackground.Opacity = 0f;

		noControllerLabel.IsVisible = false;

		femaleBackground.IsVisible = true;
		femaleBackground.Opacity = 0f;

		whiteCover.IsVisible = false;

		// Setup must run before any tween moves the roots, because it reads their current
		// positions as the on-screen endpoints.
		Setup();
		GetStrings();

		// Used by Calibrate to run the player's own tilt calibration coroutine.
		pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();
	}

	/// <summary>
	/// Also subscribed to GameEvents.changedLanguage in OnEnable, so it runs again on each language
	/// switch. Dictionary.TryGetValue sets retrievedText to null for a missing key, and that label
	/// then receives null text. The gender and control description labels are not set here; they
	/// are fetched each time they are typed.
	/// </summary>
	private void GetStrings() {
		textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		textStrings.TryGetValue(2400, out retrievedText);
		calibHeader.Text = retrievedText;
		textStrings.TryGetValue(2410, out retrievedText);
		calibDescription.Text = retrievedText;
		textStrings.TryGetValue(2420, out retrievedText);
		calibLabel.Text = retrievedText;
		textStrings.TryGetValue(1960, out retrievedText);
		returnLabel.Text = retrievedText;
		textStrings.TryGetValue(2860, out retrievedText);
		controllerConnect = retrievedText;
		textStrings.TryGetValue(2870, out retrievedText);
		controllerDisconnect = retrievedText;
		textStrings.TryGetValue(1860, out retrievedText);
		modeChooseLabel.Text = retrievedText;
		textStrings.TryGetValue(3360, out retrievedText);
		modeLabel.Text = retrievedText;
		textStrings.TryGetValue(2871, out retrievedText);
		noControllerLabel.Text = retrievedText;
	}

	/// <summary>
	/// Hides the control-screen buttons and sprites and derives the start and end points of the
	/// slide tweens from where the elements sit now. Each Out tween is the exact reverse of its In
	/// tween.
	/// </summary>
	private void Setup() {
		joystickSprite.IsVisible = false;
		tiltSprite.IsVisible = false;
		vpadSprite.IsVisible = false;

		joystickButton.IsVisible = false;
		tiltButton.IsVisible = false;
		vpadButton.IsVisible = false;

		joystickButton.IsInteractive = false;
		tiltButton.IsInteractive = false;
		vpadButton.IsInteractive = false;

		chooseLabel.IsVisible = false;
		controlsLabel.IsVisible = false;

		returnButton.IsInteractive = false;
		returnButton.IsVisible = false;

		calibBase.IsVisible = true;
		calibInProgress.IsVisible = false;

		scrollBarSprite.IsVisible = false;

		ctrlTextBanner.IsVisible = false;

		ctrlVpadSprite.IsVisible = false;
		ctrlJoySprite.IsVisible = false;
		ctrlTiltSprite.IsVisible = false;

		scrollBarIn.EndValue = scrollBarSprite.Position;
		// The off-screen start sits at y + (Screen.height - y) * 2; with Screen.height 1080 and y
		// 300 that is 300 + 780 * 2 = 1860.
		scrollBarIn.StartValue = new Vector2(scrollBarSprite.Position.x, scrollBarSprite.Position.y + (Screen.height - scrollBarSprite.Position.y)*2f);

		scrollBarOut.EndValue = scrollBarIn.StartValue;
		scrollBarOut.StartValue = scrollBarSprite.Position;

		charButtonsIn.EndValue = charButtonsRoot.Position;
		charButtonsOut.StartValue = charButtonsRoot.Position;
		// Screen.height is an int, so the halving is integer division: with height 1081 and y 200
		// the start is 200 - 540 = -340.
		charButtonsIn.StartValue = new Vector3(charButtonsRoot.Position.x, charButtonsRoot.Position.y - (Screen.height / 2), 0f);
		charButtonsOut.EndValue = charButtonsIn.StartValue;

		ctrlButtonsIn.EndValue = controlButtonsRoot.Position;
		ctrlButtonsOut.StartValue = controlButtonsRoot.Position;
		ctrlButtonsIn.StartValue = new Vector3(controlButtonsRoot.Position.x, controlButtonsRoot.Position.y - (Screen.height / 2), 0f);
		ctrlButtonsOut.EndValue = ctrlButtonsIn.StartValue;
	}

	public void BringInCharSelect() {
		DLog.Log("BringInCharSelect1");
		// Runs on MEC's Timing scheduler; the caller does not wait for it.
		Timing.RunCoroutine(CharSelectIn());
	}

	/// <summary>
	/// Sets the state to gender first, so a later BringInCharSelectPart2 or CharSelectOutPart2
	/// takes the gender branch. The slide-ins and ButtonTweens are only started here; the coroutine
	/// ends after one frame without waiting for them.
	/// </summary>
	IEnumerator<float> CharSelectIn() {
		mmScript.mmState = mainMenuState.gender;
		MenuState.UpdateMenuState(ActiveMenu.Character, null);
		charSelectMain.IsVisible = true;
		scrollBarSprite.IsVisible = true;
		chooseLabel.IsVisible = true;
		knightLabel.IsVisible = true;

		controlMenuUp = true;
		DLog.Log("Control menu in called");

		scrollBar.IsVisible = true;
		joystickSprite.IsVisible = false;
		tiltSprite.IsVisible = false;
		vpadSprite.IsVisible = false;
		tiltSprite.IsInteractive = false;
		vpadSprite.IsInteractive = false;
		joystickSprite.IsInteractive = false;

		femaleSprite.IsVisible = false;
		maleSprite.IsVisible = false;

		// Scale 2 is the resting size; ButtonTweens later sets 1.2 and grows each sprite from
		// zero, and VisibleMale and VisibleFemale restore 2 when that growth ends.
		maleSpriteGO.transform.localScale = Vector3.one*2f;
		femaleSpriteGO.transform.localScale = Vector3.one*2f;

		DLog.Log("Calling button tweens");
		Timing.RunCoroutine(ButtonTweens());

		charButtonsIn.Play();
		scrollBarIn.Play();

		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Re-enables the back button, then acts on the current state: gender replays the saved gender,
	/// controls shows the scheme buttons, mode clears the gender backgrounds and hands over to
	/// ModeMenu, and ability only redraws the back button.
	/// </summary>
	public void BringInCharSelectPart2() {
		btnBack.IsInteractive = true;
		backBtnBlocker.SetActive(false);

		DLog.Log("Bring in char select part 2 - changes based on state");
		DLog.Log("State is: " + mmScript.mmState);
		if(mmScript.mmState == mainMenuState.gender) {
			CharSelectIn2();
		} else if(mmScript.mmState == mainMenuState.controls) {
			ControlMenuIn2();
		} else if(mmScript.mmState == mainMenuState.mode) {
			BackgroundsOut();
			modeMenu.ModeSelectIn2();
		} else if(mmScript.mmState == mainMenuState.ability) {
			btnBack.Invalidate();
		}
	}

	/// <summary>
	/// Plays an out tween only for a background that is showing, and clears its flag so a second
	/// call does nothing.
	/// </summary>
	private void BackgroundsOut() {
		if(bFemaleVisible) {
			femaleOut.Play();
			femaleAnim.IsVisible = false;
			bFemaleVisible = false;
		}

		if(bMaleVisible) {
			maleOut.Play();
			maleAnim.IsVisible = false;
			bMaleVisible = false;
		}
	}

	/// <summary>
	/// Replays the saved gender through MalePress or FemalePress. A missing "DefaultGender" key
	/// counts as 0, so male is chosen; any nonzero value chooses female.
	/// </summary>
	private void CharSelectIn2() {
		DLog.Log("Char select in 2");

		int defChar = 0;
		if(SPrefs.HasKey("DefaultGender")) {
			defChar = SPrefs.GetInt("DefaultGender");
		}

		DLog.Log("default gen: " + defChar);
		if(defChar == 0) {
			MalePress();
		} else {
			FemalePress();
		}

		if(contButton == false && AppOptions.bGenderSet == true) {
			contButtonIn.Play();
			contButton = true;
		}
	}

	/// <summary>
	/// Removes any "RestartGender" key and plays the click; CharSelectIn2 calls MalePress directly,
	/// so a restored default makes no click sound.
	/// </summary>
	public void OnButtonMaleHit() {
		DLog.Log("Male button hit");
		if(SPrefs.HasKey("RestartGender")) {
			SPrefs.DeleteKey("RestartGender");
		}
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		MalePress();
	}

	/// <summary>
	/// Stores the choice in AppOptions and under "DefaultGender" (0 male, 1 female), notifies
	/// GameEvents, then swaps the visuals: the female background fades to 0 over femaleOut.Length
	/// seconds by DOTween instead of playing femaleOut, and the male one fades to 1. The chosen
	/// gender shows its plain sprite and the other shows its clickable button.
	/// </summary>
	private void MalePress() {
		AppOptions.bGlobalIsMale = true;
		AppOptions.bGenderSet = true;
		SPrefs.SetInt("DefaultGender", 0);
		DLog.Log("Calling events from male button hit");
		events.GenderChanged(0);

		if(bFemaleVisible) {
			DOTween.To(() => femaleBackground.Opacity, x => femaleBackground.Opacity = x, 0, femaleOut.Length);
			femaleAnim.IsVisible = false;
			bFemaleVisible = false;
		}

		maleBackground.IsVisible = true;
		DOTween.To(() => maleBackground.Opacity, x => maleBackground.Opacity = x, 1, maleIn.Length);
		bMaleVisible = true;

		maleAnim.IsVisible = true;

		maleButton.IsInteractive = false;
		maleButton.IsVisible = false;

		maleSpriteGO.transform.localScale = Vector3.one*2f;
		maleSprite.IsVisible = true;
		femaleButton.IsVisible = true;
		femaleButton.IsInteractive = true;
		femaleSprite.IsVisible = false;

		MaleLabel();

		// AppOptions.controls 1 is the joystick scheme (see the ControlsSelected analytics below),
		// so the chosen sprite takes focus for controller navigation.
		if(AppOptions.controls == 1) {
			maleSprite.Focus();
		}

		if(AppOptions.enableBotStat) {
			events.BotWasIncremented(ActiveMenu.Character);
		}

		// contButton stops the continue button from being tweened in again on later presses while
		// it is already showing.
		if(contButton == false && AppOptions.bGenderSet == true) {
			contButton = true;
			menuButtons.ContButtonIn();
			events.ContinueAvailable(ActiveMenu.Character);
		}
	}

	/// <summary>
	/// Text 1851 is typed into maleLabel. Opacity goes back to 1 because CharSelectOut fades the
	/// label to 0 and leaves it there.
	/// </summary>
	private void MaleLabel() {
		femaleLabel.IsVisible = false;
		textStrings.TryGetValue(1851, out retrievedText);

		FastString dialog = new FastString(32);
		dialog.Set(retrievedText);

		maleLabel.Text = string.Empty;
		maleLabel.IsVisible = true;
		maleLabel.Opacity = 1f;
		Timing.RunCoroutine(Typewriter(dialog, maleLabel));
	}

	public void OnButtonFemaleHit() {
		DLog.Log("Female button hit");
		if(SPrefs.HasKey("RestartGender")) {
			SPrefs.DeleteKey("RestartGender");
		}
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		FemalePress();
	}

	/// <summary>
	/// Mirror of MalePress: stores female as 1 under "DefaultGender", fades the male background out
	/// over maleOut.Length seconds and the female one in, and swaps which gender shows a button.
	/// </summary>
	private void FemalePress() {
		AppOptions.bGlobalIsMale = false;
		AppOptions.bGenderSet = true;
		SPrefs.SetInt("DefaultGender", 1);
		DLog.Log("Calling events from female button hit");
		events.GenderChanged(1);

		if(bMaleVisible) {
			DOTween.To(() => maleBackground.Opacity, x => maleBackground.Opacity = x, 0, maleOut.Length);
			maleAnim.IsVisible = false;
			bMaleVisible = false;
		}

		femaleBackground.IsVisible = true;
		DOTween.To(() => femaleBackground.Opacity, x => femaleBackground.Opacity = x, 1, femaleIn.Length);

		femaleAnim.IsVisible = true;
		bFemaleVisible = true;

		maleButton.IsInteractive = true;
		maleButton.IsVisible = true;
		maleSprite.IsVisible = false;
		femaleButton.IsVisible = false;
		femaleButton.IsInteractive = false;

		femaleSpriteGO.transform.localScale = Vector3.one*2f;
		femaleSprite.IsVisible = true;

		FemaleLabel();

		if(AppOptions.controls == 1) {
			femaleSprite.Focus();
		}

		if(contButton == false && AppOptions.bGenderSet == true) {
			contButton = true;
			menuButtons.ContButtonIn();
			events.ContinueAvailable(ActiveMenu.Character);
		}
	}

	/// <summary>
	/// Text 1852 is typed into femaleLabel; opacity resets for the same reason as in MaleLabel.
	/// </summary>
	private void FemaleLabel() {
		maleLabel.IsVisible = false;
		textStrings.TryGetValue(1852, out retrievedText);

		FastString dialog = new FastString(32);
		dialog.Set(retrievedText);
		femaleLabel.Text = string.Empty;
		femaleLabel.IsVisible = true;
		femaleLabel.Opacity = 1f;
		Timing.RunCoroutine(Typewriter(dialog, femaleLabel));
	}

	/// <summary>
	/// Pops the female figure in first and the male one buttonDelayTime later. iTween.ScaleFrom
	/// with scale zero animates from zero up to the 1.2 set just before it. The oncomplete names
	/// are invoked by name on this object, so renaming VisibleFemale or VisibleMale stops them from
	/// running.
	/// </summary>
	IEnumerator<float> ButtonTweens() {
		DLog.Log("Tweening up");
		yield return Timing.WaitForSeconds(buttonInitialDelay);
		femaleSpriteGO.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
		iTween.ScaleFrom(femaleSpriteGO, iTween.Hash("scale", Vector3.zero, "time", buttonScaleUpTime, "oncompletetarget", this.gameObject, "oncomplete", "VisibleFemale"));
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		femaleSprite.IsVisible = true;
		yield return Timing.WaitForSeconds(buttonDelayTime);
		maleSpriteGO.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
		iTween.ScaleFrom(maleSpriteGO, iTween.Hash("scale", Vector3.zero, "time", buttonScaleUpTime, "oncompletetarget", this.gameObject, "oncomplete", "VisibleMale"));
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenUp);
		maleSprite.IsVisible = true;
		yield return Timing.WaitForSeconds(buttonDelayTime);
	}

	/// <summary>
	/// Gives the male figure its clickable button unless male is the current choice. With
	/// bGenderSet and bGlobalIsMale both true neither branch runs, so the male sprite stays as the
	/// selected marker.
	/// </summary>
	private void VisibleMale() {
		if(!AppOptions.bGenderSet) {
			maleButton.IsVisible = true;
			maleButton.IsInteractive = true;
			maleSprite.IsVisible = false;
		} else if(!AppOptions.bGlobalIsMale) {
			maleButton.IsVisible = true;
			maleButton.IsInteractive = true;
			maleSprite.IsVisible = false;
		}
		maleSpriteGO.transform.localScale = Vector3.one*2f;
	}

	/// <summary>
	/// Same rule for the female figure: it becomes a button when no gender is set or when male is
	/// the current choice.
	/// </summary>
	private void VisibleFemale() {
		if(!AppOptions.bGenderSet) {
			femaleButton.IsVisible = true;
			femaleButton.IsInteractive = true;
			femaleSprite.IsVisible = false;
		} else if(AppOptions.bGlobalIsMale) {
			femaleButton.IsVisible = true;
			femaleButton.IsInteractive = true;
			femaleSprite.IsVisible = false;
		}
		femaleSpriteGO.transform.localScale = Vector3.one*2f;
	}

	/// <summary>
	/// Shows the plain sprite in place of the button so nothing can be clicked while the figure
	/// shrinks away.
	/// </summary>
	private void InvisibleMale() {
		maleButton.IsVisible = false;
		maleButton.IsInteractive = false;
		maleSprite.IsVisible = true;
	}

	private void InvisibleFemale() {
		femaleButton.IsVisible = false;
		femaleButton.IsInteractive = false;
		femaleSprite.IsVisible = true;
	}

	/// <summary>
	/// Reverse of ButtonTweens: male shrinks first, then female, with buttonDelayTime between them.
	/// CharSelectOut2 waits for this whole coroutine, about 2 * buttonDelayTime, before it changes
	/// screens.
	/// </summary>
	IEnumerator<float> ButtonUntweens() {
		DLog.Log("Untweens in CharSelectMenu");
		InvisibleMale();
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		iTween.ScaleTo(maleSpriteGO, iTween.Hash("scale", Vector3.zero, "time", buttonScaleUpTime));
		yield return Timing.WaitForSeconds(buttonDelayTime);
		InvisibleFemale();
		MasterAudio.PlaySoundAndForget(sounds.soundMenuTweenDown);
		iTween.ScaleTo(femaleSpriteGO, iTween.Hash("scale", Vector3.zero, "time", buttonScaleUpTime));
		yield return Timing.WaitForSeconds(buttonDelayTime);
	}

	/// <summary>
	/// Plays the back sound, sets the logo direction flags to backward, and activates
	/// backBtnBlocker so the back button stays covered until a Part2 step or BackButtonInteractive
	/// removes it. The level case differs from the others: it switches straight to the ability
	/// state and brings abilities in without waiting on an out tween.
	/// </summary>
	public void OnBackButtonHit() {
		DLog.Log("Menu mode is: " + mmScript.mmState);

		MasterAudio.PlaySoundAndForget(sounds.soundMenuBack);
		LogoRotateTweens.bGoingBack = true;
		LogoRotateTweens.bGoingForward = false;
		abilityMenu.contButton = false;
		backBtnBlocker.SetActive(true);

		if(mmScript.mmState == mainMenuState.mode) {
			DLog.Log("Mode menu back button function");
			modeMenu.movingBack = true;
			modeMenu.moveToControls = false;
			modeMenu.ModeMenuOut();
		} else if(mmScript.mmState == mainMenuState.gender) {
			DLog.Log("Char select out");
			// Clearing both flags makes CharSelectOut2 fall through to ModeMenu.ModeSelectIn, the
			// screen before gender.
			moveToAbilities = false;
			modeMenu.moveToControls = false;
			CharSelectOut();
		} else if(mmScript.mmState == mainMenuState.controls) {
			moveToAbilities = false;
			moveToControls = false;
			ControlMenuOut();
		} else if(mmScript.mmState == mainMenuState.ability) {
			abilityMenu.AbilitiesOut(false);
		} else if(mmScript.mmState == mainMenuState.level) {
			mmScript.mmState = mainMenuState.ability;
			MenuState.UpdateMenuState(ActiveMenu.Ability, null);
			lsm.LevelSelectOut();
			abilityMenu.BringInAbilities();
		}
	}

	/// <summary>
	/// Removes the blocker and redraws the back button so it accepts presses again.
	/// </summary>
	public void BackButtonInteractive() {
		backBtnBlocker.SetActive(false);
		btnBack.IsInteractive = true;
		btnBack.Invalidate();
	}

	/// <summary>
	/// Only asks the df GUI to redraw every control.
	/// </summary>
	public void ContButtonInteractive() {
		dfGUIManager.RefreshAll();
	}

	/// <summary>
	/// Advances one screen based on mmState, logging the choice to Unity Analytics on the gender,
	/// controls and ability screens. An AppOptions.controls or playerSpecial value outside the
	/// listed cases sends no event but still advances.
	/// </summary>
	public void OnContButtonHit() {
		DLog.Log("State on cont button hit: " + mmScript.mmState);

		LogoRotateTweens.bGoingForward = true;
		LogoRotateTweens.bGoingBack = false;

		if(mmScript.mmState == mainMenuState.gender) {
			if(AppOptions.bGlobalIsMale) {
				Analytics.CustomEvent("GenderChosen", new Dictionary<string, object>
				{
					{ "Gendered", "Male" }
				});
			} else {
				Analytics.CustomEvent("GenderChosen", new Dictionary<string, object>
				{
					{ "Gendered", "Female" }
				});
			}


			MasterAudio.PlaySoundAndForget(sounds.soundMenuConfirm);
			// With moveToControls set and moveToAbilities cleared, CharSelectOut2 goes on to
			// ControlMenuIn.
			moveToControls = true;
			moveToAbilities = false; //Don't want to move to abilities in ref to character select only
			CharSelectOut();
		} else if(mmScript.mmState == mainMenuState.mode) {
			MasterAudio.PlaySoundAndForget(sounds.soundMenuConfirm);
			modeMenu.moveToControls = true;
			modeMenu.ModeMenuOut();
		} else if(mmScript.mmState == mainMenuState.controls) {
			if(AppOptions.controls == 3) {
				Analytics.CustomEvent("ControlsSelected", new Dictionary<string, object>
				{
					{ "Controlled", "Vpad" }
				});
			} else if(AppOptions.controls == 1) {
				Analytics.CustomEvent("ControlsSelected", new Dictionary<string, object>
				{
					{ "Controlled", "Joystick" }
				});
			} else if(AppOptions.controls == 2) {
				Analytics.CustomEvent("ControlsSelected", new Dictionary<string, object>
				{
					{ "Controlled", "Tilt" }
				});
			}
			MasterAudio.PlaySoundAndForget(sounds.soundMenuConfirm);
			moveToControls = false;
			// moveToAbilities is set, but leaving the controls screen goes through ControlMenuOut,
			// and ControlMenuOut2 picks the next screen from LogoRotateTweens.bGoingForward, set
			// true above.
			moveToAbilities = true;
			//Check if calibration has been done - if not, do calibration, tween out menu when done
			if(AppOptions.controls == 2 && calibrated == false) {
				DLog.Log("Start Coroutine TiltCalibrate");
				Timing.RunCoroutine(TiltCalibrate());
			} else {
				ControlMenuOut();
			}
		} else if(mmScript.mmState == mainMenuState.ability) {
			if(AppOptions.playerSpecial == 1) {
				Analytics.CustomEvent("AbilitySelected", new Dictionary<string, object>
				{
					{ "Abilitied", "Block" }
				});
			} else if(AppOptions.playerSpecial == 2) {
				Analytics.CustomEvent("AbilitySelected", new Dictionary<string, object>
				{
					{ "Abilitied", "Bolt" }
				});
			} else if(AppOptions.playerSpecial == 3) {
				Analytics.CustomEvent("AbilitySelected", new Dictionary<string, object>
				{
					{ "Abilitied", "Shot" }
				});
			} else if(AppOptions.playerSpecial == 4) {
				Analytics.CustomEvent("AbilitySelected", new Dictionary<string, object>
				{
					{ "Abilitied", "Bomb" }
				});
			} else if(AppOptions.playerSpecial == 5) {
				Analytics.CustomEvent("AbilitySelected", new Dictionary<string, object>
				{
					{ "Abilitied", "Dash" }
				});
			} else if(AppOptions.playerSpecial == 6) {
				Analytics.CustomEvent("AbilitySelected", new Dictionary<string, object>
				{
					{ "Abilitied", "Teleport" }
				});
			}

			// Premium or endless players start the game from the ability screen. iTween.Stop and
			// DOTween.Clear stop every running tween of both libraries, including menu fades
			// started in this class, before the game begins.
			if(DKUnityIAP.hasPremium || AppOptions.endless) {
				DLog.Log("Should be fading otu");
				iTween.Stop();
				DOTween.Clear(false);

				// "DefaultsSet" is written as 1 whenever a game is started from this menu.
				SPrefs.SetInt("DefaultsSet", 1);
				abilityUI.ChangeDisplay();
				MasterAudio.PlaySoundAndForget(sounds.soundGameStart);

				manager.reset = false; //Setting this to false so the camera doesn't jump to its initial view at game start - but only when coming from the main menu
				abilityMenu.AbilitiesOut(true);
			} else {
				MasterAudio.PlaySoundAndForget(sounds.soundMenuConfirm);
				menuButtons.ContButtonOut();
				contButton = false;
				abilityMenu.AbilitiesOut(true);
			}
		} else if(mmScript.mmState == mainMenuState.level) {
			// Final step: commits the level choice and starts the game, in the same way as the
			// premium path above.
			lsm.LevelSelectOut();

			iTween.Stop();
			DOTween.Clear(false);

			SPrefs.SetInt("DefaultsSet", 1);
			lsm.CommitChanges();
			abilityUI.ChangeDisplay();
			MasterAudio.PlaySoundAndForget(sounds.soundGameStart);

			manager.reset = false; //Setting this to false so the camera doesn't jump to its initial view at game start - but only when coming from the main menu
			manager.StartGame();
		}
	}

	/// <summary>
	/// Polls calibrated once a frame. Only Dismiss sets it true, so the controls menu stays up
	/// until the calibration panel is dismissed, however long that takes.
	/// </summary>
	IEnumerator<float> TiltCalibrate() {
		DLog.Log("Calibration coroutine");

		TiltCalibration();

		//We can just check to see when calibration is done with mm calibrated bool
		while(calibrated == false) {
			yield return Timing.WaitForOneFrame;
		}
		MasterAudio.PlaySoundAndForget(sounds.soundMenuConfirm);
		ControlMenuOut();
	}


	/// <summary>
	/// Locks the gender buttons, fades whichever gender label is showing to 0 over 0.5 seconds,
	/// plays the out tween of the background that is showing, slides the buttons and scroll bar
	/// away, and removes the continue button. The next screen is chosen later in CharSelectOut2.
	/// </summary>
	private void CharSelectOut() {
		if(mmScript.mmState == mainMenuState.gender) {
			maleButton.IsInteractive = false;
			femaleButton.IsInteractive = false;
			femaleButton.IsInteractive = false;
		} else {
			DLog.Log("Main background visible1");
			mainBackground.IsVisible = true;
			maleButton.IsInteractive = false;
			femaleButton.IsInteractive = false;
		}

		DLog.Log("Char select out movetocontrols: " + moveToControls);
		if(maleLabel.IsVisible) {
			DOTween.To(() => maleLabel.Opacity, x => maleLabel.Opacity = x, 0, 0.5f);
		} else if(femaleLabel.IsVisible) {
			DOTween.To(() => femaleLabel.Opacity, x => femaleLabel.Opacity = x, 0, 0.5f);
		}

		// else-if is enough because the press methods keep at most one of the two flags set.
		if(bMaleVisible) {
			maleOut.Play();
			bMaleVisible = false;
		} else if(bFemaleVisible) {
			femaleOut.Play();
			bFemaleVisible = false;
		}

		if(moveToControls == false || moveToAbilities == true) {
			DLog.Log("bMaleVisible: " + bMaleVisible + " Female: " + bFemaleVisible);
		}

		charButtonsOut.Play();
		scrollBarOut.Play();

		if(contButton == true) {
			menuButtons.ContButtonOut();
			contButton = false;
		}
	}

	/// <summary>
	/// Second half of leaving a screen, chosen by mmState. In the ability state it returns to the
	/// controls screen, but only when AbilityMenu is not restarting and GameplayManager is not
	/// starting a game.
	/// </summary>
	public void CharSelectOutPart2() {
		if(mmScript.mmState == mainMenuState.mode) {
			modeMenu.ModeSelectOut2();
		} else if(mmScript.mmState == mainMenuState.gender) {
			DLog.Log("Char select out part 2");
			Timing.RunCoroutine(CharSelectOut2());
		} else if(mmScript.mmState == mainMenuState.controls) {
			ControlMenuOut2();
		} else if(mmScript.mmState == mainMenuState.ability) {
			if(abilityMenu.restarting == false && gm.startingGame == false) {
				DLog.Log("Char select out part 2 - bring in gender");
				mmScript.mmState = mainMenuState.controls;
				MenuState.UpdateMenuState(ActiveMenu.Controls, null);
				ControlMenuIn();
			}
		} else if(mmScript.mmState == mainMenuState.level) {
			DLog.Log("Level state");
			lsm.LevelSelectIn();
		}
	}

	/// <summary>
	/// Waits for ButtonUntweens to finish, hides the gender and control elements, then picks the
	/// next screen: moveToAbilities wins over moveToControls, and with neither set the mode screen
	/// returns.
	/// </summary>
	IEnumerator<float> CharSelectOut2() {
		MEC.CoroutineHandle handle = Timing.RunCoroutine(ButtonUntweens());
		yield return Timing.WaitUntilDone(handle);
		scrollBarSprite.IsVisible = false;
		chooseLabel.IsVisible = false;
		knightLabel.IsVisible = false;

		controlMenuUp = false;
		joystickSprite.IsVisible = false;
		tiltSprite.IsVisible = false;
		vpadSprite.IsVisible = false;

		joystickButton.IsVisible = false;
		tiltButton.IsVisible = false;
		vpadButton.IsVisible = false;

		joystickButton.IsInteractive = false;
		tiltButton.IsInteractive = false;
		vpadButton.IsInteractive = false;

		chooseLabel.IsVisible = false;
		controlsLabel.IsVisible = false;


		if(moveToAbilities) {
			DLog.Log("MoveToAbilities true branch in CharSelectMenu.cs");
			scrollBarSprite.IsVisible = true;
			mainScript.mmState = mainMenuState.controls;
			abilityMenu.BringInAbilities();
		} else if(moveToControls) {
			DLog.Log("Moving to controls");
			ControlMenuIn();
		} else {
			modeMenu.ModeSelectIn();
		}
	}

	/// <summary>
	/// Sets the state to controls and shows the three scheme sprites as idle art while the buttons
	/// slide in; ControlMenuIn2 later replaces them with live buttons.
	/// </summary>
	public void ControlMenuIn() {
		mmScript.mmState = mainMenuState.controls;
		MenuState.UpdateMenuState(ActiveMenu.Controls, null);
		controlMenuUp = true;
		DLog.Log("Control menu in called");
		joystickSprite.IsVisible = true;
		tiltSprite.IsVisible = true;
		vpadSprite.IsVisible = true;

		scrollBar.IsVisible = true;

		chooseLabel.IsVisible = true;
		controlsLabel.IsVisible = true;

		ctrlTextBanner.IsVisible = true;
		twirlCover.IsVisible = true;
		twirlCoverIn.Play();

		bannerIn.Play();
		ctrlButtonsIn.Play();
		scrollBarIn.Play();

	}

	/// <summary>
	/// Makes the scheme buttons live and restores a selection. The joystick button is live only
	/// when CheckForController finds a pad; otherwise a disabled sprite takes its place. Note the
	/// two numberings: "DefaultControls" stores 0 joystick, 1 tilt, 2 touch pad, while
	/// AppOptions.controls uses 1 joystick, 2 tilt, 3 touch pad.
	/// </summary>
	public void ControlMenuIn2() {
		DLog.Log("ControlMenuIn2");
		joystickSprite.IsVisible = false;
		tiltSprite.IsVisible = false;
		vpadSprite.IsVisible = false;

		if(AppOptions.enableBotStat) {
			events.BotWasIncremented(ActiveMenu.Controls);
		}

		joystickButton.IsVisible = true;
		if(CheckForController() == false) {
			DLog.Log("No controller found in ControlMenuIn2");
			joystickButton.IsVisible = false;
			joystickButton.IsInteractive = false;
			joyDisabledSprite.IsVisible = true;
			joyDisabledSprite.IsInteractive = true;
			joyDisabledSprite.Invalidate();
			tiltButton.IsVisible = true;
			vpadButton.IsVisible = true;
			tiltButton.IsInteractive = true;
			vpadButton.IsInteractive = true;
			tiltDisabledSprite.IsVisible = false;
			vpadDisabledSprite.IsVisible = false;
		} else {
			DLog.Log("Controller found in ControlMenuIn2");
			joystickButton.IsInteractive = true;
			joystickButton.IsVisible = true;
			joyDisabledSprite.IsVisible = false;
			joyDisabledSprite.IsInteractive = false;
			joyDisabledSprite.Invalidate();
			joystickButton.Invalidate();
			tiltButton.IsVisible = true;
			tiltButton.IsInteractive = true;
			vpadButton.IsVisible = true;
			vpadButton.IsInteractive = true;
			tiltDisabledSprite.IsVisible = false;
		}
		backBtnBlocker.SetActive(false);
		btnBack.IsInteractive = true;
		btnBack.Invalidate();

		DLog.Log("HasKey DefaultControls? " + SPrefs.HasKey("DefaultControls"));
		if(SPrefs.HasKey("DefaultControls") == true) {
			DLog.Log("DefaultControls found: " + SPrefs.GetInt("DefaultControls"));
			// A saved value not listed here selects nothing beyond the button states set above. A
			// saved joystick falls back to touch pad while no controller is present.
			switch(SPrefs.GetInt("DefaultControls")) {
				case 0:
				if(CheckForController()) {
					PreviousSelection(joystickButton, joystickSprite, ctrlTextLabel);
					JoyPressDefault();
					break;
				}
				PreviousSelection(vpadButton, vpadSprite, ctrlTextLabel);
				vpadPressDefault();
				break;
				case 1:
				PreviousSelection(tiltButton, tiltSprite, ctrlTextLabel);
				TiltPressDefault();
				break;
				case 2:
				PreviousSelection(vpadButton, vpadSprite, ctrlTextLabel);
				vpadPressDefault();
				break;
			}
			if(contButton == false && AppOptions.bGenderSet == true && AppOptions.controlsSet == true) {
				contButtonIn.Play();
				contButton = true;
			}
		} else if(AppOptions.controlsSet) {
			DLog.Log("DefaultControls not found");
			switch(AppOptions.controls) {
				case 1:
				PreviousSelection(vpadButton, vpadSprite, ctrlTextLabel);
				vpadPressDefault();
				break;
				case 2:
				PreviousSelection(tiltButton, tiltSprite, ctrlTextLabel);
				TiltPressDefault();
				break;
				case 3:
				PreviousSelection(vpadButton, vpadSprite, ctrlTextLabel);
				vpadPressDefault();
				break;
			}
			if(contButton == false && AppOptions.bGenderSet == true && AppOptions.controlsSet == true) {
				contButtonIn.Play();
				contButton = true;
			}
		} else {
			// With neither a saved key nor a set scheme, touch pad is chosen. vpadPressDefault
			// writes "DefaultControls" = 2, so later visits take the first branch.
			vpadPressDefault();
		}
	}

	public void ControlMenuOut() {
		Timing.RunCoroutine(ControlMenuOutCoro());
	}

	/// <summary>
	/// Hides every control-screen element, then goes to abilities when the logo was moving forward
	/// and back to gender otherwise. It sets the state through mainScript, not mmScript.
	/// </summary>
	public void ControlMenuOut2() {
		controlMenuUp = false;
		joystickSprite.IsVisible = false;
		tiltSprite.IsVisible = false;
		vpadSprite.IsVisible = false;

		joystickButton.IsVisible = false;
		tiltButton.IsVisible = false;
		vpadButton.IsVisible = false;

		joystickButton.IsInteractive = false;
		tiltButton.IsInteractive = false;
		vpadButton.IsInteractive = false;

		chooseLabel.IsVisible = false;
		controlsLabel.IsVisible = false;

		if(LogoRotateTweens.bGoingForward == true) {
			//Move to ability menu
			mainScript.mmState = mainMenuState.ability;
			abilityMenu.BringInAbilities();
		} else {
			DLog.Log("ControlMenuOut2 - BringInCharSelect");
			mainScript.mmState = mainMenuState.gender;
			charSelect.BringInCharSelect();
		}
	}

	/// <summary>
	/// Slides the buttons and scroll bar out and fades the large sprite of the selected scheme
	/// (AppOptions.controls 1, 2 or 3), but only when that sprite is still visible.
	/// </summary>
	IEnumerator<float> ControlMenuOutCoro() {
		ctrlButtonsOut.Play();
		scrollBarOut.Play();
		twirlCoverOut.Play();

		switch(AppOptions.controls) {
			case 1:
			if(ctrlJoySprite.IsVisible) {
				joyOut.Play();
			}
			break;
			case 2:
			if(ctrlTiltSprite.IsVisible) {
				tiltOut.Play();
			}
			break;
			case 3:
			if(ctrlVpadSprite.IsVisible) {
				vpadOut.Play();
			}
			break;
		}

		if(contButton == true) {
			contButtonOut.Play();
			contButton = false;
		}
		yield return Timing.WaitForOneFrame;
	}

	public void OnJoystickPress() {
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		JoyPressDefault();
	}

	private void JoystickLabel() {
		textStrings.TryGetValue(3230, out retrievedText);

		FastString dialog = new FastString(32);
		dialog.Set(retrievedText);
		ctrlTextLabel.Text = string.Empty;
		Timing.RunCoroutine(Typewriter(dialog, ctrlTextLabel));
	}

	/// <summary>
	/// Saves joystick as 0 under "DefaultControls". The switch reads AppOptions.controls before it
	/// is overwritten with 1, so it fades out the previous scheme's sprite; setting controls first
	/// would lose that information.
	/// </summary>
	private void JoyPressDefault() {
		SPrefs.SetInt("DefaultControls", 0);
		AppOptions.controlsSet = true;

		//Tween out other visible things
		switch(AppOptions.controls) {
			case 2:
			if(ctrlTiltSprite.IsVisible) {
				tiltOut.Play();
			}
			break;
			case 3:
			if(ctrlVpadSprite.IsVisible) {
				vpadOut.Play();
			}
			break;
		}

		ctrlJoySprite.IsVisible = true;
		joyIn.Play();

		DLog.Log("Joystickset 3");
		AppOptions.controls = 1;

		joystickButton.IsVisible = false;
		joystickButton.IsInteractive = false;
		joystickSprite.IsVisible = true;
		joystickSprite.IsInteractive = true;
		// The selected sprite must be focusable so controller navigation can land on it.
		joystickSprite.CanFocus = true;

		vpadButton.IsVisible = true;
		vpadButton.IsInteractive = true;
		vpadSprite.IsVisible = false;

		tiltButton.IsVisible = true;
		tiltButton.IsInteractive = true;
		tiltSprite.IsVisible = false;

		joystickSprite.Focus();
		if(contButton == false && AppOptions.bGenderSet == true && AppOptions.controlsSet == true) {
			contButtonIn.Play();
			contButton = true;
		}

		joyAnim.Play();
		JoystickLabel();
	}

	/// <summary>
	/// Shows the no-controller message. The disabled sprite stops taking presses until
	/// JoyDisabledCoro re-enables it about 2.3 seconds later, so repeated taps cannot stack fades.
	/// </summary>
	public void OnJoyDisabledPress() {
		joyDisabledSprite.IsInteractive = false;
		noControllerLabel.IsVisible = true;
		DOTween.To(() => noControllerLabel.Opacity, x => noControllerLabel.Opacity = x, 1, 0.3f);
		Timing.RunCoroutine(JoyDisabledCoro());
	}

	/// <summary>
	/// Holds the message for 2 seconds, fades it out over 0.3 seconds, then makes the disabled
	/// joystick sprite tappable again.
	/// </summary>
	IEnumerator<float> JoyDisabledCoro() {
		yield return Timing.WaitForSeconds(2f);
		DOTween.To(() => noControllerLabel.Opacity, x => noControllerLabel.Opacity = x, 0f, 0.3f);
		yield return Timing.WaitForSeconds(0.3f);
		joyDisabledSprite.IsInteractive = true;
		joyDisabledSprite.Invalidate();
	}

	public void OnTiltPress() {
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		TiltPressDefault();
	}

	private void TiltLabel() {
		textStrings.TryGetValue(3220, out retrievedText);
		FastString dialog = new FastString(32);
		dialog.Set(retrievedText);
		ctrlTextLabel.Text = string.Empty;
		Timing.RunCoroutine(Typewriter(dialog, ctrlTextLabel));
	}

	/// <summary>
	/// Saves tilt as 1 and sets AppOptions.controls to 2 after fading the previous scheme's sprite.
	/// The joystick slot shows a live button only when a pad is connected. The calibration return
	/// button is hidden here.
	/// </summary>
	private void TiltPressDefault() {
		SPrefs.SetInt("DefaultControls", 1);
		AppOptions.controlsSet = true;

		//Tween out other visible things
		switch(AppOptions.controls) {
			case 1:
			if(ctrlJoySprite.IsVisible) {
				joyOut.Play();
			}
			break;
			case 3:
			if(ctrlVpadSprite.IsVisible) {
				vpadOut.Play();
			}
			break;
		}

		ctrlTiltSprite.IsVisible = true;
		tiltIn.Play();

		AppOptions.controls = 2;

		tiltButton.IsVisible = false;
		tiltButton.IsInteractive = false;
		tiltSprite.IsVisible = true;
		if(CheckForController()) {
			joystickButton.IsVisible = true;
			joystickButton.IsInteractive = true;
			joystickSprite.IsVisible = false;
		} else {
			joystickButton.IsVisible = false;
			joystickButton.IsInteractive = false;
			joyDisabledSprite.IsVisible = true;
			joyDisabledSprite.IsInteractive = true;
			joyDisabledSprite.Invalidate();
		}
		vpadButton.IsVisible = true;
		vpadButton.IsInteractive = true;
		vpadSprite.IsVisible = false;

		returnButton.IsVisible = false;
		returnButton.IsInteractive = false;

		if(contButton == false && AppOptions.bGenderSet == true && AppOptions.controlsSet == true) {
			contButtonIn.Play();
			contButton = true;
		}

		tiltAnim.Play();
		TiltLabel();
	}

	public void OnVpadPress() {
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		vpadPressDefault();
	}

	/// <summary>
	/// Saves touch pad as 2 and sets AppOptions.controls to 3, following the same order as
	/// JoyPressDefault and TiltPressDefault: fade out the old sprite, then record the new scheme.
	/// </summary>
	private void vpadPressDefault() {
		SPrefs.SetInt("DefaultControls", 2);
		AppOptions.controlsSet = true;

		switch(AppOptions.controls) {  //Tween everything out based on the selected setting
			case 1:
			if(ctrlJoySprite.IsVisible) {
				joyOut.Play();
			}
			break;
			case 2:
			if(ctrlTiltSprite.IsVisible) {
				tiltOut.Play();
			}
			break;
		}

		ctrlVpadSprite.IsVisible = true;
		vpadIn.Play();

		AppOptions.controls = 3;

		vpadButton.IsVisible = false;
		vpadButton.IsInteractive = false;
		vpadSprite.IsVisible = true;

		tiltButton.IsVisible = true;
		tiltButton.IsInteractive = true;
		tiltSprite.IsVisible = false;
		if(CheckForController()) {
			joystickButton.IsVisible = true;
			joystickButton.IsInteractive = true;
			joystickSprite.IsVisible = false;
		} else {
			joystickButton.IsVisible = false;
			joystickButton.IsInteractive = false;
			joyDisabledSprite.IsVisible = true;
			joyDisabledSprite.IsInteractive = true;
			joyDisabledSprite.Invalidate();
		}

		DLog.Log("Hit vpad button and contbutton = " + contButton);
		if(contButton == false && AppOptions.bGenderSet == true && AppOptions.controlsSet == true) {
			contButtonIn.Play();
			contButton = true;
		}
		touchAnim.Play();
		VpadLabel();
	}

	private void VpadLabel() {
		textStrings.TryGetValue(1330, out retrievedText);

		FastString dialog = new FastString(32);
		dialog.Set(retrievedText);
		ctrlTextLabel.Text = string.Empty;
		Timing.RunCoroutine(Typewriter(dialog, ctrlTextLabel));
	}

	/// <summary>
	/// Resets all three slots to their unselected buttons, using the disabled sprite for joystick
	/// when no pad is found, then turns the given button into its selected sprite and shows the
	/// description label.
	/// </summary>
	private void PreviousSelection(dfButton selectedButton, dfSprite selectedSprite, dfLabel selectedLabel) {
		tiltButton.IsVisible = true;
		tiltButton.IsInteractive = true;
		tiltSprite.IsVisible = false;
		if(CheckForController()) {
			joystickButton.IsVisible = true;
			joystickButton.IsInteractive = true;
			joystickSprite.IsVisible = false;
		} else {
			joystickButton.IsVisible = false;
			joystickButton.IsInteractive = false;
			joyDisabledSprite.IsVisible = true;
			joyDisabledSprite.IsInteractive = true;
			joyDisabledSprite.Invalidate();
		}
		vpadButton.IsVisible = true;
		vpadButton.IsInteractive = true;
		vpadSprite.IsVisible = false;

		selectedButton.IsVisible = false;
		selectedButton.IsInteractive = false;
		selectedSprite.IsVisible = true;
		selectedLabel.IsVisible = true;
		DLog.Log("Label " + selectedLabel.name + " is visible " + selectedLabel.IsVisible.ToString());
	}

	/// <summary>
	/// Activates the calibration panel at ZOrder 100 and spawns a full-screen cover from PoolBoss
	/// under the "UIManager" object at ZOrder 99, just beneath the panel. Indexes 0 here and 1 in
	/// Dismiss rely on the cover prefab having at least two dfTweenFloat components in that order.
	/// </summary>
	public void BringInCalibrate() {
		calibPanel.gameObject.SetActive(true);
		DLog.Log("BringInCalibrate");
		calibPanel.ZOrder = 100;
		calibPanel.IsInteractive = true;
		calibPanel.Opacity = 0f;

		calibIn.Play();
		calibPanel.IsVisible = true;

		Transform uiRoot = GameObject.FindGameObjectWithTag("UIManager").transform;
		coverInstance = PoolBoss.Spawn(fullCover, transform.position, Quaternion.identity, uiRoot);
		dfSprite coverSprite = coverInstance.GetComponent<dfSprite>();
		coverSprite.IsVisible = true;
		coverSprite.ZOrder = calibPanel.ZOrder - 1;
		dfTweenFloat[] floats = coverSprite.GetComponents<dfTweenFloat>();
		floats[0].Play();
	}

	public void DismissCalibrate() {
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMinor);
		Timing.RunCoroutine(Dismiss());
	}

	/// <summary>
	/// Plays the cover's second tween and the panel out tween, then waits 0.75 seconds of real
	/// time, which is unaffected by Time.timeScale. Only then does it set calibrated, which
	/// releases TiltCalibrate. coverInstance must have been spawned by BringInCalibrate or
	/// TiltCalibration before this runs.
	/// </summary>
	IEnumerator<float> Dismiss() {
		DLog.Log("Dismiss calibration coroutine");

		dfSprite coverSprite = coverInstance.GetComponent<dfSprite>();
		dfTweenFloat[] floats = coverSprite.GetComponents<dfTweenFloat>();
		floats[1].Play();
		calibOut.Play();
		calibPanel.IsInteractive = false;

		//Time delay
		float delayEndTime = Time.realtimeSinceStartup + 0.75f;
		while(Time.realtimeSinceStartup < delayEndTime) {
			yield return Timing.WaitForOneFrame;
		}
		// Setting calibrated here, and nowhere else in this class, means a dismissed panel counts
		// as calibrated whether or not Calibrate ran.
		calibrated = true;

		DLog.Log("Dismiss() Calibrated? " + calibrated);

		PoolBoss.Despawn(coverInstance);
		calibPanel.IsVisible = false;

		gm.waitingForCalibration = false;
		calibPanel.gameObject.SetActive(false);

		//Disable main panel ui to save performance if it was activated for cal
		if(mmEnabledForCalib) {
			mmEnabledForCalib = false;
			am.OnMainDisable();
		}

	}

	public void StartCalibrate() {
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMajor);
		Timing.RunCoroutine(Calibrate());
	}

	public void ReturnButton() {
		MasterAudio.PlaySoundAndForget(sounds.soundButtonClickMinor);
		DismissCalibrate();
	}

	/// <summary>
	/// Shows the panel and cover in the same way as BringInCalibrate, but first resets the sprites
	/// to the base image, and does nothing once calibrated is true.
	/// </summary>
	public void TiltCalibration() {
		if(!calibrated) {
			calibInProgress.IsVisible = false;
			calibBase.IsVisible = true;

			calibPanel.IsInteractive = true;
			calibPanel.Opacity = 0f;
			calibPanel.ZOrder = 100;

			calibIn.Play();
			calibPanel.IsVisible = true;

			Transform uiRoot = GameObject.FindGameObjectWithTag("UIManager").transform;
			coverInstance = PoolBoss.Spawn(fullCover, transform.position, Quaternion.identity, uiRoot);
			dfSprite coverSprite = coverInstance.GetComponent<dfSprite>();
			coverSprite.IsVisible = true;
			coverSprite.ZOrder = calibPanel.ZOrder - 1;
			dfTweenFloat[] floats = coverSprite.GetComponents<dfTweenFloat>();
			floats[0].Play();
		}
	}

	public void CalibrateButton() {
		Timing.RunCoroutine(Calibrate());
	}

	/// <summary>
	/// Locks the calibrate button and sets calibrating so CalibVisual animates. It then waits for
	/// PlayerControl's tilt calibration, holds 2 more real-time seconds, and clears calibrating,
	/// which ends the animation loop.
	/// </summary>
	IEnumerator<float> Calibrate() {
		calibButton.IsInteractive = false;
		buttonOut.Play();
		calibrating = true;
		Timing.RunCoroutine(CalibVisual());
		DLog.Log("Calibrate called in CharSelectMenu");
		MEC.CoroutineHandle handle = Timing.RunCoroutine(pc.TiltCalibration());
		yield return Timing.WaitUntilDone(handle);
		float delayEndTime = Time.realtimeSinceStartup + 2f;
		while(Time.realtimeSinceStartup < delayEndTime) {
			yield return Timing.WaitForOneFrame;
		}
		calibrating = false;
	}

	/// <summary>
	/// While calibrating is true, the in-progress sprite alternates every 0.2 real seconds. Tracing
	/// i: it starts at calib1, the first pass sets calib2 (i becomes 2), the next sets calib1 (i
	/// wraps from 3 to 1), and so on. When the loop ends, it swaps to calibDone and the done sound,
	/// and after 0.5 seconds shows text 2450 and the return button.
	/// </summary>
	IEnumerator<float> CalibVisual() {
		calibInProgress.SpriteName = calib1;
		calibBase.IsVisible = false;
		calibInProgress.IsVisible = true;

		MasterAudio.PlaySoundAndForget(soundCalibrateLoop);
		textStrings.TryGetValue(2450, out retrievedText);
		// Text 2450 is read before the loop because retrievedText is shared and may be overwritten
		// by other lookups while this coroutine waits.
		string doneExtraText = retrievedText;

		int i = 1;
		while(calibrating) {
			switch(i) {
				case 1:
				calibInProgress.SpriteName = calib2;
				break;
				case 2:

				calibInProgress.SpriteName = calib1;
				break;
			}
			i++;
			if(i == 3) {
				i = 1;
			}

			float delayEndTime = Time.realtimeSinceStartup + 0.2f;
			while(Time.realtimeSinceStartup < delayEndTime) {
				yield return Timing.WaitForOneFrame;
			}
		}

		MasterAudio.StopAllOfSound(soundCalibrateLoop);
		MasterAudio.PlaySoundAndForget(soundCalibrateDone);

		calibDescription.Text = string.Empty;
		calibInProgress.SpriteName = calibDone;

		float delayEndTime2 = Time.realtimeSinceStartup + 0.5f;
		while(Time.realtimeSinceStartup < delayEndTime2) {
			yield return Timing.WaitForOneFrame;
		}

		calibDescription.Text = doneExtraText;
		textStrings.TryGetValue(1960, out retrievedText);
		returnButton.IsInteractive = true;
		returnButton.IsVisible = true;
		returnBtnIn.Play();
	}

	/// <summary>
	/// A connected pad forces the joystick scheme (AppOptions.controls 1) and disables the tilt and
	/// touch pad buttons. "DefaultControls" is not written here.
	/// </summary>
	public void ControllerConnected() {
		MasterAudio.PlaySoundAndForget(sounds.controllerSound, 1f, null, 0f, null);
		joystickButton.IsVisible = false;
		joystickButton.IsInteractive = false;
		joystickSprite.IsVisible = true;
		AppOptions.controlsSet = true;
		DLog.Log("Joystickset 4");
		AppOptions.controls = 1;
		vpadButton.State = dfButton.ButtonState.Disabled;
		vpadButton.IsInteractive = false;
		tiltButton.State = dfButton.ButtonState.Disabled;
		tiltButton.IsInteractive = false;

		if(contButton == false && AppOptions.bGenderSet == true && AppOptions.controlsSet == true) {
			contButtonIn.Play();
			contButton = true;
		}
	}

	/// <summary>
	/// Turns the joystick slot into a disabled button, re-enables tilt and touch pad, then
	/// reselects through the click handlers, so each restore plays a click sound.
	/// </summary>
	public void ControllerDisconnected() {
		MasterAudio.PlaySoundAndForget(sounds.controllerSound, 1f, null, 0f, null);
		joystickButton.IsVisible = true;
		joystickButton.IsInteractive = false;
		joystickButton.State = dfButton.ButtonState.Disabled;
		joystickSprite.IsVisible = false;
		vpadButton.State = dfButton.ButtonState.Default;
		tiltButton.State = dfButton.ButtonState.Default;
		vpadButton.IsInteractive = true;
		tiltButton.IsInteractive = true;
		// Value 1 reselects tilt and 2 touch pad; a saved joystick (0) falls back to touch pad, each
		// with a click sound.
		if(SPrefs.HasKey("DefaultControls") == true) {
			switch(SPrefs.GetInt("DefaultControls")) {
				case 1:
				OnTiltPress();
				break;
				case 2:
				OnVpadPress();
				break;
				case 0:
				OnVpadPress();
				break;
			}
		}
	}

	/// <summary>
	/// Shrinks the label's TextScale so the text fits its Size. The label is hidden while the full
	/// text is measured, then left empty at the fitted scale, ready to be typed. Example: a
	/// 200-wide label with text measuring 250 gives fitScaleFactor 0.8.
	/// </summary>
	public IEnumerator<float> TestScale(string text, dfLabel dialog) {
		// On a repeat call for the same label the cached original scale is restored before
		// measuring, so the result does not depend on an earlier shrink.
		if(origTextScale == 0 || (dialog != lastLabel)) {
			origTextScale = dialog.TextScale;
			lastLabel = dialog;
		} else {
			dialog.TextScale = origTextScale;
		}
		dialog.IsVisible = false;
		dialog.Text = text;
		using(dfFontRendererBase renderer = dialog.obtainRenderer()) {
			Vector2 size = renderer.MeasureString(text).RoundToInt();
			Vector2 newSize = new Vector2(size.x, size.y);
			float fitScaleFactor = 0f;

			// fitScaleFactor stays 0 when the text fits, and then the scale is left alone. When both
			// width and height overflow, the smaller of the two ratios is kept.
			if(newSize.x > dialog.Size.x) {
				fitScaleFactor = dialog.Size.x / newSize.x;
			}
			if(newSize.y > dialog.Size.y && (fitScaleFactor == 0f || dialog.Size.y / newSize.y < fitScaleFactor)) {
				fitScaleFactor = dialog.Size.y / newSize.y;
			}

			//Scale based on pixels
			if(fitScaleFactor != 0f) {
				// Snaps the shrink to a whole pixel size. With FontSize 32, TextScale 1 and
				// fitScaleFactor 0.7: floor(22.4) = 22, so fitScaleFactor becomes 22/32 = 0.6875 and
				// TextScale ends at 0.6875.
				int pixelSize = Mathf.FloorToInt(dialog.Font.FontSize * dialog.TextScale * fitScaleFactor);
				fitScaleFactor = pixelSize / (dialog.Font.FontSize * dialog.TextScale);
				dialog.TextScale = dialog.TextScale * fitScaleFactor;
			}

		}
		DLog.Log("Final text scale: " + dialog.TextScale);
		textScale = dialog.TextScale;
		dialog.Text = string.Empty;
		// The fitted scale is applied after TextScaleMode is switched off, so the value just
		// computed is the one the label keeps.
		dialog.TextScaleMode = dfTextScaleMode.None;
		dialog.IsVisible = true;
		dialog.TextScale = textScale;
		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Waits for TestScale to size the label, then appends one character per wait. Each 0.01-second
	/// wait ends on a frame, so at 60 fps a 50-character text appears one character per frame, over
	/// about 50 frames.
	/// </summary>
	IEnumerator<float> Typewriter(FastString text, dfLabel label) {
		FastString tempString = new FastString(32);
		tempString.Set(string.Empty);

		MEC.CoroutineHandle handle = Timing.RunCoroutine(TestScale(text.ToString(), label));
		yield return Timing.WaitUntilDone(handle);

		string fullText = text.ToString();
		for(int i = 0; i < fullText.Length; i++) {
			tempString.Append(fullText[i].ToString());
			label.Text = tempString.ToString();
			yield return Timing.WaitForSeconds(0.01f);

		}
		yield return Timing.WaitForOneFrame;
	}

	//Bool to check on focus gain
	public bool CheckForController() {
		//Check for connected controllers
		string[] joystickNames = Input.GetJoystickNames();
		// Unity can report a slot with an empty name, and only the first entry is checked. For
		// example, {"Pad"} counts as connected, while {""} and {"", "Pad"} do not.
		if(joystickNames.Length > 0) {
			if(joystickNames[0] != string.Empty) {
				DLog.Log("Controllers detected length: " + joystickNames.Length);
				foreach(string controller in joystickNames) {
					DLog.Log("Controller: " + controller);
				}
				return true;
			} else {
				DLog.Log("Just kidding there's no controller");
				return false;
			}
		} else {
			DLog.Log("No controllers detected");
			return false;
		}
	}

	/// <summary>
	/// Hides the large touch pad sprite. The press methods play vpadOut only while this sprite
	/// IsVisible, so it must be hidden once its fade is over.
	/// </summary>
	public void OnVpadTweenDone() {
		ctrlVpadSprite.IsVisible = false;
	}

	/// <summary>
	/// Same for the tilt sprite, which gates tiltOut.
	/// </summary>
	public void OnTiltTweenDone() {
		ctrlTiltSprite.IsVisible = false;
	}

	/// <summary>
	/// Same for the joystick sprite, which gates joyOut.
	/// </summary>
	public void OnJoyTweenDone() {
		ctrlJoySprite.IsVisible = false;
	}

	/// <summary>
	/// Hides the cover shown by ControlMenuIn.
	/// </summary>
	public void OnTwirlCoverTweenDone() {
		twirlCover.IsVisible = false;
	}

	/// <summary>
	/// Receives mmState writes from CharSelectOut2 and ControlMenuOut2; the rest of the class reads
	/// and writes the state through mmScript.
	/// </summary>
	public MainMenuScript mainScript;
	/// <summary>
	/// Target of BringInCharSelect when ControlMenuOut2 goes back to the gender screen.
	/// </summary>
	public CharSelectMenu charSelect;
	private PlayerControl pc;
	private GameplayManager gm;
	//CharSelect menu elements
	public dfButton btnBack;
	public dfButton btnContinue;
	public dfButton maleButton;
	public dfButton femaleButton;
	public dfSprite charSelectMain;
	public dfSprite scrollBarSprite;
	public dfSprite maleSprite;
	public dfSprite femaleSprite;
	public dfSprite maleBackground;
	public dfSprite femaleBackground;
	public dfSprite mainBackground;
	public dfSprite maleAnim;
	public dfSprite femaleAnim;

	public dfLabel chooseLabel;
	public dfLabel knightLabel;

	public dfLabel modeChooseLabel;
	public dfLabel modeLabel;

	public dfLabel calibLabel;
	public dfLabel returnLabel;

	Vector3 backButtonOrigPos;
	Vector3 contButtonOrigPos;

	//Backbutton things
	public dfTweenVector3 btnBackTweenIn;
	public dfTweenVector3 btnContTweenIn;
	public dfTweenVector3 btnBackTweenOut;
	public dfTweenVector3 btnContTweenOut;
	public dfTweenVector3 scrollBarIn;
	public dfTweenVector3 scrollBarOut;

	public dfTweenFloat maleIn;
	public dfTweenFloat maleOut;
	public dfTweenFloat femaleIn;
	public dfTweenFloat femaleOut;

	/// <summary>
	/// True while the continue button is shown. Press methods set it when they tween the button in;
	/// the out paths clear it.
	/// </summary>
	private bool contButton;

	/// <summary>
	/// Read by CharSelectOut2 to move on from gender to the controls screen.
	/// </summary>
	public bool moveToControls;

	public LogoRotateTweens mainMenu;
	public MainMenuScript mmScript;
	public ModeMenu modeMenu;
	public GenericButtonPositions menuButtons;

	public AbilityMenu abilityMenu;

	public GameplayManager manager;

	/// <summary>
	/// Checked before moveToControls in CharSelectOut2, so it wins when both are set.
	/// </summary>
	public bool moveToAbilities;

	/// <summary>
	/// Tracks which gender background is faded in; the press methods keep at most one of the two
	/// set.
	/// </summary>
	private bool bMaleVisible;
	private bool bFemaleVisible;

	public GameEvents events;

	public SpecialAbilityUI abilityUI;

	public LevelSelectMenu lsm;

	//For menu sfx
	private MainMenuSounds sounds;

	public dfSprite whiteCover;
	public dfSprite mainMenuRoot;
	public dfTweenFloat whiteIn;
	public dfTweenFloat whiteOut;

	public dfSprite joystickSprite;
	public dfSprite tiltSprite;
	public dfSprite vpadSprite;
	public dfSprite scrollBar; //outside things to be made visible
	public dfSprite calibBase;
	public dfSprite calibInProgress;

	/// <summary>
	/// Sprite names for calibration: calib1 and calib2 alternate in CalibVisual, and calibDone is
	/// shown at the end.
	/// </summary>
	public string calib1;
	public string calib2;
	public string calibDone;
	public string cablibBaseString;

	public dfLabel noControllerLabel;
	public dfButton joystickButton;
	public dfButton tiltButton;
	public dfButton vpadButton;
	public dfButton returnButton;

	public dfSprite joyDisabledSprite;
	public dfSprite tiltDisabledSprite;
	public dfSprite vpadDisabledSprite;

	public dfLabel controlsLabel;

	public dfTweenVector3 contButtonIn;
	public dfTweenVector3 contButtonOut;

	public dfSprite calibPanel;
	public dfLabel calibHeader;
	public dfLabel calibDescription;
	public dfButton calibButton;
	public dfTweenFloat calibIn;
	public dfTweenFloat calibOut;

	public Transform fullCover;
	/// <summary>
	/// Pooled cover spawned by BringInCalibrate or TiltCalibration and despawned by Dismiss.
	/// </summary>
	private Transform coverInstance;

	/// <summary>
	/// Loop flag: Calibrate sets and clears it, and CalibVisual animates while it is true.
	/// </summary>
	private bool calibrating;
	/// <summary>
	/// Becomes true only in Dismiss. While it is false, choosing tilt and pressing continue opens
	/// the calibration panel first.
	/// </summary>
	public bool calibrated;
	internal string controllerConnect;
	internal string controllerDisconnect;

	internal bool controlMenuUp;

	public dfTweenFloat buttonIn;
	public dfTweenFloat buttonOut;

	public dfTweenFloat returnBtnIn;
	public dfTweenFloat returnBtnOut;

	public GameObject femaleSpriteGO;
	public GameObject maleSpriteGO;
	public GameObject backBtnBlocker;

	/// <summary>
	/// Seconds before the first figure pops in, in ButtonTweens.
	/// </summary>
	public float buttonInitialDelay;
	/// <summary>
	/// Gap between the two figures in both ButtonTweens and ButtonUntweens.
	/// </summary>
	public float buttonDelayTime;
	/// <summary>
	/// Duration of each figure's grow and shrink.
	/// </summary>
	public float buttonScaleUpTime;

	public dfLabel maleLabel;
	public dfLabel femaleLabel;
	public dfSprite charButtonsRoot;
	public dfTweenVector3 charButtonsIn;
	public dfTweenVector3 charButtonsOut;

	public dfTweenVector3 ctrlButtonsIn;
	public dfTweenVector3 ctrlButtonsOut;
	public dfSprite controlButtonsRoot;
	public dfSprite controlBanner;
	public dfSprite ctrlVpadSprite;
	public dfSprite ctrlTiltSprite;
	public dfSprite ctrlJoySprite;
	public dfTweenFloat vpadIn;
	public dfTweenFloat vpadOut;
	public dfTweenFloat tiltIn;
	public dfTweenFloat tiltOut;
	public dfTweenFloat joyIn;
	public dfTweenFloat joyOut;

	public dfSprite ctrlTextBanner;
	public dfSprite twirlCover;
	public dfLabel ctrlTextLabel;
	public dfTweenFloat bannerIn;
	public dfTweenFloat bannerOut;
	public dfTweenFloat twirlCoverIn;
	public dfTweenFloat twirlCoverOut;

	[SoundGroup]
	public string soundCalibrateLoop;
	[SoundGroup]
	public string soundCalibrateDone;

	/// <summary>
	/// Number-keyed text from the "Dict" object's DialogContainer; it is null until GetStrings
	/// first runs.
	/// </summary>
	Dictionary<int, string> textStrings;
	/// <summary>
	/// Shared out-target for every TryGetValue, so each value must be used before the next lookup
	/// overwrites it.
	/// </summary>
	string retrievedText;

	/// <summary>
	/// Hooks GetStrings to the static language event so visible static labels follow language
	/// changes.
	/// </summary>
	private void OnEnable() {
		GameEvents.changedLanguage += GetStrings;
	}

	/// <summary>
	/// Unhooks the handler so the static event does not keep calling a disabled menu.
	/// </summary>
	private void OnDisable() {
		GameEvents.changedLanguage -= GetStrings;
	}
}
