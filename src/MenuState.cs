using UnityEngine;

/// <summary>
/// Which menu has the controller's focus, and the control focused in it; the last one is kept so a
/// prompt can hand the focus back. A menu chosen from the main menu stops its camera pans.
/// </summary>
public static class MenuState {

	public static ActiveMenu mState;
	public static dfControl focused;
	private static ActiveMenu lastState;
	private static dfControl lastFocused;

	public static void UpdateMenuState (ActiveMenu menu, dfControl focus = null) {
		MenuCameraPosition pans = Object.FindObjectOfType<MenuCameraPosition>();
		if (pans != null)
			pans.Stop();
		lastState = mState;
		lastFocused = focused;
		mState = menu;
		focused = focus;
		if (focus != null)
			focus.Focus();
	}

	public static void RevertMenuState () {
		mState = lastState;
		focused = lastFocused;
		if (focused != null)
			focused.Focus();
	}
}
