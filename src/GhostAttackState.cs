/*
 * Drives a ghost enemy's attack state. The ghost flies back and forth between a start point and an
 * end point a fixed distance away, weaving sideways on a sine wave, and its heading is picked from
 * where it spawned. OnSpawned resets state, starts a fade coroutine and an ambient-sound coroutine
 * tagged with the object's instance ID, and computes the end point. Execute then moves the ghost
 * each call, and Reverse swaps the endpoints at each end. A weapon or projectile hit, rate-limited
 * by a countdown in Update, registers damage, kills the tagged coroutines and runs a knockback.
 * The shared hit flag pauses movement, transition checks and ambient sounds until the knockback
 * clears it.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;
using UnityEngine;

public class GhostAttackState : MonoBehaviour, AIState
{
    //attacks by flying back and forth in a direction based on its spawn side (top, bottom, left, right)
    //sine wave

    public float waveAmplitude = 1f;
    public float speed = 0.25f;
    /// <summary>
    /// Awake doubles this once, so the default 5 becomes 10 and each leg holds five full sine
    /// cycles.
    /// </summary>
    public float frequency = 5f;
    public float horizontalDistance = 16f;
    public float verticalDistance = 8f;

    //how long before it can be hit by weapon after being hit once
    public float hitDelay = 0.1f;

    public int stateID
    {
        get
        {
            return (int)Ghost.AIStates.Attack;
        }
    }

    public Ghost owner;

    //to determine direction of travel
    public enum SpawnSide { Top, Bottom, Left, Right };

    public SpawnSide spawnSide;

    public FlipArt flipArt;

    //State switches
    private bool stateActive;

    //amplitude variables
    private float waveTime;
    private float rate;

    //hit stuff
    private float baseTime;
    public AttackableMod attackable;
    private Transform player;

    //hit by weapon
    public bool hit;

    public Transform hitFX;

    //sinewave vectors
    public Vector3 startPos;
    public Vector3 endPos;
    public Vector3 currentPos;


    //state transitions
    private GhostAttackTransitionCriteria stateTransition;

    //visual effects

    //animations
    public Animator anim;

    //determine direction of travel
    public int direction; //up down left right

    public SpriteRenderer sr;

    public ParticleSystem ghostTrail;
    public Texture fxLeft;
    public Texture fxRight;
    public Texture fxUp;
    public Texture fxDown;

    public Texture fxHit;

    private Material fxMaterial;

    private EnemySounds sounds;

    /// <summary>
    /// Hides Component.transform with a reference cached in Awake.
    /// </summary>
    internal new Transform transform;

    private void Awake()
    {
        player = GameObject.FindGameObjectWithTag("Player").transform;
        transform = GetComponent<Transform>();
        stateTransition = new GhostAttackTransitionCriteria(owner);

        // With the default speed 0.25, a leg lasts 4 seconds, since Lerp reaches the end at
        // waveTime 1. sin(waveTime * 10 * PI) is zero at waveTime 1, so the weave ends exactly on
        // endPos.
        frequency *= 2;

        fxMaterial = ghostTrail.GetComponent<Renderer>().material;

        sounds = GetComponent<EnemySounds>();
    }

    private void OnSpawned()
    {
        hit = false;
        waveTime = 0;
        startPos = transform.position;
        currentPos = startPos;
        flipArt.staticPosition = endPos;
        // Starts the countdown at hitDelay, so weapon hits are ignored for the first hitDelay
        // seconds after spawning.
        baseTime = hitDelay;

        // Both coroutines share the instance-ID tag so one KillCoroutines call on a hit stops them
        // together.
        Timing.RunCoroutine(RollingFade().CancelWith(gameObject), gameObject.GetInstanceID());

        //determine which spawn side it spawned on because ghosts can spawn offscreen
        if (transform.position.x < -6)
            spawnSide = SpawnSide.Left;
        else if (transform.position.x > 5.5f)
            spawnSide = SpawnSide.Right;
        else if (transform.position.y > 3)
            spawnSide = SpawnSide.Top;
        else
            spawnSide = SpawnSide.Bottom;

        Timing.RunCoroutine(GhostSounds().CancelWith(gameObject), gameObject.GetInstanceID());

        // Must run after startPos and spawnSide are set, because endPos is an offset from startPos
        // in the spawn side's direction.
        DetermineEndPos();
    }

    private void OnEnable()
    {
        // Only menu monsters run the spawn setup from OnEnable.
        if (owner.menuMonster)
        {
            OnSpawned();
        }
    }

    private void Update()
    {
        if (stateActive)
        {
            if (!hit)
                stateTransition.CheckTransitions();
        }

        // Counts down every frame whether or not the state is active; a new hit is accepted once
        // it reaches zero or below.
        baseTime -= Time.deltaTime;
    }

    //Rolling fade

    IEnumerator<float> RollingFade()
    {
        while (!hit || owner.healthMod.currentHealth > 0)
        {
            // PingPong over 0.5 keeps alpha between 0.5 and 1, with one full fade cycle per
            // second.
            sr.color = new Color(1, 1, 1, 1 - Mathf.PingPong(Time.time, 0.5f));
            yield return Timing.WaitForOneFrame;
        }
    }
    //Collisions

    private void OnTriggerEnter2D(Collider2D hitCollider)
    {
        //collided with something

        if (hitCollider.tag == "Player")
        {
            // Touching the player deals damage but leaves the ghost's movement and hit state
            // unchanged.
            DealDamage(hitCollider);
        }
        else if (hitCollider.tag == "Weapon" && baseTime <= 0 || hitCollider.tag == "Projectile" && baseTime <= 0)
        {
            MasterAudio.StopAllSoundsOfTransform(transform);
            DLog.Log(hitCollider.tag);

            // && binds tighter than ||, so both weapons and projectiles need the countdown to have
            // expired.
            baseTime = hitDelay;
            hit = true;

            // Also stops any knockback still running from an earlier hit before a new one starts.
            Timing.KillCoroutines(gameObject.GetInstanceID());
            PoolBoss.SpawnInPool(hitFX, transform.position, Quaternion.identity);
            //handle damage
            if (hitCollider.tag == "Weapon")
            {
                attackable.RegisterHitFromWeapon(hitCollider.gameObject.GetComponent<WeaponStats>());
            }
            else
            {
                attackable.RegisterHitFromProjectile(1,false);
            }

            if (owner.healthMod.currentHealth > 0)
            {
                DLog.Log("Hit");
                anim.SetTrigger("Hit");
                //play sound
                MasterAudio.PlaySound3DAtTransform(sounds.damageSound, transform);
            }

            // Uses the same tag, so a later hit can cancel this knockback as well.
            Timing.RunCoroutine(DoKnockback(hitCollider.transform), gameObject.GetInstanceID());
        }
    }

    IEnumerator<float> DoKnockback(Transform coll)
    {
        DLog.Log("Ghost knockback");
        // The ghost is pushed away from the player, not from the collider that hit it. Example:
        // ghost (2,0), player (0,0) gives a target of (3,0).
        Vector3 dir = (transform.position - player.position).normalized;

        dir = transform.position + dir;

        // Restores full alpha, since the fade coroutine was stopped partway through.
        sr.color = Color.white;
        iTween.MoveTo(gameObject, iTween.Hash("position", dir, "time", 0.75f, "easetype", iTween.EaseType.easeOutQuint));
        iTween.FadeTo(sr.gameObject, 0, 0.75f);
        yield return Timing.WaitForSeconds(1);
        iTween.FadeTo(sr.gameObject, 1, 0.75f);
        // Returns to the last sine-wave position. waveTime was not advanced during the knockback,
        // so the path resumes where it paused.
        iTween.MoveTo(gameObject, iTween.Hash("name", "ResetPos", "position", currentPos, "time", 0.5f));

        // The "Hit" trigger replaced the movement animation, so the current direction's trigger is
        // set again.
        ResumeAnimation();

        yield return Timing.WaitForSeconds(0.5f);
        // Clears the hit flag 1.5 seconds after the knockback began, re-enabling movement,
        // transition checks and ambient sounds.
        hit = false;
    }

    //AI STATE CONTROL

    public void Enter()
    {
        stateActive = true;
    }

    /// <summary>
    /// Movement runs only while the ghost isn't hit. The hit flag, not stateActive, gates it.
    /// </summary>
    public void Execute()
    {
        if (!hit)
            MoveSineWave();
    }

    public void Exit()
    {
        stateActive = false;
    }

    private void DealDamage(Collider2D targetToDamage)
    {
        // The ghost's damage is applied to the collider's HealthMod, with the ghost as the source.
        targetToDamage.GetComponent<HealthMod>().RegisterDamage(owner.damageMod.damage, transform);
    }

    private void DetermineEndPos()
    {
        endPos = startPos;

        // Direction codes: 1 moving down, 2 up, 3 left, 4 right. Reverse and ResumeAnimation read
        // them, and the animator trigger always matches the trail texture.
        switch (spawnSide)
        {
            case SpawnSide.Top:
                anim.SetTrigger("Down");
                direction = 1;
                endPos.y -= verticalDistance;
                fxMaterial.mainTexture = fxDown;
                break;

            case SpawnSide.Bottom:
                anim.SetTrigger("Up");
                direction = 2;
                endPos.y += verticalDistance;
                fxMaterial.mainTexture = fxUp;
                break;

            case SpawnSide.Right:
                anim.SetTrigger("Left");
                direction = 3;
                endPos.x -= horizontalDistance;
                fxMaterial.mainTexture = fxLeft;
                break;

            case SpawnSide.Left:
                anim.SetTrigger("Right");
                direction = 4;
                endPos.x += horizontalDistance;
                fxMaterial.mainTexture = fxRight;
                break;
        }
    }

    /// <summary>
    /// Reapplies the visuals for the current direction without changing the direction.
    /// </summary>
    public void ResumeAnimation()
    {
        switch (direction)
        {
            case 1:
                anim.SetTrigger("Down");
                fxMaterial.mainTexture = fxDown;
                break;

            case 2:
                anim.SetTrigger("Up");
                fxMaterial.mainTexture = fxUp;
                break;

            case 3:
                anim.SetTrigger("Left");
                fxMaterial.mainTexture = fxLeft;
                break;

            case 4:
                anim.SetTrigger("Right");
                fxMaterial.mainTexture = fxRight;
                break;
        }
    }

    private void MoveSineWave()
    {
        //move inbetween the anchor points

        //amplitude
        waveTime += Time.deltaTime * speed;

        //horizontal position
        currentPos = Vector3.Lerp(startPos, endPos, waveTime);

        // The weave is perpendicular to travel: a sideways x offset for vertical flights and a y
        // offset for horizontal ones.
        if (spawnSide == SpawnSide.Top || spawnSide == SpawnSide.Bottom)
            currentPos.x += waveAmplitude * Mathf.Sin(waveTime * frequency * Mathf.PI);
        if (spawnSide == SpawnSide.Left || spawnSide == SpawnSide.Right)
            currentPos.y += waveAmplitude * Mathf.Sin(waveTime * frequency * Mathf.PI);

        transform.position = currentPos;

        // Reverses within about 0.71 units of the end point, because the squared distance is
        // compared with 0.5.
        if ((currentPos - endPos).sqrMagnitude < 0.5f)
            Reverse();
    }

    private void Reverse()
    {
        switch (direction)
        {
            case 1:
                direction = 2;
                anim.SetTrigger("Up");
                fxMaterial.mainTexture = fxUp;
                break;

            case 2:
                direction = 1;
                anim.SetTrigger("Down");
                fxMaterial.mainTexture = fxDown;
                break;

            case 3:
                direction = 4;
                anim.SetTrigger("Right");
                fxMaterial.mainTexture = fxRight;
                break;

            case 4:
                direction = 3;
                anim.SetTrigger("Left");
                fxMaterial.mainTexture = fxLeft;
                break;
        }

        // Swaps the endpoints without a temporary. Example: start (0,4), end (0,-4) gives end
        // (0,0), then start (0,-4), then end (0,4).
        endPos += startPos;
        startPos = endPos - startPos;
        endPos -= startPos;

        // Restarts the Lerp at the new start point so the next leg runs from 0 to 1 again.
        waveTime = 0;
        flipArt.staticPosition = endPos;
    }

    private IEnumerator<float> GhostSounds()
    {
        while (owner.healthscript.Alive)
        {
            // Random.Range with int arguments excludes the maximum, so the wait is a whole 5 to 9
            // seconds.
            yield return Timing.WaitForSeconds(Random.Range(5, 10));

            // Ambient sounds are skipped while the ghost is being knocked back, but the loop keeps
            // running.
            if (!hit)
            {
                MasterAudio.PlaySound3DAtTransform(sounds.ghostAmbientSound, transform);
            }
        }

        yield return Timing.WaitForOneFrame;
    }
}
