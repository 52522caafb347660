/*
 * Trap-store version of the store trigger: it opens the store on player entry and marks `oms`
 * visited. Under control scheme 3 it hides the stick for 0.5 seconds, then sets `nextWave`.
 * OnSpawned must run first to fetch the gameplay manager.
 */
using UnityEngine;
using System.Collections;
using MEC;
using System.Collections.Generic;

public class storeTriggerTraps : MonoBehaviour {

    public GameplayManager gm;
    public OldManStoreTraps oms;
    public CircleCollider2D trigger;
    public bool nextWave;

    void OnSpawned () {  
		
		nextWave = false;
		trigger.enabled = true;
		
		gm = GameObject.FindGameObjectWithTag ("Scripts2").GetComponent<GameplayManager>();	
		
	}
	
	void OnTriggerEnter2D(Collider2D coll)
	{
		// Unlike the plain store trigger, this does not check the tutorial flag or whether the
		// player is dead.
		if (coll.transform.tag == "Player" && !StoreScript.storeActive) {	
		
			trigger.enabled = false;
			// `oms` is used without a null check, so it must be assigned.
			oms.bStoreVisited = true;

			if (AppOptions.controls == 3)
			{
                gm.stick.SetActive(false);
            }
		
			gm.storeScript.StoreEnable ();	
			Timing.RunCoroutine(WaitForDisable());
		}
	}

	IEnumerator<float>WaitForDisable()
	{
		yield return Timing.WaitForSeconds(0.5f);
		if (AppOptions.controls == 3){
            gm.stick.SetActive(true);
        }
		nextWave = true;
	}
}
