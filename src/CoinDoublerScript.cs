/*
 * Offer window for the coin doubler, plus the static engaged flag that marks the doubler as
 * active. Start hides the window and sets engaged from whether the doubler was bought.
 * OfferSingleDoubler decides whether to show the offer, OfferIn opens it with tweens, and OfferOut
 * closes it and hands back to UnlockManager. OfferOutTweensDone hides the window's parts after the
 * fade. TempEnable turns the doubler on only until the next game reset, while Purchased keeps it
 * on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;

public class CoinDoublerScript : MonoBehaviour {

	public dfButton skipButtonTop;
	public dfButton skipButtonBtm;
	public dfButton skipButtonLeft;
	public dfButton skipButtonRight;
	public static bool temporary = false;
	public static bool engaged = false;
	public bool lastGameDoubled;
	public bool offerVisible = false;
	public dfSprite exitHolder;
	public dfButton exitBtn;
	public dfButton videoBtn;
	public AdManager adMan;
	public float randChance = .33f;
	public dfSlicedSprite headBanner;
	/// <summary>
	/// Icon size is captured in Start and restored on each open and close.
	/// </summary>
	private Vector2 iconSize;

	public dfSprite icon;
	public dfPanel offerBackground;
	public dfTweenFloat offerIn;
	public dfTweenFloat offerOut;
	public dfTweenFloat headerLabelIn;
	public dfTweenVector2 doublerIconUp;
	public dfLabel watchVidLabel;
	public dfLabel headerLabel;
	public dfLabel descriptionLabel;

	public UnlockManager unlockMan;

	[DarkTonic.MasterAudio.SoundGroup]
	public string windowOpen;
	[DarkTonic.MasterAudio.SoundGroup]
	public string windowClose;
	[DarkTonic.MasterAudio.SoundGroup]
	public string doublerGet;

	/// <summary>
	/// Dialog table keyed by number, filled in GetStrings.
	/// </summary>
	private Dictionary<int, string> textStrings;
	private string retrievedText;

	void Start () {
		skipButtonBtm.IsInteractive = false;
		skipButtonLeft.IsInteractive = false;
		skipButtonRight.IsInteractive = false;
		skipButtonTop.IsInteractive = false;
		iconSize = icon.Size;
		exitHolder.IsVisible = false;
		offerBackground.IsVisible = false;
		offerBackground.IsInteractive = false;
		offerBackground.IsEnabled = false;

		GetStrings();

		if (DKUnityIAP.hasCoinDoubler) {
			DLog.Log ("Has coing doubler in CDS");
			engaged = true;
		} else {
			DLog.Log ("Does NOT have coing doubler in CDS");
			engaged = false;
		}
	}

	private void GetStrings()
	{
		textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		textStrings.TryGetValue (736, out retrievedText); //watch this video...
		watchVidLabel.Text = retrievedText;
		textStrings.TryGetValue (6300, out retrievedText);
		headerLabel.Text = retrievedText;
		textStrings.TryGetValue (6310, out retrievedText);
		descriptionLabel.Text = retrievedText;
	}

	public bool OfferSingleDoubler()
	{
		// Never offered while engaged. A doubled last game skips one offer and clears the flag, so
		// the following call can offer again.
		if (engaged || lastGameDoubled) {
			lastGameDoubled = false;
			DLog.Log ("Returning false for CDS because engaged or last game");
			return false;
		}

		bool validInternet = (InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified);

		// Example: a roll of 0.2 with randChance 0.33 and a verified connection returns true.
		// Without NetVerified, it is false whatever the roll.
		if (UnityEngine.Random.Range (0f, 1f) <= randChance && validInternet) {
			DLog.Log ("Returning true for CDS");
			return true;
		}
		DLog.Log ("Returning false for CDS because rand");
		return false;
	}

	private void OnEnable()
	{
		GameEvents.gameReset += HandlegameReset;
		GameEvents.changedLanguage += GetStrings;
	}

	private void OnDisable()
	{
		GameEvents.gameReset -= HandlegameReset;
		GameEvents.changedLanguage -= GetStrings;
	}

	private void HandlegameReset()
	{
		// Only a temporary engagement ends at reset; a bought doubler keeps engaged true.
		if (temporary) {
			temporary = false;
			engaged = false;
		}
	}

	public void Purchased()
	{
		DKUnityIAP.hasCoinDoubler = true;
		engaged = true;
	}

	public void OfferIn()
	{		
		MenuState.UpdateMenuState (ActiveMenu.CoinDouble,null);
		skipButtonBtm.IsInteractive = true;
		skipButtonLeft.IsInteractive = true;
		skipButtonRight.IsInteractive = true;
		skipButtonTop.IsInteractive = true;

		// The four skip buttons are stretched across the screen edges on every open, so they match
		// the current resolution.
		skipButtonBtm.Width = Screen.width;
		skipButtonLeft.Height = Screen.height;
		skipButtonRight.Height = Screen.height;
		skipButtonTop.Width = Screen.width;

		MasterAudio.PlaySoundAndForget (windowOpen);
		Timing.RunCoroutine (OfferHeaderIn ());
		// The banner starts at width 50. OfferHeaderIn widens it to 320 over 0.3 s a frame later,
		// then HeaderLabelIn reveals the header.
		headBanner.Width = 50;
		headerLabel.IsVisible = false;
		offerVisible = true;
		offerBackground.IsEnabled = true;
		offerBackground.IsVisible = true;
		offerBackground.IsInteractive = true;

		icon.Size = iconSize;
		exitHolder.IsVisible = true;
		exitHolder.Opacity = 0;
		offerIn.Play ();
		exitBtn.IsInteractive = true;
		// The exit holder fades from 0 to 1 over the same length as the offerIn tween.
		DG.Tweening.DOTween.To (() => exitHolder.Opacity,
			x => exitHolder.Opacity = x,
			1f,
			offerIn.Length);
	}

	private IEnumerator<float> OfferHeaderIn()
	{
		yield return Timing.WaitForOneFrame;
		DG.Tweening.DOTween.To (() => headBanner.Width, x => headBanner.Width = x, 320, .3f).OnComplete (HeaderLabelIn);
	}

	private void HeaderLabelIn()
	{
		// With controls set to 1, presses are unblocked and focus moves to the video button.
		if (AppOptions.controls == 1) {
			InControlInputAdapter.blockPresses = false;
			videoBtn.Focus ();
		}
		if (AppOptions.enableBotStat) {
			unlockMan.store.events.BotWasIncremented (ActiveMenu.CoinDouble);
		}
		headerLabel.IsVisible = true;
		headerLabelIn.Play ();
	}

	public void OfferOut()
	{
		skipButtonBtm.IsInteractive = false;
		skipButtonLeft.IsInteractive = false;
		skipButtonRight.IsInteractive = false;
		skipButtonTop.IsInteractive = false;
		// Engaged at close plays the doubler icon tween and sound; otherwise only the close sound
		// plays.
		if (engaged) {
			doublerIconUp.Play ();
			MasterAudio.PlaySoundAndForget (doublerGet);
		} else
			MasterAudio.PlaySoundAndForget (windowClose);
		unlockMan.fromCDS = true;
		unlockMan.StartUnlocksOut ();
		offerVisible = false;
		offerBackground.IsInteractive = false;
		offerOut.Play ();

		// This fade also uses offerIn.Length. The window's parts are hidden only in
		// OfferOutTweensDone, once the fade ends.
		DG.Tweening.DOTween.To (() => exitHolder.Opacity,
			x => exitHolder.Opacity = x,
			0f,
			offerIn.Length).OnComplete(OfferOutTweensDone);
	}

	public void OfferOutTweensDone()
	{
		exitBtn.IsInteractive = false;
		exitHolder.IsVisible = false;
		icon.Size = iconSize;
		icon.Opacity = 1;
		offerBackground.IsVisible = false;
		offerBackground.IsEnabled = false;

	}

	public void TempEnable()
	{
		DLog.Log ("Enabling CDS", UnityEngine.Color.yellow);
		temporary = true;
		// Cleared by HandlegameReset on the next game reset.
		engaged = true;
	}

	public void WatchAd()
	{
		// The cdsAd flag is set on the ad manager before the incentivized ad is shown.
		adMan.cdsAd = true;
		adMan.ShowIncentivizedAd ();
	}
}
