/*
 * Turns a finger's contacts with named trigger colliders on the TouchCollider layer into VRTK
 * trigger click, press and release on the controller events found in a parent, plus haptic pulses.
 * Trigger callbacks keep currentColliders as the colliders touched now and lastColliders as those
 * left since the previous Update. Update runs one step of a state machine over both lists and then
 * empties lastColliders. Each frame's result is kept in eventInLastFrame, so a press or release
 * can only follow a click or press, and LateUpdate sends at most one queued haptic pulse per
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;
using VRTK;

namespace UII
{
    public class TabletTouchEvents : MonoBehaviour
    {
        private enum Event { NOEVENT = 0, CLICK = 1, PRESS = 2, RELEASE = 3 }
        private static string HoverColliderName = "HoverCollider";
        private static string ClickColliderName = "ClickCollider";
        private static string BackwardColliderName = "BackwardCollider";
        /// <summary>
        /// currentEvent is reset to NOEVENT at the start of every check; eventInLastFrame holds the
        /// previous frame's result for CheckPress, CheckRelease and CheckColliderLoose.
        /// </summary>
        private Event currentEvent, eventInLastFrame;
        /// <summary>
        /// Set to one frame's deltaTime on a click and increased on each press frame: a click frame
        /// of 0.011 s followed by two press frames of 0.011 s gives 0.033.
        /// </summary>
        public float clickedSince;
        public bool isClicked;
        public List<Collider> currentColliders = new List<Collider>();
        public List<Collider> lastColliders = new List<Collider>();
        private VRTK_ControllerEvents events;
        /// <summary>
        /// Pulse strength queued during the frame; 0 means no pulse, and LateUpdate sends it and
        /// then resets it.
        /// </summary>
        private float hapticIntensity;

        void Start()
        {
            currentColliders = new List<Collider>();
            lastColliders = new List<Collider>();
            events = GetComponentInParent<VRTK_ControllerEvents>();
        }

        void Update()
        {
            CheckTouchInteractions();
            // Exits count for one frame only, so a single hover exit can start at most one click.
            lastColliders = new List<Collider>();
        }

        void LateUpdate()
        {
            if (hapticIntensity > 0)
            {
                VRTK_ControllerHaptics.TriggerHapticPulse(VRTK_ControllerReference.GetControllerReference(events.gameObject), hapticIntensity);
                hapticIntensity = 0;
            }
        }
        void OnTriggerEnter(Collider other)
        {
            // LayerMask.NameToLayer returns -1 when the layer does not exist, and then no collider
            // is added.
            if (other.gameObject.layer == LayerMask.NameToLayer("TouchCollider"))
            {
                currentColliders.Add(other);
            }
        }
        void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("TouchCollider"))
            {
                // Remove takes out one occurrence only; the exited collider is also remembered for
                // the next Update.
                currentColliders.Remove(other);
                lastColliders.Add(other);
            }
        }
        private void CheckTouchInteractions()
        {
            currentEvent = Event.NOEVENT;
            // Click is tested first, so leaving a hover collider into a click or backward collider
            // starts a new click even while pressing.
            if (CheckClick())
                OnTabletClick();
            else if (CheckPress())
                OnTabletPress();
            else if (CheckRelease())
                OnTabletRelease();
            else
                CheckColliderLoose();
            eventInLastFrame = currentEvent;
        }
        private void CheckColliderLoose()
        {
            // Catches the finger leaving all colliders from a click or press without passing
            // through hover alone. It fires once, because the event then stays NOEVENT.
            if ((eventInLastFrame == Event.CLICK || eventInLastFrame == Event.PRESS) && currentColliders.Count == 0)
                OnTabletRelease();
        }
        private bool CheckClick()
        {
            // A click needs the finger to have left a hover collider since the last Update and to
            // be inside a click or backward collider now.
            if (LastHoverCollider())
            {
                if (CurrentClickCollider() || CurrentBackwardCollider())
                {
                    currentEvent = Event.CLICK;
                    return true;
                }
            }
            return false;
        }
        private bool CheckPress()
        {
            if (eventInLastFrame == Event.CLICK || eventInLastFrame == Event.PRESS)
            {
                if (CurrentBackwardCollider() || CurrentClickCollider())
                {
                    currentEvent = Event.PRESS;
                    return true;
                }
            }
            return false;
        }
        private bool CheckRelease()
        {
            if (eventInLastFrame == Event.CLICK || eventInLastFrame == Event.PRESS)
            {
                if (CurrentJustHoverCollider())
                {
                    currentEvent = Event.RELEASE;
                    return true;
                }
            }
            return false;
        }
        private void OnTabletClick()
        {
            isClicked = true;
            events.OnTriggerClicked(new ControllerInteractionEventArgs());
            events.triggerClicked = true;
            events.triggerPressed = true;
            events.triggerHairlinePressed = true;
            events.triggerTouched = true;
            ClickHaptic();

            // Restarts the timer instead of adding to it, because a click begins a new contact.
            clickedSince = Time.deltaTime;
        }
        private void OnTabletPress()
        {
            isClicked = true;
            events.OnTriggerPressed(new ControllerInteractionEventArgs());
            events.triggerClicked = true;
            events.triggerPressed = true;
            events.triggerHairlinePressed = true;
            events.triggerTouched = true;
            // A weak 0.05 pulse on each press frame, against the full 1 queued by a click.
            hapticIntensity = 0.05f;

            clickedSince += Time.deltaTime;
        }
        private void OnTabletRelease()
        {
            events.OnTriggerReleased(new ControllerInteractionEventArgs());
            events.triggerClicked = false;
            events.triggerPressed = false;
            events.triggerHairlinePressed = false;
            events.triggerTouched = false;

            isClicked = false;
        }
        public void ClickHaptic()
        {
            hapticIntensity = 1f;
        }
        private bool ColliderNameInList(List<Collider> colliderList, string colName)
        {
            foreach (Collider col in colliderList)
            {
                if (col.name == colName)
                {
                    return true;
                }
            }
            return false;
        }
        private bool JustThisColliderInList(List<Collider> colliderList, string colName)
        {
            // True only for exactly one collider with that name: [HoverCollider] passes,
            // [HoverCollider, ClickCollider] does not.
            if (colliderList.Count == 1)
            {
                if (colliderList[0].name == colName)
                    return true;
            }
            return false;
        }
        private bool CurrentHoverCollider()
        {
            return ColliderNameInList(currentColliders, HoverColliderName);
        }
        private bool CurrentJustHoverCollider()
        {
            return JustThisColliderInList(currentColliders, HoverColliderName);
        }
        private bool LastHoverCollider()
        {
            return ColliderNameInList(lastColliders, HoverColliderName);
        }
        private bool CurrentClickCollider()
        {
            return ColliderNameInList(currentColliders, ClickColliderName);
        }
        private bool LastClickCollider()
        {
            return ColliderNameInList(lastColliders, ClickColliderName);
        }
        private bool CurrentBackwardCollider()
        {
            return ColliderNameInList(currentColliders, BackwardColliderName);
        }
        private bool LastBackwardCollider()
        {
            return ColliderNameInList(lastColliders, BackwardColliderName);
        }
    }
}
