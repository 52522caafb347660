/// <summary>
/// The boss knight's straight flight toward its target: PathFindMod's walk (AIPathing heads
/// straight for the target) under the names the boss knight's states call.
/// </summary>
public class MoveToTargetMod : PathFindMod
{
	public bool isMoving
	{
		get { return IsPathfinding; }
	}

	public void StartMoving()
	{
		StartPathing();
	}

	public void StopMoving()
	{
		StopPathing();
	}
}
