using UnityEngine;

/// <summary>
/// Walks an AI character straight toward its TargetMod's target at speed (times its AIController's
/// pace, when it has one), while its PathFindMod is pathing. direction is the heading as the
/// animators number it: 9 up, 8 up-right, 7 right, 6 down-right, 5 down, 4 down-left, 3 left,
/// 1 up-left. pathComplete is set on arrival and stays set until a caller clears it.
/// </summary>
public class AIPathing : MonoBehaviour
{
	public float speed = 2f;
	public float arriveDistance = 0.25f;
	public int direction = 5;
	public bool pathComplete;
	public TargetMod targetMod;

	private AIController controller;
	private Rigidbody2D rb;

	/// <summary>
	/// Whether the character stands within arriveDistance of its target now.
	/// </summary>
	public bool TargetReached
	{
		get
		{
			return targetMod != null && targetMod.target != null &&
				Vector2.Distance(transform.position, targetMod.target.position) <= arriveDistance;
		}
	}

	void Awake()
	{
		if (targetMod == null)
		{
			targetMod = GetComponent<TargetMod>();
		}
		controller = GetComponent<AIController>();
		rb = GetComponent<Rigidbody2D>();
	}

	/// <summary>
	/// One fixed step of walking, called by PathFindMod while it paths.
	/// </summary>
	public void Walk(float dt)
	{
		if (targetMod == null || targetMod.target == null)
		{
			return;
		}
		Vector2 toTarget = targetMod.target.position - transform.position;
		if (toTarget.magnitude <= arriveDistance)
		{
			pathComplete = true;
			if (rb != null)
			{
				rb.velocity = Vector2.zero;
			}
			return;
		}
		CallRotate(targetMod.target.position);
		Vector2 velocity = toTarget.normalized * speed * (controller != null ? controller.speed : 1f);
		if (rb != null)
		{
			rb.velocity = velocity;
		}
		else
		{
			transform.position += (Vector3)(velocity * dt);
		}
	}

	/// <summary>
	/// Turns the heading toward a point.
	/// </summary>
	public void CallRotate(Vector3 point)
	{
		Vector2 d = point - transform.position;
		if (d == Vector2.zero)
		{
			return;
		}
		// Eight sectors of 45 degrees, counted clockwise from straight up.
		float angle = Mathf.Atan2(d.x, d.y) * Mathf.Rad2Deg;
		int sector = Mathf.RoundToInt(angle / 45f);
		if (sector < 0)
		{
			sector += 8;
		}
		int[] headings = { 9, 8, 7, 6, 5, 4, 3, 1 };
		direction = headings[sector % 8];
	}
}
