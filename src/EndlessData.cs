using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Endless mode's data asset: the enemy unlocked first, the full enemy list in unlock order with
/// the per-level and total caps for each, the bosses, the store keeper, and each area's trap groups
/// (by the tag of their parent object).
/// </summary>
public class EndlessData : ScriptableObject
{
	public GameObject enemyLvl0;
	public List<GameObject> fullEnemyList = new List<GameObject>();
	public int[] maxEnemies;
	public int[] totalEnemies;
	public List<GameObject> bossList = new List<GameObject>();
	public GameObject storeNPC;
	public List<string> forestTraps = new List<string>();
	public List<string> townTraps = new List<string>();
	public List<string> dungeonTraps = new List<string>();
	public List<string> throneTraps = new List<string>();
}
