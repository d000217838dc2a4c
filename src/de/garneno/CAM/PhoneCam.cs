/*
 * Shows a rear camera feed on a UI RawImage. Start keeps the screen awake and starts the camera.
 * While the camera runs, Update matches the image's aspect ratio, mirroring and rotation to the
 * camera each frame. ContinueWebCam and FreezeWebCam resume and pause the feed and do nothing when
 * no rear camera was found.
 */
using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.CAM
{
    public class PhoneCam : MonoBehaviour
    {
        public RawImage background;
        public AspectRatioFitter fit;

        private WebCamTexture backCam;
        private Texture defaultBackground;

        private bool camAvailable;
        private bool camRunning;

        void Start()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            StartWebCam();
        }

        private void Update()
        {
            if (!camAvailable || !camRunning)
                return;
            // Float division, so a 1280 by 720 feed gives the fitter a ratio of about 1.78.
            float ratio = (float)backCam.width / backCam.height;
            fit.aspectRatio = ratio;

            float scaleY = backCam.videoVerticallyMirrored ? -1f : 1f;
            background.rectTransform.localScale = new Vector3(1f, scaleY, 1f);

            // Negated to undo the reported rotation, e.g. a 90 degree video is turned -90 degrees
            // about Z.
            int orient = -backCam.videoRotationAngle;
            background.rectTransform.localEulerAngles = new Vector3(0, 0, orient);
        }
        public void ContinueWebCam()
        {
            if (camAvailable)
            {
                backCam.Play();
                camRunning = true;
            }
        }
        public void FreezeWebCam()
        {
            if (camAvailable)
            {
                backCam.Pause();
                camRunning = false;
            }
        }

        void StartWebCam()
        {
            defaultBackground = background.texture;
            WebCamDevice[] devices = WebCamTexture.devices;

            if (devices.Length == 0)
            {
                Debug.Log("No camera deteceted");
                camAvailable = false;
                camRunning = false;
                return;
            }

            // There is no break, so with several rear cameras the last one listed is used. The
            // requested size is the screen's, which the device may not match exactly.
            for (int i = 0; i < devices.Length; i++)
            {
                if (!devices[i].isFrontFacing)
                {
                    backCam = new WebCamTexture(devices[i].name, Screen.width, Screen.height);
                }
            }

            // Both flags stay false here, so Update and the pause and resume methods do nothing.
            if (backCam == null)
            {
                Debug.Log("Unable to find back camera");
                return;
            }
            backCam.Play();

            background.texture = backCam;

            camRunning = true;
            camAvailable = true;
        }
    }
}
