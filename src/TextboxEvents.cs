/*
 * Drives a popup that asks the player to rate the app or send feedback. BringInRateApp waits one
 * second, shows the panel with the character sprite matching the player's gender flag, and plays
 * the rateIn tween group. The rate and exit buttons end by playing rateOut, and OnRateOutDone then
 * hides the panel, places the final score buttons and restores the menu state. While the component
 * is enabled, label texts are refilled from a shared dictionary each time GameEvents raises
 * changedLanguage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MEC;

public class TextboxEvents : MonoBehaviour {
	public dfButton yesBtn;
	public dfButton noBtn;
	public dfButton submitBtn;
	public dfLabel yesLabel;
	public dfLabel noLabel;
	public dfLabel yesLabel2;
	public dfLabel noLabel2;
	public dfLabel submitLabel;
	public dfLabel doneLabel;
	public dfLabel askLabel;
	public dfLabel askLabel2;
	public dfLabel improveLabel;
	public dfLabel thanksLabel;
	public dfLabel rateHeaderLabel;
	public dfLabel awesomeLabel;
	public dfLabel ratePleaseLabel;
	public dfLabel sendEmailLabel;
	public dfLabel rateItLabel;
	public dfLabel laterLabel;
	public dfSprite mainSprite;
	public dfSprite enjoyingSprite;
	public dfSprite responseSprite;
	public dfSprite thanksSprite;
	public dfSprite rateSprite;

	public dfSprite maleSprite;
	public dfSprite femaleSprite;

	string textStartStr;
	string feedback;	
	public dfTweenFloat enjoyingOut;
	public dfTweenFloat feedbackIn;
	public dfTweenFloat feedbackOut;
	public dfTweenFloat thanksIn;
	public dfTweenFloat rateSectionIn;
	public dfTweenGroup rateIn;
	public dfTweenGroup rateOut;
	public ScoreCalculator sc;

	//feedback
	private Dictionary <int,string> textStrings;
	/// <summary>
	/// Scratch target reused by every TryGetValue in GetStrings; a missing key leaves it null, so
	/// that label gets null text.
	/// </summary>
	string retrievedText;
	
	public string sender = "sender@evbevio.co";
	public string receiver = "feedback@evbevio.co";
	public string smtpPassword = "YOUR_SMTP_PASSWORD";
	public string smtpHost = "mail.hover.com";

	/// <summary>
	/// Hides the whole popup at scene start so it only appears once BringInRateApp runs.
	/// </summary>
	void Start () {
		mainSprite.IsVisible = false;
	}

	/// <summary>
	/// Copies five entries from the dictionary on the object tagged Dict into the labels by fixed
	/// keys; it runs only through the changedLanguage subscription made in OnEnable.
	/// </summary>
	void GetStrings () {
		textStrings = GameObject.FindGameObjectWithTag ("Dict").GetComponent<DialogContainer> ().dialog;
		textStrings.TryGetValue (7410, out retrievedText);
		askLabel.Text = retrievedText;
		textStrings.TryGetValue (4110, out retrievedText);
		askLabel2.Text = retrievedText;
		textStrings.TryGetValue (4120, out retrievedText);
		rateItLabel.Text = retrievedText;
		textStrings.TryGetValue (4130, out retrievedText);
		laterLabel.Text = retrievedText;
		textStrings.TryGetValue (4100, out retrievedText);
		rateHeaderLabel.Text = retrievedText;
	}
	
	public void BringInRateApp () {
		DLog.Log ("BringInRateApp");
		
		// The coroutine is started on MEC's Timing scheduler, so this method returns at once and
		// the panel appears one second later.
		Timing.RunCoroutine (BringInRateCoro ());
	}
	
	IEnumerator<float> BringInRateCoro () {
		
		yield return Timing.WaitForSeconds (1f);
		DLog.Log ("RateCoro going");
		
		mainSprite.IsVisible = true;
		enjoyingSprite.IsVisible = true;
		
		// Exactly one of the two character sprites is shown, chosen from the global gender flag.
		if (AppOptions.bGlobalIsMale) {
			maleSprite.IsVisible = true;
			femaleSprite.IsVisible = false;
		} else {
			maleSprite.IsVisible = false;
			femaleSprite.IsVisible = true;
		}
		
		rateIn.Play();
	}
	
	public void RateInDone () {
		// Only when AppOptions.controls is 1 does the popup take over the menu state;
		// OnRateOutDone reverts it under the same condition, so both checks must stay in step.
		if (AppOptions.controls == 1) {
			MenuState.UpdateMenuState (ActiveMenu.Rating, null);
			GameObject.FindGameObjectWithTag ("Scripts2").GetComponent<GameEvents>().ReadyButtons(ActiveMenu.Rating);
		}
		// Reported to GameEvents independently of the controls check.
		if (AppOptions.enableBotStat) {
			GameObject.FindGameObjectWithTag ("Scripts2").GetComponent<GameEvents>().BotWasIncremented(ActiveMenu.Rating);
		}
	}
	
	/// <summary>
	/// Opens the store page built from the app's own identifier, stores AppRated in SPrefs, then
	/// closes the popup through OnExitClick.
	/// </summary>
	public void OnYesButtonClick () {		
		//go to android play store
		Application.OpenURL ("http://play.google.com/store/apps/details?id=" + Application.identifier);
		sc.FinalButtonPos ();
		
		SPrefs.SetBool("AppRated", true);
		
		OnExitClick ();
	}
	
	/// <summary>
	/// Stores the same AppRated flag as OnYesButtonClick but opens no store page.
	/// </summary>
	public void OnYesRateClick () {
		SPrefs.SetBool ("AppRated", true);
		OnExitClick ();
	}
	
	/// <summary>
	/// Closes the popup without setting AppRated.
	/// </summary>
	public void OnNoRateClick () {
		OnExitClick ();
	}
	
	public void OnNoButtonClick () {
	}

	public void OnEnjoyingOutDone () {
		enjoyingSprite.IsVisible = false;
	}
	
	/// <summary>
	/// Builds a mailto address with an escaped subject and an empty body, hands it to the system,
	/// then swaps the feedback section for the thanks section.
	/// </summary>
	public void OnSubmitClick () {
		DLog.Log ("mail should open here");
		
		string email = "mailto:" + receiver + "?subject=" + MyEscapeURL ("Dizzy Knight feedback") + "&body=" ;
		
		DLog.Log ("Sending: " + email);
		
		Application.OpenURL (email);
		
		feedbackOut.Play ();
		thanksSprite.IsVisible = true;
		thanksIn.Play ();
		
		//activate final buttons
		sc.FinalButtonPos ();
	}
	
	
	/// <summary>
	/// EscapeUriString percent-encodes characters such as spaces, so a subject "a b" becomes
	/// "a%20b".
	/// </summary>
	string MyEscapeURL (string url) {
		return System.Uri.EscapeUriString(url);
	}
	
	public void OnExitClick () {
		rateOut.Play ();
	}
	
	public void OnRateOutDone () {
		mainSprite.IsVisible = false;
		//activate final buttons
		sc.FinalButtonPos ();
		if (AppOptions.controls == 1) {
			MenuState.RevertMenuState();
		}
	}

	public void OnFeedbackOutDone () {

	}

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps a disabled or destroyed popup from
	/// receiving language changes.
	/// </summary>
	void OnEnable () {
		GameEvents.changedLanguage += GetStrings;
	}

	void OnDisable () {
		GameEvents.changedLanguage -= GetStrings;
	}
}
