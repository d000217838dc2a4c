// Stand-in for UnityEngine.Animator, ParticleSystem, ReflectionProbe and Light: they keep what is set on them (animator parameters readable back); nothing animates or renders.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeRefreshMode { OnAwake = 0, EveryFrame = 1, ViaScripting = 2 }
    public enum ReflectionProbeMode { Baked = 0, Realtime = 1, Custom = 2 }
}

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        [System.NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [System.NonSerialized] readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        [System.NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [System.NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { bool v; return bools.TryGetValue(name, out v) && v; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { int v; return ints.TryGetValue(name, out v) ? v : 0; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetTrigger(string name) { triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        // Stand-in only: whether a trigger is set and not yet reset.
        public bool IsTriggerSet(string name) { return triggers.Contains(name); }

        // Stand-in only: the state last given to Play.
        public string currentStateName { get; private set; }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { currentStateName = stateName; }
    }

    public partial class ParticleSystem : Component
    {
        bool m_PlayOnAwake = true;
        [System.NonSerialized] bool playing, paused;
        public bool isPlaying { get { return playing; } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !playing && !paused; } }
        public int particleCount { get { return 0; } }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { playing = true; paused = false; }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { if (playing) { playing = false; paused = true; } }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { playing = false; paused = false; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }
    }

    public partial class ReflectionProbe : Behaviour
    {
        Rendering.ReflectionProbeRefreshMode m_RefreshMode = Rendering.ReflectionProbeRefreshMode.OnAwake;
        Rendering.ReflectionProbeMode m_Mode = Rendering.ReflectionProbeMode.Baked;
        [System.NonSerialized] int renders;
        public Rendering.ReflectionProbeRefreshMode refreshMode { get { return m_RefreshMode; } set { m_RefreshMode = value; } }
        public Rendering.ReflectionProbeMode mode { get { return m_Mode; } set { m_Mode = value; } }
        // Returns the render id; the render finishes at once.
        public int RenderProbe() { return RenderProbe(null); }
        public int RenderProbe(RenderTexture targetTexture) { return ++renders; }
        public bool IsFinishedRendering(int renderId) { return renderId <= renders; }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public partial class Light : Behaviour
    {
        LightType m_Type = LightType.Point;
        Color m_Color = Color.white;
        float m_Intensity = 1f;
        float m_Range = 10f;
        public LightType type { get { return m_Type; } set { m_Type = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
    }
}
