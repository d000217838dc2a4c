// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are builders the host
// registers (EngineHost.RegisterScene); loads and unloads happen at the start of a following frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public partial struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        EngineHost.SceneRecord Rec => EngineHost.Record(m_Handle);
        public int handle => m_Handle;
        public int buildIndex => Rec?.buildIndex ?? -1;
        public string name => Rec?.name;
        public string path => Rec == null ? null : "Assets/Scenes/" + Rec.name + ".unity";
        public bool isLoaded => Rec?.loaded ?? false;
        public bool IsValid() => Rec != null;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects() { var l = new List<GameObject>(); GetRootGameObjects(l); return l.ToArray(); }
        public void GetRootGameObjects(List<GameObject> roots)
        {
            roots.Clear();
            foreach (var go in EngineHost.s_gameObjects)
                if (!go.m_destroyed && go.transform.m_parent == null && !go.m_isPrefab && go.m_sceneHandle == m_Handle) roots.Add(go);
        }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static partial class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) { try { sceneLoaded?.Invoke(s, m); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseUnloaded(Scene s) { try { sceneUnloaded?.Invoke(s); } catch (Exception e) { Debug.LogException(e); } }
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }

        public static int sceneCount => EngineHost.s_loaded.Count;
        public static int sceneCountInBuildSettings => EngineHost.SceneDefCount;
        public static Scene GetActiveScene() => new Scene(EngineHost.s_activeScene);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene(); EngineHost.s_activeScene = scene.handle;
            try { activeSceneChanged?.Invoke(old, scene); } catch (Exception e) { Debug.LogException(e); }
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(EngineHost.s_loaded[index].handle);
        public static Scene GetSceneByName(string name) { foreach (var r in EngineHost.s_loaded) if (r.name == name) return new Scene(r.handle); return default; }
        public static Scene GetSceneByBuildIndex(int i) { foreach (var r in EngineHost.s_loaded) if (r.buildIndex == i) return new Scene(r.handle); return default; }

        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex, mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            var d = EngineHost.FindDef(sceneBuildIndex);
            if (d == null) { Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings."); return null; }
            return EngineHost.QueueLoad(d, mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var d = EngineHost.FindDef(sceneName);
            if (d == null) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."); return null; }
            return EngineHost.QueueLoad(d, mode);
        }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || !scene.isLoaded) throw new ArgumentException("Scene to unload is invalid");
            return EngineHost.QueueUnload(scene.handle);
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => UnloadSceneAsync(scene);
    }
}
