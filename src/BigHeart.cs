/*
 * Heal pickup that turns its collider on half a second after spawning, counts down lifeTimer in
 * Update, then blinks and despawns its parent from the pool. A Player- or Weapon-tagged collider
 * that touches it plays the sound, passes the transform to InventoryManager.AcquireHeart, spawns
 * the pickup effect and despawns. Blink is tagged with the object's instance ID so OnDespawned can
 * stop it when the pooled object is reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class BigHeart : MonoBehaviour
{
	private Color baseColor;
	public SpriteRenderer sr;
	public float lifeTimer = 5.0f;
	private float timer;
	private Color startColor;
	public int blinkTimes = 15;
	public float blinkSpace = 0.1f;
	public GameEvents events;
	public Transform pickupFXPrefab;
	[DarkTonic.MasterAudio.SoundGroup]
	public string pickupSound;
	private bool blinking;
	public int healFactor = 1;
	private SpawnCop sc;
	private InventoryManager im;

	private void Start () {
		baseColor = new Color(1, 1, 1, 1);
	}

	private void OnSpawned()
	{
		sr.color = baseColor;
		// These lookups run on every spawn, not once in Start, so a reused instance picks up the
		// current scene objects.
		events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
		im = GameObject.FindGameObjectWithTag ("Inventory").GetComponent<InventoryManager> ();
		GetComponent<BoxCollider2D>().enabled = false;
		Timing.RunCoroutine(WaitForPickup());
		timer = lifeTimer;
		sr.color = Color.white;
		blinking = false;
		startColor = new Color (1, 1, 1, 1);

		sc = GameObject.FindGameObjectWithTag ("Scripts2").GetComponent<SpawnCop> ();
		// fromBoss is consumed here, so only the first heart spawned after it was set gets the
		// extra collider delay.
		if (sc.fromBoss) {
			sc.fromBoss = false;
			Timing.RunCoroutine (BossCollect ());
		}
	}

	private void OnDespawned()
	{
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}

	private IEnumerator<float> BossCollect()
	{
		GetComponent<BoxCollider2D> ().enabled = false;
		yield return Timing.WaitForSeconds (.5f);
		GetComponent<BoxCollider2D> ().enabled = true;
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		// The blinking flag keeps Blink from starting again on later frames once the timer is
		// below zero.
		if (timer <= 0 && !blinking)
		{
			blinking = true;
			Timing.RunCoroutine(Blink(), gameObject.GetInstanceID());
		}
	}

	private void OnTriggerEnter2D(Collider2D coll)
	{
		if (coll.tag == "Player" || coll.tag == "Weapon")
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget (pickupSound);
			im.AcquireHeart (transform);
			PoolBoss.SpawnInPool(pickupFXPrefab, transform.position, Quaternion.identity);
			PoolBoss.Despawn(transform.parent);
		}

	}

	private IEnumerator<float> WaitForPickup()
	{
		yield return Timing.WaitForSeconds(0.5f);
		GetComponent<BoxCollider2D>().enabled = true;
		yield return Timing.WaitForOneFrame;
	}

	private IEnumerator<float> Blink()
	{
		for (int i = 0; i < blinkTimes; ++i)
		{
			yield return Timing.WaitForSeconds(blinkSpace);
			// Even passes hide the heart and odd passes show it. With 15 passes at 0.1 s, it ends
			// hidden after 1.5 s.
			if (i % 2 == 0)
			{
				startColor.a = 0;
				sr.color = startColor;
			}
			else
			{
				startColor.a = 1;
				sr.color = startColor;
			}
		}
		PoolBoss.Despawn(transform.parent);
		yield return Timing.WaitForOneFrame;
	}
}
