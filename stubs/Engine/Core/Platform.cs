// Stand-in for Unity's Time, Input, Debug, Application, Screen, SystemInfo, PlayerPrefs and SleepTimeout, for the .NET build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // realtimeSinceStartup advances by the simulated step rather than the wall clock Unity
            // reads, and deltaTime has no maximumDeltaTime cap.
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale; time += deltaTime;
        }
        internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0f; timeScale = 1f; frameCount = 0; }
    }

    public static class Input
    {
        static HashSet<KeyCode> s_Queued = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static Vector2? s_QueuedTouch;
        static bool s_Touching, s_TouchBegan;
        static Vector2 s_TouchPosition;

        public static bool GetKey(KeyCode key) => s_Down.Contains(key);
        /// <summary>
        /// A press lasts one frame here, so GetKey and GetKeyDown read the same set, whereas Unity
        /// keeps GetKey true while the key is held.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool anyKey => s_Down.Count > 0 || s_Touching;
        public static bool anyKeyDown => s_Down.Count > 0 || s_TouchBegan;
        // In the editor a touch is the left mouse button.
        public static bool GetMouseButton(int button) => button == 0 && s_Touching;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_TouchBegan;
        public static Vector3 mousePosition => s_TouchPosition;
        public static int touchCount => s_Touching ? 1 : 0;

        internal static void Press(KeyCode key) { lock (s_Queued) s_Queued.Add(key); }
        // A finger on the screen at that point for the next frame.
        internal static void Touch(Vector2 position) { lock (s_Queued) s_QueuedTouch = position; }
        // A pressed key is down (and held) for one frame and up the frame after.
        internal static void NextFrame()
        {
            s_Up = s_Down;
            lock (s_Queued)
            {
                s_Down = s_Queued; s_Queued = new HashSet<KeyCode>();
                s_TouchBegan = s_QueuedTouch.HasValue && !s_Touching;
                s_Touching = s_QueuedTouch.HasValue;
                s_TouchPosition = s_QueuedTouch ?? s_TouchPosition;
                s_QueuedTouch = null;
            }
        }
        internal static void Reset()
        {
            lock (s_Queued) { s_Queued.Clear(); s_QueuedTouch = null; }
            s_Down.Clear(); s_Up.Clear(); s_Touching = s_TouchBegan = false; s_TouchPosition = Vector2.zero;
        }
    }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        sealed class Logger : ILogger { public bool logEnabled { get; set; } = true; }
        public static ILogger unityLogger { get; } = new Logger();

        static void Write(LogType type, object message)
        {
            bool verbose = Environment.GetEnvironmentVariable("STANDIN_LOG") == "1";
            // Log and warning messages print only when STANDIN_LOG is 1, and exceptions print even
            // with logEnabled off, whereas Unity shows every level unless logEnabled is false.
            bool show = verbose || type == LogType.Exception || (unityLogger.logEnabled && (type == LogType.Error || type == LogType.Assert));
            if (show) Console.Error.WriteLine($"[{type}] {message}");
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
    }

    public static class Application
    {
        /// <summary>
        /// These are fixed: platform stays LinuxEditor even when STANDIN_DEVICE selects a TV,
        /// unlike Unity, which reports the real player.
        /// </summary>
        public static bool isEditor => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;
        public static string version => "1.0";
        public static string persistentDataPath => Settings.DataDir;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// The URL is only printed to standard output, whereas Unity asks the system to open it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine($"[Application.OpenURL] {url}");
        public static void Quit() => Engine.Quit();
    }

    public static class Screen
    {
        static ScreenOrientation? s_Orientation;
        static bool Landscape => orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight
            || (orientation == ScreenOrientation.AutoRotation && Settings.IsTv);
        /// <summary>
        /// Sizes are fixed at 1920 by 1080 or 1080 by 1920 by orientation, not read from a display
        /// as in Unity.
        /// </summary>
        public static int width => Landscape ? 1920 : 1080;
        public static int height => Landscape ? 1080 : 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation
        {
            get => s_Orientation ?? (Settings.IsTv ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait);
            set => s_Orientation = value;
        }
        internal static void Reset() => s_Orientation = null;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel => Settings.IsTv ? "StandIn Android TV" : "StandIn Phone";
        public static string deviceName => Environment.GetEnvironmentVariable("STANDIN_DEVICE_NAME") ?? (Settings.IsTv ? "standin-tv" : "standin-phone");
        public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("STANDIN_DEVICE_ID") ?? "standin-device-1";
        public static DeviceType deviceType => Settings.IsTv ? DeviceType.Console : DeviceType.Handheld;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_Values;
        static string FilePath => Path.Combine(Settings.DataDir, "PlayerPrefs.json");
        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions
            { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                try { s_Values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null; }
                catch (Exception e) { Debug.LogWarning($"PlayerPrefs: unreadable {FilePath}: {e.Message}"); }
                return s_Values ??= new Dictionary<string, JsonElement>();
            }
        }

        /// <summary>
        /// Each Set rewrites the JSON file at once, whereas Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Settings.DataDir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, s_Json));
        }

        internal static void Reset() => s_Values = null;
    }
}

namespace StandIn
{
    // The STANDIN_* settings (environment variables), read once until Engine.Reset.
    internal static class Settings
    {
        static string s_DataDir;
        static bool? s_IsTv;

        internal static string DataDir
        {
            get
            {
                if (s_DataDir != null) return s_DataDir;
                var dir = Path.GetFullPath(Environment.GetEnvironmentVariable("STANDIN_DATA_DIR") is { Length: > 0 } d ? d : "standin-data");
                Directory.CreateDirectory(dir);
                return s_DataDir = dir;
            }
        }

        internal static bool IsTv => s_IsTv ??= string.Equals(Environment.GetEnvironmentVariable("STANDIN_DEVICE"), "androidtv", StringComparison.OrdinalIgnoreCase);

        internal static void Reset() { s_DataDir = null; s_IsTv = null; UnityEngine.Screen.Reset(); }
    }
}
