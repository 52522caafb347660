/// <summary>
/// The ability demo the ability menu's UI player is running.
/// </summary>
public enum demoState
{
	none,
	block,
	shot,
	dash
}
