/*
 * Drives a slime that hops once along a parabolic path after spawning and, once dead, plays death
 * effects sized by its maximum HP. OnSpawned resets health and visuals and, outside the
 * level-select menu, starts JumpNowInitial, which waits for AnimDone before running
 * SampleParabola. Movement coroutines share the object's instance ID as their tag, so the death
 * branch in Update can kill them together before PlayOnce despawns the object to the pool. Damage
 * comes both from collisions here and from the Damage component's hit flag, polled each frame.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using MEC;
using UnityEngine;

public class CinemaSlime : MonoBehaviour
{
    public float arcHeight = 1;
    private Vector3 newPos;
    private Vector3 startPos;
    public float speed = 5;
    public float moveSpeedMult;
    public float jumpSpeed = 0.1f;
    public Vector3[] offsets;
    public Vector3 initialJumpPos;
    public float waitTime = 0.5f;
    public float moveSpeedMin = 1.25f;
    public float moveSpeedMax = 2f;
    public float constMoveSpeed = 2f;
    public bool initialJump = true;
    /// <summary>
    /// Collision cooldown in seconds. Update lowers it each frame and a counted contact sets it to
    /// delay (1 s); weapon hits and invulnerable-player contacts share it.
    /// </summary>
    float baseTime;
    float delay = 1f;
    private float curTime;

    public Animator anim;
    public HealthScript healthscript;
    private GameEvents events;
    private bool deathChecked;
    public float h = 0.5f;
    float jumpTime = 1f;
    private Transform player;
    private bool safe;
    bool firstJump = true;
    public bool animDone;
    public Tutorial tutorial;
    public Damage damageScript;
    public DeathSpawn ds;
    public GameObject hitFX;
    public Transform hitFXpixel1;
    public Transform hitFXpixel2;
    public Transform hitFXpixel3;
    public Transform flashFX;
    public GameObject spawnFX;
    public Transform spawnFXUI;
    public bool hitWeapon;
    public bool hitInvuln;
    public GameObject shadow;
    private SpriteRenderer shadowSR;
    public AudioClip hitSound;
    public SpriteRenderer sr;
    private string srSorting;
    public CircleCollider2D cir2d;
    GameplayManager gm;
    private bool fromHit;
    private bool colliderStop;
    public WizardTeleportArea gameField;
    bool jumpSoundPlaying;
    bool landSoundPlaying;
    public Texture2D paletteTex;

    public Transform deathFX1;
    public Transform deathFX2;
    public Transform deathFX3;

    public EnemySounds sounds;

    public bool abilitySlime;


    // Start is called before the first frame update
    void Start()
    {
        gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
        gameField = GameObject.FindGameObjectWithTag("GameField").GetComponent<WizardTeleportArea>();
        sr = GetComponent<SpriteRenderer>();
        srSorting = sr.sortingLayerName;
        player = GameObject.FindGameObjectWithTag("Player").transform;
        events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
    }

    void OnSpawned()
    {
        PoolBoss.SpawnInPool(spawnFXUI, transform.position, Quaternion.identity);
        shadowSR = shadow.GetComponent<SpriteRenderer>();
        shadowSR.color = new Color(1f, 1f, 1f, 0.5f);
        sr.material.SetTexture("_PaletteTex", paletteTex);
        sr.enabled = true;
        healthscript = GetComponent<HealthScript>();
        healthscript.hp = healthscript.maxHP;
        healthscript.dead = false;

        deathChecked = false;
        // Setting fromHit here makes the first JumpNowInitial after a spawn skip its opening
        // waitTime delay.
        fromHit = true;

        GameObject menu = GameObject.Find("LevelSelect");
        // The slime jumps at normal scale only when a LevelSelect object exists and its menu is
        // not open. With no such object, or with the menu open, it stays put as an ability slime
        // that LateUpdate keeps at 0.65 scale.
        if(menu != null && !GameObject.Find("LevelSelect").GetComponent<LevelSelectMenu>().inMenu)
        {
            transform.localScale = Vector3.one;
            abilitySlime = false;
            anim.SetTrigger("JumpPrep");
            Timing.RunCoroutine(JumpNowInitial(), gameObject.GetInstanceID());
        }
        else
        {
            abilitySlime = true;
        }
        
    }

    IEnumerator<float> JumpNowInitial()
    {
        if (healthscript.dead)
        {
            yield break;
        }
        if (fromHit)
        {
            fromHit = false;
        }
        else
        {
            yield return Timing.WaitForSeconds(waitTime);
        }

        curTime = 0;
        anim.SetTrigger("JumpPrep");
        yield return Timing.WaitForOneFrame;
        // With initialJump set, the hop goes from the current position to initialJumpPos. Unless
        // safe is set, that target is then zeroed, so the next spawn of this pooled object aims at
        // the world origin.
        if(initialJump)
        {
            newPos = initialJumpPos;
            startPos = transform.position;
            if (!safe)
            {
                initialJumpPos = Vector2.zero;
            }
        }
        
        // animDone is raised by AnimDone, so the Jump trigger waits for that call. It is cleared
        // at once so the next wait starts from false.
        while (!animDone)
        {
            yield return Timing.WaitForOneFrame;
        }
        animDone = false;
        anim.SetTrigger("Jump");

        // This coroutine carries the same instance-ID tag as the one running it, so the death
        // branch in Update stops the flight midway too.
        var handle = Timing.RunCoroutine(SampleParabola(startPos, newPos, h, curTime), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle);

        yield return Timing.WaitForSeconds(waitTime);
        colliderStop = false;

    }

    void LateUpdate()
    {
        if(abilitySlime)
        {
            transform.localScale = new Vector3(0.65f, 0.65f, 1);
        }
    }

    void Update()
    {
        baseTime -= Time.deltaTime;
        if(damageScript.hit)
        {
            damageScript.hit = false;
            Damage(damageScript.dmgValue);
        }
        // deathChecked makes this block run once per life; OnSpawned clears it.
        if (healthscript.dead && !deathChecked)
        {
            deathChecked = true;
            shadowSR.DOFade(0, 0.5f);
            Timing.KillCoroutines(gameObject.GetInstanceID());
            GetComponent<CircleCollider2D>().enabled = false;

            // The death effect is chosen by maxHP; values other than 1, 2 or 3 spawn none.
            switch (healthscript.maxHP)
            {
                case 1:
                    PoolBoss.SpawnInPool(deathFX1, transform.position, Quaternion.identity);
                    break;
                case 2:
                    PoolBoss.SpawnInPool(deathFX2, transform.position, Quaternion.identity);
                    break;
                case 3:
                    PoolBoss.SpawnInPool(deathFX3, transform.position, Quaternion.identity);
                    break;
            }


            // PlayOnce is started without the instance-ID tag, so the KillCoroutines call above
            // does not stop it.
            Timing.RunCoroutine(PlayOnce("Death"));
            
        }
        
    }

    /// <summary>
    /// Each frame moves the slime toward end.x at speed units per second and adds a vertical arc to
    /// the straight line from startPos (the field, not start) to end. Meanwhile the shadow slides
    /// along the ground line, shrinking and then regrowing.
    /// </summary>
    IEnumerator<float> SampleParabola(Vector3 start, Vector3 end, float height, float t)
    {
        sr.sortingLayerName = "Top";
        Vector3 endShadow = end + new Vector3(0, -0.05f, 0);
        curTime = 0;
        bool arrived = false;
        bool scaleRoutine = false;
        Vector2 shadowScale = shadow.transform.localScale;
        if (!healthscript.dead)
        {
            while (!arrived)
            {

                float x0 = startPos.x;
                float x1 = end.x;
                float dist = x1 - x0;
                float nextX = Mathf.MoveTowards(transform.position.x, x1, speed * Time.deltaTime);
                // If start and end share the same x, dist is zero and the slime lands at once.
                float baseY = dist == 0 ? end.y : Mathf.Lerp(startPos.y, end.y, (nextX - x0) / dist);
                // The arc is arcHeight at the midpoint and zero at both ends. For x0 0, x1 4 and
                // arcHeight 1: at x 2 it is 2·(-2)/(-4) = 1, and at x 1 it is 1·(-3)/(-4) = 0.75.
                float arc = dist == 0 ? 0 : arcHeight * (nextX - x0) * (nextX - x1) / (-0.25f * dist * dist);
                Vector3 nextPos = new Vector3(nextX, baseY + arc, transform.position.z);

                transform.position = nextPos;
                shadow.transform.position = new Vector2(transform.position.x, Mathf.Lerp(start.y, endShadow.y, Mathf.InverseLerp(start.x, endShadow.x, transform.position.x)));

                float lerpPercent = Mathf.InverseLerp(start.x, endShadow.x, transform.position.x);
                if (lerpPercent <= 0.5f)
                {
                    // The shadow shrinks toward 0.1 over the first half of the x distance and
                    // grows back to its starting scale over the second half. At lerpPercent 0.25
                    // it is halfway to 0.1.
                    shadow.transform.localScale = new Vector2(Mathf.Lerp(shadowScale.x, 0.1f, lerpPercent * 2), Mathf.Lerp(shadowScale.y, 0.1f, lerpPercent * 2));

                }
                else
                {
                    shadow.transform.localScale = new Vector2(Mathf.Lerp(0.1f, shadowScale.x, (lerpPercent - 0.5f) * 2), Mathf.Lerp(0.1f, shadowScale.y, (lerpPercent - 0.5f) * 2));
                }

                // Unity's Vector3 equality allows tiny differences. This catches the frame where
                // MoveTowards reaches end.x, which makes baseY equal end.y and the arc zero.
                if (nextPos == end)
                {
                    arrived = true;
                }
                yield return Timing.WaitForOneFrame;
            }
        }

        shadow.transform.localPosition = new Vector3(shadow.transform.localPosition.x, -0.05f, -1);
        if(abilitySlime)
        {
            shadow.transform.localScale = new Vector3(0.65f, 0.65f, 1); 
        }

        // Landing still runs when the slime was already dead, since only the flight loop is
        // skipped.
        MasterAudio.PlaySound3DAtTransformAndForget(sounds.landSound, null);
        anim.SetTrigger("JumpHoldDone");
        yield return Timing.WaitForSeconds(0.1f);
        if (shadow.transform.localPosition.y != -0.05f) //Catching bug, probably redundant...but okay
        {
            shadow.transform.localPosition = new Vector3(shadow.transform.localPosition.x, -0.05f, -1);
        }

        // The collider and sorting layer are restored after landing, undoing the Top layer set
        // when the flight began.
        GetComponent<CircleCollider2D>().enabled = true;
        sr.sortingLayerName = srSorting;
    }
    private IEnumerator<float> JumpOver(float time)
    {
        yield return Timing.WaitForSeconds(time - 0.5f);
        DLog.Log("End of jump");
        anim.SetTrigger("JumpHoldDone");
        
    }


    IEnumerator<float> PlayOnce(string boolName)
    {


        gm.tutScript.tutorialAdvance++;
        MasterAudio.PlaySoundAndForget(sounds.deathSound);

        anim.StopPlayback();
        // The Death bool is held for a single frame, so it acts like a trigger.
        anim.SetBool(boolName, true);
        yield return Timing.WaitForOneFrame;
        anim.SetBool(boolName, false);
        yield return Timing.WaitForSeconds(1f);
        sr.enabled = false;
        transform.localScale = new Vector3(1f, 1f, 1);
        PoolBoss.Despawn(transform);

    }
    

    private void OnCollisionEnter2D(Collision2D coll)
    {
        // Only the first contact's collider tag is checked, and either branch needs the cooldown
        // to have run out.
        if (baseTime <= 0f && coll.contacts[0].collider.tag == "Weapon")
        {
            baseTime = delay;
            switch (healthscript.maxHP)
            {
                case 1:
                    PoolBoss.SpawnInPool(hitFXpixel1, coll.contacts[0].point, Quaternion.identity);
                    break;
                case 2:
                    PoolBoss.SpawnInPool(hitFXpixel2, coll.contacts[0].point, Quaternion.identity);
                    break;
                case 3:
                    PoolBoss.SpawnInPool(hitFXpixel3, coll.contacts[0].point, Quaternion.identity);
                    break;
            }
            

            WeaponStats weapon = coll.contacts[0].collider.gameObject.GetComponent<WeaponStats>();
            int dmg = weapon.Damage();
            hitWeapon = true;
            Damage(dmg);
        }
        else if (baseTime <= 0f && coll.contacts[0].collider.tag == "Player" && PowerUpManager.isInvulnerable)
        {
            // This branch runs when the player touches the slime while
            // PowerUpManager.isInvulnerable is set. It shows the same hit effect as a weapon and
            // deals 1 damage.
            switch (healthscript.maxHP)
            {
                case 1:
                    PoolBoss.SpawnInPool(hitFXpixel1, coll.contacts[0].point, Quaternion.identity);
                    break;
                case 2:
                    PoolBoss.SpawnInPool(hitFXpixel2, coll.contacts[0].point, Quaternion.identity);
                    break;
                case 3:
                    PoolBoss.SpawnInPool(hitFXpixel3, coll.contacts[0].point, Quaternion.identity);
                    break;
            }
            baseTime = delay;
            hitInvuln = true;
            Damage(1);
        }
    }

    private void RemoveDead()
    {
        DLog.Log("Trying to destroy");
        anim.StopPlayback();
        PoolBoss.Despawn(transform);
    }

    public void Damage(int dmg)
    {

        
        healthscript.Damage(dmg);
    }

    /// <summary>
    /// Jump and land sounds latch against each other: each plays once and then stays silent until
    /// the other method has been called.
    /// </summary>
    public void PlayJumpSound()
    {
        landSoundPlaying = false;
        if (!jumpSoundPlaying)
        {
            MasterAudio.PlaySoundAndForget(sounds.jumpSound);
            jumpSoundPlaying = true;
        }

    }
    public void PlayLandSound()
    {
        jumpSoundPlaying = false;
        if (!landSoundPlaying)
        {
            landSoundPlaying = true;
            MasterAudio.PlaySoundAndForget(sounds.landSound);
        }

    }

    /// <summary>
    /// Maps Mathf.PingPong into the range aMin to aMax. For example, aValue 3, aMin 1 and aMax 3
    /// give PingPong(3, 2) = 1, plus 1 = 2.
    /// </summary>
    private float PingPong(float aValue, float aMin, float aMax)
    {
        return Mathf.PingPong(aValue, aMax - aMin) + aMin;
    }

    public void DisableAfterAnim()
    {
        sr.enabled = false;
    }
	public void AnimDone()
	{
		animDone = true;
	}
}
