using UnityEngine;

/// <summary>
/// An enemy's state machine. SwitchToState leaves the current state and enters the one with the
/// given id in the state table; RegisterEvent does the same from the event table (a hit, say), and
/// Revert goes back to the state that was current before the last switch. The current state's
/// Execute runs every frame. Once the die state is entered, events and reverts no longer move it,
/// and the die state is never a state to revert to.
/// </summary>
public class AILogic : MonoBehaviour
{
	/// <summary>
	/// The events other components report; the number is the key in eventTransitionTable.
	/// </summary>
	public enum AIComponentState
	{
		None = 0,
		Hit = 1
	}

	public AITransitionTable stateTransitionTable;
	public AITransitionTable eventTransitionTable;
	public AIState dieState;

	private AIState currentState;
	private AIState previousState;

	void Update()
	{
		if (currentState != null)
		{
			currentState.Execute();
		}
	}

	/// <summary>
	/// An id missing from the state table leaves the current state running.
	/// </summary>
	public void SwitchToState(int id)
	{
		if (stateTransitionTable == null)
		{
			return;
		}
		ChangeState(stateTransitionTable.GetState(id));
	}

	public void RegisterEvent(int eventID)
	{
		if (eventTransitionTable == null || IsDead())
		{
			return;
		}
		ChangeState(eventTransitionTable.GetState(eventID));
	}

	public void Revert()
	{
		if (previousState == null || previousState == dieState || IsDead())
		{
			return;
		}
		ChangeState(previousState);
	}

	bool IsDead()
	{
		return currentState != null && currentState == dieState;
	}

	void ChangeState(AIState next)
	{
		if (next == null)
		{
			return;
		}
		// Re-entering the current state keeps the state to revert to.
		if (next == currentState)
		{
			currentState.Exit();
			currentState.Enter();
			return;
		}
		if (currentState != null)
		{
			currentState.Exit();
		}
		previousState = currentState;
		currentState = next;
		currentState.Enter();
	}
}
