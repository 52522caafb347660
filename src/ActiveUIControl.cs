using UnityEngine;

/// <summary>
/// Switches the big UI panels on and off: the main menu panel and the score panel.
/// </summary>
public class ActiveUIControl : MonoBehaviour
{
	public GameObject mainPanel;
	public GameObject scorePanel;

	public void OnMainDisable()
	{
		mainPanel.SetActive(false);
	}

	public void OnScoreEnable()
	{
		scorePanel.SetActive(true);
	}
}
