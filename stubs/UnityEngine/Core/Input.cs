// Stand-in for UnityEngine.Input, Touch, TouchPhase, KeyCode, Gyroscope, Screen, ScreenOrientation, Display:
// plain state that the host sets through the StandIn*/Set* members between frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public partial class Gyroscope
    {
        public bool enabled { get; set; }
        public Vector3 rotationRate { get; set; }
        public Vector3 rotationRateUnbiased { get; set; }
        public Vector3 gravity { get; set; } = new Vector3(0, -1, 0);
        public Vector3 userAcceleration { get; set; }
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public float updateInterval { get; set; } = 0.0167f;
    }

    public partial class Input
    {
        static Touch[] s_touches = new Touch[0];
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_last = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static Gyroscope s_gyro = new Gyroscope();

        internal static void ResetState()
        {
            s_touches = new Touch[0]; s_keys.Clear(); s_last.Clear(); s_down.Clear(); s_up.Clear();
            s_gyro = new Gyroscope(); StandInMousePosition = Vector3.zero; StandInAcceleration = new Vector3(0, 0, -1);
            StandInDeviceOrientation = DeviceOrientation.Portrait; simulateMouseWithTouches = true; multiTouchEnabled = true;
        }
        // Key/button Down and Up are the differences between this frame's held set and the last frame's.
        internal static void BeginFrame()
        {
            s_down.Clear(); s_up.Clear();
            foreach (var k in s_keys) if (!s_last.Contains(k)) s_down.Add(k);
            foreach (var k in s_last) if (!s_keys.Contains(k)) s_up.Add(k);
            s_last.Clear(); foreach (var k in s_keys) s_last.Add(k);
        }

        // ---- stand-in only: host setters ----
        public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }
        public static void SetKey(KeyCode key, bool held) { if (held) s_keys.Add(key); else s_keys.Remove(key); }
        public static void SetMouseButton(int button, bool held) => SetKey(KeyCode.Mouse0 + button, held);
        public static Vector3 StandInMousePosition;
        public static Vector3 StandInAcceleration = new Vector3(0, 0, -1);
        public static DeviceOrientation StandInDeviceOrientation = DeviceOrientation.Portrait;

        // ---- Unity API ----
        public static int touchCount => s_touches.Length;
        public static Touch[] touches => (Touch[])s_touches.Clone();
        public static Touch GetTouch(int index) => s_touches[index];
        public static bool touchSupported => true;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 mousePosition => StandInMousePosition;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => false;
        public static bool anyKey => s_keys.Count > 0;
        public static bool anyKeyDown => s_down.Count > 0;
        public static Vector3 acceleration => StandInAcceleration;
        public static Gyroscope gyro => s_gyro;
        public static DeviceOrientation deviceOrientation => StandInDeviceOrientation;
        public static bool GetKey(KeyCode k) => s_keys.Contains(k);
        public static bool GetKeyDown(KeyCode k) => s_down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => s_up.Contains(k);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static float GetAxis(string axisName) => 0f;
        public static float GetAxisRaw(string axisName) => 0f;
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
        public static bool GetButtonUp(string buttonName) => false;
        static KeyCode KeyFromName(string n)
        {
            if (n == null) return KeyCode.None;
            if (n.Length == 1 && char.IsLetterOrDigit(n[0])) return (KeyCode)char.ToLowerInvariant(n[0]);
            switch (n.ToLowerInvariant()) { case "space": return KeyCode.Space; case "escape": return KeyCode.Escape; case "return": case "enter": return KeyCode.Return; case "backspace": return KeyCode.Backspace; case "tab": return KeyCode.Tab; case "up": return KeyCode.UpArrow; case "down": return KeyCode.DownArrow; case "left": return KeyCode.LeftArrow; case "right": return KeyCode.RightArrow; }
            return Enum.TryParse(n, true, out KeyCode k) ? k : KeyCode.None;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public sealed partial class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public partial class Screen
    {
        static int s_w = 1080, s_h = 1920; static float s_dpi = 420f; static ScreenOrientation s_or = ScreenOrientation.Portrait;
        internal static void ResetState()
        {
            s_w = 1080; s_h = 1920; s_dpi = 420f; s_or = ScreenOrientation.Portrait; fullScreen = true; sleepTimeout = SleepTimeout.SystemSetting;
            autorotateToPortrait = autorotateToPortraitUpsideDown = autorotateToLandscapeLeft = autorotateToLandscapeRight = true;
        }
        public static int width => s_w;
        public static int height => s_h;
        public static float dpi => s_dpi;
        // Stand-in only: the host sets the device's dpi.
        public static void StandInSetDpi(float dpi) { s_dpi = dpi; }
        public static void SetResolution(int width, int height, bool fullscreen) { s_w = width; s_h = height; fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
        public static Resolution currentResolution => new Resolution { width = s_w, height = s_h, refreshRate = 60 };
        public static Resolution[] resolutions => new[] { currentResolution };
        public static Rect safeArea => new Rect(0, 0, s_w, s_h);
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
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
        public static Display main => s_displays[0];
        bool m_active;
        int m_w, m_h;
        public bool active => m_active;
        public int renderingWidth => m_w > 0 ? m_w : Screen.width;
        public int renderingHeight => m_h > 0 ? m_h : Screen.height;
        public int systemWidth => Screen.width;
        public int systemHeight => Screen.height;
        public void Activate() { m_active = true; }
        public void Activate(int width, int height, int refreshRate) { m_active = true; m_w = width; m_h = height; }
        public void SetRenderingResolution(int w, int h) { m_w = w; m_h = h; }
    }
}
