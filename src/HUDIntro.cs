using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// The in-game HUD: its root (hearts, items, ability button) and its top-right corner (coins and
/// score), which the menus bring in over themselves.
/// </summary>
public class HUDIntro : MonoBehaviour
{
	public dfControl hudRoot;
	public dfControl topRight;

	public void EnableHUD(bool on)
	{
		hudRoot.IsVisible = on;
	}

	/// <summary>
	/// Hides the HUD at the end of a game.
	/// </summary>
	public void HUDOutro()
	{
		EnableHUD(false);
		topRight.IsVisible = false;
	}

	public void hudRootVisible()
	{
		EnableHUD(true);
	}

	public void TopRightIn()
	{
		topRight.IsVisible = true;
	}

	/// <summary>
	/// After a menu has shown the corner, leaves it showing only if a game is on.
	/// </summary>
	public IEnumerator<float> TopRightVis()
	{
		yield return Timing.WaitForOneFrame;
		topRight.IsVisible = GameplayManager.inGame;
	}
}
