// Stand-in for Unity's runtime services: Input and Screen (fields the host sets), PlayerPrefs (an in-memory store), Debug (the console), Application, Resources, and the Inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 acceleration { get; set; }
        public static int touchCount { get; set; }
        public static string[] joystickNames { get; set; } = new string[0];
        /// <summary>Keys pressed this frame, as the host delivers them.</summary>
        public static HashSet<string> keysDown { get; } = new HashSet<string>();
        public static string[] GetJoystickNames() => joystickNames;
        public static bool GetKeyDown(string key) => keysDown.Contains(key);
        internal static void Reset()
        {
            acceleration = Vector3.zero; touchCount = 0;
            joystickNames = new string[0]; keysDown.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> store = new Dictionary<string, object>();
        public static void SetInt(string key, int value) => store[key] = value;
        public static void SetFloat(string key, float value) => store[key] = value;
        public static void SetString(string key, string value) => store[key] = value;
        public static int GetInt(string key, int def = 0) => store.TryGetValue(key, out var v) && v is int i ? i : def;
        public static float GetFloat(string key, float def = 0f) => store.TryGetValue(key, out var v) && v is float f ? f : def;
        public static string GetString(string key, string def = "") => store.TryGetValue(key, out var v) && v is string s ? s : def;
        public static bool HasKey(string key) => store.ContainsKey(key);
        public static void DeleteKey(string key) => store.Remove(key);
        public static void DeleteAll() => store.Clear();
        public static void Save() { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        internal static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
    }

    public static class Application
    {
        public static string identifier { get; set; } = "com.example.game";
        /// <summary>The last address the game asked to open; nothing is opened.</summary>
        public static string openedURL { get; private set; }
        public static void OpenURL(string url) => openedURL = url;
    }

    /// <summary>Loads from the game's own Resources folder (text files load as TextAsset) and from what the host registered for a path.</summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object[]> registered = new Dictionary<string, Object[]>();
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static void Register(string path, params Object[] assets) => registered[path] = assets;

        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (registered.TryGetValue(path, out var r)) return r.OfType<T>().ToArray();
            var file = FindText(path);
            return file != null && typeof(T).IsAssignableFrom(typeof(TextAsset)) ? new[] { (T)(Object)file } : new T[0];
        }

        public static T Load<T>(string path) where T : Object => LoadAll<T>(path).FirstOrDefault();
        public static Object Load(string path) => Load<Object>(path);

        static TextAsset FindText(string path)
        {
            var dir = Path.GetDirectoryName(Path.Combine(folder, path));
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public enum TextAlignment { Left, Center, Right }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
}

namespace UnityEngine.UI
{
    /// <summary>Unity's UI module: the game names the namespace only.</summary>
    internal static class Module { }
}

namespace UnityEngine.Analytics
{
    /// <summary>Stand-in for Unity Analytics: nothing leaves the machine.</summary>
    public static class Analytics
    {
        public static int CustomEvent(string name, IDictionary<string, object> data = null) => 0;
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>Stand-in for Unity IAP's key-data unscrambler: it decodes nothing and hands the data back as it came.</summary>
    public static class Obfuscator
    {
        public static byte[] DeObfuscate(byte[] data, int[] order, int key) => data;
    }
}
