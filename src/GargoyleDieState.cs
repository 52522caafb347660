using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using MEC;

/// <summary>
/// The gargoyle's death, as the level select menu's dungeon preview monster uses it: Die stops its
/// other routines, shrinks it away and returns it to its pool a second later.
/// </summary>
public class GargoyleDieState : MonoBehaviour
{
	public void Die()
	{
		Timing.KillCoroutines(gameObject.GetInstanceID());
		transform.DOScale(Vector3.zero, 0.3f);
		Timing.RunCoroutine(PlayOnce());
	}

	IEnumerator<float> PlayOnce()
	{
		yield return Timing.WaitForSeconds(1f);
		// The scale is reset so a pooled gargoyle respawns at full size.
		transform.localScale = Vector3.one;
		PoolBoss.Despawn(transform);
	}
}
