using System.Collections.Generic;
using UnityEngine;
using MEC;

/// <summary>
/// The special ability button. AbilityToggle runs the cooldown after a use: the button dims while
/// PlayerControl's abilityEnableTimer counts down, then the special is available again.
/// ChangeDisplay shows the icon of the chosen ability (abilityIcons by AppOptions.playerSpecial).
/// </summary>
public class SpecialAbilityUI : MonoBehaviour
{
	public PlayerControl pc;
	public dfSprite abilityButton;
	public string[] abilityIcons;
	public float cooldownOpacity = 0.4f;

	public void AbilityToggle()
	{
		Timing.KillCoroutines(GetInstanceID());
		Timing.RunCoroutine(Cooldown(), GetInstanceID());
	}

	IEnumerator<float> Cooldown()
	{
		abilityButton.Opacity = cooldownOpacity;
		while (pc.abilityEnableTimer > 0f)
		{
			pc.abilityEnableTimer -= Time.deltaTime;
			yield return Timing.WaitForOneFrame;
		}
		pc.abilityEnableTimer = 0f;
		pc.specialAvailable = true;
		abilityButton.Opacity = 1f;
	}

	public void ChangeDisplay()
	{
		if (AppOptions.playerSpecial < abilityIcons.Length)
		{
			abilityButton.SpriteName = abilityIcons[AppOptions.playerSpecial];
		}
	}
}
