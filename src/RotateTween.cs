/*
 * Spins a logo around its z axis and runs its intro and menu-transition tweens. Update turns it
 * each frame unless lockRotation is set. Start (for a restart object), the game-start event and
 * MoveToChar all set that flag; StartMenuRestart and MoveToChar2 clear it. StartMenu grows the
 * parent from zero with an elastic ease after delayTime, unless the main menu is being skipped.
 * MainMoveOut should come before MainMoveIn, since the move-in returns to the position saved by
 * the move-out.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using DG.Tweening;

public class RotateTween : MonoBehaviour {

	public float delayTime;
	public float rotationAmount;
	public float rotationTime;
	public GameObject parent;
	public dfSprite logoBackground;
	public bool tweenDone;
	/// <summary>
	/// With the default 0 the logo does not spin. At 1 and a rotateSpeed of 10, it turns 10 degrees
	/// per second.
	/// </summary>
	public int constantRotSpeed = 0;
	Vector3 backgroundOrigPos;
	Vector3 logoOrigPos;
	bool velocityZero;
	public bool lockRotation;
	public dfSprite whiteCover;
	public dfTweenFloat whiteIn;
	public bool restartObject;

	public float mmAmplitude = 1.7f;
	public float mmPeriod = 1f;
		
	public float rotateSpeed = 10.0f;

	void Start(){
		if (restartObject) {
			lockRotation = true;
		}
		// Captured once so that StartMenuRestart can put the background back.
		backgroundOrigPos = logoBackground.Position;
	}
		
	void OnEnable(){
		GameEvents.gameStart += HandleGameStarted;
	}

	void OnDisable(){
		GameEvents.gameStart -= HandleGameStarted;
	}


	void HandleGameStarted (int level)
	{
		DLog.Log ("Game starting event in rotate tween", Color.magenta);
		lockRotation = true;
	}

	public void StartMenu(){
		DLog.Log ("StartMenu called in rotation tween.cs");
		if (!AppOptions.skipMainMenuStatic) {
			tweenDone = false;
			logoBackground.IsVisible = false;
			Timing.RunCoroutine (RotationTween ());
		}
	}

	public void StartMenuRestart(){
		lockRotation = false;
		tweenDone = false;
		logoBackground.Position = backgroundOrigPos;
		DLog.Log ("Main background visible3");
		logoBackground.IsVisible = true;
	}

	void Update() {
		if (!lockRotation) {
			transform.Rotate (0, 0, constantRotSpeed * rotateSpeed * Time.deltaTime);
		}
	}

	IEnumerator<float> RotationTween(){
		yield return Timing.WaitForSeconds (delayTime);
		// With From(), the parent scales up from zero to its current scale over rotationTime.
		parent.transform.DOScale (Vector3.zero, rotationTime).From().SetEase (Ease.OutElastic, mmAmplitude, mmPeriod);
		DLog.Log ("Main background visible4");
		logoBackground.IsVisible = true;
	}


	/// <summary>
	/// Only fades the white cover in from zero opacity. Nothing here grows or fades out.
	/// </summary>
	public void GrowAndFadeOut(){
		whiteCover.Opacity = 0f;
		whiteCover.IsVisible = true;
		whiteIn.Play ();
	}
		//Tween from main menu to character rotating
		public void MainMoveOut(){
			Timing.RunCoroutine (MoveToChar ());
		}

		IEnumerator<float> MoveToChar(){
		DLog.Log ("Move to char 1");
			// This value is where MoveToChar2 moves this object back to.
			logoOrigPos = transform.localPosition;
		transform.DOLocalMove(Vector3.zero, 0.25f);
		yield return Timing.WaitForSeconds (0.25f);

			// Spinning stops first, so the 0.15 s rotation back to zero is not fought by Update.
			lockRotation = true;

			tweenDone = false;

			iTween.RotateTo(this.gameObject, Vector3.zero, 0.15f);
	}

		public void MainMoveIn(){
			Timing.RunCoroutine (MoveToChar2());
		}

		IEnumerator<float> MoveToChar2(){
			DLog.Log ("Move to char 2");
			// Moves back to the local position stored by MoveToChar, then unlocks spinning after
			// the 0.5 s move.
			iTween.MoveTo (this.gameObject, iTween.Hash ("position", logoOrigPos, "time", 0.5f, "islocal", true));
			yield return Timing.WaitForSeconds (0.5f);
			lockRotation = false;
			tweenDone = true;
	}
		
}
