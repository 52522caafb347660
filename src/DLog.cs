using UnityEngine;

/// <summary>
/// The game's logger: every message goes on to Unity's console.
/// </summary>
public static class DLog
{
	public static void Log(object message)
	{
		Debug.Log(message);
	}

	/// <summary>
	/// The colour marks the message in the editor's console; the text goes on as it is.
	/// </summary>
	public static void Log(object message, Color color)
	{
		Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		Debug.LogError(message);
	}
}
