using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Shows one of the four areas (1 forest, 2 town, 3 dungeon, 4 throne room) and plays its music.
/// Each area's root holds its tiles and its GameField.
/// </summary>
public class TileFadeOut : MonoBehaviour {

	public static int currentEnviron;
	public GameObject[] environments;
	public string[] environPlaylists;

	/// <summary>
	/// Switches to the area at once, without a fade.
	/// </summary>
	public void ResetLevel (int environ) {
		currentEnviron = environ;
		for (int i = 0; i < environments.Length; i++)
			environments[i].SetActive(i == environ - 1);
		ResetMusic();
	}

	public void ResetMusic () {
		if (currentEnviron >= 1 && currentEnviron <= environPlaylists.Length)
			MasterAudio.StartPlaylist(environPlaylists[currentEnviron - 1]);
	}
}
