// Stand-in for VRTK 3 VRTK_ControllerEvents and its event types: plain component; no device polling,
// the host (or the project's code) raises the events with the public On... methods and sets the flags.
using UnityEngine;

namespace VRTK
{
    public partial struct ControllerInteractionEventArgs
    {
        public VRTK_ControllerReference controllerReference;
    }

    public delegate void ControllerInteractionEventHandler(object sender, ControllerInteractionEventArgs e);

    public partial class VRTK_ControllerEvents : MonoBehaviour
    {
        public bool triggerPressed;
        public bool triggerTouched;
        public bool triggerHairlinePressed;
        public bool triggerClicked;
        public bool touchpadPressed;

        public event ControllerInteractionEventHandler TriggerPressed;
        public event ControllerInteractionEventHandler TriggerReleased;
        public event ControllerInteractionEventHandler TriggerClicked;
        public event ControllerInteractionEventHandler TouchpadPressed;
        public event ControllerInteractionEventHandler TouchpadReleased;

        public virtual void OnTriggerPressed(ControllerInteractionEventArgs e) { TriggerPressed?.Invoke(this, e); }
        public virtual void OnTriggerReleased(ControllerInteractionEventArgs e) { TriggerReleased?.Invoke(this, e); }
        public virtual void OnTriggerClicked(ControllerInteractionEventArgs e) { TriggerClicked?.Invoke(this, e); }
        public virtual void OnTouchpadPressed(ControllerInteractionEventArgs e) { TouchpadPressed?.Invoke(this, e); }
        public virtual void OnTouchpadReleased(ControllerInteractionEventArgs e) { TouchpadReleased?.Invoke(this, e); }
    }
}
