using UnityEngine;

/// <summary>
/// Bobs a floating boss's sprite up and down, height units either way, cycles times a second, while
/// it hovers; StopHover sets the sprite back where it rests.
/// </summary>
public class Hover : MonoBehaviour
{
	public float height = 0.1f;
	public float cycles = 1f;

	private Vector3 restPosition;
	private bool hovering;
	private float hoverTime;

	void Awake()
	{
		restPosition = transform.localPosition;
	}

	void Update()
	{
		if (hovering)
		{
			hoverTime += Time.deltaTime;
			transform.localPosition = restPosition + Vector3.up * height * Mathf.Sin(hoverTime * cycles * 2f * Mathf.PI);
		}
	}

	public void StartHover()
	{
		hovering = true;
		hoverTime = 0f;
	}

	public void StopHover()
	{
		hovering = false;
		transform.localPosition = restPosition;
	}
}
