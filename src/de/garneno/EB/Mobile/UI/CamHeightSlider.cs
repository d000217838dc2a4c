using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.Mobile.EARGLE;

namespace de.garneno.EB.Mobile.UI
{
    /// <summary>
    /// Drives camera height from a Slider on the same object and mirrors it to the label, the
    /// selected photo worker and the camera.
    /// </summary>
    public class CamHeightSlider : MonoBehaviour
    {

        public float Height
        {
            get
            {
                return slider.value;
            }
        }

        public Text heightIndicator;

        public PhotoTabManager photoTabManager;

        public EARGLECam eargleCam;

        Slider slider;

        // Awake, so Height can be read by PhotoTabManager.Start when it loads saved photos.
        void Awake()
        {
            slider = GetComponent<Slider>();
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Must be called after Awake, since slider is fetched there; each call adds another
        /// listener, so repeated calls repeat the writes.
        /// </summary>
        public void SetCallbacks()
        {
            slider.onValueChanged.AddListener(a =>
            {
                WriteHeightToIndicator(slider.value);
                WriteHeightToActiveWorker(slider.value);
                WriteHeightToCam(slider.value);
            });
        }

        public void SetSliderToHeight(float height)
        {
            // Setting value raises onValueChanged when listeners exist, which then also writes to
            // the worker and camera.
            slider.value = height;
            WriteHeightToIndicator(height);
        }

        void WriteHeightToIndicator(float height)
        {
            // Two decimals, e.g. 1.5 shows "1.50 m".
            heightIndicator.text = height.ToString("F2") + " m";
        }

        void WriteHeightToActiveWorker(float height)
        {
            // A negative id means no photo is selected, so nothing is stored.
            if (photoTabManager.SelectedId > -1)
            {
                photoTabManager.SelectedWorker.camHeight = height;
            }
        }

        void WriteHeightToCam(float height)
        {
            eargleCam.SetCamHeight(height);
        }
    }
}
