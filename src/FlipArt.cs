using UnityEngine;

/// <summary>
/// Turns a character's sprite to face the way it moves (or, when staticPosition is set, toward that
/// point) by flipping it on x. directionFlip faces the other way; disableFlip holds the current
/// facing, which Flip and Rectify then change by hand.
/// </summary>
public class FlipArt : MonoBehaviour
{
	public SpriteRenderer art;
	public bool disableFlip;
	public bool directionFlip;
	public Vector3 staticPosition;

	private Vector3 lastPosition;

	void Awake()
	{
		if (art == null)
		{
			art = GetComponent<SpriteRenderer>();
		}
		lastPosition = transform.position;
	}

	void LateUpdate()
	{
		float dx = staticPosition != Vector3.zero ? staticPosition.x - transform.position.x : transform.position.x - lastPosition.x;
		lastPosition = transform.position;
		if (disableFlip || Mathf.Abs(dx) < 0.001f)
		{
			return;
		}
		art.flipX = (dx < 0f) != directionFlip;
	}

	public void Flip()
	{
		art.flipX = !art.flipX;
	}

	/// <summary>
	/// Back to the sprite's own, unflipped facing.
	/// </summary>
	public void Rectify()
	{
		art.flipX = false;
	}
}
