using UnityEngine;

/// <summary>
/// What an AI character is after: the target, its health (when it has a HealthMod) and the
/// squared distance to it (the units the ranges it is compared with are given in), measured again
/// every distanceUpdateTime seconds, on request, when the target changes and on each spawn.
/// </summary>
public class TargetMod : MonoBehaviour
{
	public Transform target;
	public float distanceUpdateTime = 0.2f;

	private float distance;
	private float timer;
	private Transform measured;
	private Transform healthOf;
	private HealthMod health;

	public float Distance
	{
		get
		{
			if (target != measured) UpdateDistanceImmediate();
			return distance;
		}
	}

	/// <summary>
	/// The target's HealthMod, looked up again whenever the target changes; null without a target.
	/// A target without one (a spot the enemy walks to) keeps the one before.
	/// </summary>
	public HealthMod targetHealth
	{
		get
		{
			if (target != healthOf)
			{
				healthOf = target;
				HealthMod found = target != null ? target.GetComponent<HealthMod>() : null;
				if (found != null || target == null) health = found;
			}
			return health;
		}
	}

	public bool TargetIsOnLeftSide
	{
		get { return target != null && target.position.x < transform.position.x; }
	}

	/// <summary>
	/// A pooled enemy is after the player when it comes out of the pool.
	/// </summary>
	void OnSpawned()
	{
		target = GameObject.FindGameObjectWithTag("Player").transform;
		UpdateDistanceImmediate();
	}

	void Update()
	{
		timer -= Time.deltaTime;
		if (timer <= 0f)
		{
			UpdateDistanceImmediate();
		}
	}

	public void UpdateDistanceImmediate()
	{
		timer = distanceUpdateTime;
		measured = target;
		distance = target != null ? ((Vector2)(target.position - transform.position)).sqrMagnitude : Mathf.Infinity;
	}
}
