// Stand-in for UnityEngine.XR.XRSettings and XRDevice: plain settable state, no headset behind it.
namespace UnityEngine.XR
{
    public static partial class XRSettings
    {
        public static bool enabled { get; set; }
        public static bool showDeviceView { get; set; } = true;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static string loadedDeviceName { get; internal set; } = "";
        /// <summary>Stand-in only: the device the host pretends is loaded ("" = none).</summary>
        public static void SetLoadedDevice(string name) { loadedDeviceName = name ?? ""; }
    }

    public static partial class XRDevice
    {
        public static bool isPresent { get; internal set; }
        /// <summary>Stand-in only: whether a headset is connected.</summary>
        public static void SetPresent(bool present) { isPresent = present; }
    }
}
