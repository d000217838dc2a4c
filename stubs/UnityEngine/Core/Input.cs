// Stand-in for UnityEngine.Input, Touch, TouchPhase, KeyCode, Screen, ScreenOrientation, Display:
// plain state that the host sets through the StandIn*/Set* members between frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// GetKeyDown reads a set that only BeginFrame rebuilds, so a key held with SetKey counts as
    /// down from the next BeginFrame until the one after it, and a key added and removed between
    /// two BeginFrame calls is never seen.
    /// </summary>
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public partial class Input
    {
        static Touch[] s_touches = new Touch[0];
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_last = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>();

        internal static void ResetState()
        {
            s_touches = new Touch[0]; s_keys.Clear(); s_last.Clear(); s_down.Clear();
            StandInAcceleration = new Vector3(0, 0, -1); simulateMouseWithTouches = true;
        }
        // Key Down is the difference between this frame's held set and the last frame's.
        internal static void BeginFrame()
        {
            s_down.Clear();
            foreach (var k in s_keys) if (!s_last.Contains(k)) s_down.Add(k);
            s_last.Clear(); foreach (var k in s_keys) s_last.Add(k);
        }

        // ---- stand-in only: host setters ----
        public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }
        public static void SetKey(KeyCode key, bool held) { if (held) s_keys.Add(key); else s_keys.Remove(key); }
        public static Vector3 StandInAcceleration = new Vector3(0, 0, -1);

        // ---- Unity API ----
        public static int touchCount => s_touches.Length;
        public static Touch GetTouch(int index) => s_touches[index];
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 acceleration => StandInAcceleration;
        public static bool GetKeyDown(KeyCode k) => s_down.Contains(k);
    }

    public enum KeyCode { Return = 13 }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public sealed partial class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public partial class Screen
    {
        /// <summary>
        /// Size and dpi start at fixed values and change only through StandInSetDpi and the
        /// orientation setter, which swaps width and height at once, whereas Unity reports the real
        /// display and applies a rotation some frames later.
        /// </summary>
        static int s_w = 1080, s_h = 1920; static float s_dpi = 420f; static ScreenOrientation s_or = ScreenOrientation.Portrait;
        internal static void ResetState()
        {
            s_w = 1080; s_h = 1920; s_dpi = 420f; s_or = ScreenOrientation.Portrait; sleepTimeout = SleepTimeout.SystemSetting;
        }
        public static int width => s_w;
        public static int height => s_h;
        public static float dpi => s_dpi;
        // Stand-in only: the host sets the device's dpi.
        public static void StandInSetDpi(float dpi) { s_dpi = dpi; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        // Like a device: forcing a portrait/landscape orientation swaps width and height when needed.
        public static ScreenOrientation orientation
        {
            get => s_or == ScreenOrientation.AutoRotation || s_or == ScreenOrientation.Unknown ? (s_h >= s_w ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft) : s_or;
            set
            {
                s_or = value;
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
                if ((portrait && s_w > s_h) || (landscape && s_h > s_w)) { var t = s_w; s_w = s_h; s_h = t; }
            }
        }
    }

    public partial class Display
    {
        static Display[] s_displays = { new Display() };
        internal static void ResetState() => StandInSetDisplayCount(1);
        // Stand-in only: how many displays the device has.
        public static void StandInSetDisplayCount(int n)
        {
            s_displays = new Display[Math.Max(1, n)];
            for (int i = 0; i < s_displays.Length; i++) s_displays[i] = new Display { m_active = i == 0 };
        }
        public static Display[] displays => s_displays;
        bool m_active;
        public bool active => m_active;
        public void Activate() { m_active = true; }
    }
}
