// Stand-in only (no Unity counterpart): the host API that plays the Unity player's part – frames, scene
// registry, reset – plus the engine's object registry and lifecycle dispatch used by the other stand-ins.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // ---------------- public host API ----------------
        public static float FrameSeconds { get; set; } = 0.01f;

        // Called at the start of each frame on the main thread (other stand-ins poll background work here).
        internal static event Action BeforeUpdate;
        // Called by Reset after the engine's own state is cleared (other stand-ins clear their statics here).
        internal static event Action OnReset;

        public static void Reset(string persistentDataPath)
        {
            s_mainThread = Thread.CurrentThread;
            s_deferActivation = 0;
            foreach (var go in s_gameObjects.ToArray())
                if (!go.m_destroyed && go.transform.m_parent == null) { try { DestroyNow(go); } catch (Exception e) { Console.WriteLine("[Reset] " + e); } }
            s_gameObjects.Clear(); s_destroyQueue.Clear(); s_delayedDestroy.Clear();
            Coroutines.s_running.Clear();
            s_scenes.Clear(); s_sceneOps.Clear(); s_loaded.Clear(); s_activeScene = 0; s_buildingScene = 0;
            s_messageCache.Clear();
            Time.ResetState(); Input.ResetState(); Screen.ResetState(); Display.ResetState(); Physics.ResetState(); Random.ResetState();
            Application.ResetState(persistentDataPath);
            PlayerPrefs.Load();
            lock (s_threadLogs) s_threadLogs.Clear();
            try { OnReset?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
        }

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            s_scenes[buildIndex] = new SceneDef { buildIndex = buildIndex, name = name, build = build };
        }

        // A template object standing in for a prefab asset: never active, in no scene; Instantiate copies it.
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name) { m_isPrefab = true };
            go.m_sceneHandle = 0;
            return go;
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static bool FramesUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
            return condition();
        }

        public static void Frame()
        {
            if (s_mainThread == null) s_mainThread = Thread.CurrentThread;
            Time.BeginFrame();
            Input.BeginFrame();
            DeliverThreadLogs();
            try { BeforeUpdate?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            ProcessSceneOps();
            for (int i = s_delayedDestroy.Count - 1; i >= 0; i--)
                if (Time.time >= s_delayedDestroy[i].Value) { Object.Destroy(s_delayedDestroy[i].Key); s_delayedDestroy.RemoveAt(i); }
            RunStarts();
            Physics.StepTriggers();
            // Unity's player also sends FixedUpdate on its fixed timestep, but this loop sends
            // only Update and LateUpdate by name.
            RunMessage("Update");
            Coroutines.Run(false);
            RunMessage("LateUpdate");
            Coroutines.Run(true);
            ProcessDestroyQueue();
            s_gameObjects.RemoveAll(g => g.m_destroyed);
            if (FrameSeconds > 0) Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
        }

        // ---------------- registry and lifecycle (internal) ----------------
        internal static Thread s_mainThread;
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        internal static readonly List<KeyValuePair<Object, float>> s_delayedDestroy = new List<KeyValuePair<Object, float>>();
        internal static int s_deferActivation;
        internal static bool IsMainThread => s_mainThread == null || Thread.CurrentThread == s_mainThread;

        internal static IEnumerable<Object> EnumerateLoaded(Type type, bool includeInactive)
        {
            foreach (var go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || go.transform.root.gameObject.m_isPrefab) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void RefreshActivation(GameObject go)
        {
            if (s_deferActivation > 0 || go.m_destroyed) return;
            foreach (var c in go.m_components.ToArray()) if (c.m_gameObject == (object)go) RefreshComponent(c);
            if (!go.activeInHierarchy)
                foreach (var co in Coroutines.s_running) if (!co.m_done && co.m_owner != null && co.m_owner.m_gameObject == (object)go) Coroutines.Finish(co);
            foreach (var ch in go.transform.m_children.ToArray()) RefreshActivation(ch.gameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            if (s_deferActivation > 0 || c.m_destroyed || c.m_gameObject == null) return;
            var go = c.m_gameObject;
            if (!c.m_awake && go.activeInHierarchy)
            {
                c.m_awake = true;
                Call(c, "Awake");
                if (c.m_destroyed) return;
            }
            bool want = c.m_awake && go.activeInHierarchy && c.StandInEnabled;
            if (want && !c.m_enabledState) { c.m_enabledState = true; Call(c, "OnEnable"); }
            else if (!want && c.m_enabledState) { c.m_enabledState = false; Call(c, "OnDisable"); }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 4; pass++)
            {
                bool any = false;
                foreach (var go in s_gameObjects.ToArray())
                {
                    if (go.m_destroyed) continue;
                    foreach (var c in go.m_components.ToArray())
                        if (c is Behaviour && !c.m_started && c.m_enabledState && !c.m_destroyed)
                        {
                            c.m_started = true; any = true;
                            var r = Call(c, "Start");
                            if (r is IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
                        }
                }
                if (!any) break;
            }
        }

        static void RunMessage(string msg)
        {
            foreach (var go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed) continue;
                foreach (var c in go.m_components.ToArray())
                    if (c is Behaviour && c.m_started && c.m_enabledState && !c.m_destroyed) Call(c, msg);
            }
        }

        // ---- destruction ----
        static void ProcessDestroyQueue()
        {
            for (int guard = 0; s_destroyQueue.Count > 0 && guard < 100; guard++)
            {
                var q = s_destroyQueue.ToArray(); s_destroyQueue.Clear();
                foreach (var o in q) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform t) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c) DestroyComponent(c);
            else o.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_enabledState) { c.m_enabledState = false; Call(c, "OnDisable"); }
            StopFor(c);
            if (c.m_awake) Call(c, "OnDestroy");
            c.m_destroyed = true;
            c.m_gameObject?.m_components.Remove(c);
        }

        static void StopFor(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            foreach (var co in Coroutines.s_running) if ((object)co.m_owner == mb) Coroutines.Finish(co);
        }

        static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>();
            void Collect(GameObject g) { if (g.m_destroyed || g.m_dying) return; all.Add(g); foreach (var ch in g.transform.m_children.ToArray()) Collect(ch.gameObject); }
            Collect(root);
            foreach (var g in all) g.m_dying = true; // activeInHierarchy is false from now on
            foreach (var g in all) foreach (var c in g.m_components.ToArray()) if (c.m_enabledState) { c.m_enabledState = false; Call(c, "OnDisable"); }
            foreach (var g in all) foreach (var c in g.m_components.ToArray()) { StopFor(c); if (c.m_awake && !c.m_destroyed) Call(c, "OnDestroy"); }
            foreach (var g in all) { g.m_destroyed = true; foreach (var c in g.m_components) c.m_destroyed = true; }
            var p = root.transform.m_parent;
            if (p != null) { p.m_children.Remove(root.transform); }
        }

        // ---- messages by reflection: most derived method of that name, any access ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_messageCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type t, string name, int argCount)
        {
            var key = (t, name, argCount);
            lock (s_messageCache)
            {
                if (s_messageCache.TryGetValue(key, out var mi)) return mi;
                for (var bt = t; bt != null && mi == null; bt = bt.BaseType)
                    foreach (var m in bt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition) { mi = m; break; }
                s_messageCache[key] = mi;
                return mi;
            }
        }

        internal static object Call(Component c, string msg, object arg = null, bool withArg = false)
        {
            var mi = FindMethod(c.GetType(), msg, withArg ? 1 : 0);
            if (mi == null) return null;
            if (withArg && arg != null && !mi.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) return null;
            try { return mi.Invoke(c, withArg ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            return null;
        }

        // ---- logs from other threads reach logMessageReceived on the main thread at the next frame ----
        internal static readonly List<object[]> s_threadLogs = new List<object[]>();
        static void DeliverThreadLogs()
        {
            object[][] q; lock (s_threadLogs) { q = s_threadLogs.ToArray(); s_threadLogs.Clear(); }
            foreach (var l in q) Application.RaiseLog((string)l[0], (string)l[1], (LogType)l[2]);
        }

        // ---------------- scenes ----------------
        internal class SceneDef { public int buildIndex; public string name; public Action build; }
        internal class SceneRecord { public int handle; public int buildIndex; public bool loaded; }
        internal class SceneOp { public bool load; public SceneDef def; public LoadSceneMode mode; public int handle; public AsyncOperation op; }
        internal const int DontDestroyOnLoadHandle = -1;
        static readonly Dictionary<int, SceneDef> s_scenes = new Dictionary<int, SceneDef>();
        static readonly List<SceneOp> s_sceneOps = new List<SceneOp>();
        internal static readonly List<SceneRecord> s_loaded = new List<SceneRecord>();
        static readonly SceneRecord s_ddolRecord = new SceneRecord { handle = DontDestroyOnLoadHandle, buildIndex = -1, loaded = true };
        internal static int s_activeScene, s_buildingScene;
        static int s_nextSceneHandle = 1;

        internal static int CurrentSceneHandle => s_buildingScene != 0 ? s_buildingScene : s_activeScene;

        internal static SceneRecord Record(int handle)
        {
            if (handle == DontDestroyOnLoadHandle) return s_ddolRecord;
            foreach (var r in s_loaded) if (r.handle == handle) return r;
            return null;
        }
        internal static SceneDef FindDef(int buildIndex) => s_scenes.TryGetValue(buildIndex, out var d) ? d : null;

        internal static AsyncOperation QueueLoad(SceneDef def, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_sceneOps.Add(new SceneOp { load = true, def = def, mode = mode, op = op });
            return op;
        }
        internal static AsyncOperation QueueUnload(int handle)
        {
            var op = new AsyncOperation();
            s_sceneOps.Add(new SceneOp { load = false, handle = handle, op = op });
            return op;
        }

        static void ProcessSceneOps()
        {
            while (s_sceneOps.Count > 0)
            {
                var so = s_sceneOps[0];
                s_sceneOps.RemoveAt(0);
                if (so.load) LoadNow(so); else UnloadNow(so.handle, so.op);
            }
        }

        static void LoadNow(SceneOp so)
        {
            if (so.mode == LoadSceneMode.Single)
            {
                foreach (var go in s_gameObjects.ToArray())
                    if (!go.m_destroyed && go.transform.m_parent == null && !go.m_isPrefab && go.m_sceneHandle != DontDestroyOnLoadHandle) DestroyNow(go);
                foreach (var r in s_loaded.ToArray()) { r.loaded = false; }
                s_loaded.Clear();
            }
            var rec = new SceneRecord { handle = s_nextSceneHandle++, buildIndex = so.def.buildIndex, loaded = true };
            s_loaded.Add(rec);
            if (so.mode == LoadSceneMode.Single || s_activeScene == 0 || Record(s_activeScene) == null) s_activeScene = rec.handle;
            int prevBuilding = s_buildingScene;
            s_buildingScene = rec.handle; s_deferActivation++;
            try { so.def.build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_deferActivation--; s_buildingScene = prevBuilding; }
            foreach (var go in s_gameObjects.ToArray())
                if (!go.m_destroyed && go.transform.m_parent == null) RefreshActivation(go);
            so.op.isDone = true;
        }

        static void UnloadNow(int handle, AsyncOperation op)
        {
            var rec = Record(handle);
            if (rec != null && handle != DontDestroyOnLoadHandle)
            {
                foreach (var go in s_gameObjects.ToArray())
                    if (!go.m_destroyed && go.transform.m_parent == null && go.m_sceneHandle == handle) DestroyNow(go);
                rec.loaded = false; s_loaded.Remove(rec);
                // UnloadNow has no check for the last loaded scene, unlike Unity, which refuses to
                // unload it and reports an error. When the list empties here, the active handle
                // drops to 0.
                if (s_activeScene == handle) s_activeScene = s_loaded.Count > 0 ? s_loaded[0].handle : 0;
            }
            op.isDone = true;
        }
    }
}
