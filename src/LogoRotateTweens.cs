using UnityEngine;

/// <summary>
/// The main menu's logo between the main menu and the menus behind it: bGoingForward and
/// bGoingBack say which way the menus are moving, and ComingBack brings the main menu and its logo
/// back when the mode menu is left backwards. The menu scene starts with the main menu's intro
/// (the intro view, the camera pans and the logo growing in); after a game the reset brings the
/// main menu back with its intro view, its pans and its logo.
/// </summary>
public class LogoRotateTweens : MonoBehaviour
{
	public static bool bGoingForward;
	public static bool bGoingBack;
	public GameEvents events;
	public RotateTween logo;
	public dfSprite mainMenuRoot;
	public MainMenuScript mmScript;
	public MenuCameraPosition menuCamera;

	void Start()
	{
		mmScript.MenuIntro();
		menuCamera.StartMCP();
		logo.StartMenu();
	}

	void OnEnable()
	{
		GameEvents.gameReset += HandleGameReset;
	}

	void OnDisable()
	{
		GameEvents.gameReset -= HandleGameReset;
	}

	void HandleGameReset()
	{
		mmScript.MenuIntro();
		ComingBack();
	}

	public void ComingBack()
	{
		bGoingBack = false;
		mainMenuRoot.IsVisible = true;
		logo.StartMenuRestart();
		menuCamera.StartMCP();
	}
}
