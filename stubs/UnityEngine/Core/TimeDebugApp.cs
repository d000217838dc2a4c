// Stand-in for UnityEngine.Time (real time from a Stopwatch), Debug/LogType (prints and raises
// Application.logMessageReceived), Application (persistentDataPath chosen by the host) and RuntimePlatform.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static partial class Time
    {
        static Stopwatch s_sw = Stopwatch.StartNew();
        static float s_last, s_time, s_unscaledTime, s_dt, s_udt, s_levelLoadTime;
        static int s_frameCount;
        internal static void ResetState()
        {
            s_sw = Stopwatch.StartNew(); s_last = s_time = s_unscaledTime = s_dt = s_udt = 0f; s_frameCount = 0;
            timeScale = 1f; fixedDeltaTime = 0.02f; maximumDeltaTime = 0.3333333f;
        }
        internal static void BeginFrame()
        {
            float now = realtimeSinceStartup;
            s_udt = s_frameCount == 0 ? 0.02f : now - s_last; s_last = now;
            s_dt = Mathf.Min(s_udt, maximumDeltaTime) * timeScale;
            s_time += s_dt; s_unscaledTime += s_udt; s_frameCount++;
        }
        public static float realtimeSinceStartup => (float)s_sw.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => s_sw.Elapsed.TotalSeconds;
        public static float time => s_time;
        public static float unscaledTime => s_unscaledTime;
        public static float deltaTime => s_dt;
        public static float unscaledDeltaTime => s_udt;
        public static float smoothDeltaTime => s_dt;
        public static float timeSinceLevelLoad => s_time - s_levelLoadTime;
        public static int frameCount => s_frameCount;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => s_time;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        static readonly object s_lock = new object();
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }

        internal static void Emit(LogType type, string condition, string stack)
        {
            string tag = type == LogType.Log ? "Log" : type.ToString();
            lock (s_lock) Console.WriteLine("[" + tag + "] " + condition + (type == LogType.Exception && stack != null ? "\n" + stack : ""));
            Application.RaiseThreaded(condition, stack, type);
            if (EngineHost.IsMainThread) Application.RaiseLog(condition, stack, type);
            else lock (EngineHost.s_threadLogs) EngineHost.s_threadLogs.Add(new object[] { condition, stack, type });
        }
        static string Text(object m) => m == null ? "Null" : m.ToString();
        static string Stack() => new StackTrace(2, false).ToString();

        public static void Log(object message) => Emit(LogType.Log, Text(message), Stack());
        public static void Log(object message, Object context) => Emit(LogType.Log, Text(message), Stack());
        public static void LogFormat(string format, params object[] args) => Emit(LogType.Log, string.Format(format, args), Stack());
        public static void LogFormat(Object context, string format, params object[] args) => Emit(LogType.Log, string.Format(format, args), Stack());
        public static void LogWarning(object message) => Emit(LogType.Warning, Text(message), Stack());
        public static void LogWarning(object message, Object context) => Emit(LogType.Warning, Text(message), Stack());
        public static void LogWarningFormat(string format, params object[] args) => Emit(LogType.Warning, string.Format(format, args), Stack());
        public static void LogWarningFormat(Object context, string format, params object[] args) => Emit(LogType.Warning, string.Format(format, args), Stack());
        public static void LogError(object message) => Emit(LogType.Error, Text(message), Stack());
        public static void LogError(object message, Object context) => Emit(LogType.Error, Text(message), Stack());
        public static void LogErrorFormat(string format, params object[] args) => Emit(LogType.Error, string.Format(format, args), Stack());
        public static void LogErrorFormat(Object context, string format, params object[] args) => Emit(LogType.Error, string.Format(format, args), Stack());
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
        public static void LogAssertion(object message) => Emit(LogType.Assert, Text(message), Stack());
        public static void Assert(bool condition) { if (!condition) Emit(LogType.Assert, "Assertion failed", Stack()); }
        public static void Assert(bool condition, object message) { if (!condition) Emit(LogType.Assert, Text(message), Stack()); }
        public static void Assert(bool condition, string message) { if (!condition) Emit(LogType.Assert, message, Stack()); }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        internal static void RaiseLog(string c, string s, LogType t)
        {
            var h = logMessageReceived; if (h == null) return;
            foreach (LogCallback d in h.GetInvocationList()) { try { d(c, s, t); } catch (Exception e) { Console.WriteLine("[Exception] in logMessageReceived handler: " + e); } }
        }
        internal static void RaiseThreaded(string c, string s, LogType t)
        {
            var h = logMessageReceivedThreaded; if (h == null) return;
            try { h(c, s, t); } catch (Exception e) { Console.WriteLine("[Exception] in logMessageReceivedThreaded handler: " + e); }
        }

        static string s_persistent = Path.Combine(Path.GetTempPath(), "unity-standin");
        internal static void ResetState(string persistentDataPath)
        {
            s_persistent = Path.GetFullPath(persistentDataPath);
            Directory.CreateDirectory(s_persistent);
            logMessageReceived = null; logMessageReceivedThreaded = null; quitting = null;
            SceneManagement.SceneManager.ClearEvents();
            targetFrameRate = -1; StandInQuitRequested = false; StandInOpenedUrls.Clear();
        }
        public static string persistentDataPath => s_persistent;
        public static string temporaryCachePath { get { var p = Path.Combine(s_persistent, "cache"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath => Path.Combine(s_persistent, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string version => StandInVersion;
        public static string productName => StandInProductName;
        public static string companyName => "garneno";
        public static string identifier => "de.garneno.app";
        public static string unityVersion => "2019.4.0f1";
        public static RuntimePlatform platform => StandInPlatform;
        public static bool isEditor => StandInPlatform == RuntimePlatform.WindowsEditor || StandInPlatform == RuntimePlatform.OSXEditor || StandInPlatform == RuntimePlatform.LinuxEditor;
        public static bool isMobilePlatform => StandInPlatform == RuntimePlatform.Android || StandInPlatform == RuntimePlatform.IPhonePlayer;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { StandInQuitRequested = true; Console.WriteLine("[Application] Quit requested"); try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
        public static void Quit(int exitCode) => Quit();
        public static void OpenURL(string url) { StandInOpenedUrls.Add(url); Console.WriteLine("[Application] OpenURL " + url); }

        // Stand-in only: state the host sets or reads.
        public static string StandInVersion = "1.0";
        public static string StandInProductName = "EARGLE";
        public static RuntimePlatform StandInPlatform = RuntimePlatform.Android;
        public static bool StandInQuitRequested;
        public static readonly List<string> StandInOpenedUrls = new List<string>();
    }
}
