/*
 * Opens the store when a player walks into the trigger, marks the matching store owner as visited,
 * and raises `nextWave` half a second later. OnSpawned must run first because it fetches the
 * gameplay manager and pointer UI that the trigger handler uses.
 */
using UnityEngine;
using System.Collections;
using MEC;
using System.Collections.Generic;

public class storeTrigger : MonoBehaviour {

	public GameplayManager gm;
	public OldManStore oms;
	public OldManStoreTraps omTraps;
	public CircleCollider2D trigger;
	public IntroOldManStore ioms;
	/// <summary>
	/// Cleared on spawn and set 0.5 seconds after the store opens.
	/// </summary>
	internal bool nextWave;
	public bool trapStore;
	public bool tutorial;

	private UIIndicatorCop uiCop;

	void OnSpawned () {  

		nextWave = false;

        // A trap store keeps whatever trigger state it already has instead of being re-enabled
        // here.
        if (!trapStore)
        {
			trigger.enabled = true;
		}

		GameObject scripts = GameObject.FindGameObjectWithTag ("Scripts2");
		gm = scripts.GetComponent<GameplayManager>();
		uiCop = scripts.GetComponent<UIIndicatorCop>();	
		
	}
	
	void OnTriggerEnter2D(Collider2D coll)
	{
				
		if (coll.transform.tag == "Player" && !StoreScript.storeActive && !tutorial && !PlayerHealth.playerIsDead)
		{

			uiCop.DisablePointers();

			trigger.enabled = false;

			// Only one owner is marked: `oms` wins, then `ioms`, then `omTraps`; for a trap store
			// the `oms` branch is always skipped.
			if (!trapStore && oms != null)
			{
				oms.bStoreVisited = true;
				oms.IndicatorOff();
			}
			else if (ioms != null)
			{
				ioms.bStoreVisited = true;
				ioms.IndicatorOff();
			}
            else if (omTraps != null)
            {
				omTraps.bStoreVisited = true;
			}

			// Under control scheme 3, input is disabled for the 0.5 second wait so the store
			// opening is not interrupted.
			if (AppOptions.controls == 3)
			{
				gm.DisableControls();
			}

			gm.storeScript.StoreEnable();
			Timing.RunCoroutine(WaitForDisable());
		}
	}

	IEnumerator<float>WaitForDisable()
	{
		yield return Timing.WaitForSeconds(0.5f);
		if (AppOptions.controls == 3){
			gm.EnableControls();
		}
		nextWave = true;
	}
}
