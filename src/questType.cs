/// <summary>
/// What a quest counts toward its goal: kills, items, score or level, as the Quest goal fields show.
/// </summary>
public enum questType
{
	kill,
	item,
	score,
	level
}
