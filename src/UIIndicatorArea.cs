/*
 * Keeps a trigger box roughly the size of the visible play area and attaches a compass pointer to
 * the player for each enemy that leaves it or is registered by a caller. Start shrinks the screen
 * size by the top and bottom sprites and scales it into the collider. transformList records which
 * enemies have pointers, so an enemy leaving again gets no second pointer; UnregisterPointer drops
 * the entry and despawns the pointers under the player aimed at it.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class UIIndicatorArea : MonoBehaviour {

	public BoxCollider2D 	coll;
	public dfGUIManager 	manager;
	public dfSprite			tallestSpriteTop;
	public dfSprite 		tallestSpriteBottom;
	Vector2					screenSize;
	public Transform 		pointerPrefab;
	public Transform 		pointer;
	public Transform		player;
	
	/// <summary>
	/// Enemies that currently have a pointer; checked on trigger exit and cleared one at a time in
	/// UnregisterPointer.
	/// </summary>
	private List <Transform> transformList;
	private Transform[] enemiesArray;
	
	void Start () {
		transformList = new List <Transform> ();
		
		screenSize = manager.GetScreenSize ();
		
		// Example: screen height 1080 with sprite heights 100 and 120 gives 1080 - 440 + 50 = 690.
		screenSize.y = screenSize.y - (tallestSpriteBottom.Height + tallestSpriteTop.Height) * 2 + 50 ;
		screenSize.x = screenSize.x * 0.8f;
		
		// Scales GUI pixels down by 200; a 1920-wide screen gives 1536 after the 0.8 factor, so
		// 1536 by 690 becomes a 7.68 by 3.45 box.
		coll.size = screenSize / 200;
	}
	
	void OnTriggerEnter2D (Collider2D coll) {
		if (coll.transform.tag == "Enemy") {
			DLog.Log ("Enemy entering trigger: " + coll.name);		
		}
	}
	
	void OnTriggerExit2D (Collider2D coll) {
		if (coll.transform.tag == "Enemy") {
			DLog.Log ("Enemy exiting trigger: " + coll.name);
		}
		
		// The Contains check stops a second pointer for an enemy that already has one.
		if (coll.transform.tag == "Enemy" && !transformList.Contains (coll.transform)) {	
			DLog.Log ("Exiting " + coll.name);
			transformList.Add (coll.transform);
			// Spawned at this object's position, then parented to the player so it moves with the
			// player.
			pointer = PoolBoss.SpawnInPool (pointerPrefab, transform.position, Quaternion.identity);				
			CompassPointer cp = pointer.GetComponent <CompassPointer>();
			pointer.parent = player;
			cp.target = coll.transform;
		}
	}
	
	void OnTriggerStay2D (Collider2D coll) {
		if (coll.transform.tag == "Enemy") {
			DLog.Log ("Enemy staying trigger: " + coll.name);			
		}		
	}
	
	/// <summary>
	/// Sets up a pointer as a trigger exit does, for a target the caller supplies.
	/// </summary>
	public void RegisterPointer (Transform trans) {
		DLog.Log ("Registering " + trans.name);
		
		transformList.Add (trans);
		
		pointer = PoolBoss.SpawnInPool (pointerPrefab, transform.position, Quaternion.identity);				
		CompassPointer cp = pointer.GetComponent <CompassPointer>();
		pointer.parent = player;
		cp.target = trans;
	}
	
	/// <summary>
	/// Despawns the pointers under the player that aim at trans.
	/// </summary>
	public void UnregisterPointer (Transform trans) {
		// The null check comes first so the tag is never read from a null transform.
		if (trans != null && trans.tag == "Enemy" && transformList.Contains (trans)) {	
			transformList.Remove	(trans);
			foreach (CompassPointer cp in player.GetComponentsInChildren <CompassPointer>()) {
				if (cp.target == trans)
					PoolBoss.Despawn (cp.transform);
			}
		}
	}
}
