/*
 * Makes the panel fill the GUI manager's screen size, once, in Awake.
 */
using UnityEngine;

public class TopLevelUIPanel : MonoBehaviour {

	public dfGUIManager 	manager;
	public dfPanel 			thisPanel;

	void Awake () {
		thisPanel.Size = manager.GetScreenSize ();
	}
}
