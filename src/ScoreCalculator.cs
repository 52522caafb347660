using UnityEngine;

/// <summary>
/// The game's score, counted from the kills, and the end-of-game score screen on the Scripts object.
/// </summary>
public class ScoreCalculator : MonoBehaviour {

	/// <summary>
	/// The score screen's final buttons (play again, menu, share); each one's Click is FinalButtonHit.
	/// </summary>
	public dfButton[] finalButtons;

	/// <summary>
	/// Points for a kill, by the monster id the kill reports (1 slime, 2 bike, 5 knight, 6 ranged
	/// knight, 7 wizard).
	/// </summary>
	public int[] monsterPoints = { 0, 10, 20, 0, 0, 50, 60, 70 };
	public int score;
	public dfLabel finalScoreLabel;

	void OnEnable () {
		GameEvents.monsterScore += HandleMonsterScore;
		GameEvents.gameReset += HandleGameReset;
	}

	void OnDisable () {
		GameEvents.monsterScore -= HandleMonsterScore;
		GameEvents.gameReset -= HandleGameReset;
	}

	void HandleMonsterScore (int id, Vector3 pos) {
		int points = id < monsterPoints.Length ? monsterPoints[id] : 0;
		score += points;
		GetComponent<GameEvents>().ScoreChanged(points);
	}

	/// <summary>
	/// The score starts again from 0 and the score screen goes.
	/// </summary>
	void HandleGameReset () {
		score = 0;
		HandleResurrection();
	}

	/// <summary>
	/// The game is over: the final score is shown and kept when it beats the best, and the final
	/// buttons come up.
	/// </summary>
	public void CalcScores () {
		finalScoreLabel.Text = score.ToString();
		finalScoreLabel.IsVisible = true;
		if (score > SPrefs.GetInt("HighScore"))
			SPrefs.SetInt("HighScore", score);
		FinalButtonPos();
	}

	/// <summary>
	/// A revive goes on with the same game and score; the score screen stays away.
	/// </summary>
	public void HandleResurrection () {
		finalScoreLabel.IsVisible = false;
		foreach (dfButton button in finalButtons)
			button.IsVisible = false;
	}

	/// <summary>
	/// A final button leads back: the game is reset, and the reset brings the main menu back for the
	/// next game.
	/// </summary>
	public void FinalButtonHit () {
		GetComponent<GameEvents>().GameReset();
	}

	public void FinalButtonPos () {
		foreach (dfButton button in finalButtons) {
			button.IsVisible = true;
			button.IsInteractive = true;
		}
	}
}
