/// <summary>
/// State ids of the boss lich's state table, also used by the boss knight's search state; numbered
/// as the knights and the wizard number their states.
/// </summary>
public enum StateIDs
{
	Attack = 2,
	Search = 4,
	Die = 5,
	GotHit = 6,
	Teleport = 7
}
