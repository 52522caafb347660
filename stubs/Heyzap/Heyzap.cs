// Stand-in for the Heyzap ads SDK: nothing is fetched or shown; an ad is never available.
namespace Heyzap
{
    public static class HZInterstitialAd
    {
        public static void Fetch() { }
    }

    public static class HZIncentivizedAd
    {
        public static void Fetch() { }
    }
}
