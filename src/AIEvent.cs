/// <summary>
/// Keys of the wizard's event table: the events AttackableMod reports to AILogic.
/// </summary>
public enum AIEvent
{
    GotHit = AILogic.AIComponentState.Hit
}
