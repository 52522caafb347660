/*
 * Restores the object's local scale to baseScale each time it is spawned.
 */
using UnityEngine;

public class HitEffectReset : MonoBehaviour {

	public Vector3 baseScale;

	private void OnSpawned()
	{
		transform.localScale = baseScale;
	}
}
