/// <summary>
/// The game's settings for this run, shared by every scene as statics.
/// </summary>
public static class AppOptions
{
	/// <summary>
	/// The control scheme: 1 joystick controller, 2 tilt, 3 virtual pad.
	/// </summary>
	public static int controls;
	public static bool controlsSet;
	public static bool bGlobalIsMale = true;
	public static bool bGenderSet;
	/// <summary>
	/// The special ability chosen: 1 block, 2 bolt, 3 shot, 4 bomb, 5 dash, 6 teleport; 0 none.
	/// </summary>
	public static int playerSpecial;
	public static bool bAbilitySet;
	/// <summary>
	/// The game mode: 1 endless, 2 campaign, 3 advanced.
	/// </summary>
	public static int mode;
	public static bool modeSet;
	public static bool endless;
	public static gameLanguage gLanguage = gameLanguage.english;
	public static bool isGodMode;
	public static bool enableBotStat;
	public static bool spinClockwise;
	public static bool demoMode;
	public static int timesPlayed;
	public static bool skipMainMenuStatic;
	public static bool TutorialSkip;
	public static bool doubleTouchKill;
}
