/*
 * Runs a pooled bomb: OnSpawned resets it and triggers its animation, Update swaps the bomb for
 * the explosion once the animator reaches BombLightEnd, and a coroutine enables the damage
 * collider for a short window before despawning. Enemies entering the collider while it is enabled
 * take 5 damage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class UIPlayerBombScript : MonoBehaviour {
	
	public GameObject bomb;
	public GameObject explosion;
	public Animator bombAnim;
	public CircleCollider2D cir2D;
	[SoundGroup]
	public string detonateSound;
	/// <summary>
	/// Makes Update detonate only once per spawn; OnSpawned sets it back.
	/// </summary>
	bool playAnim = true;
	
	void OnSpawned () {
		bomb.SetActive (true);
		explosion.SetActive (false);
		cir2D.enabled = false;
		playAnim = true;
		bombAnim.SetTrigger ("Spawned");
	}
	
	void Update () {
		if (bomb.activeSelf) {
			if (bombAnim.GetCurrentAnimatorStateInfo (0).IsName ("BombLightEnd") && playAnim) {
				playAnim = false;
				bomb.SetActive (false);
				explosion.SetActive (true);
				MasterAudio.PlaySoundAndForget (detonateSound);
				// The coroutine is tagged with this object's instance ID.
				Timing.RunCoroutine (DisableExplosion (.5f), gameObject.GetInstanceID ());
			}
		}
	}
	
	IEnumerator <float> DisableExplosion (float timer) {
		yield return Timing.WaitForSeconds (.15f);
		cir2D.enabled = true;
		// With timer .5 the collider is live from .15 s to .5 s, then the object stays one more
		// second before returning to the pool.
		yield return Timing.WaitForSeconds (timer - .15f);
		cir2D.enabled = false;		
		yield return Timing.WaitForSeconds (1f);
		
		PoolBoss.Despawn (transform);
	}
	
	void OnTriggerEnter2D (Collider2D coll) {
		DLog.Log ("bomb coll name: " + coll.name);
		if (coll.transform.tag == "Enemy") {
			coll.gameObject.GetComponent <HealthScript> ().Damage (5);
		}
	}
	
	public void Explode () {
	}
}
