// Stand-in for the SteamVR Unity plugin (SteamVR_Controller, SteamVR_TrackedObject,
// Valve.VR.InteractionSystem.Interactable): no headset; a controller device is its index.
using UnityEngine;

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
    /// <summary>One tracked device.</summary>
    public partial class Device
    {
        public Device(uint i) { index = i; }

        public uint index { get; private set; }
    }

    private static readonly Device[] devices = new Device[16];

    /// <summary>The device at that index (0..15), the same object every time.</summary>
    public static Device Input(int deviceIndex)
    {
        if (deviceIndex < 0 || deviceIndex >= devices.Length) return null;
        return devices[deviceIndex] ?? (devices[deviceIndex] = new Device((uint)deviceIndex));
    }
}
