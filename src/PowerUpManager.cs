/*
 * Runs the player's consumable power-ups: gamepad buttons and inventory calls reach
 * ReceiveButtonPress, which dispatches by item number to one Use method per power-up. The timed
 * effects (reach, spin and invulnerability) change the current weapon and start a MEC coroutine
 * tagged with this object's instance ID. When that coroutine ends, it restores the cached baseline
 * values. The baseline spin speed, collider size and offset, and effect anchor are read in Start
 * and again on each weapon change event, so they must be current before an effect begins. Kill
 * events update counters that set quest flags, and language changes reload the two notification
 * strings.
 */
using UnityEngine;
using MEC;
using DarkTonic.MasterAudio;
using InControl;
using DentedPixel;
using System.Collections;
using System.Collections.Generic;

public class PowerUpManager : MonoBehaviour {

    /// <summary>
    /// Static, so it is shared by every instance; it is set only while an invulnerability run is
    /// active and cleared when the last running countdown reaches zero.
    /// </summary>
    public static bool isInvulnerable = false;

    public GameObject[] weapons;

    /// <summary>
    /// Collider size and offset captured from the weapon in Start and HandleWeaponChange;
    /// ReachTimer writes them back when reach ends.
    /// </summary>
    private Vector2 originalCollisionSize;
    private Vector2 originalCollisionPos;
    /// <summary>
    /// True while a reach run is active; further reach uses during it only add to reachCount
    /// instead of starting another run.
    /// </summary>
    private bool usedReach;
    /// <summary>
    /// Number of extra reach periods queued by repeat uses; ReachTimer consumes one per period.
    /// </summary>
    private int reachCount;

    public float reachTimer = 10.0f;

    public QuestCompletionListener qcl;

    public int spinPotionCount;
    public int reachPotionCount;
    private int invulnPotionCount;
    private int mayhemPotionCount;

    public float swordExtendValue = 2.0f;


    public MayhemTest mayhem;

    public RotateSword sword;
    public GameObject player;

    public bool doubleRes;

    /// <summary>
    /// Baseline orbit speed of the weapon, the value spins start from and return to.
    /// </summary>
    private float currentSpin;
    /// <summary>
    /// Boosted speed set by the latest spin use.
    /// </summary>
    private float newSpin;
    public int spinChange = 550;
    public float invulnerabilityTimer = 10.0f;
    public float spinTimer = 10.0f;
    private bool windDown;

    public float curSpeed;
    public float minSpeed = 10.0f;
    public float maxSpeed = 15.0f;
    /// <summary>
    /// Bit 10 set, so the raycast in CheckForCollisions hits only colliders on layer 10.
    /// </summary>
    int layerMask = 1 << 10;

    public int spinBonus = 600;

    public GameObject mayhemCollider;
    Vector3 reflection;
    public GameObject mayhemGuide;

    public GameObject weapon;

    public Transform parent;
    public InventoryManager inventory;
    public HealthScript hscript;

    public dfPanel healthPanel;
    public GameObject healthFX;
    public GameObject invulnFX;
    public GameObject spinFX;
    public GameObject reachFX;
    public Transform healFX;
    public Transform spinFXtransform;
    public Transform weaponFXAttach;
    public dfGUIManager manager;
    public dfLabel resNotification;
    public dfTweenFloat resFlash;
    /// <summary>
    /// Guards ResLabelFlash so a second resurrection notice does not start while one is showing.
    /// </summary>
    bool resFlashing;

    public float invulnTime = 1.4f;
    bool invulnWindDown;
    /// <summary>
    /// Count of overlapping invulnerability runs; isInvulnerable and the sword's state change only
    /// when it goes from 0 to 1 or from 1 to 0.
    /// </summary>
    int invulnRuns;

    [SoundGroupAttribute]
    public string soundInvulnLoop;
    [SoundGroupAttribute]
    public string soundInvulnActivate;
    [SoundGroupAttribute]
    public string soundSpinStart;
    [SoundGroupAttribute]
    public string soundSpinStop;
    [SoundGroupAttribute]
    public string soundReachStart;
    [SoundGroupAttribute]
    public string soundReachStop;
    [SoundGroupAttribute]
    public string soundHealthPotion;

    string resUseText;
    string resDoubleText;
    Dictionary<int, string> textStrings;
    string retrievedText;

    int invulnMonsterKills;
    int mayhemMonsterKills;

