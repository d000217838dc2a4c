// Stand-in for the Vuforia Engine API (VuforiaBehaviour, VuforiaARController, CameraDevice, Image, PIXEL_FORMAT).
// No camera: the host sets the frame with CameraDevice.Instance.SetCameraImage; enabling the
// VuforiaBehaviour starts the camera, disabling it stops it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public enum PIXEL_FORMAT { UNKNOWN_FORMAT = 0, RGB565 = 1, RGB888 = 2, GRAYSCALE = 4, RGBA8888 = 16, NV21 = 8 }

    public partial class VuforiaBehaviour : MonoBehaviour
    {
        private static VuforiaBehaviour s_Instance;

        public static VuforiaBehaviour Instance
        {
            get { return s_Instance != null ? s_Instance : (s_Instance = FindObjectOfType<VuforiaBehaviour>()); }
        }

        protected virtual void Awake() { s_Instance = this; }

        protected virtual void OnEnable()
        {
            CameraDevice.Instance.Start();
            VuforiaARController.Instance.Started();
            VuforiaARController.Instance.Paused(false);
        }

        protected virtual void OnDisable()
        {
            VuforiaARController.Instance.Paused(true);
            CameraDevice.Instance.Stop();
        }
    }

    public partial class VuforiaARController
    {
        private static readonly VuforiaARController s_Instance = new VuforiaARController();
        private readonly List<Action> started = new List<Action>();
        private readonly List<Action<bool>> paused = new List<Action<bool>>();
        private bool hasStarted;

        public static VuforiaARController Instance { get { return s_Instance; } }

        /// <summary>Called when the first VuforiaBehaviour is enabled, or at once if that has happened.</summary>
        public void RegisterVuforiaStartedCallback(Action callback)
        {
            started.Add(callback);
            if (hasStarted) callback();
        }
        public void UnregisterVuforiaStartedCallback(Action callback) { started.Remove(callback); }
        public void RegisterOnPauseCallback(Action<bool> callback) { paused.Add(callback); }
        public void UnregisterOnPauseCallback(Action<bool> callback) { paused.Remove(callback); }

        internal void Started()
        {
            if (hasStarted) return;
            hasStarted = true;
            foreach (Action a in started.ToArray()) a();
        }

        internal void Paused(bool pause)
        {
            foreach (Action<bool> a in paused.ToArray()) a(pause);
        }
    }

    public partial class CameraDevice
    {
        private static readonly CameraDevice s_Instance = new CameraDevice();
        private readonly HashSet<PIXEL_FORMAT> formats = new HashSet<PIXEL_FORMAT>();
        private bool active;
        private int frameWidth, frameHeight;
        private Color32[] frame;
        private Vector2 fieldOfViewRads = new Vector2(60f * Mathf.Deg2Rad, 47f * Mathf.Deg2Rad);

        public static CameraDevice Instance { get { return s_Instance; } }

        public bool Start() { active = true; return true; }
        public bool Stop() { active = false; return true; }

        public bool SetFrameFormat(PIXEL_FORMAT format, bool enabled)
        {
            if (format != PIXEL_FORMAT.RGB888 && format != PIXEL_FORMAT.RGBA8888 && format != PIXEL_FORMAT.GRAYSCALE)
                return false;
            if (enabled) formats.Add(format); else formats.Remove(format);
            return true;
        }

        public Vector2 GetCameraFieldOfViewRads() { return fieldOfViewRads; }

        /// <summary>The current frame in a format enabled with SetFrameFormat; null while the camera is
        /// stopped, the format is not enabled or the host has set no frame.</summary>
        public Image GetCameraImage(PIXEL_FORMAT format)
        {
            if (!active || frame == null || !formats.Contains(format)) return null;
            return new Image(frameWidth, frameHeight, format, frame);
        }

        /// <summary>Stand-in only: the camera's frame, rows from the top (the device's memory order).</summary>
        public void SetCameraImage(int width, int height, Color32[] pixels)
        {
            if (pixels == null || pixels.Length != width * height) throw new ArgumentException("pixels must hold width*height colours");
            frameWidth = width;
            frameHeight = height;
            frame = (Color32[])pixels.Clone();
        }
    }

    /// <summary>A camera frame: Pixels holds the rows top first, as the device delivers them.</summary>
    public partial class Image
    {
        internal Image(int width, int height, PIXEL_FORMAT format, Color32[] frame)
        {
            Width = width;
            Height = height;
            int bpp = format == PIXEL_FORMAT.RGBA8888 ? 4 : format == PIXEL_FORMAT.RGB888 ? 3 : 1;
            Stride = width * bpp;
            Pixels = new byte[Stride * height];
            for (int i = 0; i < frame.Length; i++)
            {
                Color32 c = frame[i];
                if (bpp == 1) { Pixels[i] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000); continue; }
                Pixels[i * bpp] = c.r; Pixels[i * bpp + 1] = c.g; Pixels[i * bpp + 2] = c.b;
                if (bpp == 4) Pixels[i * bpp + 3] = c.a;
            }
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public byte[] Pixels { get; set; }

        public bool IsValid() { return Pixels != null && Width > 0 && Height > 0; }

        /// <summary>Copies the buffer into the texture as raw data does: the buffer's first row becomes the
        /// texture's bottom row, so the frame shows upside down, as with Vuforia.</summary>
        public void CopyToTexture(Texture2D texture2D)
        {
            int bpp = Stride / Width;
            var colors = new Color32[Width * Height];
            for (int i = 0; i < colors.Length; i++)
            {
                int o = i * bpp;
                colors[i] = bpp == 1 ? new Color32(Pixels[o], Pixels[o], Pixels[o], 255)
                    : new Color32(Pixels[o], Pixels[o + 1], Pixels[o + 2], bpp == 4 ? Pixels[o + 3] : (byte)255);
            }
            if (texture2D.width != Width || texture2D.height != Height) texture2D.Resize(Width, Height);
            texture2D.SetPixels32(colors);
            texture2D.Apply();
        }
    }
}
