/*
 * Tracks compass pointer renderers and switches their visibility. AddIndicator hides a new pointer
 * when bShowIndicators is off, so pointers added after DisablePointers stay hidden.
 * DisablePointers and EnablePointers find pointers by the Compass tag and also toggle the optional
 * store indicator, and DespawnPointers returns every listed renderer's object to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIIndicatorCop : MonoBehaviour {
	
	public List <SpriteRenderer> indicatorList;
	public dfSprite				storeIndicator;
	/// <summary>
	/// Reset to 0 on gameReset and set to 10 by DespawnPointers.
	/// </summary>
	public int count;
	public int maxIndicators = 5;
	public bool bShowIndicators = true;
	
	/// <summary>
	/// Creating the list in Awake replaces any list assigned in the inspector.
	/// </summary>
	void Awake () {
		indicatorList = new List <SpriteRenderer> ();
	}
	
	void OnEnable () {
		GameEvents.gameReset += GameReset;
	}
	
	void OnDisable () {
		GameEvents.gameReset -= GameReset;
	}
	
	void GameReset () {
		count = 0;
	}
	
	public void AddIndicator (SpriteRenderer pointer) {	
		
		if (!bShowIndicators) {
			pointer.enabled = false;
		}
		
		indicatorList.Add (pointer);		
	}
	
	public void RemoveIndicator (SpriteRenderer pointer) {
		indicatorList.Remove (pointer);
	}
	
	public void DisablePointers () {
		
		bShowIndicators = false;
		// Works on tagged objects in the scene rather than indicatorList, so pointers that were
		// never added are hidden too.
		GameObject [] pointers = GameObject.FindGameObjectsWithTag ("Compass");
		
		foreach (GameObject go in pointers) {
			go.GetComponent <SpriteRenderer> ().enabled = false;
		}
		
		if (storeIndicator != null) {
			if (storeIndicator.IsVisible) {
				storeIndicator.IsVisible = false;
			}
		}
	}
	
	public void EnablePointers () {
		
		bShowIndicators = true;
		GameObject [] pointers = GameObject.FindGameObjectsWithTag ("Compass");
		
		foreach (GameObject go in pointers) {
			go.GetComponent <SpriteRenderer> ().enabled = true;
		}
		
		if (storeIndicator != null) {
			if (storeIndicator.IsVisible == false) {
				storeIndicator.IsVisible = true;
			}			
		}
	}

	public void DespawnPointers () {
		count = 10;
		foreach (SpriteRenderer renderer in indicatorList) {
			PoolBoss.Despawn (renderer.transform);
		}
	}
}
