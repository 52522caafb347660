using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Dict object's text lines by number, for the language in AppOptions. The lines ship in
/// Resources/Dialog/&lt;language&gt;.txt, a number and its text on each line, and are loaded again
/// when the language changes.
/// </summary>
public class DialogContainer : MonoBehaviour {

	private Dictionary<int, string> lines;
	private gameLanguage loadedLanguage;

	public Dictionary<int, string> dialog {
		get {
			if (lines == null || loadedLanguage != AppOptions.gLanguage)
				Load();
			return lines;
		}
	}

	void Load () {
		loadedLanguage = AppOptions.gLanguage;
		lines = new Dictionary<int, string>();
		TextAsset file = Resources.Load<TextAsset>("Dialog/" + loadedLanguage);
		if (file == null)
			return;
		foreach (string line in file.text.Split('\n')) {
			string[] parts = line.TrimEnd('\r').Split(new[] { '\t' }, 2);
			int key;
			if (parts.Length == 2 && int.TryParse(parts[0], out key))
				lines[key] = parts[1];
		}
	}
}