    /// <summary>
    /// Subscriptions are paired with OnDisable, so a disabled manager receives no weapon, score,
    /// language or reset events.
    /// </summary>
    void OnEnable()
    {
        GameEvents.weaponChangeEvent += HandleWeaponChange;
        GameEvents.monsterScore += HandleMonsterScore;
        GameEvents.changedLanguage += GetStrings;
        GameEvents.gameReset += GameReset;
    }

    void OnDisable()
    {
        GameEvents.weaponChangeEvent -= HandleWeaponChange;
        GameEvents.monsterScore -= HandleMonsterScore;
        GameEvents.changedLanguage -= GetStrings;
        GameEvents.gameReset -= GameReset;
    }

    /// <summary>
    /// Clears only the reach bookkeeping; a ReachTimer still running will restore the weapon and
    /// clear usedReach again when it ends.
    /// </summary>
    void GameReset()
    {
        reachCount = 0;
        usedReach = false;
    }

    /// <summary>
    /// Re-reads the newly tagged weapon so later effects and restores use its own base spin,
    /// first-child effect anchor and collider geometry; a weapon without a BoxCollider2D keeps the
    /// previous collider values.
    /// </summary>
    void HandleWeaponChange(int specialNum)
    {
        sword = GameObject.FindGameObjectWithTag("Weapon").GetComponent<RotateSword>();
        currentSpin = sword.OrbitSpeed;
        weaponFXAttach = sword.transform.GetChild(0);
        BoxCollider2D box2d = sword.GetComponent<BoxCollider2D>();
        if (box2d != null)
        {
            originalCollisionSize = box2d.size;
            originalCollisionPos = box2d.offset;
        }
    }

    /// <summary>
    /// Each counter grows only while its effect is active and resets on any kill outside it, so it
    /// counts kills within the current effect; for example, a third kill during mayhem sets the
    /// mayhem quest flag.
    /// </summary>
    void HandleMonsterScore(int num, Vector3 pos)
    {
        if (isInvulnerable)
        {
            invulnMonsterKills++;
        }
        else
        {
            invulnMonsterKills = 0;
        }

        if (mayhem.mayhemActivated)
        {
            mayhemMonsterKills++;
            DLog.Log("Mayhem Kill: " + mayhemMonsterKills);

            if (mayhemMonsterKills >= 3)
            {
                qcl.mayhemQuestDone = true;
            }
        }
        else
        {
            mayhemMonsterKills = 0;
        }
    }

    // Use this for initialization
    void Start () {
        // Caches the same weapon data as HandleWeaponChange, so effects used before any weapon
        // change still have baselines.
        usedReach = false;
        reachCount = 0;
        invulnWindDown = false;
        sword = GameObject.FindGameObjectWithTag("Weapon").GetComponent<RotateSword>();
        weaponFXAttach = sword.transform.GetChild(0);

        currentSpin = sword.OrbitSpeed;

        GetStrings();

        BoxCollider2D box2d = GameObject.FindGameObjectWithTag("Weapon").GetComponent<BoxCollider2D>();
        if (box2d != null)
        {
            originalCollisionSize = box2d.size;
            originalCollisionPos = box2d.offset;
        }
    }

    /// <summary>
    /// Looks up both notification strings by numeric key in the shared dialog dictionary; a missing
    /// key makes TryGetValue write null, so that label would show no text.
    /// </summary>
    void GetStrings()
    {
        textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
        textStrings.TryGetValue(2170, out retrievedText);
        resUseText = retrievedText;
        textStrings.TryGetValue(3080, out retrievedText);
        resDoubleText = retrievedText;
    }
	
	// Update is called once per frame
	void Update () {
        // Action2 and Action3 map to the first and second inventory slots, checked every frame but
        // only while in a game and with the store closed.
        if (InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action2) && GameplayManager.inGame && !StoreScript.storeActive)
        {
            inventory.OnPressItem1();
        }

