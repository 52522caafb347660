/*
 * Works like the other pooled potions but hands potion type 0 to the inventory, and the weapon can
 * collect it as well as the player. Start looks up GameEvents, the inventory and its own
 * SpriteRenderer, and OnSpawned repeats the renderer lookup while it is still null. A set SpawnCop
 * fromBoss flag is cleared and blocks pickup for half a second. Update counts the lifetime down
 * even in the tutorial, after which Blink flashes the sprite and despawns it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using DarkTonic.MasterAudio;

public class MayhemPotion : MonoBehaviour
{
    private Color baseColor;
    public SpriteRenderer sr;
    public InventoryManager im;
    public GameEvents events;
    private float timer;
    private Color startColor;
    public float lifeTimer = 5f;
    public int blinkTimes = 15;
    public float blinkSpace = 0.1f;
    public Transform pickupFXPrefab;
    private bool blinking = false;
    private SpawnCop sc;

    [SoundGroupAttribute]
    public string pickupSound;

    // Use this for initialization
    void Start()
    {
        baseColor = new Color(1f, 1f, 1f, 1f);
        events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
        im = GameObject.FindGameObjectWithTag("Inventory").GetComponent<InventoryManager>();
        timer = lifeTimer;
        startColor = Color.white;
        startColor.a = 1f;
        // Replaces any renderer assigned in the inspector with this object's own; the colour is
        // set only when one is found.
        sr = GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.color = startColor;
        }
    }

    IEnumerator<float> BossCollect()
    {
        gameObject.GetComponent<BoxCollider2D>().enabled = false;
        yield return Timing.WaitForSeconds(0.5f);
        gameObject.GetComponent<BoxCollider2D>().enabled = true;
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        // && binds tighter than ||, so this reads as (Player with a free slot) or (Weapon with a
        // free slot outside the tutorial).
        if (coll.gameObject.tag == "Player" && im.availableSlot || coll.gameObject.tag == "Weapon" && im.availableSlot && !Tutorial.inTutorial)
        {
            if (im.CheckForSlot()) 
            {
                MasterAudio.PlaySoundAndForget(pickupSound);
                PoolBoss.SpawnInPool(pickupFXPrefab, transform.position, Quaternion.identity);
                im.AcquirePotion(0, transform);
                PoolBoss.Despawn(transform);
            }
        }
    }

    void OnSpawned() {
        // Covers a spawn that arrives while sr is still null by fetching the renderer here.
        if (sr == null)
        {
            sr = GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                sr.color = baseColor;
            }
        } else
        {
            sr.color = baseColor;
        }
        blinking = false;
        timer = lifeTimer;
        sc = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<SpawnCop>();

        if (sc.fromBoss)
        {
            sc.fromBoss = false;
            Timing.RunCoroutine(BossCollect());
        }
    }

    void OnDespawned()
    {
        Timing.KillCoroutines(gameObject.GetInstanceID());
    }

    void Update()
    {
        // Unlike the invulnerable potion, this countdown also runs during the tutorial.
        timer -= Time.deltaTime;
        if (timer <= 0 && !blinking)
        {
            blinking = true;
            Timing.RunCoroutine(Blink(), gameObject.GetInstanceID());
        }
    }

    private IEnumerator<float> Blink()
    {
        for (int i = 0; i < blinkTimes; i++)
        {
            yield return Timing.WaitForSeconds(blinkSpace);
            // Even passes hide and odd passes show. 15 blinks at 0.1 s end hidden after 1.5 s,
            // then the potion despawns.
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
