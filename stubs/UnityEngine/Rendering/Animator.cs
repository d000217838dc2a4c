// Stand-in for UnityEngine.Animator, ParticleSystem and ReflectionProbe: they keep what is set on them (animator parameters readable back); nothing animates or renders.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
}

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }
    }

    public partial class ParticleSystem : Component
    {
        [System.NonSerialized] bool playing;
        public bool isPlaying { get { return playing; } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public void Clear() { }
    }

    public partial class ReflectionProbe : Behaviour
    {
        Rendering.ReflectionProbeRefreshMode m_RefreshMode = Rendering.ReflectionProbeRefreshMode.OnAwake;
        [System.NonSerialized] int renders;
        public Rendering.ReflectionProbeRefreshMode refreshMode { get { return m_RefreshMode; } set { m_RefreshMode = value; } }
        // Returns the render id; the render finishes at once.
        public int RenderProbe() { return ++renders; }
    }
}
