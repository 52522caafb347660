/*
 * Stores one wave's spawn settings as a Unity ScriptableObject asset: flags, timings and per-enemy
 * lists, with no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnLevel : ScriptableObject
{
	public string objName = "Level 1 Wave";
	public int levelNumber;
	public bool requireKillAll;
	public bool storeSpawn;
	public bool firstStore;
	public bool trapsStore;
	public bool changeLevelAfter;
	public bool waitForPercent;
	public bool swarmLevel;
	public bool skipLevelPause;
	public bool spawnNearBoss;
	public bool finalLevel;
	public bool repeatLevel;
	public bool midDistanceSpawn;
	public bool isBossLevel;
	public int initialWaveDelay;
	public string trapToEnable;
	/// <summary>
	/// Field initialisers such as this 60 and the 50 below apply to newly created assets; values
	/// saved in an existing asset replace them.
	/// </summary>
	public int totalWaveTimeSecs = 60;
	public int closeSpawnPercent = 50;
	public int completionPercent;
	public int levelKey;
	/// <summary>
	/// Nothing in this class checks that these lists have matching lengths.
	/// </summary>
	public List<GameObject> enemyList;
	public List<float> enemyDelayTimes;
	public List<int> maxEnemies;
	public List<float> interSpawnDelays;
	public List<int> endMonsterAfter;
	public List<bool> closeSpawns;
	public List<bool> isGhost;
	public List<bool> isStoreGuy;
}
