// Stand-in for the SteamVR Unity plugin (SteamVR_Controller, SteamVR_TrackedObject, Valve.VR.EVRButtonId,
// Valve.VR.InteractionSystem.Interactable): no headset; controller buttons are state the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public enum EVRButtonId
    {
        k_EButton_System = 0,
        k_EButton_ApplicationMenu = 1,
        k_EButton_Grip = 2,
        k_EButton_Axis0 = 32,
        k_EButton_Axis1 = 33,
        k_EButton_SteamVR_Touchpad = 32,
        k_EButton_SteamVR_Trigger = 33,
    }
}

namespace Valve.VR.InteractionSystem
{
    /// <summary>Marks an object the hands can hover and grab; plain component.</summary>
    public partial class Interactable : MonoBehaviour
    {
    }
}

public partial class SteamVR_TrackedObject : MonoBehaviour
{
    public enum EIndex
    {
        None = -1, Hmd = 0, Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8,
        Device9, Device10, Device11, Device12, Device13, Device14, Device15
    }

    public EIndex index;
}

public static partial class SteamVR_Controller
{
    public static class ButtonMask
    {
        public const ulong System = 1ul << (int)Valve.VR.EVRButtonId.k_EButton_System;
        public const ulong ApplicationMenu = 1ul << (int)Valve.VR.EVRButtonId.k_EButton_ApplicationMenu;
        public const ulong Grip = 1ul << (int)Valve.VR.EVRButtonId.k_EButton_Grip;
        public const ulong Axis0 = 1ul << (int)Valve.VR.EVRButtonId.k_EButton_Axis0;
        public const ulong Axis1 = 1ul << (int)Valve.VR.EVRButtonId.k_EButton_Axis1;
        public const ulong Touchpad = 1ul << (int)Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad;
        public const ulong Trigger = 1ul << (int)Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger;
    }

    /// <summary>One tracked device. The host sets what the hardware would report (SetButton, SetTouch,
    /// SetAxis); like SteamVR, the state is sampled once per frame, so GetPressDown/Up hold for the frame
    /// in which the sampled state changed.</summary>
    public partial class Device
    {
        private ulong hostPressed, hostTouched, pressed, touched, prevPressed, prevTouched;
        private int sampledFrame = -1;
        private readonly Dictionary<Valve.VR.EVRButtonId, Vector2> axes = new Dictionary<Valve.VR.EVRButtonId, Vector2>();

        public Device(uint i) { index = i; }

        public uint index { get; private set; }

        /// <summary>Stand-in only: the last haptic pulse asked for (microseconds) and the frame it was asked in.</summary>
        public ushort lastHapticPulseMicroseconds { get; private set; }
        public int lastHapticPulseFrame { get; private set; } = -1;

        /// <summary>Stand-in only: press or release the buttons in buttonMask.</summary>
        public void SetButton(ulong buttonMask, bool down) { hostPressed = down ? hostPressed | buttonMask : hostPressed & ~buttonMask; }
        /// <summary>Stand-in only: touch or untouch the buttons in buttonMask.</summary>
        public void SetTouch(ulong buttonMask, bool down) { hostTouched = down ? hostTouched | buttonMask : hostTouched & ~buttonMask; }
        /// <summary>Stand-in only: an axis value (touchpad position, trigger in x).</summary>
        public void SetAxis(Valve.VR.EVRButtonId buttonId, Vector2 value) { axes[buttonId] = value; }

        private void Sample()
        {
            if (sampledFrame == Time.frameCount) return;
            sampledFrame = Time.frameCount;
            prevPressed = pressed; prevTouched = touched;
            pressed = hostPressed; touched = hostTouched;
        }

        public bool GetPress(ulong buttonMask) { Sample(); return (pressed & buttonMask) != 0; }
        public bool GetPressDown(ulong buttonMask) { Sample(); return (pressed & buttonMask) != 0 && (prevPressed & buttonMask) == 0; }
        public bool GetPressUp(ulong buttonMask) { Sample(); return (pressed & buttonMask) == 0 && (prevPressed & buttonMask) != 0; }
        public bool GetTouch(ulong buttonMask) { Sample(); return (touched & buttonMask) != 0; }
        public bool GetTouchDown(ulong buttonMask) { Sample(); return (touched & buttonMask) != 0 && (prevTouched & buttonMask) == 0; }
        public bool GetTouchUp(ulong buttonMask) { Sample(); return (touched & buttonMask) == 0 && (prevTouched & buttonMask) != 0; }

        public bool GetPress(Valve.VR.EVRButtonId buttonId) { return GetPress(1ul << (int)buttonId); }
        public bool GetPressDown(Valve.VR.EVRButtonId buttonId) { return GetPressDown(1ul << (int)buttonId); }
        public bool GetPressUp(Valve.VR.EVRButtonId buttonId) { return GetPressUp(1ul << (int)buttonId); }
        public bool GetTouch(Valve.VR.EVRButtonId buttonId) { return GetTouch(1ul << (int)buttonId); }

        public Vector2 GetAxis(Valve.VR.EVRButtonId buttonId = Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad)
        {
            Vector2 v;
            return axes.TryGetValue(buttonId, out v) ? v : Vector2.zero;
        }

        public void TriggerHapticPulse(ushort durationMicroSec = 500, Valve.VR.EVRButtonId buttonId = Valve.VR.EVRButtonId.k_EButton_SteamVR_Touchpad)
        {
            lastHapticPulseMicroseconds = durationMicroSec;
            lastHapticPulseFrame = Time.frameCount;
        }
    }

    private static readonly Device[] devices = new Device[16];

    /// <summary>The device at that index (0..15), the same object every time.</summary>
    public static Device Input(int deviceIndex)
    {
        if (deviceIndex < 0 || deviceIndex >= devices.Length) return null;
        return devices[deviceIndex] ?? (devices[deviceIndex] = new Device((uint)deviceIndex));
    }
}
