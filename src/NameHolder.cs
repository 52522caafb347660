using UnityEngine;

/// <summary>
/// An enemy's name for the death report: the Dict line nameKey, in the current language.
/// </summary>
public class NameHolder : MonoBehaviour
{
	public int nameKey;
	public string retrievedName;

	void OnEnable()
	{
		GameEvents.changedLanguage += GetName;
		GetName();
	}

	void OnDisable()
	{
		GameEvents.changedLanguage -= GetName;
	}

	void GetName()
	{
		GameObject dict = GameObject.FindGameObjectWithTag("Dict");
		if (dict != null)
		{
			dict.GetComponent<DialogContainer>().dialog.TryGetValue(nameKey, out retrievedName);
		}
	}
}
