// Stand-in for Unity's application-level services (not Unity's code): Resources loaded from the
// Resources folder copied beside the build (a ScriptableObject is a JSON file, a TextAsset the file
// itself, missing art a blank placeholder), PlayerPrefs and persistentDataPath on disk beside the build,
// Application, Debug (to the console), Screen and Input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        public static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (cache.TryGetValue((path, type), out Object cached) && cached) return cached;
            Object result = Read(path, type);
            if (result != null)
            {
                result.name = Path.GetFileName(path);
                result.resourcePath = path;
                cache[(path, type)] = result;
            }
            return result;
        }

        private static Object Read(string path, Type type)
        {
            string json = Path.Combine(Root, path + ".json");
            if (typeof(ScriptableObject).IsAssignableFrom(type) || (type == typeof(Object) && File.Exists(json)))
            {
                if (!File.Exists(json)) return null;
                string text = File.ReadAllText(json);
                Type concrete = type;
                using (JsonDocument doc = JsonDocument.Parse(text))
                    if (doc.RootElement.TryGetProperty("$type", out JsonElement t))
                        concrete = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(t.GetString())).FirstOrDefault(x => x != null) ?? type;
                if (concrete.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(concrete)) return null;
                ScriptableObject so = ScriptableObject.CreateInstance(concrete);
                JsonUtility.FromJsonOverwrite(text, so);
                return so;
            }
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault(f => !f.EndsWith(".json"))
                : null;
            if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
                return file == null ? null : new TextAsset(File.ReadAllBytes(file));
            // Prefabs (a GameObject or a component) always load as null here, and any other type
            // not found on disk gives a blank instance, while Unity loads prefabs and gives null
            // for a missing asset.
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            // Art (sprites, clips, materials...) is not shipped: a blank placeholder stands in.
            return (Object)Activator.CreateInstance(type, true);
        }

        internal static void UnloadAll() => cache.Clear();
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] bytes) => data = bytes;

        public byte[] bytes => data;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        /// <summary>
        /// Every set, like DeleteKey, writes the whole file at once, while Unity keeps changes in
        /// memory until Save or quit.
        /// </summary>
        private static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        /// <summary>Forgets the in-memory copy, so the next read goes to disk (after the folder is wiped).</summary>
        internal static void Reload() => values = null;
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum SystemLanguage
    {
        English, French, German, Italian, Spanish
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>The stand-in runs as an Android player; a test may set another platform.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string identifier => "com.torvelix.perudo";
        public static string dataPath => AppContext.BaseDirectory;
        public static string persistentDataPath => Path.Combine(AppContext.BaseDirectory, "PersistentData");

        public static void Quit() => Host.Quit();
    }

    public static class Debug
    {
        /// <summary>The stand-in is a release build.</summary>
        public static bool isDebugBuild => false;

        /// <summary>
        /// Listeners get the message and its type but no stack trace, unlike Unity's
        /// logMessageReceived, which also passes one.
        /// </summary>
        public static event Action<string, LogType> logMessageReceived;

        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        /// <summary>
        /// The context is ignored; Unity uses it to point at the object in the editor.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            logMessageReceived?.Invoke(text, type);
        }
    }

    /// <summary>
    /// Assert is missing, so Warning, Log and Exception are 1 to 3 here, not 2 to 4 as in Unity.
    /// </summary>
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum KeyCode
    {
        Escape = 27
    }

    /// <summary>No device: no key is ever pressed.</summary>
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetKeyDown(KeyCode key) => false;
    }
}
