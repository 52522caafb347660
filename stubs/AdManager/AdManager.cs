// Stand-in for the ads wrapper AdManager: an incentivized ad is never available and showing one does nothing.
using UnityEngine;

public class AdManager : MonoBehaviour
{
    public static bool incAdAvailable => false;
    /// <summary>Set by the coin doubler before it asks for its ad.</summary>
    public bool cdsAd;

    public void ShowIncentivizedAd() { }
}
