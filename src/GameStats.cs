using UnityEngine;

/// <summary>
/// The run's clock: timer counts the seconds played while timeStarted; each PauseTimer event
/// stops or restarts it, and a game reset clears it.
/// </summary>
public class GameStats : MonoBehaviour
{
	public float timer;
	public bool timeStarted;

	void OnEnable()
	{
		GameEvents.pauseTimer += PauseTimer;
		GameEvents.gameReset += ResetTimer;
	}

	void OnDisable()
	{
		GameEvents.pauseTimer -= PauseTimer;
		GameEvents.gameReset -= ResetTimer;
	}

	void Update()
	{
		if (timeStarted)
		{
			timer += Time.deltaTime;
		}
	}

	/// <summary>
	/// Sets the clock to the given seconds and starts it.
	/// </summary>
	public void LoadTimerAndStart(float seconds)
	{
		timer = seconds;
		timeStarted = true;
	}

	void PauseTimer()
	{
		timeStarted = !timeStarted;
	}

	void ResetTimer()
	{
		timer = 0f;
		timeStarted = false;
	}
}
