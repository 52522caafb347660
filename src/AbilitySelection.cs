/// <summary>
/// The locked special ability whose unlock panel the ability menu has open.
/// </summary>
public enum AbilitySelection
{
	Block,
	Shot,
	Dash,
	Bomb,
	Teleport
}
