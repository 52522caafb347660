/// <summary>
/// The step of the main menu the player is on, in the order the menus come.
/// </summary>
public enum mainMenuState
{
	gender,
	controls,
	mode,
	ability,
	level
}
