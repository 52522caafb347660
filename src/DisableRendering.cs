using UnityEngine;

/// <summary>
/// Keeps an intro character's sprites hidden from the start until EnableRenderer shows them.
/// </summary>
public class DisableRendering : MonoBehaviour
{
	void Awake()
	{
		SetRenderers(false);
	}

	public void EnableRenderer()
	{
		SetRenderers(true);
	}

	void SetRenderers(bool on)
	{
		foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
		{
			sr.enabled = on;
		}
	}
}
