using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// The campaign spawner, on the Spawner object: runs the levels in order from levelNumber. Each
/// level waits its initialWaveDelay, then spawns every entry of its enemyList (maxEnemies of it,
/// after that entry's delay, interSpawnDelays apart; ghosts at the ghost points, close spawns at
/// the point nearest the player, store keepers at a store start walking to a store end). A level
/// ends when all is spawned and, if it requires it, all are killed (or only completionPercent are
/// left alive when it waits for a percentage), or else after totalWaveTimeSecs; then the area
/// changes if the level says so. A death pauses the spawning until a revive restarts the level.
/// Endless mode shares its spawn points, area state and level banner.
/// </summary>
public class EnemySpawner : MonoBehaviour
{
	public static bool okToEngage = true;
	public static int currentLevelNumber;

	public List<SpawnLevel> levels = new List<SpawnLevel>();
	public int levelNumber = 1;
	public int worldToStartWith = 1;
	public bool finalLevel;
	public bool bLevelChanged = true;
	public int enemyNumbers;
	public List<Transform> enemyList = new List<Transform>();
	public Transform bossChest;

	public TileFadeOut levelChange;
	public LevelLabel levelLabel;
	public Transform spawnTester;

	public Transform[] spawners;
	public Transform[] forestSpawners;
	public Transform[] townSpawners;
	public Transform[] dungeonSpawners;
	public Transform[] throneSpawners;
	public Transform[] ghostSpawners;
	public Transform[] bossMinSpawners;
	public Transform[] safetySpawns;
	public Transform[] storeSpawnerStarts;
	public Transform[] storeSpawnerEnds;
	public Transform[] forestStoreStarts;
	public Transform[] forestStoreEnds;
	public Transform[] townStoreStarts;
	public Transform[] townStoreEnds;
	public Transform[] dungeonStoreStarts;
	public Transform[] dungeonStoreEnds;
	public Transform[] throneStoreStarts;
	public Transform[] throneStoreEnds;

	private int levelIndex;
	private bool waitingOnDeath;

	void OnEnable()
	{
		GameEvents.monsterKilled += HandleMonsterKilled;
		GameEvents.bossKillEvent += HandleBossKilled;
		GameEvents.levelChangeTo += HandleLevelChange;
		GameEvents.deathEvent += HandleDeathEvent;
		GameEvents.softRes += HandleSoftRes;
		GameEvents.gameReset += StopAndReset;
	}

	void OnDisable()
	{
		GameEvents.monsterKilled -= HandleMonsterKilled;
		GameEvents.bossKillEvent -= HandleBossKilled;
		GameEvents.levelChangeTo -= HandleLevelChange;
		GameEvents.deathEvent -= HandleDeathEvent;
		GameEvents.softRes -= HandleSoftRes;
		GameEvents.gameReset -= StopAndReset;
	}

	/// <summary>
	/// Starts the campaign at levelNumber (1 is the first of levels) in area worldToStartWith.
	/// </summary>
	public void StartSpawning()
	{
		levelIndex = Mathf.Max(levelNumber - 1, 0);
		SetArea(worldToStartWith - 1);
		okToEngage = true;
		Timing.RunCoroutine(RunLevels(), gameObject.GetInstanceID());
	}

	IEnumerator<float> RunLevels()
	{
		while (levelIndex < levels.Count)
		{
			SpawnLevel level = levels[levelIndex];
			currentLevelNumber = level.levelNumber;
			finalLevel = level.finalLevel;
			CheckForHighestLevelAward(true);
			levelLabel.UpdateLevel(level.levelNumber, level.isBossLevel, false, level.finalLevel);
			if (!string.IsNullOrEmpty(level.trapToEnable))
			{
				foreach (Transform trap in GameObject.FindGameObjectWithTag(level.trapToEnable).transform)
				{
					trap.gameObject.SetActive(true);
					trap.GetComponent<TrapTimeOut>().EnableTrap();
				}
			}
			yield return Timing.WaitForSeconds(level.initialWaveDelay);

			float levelStart = Time.time;
			List<CoroutineHandle> waves = new List<CoroutineHandle>();
			for (int i = 0; i < level.enemyList.Count; i++)
			{
				waves.Add(Timing.RunCoroutine(SpawnEntry(level, i), gameObject.GetInstanceID()));
			}
			foreach (CoroutineHandle wave in waves)
			{
				yield return Timing.WaitUntilDone(wave);
			}
			while (!LevelDone(level, levelStart))
			{
				yield return Timing.WaitForOneFrame;
			}

			if (level.changeLevelAfter)
			{
				bLevelChanged = false;
				levelChange.ChangeLevelTo(TileFadeOut.currentEnviron % 4 + 1);
				while (!bLevelChanged)
				{
					yield return Timing.WaitForOneFrame;
				}
			}
			levelIndex++;
		}
	}

