// Stand-in for UnityEngine.GameObject: component container with active state, tag, layer, scene membership.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isPrefab, m_dying;
        internal int m_sceneHandle;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components ?? new Type[0], typeof(RectTransform)) >= 0)
        {
            if (components != null) foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_transform = (Transform)StandInNewComponent(rect ? typeof(RectTransform) : typeof(Transform));
            m_components.Add(m_transform);
            m_sceneHandle = EngineHost.CurrentSceneHandle;
            EngineHost.s_gameObjects.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || m_dying) return false;
                for (var t = m_transform; t != null; t = t.m_parent)
                {
                    var g = t.m_gameObject;
                    if (!g.m_activeSelf) return false;
                    if (t.m_parent == null && g.m_isPrefab) return false;
                }
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            EngineHost.RefreshActivation(this);
        }
        /// <summary>
        /// Any string is stored, even a tag that was never defined, and null becomes "Untagged".
        /// Unity throws when it is given a tag that is not defined.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
        /// <summary>
        /// This stub only compares strings, so a tag that was never defined just gives false. Unity
        /// reports an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string t) => m_tag == t;
        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }

        // ---- components ----
        internal Component StandInNewComponent(Type t)
        {
            var prev = Component.s_constructingFor; Component.s_constructingFor = this;
            try { var c = (Component)Activator.CreateInstance(t, true); c.m_gameObject = this; return c; }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Component.s_constructingFor = prev; }
        }
        internal Component StandInCreateComponent(Type t)
        {
            var c = StandInNewComponent(t);
            m_components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return m_transform;
            if (t == typeof(RectTransform)) { if (!(m_transform is RectTransform)) StandInMakeRect(); return m_transform; }
            if (t.IsAbstract || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("AddComponent: cannot add " + t); return null; }
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = StandInCreateComponent(t);
            EngineHost.RefreshComponent(c);
            return c;
        }
        void StandInMakeRect()
        {
            var old = m_transform;
            var rt = (RectTransform)StandInNewComponent(typeof(RectTransform));
            rt.m_localPosition = old.m_localPosition; rt.m_localRotation = old.m_localRotation; rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent; rt.m_children.AddRange(old.m_children);
            foreach (var ch in rt.m_children) ch.m_parent = rt;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            m_components[m_components.IndexOf(old)] = rt;
            m_transform = rt; old.m_destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            var c = GetComponent(type); if (c != null) return c;
            foreach (var ch in m_transform.m_children) { c = ch.gameObject.GetComponentInChildren(type, includeInactive); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectChildren(typeof(T), includeInactive, l); return l.ToArray(); }
        void CollectChildren<T>(Type type, bool includeInactive, List<T> l)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) l.Add((T)(object)c);
            foreach (var ch in m_transform.m_children) ch.gameObject.CollectChildren(type, includeInactive, l);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(type); if (c != null) return c;
            }
            return null;
        }

        // ---- static finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool abs = name.StartsWith("/"); if (abs) name = name.Substring(1);
            int slash = name.IndexOf('/');
            string first = slash < 0 ? name : name.Substring(0, slash);
            foreach (var go in EngineHost.s_gameObjects)
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (slash >= 0 || abs) { if (go.transform.m_parent != null || go.name != first) continue; }
                else if (go.name != name) continue;
                if (slash < 0) return go;
                var t = go.transform.Find(name.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }
}
