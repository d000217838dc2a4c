using System.Collections;
using UnityEngine;
using Vuforia;

namespace de.garneno.VuforiaExt
{
    /// <summary>
    /// Copies Vuforia's current camera frame into a Texture2D. Vuforia hands out frames only in
    /// the pixel formats registered with the CameraDevice, so the format is registered once
    /// Vuforia has started and again after each resume.
    /// </summary>
    public class CamImageManager : MonoBehaviour
    {
        private const PIXEL_FORMAT pixelFormat = PIXEL_FORMAT.RGB888;

        private bool formatRegistered;

        /// <summary>
        /// False from the start of GetCamTexture2D until latestImage holds its frame.
        /// </summary>
        public bool latestImageAvailable { get; private set; }

        /// <summary>
        /// A new texture for every call of GetCamTexture2D, so a texture handed out earlier is
        /// never overwritten. The frame lies as the camera buffer delivers it.
        /// </summary>
        public Texture2D latestImage { get; private set; }

        private void Start()
        {
            VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
            VuforiaARController.Instance.RegisterOnPauseCallback(OnVuforiaPaused);
        }

        private void OnDestroy()
        {
            VuforiaARController.Instance.UnregisterVuforiaStartedCallback(OnVuforiaStarted);
            VuforiaARController.Instance.UnregisterOnPauseCallback(OnVuforiaPaused);
        }

        private void OnVuforiaStarted()
        {
            RegisterFormat();
        }

        /// <summary>
        /// The camera forgets its frame formats when it is stopped, so they are set again on
        /// resume.
        /// </summary>
        private void OnVuforiaPaused(bool paused)
        {
            if (paused)
            {
                formatRegistered = false;
            }
            else
            {
                RegisterFormat();
            }
        }

        private void RegisterFormat()
        {
            formatRegistered = CameraDevice.Instance.SetFrameFormat(pixelFormat, true);
            if (!formatRegistered)
            {
                Debug.LogError("CamImageManager: pixel format " + pixelFormat + " is not supported by the camera");
            }
        }

        /// <summary>
        /// Run as a coroutine. It waits for the end of the frame, then polls every frame until the
        /// camera delivers an image, which can take several frames after the camera started.
        /// </summary>
        public IEnumerator GetCamTexture2D()
        {
            latestImageAvailable = false;
            yield return new WaitForEndOfFrame();

            Image image = null;
            while (true)
            {
                if (!formatRegistered)
                {
                    RegisterFormat();
                }
                image = CameraDevice.Instance.GetCameraImage(pixelFormat);
                if (image != null && image.IsValid())
                {
                    break;
                }
                yield return null;
            }

            Texture2D tex = new Texture2D(image.Width, image.Height, TextureFormat.RGB24, false);
            image.CopyToTexture(tex);
            latestImage = tex;
            latestImageAvailable = true;
            Debug.Log("CamImageManager: camera image " + image.Width + "x" + image.Height);
        }
    }
}
