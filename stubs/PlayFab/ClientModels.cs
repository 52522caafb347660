// Stand-in for the PlayFab backend's client models: the game only names the namespace; nothing is sent.
namespace PlayFab.ClientModels
{
    internal static class Module { }
}
