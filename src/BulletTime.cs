/*
 * Eases Time.timeScale down to minTimeScale and back over transitionTime. It starts either from
 * the static engageBT flag or from EngageBulletTime. Each engage kills any running
 * ToggleBulletTime and starts a new one that flips the on/off state. When turning on, EndingBT
 * waits until the scale reaches minTimeScale. BulletTimeDone then waits 0.5 s, resets the flags
 * and engages again to ease back to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class BulletTime : MonoBehaviour
{
	private bool isBulletTime;
	public Animator anim;
	private bool ending;
	private bool engaged;

	public dfLabel mayhemLabel;

	public float minTimeScale = 0.25f;
	public float transitionTime = 1f;


	public static bool engageBT = false;

	private void Update()
	{
		if (engageBT) {
			engageBT = false;
			engaged = true;
			anim.SetBool ("Shake", true);
			Timing.KillCoroutines ("ToggleBulletTime");
			Timing.RunCoroutine (ToggleBulletTime (), gameObject.GetInstanceID (), "ToggleBulletTime");
		}
	}

	public void EngageBulletTime()
	{
		engageBT = false;
		engaged = true;
		anim.SetBool ("Shake", true);
		Timing.KillCoroutines ("ToggleBulletTime");
		Timing.RunCoroutine (ToggleBulletTime (), gameObject.GetInstanceID (), "ToggleBulletTime");
	}

	private IEnumerator<float> EndingBT()
	{
		while (!ending) {
			// Exact equality works because Mathf.Lerp clamps t to 1, so the last frame writes
			// minTimeScale itself.
			if ((Time.timeScale == minTimeScale) && !ending && engaged) {
				ending = true;
				Timing.RunCoroutine (BulletTimeDone (), gameObject.GetInstanceID ());
			}
			yield return Timing.WaitForOneFrame;
		}
	}

	private IEnumerator<float> ToggleBulletTime()
	{
		isBulletTime = !isBulletTime;

		if (isBulletTime)
		{
			Timing.RunCoroutine (EndingBT (), gameObject.GetInstanceID());
		} 

		float start = Time.timeScale;
		float target = isBulletTime ? minTimeScale : 1f;
		float lastTick = Time.realtimeSinceStartup;
		float t = 0f;

		while (t <= 1.0f)
		{
			// t rises each frame from elapsed time divided by transitionTime, and the loop ends
			// once it passes 1.
			t += (Time.realtimeSinceStartup - lastTick) * (1.0f / transitionTime);
			t += Time.deltaTime * (1.0f / transitionTime);
			lastTick = Time.realtimeSinceStartup;
			Time.timeScale = Mathf.Lerp(start, target, t);
			// The physics step scales with time, so at a scale of 0.25 it becomes 0.005 s.
			Time.fixedDeltaTime = 0.02F * Time.timeScale;
			yield return Timing.WaitForOneFrame;
		}
	}

	private IEnumerator<float> BulletTimeDone()
	{
		yield return Timing.WaitForSeconds (.5f);
		engageBT = true;
		if(MayhemTest.starting)
			MayhemTest.btDone = true;
		engaged = false;
		ending = false;
		EngageBulletTime ();
	}

	private void OnEnable()
	{
		GameEvents.gameReset += ResetGame;
	}

	private void OnDisable()
	{
		GameEvents.gameReset -= ResetGame;
	}

	private void ResetGame()
	{
		// Cleared on reset so a flag left set doesn't start bullet time in the next game.
		engaged = false;
		engageBT = false;
	}
}
