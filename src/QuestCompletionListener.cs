using UnityEngine;

/// <summary>
/// Collects what the quests check: the flags of quests completed in play, the boss slimes beaten,
/// and how many of each item have been used (by item index).
/// </summary>
public class QuestCompletionListener : MonoBehaviour
{
	public bool mayhemQuestDone;
	public bool invulnQuestDone;
	public bool lowHealthQuestDone;
	public bool healthPotionUsed;
	public bool comboQuestCampaignDone;
	public bool comboQuestEndlessDone;
	public int bossSlimeNum;
	public int[] itemsUsed = new int[6];

	public void TrackItemCount(int itemIndex)
	{
		itemsUsed[itemIndex]++;
	}
}
