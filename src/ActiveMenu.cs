/// <summary>
/// The menu that has the focus.
/// </summary>
public enum ActiveMenu
{
	Character,
	Controls,
	Mode,
	ModeUnlock,
	Ability,
	AbilityUnlock,
	TeleUnlock,
	LevelSelect,
	CoinDouble,
	Rating
}
