/*
 * Stores game values in SPrefs under keys prefixed with "game.", so "coins" becomes "game.coins".
 * Typed getters and setters go through strings: numbers and bools are written with
 * Convert.ToString and read back with Convert. A missing or empty stored value yields the given
 * default.
 */
using UnityEngine;
/// <summary>
/// Game storage is wrapper on key value storage.
/// </summary>
public static class GameStorage
{
	private const string GAME_KEY_PREFIX = "game.";
	
	public static string GetValue (string key, string def = "")
	{
		var value = SPrefs.GetString(GenerateDBKey(key));
		// Null and empty both fall back to the default, so an empty string can't be read back as a
		// stored value.
		if (string.IsNullOrEmpty (value)) {
			value = def;
		}
		return value;
	}
	
	public static int GetValue(string key, int def = 0)
	{
		// Stored text that isn't a valid number makes Convert.ToInt32 throw.
		return System.Convert.ToInt32 (GetValue (key, System.Convert.ToString (def)));
	}
	
	public static float GetValue(string key, float def = 0)
	{
		return (float)System.Convert.ToDouble (GetValue (key, System.Convert.ToString (def)));
	}
	
	public static bool GetValue (string key, bool def = false)
	{
		return System.Convert.ToBoolean (GetValue (key, System.Convert.ToString (def)));
	}
	
	public static void SetValue (string key, string val)
	{
		SPrefs.SetString(GenerateDBKey(key), val);
	}
	
	public static void SetValue (string key, int val)
	{
		SetValue (key, System.Convert.ToString (val));
	}
	
	public static void SetValue (string key, float val)
	{
		SetValue (key, System.Convert.ToString (val));
	}
	
	public static void SetValue (string key, bool val)
	{
		SetValue (key, System.Convert.ToString (val));
	}
	
	public static void DeleteKeyValue (string key)
	{
		SPrefs.DeleteKey(GenerateDBKey(key));
	}
	
	private static string GenerateDBKey (string key)
	{
		return string.Format("{0}{1}", GAME_KEY_PREFIX, key);
	}
}
