/*
 * Lets the player collect a pooled potion that enters the inventory as potion type 3 when a slot
 * is free. Each spawn resets the sprite colour and lifetime. If the SpawnCop fromBoss flag is set,
 * the spawn clears it and turns the collider off for half a second. Outside the tutorial Update
 * counts the lifetime down, then Blink flashes the sprite and despawns it. Coroutines started
 * under the instance ID are killed on despawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using DarkTonic.MasterAudio;

public class InvulnerablePotion : MonoBehaviour
{
    public SpriteRenderer sr;
    private Color baseColor;
    public GameEvents events;
    public InventoryManager im;
    private float timer;
    private Color startColor;
    private bool blinking = false;
    public int blinkTimes = 15;
    public float blinkSpace = 0.1f;
    public float lifeTimer = 5f;
    public Transform pickupFXPrefab;
    private SpawnCop sc;

    [SoundGroupAttribute]
    public string pickupSound;

    void Start()
    {
        baseColor = new Color(1f, 1f, 1f, 1f);
        im = GameObject.FindGameObjectWithTag("Inventory").GetComponent<InventoryManager>();
        timer = lifeTimer;
        startColor = Color.white;
        startColor.a = 1f;
        sr.color = startColor;
    }

    IEnumerator<float> BossCollect()
    {
        // Started without the instance tag, so OnDespawned does not stop it; the collider comes
        // back after 0.5 seconds.
        gameObject.GetComponent<BoxCollider2D>().enabled = false;
        yield return Timing.WaitForSeconds(0.5f);
        gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "Player")
        {
            // Both checks must pass; otherwise the potion stays and keeps counting down.
            if (im.availableSlot && im.CheckForSlot())
            {
                MasterAudio.PlaySoundAndForget(pickupSound);
                PoolBoss.SpawnInPool(pickupFXPrefab, this.transform.position, Quaternion.identity);
                im.AcquirePotion(3, transform);
                PoolBoss.Despawn(transform);
            }
        }
    }

    void OnSpawned() {
        sr.color = baseColor;
        sc = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<SpawnCop>();

        if (sc.fromBoss) {
            sc.fromBoss = false;
            Timing.RunCoroutine(BossCollect());
        }
        blinking = false;
        timer = lifeTimer;
    }

    void OnDespawned()
    {
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    void Update()
    {
        if (!Tutorial.inTutorial) {
            timer -= Time.deltaTime;
            // blinking makes the countdown start Blink only once per spawn; OnSpawned clears it.
            if (timer <= 0 && !blinking)
            {
                blinking = true;
                Timing.RunCoroutine(Blink(), gameObject.GetInstanceID());
            }
        }
    }

    private IEnumerator<float> Blink()
    {
        for (int i = 0; i < blinkTimes; i++)
        {
            yield return Timing.WaitForSeconds(blinkSpace);
            // Even passes hide the sprite and odd passes show it. With 15 blinks at 0.1 s, i runs
            // 0 to 14 and ends hidden after 1.5 s, about 6.5 s of life in all.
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
            PoolBoss.Despawn(transform);
            yield return Timing.WaitForOneFrame;
    }
}
