/// <summary>
/// The ranged knight's states as they report themselves (stateID); the same numbers as
/// KnightRangedStateID.
/// </summary>
public enum AIStateID
{
    PATROL_STATE = 1,
    ATTACK_STATE = 2,
    DIE_STATE = 5,
    GOT_HIT_STATE = 6,
    ESCAPE_STATE = 8
}
