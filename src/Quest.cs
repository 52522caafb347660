/*
 * Holds one quest's settings as a serialized component with no behaviour: IDs, reward and level
 * fields, a random-quest variant, a lock with its unlock time, and goal counts for kill, item,
 * score and level quests.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Quest : MonoBehaviour {

    // Default is the Kill quest
    public string questName;
    public int questID;
    public int stringID;
    public int rewardKey;
    public int questLevel;

    public questType type;
    public int rewardStrType;
    public int rewardCategory;
    public int goalNumberForRandom;

    public bool isRandom;
    public string randString;
    public int randomRewardKey;
    public int questIndex;

    public bool locked = false;
    public DateTime unlockDT;

    // Kill Goals
    public int killGoal;
    public int killIndex;

    // Item Goals
    public int itemGoal;
    public int itemIndex;

    // Score Goal
    public int scoreGoal;

    // Level Goal
    public int levelGoal;
}
