/*
 * Slides a panel sideways inside its parent so only a strip as wide as the toggle button stays in
 * view, and slides it back on the next click. Start caches both RectTransforms, wires the button's
 * click to flip between Hide and Expand, then fires that click once so the panel starts hidden.
 * Both moves change only the horizontal offsets and keep the panel's width.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace de.garneno.EB.Android.UI
{
    public class HideExpandUI : MonoBehaviour
    {
        [Tooltip("Button for Hiding/Expanding")]
        public RectTransform btnRect;

        private bool hidden;
        private RectTransform rect;
        private RectTransform parentRect;
        void Start()
        {
            rect = this.GetComponent<RectTransform>();
            parentRect = transform.parent.GetComponent<RectTransform>();
            btnRect.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (hidden)
                {
                    Expand();
                }
                else
                {
                    Hide();
                }
            });

            // hidden starts false, so this first invoke hides the panel.
            btnRect.GetComponent<Button>().onClick.Invoke();
        }

        void Update()
        {

        }

        private void Hide()
        {
            float left = rect.offsetMin.x;
            float desiredLeft = parentRect.sizeDelta.x - (btnRect.sizeDelta.x);
            // Both edges shift by the same amount, so the width is kept: with parent 800, button
            // 50, left 300 and right 0, desiredLeft is 750 and right becomes 0 - (300 - 750) =
            // 450.
            float right = rect.offsetMax.x - (left - desiredLeft);
            rect.offsetMin = new Vector2(desiredLeft, rect.offsetMin.y);
            rect.offsetMax = new Vector2(right, rect.offsetMax.y);
            hidden = true;
        }

        private float GetWidth(RectTransform panel, RectTransform parent)
        {
            return parent.sizeDelta.x - panel.offsetMin.x + panel.offsetMax.x;
        }

        private void Expand()
        {
            // With the Hide example, GetWidth gives 800 - 750 + 450 = 500, so left returns to 300
            // and the right edge to 0.
            float left = parentRect.sizeDelta.x - GetWidth(rect, parentRect);
            float right = 0;
            rect.offsetMin = new Vector2(left, rect.offsetMin.y);
            rect.offsetMax = new Vector2(right, rect.offsetMax.y);
            hidden = false;
        }
    }
}