	bool LevelDone(SpawnLevel level, float levelStart)
	{
		if (level.requireKillAll)
		{
			return enemyNumbers <= 0;
		}
		if (level.waitForPercent)
		{
			int spawned = 0;
			foreach (int n in level.maxEnemies)
			{
				spawned += n;
			}
			return enemyNumbers * 100 <= spawned * level.completionPercent;
		}
		return Time.time - levelStart >= level.totalWaveTimeSecs;
	}

	IEnumerator<float> SpawnEntry(SpawnLevel level, int i)
	{
		yield return Timing.WaitForSeconds(level.enemyDelayTimes[i]);
		for (int n = 0; n < level.maxEnemies[i]; n++)
		{
			if (level.isStoreGuy[i])
			{
				Transform store = PoolBoss.SpawnInPool(level.enemyList[i].transform, storeSpawnerStarts[Random.Range(0, storeSpawnerStarts.Length)].position, Quaternion.identity);
				store.GetComponent<TargetMod>().target = storeSpawnerEnds[Random.Range(0, storeSpawnerEnds.Length)];
			}
			else
			{
				Transform spawned = PoolBoss.SpawnInPool(level.enemyList[i].transform, PickSpawnPoint(level.isGhost[i], level.closeSpawns[i]), Quaternion.identity);
				enemyNumbers++;
				enemyList.Add(spawned);
			}
			yield return Timing.WaitForSeconds(level.interSpawnDelays[i]);
		}
	}

	Vector3 PickSpawnPoint(bool ghost, bool close)
	{
		Transform[] points = ghost ? ghostSpawners : spawners;
		if (!close)
		{
			return points[Random.Range(0, points.Length)].position;
		}
		Vector3 player = GameObject.FindGameObjectWithTag("Player").transform.position;
		Transform nearest = points[0];
		foreach (Transform p in points)
		{
			if (Vector2.Distance(p.position, player) < Vector2.Distance(nearest.position, player))
			{
				nearest = p;
			}
		}
		return nearest.position;
	}

	/// <summary>
	/// Keeps the highest level reached, of the campaign or of endless mode, for the menus.
	/// </summary>
	public void CheckForHighestLevelAward(bool campaign)
	{
		string key = campaign ? "HighestLevelCampaign" : "HighestLevelEndless";
		int level = campaign ? currentLevelNumber : GetComponent<EndlessSpawner>().levelNumber;
		if (level > SPrefs.GetInt(key))
		{
			SPrefs.SetInt(key, level);
		}
	}

	/// <summary>
	/// The death is final: the paused spawning is not resumed.
	/// </summary>
	public void StopPause()
	{
		Timing.KillCoroutines("EnemySpawnerPause");
	}

	void HandleDeathEvent()
	{
		if (!AppOptions.endless)
		{
			Timing.KillCoroutines(gameObject.GetInstanceID());
			waitingOnDeath = true;
			Timing.RunCoroutine(PauseSpawn(), gameObject.GetInstanceID(), "EnemySpawnerPause");
		}
	}

	IEnumerator<float> PauseSpawn()
	{
		while (waitingOnDeath)
		{
			yield return Timing.WaitForOneFrame;
		}
		Timing.RunCoroutine(RunLevels(), gameObject.GetInstanceID());
	}

	void HandleSoftRes()
	{
		if (!AppOptions.endless)
		{
			waitingOnDeath = false;
		}
	}

	void HandleMonsterKilled(int num, Transform monster)
	{
		if (!AppOptions.endless)
		{
			enemyNumbers--;
			enemyList.Remove(monster);
		}
	}

	void HandleBossKilled(int num, Vector3 pos, Transform boss)
	{
		if (!AppOptions.endless)
		{
			enemyNumbers--;
			enemyList.Remove(boss);
		}
	}

	/// <summary>
	/// Area ids 0 to 3 (forest, town, dungeon, throne) pick their spawn and store points. The area
	/// change is then done.
	/// </summary>
	void HandleLevelChange(int id)
	{
		SetArea(id);
		bLevelChanged = true;
	}

	void SetArea(int id)
	{
		switch (id)
		{
		case 0:
			spawners = forestSpawners;
			storeSpawnerStarts = forestStoreStarts;
			storeSpawnerEnds = forestStoreEnds;
			break;
		case 1:
			spawners = townSpawners;
			storeSpawnerStarts = townStoreStarts;
			storeSpawnerEnds = townStoreEnds;
			break;
		case 2:
			spawners = dungeonSpawners;
			storeSpawnerStarts = dungeonStoreStarts;
			storeSpawnerEnds = dungeonStoreEnds;
			break;
		case 3:
			spawners = throneSpawners;
			storeSpawnerStarts = throneStoreStarts;
			storeSpawnerEnds = throneStoreEnds;
			break;
		}
	}

	void StopAndReset()
	{
		Timing.KillCoroutines(gameObject.GetInstanceID());
		waitingOnDeath = false;
		enemyNumbers = 0;
		enemyList.Clear();
		finalLevel = false;
		bLevelChanged = true;
		okToEngage = true;
	}
}
