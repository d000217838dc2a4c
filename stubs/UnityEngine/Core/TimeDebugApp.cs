// Stand-in for UnityEngine.Time (real time from a Stopwatch), Debug/LogType (prints and raises
// Application.logMessageReceived) and Application (persistentDataPath chosen by the host).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static partial class Time
    {
        static Stopwatch s_sw = Stopwatch.StartNew();
        static float s_last, s_time, s_dt, s_udt;
        static int s_frameCount;
        internal static void ResetState()
        {
            s_sw = Stopwatch.StartNew(); s_last = s_time = s_dt = s_udt = 0f; s_frameCount = 0;
            timeScale = 1f; maximumDeltaTime = 0.3333333f;
        }
        internal static void BeginFrame()
        {
            float now = realtimeSinceStartup;
            s_udt = s_frameCount == 0 ? 0.02f : now - s_last; s_last = now;
            s_dt = Mathf.Min(s_udt, maximumDeltaTime) * timeScale;
            s_time += s_dt; s_frameCount++;
        }
        public static float realtimeSinceStartup => (float)s_sw.Elapsed.TotalSeconds;
        public static float time => s_time;
        public static float deltaTime => s_dt;
        public static int frameCount => s_frameCount;
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        static readonly object s_lock = new object();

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
        public static void LogWarning(object message) => Emit(LogType.Warning, Text(message), Stack());
        public static void LogError(object message) => Emit(LogType.Error, Text(message), Stack());
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }
        /// <summary>
        /// Draws nothing, whereas Unity draws the ray in the Scene view (and in the Game view with
        /// gizmos on) for the given duration.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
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
            logMessageReceived = null; logMessageReceivedThreaded = null;
            targetFrameRate = -1; StandInOpenedUrls.Clear();
        }
        public static string persistentDataPath => s_persistent;
        /// <summary>
        /// Gives the StandInVersion field that the host sets, not a version read from player
        /// settings as in Unity.
        /// </summary>
        public static string version => StandInVersion;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only prints a line and keeps running, whereas in a Unity player build Quit shuts the
        /// application down.
        /// </summary>
        public static void Quit() { Console.WriteLine("[Application] Quit requested"); }
        /// <summary>
        /// Records the URL and prints it but opens nothing, whereas Unity hands the URL to the
        /// system browser or handler.
        /// </summary>
        public static void OpenURL(string url) { StandInOpenedUrls.Add(url); Console.WriteLine("[Application] OpenURL " + url); }

        // Stand-in only: state the host sets or reads.
        public static string StandInVersion = "1.0";
        public static readonly List<string> StandInOpenedUrls = new List<string>();
    }
}
