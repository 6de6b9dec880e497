// Stand-in for the Unity engine (Debug, Time, Application, Screen, Input and other runtime statics),
// written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogger
    {
        LogType filterLogType { get; set; }
        bool logEnabled { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
    }

    public class Logger : ILogger
    {
        public LogType filterLogType { get; set; } = LogType.Log;
        public bool logEnabled { get; set; } = true;

        // Unity's order: Exception and Error always pass, then Assert, Warning, Log as the filter widens.
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            if (filterLogType == LogType.Exception) return false;
            return logType <= filterLogType;
        }

        public void Log(LogType logType, object message)
        {
            if (!IsLogTypeAllowed(logType)) return;
            string text = message is Exception e ? e.ToString() : message?.ToString() ?? "Null";
            Console.Out.WriteLine("[" + logType + "] " + text);
            Console.Out.Flush();
        }
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        /// <summary>
        /// Always true in this stub; Unity gives false in a player built without the development
        /// option.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        /// <summary>
        /// The context is ignored here; Unity uses it to tie the message to that object in the
        /// editor console.
        /// </summary>
        public static void Log(object message, Object context) => unityLogger.Log(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => unityLogger.Log(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => unityLogger.Log(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => unityLogger.Log(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => unityLogger.Log(LogType.Exception, exception);
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        /// <summary>
        /// Moves only as frames are stepped, by the same amount as time; Unity reads the real
        /// clock, which also runs within a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        static float levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            // The step is taken as given; Unity caps deltaTime at Time.maximumDeltaTime.
            deltaTime = dt;
            time += dt;
            unscaledTime += dt;
        }

        internal static void LevelLoaded() => levelLoadTime = time;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = levelLoadTime = 0f;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        /// <summary>
        /// These are fixed here; Unity reads them from the project's player settings.
        /// </summary>
        public static string companyName => "DefaultCompany";
        public static string productName => "Game";
        public static string version => "1.0";

        // The game is an Android title: the stand-in plays the Android player (billing and sign-in go through
        // the Java plugin stand-ins).
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    path = Path.Combine(home, ".config", "unity3d", companyName, productName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs the address in this stub; Unity passes it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed here, as is the safe area below; Unity reports the current resolution of the
        /// device.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class SystemInfo
    {
        public static string deviceModel => "Console stand-in device";
    }

    public sealed class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public sealed class Caching
    {
        public static bool ready => true;
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        D = 100,
        KeypadEnter = 271
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// True only on the frame of the press here; Unity keeps GetKey true on every frame the key
        /// is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);

        internal static void Press(KeyCode key) => next.Add(key);

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(next);
            next.Clear();
        }

        internal static void Reset()
        {
            next.Clear();
            down.Clear();
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header) { this.header = header; }
    }

    public class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;

        public SpaceAttribute(float height) { this.height = height; }
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        /// <summary>
        /// Unity also has constructors taking two or three types, which fill further fields.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }

        public string oldName { get; }
    }
}

namespace UnityEngine.Networking
{
    // Imported by the game with nothing used from it; Unity's web request type names the namespace.
    public class UnityWebRequest
    {
    }
}

namespace UnityEngine.iOS
{
    // Imported by the game with nothing used from it.
    public enum DeviceGeneration
    {
        Unknown = 0
    }
}
