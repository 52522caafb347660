// Stand-in for the DKUnityIAP billing wrapper: nothing is bought; it answers unpaid until a test (or the game's own purchase handler) sets a flag.
using UnityEngine;

public static class DKUnityIAP
{
    static DKUnityIAP() { StandIn.Cleared += () => { hasPremium = false; hasCoinDoubler = false; }; }

    /// <summary>False (unpaid) unless a test sets it; StandIn.Clear sets it back.</summary>
    public static bool hasPremium;
    /// <summary>False (unpaid) unless set (by a test, or the game's CoinDoublerScript.Purchased); StandIn.Clear sets it back.</summary>
    public static bool hasCoinDoubler;
}
