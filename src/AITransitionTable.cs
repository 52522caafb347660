using System.Collections.Generic;

/// <summary>
/// The states an enemy can switch to, by id. A later AddState with the same id replaces the
/// earlier state.
/// </summary>
public class AITransitionTable
{
	private Dictionary<int, AIState> states = new Dictionary<int, AIState>();

	public void AddState(int id, AIState state)
	{
		states[id] = state;
	}

	/// <summary>
	/// Null when no state has that id.
	/// </summary>
	public AIState GetState(int id)
	{
		AIState state;
		states.TryGetValue(id, out state);
		return state;
	}
}
