/*
 * Runs a bomb trap: a player entering the trigger box disables the trap's break collider and its
 * own box, starts the bomb's trigger animation and plays the deploy sound. EnableBomb then shows
 * the bomb and starts the countdown. ExplosionCount swaps the bomb sprite for the explosion, and
 * DisableExplosion switches off the blast collider, fades out, and returns the object to the pool.
 * OnSpawned and Setup re-arm the colliders, sprite and animator for the next use. With the
 * defaults, the object despawns 6.5 seconds after EnableBomb (2 + 0.5 + 2 + 2).
 */
using UnityEngine;
using System.Collections;
using MEC;
using System.Collections.Generic;
using PathologicalGames;
using DarkTonic.MasterAudio;

public class BombTrapScript : MonoBehaviour {

	public SpriteRenderer sr;
	public GameObject bomb;
	public GameObject explosion;
	public Animator bombAnim;
	public Animator bombObjAnim;
	private bool playAnim = true;
	public SpriteRenderer bombSR;
	public BoxCollider2D box;
	public TrapBreakableScript ts;
    [SoundGroupAttribute]
    public string deploySound;
    [SoundGroupAttribute]
    public string explodeSound;
    public float waitTime = 2f;

	/// <summary>
	/// Pool spawn callback; a reused instance still has its box and blast collider disabled from
	/// its last detonation, so both are turned back on here.
	/// </summary>
	void OnSpawned(){
		bombAnim.enabled = true;
		box.enabled = true;
		bombAnim.SetTrigger ("ResetToIdle");
		explosion.GetComponent<CircleCollider2D> ().enabled = true;
		bombSR.enabled = true;
		ts.Setup ();
	}

	public void Setup(){
		bombAnim.enabled = true;
		box.enabled = true;
		bombAnim.SetTrigger ("ResetToIdle");	
		DLog.Log (""+sr.color);	
		explosion.GetComponent<CircleCollider2D> ().enabled = true;
		bombSR.enabled = true;
		ts.Setup ();
	}

	/// <summary>
	/// The animator is disabled here and only re-enabled on spawn or Setup, which then resets it to
	/// idle.
	/// </summary>
	void OnDespawned(){
		DLog.Log ("Despawning");
		bombAnim.enabled = false;
        sr.color = new Color(1f, 1f, 1f, 1f);
    }

	/// <summary>
	/// The blast collider stays live for only `timer` seconds (0.5 from ExplosionCount), so the
	/// damage window is far shorter than the visible effect.
	/// </summary>
	IEnumerator<float>DisableExplosion(float timer)
	{
		yield return Timing.WaitForSeconds (timer);
        explosion.GetComponent<CircleCollider2D>().enabled = false;
        yield return Timing.WaitForSeconds(2f);
        bombAnim.SetTrigger("FadeOut");
        yield return Timing.WaitForSeconds (2f);
		explosion.SetActive (false);
		bomb.SetActive (false);
		PoolBoss.Despawn(transform);
	}

    /// <summary>
    /// The box is disabled so the same player cannot re-trigger the bomb while it is counting down.
    /// </summary>
    void OnTriggerEnter2D(Collider2D coll){
		if (coll.transform.tag == "Player") {
            ts.breakCollider.enabled = false;
			box.enabled = false;
			bombAnim.SetTrigger("BombTrigger");
            MasterAudio.PlaySound3DAtTransformAndForget(deploySound, transform);
        }
	}

	public void EnableBomb(){
		bomb.SetActive (true);
		Timing.RunCoroutine (ExplosionCount ());

	}

	/// <summary>
	/// `waitTime` is the fuse length between EnableBomb and the blast.
	/// </summary>
	IEnumerator<float>ExplosionCount(){
		yield return Timing.WaitForSeconds (waitTime);
		bombSR.enabled = false;
		explosion.SetActive (true);
        MasterAudio.PlaySound3DAtTransformAndForget(explodeSound, transform);
		DLog.Log ("Hit the end");
		Timing.RunCoroutine (DisableExplosion (0.5f));
	}
}
