// Stand-in for UnityEngine.WebCamTexture and WebCamDevice: devices and frames come from the host through stand-in-only statics.
using System;

namespace UnityEngine
{
    public partial struct WebCamDevice
    {
        // Stand-in only: the host makes the devices it lists.
        public WebCamDevice(string name, bool isFrontFacing) { this.name = name; this.isFrontFacing = isFrontFacing; }
        public string name { get; private set; }
        public bool isFrontFacing { get; private set; }
    }

    public partial class WebCamTexture : Texture
    {
        static WebCamDevice[] hostDevices = new WebCamDevice[0];
        static Color32[] hostFrame;
        static int hostFrameWidth, hostFrameHeight;

        // Stand-in only: the cameras the device has (WebCamTexture.devices); none by default.
        public static void SetDevices(params WebCamDevice[] devices) { RenderingReset.Hook(); hostDevices = devices == null ? new WebCamDevice[0] : (WebCamDevice[])devices.Clone(); }
        // Stand-in only: the latest camera frame (row 0 at the bottom), seen by every playing WebCamTexture.
        public static void SetFrame(Color32[] pixels, int width, int height)
        {
            RenderingReset.Hook();
            if (pixels != null && pixels.Length != width * height) throw new ArgumentException("expected " + (width * height) + " pixels");
            hostFrame = pixels == null ? null : (Color32[])pixels.Clone(); hostFrameWidth = width; hostFrameHeight = height;
        }
        // Stand-in only: what the camera reports about its image.
        public static void SetVideoOrientation(int rotationAngle, bool verticallyMirrored) { RenderingReset.Hook(); hostVideoRotationAngle = rotationAngle; hostVideoVerticallyMirrored = verticallyMirrored; }
        static int hostVideoRotationAngle;
        static bool hostVideoVerticallyMirrored;
        internal static void ResetState() { hostDevices = new WebCamDevice[0]; hostFrame = null; hostFrameWidth = hostFrameHeight = 0; hostVideoRotationAngle = 0; hostVideoVerticallyMirrored = false; }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            if (string.IsNullOrEmpty(deviceName) && hostDevices.Length > 0) deviceName = hostDevices[0].name;
            this.deviceName = deviceName;
        }

        public static WebCamDevice[] devices { get { return (WebCamDevice[])hostDevices.Clone(); } }
        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle { get { return hostVideoRotationAngle; } }
        public bool videoVerticallyMirrored { get { return hostVideoVerticallyMirrored; } }

        bool HasFrame { get { return isPlaying && hostFrame != null && Array.Exists(hostDevices, d => d.name == deviceName); } }
        // Unity reports 16x16 until the first frame arrives.
        public override int width { get { return HasFrame ? hostFrameWidth : 16; } set { } }
        public override int height { get { return HasFrame ? hostFrameHeight : 16; } set { } }

        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
    }
}
