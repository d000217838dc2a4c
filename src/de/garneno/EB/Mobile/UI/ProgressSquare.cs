using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.EB.Mobile.UI
{
    /// <summary>
    /// Progress of a photo's processing, drawn as a filled square around its tile. -1 marks an
    /// interrupted job: the square keeps its fill and turns interruptedColor. At 1 it is hidden.
    /// </summary>
    public class ProgressSquare : MonoBehaviour
    {
        [Tooltip("Filled image drawing the square; the Image on this object if empty")]
        public Image square;
        public Color progressColor = Color.white;
        public Color interruptedColor = Color.red;

        private float progress;

        public float Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value < 0 ? -1f : Mathf.Clamp01(value);
                UpdateSquare();
            }
        }

        private void UpdateSquare()
        {
            // Looked up here rather than in Awake: the worker beside it may set Progress first.
            if (square == null)
                square = GetComponent<Image>();
            if (square == null)
                return;
            if (progress < 0)
            {
                square.color = interruptedColor;
                square.enabled = true;
            }
            else
            {
                square.color = progressColor;
                square.fillAmount = progress;
                square.enabled = progress < 1f;
            }
        }
    }
}
