// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are builders the host
// registers (EngineHost.RegisterScene); loads and unloads happen at the start of a following frame.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public partial struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        EngineHost.SceneRecord Rec => EngineHost.Record(m_Handle);
        public int handle => m_Handle;
        public bool isLoaded => Rec?.loaded ?? false;
        public bool IsValid() => Rec != null;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static partial class SceneManager
    {
        public static Scene GetSceneByBuildIndex(int i) { foreach (var r in EngineHost.s_loaded) if (r.buildIndex == i) return new Scene(r.handle); return default; }

        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var d = EngineHost.FindDef(sceneBuildIndex);
            if (d == null) { Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings."); return null; }
            return EngineHost.QueueLoad(d, mode);
        }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) throw new ArgumentException("Scene to unload is invalid");
            return EngineHost.QueueUnload(scene.handle);
        }
    }
}
