// Stand-in for UnityEngine.Object: Unity null semantics (== / implicit bool after Destroy), Destroy at frame end,
// DontDestroyOnLoad, Instantiate (copies like Unity's serialisation), FindObjectOfType(s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>
        /// Instantiate clones a GameObject tree and then copies fields by reflection through a map
        /// from each source object to its clone, so references into the copied tree point at the
        /// copies and all other references stay shared; activation waits until copying and
        /// placement are done.
        /// </summary>
        static int s_nextId;
        internal int m_instanceId = Interlocked.Increment(ref s_nextId);
        internal bool m_destroyed;
        string m_name;

        public string name { get => StandInGetName(); set => StandInSetName(value); }
        internal virtual string StandInGetName() => m_name ?? "";
        internal virtual void StandInSetName(string v) { m_name = v; }
        public int GetInstanceID() => m_instanceId;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }
        public override int GetHashCode() => m_instanceId;

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) EngineHost.s_delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            else if (!EngineHost.s_destroyQueue.Contains(obj)) EngineHost.s_destroyQueue.Add(obj);
        }
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored and the object is destroyed at once, whereas
        /// Unity refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineHost.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_sceneHandle = EngineHost.DontDestroyOnLoadHandle;
        }

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in EngineHost.EnumerateLoaded(type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var l = new List<T>(); foreach (var o in EngineHost.EnumerateLoaded(typeof(T), includeInactive)) l.Add((T)o); return l.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => new List<Object>(EngineHost.EnumerateLoaded(type, includeInactive)).ToArray();

        // ---- instantiation ----
        public static Object Instantiate(Object original) => Instantiation.Run(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiation.Run(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Instantiation.Run(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiation.Run(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Instantiation.Run(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        // Copy of a non-GameObject, non-Component object (Material, Texture, ...). Owners may override.
        internal virtual Object StandInClone()
        {
            var c = (Object)MemberwiseClone();
            c.m_instanceId = Interlocked.Increment(ref s_nextId);
            c.m_destroyed = false;
            for (var t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    if (v is Array a) f.SetValue(c, a.Clone());
                    else if (v != null && v.GetType().IsGenericType && v.GetType().Namespace == "System.Collections.Generic" && v is IEnumerable)
                    {
                        try { f.SetValue(c, Activator.CreateInstance(v.GetType(), v)); } catch { }
                    }
                }
            return c;
        }
    }

    // Unity-like serialisation copy used by Object.Instantiate.
    internal static class Instantiation
    {
        internal static Object Run(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var c = original.StandInClone();
                c.name = original.name + "(Clone)";
                return c;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            EngineHost.s_deferActivation++;
            GameObject root;
            try
            {
                root = CloneTree(srcGo, map, pairs);
                root.name = srcGo.name + "(Clone)";
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
                var st = srcGo.transform; var dt = root.transform;
                if (parent != null)
                {
                    if (worldSpace) { dt.position = st.position; dt.rotation = st.rotation; dt.localScale = st.lossyScale; dt.SetParent(parent, true); }
                    else dt.SetParent(parent, false);
                }
                else if (!(dt is RectTransform)) { dt.localPosition = st.position; dt.localRotation = st.rotation; }
                if (pos.HasValue) dt.position = pos.Value;
                if (rot.HasValue) dt.rotation = rot.Value;
            }
            finally { EngineHost.s_deferActivation--; }
            EngineHost.RefreshActivation(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform);
            dst.m_activeSelf = src.m_activeSelf; dst.tag = src.tag; dst.layer = src.layer;
            map[src] = dst; map[src.transform] = dst.transform;
            src.transform.StandInCopyTo(dst.transform);
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = dst.StandInCreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
                if (c is Collider col) ((Collider)nc).m_enabled = col.m_enabled;
                map[c] = nc; pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var ch in src.transform.m_children.ToArray())
            {
                var cd = CloneTree(ch.gameObject, map, pairs);
                cd.transform.m_parent = dst.transform; dst.transform.m_children.Add(cd.transform);
            }
            return dst;
        }

        static bool IsCoreType(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(Collider);

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsCoreType(t)) continue;
                // Types from this assembly and UnityEvents copy every field, private and
                // unserialised ones included, so a cloned UnityEvent keeps listeners added at run
                // time, which Unity's Instantiate does not copy.
                bool native = t.Assembly == typeof(Object).Assembly || IsUnityEvent(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!native)
                    {
                        if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                        if (!IsSerializable(f.FieldType)) continue;
                    }
                    try { f.SetValue(dst, CopyValue(f.GetValue(src), map, depth)); } catch (Exception) { }
                }
            }
        }

        static bool IsSerializable(Type ft)
        {
            // Any value type passes this check, and nested collections such as int[][] or
            // List<List<int>> pass through the recursion, whereas Unity serialises neither a user
            // struct without [Serializable] nor a collection of collections.
            if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string) || ft.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(ft)) return true;
            if (ft.IsArray) return ft.GetArrayRank() == 1 && IsSerializable(ft.GetElementType());
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(ft.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(ft) || ft.IsInterface || ft == typeof(object)) return false;
            if (ft.Namespace != null && ft.Namespace.StartsWith("System")) return false;
            return IsDeepClass(ft);
        }

        static bool IsDeepClass(Type ft) => (ft.IsDefined(typeof(SerializableAttribute), false) && !ft.IsAbstract) || IsUnityEvent(ft);
        // UnityEvent and its subclasses: all their fields (listeners too) are copied, listener targets remapped.
        static bool IsUnityEvent(Type ft)
        {
            for (var b = ft; b != null; b = b.BaseType) if (b.Name.StartsWith("UnityEvent")) return true;
            return false;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is Delegate d) return Remap(d, map);
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth));
                return nl;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic" && v is IEnumerable)
            {
                try { return Activator.CreateInstance(t, v); } catch { return v; }
            }
            // The copy is built from the value's runtime class, so a subclass stays a subclass,
            // whereas Unity without SerializeReference copies only the fields of the declared
            // field type.
            if (IsDeepClass(t))
            {
                if (depth > 10) return v;
                object n;
                try { n = Activator.CreateInstance(t, true); } catch { n = FormatterServices.GetUninitializedObject(t); }
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }

        static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
        {
            var list = d.GetInvocationList();
            if (list.Length > 1) { Delegate r = null; foreach (var x in list) r = Delegate.Combine(r, Remap(x, map)); return r; }
            if (d.Target is Object o && map.TryGetValue(o, out var n))
            {
                try { return Delegate.CreateDelegate(d.GetType(), n, d.Method); } catch { }
            }
            return d;
        }
    }

}
