/*
 * Opens or closes a filter view. On opening, it first opens the material tab's view without
 * highlight and with only its first tab object. It then sets its own tab, sets a material view
 * animator state (1 open, 0 closed) and records the result in active.
 */
using UnityEngine;
using UnityEngine.UI;
using de.garneno.EB.Mobile.UI;
using de.garneno.EB.Enums;
using de.garneno.EB.DB;

namespace de.garneno.EB.Universal.UI
{
    public class FilterTabButton : TabButton
    {
        public Animator materialViewAnimator;
        public TabButton materialTabButton;
        public bool active = false;

        public override void EnableTabAndView(bool enable, bool withTabHiglight = true, int tabObjCount = int.MaxValue)
        {
            if(enable)
            {
                materialTabButton.EnableTabAndView(true, false, 1);
            }

            base.EnableTabAndView(enable, withTabHiglight, tabObjCount);

            materialViewAnimator.SetInteger("state", enable ? 1 : 0);


            active = enable;
        }
    }
}
