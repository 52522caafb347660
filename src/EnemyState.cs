/// <summary>
/// Enemy state ids, keys of the wizard's state table and the ids some ranged knight states report;
/// numbered as the knights number theirs. Teleporting is 7, the state AttackableMod sends an enemy
/// to after a stun when it does not revert.
/// </summary>
public enum EnemyState
{
    Attacking = 2,
    Pursuing = 3,
    Searching = 4,
    Dead = 5,
    GotHit = 6,
    Teleporting = 7
}
