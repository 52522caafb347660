using System.Collections.Generic;
using UnityEngine;
using MEC;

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
	public Transform introStorePrefab;

	public bool moveOnFromControls;
	public bool okToProceed;
	public bool slimeJumped;
	public int tutorialAdvance;

	/// <summary>
	/// A game that starts in the tutorial: its buttons show, and the intro keeper comes out of his
	/// pool at the store's spawn point with his marker and shows the player the store.
	/// </summary>
	public IEnumerator<float> StartTutorial(Transform storeSpawnPos)
	{
		inTutorial = true;
		abilityButton.IsVisible = true;
		exitButton.IsVisible = true;
		Transform keeper = PoolBoss.SpawnInPool(introStorePrefab, storeSpawnPos.position, Quaternion.identity);
		// The keeper finds the UI root and the game's state in his Start, before his first frame.
		yield return Timing.WaitForOneFrame;
		IntroOldManStore ioms = keeper.GetComponent<IntroOldManStore>();
		ioms.DeployIndicator();
		// Tagged with his instance ID, so that his DisableTutorial and IndicatorOff stop it.
		Timing.RunCoroutine(ioms.NewFlowIntro().CancelWith(keeper.gameObject), keeper.gameObject.GetInstanceID());
	}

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
