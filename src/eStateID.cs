/// <summary>
/// Keys of the knights' event tables: the events AttackableMod reports to AILogic.
/// </summary>
public static class eStateID
{
    public const int GOTHIT = (int)AILogic.AIComponentState.Hit;
}
