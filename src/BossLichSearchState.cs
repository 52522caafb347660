using UnityEngine;

/// <summary>
/// Search state for the lich: on entry it looks for the player and takes it as its target; its
/// transition criteria then move it to teleporting once that target is alive.
/// </summary>
public class BossLichSearchState : MonoBehaviour, AIState
{
	public BossLich owner;

	bool stateActive;
	BossLichSearchTransitionCriteria stateTransition;

	public int stateID{ get{ return (int)StateIDs.Search; } }

	void Awake()
	{
		stateTransition = new BossLichSearchTransitionCriteria(owner);
	}

	void Update()
	{
		if (stateActive)
		{
			stateTransition.CheckTransitions();
		}
	}

	public void Enter()
	{
		stateActive = true;
		Search();
	}

	public void Execute()
	{
	}

	public void Exit()
	{
		stateActive = false;
	}

	void Search()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player != null)
		{
			owner.targetMod.target = player.transform;
		}
	}
}
