/*
 * Inspector-set data for a gold reward: an amount, a name key and a sprite name that defaults to
 * "coins".
 */
using UnityEngine;

public class GoldRewardAmount : MonoBehaviour {

	public int amount;
	public int nameKey;
	public string spriteName = "coins";
}
