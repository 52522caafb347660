// Stand-in for Ixlalio's SceneNavigator and GameEventResponse: the game only names the namespaces.
namespace Ixlalio.SceneNavigator
{
    internal static class Module { }
}

namespace Ixlalio.GameEventResponse
{
    internal static class Module { }
}
