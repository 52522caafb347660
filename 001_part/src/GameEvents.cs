using UnityEngine;

/// <summary>
/// The game's event hub: components subscribe to the static events, and call the methods here to
/// raise them.
/// </summary>
public class GameEvents : MonoBehaviour
{
	public delegate void GameAction();
	

	public static event GameAction gameReset;
	public static event GameAction currencyChangedNoUpdate;

	/// <summary>
	/// The coin total changed; no gold notice is shown for it.
	/// </summary>
	public void CurrencyChangedNoUpdate()
	{
		if (currencyChangedNoUpdate != null)
			currencyChangedNoUpdate();
	}
}
