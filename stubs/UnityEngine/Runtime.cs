// Stand-in for the Unity engine (UnityEngine.dll): time, logging, application, preferences, screen and scenes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameDuration = 1f / 60f;
        static double _time, _fixedTime, _unscaledTime;
        static float _deltaTime, _unscaledDeltaTime;
        static bool _inFixedStep;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        public static int frameCount { get; private set; }

        public static float time => (float)(_inFixedStep ? _fixedTime : _time);
        internal static double timeAsDouble => _inFixedStep ? _fixedTime : _time;
        public static float fixedTime => (float)_fixedTime;
        public static float deltaTime => _inFixedStep ? fixedDeltaTime : _deltaTime;
        public static float unscaledTime => (float)_unscaledTime;
        public static float unscaledDeltaTime => _unscaledDeltaTime;
        /// <summary>
        /// Unity reads a real clock here. This stub returns the same simulated unscaled time as
        /// unscaledTime, so it advances only with BeginFrame.
        /// </summary>
        public static float realtimeSinceStartup => (float)_unscaledTime;

        internal static void Reset()
        {
            _time = _fixedTime = _unscaledTime = 0;
            _deltaTime = _unscaledDeltaTime = 0;
            _inFixedStep = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame lasts exactly 1/60 s here, whatever time has really passed, while Unity
            // measures each frame. After 60 BeginFrame calls with timeScale 1, time is 1.
            _unscaledDeltaTime = FrameDuration;
            _unscaledTime += FrameDuration;
            _deltaTime = Mathf.Min(FrameDuration, maximumDeltaTime) * timeScale;
            _time += _deltaTime;
        }

        internal static bool NextFixedStep()
        {
            if (_fixedTime + fixedDeltaTime > _time + 1e-7) return false;
            _fixedTime += fixedDeltaTime;
            _inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() => _inFixedStep = false;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// Every line logged, with its level, for the host and the tests.
        public static event Action<LogType, string> Logged;

        public static bool isDebugBuild = true;

        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            if (Logged != null) Logged(type, text);
            else Console.WriteLine("[" + type + "] " + text);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(CultureInfo.InvariantCulture, format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(CultureInfo.InvariantCulture, format, args));
        /// <summary>
        /// The context object is ignored here, while Unity uses it to link the message to that
        /// object in the editor.
        /// </summary>
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public enum RuntimePlatform { WindowsPlayer = 2, LinuxPlayer = 13, OSXPlayer = 1 }

    public static class Application
    {
        static string _persistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    // Unity builds this path from the platform and the company and product names.
                    // Here it comes from an environment variable or a fixed folder under local
                    // application data, and every read creates the folder.
                    _persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ??
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bunnies");
                }
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            internal set => _persistentDataPath = value;
        }

        /// <summary>
        /// Always false here, while Unity gives true when running in the editor.
        /// </summary>
        public static bool isEditor => false;
        /// Follows SystemInfo.operatingSystem.
        public static RuntimePlatform platform => SystemInfo.operatingSystem.StartsWith("Windows") ? RuntimePlatform.WindowsPlayer
            : SystemInfo.operatingSystem.StartsWith("Mac") ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
    }

    /// Kept in a file under Application.persistentDataPath, written at every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var tab = line.IndexOf('\t');
                        if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return _values;
            }
        }

        internal static void Reload() => _values = null;

        static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save() => File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + p.Value));

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        /// <summary>
        /// Newlines are stored escaped because each entry is one tab-separated line in a text file.
        /// Unity keeps preferences in platform stores such as the registry or a plist instead.
        /// </summary>
        public static void SetString(string key, string value) => Set(key, (value ?? "").Replace("\n", "\\n"));
        public static int GetInt(string key, int def = 0) =>
            Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : def;
        public static float GetFloat(string key, float def = 0f) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : def;
        public static string GetString(string key, string def = "") =>
            Values.TryGetValue(key, out var v) ? v.Replace("\\n", "\n") : def;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState = CursorLockMode.None;
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen = true;

        /// <summary>
        /// A fixed list of three sizes, while Unity reports the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };


        /// <summary>
        /// Applied at once, while Unity switches the resolution only after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full)
        {
            width = w;
            height = h;
            fullScreen = full;
        }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Fixed names here, while in Unity the levels come from the project's quality settings.
        /// </summary>
        public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int _level = 5;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = Mathf.Clamp(index, 0, names.Length - 1);
        public static int vSyncCount = 1;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int handle;
        public string name { get; }

        internal Scene(int handle, string name)
        {
            this.handle = handle;
            this.name = name;
        }

        internal static readonly Scene DontDestroyOnLoadScene = new Scene(-1, "DontDestroyOnLoad");

        public bool IsValid() => handle != 0;
    }

    public static class SceneManager
    {
        public static void LoadScene(int index)
        {
            SceneRegistry.Get(index);
            Engine.PendingLoad = index;
        }

        public static void LoadScene(string name) => LoadScene(SceneRegistry.IndexOf(name));

    }

    internal static class SceneRegistry
    {
        internal sealed class Entry
        {
            public string Name;
            public Action Build;
        }

        static readonly List<Entry> _scenes = new List<Entry>();

        public static void Clear() => _scenes.Clear();
        public static void Add(string name, Action build) => _scenes.Add(new Entry { Name = name, Build = build });

        public static Entry Get(int index)
        {
            if (index < 0 || index >= _scenes.Count)
                throw new ArgumentException("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
            return _scenes[index];
        }

        public static int IndexOf(string name)
        {
            var i = _scenes.FindIndex(s => s.Name == name);
            if (i < 0) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return i;
        }

    }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// Set by the host to play another platform (Application.platform, the pads and their mappings depend on it).
        public static string operatingSystem = "Windows 10  (10.0.0) 64bit";
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : System.Exception
    {
        public AssertionException(string message) : base(message) { }
    }

    public static class Assert
    {
        public static void IsNotNull(object value, string message = null)
        {
            // Unity's Assert methods are compiled in only when UNITY_ASSERTIONS is defined, while
            // this one always checks.
            if (value == null || value is Object o && !o) throw new AssertionException(message ?? "Value was Null");
        }
    }
}
