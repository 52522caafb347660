using UnityEngine;

/// <summary>
/// Whether an enemy sees its TargetMod's target: while tracking, the line to the target is checked
/// against blockingLayers (walls) at once and then every checkInterval seconds. No target, no sight.
/// </summary>
public class LineOfSightMod : MonoBehaviour
{
	public TargetMod targetMod;
	public LayerMask blockingLayers = 1 << 8;
	public float checkInterval = 0.2f;

	public bool HaveSight { get; private set; }

	private bool tracking;
	private float timer;

	void Awake()
	{
		if (targetMod == null)
			targetMod = GetComponent<TargetMod>();
	}

	void Update()
	{
		if (!tracking)
			return;
		timer -= Time.deltaTime;
		if (timer <= 0f)
			CheckSight();
	}

	public void StartTrackLOS()
	{
		tracking = true;
		CheckSight();
	}

	public void StopTrackLOS()
	{
		tracking = false;
	}

	void CheckSight()
	{
		timer = checkInterval;
		if (targetMod.target == null)
		{
			HaveSight = false;
			return;
		}
		Vector2 line = targetMod.target.position - transform.position;
		HaveSight = !Physics2D.Raycast(transform.position, line, line.magnitude, blockingLayers);
	}
}
