using UnityEngine;

public class MainMenuScript : MonoBehaviour {
	
	//this is the calling script for the intro country.
	//control the actual showmainmenu
    public mainMenuState mmState;
	public static bool Restart;
	public static bool FasterRestart;
	public Transform character;
	public GameEvents events; //This is to call the keyboard/tablet functions
	public Transform[] cameraPoints;
	public Transform mainCamera;
	public dfSprite mainMenuRoot;
	public dfSprite HUD;
	public dfSprite settingsGroup;
	// Use this for initialization
	void Start () {
		iTween.Init(gameObject);
		iTween.Defaults.easeType = iTween.EaseType.linear;
	}
	
	//This is needed to start the main menu for the 2D intro.
	public void MenuIntro(){
		// Tracking is switched off first so FollowCamera does not pull the camera away from the
		// fixed intro position set on the next line.
		mainCamera.GetComponent<FollowCamera>().tracking = false;
		mainCamera.position = new Vector3(0, 0, -10);
		character.gameObject.SetActive(true);
		HUD.Opacity = 0;

		// When the menu is skipped, the gender is set through GameEvents and the menu root is
		// hidden right away.
		if(AppOptions.skipMainMenuStatic){
			DLog.Log("Calling events from main menu script");
			events.GenderChanged(1);
			mainMenuRoot.IsVisible = false;
		}
	}
}
