/// <summary>
/// The ranged knight's state ids, the keys of its state table; the knight's own states answer the
/// same numbers, and the transition criteria that use plain numbers mean these.
/// </summary>
public static class KnightRangedStateID
{
    public const int PATROL = 1;
    public const int ATTACK = 2;
    public const int PURSUE = 3;
    public const int SEARCH = 4;
    public const int DEAD = 5;
    public const int GOTHIT = 6;
    public const int ESCAPE = 8;
}
