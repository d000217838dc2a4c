/*
 * Hides a canvas group a few frames after the first touch that begins after the group was shown.
 * Setting Enabled to true shows the group and marks the touch that may still be down. Update waits
 * until every finger is lifted, and the next touch after that starts a delayed hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace de.garneno.EB.Universal.UI
{
    public class DisableCGOnClick : MonoBehaviour
    {
        public CanvasGroup cg;
        private bool _enabled = false;
        private bool stillHolding = false;
        private bool disabling = false;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value)
                {
                    cg.alpha = 1f;
                    cg.interactable = true;
                    cg.blocksRaycasts = true;
                    // The touch that opened the group may still be held; without this flag that
                    // same touch would close the group again at once.
                    stillHolding = true;
                }
                else
                {
                    cg.alpha = 0f;
                    cg.interactable = false;
                    cg.blocksRaycasts = false;
                }
                _enabled = value;
            }
        }

        void Awake()
        {
            Input.simulateMouseWithTouches = true;
            if (cg == null)
            {
                cg = GetComponent<CanvasGroup>();
            }
        }

        void Update()
        {
            // The flag clears only once no finger touches the screen, so only a fresh touch can
            // start the hide.
            if (stillHolding && Input.touchCount < 1)
            {
                stillHolding = false;
            }

            if (Enabled && !stillHolding && Input.touchCount > 0)
            {
                // This runs on every frame a touch is held. The disabling flag inside
                // DisableWithOffset keeps this to one pending hide.
                StartCoroutine(DisableWithOffset(5));
            }
        }

        private IEnumerator DisableWithOffset(int frameCount)
        {
            if (!disabling)
            {
                // The flag is set before the first yield, so coroutines started by later Update
                // calls during the delay exit at once. The group stays visible and clickable for
                // the frameCount frames of waiting (5 from Update).
                disabling = true;
                Debug.Log("ANDROID: Will disable DeleteBtn");
                // Multi Frame delay
                for (int frame = 0; frame < frameCount; frame++)
                {
                    yield return null;
                }
                Enabled = false;
                Debug.Log("ANDROID: Disable DeleteBtn");
                disabling = false;
            }
        }
    }
}
