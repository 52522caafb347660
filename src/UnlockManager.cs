using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The quest unlocks. The quest at each index of questArray earns the reward saved under the key at
/// the same index of rewardStorageKeys; localUnlocks holds them, loaded from the saved keys. The
/// quest window shows the open quests when a game starts and, at the player's death, the quests
/// completed against the QuestCompletionListener's progress; its Click (Dismiss) takes it away.
/// The unlock panels of the ability and mode menus take their labels from here, a skip costing
/// skipPrices by the quest's level.
/// </summary>
public class UnlockManager : MonoBehaviour
{
	public Quest[] questArray = new Quest[0];
	public string[] rewardStorageKeys = new string[0];
	public int[] skipPrices = new int[0];
	public StoreScript store;
	public AbilityMenu abilityMenu;
	public QuestCompletionListener qcl;
	public dfSprite questStartBackground;
	public dfLabel[] questLabels = new dfLabel[0];
	public dfLabel tapToDismissLabel;
	public dfLabel unlockLabel1;
	public dfLabel unlockLabel2;
	public dfLabel returnLabel;
	public dfSprite abilityRewardSection;
	public dfSprite abilityBuySection;
	public bool[] localUnlocks;
	public bool advancedMode;
	public bool buyingEndlessMode;
	/// <summary>
	/// Set by the coin doubler's offer when it closes after the results.
	/// </summary>
	public bool fromCDS;
	bool resultsUp;
	int runScore;

	void Awake()
	{
		localUnlocks = new bool[rewardStorageKeys.Length];
		for (int i = 0; i < rewardStorageKeys.Length; i++)
		{
			localUnlocks[i] = SPrefs.GetInt(rewardStorageKeys[i]) == 1;
		}
	}

	void OnEnable()
	{
		GameEvents.scoreChanged += HandleScore;
		GameEvents.gameReset += HandleGameReset;
	}

	void OnDisable()
	{
		GameEvents.scoreChanged -= HandleScore;
		GameEvents.gameReset -= HandleGameReset;
	}

	void HandleScore(int points)
	{
		runScore += points;
	}

	void HandleGameReset()
	{
		runScore = 0;
	}

	public int GetQuestIndex(string rewardKey)
	{
		return Array.IndexOf(rewardStorageKeys, rewardKey);
	}

	/// <summary>
	/// The quests whose rewards are still locked, at the start of a game.
	/// </summary>
	public void BringInStartUnlocks()
	{
		resultsUp = false;
		List<int> open = new List<int>();
		for (int i = 0; i < questArray.Length; i++)
		{
			if (!localUnlocks[i])
				open.Add(i);
		}
		ShowWindow(open);
	}

	/// <summary>
	/// At the player's death: each open quest whose goal is reached unlocks its reward, for good,
	/// and the window lists them until it is dismissed.
	/// </summary>
	public void BringInResults()
	{
		List<int> done = new List<int>();
		for (int i = 0; i < questArray.Length; i++)
		{
			if (!localUnlocks[i] && GoalReached(questArray[i]))
			{
				localUnlocks[i] = true;
				SPrefs.SetInt(rewardStorageKeys[i], 1);
				done.Add(i);
			}
		}
		resultsUp = true;
		ShowWindow(done);
		tapToDismissLabel.Opacity = 1f;
		tapToDismissLabel.IsVisible = true;
	}

	bool GoalReached(Quest quest)
	{
		switch (quest.type)
		{
			case questType.kill:
				return qcl.bossSlimeNum >= quest.killGoal;
			case questType.item:
				return qcl.itemsUsed[quest.itemIndex] >= quest.itemGoal;
			case questType.score:
				return runScore >= quest.scoreGoal;
			default:
				return EnemySpawner.currentLevelNumber >= quest.levelGoal;
		}
	}

	void ShowWindow(List<int> quests)
	{
		Dictionary<int, string> text = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		for (int i = 0; i < questLabels.Length; i++)
		{
			string line = null;
			if (i < quests.Count)
				text.TryGetValue(questArray[quests[i]].stringID, out line);
			questLabels[i].Text = line;
			questLabels[i].IsVisible = i < quests.Count;
		}
		questStartBackground.IsVisible = true;
		questStartBackground.IsInteractive = true;
	}

	/// <summary>
	/// The window's Click. At the start the ability menu's presentation moves on and takes the
	/// window out; after the results the coin doubler may be offered first.
	/// </summary>
	public void Dismiss()
	{
		if (!questStartBackground.IsInteractive)
			return;
		if (!resultsUp)
		{
			abilityMenu.skipQuestPresentation = true;
		}
		else if (abilityMenu.cds.OfferSingleDoubler())
		{
			resultsUp = false;
			HideWindow();
			abilityMenu.cds.OfferIn();
		}
		else
		{
			StartUnlocksOut();
		}
	}

	void HideWindow()
	{
		questStartBackground.IsVisible = false;
		questStartBackground.IsInteractive = false;
		tapToDismissLabel.IsVisible = false;
	}

	/// <summary>
	/// The window goes out; when it held the results (or the offer after them closed), the player's
	/// death goes on to the score.
	/// </summary>
	public void StartUnlocksOut()
	{
		HideWindow();
		if (resultsUp || fromCDS)
		{
			resultsUp = false;
			fromCDS = false;
			GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerHealth>().questResultsOver = true;
		}
	}

	/// <summary>
	/// The mode unlock panel: the quest that unlocks advanced (or endless) mode and its skip price.
	/// </summary>
	public void LoadModeUnlockLabels(bool advanced)
	{
		Quest quest = questArray[GetQuestIndex(advanced ? "AdvancedUnlock" : "EndlessUnlock")];
		string line;
		GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog.TryGetValue(quest.stringID, out line);
		unlockLabel1.Text = line;
		unlockLabel2.Text = skipPrices[quest.questLevel].ToString();
	}

	/// <summary>
	/// Puts the unlock panel back to its buy section for its next opening.
	/// </summary>
	public void ResetUnlockWindow()
	{
		abilityRewardSection.IsVisible = false;
		abilityBuySection.IsVisible = true;
		abilityBuySection.Opacity = 1f;
	}

	/// <summary>
	/// Owned premium brings the teleport ability with it, kept as its unlock.
	/// </summary>
	public void RewardPremium()
	{
		if (!DKUnityIAP.hasPremium)
			return;
		int i = GetQuestIndex("TeleUnlock");
		localUnlocks[i] = true;
		SPrefs.SetInt(rewardStorageKeys[i], 1);
		abilityBuySection.IsVisible = false;
		abilityRewardSection.IsVisible = true;
	}
}
