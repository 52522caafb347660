/*
 * Runs the control-scheme menu, where the player picks joystick, tilt or virtual pad, and the tilt
 * calibration panel that goes with it. Start caches scene objects, hides the choice widgets
 * through Setup and fills fixed labels from the dialog dictionary; GetStrings runs again whenever
 * the language-change event fires. ControlMenuIn shows the preview sprites, then ControlMenuIn2
 * swaps them for buttons and restores any earlier choice; ControlMenuOut plays the exit tweens,
 * and ControlMenuOut2 hides everything and passes control to the ability or character menu. Each
 * press handler saves the choice, shows that scheme's sprite in place of its button and types out
 * its label. The calibration methods spawn a darkening cover, run the player's tilt calibration
 * while animating sprites, then fade out and clear the gameplay manager's wait flag.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class NewControlMenu : MonoBehaviour {

	public dfSprite joystickSprite;
	public dfSprite tiltSprite;
	public dfSprite vpadSprite;
	public dfSprite scrollBar;
	public dfSprite calibBase;
	public dfSprite calibInProgress;
	public string calib1;
	public string calib2;
	public string calibDone;
	[SoundGroup]
	public string soundCalibrateLoop;
	[SoundGroup]
	public string soundCalibrateDone;
	public string cablibBaseString;
	public dfButton joystickButton;
	public dfButton tiltButton;
	public dfButton vpadButton;
	public dfButton btnBack;
	public dfButton returnButton;
	public dfLabel chooseLabel;
	public dfLabel controlsLabel;
	public dfLabel labelVpad;
	public dfLabel labelTilt;
	public dfLabel labelJoystick;
	public dfTweenVector3 scrollBarIn;
	public dfTweenVector3 scrollBarOut;
	public dfTweenVector3 contButtonIn;
	public dfTweenVector3 contButtonOut;
	public dfTweenFloat buttonIn;
	public dfTweenFloat buttonOut;
	public dfTweenFloat returnBtnIn;
	public dfTweenFloat returnBtnOut;
	public MainMenuScript mainScript;
	public CharSelectMenu charSelect;
	public AbilityMenu abilityMenu;
	/// <summary>
	/// True once the continue-button tween-in has played; it stops the tween replaying on every
	/// selection and is reset when the menu's out tween plays.
	/// </summary>
	bool contButton;
	internal bool controlMenuUp;
	PlayerControl pc;
	GameplayManager gm;


	public dfSprite calibPanel;

	public dfLabel calibHeader;
	public dfLabel calibDescription;
	public dfButton calibButton;
	public dfTweenFloat calibIn;
	public dfTweenFloat calibOut;

	public Transform fullCover;
	Transform coverInstance;

	/// <summary>
	/// Set by Calibrate for the whole calibration; CalibVisual's sprite loop runs only while it is
	/// true.
	/// </summary>
	bool calibrating;
	/// <summary>
	/// Set on dismissal. Once true, TiltCalibration no longer opens the panel.
	/// </summary>
	public bool calibrated;

	Dictionary<int, string> textStrings;
	/// <summary>
	/// Shared scratch value for every dictionary lookup, so each TryGetValue overwrites it. A
	/// missing key sets it to null.
	/// </summary>
	string retrievedText;
	internal string controllerConnect;
	internal string controllerDisconnect;
	MainMenuSounds sounds;

	dfGUIManager manager;
	// Use this for initialization
	void Start () {
		cablibBaseString = calibBase.SpriteName;
		manager = GameObject.FindGameObjectWithTag ("UIManager").GetComponent<dfGUIManager>();
		sounds = GameObject.FindGameObjectWithTag ("MMRoot").GetComponent<MainMenuSounds> ();
		gm = GameObject.FindGameObjectWithTag ("Scripts2").GetComponent<GameplayManager> ();
		// Setup runs before GetStrings and the PlayerControl lookup. The choice widgets start
		// hidden no matter what the scene had.
		Setup ();
		GetStrings ();
		pc = GameObject.FindGameObjectWithTag ("Player").GetComponent<PlayerControl> ();
	}

	void GetStrings(){
		// Only the fixed labels are refreshed here. The three choice labels are filled later by
		// the label methods or PreviousSelection.
		textStrings = GameObject.FindGameObjectWithTag ("Dict").GetComponent<DialogContainer> ().dialog;
		textStrings.TryGetValue (2400, out retrievedText);
		calibHeader.Text = retrievedText;
		textStrings.TryGetValue (2410, out retrievedText);
		calibDescription.Text = retrievedText;
		textStrings.TryGetValue (2420, out retrievedText);
		calibButton.Text = retrievedText;
		textStrings.TryGetValue (1960, out retrievedText);
		returnButton.Text = retrievedText;
		textStrings.TryGetValue (2860, out retrievedText);
		controllerConnect = retrievedText;
		textStrings.TryGetValue (2870, out retrievedText);
		controllerDisconnect = retrievedText;
	}

	void Setup(){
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
		labelJoystick.IsVisible = false;
		labelTilt.IsVisible = false;
		labelVpad.IsVisible = false;
		returnButton.IsInteractive = false;
		returnButton.IsVisible = false;
		calibBase.IsVisible = true;
		calibInProgress.IsVisible = false;
	}

	public void ControlMenuIn(){
		controlMenuUp = true;
		DLog.Log ("Control menu in called");
		joystickSprite.IsVisible = true;
		tiltSprite.IsVisible = true;
		vpadSprite.IsVisible = true;
		scrollBar.IsVisible = true;
		chooseLabel.IsVisible = true;
		controlsLabel.IsVisible = true;
		scrollBarIn.Play ();
	}

	/// <summary>
	/// Second stage of showing the menu: the preview sprites give way to the three buttons. If a
	/// choice was already saved, that choice is shown as selected.
	/// </summary>
	public void ControlMenuIn2(){
		joystickSprite.IsVisible = false;
		tiltSprite.IsVisible = false;
		vpadSprite.IsVisible = false;
		joystickButton.IsVisible = true;
		// With no controller, the joystick button is shown in its Disabled state and is not made
		// interactive.
		if (!CheckForController ()) {
			joystickButton.State = dfButton.ButtonState.Disabled;
		} else {
			joystickButton.IsInteractive = true;
		}
		tiltButton.IsVisible = true;
		vpadButton.IsVisible = true;
		tiltButton.IsInteractive = true;
		vpadButton.IsInteractive = true;
		btnBack.IsInteractive = true;
		btnBack.Invalidate ();
		// AppOptions.controls uses 1 for joystick, 2 for tilt and 3 for vpad. A saved joystick
		// choice falls back to vpad when no controller is found now.
		if (AppOptions.controlsSet) {
			switch(AppOptions.controls){
			case 1:
				if (CheckForController ()) {
					PreviousSelection (joystickButton, joystickSprite, labelJoystick);
				} else {
					PreviousSelection (vpadButton, vpadSprite, labelVpad);
				}
				break;
			case 2:
				PreviousSelection (tiltButton, tiltSprite, labelTilt);
				break;
			case 3:
				PreviousSelection (vpadButton, vpadSprite, labelVpad);
				break;
			}
			if (!contButton) {
				contButtonIn.Play ();
				contButton = true;
			}
		}
	}

	/// <summary>
	/// Only starts the exit tweens. Hiding the widgets and moving to the next menu happen in
	/// ControlMenuOut2.
	/// </summary>
	public void ControlMenuOut(){
		Timing.RunCoroutine (ControlMenuOutCoro ());
	}

	public void ControlMenuOut2(){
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

		// The direction of travel picks the next menu: forward goes to abilities, backward goes to
		// gender/character select.
		if (LogoRotateTweens.bGoingForward) {
			mainScript.mmState = mainMenuState.ability;
			abilityMenu.BringInAbilities ();
		} else {
			mainScript.mmState = mainMenuState.gender;
			charSelect.BringInCharSelect ();
		}
	}

	IEnumerator<float> ControlMenuOutCoro(){
		scrollBarOut.Play ();
		if (contButton) {
			contButtonOut.Play ();
			contButton = false;
		}
		yield return Timing.WaitForOneFrame;
	}

	public void OnJoystickPress(){
		MasterAudio.PlaySoundAndForget (sounds.soundButtonClickMajor);
		// The stored DefaultControls value counts from 0 (0 joystick, 1 tilt, 2 vpad), one below
		// AppOptions.controls for the same scheme.
		SPrefs.SetInt ("DefaultControls", 0);
		AppOptions.controlsSet = true;
		AppOptions.controls = 1;
		joystickButton.IsVisible = false;
		joystickButton.IsInteractive = false;
		joystickSprite.IsVisible = true;
		vpadButton.IsVisible = true;
		vpadButton.IsInteractive = true;
		vpadSprite.IsVisible = false;
		tiltButton.IsVisible = true;
		tiltButton.IsInteractive = true;
		tiltSprite.IsVisible = false;
		if (!contButton) {
			contButtonIn.Play ();
			contButton = true;
		}
		JoystickLabel ();
	}

	void JoystickLabel(){
		labelVpad.IsVisible = false;
		labelTilt.IsVisible = false;
		textStrings.TryGetValue (3230, out retrievedText);
		// The chosen label is cleared first, so Typewriter starts from empty text after TestScale
		// has sized it for the full string.
		FastString tempText = new FastString (32);
		tempText.Set (retrievedText);
		labelJoystick.Text = string.Empty;
		labelJoystick.IsVisible = true;
		Timing.RunCoroutine (Typewriter (tempText, labelJoystick));
	}

	public void OnTiltPress(){
		MasterAudio.PlaySoundAndForget (sounds.soundButtonClickMajor);
		SPrefs.SetInt ("DefaultControls", 1);
		AppOptions.controlsSet = true;
		AppOptions.controls = 2;
		tiltButton.IsVisible = false;
		tiltButton.IsInteractive = false;
		tiltSprite.IsVisible = true;
		joystickButton.IsVisible = true;
		// The joystick button can be clicked only if a controller is detected at the moment of
		// this press.
		joystickButton.IsInteractive = CheckForController ();
		joystickSprite.IsVisible = false;
		vpadButton.IsVisible = true;
		vpadButton.IsInteractive = true;
		vpadSprite.IsVisible = false;
		// Only the tilt handler hides the return button.
		returnButton.IsVisible = false;
		returnButton.IsInteractive = false;
		if (!contButton) {
			contButtonIn.Play ();
			contButton = true;
		}
		TiltLabel ();
	}

	void TiltLabel(){
		labelVpad.IsVisible = false;
		labelJoystick.IsVisible = false;
		textStrings.TryGetValue (3220, out retrievedText);
		FastString tempText = new FastString (32);
		tempText.Set (retrievedText);
		labelTilt.Text = string.Empty;
		labelTilt.IsVisible = true;
		Timing.RunCoroutine (Typewriter (tempText, labelTilt));
	}

	public void OnVpadPress(){
		MasterAudio.PlaySoundAndForget (sounds.soundButtonClickMajor);
		SPrefs.SetInt ("DefaultControls", 2);
		AppOptions.controlsSet = true;
		AppOptions.controls = 3;
		vpadButton.IsVisible = false;
		vpadButton.IsInteractive = false;
		vpadSprite.IsVisible = true;
		tiltButton.IsVisible = true;
		tiltButton.IsInteractive = true;
		tiltSprite.IsVisible = false;
		joystickButton.IsVisible = true;
		joystickButton.IsInteractive = CheckForController ();
		joystickSprite.IsVisible = false;
		if (!contButton) {
			contButtonIn.Play ();
			contButton = true;
		}
		VpadLabel ();
	}

	void VpadLabel(){
		labelTilt.IsVisible = false;
		labelJoystick.IsVisible = false;
		textStrings.TryGetValue (1330, out retrievedText);
		FastString tempText = new FastString (32);
		tempText.Set (retrievedText);
		labelVpad.Text = string.Empty;
		labelVpad.IsVisible = true;
		Timing.RunCoroutine (Typewriter (tempText, labelVpad));
	}

	/// <summary>
	/// Resets all three schemes to unselected, then hides the selected button and shows its sprite.
	/// The joystick button is interactive only when a controller is found, but the selected button
	/// is always made non-interactive last. All three labels get their full text at once, with no
	/// typewriter, and only the selected label is left visible.
	/// </summary>
	void PreviousSelection(dfButton selectedButton, dfSprite selectedSprite, dfLabel selectedLabel){
		tiltButton.IsVisible = true;
		tiltButton.IsInteractive = true;
		tiltSprite.IsVisible = false;
		joystickButton.IsVisible = true;
		joystickButton.IsInteractive = CheckForController ();
		joystickSprite.IsVisible = false;
		vpadButton.IsVisible = true;
		vpadButton.IsInteractive = true;
		vpadSprite.IsVisible = false;
		selectedButton.IsVisible = false;
		selectedButton.IsInteractive = false;
		selectedSprite.IsVisible = true;

		textStrings.TryGetValue (1330, out retrievedText);
		labelVpad.Text = retrievedText;
		textStrings.TryGetValue (3220, out retrievedText);
		labelTilt.Text = retrievedText;
		textStrings.TryGetValue (3230, out retrievedText);
		labelJoystick.Text = retrievedText;

		labelTilt.IsVisible = false;
		labelJoystick.IsVisible = false;
		labelVpad.IsVisible = false;
		selectedLabel.IsVisible = true;
		DLog.Log ("Label " + selectedLabel.name + " is visible " + selectedLabel.IsVisible);
	}

	//brings up the calibration screen
	public void BringInCalibrate(){
		// The panel sits at ZOrder 100 and the cover just below it at 99, so the cover darkens
		// everything except the panel. The panel starts at opacity 0 so that calibIn can fade it
		// in.
		calibPanel.ZOrder = 100;
		calibPanel.IsInteractive = true;
		calibPanel.Opacity = 0f;
		calibIn.Play ();
		calibPanel.IsVisible = true;
		Transform parent = GameObject.FindGameObjectWithTag ("UIManager").transform;
		// The cover comes from the pool and is parented under the UI manager. Dismiss later
		// despawns this same instance.
		coverInstance = PoolBoss.Spawn (fullCover, transform.position, Quaternion.identity, parent);
		//set to be rt underneath calibrate panel
		dfSprite coverSprite = coverInstance.GetComponent<dfSprite>();
		coverSprite.IsVisible = true;
		coverSprite.ZOrder = calibPanel.ZOrder-1;
		//play fade in for it to darken
		dfTweenFloat[] coverTweens = coverSprite.GetComponents<dfTweenFloat> ();

		// The cover's tween components are used by index: the first fades it in here, and the
		// second fades it out in Dismiss.
		coverTweens [0].Play ();
	}

	public void DismissCalibrate(){
		MasterAudio.PlaySoundAndForget (sounds.soundButtonClickMinor);
		Timing.RunCoroutine (Dismiss ());
	}

	/// <summary>
	/// calibrated is set right away, before the wait, so TiltCalibration ignores calls during the
	/// fade-out. Despawning the cover, hiding the panel and releasing the gameplay wait all come
	/// 0.75 s after the out tweens start.
	/// </summary>
	IEnumerator<float> Dismiss(){
		DLog.Log ("Dismiss calibration coroutine");
		dfSprite coverSprite = coverInstance.GetComponent<dfSprite> ();
		dfTweenFloat[] coverTweens = coverSprite.GetComponents<dfTweenFloat> ();
		coverTweens [1].Play ();
		calibOut.Play ();
		//turn off input
		calibPanel.IsInteractive = false;
		calibrated = true;
		yield return Timing.WaitForSeconds (0.75f);

		//destroy the instance for the background cover
		PoolBoss.Despawn (coverInstance);
		calibPanel.IsVisible = false;
		gm.waitingForCalibration = false;
	}

	public void StartCalibrate(){
		MasterAudio.PlaySoundAndForget (sounds.soundButtonClickMajor);
		Timing.RunCoroutine (Calibrate ());
	}

	public void ReturnButton(){
		MasterAudio.PlaySoundAndForget (sounds.soundButtonClickMinor);
		DismissCalibrate ();
	}

	//bring up the calibration screen
	public void TiltCalibration(){
		// Does nothing once calibration has been dismissed. Otherwise it resets the panel to the
		// base sprite and opens it the same way BringInCalibrate does, replacing coverInstance
		// with a new pooled cover.
		if (!calibrated) {
			calibInProgress.IsVisible = false;
			calibBase.IsVisible = true;
			calibPanel.IsInteractive = true;
			calibPanel.Opacity = 0f;
			calibPanel.ZOrder = 100;
			calibIn.Play ();
			calibPanel.IsVisible = true;
			Transform parent = GameObject.FindGameObjectWithTag ("UIManager").transform;
			coverInstance = PoolBoss.Spawn (fullCover, transform.position, Quaternion.identity, parent);
			//set to be rt underneath calibrate panel
			dfSprite coverSprite = coverInstance.GetComponent<dfSprite> ();
			coverSprite.IsVisible = true;
			coverSprite.ZOrder = calibPanel.ZOrder - 1;
			//play fade in for it to darken
			dfTweenFloat[] coverTweens = coverSprite.GetComponents<dfTweenFloat> ();

			coverTweens [0].Play ();
		}
	}

	/// <summary>
	/// calibrating is set before CalibVisual starts so that its loop runs. The flag stays true
	/// until PlayerControl.TiltCalibration finishes plus 2 s more. That wait is measured with
	/// realtimeSinceStartup, so time scale does not affect it. Clearing the flag ends the visual
	/// loop.
	/// </summary>
	IEnumerator<float> Calibrate(){
		calibButton.IsInteractive = false;
		buttonOut.Play ();
		calibrating = true;
		Timing.RunCoroutine (CalibVisual ());
		DLog.Log ("Calibrate called in NewControlMenu");
		CoroutineHandle calibHandle = Timing.RunCoroutine (pc.TiltCalibration ());
		yield return Timing.WaitUntilDone (calibHandle);
		float delayEndTime = Time.realtimeSinceStartup + 2f;
		while (Time.realtimeSinceStartup < delayEndTime) {
			yield return Timing.WaitForOneFrame;
		}
		calibrating = false;
	}

	IEnumerator<float> CalibVisual(){
		calibInProgress.SpriteName = calib1;
		calibBase.IsVisible = false;
		calibInProgress.IsVisible = true;
		MasterAudio.PlaySoundAndForget (soundCalibrateLoop);
		// The completion text is read once, before the loop, and shown only after the done sprite
		// has appeared.
		textStrings.TryGetValue (2450, out retrievedText);
		string doneExtraText = retrievedText;
		int i = 1;
		// Alternates the sprite every 0.2 s of real time. With i=1 it shows calib2 and i becomes
		// 2; with i=2 it shows calib1, i reaches 3 and is reset to 1. The default branch is never
		// reached.
		while (calibrating) {
			switch (i) {
			case 1:
				calibInProgress.SpriteName = calib2;
				break;
			case 2:
				calibInProgress.SpriteName = calib1;
				break;
			default:
				break;
			}
			i++;
			if (i == 3)
				i = 1;
			float delayEndTime = Time.realtimeSinceStartup + 0.2f;
			while (Time.realtimeSinceStartup < delayEndTime) {
				yield return Timing.WaitForOneFrame;
			}
		}

		// After the loop the description is blanked, the done sprite shows for 0.5 s, and then the
		// completion text and the return button appear.
		MasterAudio.StopAllOfSound (soundCalibrateLoop);
		MasterAudio.PlaySoundAndForget (soundCalibrateDone);
		calibDescription.Text = string.Empty;
		calibInProgress.SpriteName = calibDone;
		float delayEndTime2 = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < delayEndTime2) {
			yield return Timing.WaitForOneFrame;
		}

		calibDescription.Text = doneExtraText;
		textStrings.TryGetValue (1960, out retrievedText);
		returnButton.IsInteractive = true;
		returnButton.IsVisible = true;
		returnBtnIn.Play ();
	}

	/// <summary>
	/// A newly connected controller forces the joystick scheme and disables the tilt and vpad
	/// buttons. It does not change the choice labels.
	/// </summary>
	public void ControllerConnected(){
		MasterAudio.PlaySoundAndForget (sounds.controllerSound);
		joystickButton.IsVisible = false;
		joystickButton.IsInteractive = false;
		joystickSprite.IsVisible = true;
		SPrefs.SetInt ("DefaultControls", 0);
		AppOptions.controlsSet = true;
		AppOptions.controls = 1;
		vpadButton.State = dfButton.ButtonState.Disabled;
		vpadButton.IsInteractive = false;
		tiltButton.State = dfButton.ButtonState.Disabled;
		tiltButton.IsInteractive = false;
		if (!contButton) {
			contButtonIn.Play ();
			contButton = true;
		}
	}

	/// <summary>
	/// Shows the joystick button in its Disabled state and re-enables tilt and vpad.
	/// </summary>
	public void ControllerDisconnected(){
		MasterAudio.PlaySoundAndForget (sounds.controllerSound);
		joystickButton.IsVisible = true;
		joystickButton.IsInteractive = false;
		joystickButton.State = dfButton.ButtonState.Disabled;
		joystickSprite.IsVisible = false;
		vpadButton.State = dfButton.ButtonState.Default;
		tiltButton.State = dfButton.ButtonState.Default;
		vpadButton.IsInteractive = true;
		tiltButton.IsInteractive = true;
		//check default controls, if not switch to the next chosen
		if (SPrefs.HasKey ("DefaultControls")) {
			// Stored tilt (1) and vpad (2) are selected again; a stored joystick (0) falls back to the vpad.
			int controlType = SPrefs.GetInt ("DefaultControls");
			switch (controlType) {
			case 1:
				OnTiltPress ();
				break;
			case 2:
				OnVpadPress ();
				break;
			// The press handler also rewrites DefaultControls, so a stored 0 becomes 2 after this.
			case 0:
				OnVpadPress ();
				break;
			default:
				break;
			}
		}
	}

	/// <summary>
	/// State shared across TestScale calls. origTextScale is 0 until the first measurement, and
	/// lastLabel records which label that scale belongs to.
	/// </summary>
	float textScale;
	float origTextScale;
	dfLabel lastLabel;

	public IEnumerator<float> TestScale(string text, dfLabel dialog){
		// A label's original scale is recorded once. On later calls for the same label it is
		// restored before measuring, so repeated calls do not shrink the text further each time.
		if (origTextScale == 0 || dialog != lastLabel) {
			origTextScale = dialog.TextScale;
			lastLabel = dialog;
		} else {
			dialog.TextScale = origTextScale;
		}

		dialog.IsVisible = false;
		dialog.Text = text;

		using( dfFontRendererBase renderer = dialog.obtainRenderer(false) )
		{
			Vector2 measured = renderer.MeasureString( text ).RoundToInt();
			Vector2 size = new Vector2 (measured.x, measured.y);

			float scale = 0;
				// horizontal scale
				if( size.x > dialog.Size.x )
				{
					scale = dialog.Size.x / size.x;
				}
				
				// vertical scale
				if( size.y > dialog.Size.y && (scale == 0 || dialog.Size.y / size.y < scale) )
				{
					scale = dialog.Size.y / size.y;
				}

			if( scale != 0 )
			{
				// Snaps to a whole font size. With FontSize 32, TextScale 1 and scale 0.7: 22.4
				// floors to 22, so the final scale is 22/32 = 0.6875.
				int newFont = Mathf.FloorToInt(dialog.Font.FontSize * dialog.TextScale * scale);

				scale = (newFont) / (dialog.Font.FontSize*dialog.TextScale);
				dialog.TextScale = dialog.TextScale * scale;
			}
		}

		DLog.Log ("Final text scale: " + dialog.TextScale);
		textScale = dialog.TextScale;
		// The measured text is removed so the label starts empty for the typewriter. TextScaleMode
		// is set to None and the computed scale is applied again.
		dialog.Text = string.Empty;
		dialog.TextScaleMode = dfTextScaleMode.None;
		dialog.IsVisible = true;
		dialog.TextScale = textScale;

		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Waits for TestScale so the label is sized for the whole string before any letter shows. It
	/// then rebuilds the text one character longer every 0.01 s, for example "a", "ab", "abc".
	/// </summary>
	IEnumerator<float> Typewriter(FastString text, dfLabel label){
		FastString tempString = new FastString (32);
		tempString.Set (string.Empty);
		CoroutineHandle handle = Timing.RunCoroutine (TestScale (text.ToString(), label));
		yield return Timing.WaitUntilDone (handle);

		foreach (char letter in text.ToString()) {
			tempString.Append (letter.ToString());
			label.Text = tempString.ToString();

			yield return Timing.WaitForSeconds (0.01f);
		}

		yield return Timing.WaitForOneFrame;
	}

	/// <summary>
	/// Only the first reported name is checked. An empty first name counts as no controller, and
	/// any non-empty first name returns true even if later entries are empty.
	/// </summary>
	public bool CheckForController(){
		string[] names = Input.GetJoystickNames ();
		if (names.Length > 0) {
			if (names[0] != string.Empty) {
				DLog.Log ("Controllers detected length: " + names.Length);
				foreach (string controller in names) {
					DLog.Log ("Controller: " + controller);
				}
				return true;
			} else {
				DLog.Log ("Just kidding there's no controller");
				return false;
			}
		} else {
			DLog.Log ("No controllers detected");
			return false;
		}
	}

	/// <summary>
	/// GetStrings follows language changes only while this component is enabled, and the handler is
	/// removed on disable.
	/// </summary>
	void OnEnable(){
		GameEvents.changedLanguage += GetStrings;
	}

	void OnDisable(){
		GameEvents.changedLanguage -= GetStrings;
	}
}
