using UnityEngine;

/// <summary>
/// Starts and stops an AI character's walk toward its target; the walking itself is AIPathing's.
/// Disabling this component pauses the walk; starting a walk enables it again.
/// </summary>
public class PathFindMod : MonoBehaviour
{
	public AIPathing aiPathing;

	public bool IsPathfinding { get; private set; }

	void Awake()
	{
		if (aiPathing == null)
		{
			aiPathing = GetComponent<AIPathing>();
		}
	}

	void FixedUpdate()
	{
		if (IsPathfinding)
		{
			aiPathing.Walk(Time.deltaTime);
		}
	}

	public void StartPathing()
	{
		enabled = true;
		IsPathfinding = true;
	}

	/// <summary>
	/// Stops steering; the body keeps the velocity it had, which callers clear themselves.
	/// </summary>
	public void StopPathing()
	{
		IsPathfinding = false;
	}
}
