/// <summary>
/// Passes controller presses on to the menus; the menus switch it off while they are not ready for
/// them.
/// </summary>
public static class InControlInputAdapter {

	public static bool ignoreInput;
	public static bool blockPresses;
}
