using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using MEC;

/// <summary>
/// Shows one of the four areas (1 forest, 2 town, 3 dungeon, 4 throne room) and plays its music.
/// Each area's root holds its tiles and its GameField.
/// </summary>
public class TileFadeOut : MonoBehaviour {

	public static int currentEnviron;
	public GameObject[] environments;
	public string[] environPlaylists;
	public float fadeTime = 1f;

	/// <summary>
	/// Switches to the area at once, without a fade.
	/// </summary>
	public void ResetLevel (int environ) {
		currentEnviron = environ;
		for (int i = 0; i < environments.Length; i++)
			environments[i].SetActive(i == environ - 1);
		ResetMusic();
	}

	/// <summary>
	/// After fadeTime of fading out, switches to the area and reports the change with
	/// LevelChangeTo(environ - 1), area ids counting from 0 there.
	/// </summary>
	public void ChangeLevelTo (int environ) {
		Timing.RunCoroutine(ChangingLevel(environ), gameObject.GetInstanceID());
	}

	IEnumerator<float> ChangingLevel (int environ) {
		yield return Timing.WaitForSeconds(fadeTime);
		ResetLevel(environ);
		GetComponent<GameEvents>().LevelChangeTo(environ - 1);
	}

	public void ResetMusic () {
		if (currentEnviron >= 1 && currentEnviron <= environPlaylists.Length)
			MasterAudio.StartPlaylist(environPlaylists[currentEnviron - 1]);
	}
}
