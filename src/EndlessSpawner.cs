/*
 * Runs endless mode: StartEndless launches EndlessRound, a MEC coroutine keyed by this object's
 * instance ID. Each pass of that loop spawns from whichever flag is set (wave, queued new enemy,
 * boss, surge, or a normal or random spawn), may send a store NPC, then pauses. Kills raise
 * enemiesKilled and call LevelCheck, which starts WaitForLevelChange. That coroutine raises the
 * level, tightens timings and caps, unlocks enemies and sets the flags the loop reads next.
 * PickEnemy and PickEnemySub choose prefabs by tier within per-enemy pool caps, and the
 * spawn-point pickers test candidates with a pooled tester. A death event pauses the loop until a
 * soft resume, and gameReset restores the starting values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using MEC;
using UnityEngine.Analytics;

public class EndlessSpawner : MonoBehaviour
{
    public GameStats stats;
    public bool enableSpawning = true;
    /// <summary>
    /// Set the first time StartEndless runs in mode 3, so that mode fast-forwards only once;
    /// StopAndReset clears it, so the next start fast-forwards again.
    /// </summary>
    private bool hijacked = false;
    /// <summary>
    /// True only during the fast-forward loop in EndlessRound; while set, WaitForLevelChange skips
    /// its wait for the enemy count to fall.
    /// </summary>
    private bool hijackingLevels = false;
    public LevelLabel levelLabel;
    /// <summary>
    /// Level to fast-forward to at round start: 15 on the first mode-3 start and 0 otherwise. While
    /// it is above zero, LevelCheck ignores its kill test and WaitForLevelChange skips the
    /// environment change.
    /// </summary>
    public int hijackLevel;

    /// <summary>
    /// Pooled effect spawned at each trap that has a TrapBreakableScript when TrapSpawner activates
    /// it.
    /// </summary>
    public Transform spawnFX;
    public Transform trapSpawner;
    /// <summary>
    /// Current endless level. Starts at 1 and is raised only in WaitForLevelChange; StopAndReset
    /// puts it back to 1.
    /// </summary>
    public int levelNumber = 1;
    public int worldToStartWith = 1;

    public bool bLevelChanged;



    /// <summary>
    /// Holds the spawn point arrays, store paths, tester prefab, level label and the bLevelChanged
    /// flag, which is cleared while the environment fades and waited on by both coroutines.
    /// </summary>
    public EnemySpawner spawner;

    /// <summary>
    /// Asset data for enemies, bosses, trap tags, the store NPC and the per-enemy caps (maxEnemies,
    /// totalEnemies), indexed like fullEnemyList.
    /// </summary>
    public EndlessData EndlessData;

    public bool resetLevels = true;
    public int changeLevelTime = 5;

    public SpawnLevel EndlessLevel;

    public float safetyWait = 5;
    /// <summary>
    /// Base delay between normal spawns. Each level-up cuts it by 10%; StopAndReset restores the
    /// value that Start captured.
    /// </summary>
    public float interSpawnTime = 3;
    /// <summary>
    /// Base length of the pause at the end of each loop pass, randomised by a third either way and
    /// cut by 10% per level.
    /// </summary>
    public float evaluationPause = 5;
    /// <summary>
    /// Kills needed for the next level. It rises by one on each even level and is capped at 16.
    /// </summary>
    public int enemiesToKill = 8;
    /// <summary>
    /// Number of distinct enemy types in a surge. Starts at 2 and rises by one at levels 8, 16, 24
    /// and 32, so it reaches 6 at level 32.
    /// </summary>
    private int surgeLevel = 2;
    /// <summary>
    /// waveSize starts from this value in Start and StopAndReset.
    /// </summary>
    public int initialWaveSize = 3;
    public float timeUntilWave = 120f;
    public int bossEveryLevels = 6;
    /// <summary>
    /// A store NPC is queued on each level that is a multiple of this value.
    /// </summary>
    public int storeEveryLevels = 3;
    /// <summary>
    /// Traps are queued on levels above 10 that are multiples of this value, e.g. 12, 18 and 24
    /// with the default of 6.
    /// </summary>
    public int trapsEveryLevels = 6;
    /// <summary>
    /// The environment changes on each level that is a multiple of this value.
    /// </summary>
    public int changeEveryLevels = 10;
    /// <summary>
    /// maxEnemyNumber rises by one on each level that is a multiple of this value.
    /// </summary>
    public int maxUpEveryLevels = 5;
    /// <summary>
    /// randomWaveSize grows only on levels above this one.
    /// </summary>
    public int wavesStartLvl = 10;
    public int startRandWaveSize = 3;

    //chances
    private float originalBossChance = 0.1f;
    /// <summary>
    /// Starts at 6 so that the first boss roll after level 5 already passes the "more than 5
    /// rounds" test.
    /// </summary>
    public int roundsSinceBoss = 6;

    /// <summary>
    /// Base surge chance, restored by StartEndless and StopAndReset; a successful surge does not
    /// reset surgeChance.
    /// </summary>
    private float originalSurgeChance = 0.25f;

    //timers
    public float levelTimer;
    private bool bReadyToIncrement = false;
    private bool bWaitingForKill = false;
    private bool bWaitingForPercent = false;
    /// <summary>
    /// Accumulated by IndividualTimer every frame.
    /// </summary>
    private float globalTimer;

    //spawn distances
    public float closeSpawnDistance;
    public float closeSpawnBossDist;
    /// <summary>
    /// Boss spawn points must lie within this 2D distance of the player, unless 30 retries run out.
    /// </summary>
    public float midSpawnDistance;

    /// <summary>
    /// Live enemy count. It goes up per spawned enemy (bosses are not counted) and down in the kill
    /// handlers unless the id is 9; the loop stops spawning once it reaches maxEnemyNumber.
    /// </summary>
    public int enemyNumbers = 0;
    /// <summary>
    /// Enemy cap. EndlessRound sets it to 4 each time the loop starts, and level-ups raise it up to
    /// 25.
    /// </summary>
    public int maxEnemyNumber = 4;
    public bool finalLevel = false;
    public bool spawnBreak = false;

    public Transform[] safetySpawns;
    private int originalLevel;

    public TileFadeOut levelChange;
    public storeTrigger store;
    public Transform firstStoreSpawn;
    public Transform firstStoreTarg;
    public Transform trapStoreTarg;

    public static bool okToEngage = false;
    private bool zeroEnemies;
    /// <summary>
    /// Difficulty tier from 0 to 5 that selects the branch in PickEnemySub; WaitForLevelChange
    /// raises it at most one step per level.
    /// </summary>
    private int enemyLevel;
    private int waveTime;

    public bool endlessSpawn = false;
    private List<GameObject> spawnWave;

    private bool firstSpawn = true;
    /// <summary>
    /// The first normal spawn uses indices 0 to 3, so it needs at least four entries.
    /// </summary>
    public Transform[] startPos;
    private bool timerStarted = false;
    public int enemiesKilled = 0;
    private int originalEnemiesToKill;
    private float originalInterSpawnTime;
    private float originalEvaluationPause;
    /// <summary>
    /// The flags from here down to changeLevel are set by WaitForLevelChange and read and cleared
    /// by EndlessRound.
    /// </summary>
    private bool storeSpawn = false;
    public bool bossSpawn = false;
    private bool trapSpawn = false;
    private bool surgeSpawn = false;
    /// <summary>
    /// While true, queued traps are not spawned and trapSpawn stays set.
    /// </summary>
    public bool tripSurgeSpawn = false;
    private bool changeLevel = false;
    private int lastBossLevel;

    /// <summary>
    /// Base group size for waves, queued-enemy spawns and surges. It grows by one at tiers 2 to 5
    /// and is capped at 10.
    /// </summary>
    private int waveSize = 0;
    private bool waveSpawn;
    /// <summary>
    /// Level of the last surge; a new surge roll needs more than 3 levels since then.
    /// </summary>
    private int lastSurge;
    private float timeLastWave = 0f;
    /// <summary>
    /// When set from outside, forces a random wave on the next normal pass, whatever the level.
    /// </summary>
    public bool randomWaveSpawn;

    /// <summary>
    /// Pool for tiers 1 and up. It starts with enemyLvl0 and gains fullEnemyList entries in list
    /// order, so higher indices hold the enemies unlocked later.
    /// </summary>
    public List<GameObject> allowedEnemies;
    /// <summary>
    /// Newly unlocked enemies queued here so they appear soon. The loop's second branch and
    /// PickEnemy both take from the front.
    /// </summary>
    public List<GameObject> unspawnedEnemies;
    private bool enemyPicked = false;
    public bool waitingForLevel;
    private GameObject lastSpawn;
    private bool pickSomethingElse = false;
    private GameObject enemy;
    private int sameSpawn = 0;
    /// <summary>
    /// Index in fullEnemyList of the most recently unlocked enemy.
    /// </summary>
    private int enemyID;
    private int randomWaveSize = 0;
    /// <summary>
    /// Per-index spawn caps copied from EndlessData.maxEnemies each time the loop starts, so
    /// level-up raises change only the copy.
    /// </summary>
    public int[] maxEnemiesCopy;
    private bool playerDead = false;
    public float bossChance;
    public float surgeChance;
    /// <summary>
    /// Soundtrack ids (1 to 3) that EndlessBossSoundtrack chooses from; StartEndless empties it.
    /// </summary>
    public List<int> bossSpawns;
    private bool bossSoundPlaying = false;
    private PlaylistController plc;
    private TileFadeOut tileFade;
    public GameObject[] surgeEnemies;
    /// <summary>
    /// The main loop holds spawning while this is above zero; StopAndReset sets it to 0.
    /// </summary>
    public int bossCount = 0;
    /// <summary>
    /// Cleared by HandleSoftRes; PauseSpawn waits on it.
    /// </summary>
    private bool waitingOnDeath = false;
    private bool restarting = false;
    
    public AchievementManager am;
    /// <summary>
    /// While set, the next boss roll in WaitForLevelChange fails, and that roll clears it.
    /// </summary>
    private bool advancedBossSkip = false;

    private void PauseSpawning() {
        // This stops every coroutine tagged with this object's ID, including the round loop,
        // pending level changes, trap spawns and soundtrack changes, before the pause coroutine
        // starts.
        Timing.KillCoroutines(gameObject.GetInstanceID());
        waitingOnDeath = true;
        Timing.RunCoroutine(PauseSpawn(), gameObject.GetInstanceID(), "PauseSpawn");
    }

    public void StopPause() {
        // Kills PauseSpawn by its tag, so a later soft resume no longer restarts the loop.
        Timing.KillCoroutines("PauseSpawn");
    }

    /// <summary>
    /// Waits frame by frame until HandleSoftRes clears waitingOnDeath, then starts a fresh round
    /// loop. The level number and difficulty values are not reset here, so play resumes at the same
    /// level.
    /// </summary>
    private IEnumerator<float> PauseSpawn() {
        DLog.Log("Endless: Pause spawn");
        while (waitingOnDeath) {
            yield return Timing.WaitForOneFrame;
        }
        DLog.Log("Endless: Pause spawn done");

        // StartEndless resets the boss and surge chances again; in mode 3, once hijacked is set,
        // no second fast-forward happens.
        restarting = true;
        StartEndless();
    }

    /// <summary>
    /// Looks up TileFadeOut and PlaylistController by the tags "Scripts2" and "PLC" on every call,
    /// so both objects must exist. The level and difficulty values are left as they are;
    /// StopAndReset resets those.
    /// </summary>
    public void StartEndless()
    {
        DLog.Log("Start endless");
        tileFade = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<TileFadeOut>();
		plc = GameObject.FindGameObjectWithTag ("PLC").GetComponent<PlaylistController> ();
        bossSpawns = new List<int>();
        surgeChance = originalSurgeChance;
        bossChance = originalBossChance;
        if (AppOptions.mode == 3 && !hijacked) {
            hijacked = true;
            hijackLevel = 15;
        } else {
            hijackLevel = 0;
        }
        Timing.RunCoroutine(EndlessRound(), gameObject.GetInstanceID());
    }

    /// <summary>
    /// Main spawn loop. It can fast-forward first, then repeats forever: it checks the gate, spawns
    /// from at most one branch, may send a store, then pauses for a random time.
    /// </summary>
    IEnumerator<float> EndlessRound()
    {
        waitingForLevel = false;
        maxEnemiesCopy = (int[])EndlessData.maxEnemies.Clone();
        maxEnemyNumber = 4;

		DLog.Log ("Starting endless rounds");
        if (hijackLevel > 0) {
            DLog.Log("Levels are hijacked, about to for loop");
            hijackingLevels = true;
            // Runs hijackLevel - 1 times. With 15 that is 14 passes, which from level 1 would take
            // the level to 15. Each pass starts a WaitForLevelChange that skips the enemy-count
            // wait.
            for (int i = hijackLevel; i > 1; i--) {
                DLog.Log("Level number: " + levelNumber + " and i: " + i);
                // Meets the kill test, although LevelCheck already lets the call through while
                // hijackLevel is above zero.
                enemiesKilled = enemiesToKill;
                waitingForLevel = false;
                LevelCheck();
            }
            DLog.Log("Marking advancedBossSkip to true");
            // advancedBossSkip makes the next boss roll in WaitForLevelChange fail, and that roll
            // clears it. bossSpawn is cleared so that no boss rolled during the fast-forward spawns
            // straight away.
            advancedBossSkip = true;
            bossSpawn = false;
            enemiesKilled = 0;
            if (levelNumber > 9 && AppOptions.mode != 3) {
                DLog.Log("Tilefadechange 1");
				int stage = TileFadeOut.currentEnviron;
				while (stage == TileFadeOut.currentEnviron) 
					stage = Random.Range (1, 5);
				spawner.levelChange.ChangeLevelTo (stage);
				spawner.bLevelChanged = false;
				// Holds the loop until the spawner reports that the environment fade has finished.
				while (!spawner.bLevelChanged) {
					yield return Timing.WaitForOneFrame;
				}
                DLog.Log("Tilefadechange 1 done");
            }
        } else {
            advancedBossSkip = false;
        }
        hijackingLevels = false;
        hijackLevel = 0;

        while (true)
        {
            // Holds spawning while the enemy cap is reached, a level change is pending, the
            // environment is fading or a boss is alive. Even then the pass still reaches the store
            // check and the end-of-pass pause below, so the gate is checked again only once per
            // pause plus one frame.
            if(enemyNumbers >= maxEnemyNumber || waitingForLevel || !spawner.bLevelChanged || bossCount > 0)
            {
                DLog.Log("Waiting for something: waitingForLevel? " + waitingForLevel + " bLevelChanged? " + spawner.bLevelChanged);
                yield return Timing.WaitForOneFrame;
            }
            else
            {
                if (waveSpawn && !bossSpawn)
                {
                    DLog.Log("Wave spawn engaged");
                    waveSpawn = false;
                    for (int i = 0; i < waveSize; i++)
                    {
                        enemy = PickEnemy();
                        Vector3 spawnPoint = Vector3.zero;
                        // Ghost enemies use the ghost spawn points; other enemies spawn near the
                        // player.
                        if (enemy.GetComponent<IsGhost>() == null)
                        {

                            spawnPoint = PickCloseSpawnPoint();
                        }
                        else
                        {
                            spawnPoint = PickSafeSpawnPoint(true);
                        }
                        Transform spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                        enemyNumbers++;
                        DLog.Log("Spawned " + spawned.name + " as a wave spawn");
                    }
                    SpawnCheck();
                }
                else if(unspawnedEnemies.Count > 0 && !bossSpawn)
                {
                    // Integer Random.Range excludes its upper bound, so this gives waveSize - 1 or
                    // waveSize; with waveSize 3 that is 2 or 3 copies. Every copy is
                    // unspawnedEnemies[0], and the whole queue is cleared afterwards.
                    int thisWaveSize = Random.Range(waveSize - 1, waveSize + 1);
                    DLog.Log("Spawning wave of size " + thisWaveSize + " based on unspawned enemies list");
                    for(int i = 0; i < thisWaveSize; i++)
                    {
                        enemy = unspawnedEnemies[0];
                        Vector3 spawnPoint = Vector3.zero;
                        if (enemy.GetComponent<IsGhost>() == null)
                        {

                            spawnPoint = PickCloseSpawnPoint();
                        }
                        else
                        {
                            spawnPoint = PickSafeSpawnPoint(true);
                        }
                        Transform spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                        enemyNumbers++;
                        DLog.Log("Spawned " + spawned.name + " as an unspawned wave");
                    }
                    SpawnCheck();
                    unspawnedEnemies.Clear();
                }
                else if (bossSpawn)
                {
                    DLog.Log("Boss spawn engaged");
                    bossSpawn = false;
                    // Bosses spawn at mid-distance points and do not change enemyNumbers.
                    enemy = EndlessData.bossList[Random.Range(0, EndlessData.bossList.Count)];
                    Vector3 spawnPoint = PickMidSpawnPoint();
                    Transform spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                    // Above level 19 a second boss spawns when the roll exceeds 0.33, about two
                    // times in three; above level 39 a third one always spawns.
                    if (levelNumber > 19 && Random.Range(0.0f, 1.0f) > 0.33f)
                    {
                        bossSpawn = false;
                        enemy = EndlessData.bossList[Random.Range(0, EndlessData.bossList.Count)];
                        spawnPoint = PickMidSpawnPoint();
                        spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                    }
                    if (levelNumber > 39)
                    {
                        bossSpawn = false;
                        enemy = EndlessData.bossList[Random.Range(0, EndlessData.bossList.Count)];
                        spawnPoint = PickMidSpawnPoint();
                        spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                    }
                }
                else if (surgeSpawn)
                {
                    DLog.Log("surge spawn engaged");
                    surgeSpawn = false;
                    // Picks surgeLevel enemy types; PickEnemy may return the same prefab more than
                    // once.
                    surgeEnemies = new GameObject[surgeLevel];
                    for (int i = 0; i < surgeEnemies.Length; i++)
                    {
                        surgeEnemies[i] = PickEnemy();
                    }
                    for(int i = 0; i < surgeEnemies.Length; i++)
                    {
                        // Each type spawns (waveSize*2)/surgeLevel times, using integer division.
                        // With waveSize 3 and surgeLevel 2 that is 3 of each, 6 in all, with
                        // interSpawnTime/2 between spawns. This branch does not check
                        // maxEnemyNumber.
                        for(int j = 0; j < Mathf.FloorToInt(((waveSize * 2) / surgeLevel)); j++)
                        {
                            Vector3 spawnPoint = Vector3.zero;
                            if (surgeEnemies[i].GetComponent<IsGhost>() == null)
                            {

                                spawnPoint = PickCloseSpawnPoint();
                            }
                            else
                            {
                                spawnPoint = PickSafeSpawnPoint(true);
                            }
                            Transform spawned = PoolBoss.SpawnInPool(surgeEnemies[i].transform, spawnPoint, Quaternion.identity);
                            enemyNumbers++;
                            DLog.Log("Spawned " + spawned.name + " as a wave spawn");
                            yield return Timing.WaitForSeconds(interSpawnTime / surgeLevel);
                        }
                    }
                }
                else
                {
                    DLog.Log("Spawning enemy normally");
                    // Number of free places under the cap, e.g. 4 - 2 = 2.
                    int spawnNumber = maxEnemyNumber - enemyNumbers;
                    if (firstSpawn)
                    {
                        // The very first normal pass places four enemies at startPos[0] to
                        // startPos[3].
                        for(int i = 0; i <= 3; i++)
                        {
                            enemy = PickEnemy();
                            Transform spawned = PoolBoss.SpawnInPool(enemy.transform, startPos[i].position, Quaternion.identity);
                            enemyNumbers += 1;
                        }
                        SpawnCheck();
                    }
                    else if ((Random.Range(0, 5) == 1 && levelNumber > 9) || randomWaveSpawn)
                    {
                        randomWaveSpawn = false;
                        DLog.Log("Random wave spawn");
                        enemy = PickEnemy();
                        if (enemy.GetComponent<IsGhost>() == null)
                        {
                            // The bound is drawn again on each pass as randomWaveSize - 1 or
                            // randomWaveSize. With randomWaveSize 3, indices 0 to 2 always pass
                            // and index 3 passes half the time, so 3 or 4 copies spawn.
                            for (int i = 0; i <= Random.Range(randomWaveSize - 1, randomWaveSize + 1); i++)
                            {
                                Vector3 spawnPoint = PickCloseSpawnPoint();
                                Transform spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                                enemyNumbers++;
                                DLog.Log("Spawning " + spawned.name + " from random wave");
                            }
                            SpawnCheck();
                        }
                        else
                        {
                            // Ghost waves spawn enemyLevel + 2 copies; at tier 3 that is 5.
                            for (int i = 0; i <= enemyLevel + 1; i++)
                            {
                                Vector3 spawnPoint = PickSafeSpawnPoint(true);
                                Transform spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                                DLog.Log("Spawned " + spawned.name + " as a ghost");
                                enemyNumbers += 1;
                            }
                            SpawnCheck();
                        }
                    }
                    else
                    {
                        // The inclusive bound gives spawnNumber + 1 spawns: with a cap of 4 and 2
                        // alive, 3 spawn. Between spawns the wait is drawn from interSpawnTime,
                        // 2/3 of it or 4/3 of it.
                        for (int i = 0; i <= spawnNumber; i++)
                        {
                            enemy = PickEnemy();
                            SpawnCheck();
                            Vector3 spawnPoint = PickSafeSpawnPoint(enemy.GetComponent<IsGhost>() != null ? true : false);
                            Transform spawned = PoolBoss.SpawnInPool(enemy.transform, spawnPoint, Quaternion.identity);
                            enemyNumbers++;
                            int timeMod = Random.Range(1, 4);
                            // Random.Range(1, 4) returns only 1, 2 or 3, so the default case never
                            // runs.
                            switch (timeMod)
                            {
                                case 1:
                                    yield return Timing.WaitForSeconds(interSpawnTime);
                                    break;
                                case 2:
                                    yield return Timing.WaitForSeconds(interSpawnTime - (interSpawnTime / 3));
                                    break;
                                case 3:
                                    yield return Timing.WaitForSeconds(interSpawnTime + (interSpawnTime / 3));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    if (trapSpawn && !tripSurgeSpawn)
                    {
                        DLog.Log("Trap spawn engaged");
                        trapSpawn = false;
                        // Environment ids 1 to 4 choose the trap tag list to draw from. For any
                        // other id no trap spawns, but the flag has already been cleared.
                        switch (TileFadeOut.currentEnviron)
                        {
                            case 1:
                                Timing.RunCoroutine(TrapSpawner(EndlessData.forestTraps[Random.Range(0, EndlessData.forestTraps.Count)]), gameObject.GetInstanceID());
                                break;
                            case 2:
                                Timing.RunCoroutine(TrapSpawner(EndlessData.townTraps[Random.Range(0, EndlessData.townTraps.Count)]), gameObject.GetInstanceID());
                                break;
                            case 3:
                                Timing.RunCoroutine(TrapSpawner(EndlessData.dungeonTraps[Random.Range(0, EndlessData.dungeonTraps.Count)]), gameObject.GetInstanceID());
                                break;
                            case 4:
                                Timing.RunCoroutine(TrapSpawner(EndlessData.throneTraps[Random.Range(0, EndlessData.throneTraps.Count)]), gameObject.GetInstanceID());
                                break;
                        }
                    }
                    // After this point, later normal passes never use the fixed startPos layout
                    // again.
                    firstSpawn = false;
                    yield return Timing.WaitForSeconds(interSpawnTime);
                }
            }

            // Checked on every pass, including gated ones. The store starts at a random point and
            // walks to a random end point of the current environment, as set by HandleLevelChange.
            if (storeSpawn)
            {
                DLog.Log("Spawning store");
                storeSpawn = false;
                Transform spawnedStore = PoolBoss.SpawnInPool(EndlessData.storeNPC.transform, spawner.storeSpawnerStarts[Random.Range(0, spawner.storeSpawnerStarts.Length)].position, Quaternion.identity);
                spawnedStore.GetComponent<TargetMod>().target = spawner.storeSpawnerEnds[Random.Range(0, spawner.storeSpawnerEnds.Length)];
            }

            // Waits a random time within a third of evaluationPause either side; with 5 that is
            // between about 3.33 and 6.67 seconds.
            yield return Timing.WaitForSeconds(Random.Range(evaluationPause - (evaluationPause / 3), evaluationPause + (evaluationPause / 3)));
        }


    }

    /// <summary>
    /// Counts picks that repeat lastSpawn; once the count reaches 2, PickEnemy picks again and
    /// resets it.
    /// </summary>
    private void SpawnCheck()
    {
        if (enemy == lastSpawn)
        {
            sameSpawn++;
        }
    }

    private void LevelCheck()
    {
        DLog.Log("EndlessSpawner: LevelCheck() start");
        // A level change is started only once enough kills are counted, none is pending and the
        // player is alive; during the fast-forward these tests are skipped. waitingForLevel keeps
        // extra kills from queuing a second change.
        if ((enemiesKilled >= enemiesToKill && !waitingForLevel && !playerDead) || hijackLevel > 0)
        {
            Timing.RunCoroutine(WaitForLevelChange(), gameObject.GetInstanceID());
        }
        DLog.Log("EndlessSpawner: LevelCheck() end");
    }

    /// <summary>
    /// Performs one level-up. It holds the loop through waitingForLevel, raises the level, then
    /// updates caps, timings, tiers and the boss, surge, store and trap flags. On levels that are
    /// multiples of changeEveryLevels it also waits for the environment change.
    /// </summary>
    IEnumerator<float> WaitForLevelChange()
    {
        DLog.Log("EndlessSpawner: Setting waiting for level to true with level: " + levelNumber);
        waitingForLevel = true;
        if (!hijackingLevels) {
            // The level-up waits until the enemy count is below half the cap. maxEnemyNumber / 2
            // is already integer division; with a cap of 4, at most 1 enemy may remain.
            while (enemyNumbers >= Mathf.FloorToInt((maxEnemyNumber / 2))) {
                yield return Timing.WaitForOneFrame;
            }
        } else {
            DLog.Log("EndlessSpawner: Skipping enemy check because hijacking levels");
        }

        DLog.Log("EndlessSpawner: Updating level. Current level: " + levelNumber);
        // The label shows the new level before levelNumber itself is increased.
        spawner.levelLabel.UpdateLevel(levelNumber + 1, false, true, false);
        ++levelNumber;
        spawner.CheckForHighestLevelAward(false);
        Analytics.CustomEvent("EndlessLevelIncremented", new Dictionary<string, object>
          {
            { "Endless Level Number", levelNumber }
          });
        am.EndlessCheevos(levelNumber);
        // Compounding 10% cuts: an interSpawnTime of 3 becomes 2.7, then 2.43.
        evaluationPause -= evaluationPause * 0.1f;
        interSpawnTime -= interSpawnTime * 0.1f;
        enemiesKilled = 0;
        // On odd levels from 3 up, every unlocked enemy's cap rises by one and the next
        // fullEnemyList entry is unlocked and queued. At level 3, caps[0] goes up and entry 1 is
        // added.
        if (levelNumber > 2 && levelNumber % 2 == 1)
        {
            for(int i = enemyID; i >= 0; i--)
            {
                maxEnemiesCopy[i] += 1;
            }
            if(enemyID < EndlessData.fullEnemyList.Count - 1)
            {
                enemyID++;
                DLog.Log("Enemy id: " + enemyID + " List count: " + EndlessData.fullEnemyList.Count);
                allowedEnemies.Add(EndlessData.fullEnemyList[enemyID]);
                unspawnedEnemies.Add(EndlessData.fullEnemyList[enemyID]);
            }
        }
        // Only one tier step per call: tier 1 at level 3, tier 2 at 4, tier 3 at 10, tier 4 at 20
        // and tier 5 at 30. From an initial waveSize of 3 this gives 7 by tier 5.
        if (levelNumber > 2 && enemyLevel == 0)
        {
            DLog.Log("Bumping enemy level to 1");
            enemyLevel = 1;
        }
        else if (levelNumber > 3 && enemyLevel == 1)
        {
            DLog.Log("Bumping enemy level to 2");
            enemyLevel = 2;
            waveSize += 1;
        }
        else if (levelNumber > 9 && enemyLevel == 2)
        {
            DLog.Log("Bumping enemy level to 3");
            enemyLevel = 3;
            waveSize += 1;
        }
        else if (levelNumber > 19 && enemyLevel == 3)
        {
            DLog.Log("Bumping enemy level to 4");
            enemyLevel = 4;
            waveSize += 1;
        }
        else if (levelNumber > 29 && enemyLevel == 4)
        {
            DLog.Log("Bumping enemy level to 5");
            enemyLevel = 5;
            waveSize += 1;
        }
        if (levelNumber > 0 && (levelNumber % 8) == 0 && surgeLevel < 6)
        {
            surgeLevel++;
        }
        if (waveSize > 10)
        {
            waveSize = 10;
        }
        // On levels above 10, multiples of 4 match the first test and other even levels match the
        // second, so the count rises on every even level. From 8 it reaches the cap of 16 at level
        // 16.
        if (levelNumber > 10 && (levelNumber % 4) == 0)
        {
            enemiesToKill += 1;
        }
        else if ((levelNumber % 2) == 0)
        {
            enemiesToKill += 1;
        }
        if (enemiesToKill > 16)
        {
            enemiesToKill = 16;
        }
        // With the default of 5, the cap goes from 4 to 5 at level 5 and to 6 at level 10.
        if (levelNumber > 0 && (levelNumber % maxUpEveryLevels) == 0)
        {
            maxEnemyNumber++;
        }
        if (maxEnemyNumber > 25)
        {
            maxEnemyNumber = 25;
        }

        if (levelNumber > 0 && (levelNumber % storeEveryLevels) == 0)
        {
            storeSpawn = true;
        }
        DLog.Log("advancedBossSkip is: " + advancedBossSkip);
        float randFloat = Random.Range(0.0f, 1.0f);
        DLog.Log("xbosscheck out with rand: " + randFloat + " and levelNumber: " + levelNumber + " and roundsSinceBoss: " + roundsSinceBoss);
        // A boss needs a level above 5, more than 5 level-ups since the last boss, no skip flag,
        // and a roll at or below bossChance. Each failed roll, counting those at levels 5 and
        // below, adds 0.1: from a reset, levels 2 to 5 raise it to 0.5 for the roll at level 6.
        if (levelNumber > 5 && roundsSinceBoss > 5 && randFloat <= bossChance && !advancedBossSkip)
        {
            DLog.Log("xbosscheck in");
            DLog.Log("Setting boss to true", Color.magenta);
            bossSpawn = true;
            roundsSinceBoss = 0;
            advancedBossSkip = false;
            bossChance = originalBossChance;
        } else
        {
            roundsSinceBoss++;
            advancedBossSkip = false;
            DLog.Log("incrementing boss chance");
            bossChance += 0.1f;
        }

        if (levelNumber > 10 && (levelNumber % trapsEveryLevels) == 0)
        {
            trapSpawn = true;
        }
        if (levelNumber > wavesStartLvl)
        {
            if ((levelNumber % 2) == 0)
            {
                randomWaveSize += 1;
            }
        }
        if (randomWaveSize > 10)
        {
            randomWaveSize = 10;
        }

        // A surge needs a level above 5, no boss this level and more than 3 levels since the last
        // surge. Each failed roll adds 0.15 to surgeChance.
        if (levelNumber > 5 && !bossSpawn && !waveSpawn && levelNumber - lastSurge > 3)
        {
            DLog.Log("SURGE spawn", Color.magenta);
            randFloat = Random.Range(0.0f, 1.0f);
            if (randFloat <= surgeChance)
            {
                DLog.Log("SURGE spawn", Color.magenta);
                surgeSpawn = true;
                lastSurge = levelNumber;
            }
            else
            {
                surgeChance += 0.15f;
            }
        }

        // Skipped during the fast-forward. waitingForLevel stays true until the fade finishes, so
        // the loop stays gated through the whole change.
        if (levelNumber > 0 && (levelNumber % changeEveryLevels) == 0 && hijackLevel == 0)
        {
            DLog.Log("xlevelchange: Tilefadechange 2");
			int stage = TileFadeOut.currentEnviron;
			DLog.Log("xlevelchange: Current environ: " + TileFadeOut.currentEnviron);
			// Random.Range(1, 5) gives 1 to 4; it is rolled again until it differs from the
			// current environment.
			while (stage == TileFadeOut.currentEnviron)
				stage = Random.Range(1, 5);
			DLog.Log("xlevelchange: Selected stage: " + stage);
			spawner.levelChange.ChangeLevelTo (stage);
			spawner.bLevelChanged = false;
			while (!spawner.bLevelChanged) {
				yield return Timing.WaitForOneFrame;
			}
			DLog.Log("Tilefadechange 2 done");
        }
        waitingForLevel = false;
    }

    /// <summary>
    /// Queued new enemies come first and are removed from the queue as they are taken. Otherwise a
    /// tiered pick is made, and after repeated identical picks it tries for a different one.
    /// </summary>
    GameObject PickEnemy()
    {
        GameObject selection = gameObject;
        if (unspawnedEnemies.Count > 0)
        {
            selection = unspawnedEnemies[0];
            unspawnedEnemies.Remove(selection);
            return selection;
        }
        if (sameSpawn >= 2)
        {
            DLog.Log("Same spawned too many times");
            for(int i = 0; selection == lastSpawn || i == 25; )
            {
                selection = PickEnemySub(); 
            }
            sameSpawn = 0;
        }
        else
        {
            selection = PickEnemySub();
        }

        return selection;
        
    }
    /// <summary>
    /// Picks by tier from bands of allowedEnemies; higher tiers spread more weight toward the front
    /// of the list. The pick is then moved down to an earlier fullEnemyList entry while it is at
    /// its pool limits.
    /// </summary>
    GameObject PickEnemySub()
    {
        GameObject selection = gameObject;
        float rand = Random.Range(0.0f, 1.0f);
        switch (enemyLevel)
        {
            case 0:
                selection = EndlessData.enemyLvl0;
                break;
            case 1:
                if (rand <= 0.75f)
                {
                    if (allowedEnemies.Count < 2)
                    {
                        selection = allowedEnemies[0];
                    }
                    else
                    {
                        // Tier 1: 75% from the upper half, 25% from the lower half. With 4 entries
                        // that is index 2 or 3 against index 0 or 1.
                        selection = allowedEnemies[Random.Range(allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 2), allowedEnemies.Count)];
                    }

                }
                else
                {
                    if (allowedEnemies.Count < 2)
                    {
                        selection = allowedEnemies[0];
                    }
                    else
                    {
                        selection = allowedEnemies[Random.Range(0, Mathf.FloorToInt(allowedEnemies.Count / 2))];
                    }

                }
                break;
            case 2:
                // Tier 2: 70% top third, 20% middle third, 10% bottom third. With 6 entries the
                // ranges are 4-5, 2-3 and 0-1; with fewer than 3 entries it always takes the last
                // one.
                if (rand <= 0.7f)
                {
                    if (allowedEnemies.Count < 3)
                    {
                        selection = allowedEnemies[allowedEnemies.Count - 1];
                    }
                    else
                    {
                        selection = allowedEnemies[Random.Range(allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 3), allowedEnemies.Count)];
                    }

                }
                else if (rand > 0.7f && rand <= 0.9f)
                {
                    if (allowedEnemies.Count < 3)
                    {
                        selection = allowedEnemies[allowedEnemies.Count - 1];
                    }
                    else
                    {
                        selection = allowedEnemies[Random.Range(Mathf.FloorToInt(allowedEnemies.Count / 3), allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 3))];
                    }
                }
                else
                {
                    if (allowedEnemies.Count < 3)
                    {
                        selection = allowedEnemies[allowedEnemies.Count - 1];
                    }
                    else
                    {
                        selection = allowedEnemies[Random.Range(0, Mathf.FloorToInt(allowedEnemies.Count / 3))];
                    }
                }
                break;
            case 3:
                // Tier 3 with 8 entries: 70% indices 6-7, 15% indices 4-5, 10% indices 2-3, 5%
                // indices 0-1.
                if (rand <= 0.7f)
                {
                    selection = allowedEnemies[Random.Range(allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 4), allowedEnemies.Count)];
                }
                else if (rand > 0.7f && rand <= 0.85f)
                {
                    selection = allowedEnemies[Random.Range(Mathf.FloorToInt(allowedEnemies.Count / 4) * 2, allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 4))];
                }
                else if (rand > 0.85f && rand <= 0.95f)
                {
                    selection = allowedEnemies[Random.Range(Mathf.FloorToInt(allowedEnemies.Count / 4), allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 4) * 2)];
                }
                else
                {
                    selection = allowedEnemies[Random.Range(0, allowedEnemies.Count / 4)];
                }
                break;
            case 4:
                // Tier 4 with 10 entries: 70% indices 8-9, 15% indices 5-9, 10% indices 2-7, 5%
                // indices 0-1.
                if (rand <= 0.7f)
                {
                    selection = allowedEnemies[Random.Range(allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 5), allowedEnemies.Count)];
                }
                else if (rand > 0.7f && rand <= 0.85f)
                {
                    selection = allowedEnemies[Random.Range(Mathf.FloorToInt(allowedEnemies.Count / 2), allowedEnemies.Count)];
                }
                else if (rand > 0.85f && rand <= 0.95f)
                {
                    selection = allowedEnemies[Random.Range(Mathf.FloorToInt(allowedEnemies.Count / 5), allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 5))];
                }
                else
                {
                    selection = allowedEnemies[Random.Range(0, allowedEnemies.Count / 5)];
                }
                break;
            case 5:
                // Tier 5 with 12 entries: 70% indices 10-11, 15% indices 6-11, 10% indices 4-11,
                // 5% any index.
                if (rand <= 0.7f)
                {
                    selection = allowedEnemies[Random.Range(allowedEnemies.Count - Mathf.FloorToInt(allowedEnemies.Count / 6), allowedEnemies.Count)];
                }
                else if (rand > 0.7f && rand <= 0.85f)
                {
                    selection = allowedEnemies[Random.Range(Mathf.FloorToInt(allowedEnemies.Count / 2), allowedEnemies.Count)];
                }
                else if (rand > 0.85f && rand <= 0.95f)
                {
                    selection = allowedEnemies[Random.Range(Mathf.FloorToInt(allowedEnemies.Count / 3), allowedEnemies.Count)];
                }
                else
                {
                    selection = allowedEnemies[Random.Range(0, allowedEnemies.Count)];
                }
                break;
        }
        int index = EndlessData.fullEnemyList.FindIndex(a => a == selection);
        // Steps down through fullEnemyList while the prefab's live pool count is above its cap in
        // maxEnemiesCopy or has reached totalEnemies. If index 3 is full, index 2 is tried, then
        // index 1.
        while(PoolBoss.PrefabSpawnedCount(selection.transform) > maxEnemiesCopy[index] ||
            PoolBoss.PrefabSpawnedCount(selection.transform) >= EndlessData.totalEnemies[index])
        {
            index--;
            selection = EndlessData.fullEnemyList[index];
        }
        return selection;
    }

    /// <summary>
    /// Restores the starting state, stops this object's coroutines, despawns pooled prefabs and
    /// hides Trap-tagged objects. It does not restart spawning; StartEndless has to be called for
    /// that.
    /// </summary>
    public void StopAndReset() {
        hijacked = false;
        enemyID = 0;
        levelNumber = 1;
        surgeChance = originalSurgeChance;
        bossChance = originalBossChance;
        roundsSinceBoss = 6;
        playerDead = false;
        randomWaveSize = startRandWaveSize;
        firstSpawn = true;
        Timing.KillCoroutines(gameObject.GetInstanceID());
        enemyLevel = 0;
        zeroEnemies = false;
        okToEngage = true;
        originalLevel = levelNumber;
        enemiesToKill = originalEnemiesToKill;
        interSpawnTime = originalInterSpawnTime;
        evaluationPause = originalEvaluationPause;
        surgeLevel = 2;
        enemiesKilled = 0;
        // Returns the spawner to the forest spawn point and store arrays.
        spawner.spawners = spawner.forestSpawners;
        spawner.storeSpawnerStarts = spawner.forestStoreStarts;
        spawner.storeSpawnerEnds = spawner.forestStoreEnds;
        DLog.Log("Despawning prefabs");
        PoolBoss.DespawnAllPrefabs();
		GameObject[] traps = GameObject.FindGameObjectsWithTag ("Trap");
        foreach (GameObject trap in traps)
        {
            trap.SetActive(false);
        }
        waitingForLevel = false;


        // Marks the environment as ready so the gates in EndlessRound and WaitForLevelChange do
        // not hold.
        spawner.bLevelChanged = true;
        lastSurge = 0;
        enemyNumbers = 0;
        bossCount = 0;
        bossSoundPlaying = false;
        unspawnedEnemies = new List<GameObject>();
        allowedEnemies = new List<GameObject>();
        allowedEnemies.Add(EndlessData.enemyLvl0);
        surgeSpawn = false;
        bossSpawn = false;
        storeSpawn = false;
        trapSpawn = false;
        waveSpawn = false;
        waveSize = initialWaveSize;
    }

    public void PlayBossSoundtrack()
    {
        // Avoids starting a second track change while a boss track is already playing.
        if (!bossSoundPlaying)
        {
            Timing.RunCoroutine(EndlessBossSoundtrack(), gameObject.GetInstanceID());
        }
    }

    /// <summary>
    /// Chooses a boss track from bossSpawns, so the list must hold at least one entry. Ids 1 to 3
    /// fade the playlist out over 0.5 s, restore the saved "MusicVol" level and start that boss's
    /// playlist. Any other id changes nothing but leaves bossSoundPlaying set.
    /// </summary>
    private IEnumerator<float> EndlessBossSoundtrack()
    {
        bossSoundPlaying = true;
        int pick = 0;
        if (bossSpawns.Count > 1)
        {
            pick = bossSpawns[Random.Range(0, bossSpawns.Count)];
        }
        else
        {
            pick = bossSpawns[0];
        }
        switch (pick)
        {
            case 1:
                MasterAudio.FadePlaylistToVolume(0.0f, 0.5f);
                yield return Timing.WaitForSeconds(0.5f);
                plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
                MasterAudio.StartPlaylist("Slime Playlist");
                break;
            case 2:
                MasterAudio.FadePlaylistToVolume(0.0f, 0.5f);
                yield return Timing.WaitForSeconds(0.5f);
                plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
                MasterAudio.StartPlaylist("Knight Playlist");
                break;
            case 3:
                MasterAudio.FadePlaylistToVolume(0.0f, 0.5f);
                yield return Timing.WaitForSeconds(0.5f);
                plc.PlaylistVolume = SPrefs.GetFloat("MusicVol");
                MasterAudio.StartPlaylist("Lich Playlist");
                break;
            default:
                break;
        }
    }

    public void StopBossSoundtrack()
    {
        Timing.RunCoroutine(StopSoundtrack(), gameObject.GetInstanceID());
    }

    /// <summary>
    /// Fades the playlist out. If boss ids remain in bossSpawns, it plays another boss track;
    /// otherwise it clears the playing flag and lets TileFadeOut restore the normal music.
    /// </summary>
    IEnumerator<float> StopSoundtrack()
    {
        MasterAudio.FadePlaylistToVolume(0.0f, 0.5f);
        yield return Timing.WaitForSeconds(0.5f);
        if (bossSpawns.Count > 0)
        {
            Timing.RunCoroutine(EndlessBossSoundtrack(), gameObject.GetInstanceID());
        }
        else
        {
            bossSoundPlaying = false;
            tileFade.ResetMusic();
        }
    }


    void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable; both lists must change
        // together.
        GameEvents.monsterKilled += HandleMonsterKilled;
        GameEvents.levelChangeTo += HandleLevelChange;
        GameEvents.bossKillEvent += HandleBossKilled;
        GameEvents.playerDead += HandlePlayerDied;
        GameEvents.gameReset += StopAndReset;
        GameEvents.deathEvent += HandleDeathEvent;
        GameEvents.softRes += HandleSoftRes;
    }

    private void HandleSoftRes() {
        // Only in endless mode does this release the wait in PauseSpawn.
        if (AppOptions.endless) {
            waitingOnDeath = false;
        }
    }

    void OnDisable()
    {
        GameEvents.monsterKilled -= HandleMonsterKilled;
        GameEvents.levelChangeTo -= HandleLevelChange;
        GameEvents.bossKillEvent -= HandleBossKilled;
        GameEvents.playerDead -= HandlePlayerDied;
        GameEvents.gameReset -= StopAndReset;
        GameEvents.deathEvent -= HandleDeathEvent;
        GameEvents.softRes -= HandleSoftRes;
    }

    private void HandleDeathEvent() {
        // Only in endless mode does a death pause spawning.
        if (AppOptions.endless) {
            PauseSpawning();
        }
    }

    // Use this for initialization
    void Start()
    {
        randomWaveSize = startRandWaveSize;
        unspawnedEnemies = new List<GameObject>();
        allowedEnemies = new List<GameObject>();
        allowedEnemies.Add(EndlessData.enemyLvl0);
        waveSize = initialWaveSize;
        timerStarted = false;
        enemiesKilled = 0;
        // These are captured before any level-up changes the values, because StopAndReset restores
        // them.
        originalEnemiesToKill = enemiesToKill;
        originalInterSpawnTime = interSpawnTime;
        originalEvaluationPause = evaluationPause;
        firstSpawn = true;
        enemyLevel = 0;
        zeroEnemies = false;
        okToEngage = true;
        originalLevel = levelNumber;
        spawner.spawners = spawner.forestSpawners;
        spawner.storeSpawnerStarts = spawner.forestStoreStarts;
        spawner.storeSpawnerEnds = spawner.forestStoreEnds;
    }

    void HandlePlayerDied()
    {
        DLog.Log("Dead Player in spawner detected");
        // playerDead blocks LevelCheck from starting level changes until StopAndReset clears it.
        enableSpawning = false;
        playerDead = true;
    }

    /// <summary>
    /// Picks a random spawn point, places the pooled tester there and tries again until the point
    /// is within closeSpawnDistance of the player on x and y and the tester is not blocked. After
    /// 30 retries the last candidate is returned anyway.
    /// </summary>
    Vector3 PickCloseSpawnPoint()
    {
        Vector2 playerPos = GameObject.FindGameObjectWithTag("Player").transform.position;
        Vector3 spawnPoint = spawner.spawners[Random.Range(0, spawner.spawners.Length)].position;
        Transform testerSpawned = PoolBoss.SpawnInPool(spawner.spawnTester, spawnPoint, Quaternion.identity);
        PlayerSpawnTester tester = testerSpawned.GetComponent<PlayerSpawnTester>();

        int count = 0;
        while (Vector2.Distance(playerPos, spawnPoint) > closeSpawnDistance || tester.blocked)
        {
            spawnPoint = spawner.spawners[Random.Range(0, spawner.spawners.Length)].position;
            testerSpawned.position = spawnPoint;
            if (tester.blocked)
            {
                DLog.Log("Tester is blocked");
            }
            count++;
            if(count >= 30)
            {
                break;
            }
        }


        return spawnPoint;
    }

    /// <summary>
    /// Same search as PickCloseSpawnPoint, but the distance limit is midSpawnDistance.
    /// </summary>
    Vector3 PickMidSpawnPoint()
    {
        Vector2 playerPos = GameObject.FindGameObjectWithTag("Player").transform.position;
        Vector3 spawnPoint = spawner.spawners[Random.Range(0, spawner.spawners.Length)].position;
        Transform testerSpawned = PoolBoss.SpawnInPool(spawner.spawnTester, spawnPoint, Quaternion.identity);
        PlayerSpawnTester tester = testerSpawned.GetComponent<PlayerSpawnTester>();

        int count = 0;
        while (Vector2.Distance(playerPos, spawnPoint) > midSpawnDistance || tester.blocked)
        {
            spawnPoint = spawner.spawners[Random.Range(0, spawner.spawners.Length)].position;
            testerSpawned.position = spawnPoint;
            if (tester.blocked)
            {
                DLog.Log("Tester is blocked");
            }
            count++;
            if (count >= 30)
            {
                break;
            }
        }


        return spawnPoint;
    }

    /// <summary>
    /// Searches the boss-only points for one the tester reports as unblocked. After 30 tries it
    /// falls back to a regular point from PickSafeSpawnPoint.
    /// </summary>
    Vector3 PickBossMinSpawnPoint()
    {
        Vector3 spawnPoint = spawner.bossMinSpawners[Random.Range(0, spawner.bossMinSpawners.Length)].position;
        Transform testerSpawned = PoolBoss.SpawnInPool(spawner.spawnTester, spawnPoint, Quaternion.identity);
        PlayerSpawnTester tester = testerSpawned.GetComponent<PlayerSpawnTester>();

        int count = 0;
        while (tester.blocked)
        {
            spawnPoint = spawner.bossMinSpawners[Random.Range(0, spawner.bossMinSpawners.Length)].position;
            testerSpawned.position = spawnPoint;
            if (tester.blocked)
            {
                DLog.Log("Tester is blocked");
            }
            count++;
            if (count >= 30)
            {
                spawnPoint = PickSafeSpawnPoint(false);
                break;
            }
        }


        return spawnPoint;
    }

    /// <summary>
    /// Chooses ghost or regular points and tests only for blocking, not distance. After 30 retries
    /// the last candidate is returned.
    /// </summary>
    Vector3 PickSafeSpawnPoint(bool ghost)
    {
        Vector3 spawnPoint = spawner.spawners[Random.Range(0, spawner.spawners.Length)].position;
        if (ghost)
        {
            spawnPoint = spawner.ghostSpawners[Random.Range(0, spawner.ghostSpawners.Length)].position;
        }
        Transform testerSpawned = PoolBoss.SpawnInPool(spawner.spawnTester, spawnPoint, Quaternion.identity);
        PlayerSpawnTester tester = testerSpawned.GetComponent<PlayerSpawnTester>();

        int count = 0;
        while (tester.blocked)
        {
            if (!ghost)
            {
                spawnPoint = spawner.spawners[Random.Range(0, spawner.spawners.Length)].position;
            }
            else
            {
                spawnPoint = spawner.ghostSpawners[Random.Range(0, spawner.ghostSpawners.Length)].position;
            }
            testerSpawned.position = spawnPoint;
            if (tester.blocked)
            {
                DLog.Log("Tester is blocked");
            }
            count++;
            if (count >= 30)
            {

                break;
            }
        }


        return spawnPoint;
    }

    IEnumerator<float> TrapSpawner(string trapsTag)
    {
        DLog.Log("String: " + trapsTag);
		// A scene object must carry the tag named by trapsTag. Each child needs a TrapTimeOut
		// component.
		Transform trapParent = GameObject.FindGameObjectWithTag(trapsTag).transform;
        // Activates and enables every child. Children with a breakable script also get setup, a
        // sound, the spawn effect and a 0.25 s gap before the next one; children without one only
        // log a warning and get no delay.
        foreach (Transform child in trapParent)
        {
            DLog.Log("Trap name: " + child.name);
            child.gameObject.SetActive(true);
            child.GetComponent<TrapTimeOut>().EnableTrap();
            TrapBreakableScript trapScript = child.GetComponentInChildren<TrapBreakableScript>();
            if (trapScript != null)
            {
                trapScript.Setup();
                MasterAudio.PlaySound3DAtTransformAndForget(trapScript.spawnSound, null);
                PoolBoss.SpawnInPool(spawnFX, child.position, Quaternion.identity);
                yield return Timing.WaitForSeconds(0.25f);
            }
            else
            {
                DLog.LogWarning("Trapscript is null for " + child.name);
            }
        }
    }

    IEnumerator<float> Timer()
    {
        DLog.Log("Endless: Timer()");
        // Counts levelTimer down each frame after handing it to GameStats, then sets
        // bWaitingForKill once it drops below zero.
        stats.LoadTimerAndStart(levelTimer);
        while (levelTimer >= 0.00f)
        {
            levelTimer = levelTimer -= Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        }
        bWaitingForKill = true;
    }

    IEnumerator<float> IndividualTimer()
    {
        DLog.Log("Endless: Individual Timer()");
        while (true)
        {
            // Runs until this object's coroutines are killed.
            globalTimer += Time.deltaTime;
            yield return Timing.WaitForOneFrame;
        }




    }


    void HandleMonsterKilled(int num, Transform mon)
    {
        // Ignored in the tutorial and outside endless mode.
        if (!Tutorial.inTutorial) {
            if (AppOptions.endless) {
                enemiesKilled++;
                // LevelCheck runs before enemyNumbers is lowered. Kills with id 9 count toward the
                // level but leave the live count unchanged.
                LevelCheck();
                if (num != 9) {
                    enemyNumbers--;
                }
                if (bWaitingForPercent) {
                    var percent = (float) enemyNumbers / (float) maxEnemyNumber;
                } else if (bWaitingForKill) {
                    bReadyToIncrement = true;
                }
            }
        }
    }

    /// <summary>
    /// Boss kills lower the live count, except for id 9, but never add to enemiesKilled or call
    /// LevelCheck. Unlike monster kills, they are not filtered by tutorial or endless mode.
    /// </summary>
    void HandleBossKilled(int num, Vector3 pos, Transform mon)
    {
        if (num != 9)
        {
            DLog.Log("Decrementing enemies from boss");
            enemyNumbers--;
        }
        if (bWaitingForPercent)
        {
            var percent = (float)enemyNumbers / (float)maxEnemyNumber;
        }
        else if (bWaitingForKill)
        {
            bReadyToIncrement = true;
        }
    }

    void HandleLevelChange(int id)
    {
        // Ids 0 to 3 switch the spawner to the forest, town, dungeon or throne arrays; any other
        // id leaves the current arrays in place.
        switch (id)
        {
            case 0:
                spawner.spawners = spawner.forestSpawners;
                spawner.storeSpawnerEnds = spawner.forestStoreEnds;
                spawner.storeSpawnerStarts = spawner.forestStoreStarts;
                break;
            case 1:
                spawner.spawners = spawner.townSpawners;
                spawner.storeSpawnerEnds = spawner.townStoreEnds;
                spawner.storeSpawnerStarts = spawner.townStoreStarts;
                break;
            case 2:
                spawner.spawners = spawner.dungeonSpawners;
                spawner.storeSpawnerEnds = spawner.dungeonStoreEnds;
                spawner.storeSpawnerStarts = spawner.dungeonStoreStarts;
                break;
            case 3:
                spawner.spawners = spawner.throneSpawners;
                spawner.storeSpawnerEnds = spawner.throneStoreEnds;
                spawner.storeSpawnerStarts = spawner.throneStoreStarts;
                break;
            default:
                break;
        }
    }
}
