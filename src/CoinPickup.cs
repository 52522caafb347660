/*
 * Coin pickup that picks a random value and sound on each spawn, enables its collider after 0.5 s,
 * blinks out after lifeTimer and despawns its parent. Contact with a Player- or Weapon-tagged
 * collider plays the sound, credits value through InventoryManager.AcquireCoinOrScore and spawns
 * the pickup effect. The picked flag stops a second trigger from crediting the coin again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;

public class CoinPickup : MonoBehaviour
{
	private Color baseColor;
	public SpriteRenderer sr;
	public float lifeTimer = 1.0f;
	private float timer;
	private Color startColor;
	public int blinkTimes = 15;
	public float blinkSpace = 0.1f;
	public PlayerStats ps;
	private bool picked = false;
	private Vector3 position;
	public Vector3 offset;
	public Transform pickupFXPrefab;
	private GameEvents events;
	/// <summary>
	/// Set on each spawn in OnSpawned, so the inspector value is overwritten.
	/// </summary>
	public int value; //Coin value
	public string pickupSound;
	private bool blinking;
	public InventoryManager im;
	[DarkTonic.MasterAudio.SoundGroup]
	public string smallSound;
	[DarkTonic.MasterAudio.SoundGroup]
	public string medSound;
	[DarkTonic.MasterAudio.SoundGroup]
	public string bigSound;

	private void Start () {
		baseColor = new Color(1, 1, 1, 1);
		im = GameObject.FindGameObjectWithTag ("Inventory").GetComponent<InventoryManager> ();
	}

	private void OnSpawned()
	{
		sr.color = baseColor;
		picked = false;
		GetComponent<BoxCollider2D>().enabled = false;
		Timing.RunCoroutine(WaitForPickup());
		timer = lifeTimer;
		sr.color = Color.white;
		startColor = sr.color;
		ps = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<PlayerStats>();
		events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
		blinking = false;

		// Random.Range with floats can return both 0 and 1, so every roll lands in one band.
		float roll = UnityEngine.Random.Range(0f, 1f);

		// Tutorial coins are always 100. Otherwise the bands give 10 at 15%, 20 at 35%, 30 at 30%,
		// 50 at 19% and 100 at 1%. For example, a roll of 0.62 gives 30 with the small sound.
		if (Tutorial.inTutorial) {
			value = 100;
			pickupSound = bigSound;
		} else if (roll <= .15) {
			value = 10;
			pickupSound = smallSound;
		} else if (roll > .15 && roll <= .5) {
			value = 20;
			pickupSound = smallSound;
		} else if (roll > .50 && roll <= .8) {
			value = 30;
			pickupSound = smallSound;
		} else if (roll > .8 && roll <= .99) {
			value = 50;
			pickupSound = medSound;
		} else if (roll > .99 && roll <= 1f) {
			value = 100;
			pickupSound = bigSound;
		}
	}

	private void OnDespawned()
	{
		Timing.KillCoroutines(gameObject.GetInstanceID());
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		// blinking keeps Blink from restarting each frame once the timer is spent.
		if (timer <= 0 && !blinking)
		{
			blinking = true;
			Timing.RunCoroutine(Blink(), gameObject.GetInstanceID());
		}
	}

	private void OnTriggerEnter2D(Collider2D coll)
	{
		if ((coll.tag == "Player" && !picked) || (coll.tag == "Weapon" && !picked))
		{
			MasterAudio.PlaySoundAndForget (pickupSound);
			DLog.Log ("CDS engaged?: " + CoinDoublerScript.engaged);
			im.AcquireCoinOrScore (transform, true, value);
			picked = true;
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
			// Even passes hide the coin and odd passes show it. With 15 passes at 0.1 s, it ends
			// hidden 1.5 s after blinking begins.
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

	public void OnTweenComplete()
	{
		// Clears picked so the coin can be collected again.
		picked = false;
	}

}
