// Stand-in for the Unity engine's platform classes (UnityEngine is not available here): Application (scene
// loading through builders the host registers, settings for the data and persistent paths), Screen,
// SystemInfo, Debug, LayerMask, PlayerPrefs (kept in a file under persistentDataPath) and the enums used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }
    public enum TransparencySortMode { Default, Perspective, Orthographic }
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319 }

    public static class Application
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string persistentPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.GetFullPath("PersistentData");
        static string dataFolder = Environment.GetEnvironmentVariable("DATA_PATH") ?? Path.GetFullPath("Assets");

        /// <summary>The client is the Android player build.</summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
        /// <summary>
        /// Always false in this stub, while Unity returns true when the game runs inside the
        /// Editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate = -1;
        public static string loadedLevelName { get; internal set; }

        /// <summary>A setting: where the game keeps its own files (PERSISTENT_DATA_PATH, else ./PersistentData).</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
            // Unity's persistentDataPath has no setter; this one stores the full path of the value
            // it is given.
            set { persistentPath = Path.GetFullPath(value); }
        }

        /// <summary>A setting: the installed game's data folder (DATA_PATH, else ./Assets).</summary>
        public static string dataPath
        {
            get { return dataFolder; }
            set { dataFolder = Path.GetFullPath(value); }
        }

        /// <summary>Scenes are engine assets; the host registers a builder that creates each scene's objects.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        internal static Action Scene(string name)
        {
            Action build;
            // An unregistered name throws here, whereas Unity logs an error for a level not in the
            // build and goes on.
            if (!scenes.TryGetValue(name, out build))
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded: it is not registered.");
            return build;
        }

        public static void LoadLevel(string name) { PlayerLoop.RequestLoad(name); }

        /// <summary>
        /// Only logs the address here; Unity opens it with the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static ScreenOrientation orientation = ScreenOrientation.Landscape;
        public static bool autorotateToLandscapeLeft;
        public static bool autorotateToLandscapeRight;
        public static bool autorotateToPortrait;
        public static bool autorotateToPortraitUpsideDown;

        public static Resolution currentResolution
        {
            get
            {
                Resolution r = new Resolution();
                r.width = width;
                r.height = height;
                // Fixed at 60 here; Unity reports the display's actual refresh rate.
                r.refreshRate = 60;
                return r;
            }
        }
    }

    /// <summary>The device's figures; plain settings with the values of a mid-range phone.</summary>
    public static class SystemInfo
    {
        /// <summary>
        /// Writable fields holding fixed values here; in Unity these are read-only properties read
        /// from the device.
        /// </summary>
        public static int systemMemorySize = 2048;
        public static int processorCount = Environment.ProcessorCount;
        public static int graphicsPixelFillrate = 4000;
        public static int graphicsMemorySize = 512;
        public static string graphicsDeviceName = "Stand-in GPU";
        public static string deviceUniqueIdentifier = Environment.MachineName;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "UILayer", "BeforeUILayer", "NoShow", "Weapon", "Weapon1" };

        /// <summary>
        /// Layer names come from this fixed table, not from the project's layer settings.
        /// </summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    }

    /// <summary>Values kept in memory and written to PlayerPrefs.txt under persistentDataPath by Save and when the process exits.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if (values != null) Save(); };
        }

        /// <summary>
        /// Values are kept in a tab-separated text file here, not in the platform store Unity uses.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, object>();
                    if (File.Exists(loadedFrom))
                    {
                        foreach (string line in File.ReadAllLines(loadedFrom))
                        {
                            string[] parts = line.Split('\t');
                            if (parts.Length != 3)
                                continue;
                            string key = Uri.UnescapeDataString(parts[1]), text = Uri.UnescapeDataString(parts[2]);
                            if (parts[0] == "i")
                                values[key] = int.Parse(text, CultureInfo.InvariantCulture);
                            else if (parts[0] == "f")
                                values[key] = float.Parse(text, CultureInfo.InvariantCulture);
                            else
                                values[key] = text;
                        }
                    }
                }
                return values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t" +
                Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
    }

    public static class QualitySettings
    {
        static int level;

        /// <summary>
        /// Only stores the index: applyExpensiveChanges is ignored and no setting changes, unlike
        /// in Unity, which applies the level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
        public static int GetQualityLevel() { return level; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps;
    }

    public class LightmapData
    {
        public Texture2D lightmapFar;
        public Texture2D lightmapNear;
    }
}
