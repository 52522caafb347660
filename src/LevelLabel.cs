using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// The level banner: UpdateLevel shows the new level number (as an endless round in endless mode; the boss or final-level line instead
/// when those flags are set) for showTime seconds, with the GameplayManager's levelLabelUp set
/// meanwhile so other notices keep clear of it.
/// </summary>
public class LevelLabel : MonoBehaviour
{
	public dfLabel label;
	public float showTime = 2f;
	public int levelTextKey;
	public int endlessTextKey;
	public int bossTextKey;
	public int finalTextKey;

	public void UpdateLevel(int level, bool bossLevel, bool endless, bool finalLevel)
	{
		string text;
		Dictionary<int, string> lines = GameObject.FindGameObjectWithTag("Dict").GetComponent<DialogContainer>().dialog;
		if (finalLevel)
		{
			lines.TryGetValue(finalTextKey, out text);
		}
		else if (bossLevel)
		{
			lines.TryGetValue(bossTextKey, out text);
		}
		else
		{
			lines.TryGetValue(endless ? endlessTextKey : levelTextKey, out text);
			text = text + " " + level;
		}
		label.Text = text;
		Timing.KillCoroutines(GetInstanceID());
		Timing.RunCoroutine(Show(), GetInstanceID());
	}

	IEnumerator<float> Show()
	{
		GameplayManager gm = GameObject.FindGameObjectWithTag("Scripts2").GetComponent<GameplayManager>();
		gm.levelLabelUp = true;
		label.IsVisible = true;
		yield return Timing.WaitForSeconds(showTime);
		label.IsVisible = false;
		gm.levelLabelUp = false;
	}
}
