/*
 * Shows or hides a set of canvas groups together, using the first group's interactable flag as the
 * current state. It remembers the last state so ReactivateCGs can bring hidden groups back.
 */
using de.garneno.EB.Mobile.UI;
using UnityEngine;

namespace de.garneno.EB.Mobile.UI
{
    public class ToggleCanvas : MonoBehaviour
    {
        public CanvasGroup[] cgs;
        public PhotoTabManager photoTabManager;
        bool activated = true;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void ToggleCGs()
        {
            // The flip is based on cgs[0] alone, so cgs needs at least one entry.
            bool activate = !cgs[0].interactable;

            foreach (CanvasGroup cg in cgs)
            {
                cg.alpha = activate ? 1 : 0;
                cg.interactable = activate;
                cg.blocksRaycasts = activate;
            }

            activated = activate;

        }

        public void ReactivateCGs()
        {
            // Only acts when the last toggle hid the groups.
            if (!activated)
            {
                ToggleCGs();
            }
        }
    }
}
