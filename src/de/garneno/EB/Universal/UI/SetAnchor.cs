/*
 * Forces a RectTransform's anchors and anchored Y position to the inspector values on every frame,
 * so any change made elsewhere lasts at most until the next Update.
 */
using UnityEngine;

namespace de.garneno.EB.Universal.UI
{
    public class SetAnchor : MonoBehaviour
    {
        public Vector2 anchorMax;
        public Vector2 anchorMin;
        public float rectPosY;
        private RectTransform rect;
        // Start is called before the first frame update
        void Start()
        {
            rect = GetComponent<RectTransform>();
            Debug.Log("Max: " + anchorMax);
            Debug.Log("Min: " + anchorMin);
        }

        // Update is called once per frame
        void Update()
        {
            // Each vector is written only when a component differs, so an unchanged rect is left
            // alone.
            if (rect.anchorMax.x != anchorMax.x || rect.anchorMax.y != anchorMax.y)
            {
                rect.anchorMax = anchorMax;
                Debug.Log("Anchor has changed");
            }
            if (rect.anchorMin.x != anchorMin.x || rect.anchorMin.y != anchorMin.y)
            {
                rect.anchorMin = anchorMin;
                Debug.Log("Anchor has changed");
            }
            if(rect.anchoredPosition.y != rectPosY)
            {
                Debug.Log("old: " + transform.position.y + " new: " + transform.position.y);

                // anchoredPosition is a struct, so Y is changed on a local copy and assigned back,
                // keeping X.
                var pos = rect.anchoredPosition;
                pos.y = rectPosY;
                rect.anchoredPosition = pos;
            }
        }
    }
}
