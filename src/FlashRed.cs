using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// Flashes a hit object's sprite red: BlinkRed once, RepeatFlashing over and over while the object
/// stays active (an enemy about to die). flashing is set while a flash runs.
/// </summary>
public class FlashRed : MonoBehaviour
{
	public Color flashColor = Color.red;
	public float flashTime = 0.1f;
	public bool flashing;

	public void BlinkRed(GameObject obj)
	{
		Timing.RunCoroutine(Flash(obj, false), GetInstanceID());
	}

	public void RepeatFlashing(GameObject obj)
	{
		Timing.KillCoroutines(GetInstanceID());
		Timing.RunCoroutine(Flash(obj, true), GetInstanceID());
	}

	IEnumerator<float> Flash(GameObject obj, bool repeat)
	{
		SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
		if (sr == null)
		{
			yield break;
		}
		flashing = true;
		do
		{
			sr.color = flashColor;
			yield return Timing.WaitForSeconds(flashTime);
			sr.color = Color.white;
			yield return Timing.WaitForSeconds(flashTime);
		} while (repeat && obj.activeInHierarchy);
		flashing = false;
	}
}
