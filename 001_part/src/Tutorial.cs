using UnityEngine;

/// <summary>
/// The tutorial's state, shared with the scripts it guides: whether it runs (inTutorial), whether
/// the player was hit, its two on-screen buttons, and the flags and step count its scripted
/// characters wait on.
/// </summary>
public class Tutorial : MonoBehaviour
{
	public static bool inTutorial;
	public static bool playerHit;

	public dfButton abilityButton;
	public dfButton exitButton;
	public PlayerControl pc;

	public bool moveOnFromControls;
	public bool okToProceed;
	public bool slimeJumped;
	public int tutorialAdvance;

	/// <summary>
	/// The on-screen ability button uses the player's special.
	/// </summary>
	public void OnAbilityBtnHit()
	{
		pc.SpecialButton();
	}

	/// <summary>
	/// The exit button leaves the tutorial, and later games skip it.
	/// </summary>
	public void OnExitBtnHit()
	{
		inTutorial = false;
		AppOptions.TutorialSkip = true;
		abilityButton.IsVisible = false;
		exitButton.IsVisible = false;
	}
}
