// Stand-in for UnityEngine.XR.XRSettings: plain settable state, no headset behind it.
namespace UnityEngine.XR
{
    public static partial class XRSettings
    {
        public static bool showDeviceView { get; set; } = true;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
    }
}
