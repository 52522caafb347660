/*
 * Adds coins to the total saved under the dk_coins key, tells the UI through GameEvents, and
 * tallies this session's earnings in static counters that Start resets to zero.
 */
using UnityEngine;

public class PlayerStats : MonoBehaviour {

    public static int sessionGold = 0;
    public static int spentSessionGold = 0;

    public GameEvents events;

	void Start () {
        sessionGold = 0;
        spentSessionGold = 0;
	}

    public void AddCoins(int value) {
        // Get current coins
        int curCoins = SPrefs.GetInt("dk_coins");

        // Set new total
        SPrefs.SetInt("dk_coins", curCoins + value);

        //Update UI
        events.CurrencyChangedNoUpdate();

        sessionGold += value;
    }

}
