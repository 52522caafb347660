using UnityEngine;

/// <summary>
/// The end-of-game score screen on the Scripts object.
/// </summary>
public class ScoreCalculator : MonoBehaviour {

	/// <summary>
	/// The score screen's final buttons (play again, menu, share).
	/// </summary>
	public dfButton[] finalButtons;

	public void FinalButtonPos () {
		foreach (dfButton button in finalButtons) {
			button.IsVisible = true;
			button.IsInteractive = true;
		}
	}
}
