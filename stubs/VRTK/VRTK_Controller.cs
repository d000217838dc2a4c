// Stand-in for VRTK 3 VRTK_ControllerReference and VRTK_ControllerHaptics: a reference names a
// controller object; haptic pulses are recorded (no device) so the host can read them.
using System.Collections.Generic;
using UnityEngine;

namespace VRTK
{
    public partial class VRTK_ControllerReference
    {
        public VRTK_ControllerReference(GameObject controller) { scriptAlias = controller; }

        public GameObject scriptAlias { get; private set; }

        public static VRTK_ControllerReference GetControllerReference(GameObject controller)
        {
            return controller == null ? null : new VRTK_ControllerReference(controller);
        }

        public static bool IsValid(VRTK_ControllerReference controllerReference)
        {
            return controllerReference != null && controllerReference.scriptAlias != null;
        }
    }

    public static partial class VRTK_ControllerHaptics
    {
        /// <summary>Stand-in only: one sent pulse.</summary>
        public struct Pulse
        {
            public GameObject controller;
            public float strength;
        }

        /// <summary>Stand-in only: the pulses sent to a valid controller, oldest first; the last 1000 are kept
        /// (the host may Clear it).</summary>
        public static readonly List<Pulse> SentPulses = new List<Pulse>();

        /// <summary>Strength is clamped to 0..1, as VRTK does.</summary>
        public static void TriggerHapticPulse(VRTK_ControllerReference controllerReference, float strength)
        {
            if (!VRTK_ControllerReference.IsValid(controllerReference)) return;
            if (SentPulses.Count >= 1000) SentPulses.RemoveAt(0);
            SentPulses.Add(new Pulse
            {
                controller = controllerReference.scriptAlias,
                strength = Mathf.Clamp01(strength)
            });
        }
    }
}
