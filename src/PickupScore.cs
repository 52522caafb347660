/*
 * A pooled score pickup that, once spawned, resets its look and state and arms its trigger half a
 * second later. When its lifetime runs out, it blinks and despawns its parent. A Player- or
 * Weapon-tagged collider touching it first adds scoreValue to the shared score, raises a score
 * event and despawns the parent.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using DarkTonic.MasterAudio;

public class PickupScore : MonoBehaviour
{

	public float lifeTimer = 5f;
	public int blinkTimes = 15;
	public float blinkSpace = 0.1f;
	
	private Color baseColor;
	public SpriteRenderer sr;
	
	private float timer;
	private Color startColor;
	public int scoreValue = 100;

	public ScoreCalculator score;
	
	private bool picked;
	public Transform pickupFXPrefab;
	public GameEvents events;
	private bool blinking = false;
    public InventoryManager im;
    [SoundGroup]
    public string pickupSound;
	// Use this for initialization
	void Start()
	{
		baseColor = new Color(1, 1, 1, 1);
        im = GameObject.FindGameObjectWithTag("Inventory").GetComponent<InventoryManager>();
	}

    private void OnSpawned()
	{
		sr.color = baseColor;
		picked = false;
		score = GameObject.Find("Scripts").GetComponent<ScoreCalculator>();
		events = score.gameObject.GetComponent<GameEvents>();
		// Stays off until WaitForPickup enables it 0.5 s later, so nothing can collect the pickup
		// in that window.
		GetComponent<BoxCollider2D>().enabled = false;
		Timing.RunCoroutine(WaitForPickup());
		timer = lifeTimer;
		startColor = Color.white;
		startColor.a = 1;
		sr.color = startColor;
        blinking = false;
    }

    void OnDespawned()
    {
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    void Update()
	{
        timer -= Time.deltaTime;

		// The blinking flag makes Blink start only once per spawn, even though the timer keeps
		// falling below zero.
		if (timer <= 0 && !blinking)
		{
            blinking = true;
			Timing.RunCoroutine(Blink(), gameObject.GetInstanceID());
		}

	}


    void OnTriggerEnter2D(Collider2D coll)
	{
		// && binds tighter than ||, so either tag counts, but only while picked is false.
		if (coll.tag == "Player" && !picked || coll.tag == "Weapon" && !picked)
		{
            MasterAudio.PlaySoundAndForget(pickupSound);
            im.AcquireCoinOrScore(transform, false, 0);
            score.score += scoreValue;
            events.ScoreChanged(scoreValue);
            picked = true;
			PoolBoss.SpawnInPool(pickupFXPrefab, transform.position, Quaternion.identity);
            PoolBoss.Despawn(transform.parent.transform);
		}
	}

	IEnumerator<float> WaitForPickup()
	{
		yield return Timing.WaitForSeconds(0.5f);
		GetComponent<BoxCollider2D>().enabled = true;
		yield return Timing.WaitForOneFrame;
	}

	IEnumerator<float> Blink()
	{

		for (int i = 0; i < blinkTimes; i++)
		{
			yield return Timing.WaitForSeconds(blinkSpace);
			// Even passes hide the sprite and odd passes show it. With blinkTimes 15 and
			// blinkSpace 0.1, this lasts about 1.5 s, and the last pass (i = 14) leaves it hidden.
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

        PoolBoss.Despawn(transform.parent.transform);
		yield return Timing.WaitForOneFrame;

	}

    public void OnTweenComplete()
    {
        picked = false;
    }


}
