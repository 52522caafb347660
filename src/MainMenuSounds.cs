/*
 * Holds the names of the main menu's Master Audio sound groups as public strings set in the Unity
 * inspector for other code to read; the class has no methods and plays nothing itself.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
public class MainMenuSounds : MonoBehaviour {
	//This script holds all the sounds for the MainMenu scene
	
	////2D Sounds
	[SoundGroup]
    public string soundButtonClickMinor;
    /// <summary>
    /// Each click kind (minor, major, play, faster play) has its own field, so a different group
    /// can be assigned to each.
    /// </summary>
    [SoundGroup]
    public string soundButtonClickMajor;
    [SoundGroup]
    public string soundButtonClickPlay;
    [SoundGroup]
    public string soundButtonClickFasterPlay;
    [SoundGroup]
    public string soundMenuConfirm;
    [SoundGroup]
    public string soundMenuBack;
    [SoundGroup]
    public string soundMenuTweenUp;
    [SoundGroup]
    public string soundMenuTweenDown;
    [SoundGroup]
    public string soundGameStart;
    /// <summary>
    /// Fields from here on drop the sound prefix but hold the same kind of group name.
    /// </summary>
    [SoundGroup]
    public string logoIn;
    [SoundGroup]
    public string logoFlash;
    [SoundGroup]
    public string controllerSound;
    [SoundGroup]
    public string mainLogoBackSound;
    [SoundGroup]
    public string woodHitSound;
    [SoundGroup]
    public string woodDestroy;
    [SoundGroup]
    public string startUnlockIn;
    [SoundGroup]
    public string startUnlockOut;
    [SoundGroup]
    public string typewriterSound;
    [SoundGroup]
    public string questIn;
}
