// Stand-in for the Amplitude analytics SDK: the game only names its namespace; nothing is sent.
namespace AmplitudeSDK
{
    internal static class Module { }
}
