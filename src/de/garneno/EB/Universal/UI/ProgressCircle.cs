using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// A radial progress display with a heading. The circle is a filled Image that is shown only while
    /// progress lies between 0 and 1; the heading is text the caller sets.
    /// </summary>
    public class ProgressCircle : MonoBehaviour
    {
        public Text heading;
        [Tooltip("Filled image drawing the circle; the Image on this object if empty")]
        public Image circle;
        [Tooltip("Shows the progress in percent; optional")]
        public Text percentage;

        private float _progress;

        /// <summary>
        /// Clamped to 0..1.
        /// </summary>
        public float progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = Mathf.Clamp01(value);
                UpdateDisplay();
            }
        }

        private void Awake()
        {
            if (circle == null)
                circle = GetComponent<Image>();
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            bool running = _progress > 0f && _progress < 1f;
            if (circle != null)
            {
                circle.fillAmount = _progress;
                circle.enabled = running;
            }
            if (percentage != null)
                percentage.text = running ? Mathf.RoundToInt(_progress * 100f) + "%" : string.Empty;
        }
    }
}
