/// <summary>
/// One state of an enemy's state machine. AILogic calls Enter when switching to it, Execute every
/// frame while it is current, and Exit when leaving it.
/// </summary>
public interface AIState
{
	int stateID { get; }
	void Enter();
	void Execute();
	void Exit();
}
