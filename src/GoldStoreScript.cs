using UnityEngine;

/// <summary>
/// The gold store window (tagged GoldStore), which the menus open over themselves; the flags say
/// whether it was opened from the main menu and from the teleport unlock panel.
/// </summary>
public class GoldStoreScript : MonoBehaviour
{
	public bool calledFromMain;
	public bool calledFromTeleportUnlock;

	public void StoreEnable()
	{
		dfControl window = GetComponent<dfControl>();
		window.IsVisible = true;
		window.IsInteractive = true;
	}
}
