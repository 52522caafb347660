/// <summary>
/// The languages of the game's text.
/// </summary>
public enum gameLanguage
{
	english,
	chineseS,
	chineseT,
	japanese,
	korean
}
