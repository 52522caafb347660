using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// A placed trap that stays out for timeOut seconds once enabled, then switches itself off.
/// </summary>
public class TrapTimeOut : MonoBehaviour
{
	public float timeOut = 30f;

	public void EnableTrap()
	{
		Timing.KillCoroutines(GetInstanceID());
		Timing.RunCoroutine(TimeOut(), GetInstanceID());
	}

	IEnumerator<float> TimeOut()
	{
		yield return Timing.WaitForSeconds(timeOut);
		gameObject.SetActive(false);
	}
}
