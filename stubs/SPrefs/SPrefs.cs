// Replacement for the SPrefs secure key-value store: the same calls over the PlayerPrefs stand-in, stored in the clear.
using UnityEngine;

public static class SPrefs
{
    public static int GetInt(string key, int def = 0) => PlayerPrefs.GetInt(key, def);
    public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);
    public static float GetFloat(string key, float def = 0f) => PlayerPrefs.GetFloat(key, def);
    public static void SetFloat(string key, float value) => PlayerPrefs.SetFloat(key, value);
    public static string GetString(string key, string def = "") => PlayerPrefs.GetString(key, def);
    public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);
    public static bool GetBool(string key, bool def = false) => PlayerPrefs.GetInt(key, def ? 1 : 0) != 0;
    public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);
    public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
    public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);
    public static void Save() => PlayerPrefs.Save();
}