        if (InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action3) && GameplayManager.inGame && !StoreScript.storeActive)
        {
            inventory.OnPressItem2();
        }
    }

    /// <summary>
    /// The mayhem effect itself is run by the MayhemTest cinematic; the coroutine is also tagged
    /// with a name so it can be addressed by that name.
    /// </summary>
    void UseMayhem()
    {
        qcl.TrackItemCount(5);
        Timing.RunCoroutine(mayhem.MayhemCinematic(5.0f), gameObject.GetInstanceID(), "MayhemCinematic");
    }

    /// <summary>
    /// Starts one reach run per activation; the sword reference is refreshed by tag so the run acts
    /// on whichever weapon is current.
    /// </summary>
    void UseReach()
    {
        DLog.Log("Reached UseReach and bool: " + usedReach);
        if(!usedReach)
        {
            DLog.Log("Reached inside the loop");
            usedReach = true;
            sword = GameObject.FindGameObjectWithTag("Weapon").GetComponent<RotateSword>();
            qcl.TrackItemCount(3);
            GameObject weaponObject = GameObject.FindGameObjectWithTag("Weapon");
            BoxCollider2D box2d = null;

            // Only the weapon whose name matches weapons[0] gets its collider stretched: height
            // grows by 30% and the y offset shrinks by 30%, so size.y 2 and offset.y 1 become 2.6
            // and 0.7; other weapons pass a null collider and change only radius.
            if (weaponObject != null && weaponObject.name == weapons[0].name)
            {
                box2d = weaponObject.GetComponent<BoxCollider2D>();
                box2d.size = new Vector2(box2d.size.x, box2d.size.y + (box2d.size.y * 0.3f));
                box2d.offset = new Vector2(box2d.offset.x, box2d.offset.y - (box2d.offset.y * 0.3f));
            }

            // box2d is null when the collider was left alone, and ReachTimer then skips the
            // collider restore.
            Timing.RunCoroutine(ReachTimer(reachTimer, box2d), gameObject.GetInstanceID());
        }
        else
        {
            // A repeat use during an active run extends it by one more reach period instead of
            // stacking the effect.
            reachCount++;
        }
    }

    void UseSpin()
    {
        sword = GameObject.FindGameObjectWithTag("Weapon").GetComponent<RotateSword>();

        if (qcl != null)
        {
            qcl.TrackItemCount(4);
        }

        // Either way the spin speeds up by spinChange in its own direction, e.g. 200 + 550 = 750
        // counter-clockwise and -200 - 550 = -750 clockwise.
        if (!AppOptions.spinClockwise)
        {
            newSpin = currentSpin + spinChange;
        }
        else
        {
            newSpin = currentSpin - spinChange;
        }

        spinPotionCount--;


        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundSpinStart);
        if (sword != null)
        {
            // Lerp with t of 1 returns newSpin, so the speed jumps straight to the boost; because
            // newSpin comes from the baseline, a second spin during a first sets the same speed
            // instead of compounding.
            sword.OrbitSpeed = Mathf.Lerp(currentSpin, newSpin, 1.0f); //speedup property
            // The effect is parented to the weapon's anchor and its local position zeroed so it
            // follows the rotating weapon.
            Transform spinEffect = PoolBoss.Spawn(spinFX.transform, weaponFXAttach.position, Quaternion.identity, weaponFXAttach);
            if (spinEffect != null)
            {
                spinEffect.localPosition = Vector3.zero;
                StartParticles(spinEffect.gameObject);
                Timing.RunCoroutine(SpinTimer(spinTimer, spinEffect), gameObject.GetInstanceID());
            }
        }
    }

    /// <summary>
    /// The invulnerability quest flag is set on every use, before the effect begins.
    /// </summary>
    void UseInvuln()
    {
        qcl.TrackItemCount(2);
        qcl.invulnQuestDone = true;
        Timing.RunCoroutine(Invulnerability(invulnerabilityTimer), gameObject.GetInstanceID());
    }

    void UseHealth()
    {
        qcl.TrackItemCount(0);
        MasterAudio.PlaySoundAndForget(soundHealthPotion);
        // The heal effect is parented to the player so it moves with them.
        Transform heal = PoolBoss.SpawnInPool(healFX, player.transform.position, Quaternion.identity);
        heal.transform.parent = player.transform;
        // The check runs before Heal, so it sees the pre-heal value: using a potion at exactly 1
        // hp sets the low-health quest flag.
        if (hscript.hp == 1)
        {
            qcl.lowHealthQuestDone = true;
        }
        hscript.Heal(4);
        qcl.healthPotionUsed = true;
    }

    /// <summary>
    /// Presses while the notice is showing are ignored rather than queued.
    /// </summary>
    void UseRes()
    {
        if (!resFlashing)
        {
            Timing.RunCoroutine(ResLabelFlash(), gameObject.GetInstanceID());
        }
    }

    /// <summary>
    /// Item numbers 1 to 6 select mayhem, reach, spin, invulnerability, health and resurrection;
    /// any other value is ignored. The numbers passed on to TrackItemCount differ from these.
    /// </summary>
    public void ReceiveButtonPress(int item)
    {
        switch (item)
        {
            case 1:
                UseMayhem();
                break;
            case 2:
                UseReach();
                break;
            case 3:
                UseSpin();
                break;
            case 4:
                UseInvuln();
                break;
            case 5:
                UseHealth();
                break;
            case 6:
                UseRes();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// doubleRes is consumed here, so the double text shows once and later flashes fall back to the
    /// normal text; the label is laid out before the tween plays and is hidden after one second.
    /// </summary>
    IEnumerator<float> ResLabelFlash()
    {
        DLog.Log("res label");
        resFlashing = true;
        resNotification.gameObject.SetActive(true);
        if (doubleRes)
        {
            resNotification.Text = resDoubleText;
            doubleRes = false;
        }
        else
        {
            resNotification.Text = resUseText;
        }
        resNotification.PerformLayout();

        resFlash.Play();
        yield return Timing.WaitForSeconds(1.0f);
        resFlash.Stop();
        resNotification.gameObject.SetActive(false);
        resFlashing = false;
    }

    IEnumerator<float> SpinTimer(float seconds, Transform sfx)
    {
        // Counting down to -1 keeps the boost one second past the given time, for example 11
        // seconds for the default 10.
        while (seconds >= -1.0f)
        {
            if (seconds >= 0.0f && !windDown)
            {
                windDown = true;
            }

            seconds -= Time.deltaTime;

            yield return Timing.WaitForOneFrame;
        }

        // Clockwise speeds are negative and boosted below the baseline, so each direction tests
        // the opposite comparison; Lerp with t of 1 yields currentSpin, so the loop sets it and
        // exits after one frame.
        if (AppOptions.spinClockwise)
        {
            while (sword.OrbitSpeed < currentSpin)
            {
                DLog.Log("Decelerating");
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundSpinStop);
                sword.OrbitSpeed = Mathf.Lerp(newSpin, currentSpin, 1.0f);
                yield return Timing.WaitForOneFrame;
            }
        }
        else if (!AppOptions.spinClockwise)
        {
            while (sword.OrbitSpeed > currentSpin)
            {
                DLog.Log("Decelerating");
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundSpinStop);
                sword.OrbitSpeed = Mathf.Lerp(newSpin, currentSpin, 1.0f);
                yield return Timing.WaitForOneFrame;
            }
        }

        // Emission stops first, and the effect is despawned one second later so existing particles
        // can finish.
        StopParticles(sfx.gameObject);
        yield return Timing.WaitForSeconds(1.0f);
        PoolBoss.Despawn(sfx);
        yield return Timing.WaitForOneFrame;
    }

    IEnumerator<float> ReachTimer(float seconds, BoxCollider2D box2d = null)
    {
        DLog.Log("Reached ReachTimer");
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundReachStart);
        // The radius before the boost is kept locally and restored at the end, while the reach
        // radius comes from the weapon's WeaponStats.
        WeaponStats ws = sword.GetComponent<WeaponStats>();
        float originalRadius = sword.radius;
        Timing.RunCoroutine(ReachFX(), gameObject.GetInstanceID());
        sword.radius = ws.reachOffset;
        DLog.Log("Reached before while loop");
        yield return Timing.WaitForSeconds(seconds);

        // Each queued repeat use adds one full period: with reachTimer 10 and three uses,
        // reachCount is 2 and reach lasts 10 + 10 + 10 = 30 seconds. Uses made during these waits
        // are also counted.
        while (reachCount > 0)
        {
            yield return Timing.WaitForSeconds(seconds);
            if (reachCount > 0)
            {
                reachCount--;
            }
        }

        DLog.Log("Reached after while loop");
        Timing.RunCoroutine(ReachFX(), gameObject.GetInstanceID());
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundReachStop);

        // The collider values come from the fields cached at Start or at the last weapon change,
        // not from this run.
        if (box2d != null)
        {
            box2d.offset = originalCollisionPos;
            box2d.size = originalCollisionSize;
        }
        sword.radius = originalRadius;
        // Clearing usedReach last lets the next UseReach start a fresh run.
        usedReach = false;
    }

    /// <summary>
    /// Spawns the reach effect at the player and moves it with them each frame for about three
    /// seconds before despawning; ReachTimer calls it at both the start and the end of reach.
    /// </summary>
    IEnumerator<float> ReachFX()
    {
        Transform spawnEffect = PoolBoss.SpawnInPool(reachFX.transform, player.transform.position, Quaternion.identity);
        float timer = 3.0f;

        while (timer >= 0.0f)
        {
            spawnEffect.position = player.transform.position;
            timer -= Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        }

        PoolBoss.Despawn(spawnEffect);
    }

    /// <summary>
    /// Sets the weapon's local y scale to newValue outright rather than multiplying it, leaving x
    /// and z as they were.
    /// </summary>
    void ChangeSwordLength(float newValue)
    {
        DLog.Log("New value: " + newValue);
        DLog.Log("Changing sword length");
        Vector3 swordLocalScale = sword.transform.localScale;
        swordLocalScale.y = newValue;
        sword.transform.localScale = swordLocalScale;
    }



    IEnumerator<float> Invulnerability(float time)
    {
        MasterAudio.SetGroupVolume(soundInvulnLoop, 1.0f);
        DLog.Log("Time: " + time);
        // Resetting invulnWindDown lets StopInvulnSounds fade the loop again when this run ends.
        invulnWindDown = false;
        Timing.RunCoroutine(InvulnSounds(), gameObject.GetInstanceID());

        isInvulnerable = true;
        // EngageInvulnerability toggles the sword's state, so the first of overlapping runs turns
        // it on and the last one to end turns it off.
        if (invulnRuns++ == 0) sword.EngageInvulnerability();
        bool ending = false;
        Transform spawnEffect = PoolBoss.Spawn(invulnFX.transform, player.transform.position, Quaternion.identity, player.transform);
        ParticleSystem[] ps = spawnEffect.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < ps.Length; i++)
        {
            ps[i].enableEmission = true;
        }
        // The loop runs one second past the given time, 11 seconds in all for the default 10: at
        // zero, emission stops and the run count drops, and the last second keeps the fading
        // effect on the player.
        while (time >= -1.0f)
        {
            if (time <= 0.0f && !ending)
            {
                ending = true;
                ps = spawnEffect.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < ps.Length; i++)
                {
                    ps[i].enableEmission = false;
                }
                // Only the last overlapping run clears isInvulnerable and fades the sound, so a
                // run started while another is active keeps invulnerability until both have ended.
                if (--invulnRuns == 0)
                {
                    isInvulnerable = false;
                    StopInvulnSounds();
                    sword.EngageInvulnerability();
                }
            }
            time -= Time.deltaTime;

            spawnEffect.transform.position = player.transform.position;

            yield return Timing.WaitForOneFrame;
        }

        yield return Timing.WaitForSeconds(1.0f);
        // The loop sound is stopped only if no new run started during the final wait.
        if (invulnRuns == 0) MasterAudio.StopAllOfSound(soundInvulnLoop);
        PoolBoss.Despawn(spawnEffect);
        yield return Timing.WaitForOneFrame;
    }

    /// <summary>
    /// Fades the loop over half a second, at most once until Invulnerability resets invulnWindDown.
    /// </summary>
    void StopInvulnSounds()
    {
        if (!invulnWindDown)
        {
            DLog.Log("Fading out invuln sound");
            MasterAudio.FadeOutAllOfSound(soundInvulnLoop, 0.5f);
            invulnWindDown = true;
        }
    }

    /// <summary>
    /// Plays the activation sound and starts the loop after invulnTime seconds, 1.4 by default, so
    /// the loop follows the activation cue.
    /// </summary>
    IEnumerator<float> InvulnSounds()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundInvulnActivate);
        yield return Timing.WaitForSeconds(invulnTime);


        DLog.Log("Playing invuln sound");
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(soundInvulnLoop);
    }

    /// <summary>
    /// Casts 25 units from the player along dir and returns the first hit on layer 10, or a hit
    /// with a null collider when nothing is struck; the debug ray is drawn for five seconds.
    /// </summary>
    RaycastHit2D CheckForCollisions(Vector3 dir)
    {
        RaycastHit2D inSight = Physics2D.Raycast(player.transform.position, dir, 25.0f, layerMask);

        DLog.Log(player.transform.position + " Target: " + dir);
        Debug.DrawRay(player.transform.position, dir * 25.0f, Color.green, 5);

        return inSight;
    }

    /// <summary>
    /// Turns off emission on every active particle system on the object and its children; particles
    /// already alive finish their lifetime, and SpinTimer waits one second after calling this
    /// before despawning.
    /// </summary>
    public void StopParticles(GameObject parentObj)
    {
        ParticleSystem[] ps = parentObj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < ps.Length; i++)
        {
            ps[i].enableEmission = false;
        }
    }

    /// <summary>
    /// Counterpart of StopParticles, enabling emission on every active particle system under
    /// parentObj.
    /// </summary>
    public void StartParticles(GameObject parentObj)
    {
        ParticleSystem[] ps = parentObj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < ps.Length; i++)
        {
            ps[i].enableEmission = true;
        }
    }
}
