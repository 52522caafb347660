/// <summary>
/// The world whose backdrop and preview monster the level select menu shows.
/// </summary>
public enum backState
{
	forest,
	town,
	dungeon,
	throne
}
