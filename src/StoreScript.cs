using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// The store UI. StoreEnable opens the shop panel (storeActive stays set while it is open, so it
/// opens once); DeathIAP shows the revive offer on death for deathOfferTime seconds of real time
/// and then lets the death go on, a paid revive having set PlayerHealth.IAPres. abilityUnlocks is
/// set while the ability menu's unlock window uses the store.
/// </summary>
public class StoreScript : MonoBehaviour
{
	public static bool storeActive;

	public GameEvents events;
	public dfPanel storePanel;
	public dfPanel deathOfferPanel;
	public float deathOfferTime = 5f;
	public bool onDeathIAP;
	public bool abilityUnlocks;

	void OnEnable()
	{
		GameEvents.gameReset += CloseStore;
	}

	void OnDisable()
	{
		GameEvents.gameReset -= CloseStore;
	}

	public void StoreEnable()
	{
		storeActive = true;
		storePanel.IsVisible = true;
	}

	/// <summary>
	/// The mode menu's purchase is over; the store closes.
	/// </summary>
	public void ModeIAPDone()
	{
		CloseStore();
	}

	/// <summary>
	/// The store panel's close button (and the reset) close the store.
	/// </summary>
	public void CloseStore()
	{
		storeActive = false;
		storePanel.IsVisible = false;
	}

	public void DeathIAP()
	{
		deathOfferPanel.IsVisible = true;
		Timing.RunCoroutine(DeathOffer(), GetInstanceID());
	}

	/// <summary>
	/// Time is slowed to a stop during the offer, so it counts real time.
	/// </summary>
	IEnumerator<float> DeathOffer()
	{
		float endTime = Time.realtimeSinceStartup + deathOfferTime;
		while (Time.realtimeSinceStartup < endTime && PlayerHealth.waitingForIAP)
		{
			yield return Timing.WaitForOneFrame;
		}
		deathOfferPanel.IsVisible = false;
		onDeathIAP = false;
		PlayerHealth.waitingForIAP = false;
	}
}
