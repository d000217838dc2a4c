using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.Universal.UI;
using de.garneno.EB.Mobile.EARGLE;

namespace de.garneno.EB.Mobile.UI
{
    /// <summary>
    /// Preview tile of a photo in the gallery. It sits beside the photo's ScreenshotWorker and shows
    /// the photo in the orientation it was taken in; a reload button appears when the worker was
    /// interrupted. The button's onClick is set to the worker's RetryDownload on the tile prefab.
    /// </summary>
    public class GalleryPrevManager : PrevManager
    {
        public Button reloadButton;

        private ScreenshotWorker worker;

        protected override void Awake()
        {
            base.Awake();
            worker = GetComponent<ScreenshotWorker>();
        }

        /// <summary>
        /// Turns the screen to the orientation the photo was taken in. A photo without a fixed
        /// orientation leaves the screen as it is.
        /// </summary>
        public void ForceScreenOrientation()
        {
            switch (worker.orientation)
            {
                case ScreenOrientation.Portrait:
                case ScreenOrientation.PortraitUpsideDown:
                case ScreenOrientation.LandscapeLeft:
                case ScreenOrientation.LandscapeRight:
                    Debug.Log("Force screen orientation: " + worker.orientation);
                    Screen.orientation = worker.orientation;
                    break;
            }
        }

        /// <summary>
        /// Shows or hides the reload button after delay seconds.
        /// </summary>
        public IEnumerator EnableReloadButton(bool enable, float delay)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);
            if (reloadButton != null)
            {
                reloadButton.gameObject.SetActive(enable);
                reloadButton.interactable = enable;
            }
            else
            {
                Debug.LogWarning(name + " has no reload button to " + (enable ? "show" : "hide"));
            }
        }
    }
}
