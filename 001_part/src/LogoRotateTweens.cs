using UnityEngine;

/// <summary>
/// The main menu's logo between the main menu and the menus behind it: bGoingForward and
/// bGoingBack say which way the menus are moving, and ComingBack brings the main menu and its logo
/// back when the mode menu is left backwards.
/// </summary>
public class LogoRotateTweens : MonoBehaviour
{
	public static bool bGoingForward;
	public static bool bGoingBack;
	public GameEvents events;
	public RotateTween logo;
	public dfSprite mainMenuRoot;

	public void ComingBack()
	{
		bGoingBack = false;
		mainMenuRoot.IsVisible = true;
		logo.StartMenuRestart();
	}
}
