/*
 * A pooled heart that, when the player or the weapon touches it, plays its sound, reports
 * healFactor through GameEvents.PickedUpHeart, spawns the pickup effect and despawns its parent
 * object. Each spawn resets colour, lifetime and the picked flag and keeps the collider off for
 * half a second. When the lifetime runs out, Blink flashes the sprite and despawns the parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using DarkTonic.MasterAudio;

public class PickupHeart : MonoBehaviour
{
    private Color baseColor;
    public SpriteRenderer sr;
    public float lifeTimer = 5f;
    private float timer;
    public int blinkTimes = 15;
    public float blinkSpace = 0.1f;
    public int healFactor = 1;
    private Color startColor;
    private bool picked = false;
    public GameEvents events;
    public Transform pickupFXPrefab;
    private bool blinking = false;

    [SoundGroupAttribute]
    public string pickupSound;

    // Use this for initialization
    void Awake()
    {
        baseColor = new Color(1f, 1f, 1f, 1f);
    }

    void OnSpawned() {
        sr.color = baseColor;
        blinking = false;
        picked = false;
        GetComponent<BoxCollider2D>().enabled = false;
        // Started without the instance tag, so OnDespawned does not stop it.
        Timing.RunCoroutine(WaitForPickup());
        timer = lifeTimer;
        startColor = Color.white;
        startColor.a = 1f;
        sr.color = startColor;
    }

    void OnDespawned()
    {
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    // Update is called once per frame
    void Update()
    {
        timer -= Time.deltaTime;
        if (timer <= 0 && !blinking) {
            blinking = true;
            Timing.RunCoroutine(Blink(), gameObject.GetInstanceID());
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // && binds tighter than ||, so either tag counts only while picked is false, which blocks
        // a second trigger for the same pickup.
        if (coll.tag == "Player" && !picked || coll.tag == "Weapon" && !picked)
        {
            MasterAudio.PlaySoundAndForget(pickupSound);
            picked = true;
            events.PickedUpHeart(healFactor);
            PoolBoss.SpawnInPool(pickupFXPrefab, transform.position, Quaternion.identity);
            // The parent is what goes back to the pool, as in Blink.
            PoolBoss.Despawn(transform.parent);
        }
    }

    IEnumerator<float> WaitForPickup()
    {
        yield return Timing.WaitForSeconds(0.5f);
        GetComponent<BoxCollider2D>().enabled = true;
       
        yield return Timing.WaitForOneFrame;
    }

    private IEnumerator<float> Blink()
    {
        for (int i = 0; i < blinkTimes; i++)
        {
            // Even passes hide and odd passes show; 15 blinks of 0.1 s end hidden after 1.5 s.
            yield return Timing.WaitForSeconds(blinkSpace);
            if (i % 2 == 0)
            {
                startColor.a = 0f;
                sr.color = startColor;
                
            }
            else
            {
                startColor.a = 1f;
                sr.color = startColor;
            }
        }
            PoolBoss.Despawn(transform.parent);
            yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// Clears picked so the trigger can collect again.
    /// </summary>
    public void OnTweenComplete()
    {
        picked = false;
    }
}
