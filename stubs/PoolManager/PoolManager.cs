// Stand-in for Path-o-logical Games' PoolManager: the game only names its namespace (its pooling goes through PoolBoss), so no pool is written.
namespace PathologicalGames
{
    internal static class Module { }
}
