/*
 * Runs a boss slime encounter as a chain of MEC coroutines. Each spawn resets the boss and plays
 * an intro: it picks a clear landing spot near the player (or, on the final level, a fixed point
 * where a lich and knight boss also appear), drops the boss in and calls sub-slimes.
 * JumpNowInitial then loops: jump, hover over the player, warn, drop and spawn sub-slimes.
 * Coroutines run on this object's instance-ID layer with string tags, and the run* flags end their
 * loops, so Damage can kill the jump loop and restart it after a pause. On death the boss leaves a
 * chest, flashes and explodes while fading, then despawns its parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using MEC;
public class BossSlimeAI : MonoBehaviour {
    /// <summary>
    /// Static, so one count is shared by every boss instance. SpawnSubSlimes increments it and
    /// stops calling sub-slimes once it reaches 16.
    /// </summary>
    public static int slimesSpawned = 0;
    /// <summary>
    /// Keeps the CameraSafety loop running. It is set true just before that coroutine starts and
    /// false just before its "camerasafety" tag is killed.
    /// </summary>
    private bool runCoroutines = false;
    /// <summary>
    /// Keeps the JumpNowInitial loop running. Damage clears it, and AfterHit sets it again before
    /// restarting the loop.
    /// </summary>
    private bool runJumpCoroutines = false;
    /// <summary>
    /// Keeps TrackPosition running during the airTime hover in each jump.
    /// </summary>
    private bool runTrackingCoroutine = false;
    /// <summary>
    /// Keeps the AlarmSound, FinalAlarmSound and WarnSound loops running. Despawn clears it along
    /// with the other run flags.
    /// </summary>
    private bool runSoundCoroutines = false;
    public Transform rootSprite;
    /// <summary>
    /// World-space jump target set by ChangePosition and read by SampleParabola.
    /// </summary>
    private Vector3 newPos;
    private Vector3 startPos;
    /// <summary>
    /// origSpritePos is the sprite's local offset captured in Awake. It is restored at each spawn
    /// and after each jump, and every drop tweens from it down to local zero.
    /// </summary>
    public Vector3 origSpritePos, origShadowPos, fxOffset = Vector3.zero;
    public float jumpHoldTime = 0.5f;    //lower hold time = lower jump height
    public float jumpHeight = 6f, dropTime = 0.5f, camShakeTime = 0.5f, vulnTime = 2f, airTime = 2f, warnTime = 0.5f, jumpTime = 0.5f;
    public float waitB4Spawn = 0.3f, waitBTSpawn = 0.25f, timeAfterHit = 1f;
    public Vector3 spawnOffset = new Vector3(0, -0.4f, 0); 
    /// <summary>
    /// Candidate landing offsets around the player. BossIntro shuffles them before testing each one
    /// in turn.
    /// </summary>
    public Vector3[] offsets;
    public float explodeTime;
    private bool spriteDead = false;
    public float flashTime, solidTime;
    public BossSlimeCollision bsColl;
    public Transform subSpawnFX, slimeSpawn;    // Prefabs
    /// <summary>
    /// Kept across calls, so each sub-slime wave carries on rotating through subSpawners where the
    /// last wave stopped.
    /// </summary>
    private int subSpawnIndex = 0;
    public Transform deathFX;
    public Transform chestPrefab;
    /// <summary>
    /// subSpawners and jumpTargs are read with the same index, so jumpTargs needs at least as many
    /// entries as subSpawners.
    /// </summary>
    public Transform[] subSpawners, jumpTargs;
    private float curTime;
    public Transform spawnTester, subTester;
    public Animator anim;
    public HealthScript healthscript;
    private GameEvents events;
    private bool deathChecked;
    private Transform player;
    public UIinstantiate ui;
    public Damage damageScript;
    public DeathSpawn ds;
    public GameObject hitFX;
    public Transform hitFXpixel1, hitFXpixel2, hitFXpixel3, flashFX;
    public GameObject spawnFX;
    public bool hitWeapon = false;
    public bool hitInvuln = false;
    private bool firstJump = true;
    public GameObject shadow;
    public SpriteRenderer warningSprite;
    public AudioClip hitSound;
    public SpriteRenderer sr;
    private string srSorting;

    /// <summary>
    /// A quarter of maxHP. Each time hp falls past another quarter, the boss becomes more
    /// aggressive.
    /// </summary>
    private float healthInterval;
    /// <summary>
    /// Next hp threshold for Aggression. It starts at three quarters of maxHP and drops by
    /// healthInterval each time it is crossed.
    /// </summary>
    private float levelHealth;
    /// <summary>
    /// Records whether god mode was already on before the intro forced it on, so the intro does not
    /// switch it off at the end.
    /// </summary>
    private bool preserveGodMode;
    /// <summary>
    /// Set by Damage so the restarted jump loop skips its first vulnTime wait.
    /// </summary>
    private bool fromHit = false;
    private bool colliderStop;
    public CircleCollider2D cir2d;
    public CircleCollider2D trigger2d;
    private float originalMusicVolume;
    public FollowCamera follow;
    public PlayerControl pc;
    public Transform deathFX1, deathFX2, deathFX3;
    public dfLabel bossIntroLabel;
    public dfTweenFloat bossLabelOut;
    EnemySpawner spawner;
    bool finalLevel;
    public bool startGameplay = false;
    public PlaylistController plc;
    public Transform bossLich, bossKnight;
    GameplayManager gm;
    public EnemySounds sounds;
    public float alarmWait = 1.0f, alarmWait2 = .75f;
    GameObject weapon;
    BoxCollider2D weaponBox;
    CircleCollider2D weaponCirc;
    EndlessSpawner endSpawner;
    private HitByAbility hitAbility;
    public Transform slimeBreaker = null;
    private float textScale;
    /// <summary>
    /// Zero means no original text scale has been recorded yet for lastLabel.
    /// </summary>
    private float origTextScale = 0;
    private dfLabel lastLabel = null;
    private Vector3 originalSpritePos;
    Dictionary<int, string> textStrings;
    string retrievedText;
    private void Awake() 
	{
        plc = GameObject.FindGameObjectWithTag("PLC").GetComponent<PlaylistController>();
        // Example: with maxHP 100, healthInterval is 25 and the first threshold is 75.
        healthInterval = healthscript.maxHP / 4;
        levelHealth = healthscript.maxHP - healthInterval;
        hitAbility = GetComponent<HitByAbility>();

        sr = GetComponent<SpriteRenderer>();
        srSorting = sr.sortingLayerName;
        spawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EnemySpawner>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        follow = Camera.main.GetComponent<FollowCamera>();
        events = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameEvents>();
        gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
        // Captured once, so later spawns always reset to this offset and not to a position left
        // over from a jump.
        origSpritePos = transform.localPosition;
        origShadowPos = shadow.transform.localPosition;
    }
    private void OnSpawned () 
	{
        iTween.ColorTo(sr.gameObject, iTween.Hash("color", Color.white, "time", 0.1f));
        healthscript.hp = healthscript.maxHP;
        // Stops any coroutines still running on this object's layer from a previous use of the
        // pooled object.
        Timing.KillCoroutines(gameObject.GetInstanceID());
        spriteDead = false;
        transform.localPosition = origSpritePos;
        shadow.transform.localPosition = origShadowPos;
        DLog.Log("SR: OnSpawned turning off SR");
        // The sprite stays hidden until the intro drops the boss in.
        sr.enabled = false;
        // In endless mode the boss registers with the EndlessSpawner. PlayOnce undoes the count
        // and list entry on death.
        if(AppOptions.endless)
        {
            endSpawner = GameObject.FindGameObjectWithTag("Spawner").GetComponent<EndlessSpawner>();
            endSpawner.bossCount++;
            endSpawner.bossSpawns.Add(1);
            endSpawner.PlayBossSoundtrack();
        }
        // Held false until the intro finishes, then set back to true at the end of BossIntro.
        EnemySpawner.okToEngage = false;
        preserveGodMode = false;
        warningSprite.enabled = false;
        runCoroutines = true;
        cir2d.enabled = false;
        sr.color = Color.white;
        DLog.Log("Color: " + sr.color);
        healthscript.dead = false;
        deathChecked = false;
        pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();
        textStrings = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
        bossIntroLabel = GameObject.FindGameObjectWithTag("BossLabel").GetComponent<dfLabel>();
        bossLabelOut = bossIntroLabel.GetComponent<dfTweenFloat>();
        weapon = GameObject.FindGameObjectWithTag("Weapon");    //Disable weapon on boss encounter
        weaponBox = weapon.GetComponent<BoxCollider2D>();
        // The weapon may carry a box or a circle collider. The intros disable and re-enable
        // whichever one was found here.
        if(weaponBox == null)
        {
            weaponCirc = weapon.GetComponent<CircleCollider2D>();
        }
        
        runCoroutines = true;
        // The final level uses the fixed-point intro with extra bosses. Every other level uses the
        // searched landing spot.
        if(spawner.finalLevel)
        {
            Timing.RunCoroutine(FinalBossIntro().CancelWith(this.gameObject), gameObject.GetInstanceID());
        }
        else
        {
            Timing.RunCoroutine(BossIntro().CancelWith(this.gameObject), gameObject.GetInstanceID());
        }
    }
    /// <summary>
    /// Each frame, keeps the warning marker on the shadow while the marker is enabled. It ends once
    /// Drop disables the sprite.
    /// </summary>
    IEnumerator<float> Warning()
    {
        while(warningSprite.enabled)
        {
            warningSprite.transform.localPosition = shadow.transform.localPosition;
            yield return Timing.WaitForOneFrame;
        }
    }
    /// <summary>
    /// Normal intro. The boss stays invulnerable throughout, and outside endless mode the player's
    /// controls and weapon stay locked until the boss has landed.
    /// </summary>
    IEnumerator<float> BossIntro()
    {
        bsColl.isInvulnerable = true;
        if(!AppOptions.endless)
        {
            DLog.Log("Volumes before- PlayMaster: " + MasterAudio.PlaylistMasterVolume + " MasterVolume: " + MasterAudio.MasterVolumeLevel + " PLC_volume: " + plc._playlistVolume + " PLC volume: " + plc.PlaylistVolume);
            // Music fades over 1 s. The 1.5 s wait lets the fade finish before the alarm starts.
            MasterAudio.FadeAllPlaylistsToVolume (0f, 1f);
            yield return Timing.WaitForSeconds(1.5f);
            runSoundCoroutines = true;
            Timing.RunCoroutine(AlarmSound(),  gameObject.GetInstanceID(), "alarmsound");
            yield return Timing.WaitForSeconds(1f);
            MasterAudio.StopAllPlaylists();
            
            gm.swarmLabelUp = true;
            // Intro text comes from the dialog dictionary under key 2330.
            textStrings.TryGetValue(2330, out retrievedText);
            FastString introText = new FastString(32);
            introText.Set(retrievedText);
            bossIntroLabel.Text = string.Empty;
            bossIntroLabel.IsVisible = true;
            bossIntroLabel.Opacity = 1f;
            // Not awaited, so the typewriter text keeps printing while the intro carries on.
            Timing.RunCoroutine(Typewriter(introText));  
            yield return Timing.WaitForSeconds(1f);         
            pc.controlsEnabled = false;
            if(weaponBox != null)
            {
                weaponBox.enabled = false;
            }
            else
            {
                weaponCirc.enabled = false;
            }
            
            // Remember a god mode the player already had, so the restore step after landing does
            // not clear it.
            if(AppOptions.isGodMode)
            {
                preserveGodMode = true;
            }
            AppOptions.isGodMode = true;
            // FollowCamera tracking is paused so the camera can be tweened to the boss and back.
            follow.tracking = false;
            yield return Timing.WaitForSeconds(1f);
            runSoundCoroutines = false;
            Timing.KillCoroutines("alarmsound");
        }
        else
        {
            // Endless mode skips the music and control lock and only plays the alarm for 2.5 s.
            runSoundCoroutines = true;
            Timing.RunCoroutine(AlarmSound(), gameObject.GetInstanceID(), "alarmsound");
            yield return Timing.WaitForSeconds(2.5f);
            runSoundCoroutines = false;
            Timing.KillCoroutines("alarmsound");
        }
        // Shuffling changes which offset is tried first on each intro.
        ShuffleArray<Vector3>(offsets);
        Transform tester = PoolBoss.SpawnInPool(spawnTester, player.position + offsets[0] + spawnOffset, Quaternion.identity);
        int i = 0;
        SpawnTester st = tester.GetComponent<SpawnTester>();
        DLog.Log("Offset 1: " + offsets[0] + " Offset 2: " + offsets[1]);
            
        while(true)
        {
            DLog.Log("I: " + i + " offsets.length: " + offsets.Length);
            // The tester gets 0.2 s before its blocked flag is read.
            yield return Timing.WaitForSeconds(.2f);
            if(!st.blocked)
            {
                DLog.Log("Breaking because blocked");
                break;
            }
            i++;
            // After Length blocked tries it falls back to a safety spawn. With 5 offsets,
            // offsets[0] through offsets[4] are tested.
            if(i == offsets.Length)
            {
                DLog.Log("Can't find a safe spot");
                // The nearest safety spawn's index is only logged. The tester is moved to a
                // randomly picked safety spawn instead.
                float closestDistance = 999f;
                int index = 9;
                int count = 0;
                while(count < spawner.safetySpawns.Length)
                {
                    float distance = Vector3.Distance(player.position, spawner.safetySpawns[count].position);
                    if(distance < closestDistance)
                    {
                        closestDistance = distance;
                        index = count;
                    }
                    count++;
                }
                DLog.Log("Index: " + index);
                tester.position = spawner.safetySpawns[Random.Range(0, spawner.safetySpawns.Length - 1)].position;
                break;
            }
            DLog.Log("Moving position");
            PoolBoss.Despawn(tester);
            tester = PoolBoss.SpawnInPool(spawnTester, player.position + offsets[i] + spawnOffset, Quaternion.identity);
            st = tester.GetComponent<SpawnTester>();
        }
        // The boss parent takes the tester's final position, whether that is a clear offset or a
        // safety spawn.
        transform.parent.position = tester.position;
        PoolBoss.Despawn(tester);
        if(!AppOptions.endless)
        {
            runCoroutines = true;
            // CameraSafety completes the id-170 tween early if the camera reaches FollowCamera's
            // bounds.
            Timing.RunCoroutine(CameraSafety().CancelWith(this.gameObject), gameObject.GetInstanceID(), "camerasafety");
            // Camera pans to the boss over 1 s and keeps its own z. The id 170 lets CameraSafety
            // complete the tween.
            DOTween.To(() => Camera.main.transform.position, x => Camera.main.transform.position = x,
                new Vector3(transform.parent.position.x, transform.parent.position.y, Camera.main.transform.position.z), 1f).SetId(170);
            yield return Timing.WaitForSeconds(1.5f);
            runCoroutines = false;
            Timing.KillCoroutines("camerasafety");
            bossLabelOut.Play();
        }
        MasterAudio.PlaySoundAndForget(sounds.bossDropSound);
        // The shadow grows from zero to its normal scale as the boss falls.
        shadow.SetActive(true);
        DLog.Log("Shadow color to white");
        shadow.GetComponent<SpriteRenderer>().color = Color.white;
        shadow.transform.DOScale(Vector3.zero, .5f).From();
        sr.enabled = true;
        sr.color = Color.white;
        DLog.Log("Color: " + sr.color);
        DLog.Log("Dropping boss", Color.yellow);
        // The sprite falls from its origSpritePos offset down to the parent's origin over
        // dropTime.
        transform.DOLocalMove(Vector3.zero, dropTime);
        // The breaker effect appears three quarters of the way through the fall.
        Timing.RunCoroutine(DropBreaker(dropTime), gameObject.GetInstanceID());

        
        yield return Timing.WaitForSeconds(dropTime);
        anim.SetTrigger("Land");
        cir2d.enabled = true;
        // Camera shake of 0.25 units on x and y for camShakeTime.
        Hashtable ht2 = new Hashtable();
        ht2.Add("x", 0.25f);
        ht2.Add("y", 0.25f);
        ht2.Add("time", camShakeTime);        
        MasterAudio.PlaySoundAndForget(sounds.bossLandSound);
        iTween.ShakePosition(Camera.main.gameObject, ht2);
        PoolBoss.SpawnInPool(spawnFX.transform, transform.position + fxOffset, Quaternion.identity);
        // The trigger is turned off once the boss has landed.
        trigger2d.enabled = false;
        yield return Timing.WaitForSeconds(waitB4Spawn);
        MasterAudio.PlaySoundAndForget(sounds.bossAnnounceSound);
        yield return Timing.WaitForSeconds(.5f);
        if(!AppOptions.endless)
        {
            // Music volume is restored from the saved preference before the slime playlist starts.
            plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
            MasterAudio.StartPlaylist("Slime Playlist");
            DLog.Log("Volumes after- PlayMaster: " + MasterAudio.PlaylistMasterVolume + " MasterVolume: " + MasterAudio.MasterVolumeLevel + " PLC_volume: " + plc._playlistVolume + " PLC volume: " + plc.PlaylistVolume);
            gm.swarmLabelUp = false;
            if(weaponBox != null)
            {
                weaponBox.enabled = true;
            }
            else
            {
                weaponCirc.enabled = true;
            }
            // God mode is cleared only if the intro turned it on.
            if(!preserveGodMode)
            {
                AppOptions.isGodMode = false;
            }
        }
        runCoroutines = true;
        DLog.Log("Spawning subslimes - starting coro");
        // The intro waits for the first sub-slime wave to finish before handing control back.
        CoroutineHandle handle = Timing.RunCoroutine(SpawnSubSlimes(), gameObject.GetInstanceID(), "subs");
        yield return Timing.WaitUntilDone(handle);
        Timing.RunCoroutine(CameraSafety(), gameObject.GetInstanceID(), "camerasafety");
        // Camera pans back to the player while CameraSafety guards the bounds again.
        Camera.main.transform.DOMove(new Vector3(player.position.x, player.position.y, Camera.main.transform.position.z), 1f).SetId(170);
        yield return Timing.WaitForSeconds(1.25f);
        runCoroutines = false;
        Timing.KillCoroutines("camerasafety");
        pc.controlsEnabled = true;
        follow.tracking = true;
        // Enemies may engage and the boss becomes vulnerable only now, right before the jump loop
        // starts.
        EnemySpawner.okToEngage = true;
        bsColl.isInvulnerable = false;
        runJumpCoroutines = true;
        Timing.RunCoroutine(JumpNowInitial(), gameObject.GetInstanceID(), "jumpnow");
        
        
    }
     /// <summary>
     /// Final-level intro. The camera moves to a fixed FinalCam point and the boss drops at its
     /// SlimePoint. A lich and then a knight boss spawn at their points, each awaited, before the
     /// sub-slimes.
     /// </summary>
     IEnumerator<float> FinalBossIntro()
    {
        MasterAudio.FadeAllPlaylistsToVolume (0f, 1f);

        //Get directions/points
        Transform camPoint = GameObject.FindGameObjectWithTag("FinalCam").transform;
        Transform dropPoint = camPoint.Find("SlimePoint");
        Transform lichPoint = camPoint.Find("LichPoint");
        Transform knightPoint = camPoint.Find("KnightPoint");

        bsColl.isInvulnerable = true;
        yield return Timing.WaitForSeconds(2f);
        // Runs alongside the intro and is killed by its "finalsound" tag after the text appears.
        Timing.RunCoroutine(FinalAlarmSound(), gameObject.GetInstanceID(), "finalsound");
        yield return Timing.WaitForSeconds(2f);
        // Final intro text uses dialog key 2630.
        textStrings.TryGetValue(2630, out retrievedText);
        FastString introText = new FastString(32);
        introText.Set(retrievedText);
        bossIntroLabel.Text = string.Empty;
        bossIntroLabel.IsVisible = true;
        bossIntroLabel.Opacity = 1f;
        Timing.RunCoroutine(Typewriter(introText));  
        yield return Timing.WaitForSeconds(3f);  
        Timing.KillCoroutines("finalsound");     
        pc.controlsEnabled = false;
        if(weaponBox != null)
        {
            weaponBox.enabled = false;
        }
        else
        {
            weaponCirc.enabled = false;
        }
            
        AppOptions.isGodMode = true;
        follow.tracking = false;
        yield return Timing.WaitForSeconds(1f);

        runCoroutines = true;
        Timing.RunCoroutine(CameraSafety(), gameObject.GetInstanceID(), "camerasafety");
        // Frames the FinalCam point, 0.6 units above it.
        Camera.main.transform.DOMove(new Vector3(camPoint.position.x, camPoint.position.y + 0.6f, Camera.main.transform.position.z), 1f).SetId(170);
        yield return Timing.WaitForSeconds(1f);
        runCoroutines = false;
        Timing.KillCoroutines("camerasafety");
        bossLabelOut.Play();

        transform.parent.position = dropPoint.position;
        shadow.SetActive(true);
        shadow.transform.DOScale(Vector3.zero, .5f).From();
        MasterAudio.PlaySoundAndForget(sounds.bossDropSound);
        sr.enabled = true;
        sr.color = Color.white;
        DLog.Log("Color: " + sr.color);
        sr.enabled = true;
        Timing.RunCoroutine(DropBreaker(dropTime), gameObject.GetInstanceID());
        transform.DOLocalMove(Vector3.zero, dropTime);
        yield return Timing.WaitForSeconds(dropTime);
        cir2d.enabled = true;   
        anim.SetTrigger("Land");
        cir2d.enabled = true;
        Hashtable ht2 = new Hashtable();
        ht2.Add("x", 0.25f);
        ht2.Add("y", 0.25f);
        ht2.Add("time", camShakeTime);        
        MasterAudio.PlaySoundAndForget(sounds.bossLandSound);
        iTween.ShakePosition(Camera.main.gameObject, ht2);
        PoolBoss.SpawnInPool(spawnFX.transform, transform.position + fxOffset, Quaternion.identity);
        trigger2d.enabled = false;
        yield return Timing.WaitForSeconds(camShakeTime);
        MasterAudio.PlaySoundAndForget(sounds.bossAnnounceSound);
        yield return Timing.WaitForSeconds(waitB4Spawn);
        plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
        MasterAudio.StartPlaylist("Lich Playlist");
        //BOSS LICH
        Transform lich = PoolBoss.SpawnInPool(bossLich, lichPoint.position, Quaternion.identity);
        // Adding to enemyNumbers and enemyList lets the spawner count and track the extra bosses.
        spawner.enemyNumbers++;
        spawner.enemyList.Add(lich);
        BossLich bossLichScript = lich.GetComponent<BossLich>();
        while(!bossLichScript.spawnDone)
        {
            yield return Timing.WaitForOneFrame;
        }

        //BOSS KNIGHT
        Transform knight = PoolBoss.SpawnInPool(bossKnight, knightPoint.position, Quaternion.identity);
        spawner.enemyNumbers++;
        spawner.enemyList.Add(knight);
        BossKnight bossKnightScript = knight.GetComponent<BossKnight>();
        while(!bossKnightScript.spawnDone)
        {
            yield return Timing.WaitForOneFrame;
        }

        //Minions
        CoroutineHandle handle = Timing.RunCoroutine(SpawnSubSlimes(), gameObject.GetInstanceID(), "subs");
        yield return Timing.WaitUntilDone(handle);

        yield return Timing.WaitForSeconds(1f);

        //Set up rest

        follow.tracking = true;
        pc.controlsEnabled = true;
        bsColl.isInvulnerable = false;
        if(weaponBox != null)
        {
            weaponBox.enabled = true;
        }
        else
        {
            weaponCirc.enabled = true;
        }
        if(!preserveGodMode)
        {
            AppOptions.isGodMode = false;
        }
        bsColl.isInvulnerable = false;
        runJumpCoroutines = true;
        Timing.RunCoroutine(JumpNowInitial(), gameObject.GetInstanceID(), "jumpnow");        
    }
    IEnumerator<float> DropBreaker(float dropTime)
    {
        // Example: dropTime 0.5 gives a 0.375 s wait before the breaker spawns at the parent's
        // position.
        yield return Timing.WaitForSeconds(dropTime / 4 * 3);
        PoolBoss.SpawnInPool(slimeBreaker, transform.parent.position, Quaternion.identity);
    }
    /// <summary>
    /// Every 0.1 s, completes any tween with id 170 once the camera is at or past one of
    /// FollowCamera's min/max bounds.
    /// </summary>
    IEnumerator<float> CameraSafety()
    {
        while(runCoroutines)
        {
            if(Camera.main.transform.position.x >= follow.xMax || Camera.main.transform.position.x <= follow.xMin)
            {
                DOTween.Complete(170);
            }
            if(Camera.main.transform.position.y >= follow.yMax || Camera.main.transform.position.y <= follow.yMin)
            {
                DOTween.Complete(170);
            }
            yield return Timing.WaitForSeconds(0.1f);
        }
    }
    /// <summary>
    /// Makes up to four spawn attempts per wave. Each attempt tests the next jump target and spawns
    /// a sub-slime only if the target is not blocked.
    /// </summary>
    IEnumerator<float> SpawnSubSlimes()
    {
        DLog.Log("Spawning subslimes");
        for(int i = 0; i < 4; i++)
        {
            DLog.Log("subslime: bsColl.hit: " + bsColl.hit + " slimesSpawned: " + slimesSpawned);
            // The wave stops early if bsColl.hit is set or the shared count has reached 16.
            if(bsColl.hit == true || slimesSpawned >= 16)
            {
                break;
            }
            Transform tester = PoolBoss.SpawnInPool(subTester, jumpTargs[subSpawnIndex].position, Quaternion.identity);
            yield return Timing.WaitForSeconds(0.2f);
            SpawnTester spwnScript = tester.GetComponent<SpawnTester>();
            // The tester gets 0.2 s to detect overlap before blocked is read.
            if(!spwnScript.blocked)
            {
                MasterAudio.PlaySound3DAtTransformAndForget(sounds.subSpawnSound, transform);
                Transform dfx = PoolBoss.SpawnInPool(subSpawnFX, subSpawners[subSpawnIndex].position, Quaternion.identity);
                // Spawn effects at spawner indices 0 and 1 are mirrored by negating their x scale.
                if(subSpawnIndex <= 1)
                {
                    dfx.localScale = new Vector3(-dfx.localScale.x, dfx.localScale.y, dfx.localScale.z);
                }
                yield return Timing.WaitForSeconds(0.25f);
                Transform slime = PoolBoss.SpawnInPool(slimeSpawn, subSpawners[subSpawnIndex].position, Quaternion.identity);
                slimesSpawned++;
                spawner.enemyNumbers++;
                spawner.enemyList.Add(slime);
                spawnedSlimeAI spwnAIScript = slime.GetComponent<spawnedSlimeAI>();
                // Each sub-slime is told to jump first to the target that was tested for it.
                spwnAIScript.initialJumpPos = jumpTargs[subSpawnIndex].position;
            }
            PoolBoss.Despawn(tester);
            // The index advances even when the target was blocked, and wraps to 0 at the end of
            // subSpawners.
            subSpawnIndex++;
            if(subSpawnIndex >= subSpawners.Length)
            {
                subSpawnIndex = 0;
            }
            yield return Timing.WaitForSeconds(waitBTSpawn);
        }
    }
    /// <summary>
    /// Shrinks a label's TextScale so the full text fits the label's size, then leaves the label
    /// visible, empty and fixed at that scale.
    /// </summary>
    public IEnumerator<float> TestScale(string text, dfLabel dialog)  
        {
            // The first call, or a call for a different label, records its scale. Later calls on
            // the same label restore that scale first, so repeated shrinking does not compound.
            if (origTextScale == 0  ||  dialog != lastLabel)
            {
                origTextScale = dialog.TextScale;
                lastLabel = dialog;
            }
            else
            {
                dialog.TextScale = origTextScale;
            }
            dialog.IsVisible = false;
            dialog.Text = text;
            using( var renderer = dialog.obtainRenderer() )
            {
                Vector2 textSize = renderer.MeasureString(text).RoundToInt();
                Vector2 textSize2 = new Vector2(textSize.x, textSize.y);
                var scale = 0f;
                // Scale is the width ratio when the text is too wide, or the height ratio if that
                // is smaller. Zero means the text already fits.
                if ( textSize2.x > dialog.Size.x ){
                    scale = dialog.Size.x / textSize2.x;
                }
                // When the text overflows in both directions, the smaller of the two ratios is kept.
                if ( textSize2.y > dialog.Size.y && (scale == 0 || dialog.Size.y / textSize2.y < scale) ){
                    scale = dialog.Size.y / textSize2.y;
                }
                if ( scale != 0 )
                {
                    // Rounds the font size down to a whole size. Example: FontSize 20, TextScale
                    // 1, ratio 200/300 = 0.667 gives 13.33, which floors to 13, so TextScale
                    // becomes 0.65.
                    var finalFontSize = Mathf.FloorToInt(dialog.Font.FontSize * dialog.TextScale * scale);
                    scale = finalFontSize / ( dialog.Font.FontSize * dialog.TextScale );
                    dialog.TextScale = dialog.TextScale * scale;
                }
            }
            DLog.Log("Final text scale: " + dialog.TextScale);
            textScale = dialog.TextScale;
            dialog.Text = string.Empty;
            // Scale mode None keeps the computed TextScale from being changed automatically.
            dialog.TextScaleMode = dfTextScaleMode.None;
            dialog.IsVisible = true;
            dialog.TextScale = textScale;
            yield return Timing.WaitForOneFrame;
        }
     /// <summary>
     /// Prints the text one character at a time, playing a sound for each, into bossIntroLabel. A
     /// 20-character line takes about 2 s.
     /// </summary>
     IEnumerator<float> Typewriter(FastString text) 
     {
        FastString holderLabel = new FastString(32);
        // Sizing must finish before the first character appears, or the label could print at the
        // old scale.
        CoroutineHandle handle = Timing.RunCoroutine(TestScale(text.ToString(), bossIntroLabel), gameObject.GetInstanceID());
        yield return Timing.WaitUntilDone(handle);
        foreach (char c in text.ToString())
        {
            MasterAudio.PlaySoundAndForget(sounds.typewriterSound);
            holderLabel.Append(c.ToString());
            bossIntroLabel.Text = holderLabel.ToString();
            yield return Timing.WaitForSeconds(0.1f);
        }   
        yield return Timing.WaitForOneFrame; 
    }
    /// <summary>
    /// One jump cycle per pass. The boss jumps above the player, hovers for airTime, warns, drops,
    /// idles and spawns a sub-slime wave. It exits once the boss is dead or runJumpCoroutines is
    /// false.
    /// </summary>
    IEnumerator<float> JumpNowInitial()
    {
        while(runJumpCoroutines)
        {
            if(healthscript.dead)
            {
                yield break;    // Break on death
            }
            // After a hit the first cycle jumps at once. Otherwise the boss waits vulnTime first.
            if(fromHit)
                {
                    DLog.Log("From hit");
                    fromHit = false;
                }
                else
                {
                    DLog.Log("Waiting for vulnTime");
                    yield return Timing.WaitForSeconds(vulnTime);
                }
            curTime = 0;
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.jumpSound, null);
            anim.SetTrigger("JumpNow");
            // jumpHoldTime lets the jump animation wind up before the boss leaves the ground.
            yield return Timing.WaitForSeconds(jumpHoldTime); 
            ChangePosition();
            // The body collider is off while the boss is airborne. Drop turns it back on at
            // landing.
            cir2d.enabled = false;
            CoroutineHandle handle = Timing.RunCoroutine(SampleParabola(), gameObject.GetInstanceID());
            yield return Timing.WaitUntilDone(handle);
            // Sprite and shadow snap back to their local offsets for the hover.
            transform.localPosition = origSpritePos;
            shadow.transform.localPosition = origShadowPos;
            runTrackingCoroutine = true;
            // During airTime, rootSprite follows the player each frame, then tracking stops.
            Timing.RunCoroutine(TrackPosition().CancelWith(this.gameObject), gameObject.GetInstanceID(), "TrackPosition");
            yield return Timing.WaitForSeconds(airTime);
            runTrackingCoroutine = false;
            Timing.KillCoroutines("TrackPosition");
            transform.localPosition = origSpritePos;
            shadow.transform.localPosition = origShadowPos;
            yield return Timing.WaitForOneFrame;
            // Enabling the sprite is what keeps the Warning loop alive. Drop disables it halfway
            // down.
            warningSprite.enabled = true;
            Timing.RunCoroutine(Warning().CancelWith(this.gameObject), gameObject.GetInstanceID());
            Timing.RunCoroutine(WarnSound().CancelWith(this.gameObject), gameObject.GetInstanceID(), "WarnSound");
            yield return Timing.WaitForSeconds(warnTime);
            CoroutineHandle handle2 = Timing.RunCoroutine(Drop().CancelWith(this.gameObject), gameObject.GetInstanceID());
            yield return Timing.WaitUntilDone(handle2);
            anim.SetBool("Idle", true);
            // Each landing triggers another sub-slime wave, and the loop waits for it to finish.
            CoroutineHandle handle3 = Timing.RunCoroutine(SpawnSubSlimes().CancelWith(this.gameObject), gameObject.GetInstanceID(), "subs");
            yield return Timing.WaitUntilDone(handle3);
            yield return Timing.WaitForSeconds(.1f);
            anim.SetBool("Idle", false);
        }
    }
    /// <summary>
    /// Falls from the hover, regrows the shadow, and makes the boss vulnerable again about half a
    /// second after landing.
    /// </summary>
    IEnumerator<float> Drop()
    {
        Timing.KillCoroutines("TrackPosition");
        bsColl.isInvulnerable = true;
        MasterAudio.PlaySoundAndForget(sounds.bossDropSound);
        anim.SetTrigger("Drop");
        transform.DOLocalMove(Vector3.zero, dropTime); 
        // With jumpTime 0.5, the shadow returns to full scale in about 0.33 s.
        shadow.transform.DOScale(Vector3.one, jumpTime / 1.5f);
        yield return Timing.WaitForSeconds(dropTime /2);
        if(warningSprite.enabled)
        {
            warningSprite.enabled = false;
        }
        Timing.KillCoroutines("WarnSound");
        // Example: dropTime 0.5 spawns the breaker 0.25 + 0.1875 = 0.4375 s into the drop.
        Timing.RunCoroutine(DropBreaker(dropTime / 2), gameObject.GetInstanceID());
        
        yield return Timing.WaitForSeconds(dropTime / 2);
        anim.SetTrigger("Land");
        cir2d.enabled = true;
        Hashtable ht = new Hashtable();
        ht.Add("x", 0.25f);
        ht.Add("y", 0.25f);
        ht.Add("time", camShakeTime);     
        DLog.Log("Shaking camera");   
        MasterAudio.PlaySoundAndForget(sounds.bossLandSound);   
        PoolBoss.SpawnInPool(spawnFX.transform, transform.position, Quaternion.identity);
        trigger2d.enabled = false;
        yield return Timing.WaitForSeconds(camShakeTime);
        // Controls are re-enabled and vulnerability restored camShakeTime after landing.
        pc.controlsEnabled = true;
        bsColl.isInvulnerable = false;
        
        yield return Timing.WaitForSeconds(.5f);
        bsColl.isInvulnerable = false;        
    }
    /// <summary>
    /// Snaps rootSprite to the player every frame while runTrackingCoroutine is true.
    /// </summary>
    IEnumerator<float> TrackPosition()
    {
        while(runTrackingCoroutine)
        {
            rootSprite.position = player.position;
            yield return Timing.WaitForOneFrame;
        }   
    }
    /// <summary>
    /// Sets the jump target jumpHeight units above the player's current position, keeping the
    /// boss's own z.
    /// </summary>
    void ChangePosition()
    {
        startPos = transform.position;
        // snap to above the player        
        newPos = new Vector3(player.position.x, player.position.y + jumpHeight, transform.position.z);   
    }
    /// <summary>
    /// A straight DOMove to newPos, not a curve. The shadow moves under the player and shrinks to
    /// nothing over the same jumpTime. Nothing moves if the boss is already dead.
    /// </summary>
    IEnumerator<float> SampleParabola()
    {
        curTime = 0;
        if(!healthscript.dead)
        {
            transform.DOMove(newPos, jumpTime);
            shadow.transform.DOMove(player.position, jumpTime);
            shadow.transform.DOScale(Vector3.zero, jumpTime);
            yield return Timing.WaitForSeconds(jumpTime);
        }        
    }
    /// <summary>
    /// Death sequence. It updates the boss counts, spawns the chest, and starts the flash and
    /// explode loops plus a 4 s fade whose completion despawns the boss. It then stops the music
    /// and clears or resets the level.
    /// </summary>
    IEnumerator<float> PlayOnce(string boolName)
    {
        DLog.Log("SR: PlayOnce in slimeboss");
        MasterAudio.FadeAllPlaylistsToVolume (0f, 1f);
        // Reverses the endless registration made in OnSpawned.
        if(AppOptions.endless)
        {
            endSpawner.bossCount--;
            endSpawner.bossSpawns.Remove(1);
            DLog.Log("Engaging bullettime");
            BulletTime.engageBT = true;
            endSpawner.StopBossSoundtrack();
        }
        // Increments the boss slime count on the QuestCompletionListener of the object tagged
        // "Base".
        GameObject.FindGameObjectWithTag("Base").GetComponent<QuestCompletionListener>().bossSlimeNum++;
        if(!AppOptions.endless)
        {
            DLog.Log("Engaging bullettime");
            BulletTime.engageBT = true;
        }
        cir2d.enabled = false;
        // The chest spawns at the boss parent's x and y with z fixed at -2.
        Transform bossChest = PoolBoss.SpawnInPool(chestPrefab, new Vector3(transform.parent.position.x, transform.parent.position.y, -2f), Quaternion.identity);
        spawner.bossChest = bossChest;
        bossChest.GetComponent<SpriteRenderer>().color = Color.white;
        iTween.StopByName(sr.gameObject, "RepeatFlash");
        DLog.Log("Dying");
        anim.SetBool("Idle", false);
        anim.SetTrigger("Hit");
        
        // Flash and Explode loop until FadeDone sets spriteDead.
        Timing.RunCoroutine(Flash(), gameObject.GetInstanceID(), "FlashCoro");
        Timing.RunCoroutine(Explode(), gameObject.GetInstanceID());
        iTween.StopByName(sr.gameObject, "RepeatFlash");
        
        DLog.Log("SR: Starting Fade");
        // FadeDone runs when this 4 s fade completes. The shadow fades over 5 s.
        sr.DOFade(0f, 4f). OnComplete(FadeDone);
        shadow.GetComponent<SpriteRenderer>().DOFade(0f, 5f);
        yield return Timing.WaitForSeconds(1f);
        MasterAudio.StopAllPlaylists();
        //Remove enemies after boss dies in non-endless
        if(!AppOptions.endless && !spawner.finalLevel)
        {
            GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
            
            DLog.Log("Enemies.length: " + enemies.Length);
            for(int i = 0; i < enemies.Length; i++)
            {

                DLog.Log("Enemies loop: " + i);
                DLog.Log("Enemies name: " + enemies[i].gameObject.name);
                Damage damageScript = enemies[i].GetComponent<Damage>();
                if(damageScript != null)
                {
                    enemies[i].GetComponent<Damage>().ReceiveDamage(10, false);
                }
            }
        }
        //Set music back up after boss events
        else
        {
            GameObject.FindGameObjectWithTag("Scripts2").GetComponent<TileFadeOut>().ResetMusic();
        }
        DLog.Log("SR: end of playonce");
    }
    /// <summary>
    /// Stops animation playback, kills this object's layer coroutines and despawns the parent right
    /// away.
    /// </summary>
    void RemoveDead()
    {
        DLog.Log("SR: Trying to destroy");
        anim.StopPlayback();
        Timing.KillCoroutines(gameObject.GetInstanceID());
        PoolBoss.Despawn(transform.parent);
    }
    /// <summary>
    /// Applies damage, checks for death and steps up aggression at each quarter-health threshold.
    /// If the boss survives, the hit cancels the current jump or wave, and the boss resumes jumping
    /// after timeAfterHit.
    /// </summary>
    public void Damage(int dmg)
    {
        Timing.KillCoroutines("jumpnow");
        Timing.KillCoroutines("subs");
        runJumpCoroutines = false;
        healthscript.Damage(dmg);
        // Death is checked before anything else, so a killing hit starts PlayOnce and skips the
        // restart below.
        CheckForDeath();
        // Only one threshold is passed per hit. If a big hit crosses two, the next hit triggers
        // the second.
        if(healthscript.hp <= levelHealth)
        {
            //Make more aggro
            Aggression();
            levelHealth -= healthInterval;
        }
        if(!healthscript.dead)
        {
            MasterAudio.PlaySoundAndForget(sounds.damageSound);
            anim.SetBool("Idle", false);
            anim.SetTrigger("Hit");
            //Stop jumping
            Timing.KillCoroutines(gameObject.GetInstanceID());
            fromHit = true;
            
            //Re-activate jumping
            bsColl.isInvulnerable = true;
            bsColl.hit = false;
            Timing.RunCoroutine(AfterHit(), gameObject.GetInstanceID());
        }
    }
    /// <summary>
    /// Waits timeAfterHit, then restarts the jump loop. fromHit lets the first jump skip vulnTime.
    /// </summary>
    IEnumerator<float> AfterHit()
    {
        yield return Timing.WaitForSeconds(timeAfterHit);
        runJumpCoroutines = true;
        Timing.RunCoroutine(JumpNowInitial().CancelWith(this.gameObject), gameObject.GetInstanceID(), "jumpnow");
    }
    /// <summary>
    /// Hides the sprite.
    /// </summary>
    public void DisableAfterAnim()
    {
        sr.enabled = false;
    }
    void CheckForDeath()
    {
        // deathChecked makes sure the death event, sounds and PlayOnce run only once, even if more
        // hits land.
        if(healthscript.dead && !deathChecked)
        {
            deathChecked = true;
            MasterAudio.PlaySound3DAtTransformAndForget(sounds.deathSound, transform);
            events.BossKilled(1, transform.position, transform.parent);
            // Also reports an ability kill if the killing hit came from an ability or the player
            // was dashing.
            if(hitAbility.hitByAbility || PlayerControl.isDashing)
            {
                events.AbilityKill();
            }

            // Clears any running jump, drop or wave before the death sequence starts on the same
            // layer.
            Timing.KillCoroutines(gameObject.GetInstanceID());
            Timing.RunCoroutine(PlayOnce("Death"), gameObject.GetInstanceID());
        }
    }
    /// <summary>
    /// Toggles the sprite off for flashTime and on for solidTime until the fade ends or the object
    /// is inactive.
    /// </summary>
    IEnumerator<float> Flash()
    {
        DLog.Log("Slime Boss flashing");
        while(!spriteDead)
        {
            if(gameObject == null || !gameObject.activeInHierarchy)
            {
                yield break;
            }
            sr.enabled = false;
            yield return Timing.WaitForSeconds(flashTime);
            sr.enabled = true;
            yield return Timing.WaitForSeconds(solidTime);
        }
    }
    /// <summary>
    /// Plays an explosion sound and spawns death FX at a random sub-spawner every explodeTime until
    /// the fade ends.
    /// </summary>
    IEnumerator<float> Explode()
    {
        DLog.Log("Slime Boss exploding");
        while(!spriteDead)
        {
            if(gameObject == null || !gameObject.activeInHierarchy)
            {
                yield break;
            }

            //play the sound
            MasterAudio.PlaySoundAndForget(sounds.bossExplodeSound);
            PoolBoss.SpawnInPool(deathFX, subSpawners[Random.Range(0, subSpawners.Length)].position, Quaternion.identity);
            yield return Timing.WaitForSeconds(explodeTime);
        }
    }
    /// <summary>
    /// Fade-complete callback. Setting spriteDead ends the Flash and Explode loops.
    /// </summary>
    public void FadeDone()
    {
        sr.enabled = false;
        spriteDead = true;
        Timing.RunCoroutine(Despawn());
    }
    /// <summary>
    /// Clears every run flag, then waits two frames so the flag-driven loops can exit before the
    /// parent returns to the pool.
    /// </summary>
    IEnumerator<float> Despawn()
    {
        runCoroutines = false;
        runJumpCoroutines = false;
        runSoundCoroutines = false;
        runTrackingCoroutine = false;
        yield return Timing.WaitForOneFrame;
        yield return Timing.WaitForOneFrame;
        PoolBoss.Despawn(transform.parent);
        DLog.Log("Done and despawned");
    }
    
    //Make more aggro
    public void Aggression()
    {
        DLog.Log("Increasing aggression");
        // Each step trims 15% from vulnTime, warnTime and timeAfterHit and 10% from dropTime.
        // Example: vulnTime 2 becomes 1.7, then 1.445, and dropTime 0.5 becomes 0.45.
        vulnTime = vulnTime - vulnTime * 0.15f;
        warnTime = warnTime - warnTime * 0.15f;
        timeAfterHit = timeAfterHit - timeAfterHit * 0.15f;
        dropTime = dropTime - dropTime * 0.1f;
    }

    /// <summary>
    /// In-place shuffle. The type parameter T lets any element type work.
    /// </summary>
    private void ShuffleArray<T>(T[] arr)
    {
        for (int i = arr.Length - 1; i > 0; i--)
        {
            // The integer Random.Range excludes its max, so j is drawn from 0 to i-1 and each
            // element is swapped with an earlier slot.
            int j = Random.Range(0, i);

            // Swap arr[i] with the element at random index
            T temp = arr[i];
            arr[i] = arr[j];
            arr[j] = temp;
        }
    }
    /// <summary>
    /// Plays the boss alarm every alarmWait seconds while runSoundCoroutines is true.
    /// </summary>
    IEnumerator<float> AlarmSound()
    {
        while(runSoundCoroutines)
        {
            MasterAudio.PlaySoundAndForget(sounds.bossAlarmSound);
            yield return Timing.WaitForSeconds(alarmWait);
        }
    }
    /// <summary>
    /// Same loop as AlarmSound with the final alarm clip, every alarmWait2 seconds.
    /// </summary>
    IEnumerator<float> FinalAlarmSound()
    {
        while(runSoundCoroutines)
        {
            MasterAudio.PlaySoundAndForget(sounds.finalAlarm);
            yield return Timing.WaitForSeconds(alarmWait2);
        }
    }
    /// <summary>
    /// Plays the warning clip every alarmWait seconds while runSoundCoroutines is true. Drop kills
    /// it by its "WarnSound" tag.
    /// </summary>
    IEnumerator<float> WarnSound()
    {
        while(runSoundCoroutines)
        {
            MasterAudio.PlaySoundAndForget(sounds.warnSound);
            yield return Timing.WaitForSeconds(alarmWait);
        }
    }
}
