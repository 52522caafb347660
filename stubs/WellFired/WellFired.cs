// Stand-in for WellFired's tools: the game only names the namespace.
namespace WellFired
{
    internal static class Module { }
}
