// Stand-in for UnityEngine.Transform and RectTransform: parent/child hierarchy with local and world
// position/rotation/scale; RectTransform adds anchors/pivot/sizeDelta layout relative to the parent rect.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        protected Transform() { }

        internal virtual Vector3 StandInGetLocalPosition() => m_localPosition;
        internal virtual void StandInSetLocalPosition(Vector3 v) { m_localPosition = v; }
        internal virtual void StandInCopyTo(Transform d) { d.m_localPosition = m_localPosition; d.m_localRotation = m_localRotation; d.m_localScale = m_localScale; }

        public Vector3 localPosition { get => StandInGetLocalPosition(); set { StandInSetLocalPosition(value); } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; } }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(localPosition, m_localRotation, m_localScale); return m_parent == null ? m : m_parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        // ---- hierarchy ----
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        /// <summary>
        /// Enumerates a copy of the child list, so children added, moved or removed inside a
        /// foreach leave the loop unchanged; Unity's enumerator walks the live children by index,
        /// where such changes can skip or repeat elements.
        /// </summary>
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (Object.IsNull(p)) p = null;
            if (p == m_parent) return;
            for (var t = p; t != null; t = t.m_parent) if (t == this) { Debug.LogError("SetParent: cannot parent a transform to its own child."); return; }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 wp = position, ls = lossyScale; Quaternion wr = rotation;
            int sceneHandle = root.gameObject.m_sceneHandle;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this); else gameObject.m_sceneHandle = sceneHandle;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x != 0 ? ls.x / ps.x : ls.x, ps.y != 0 ? ls.y / ps.y : ls.y, ps.z != 0 ? ls.z / ps.z : ls.z);
            }
            if (gameObject.activeInHierarchy != wasActive) EngineHost.RefreshActivation(gameObject);
        }
        public void SetSiblingIndex(int index)
        {
            // A transform without a parent is left as it is here, whereas Unity also reorders root
            // objects among the scene's top-level objects.
            if (m_parent == null) return;
            var l = m_parent.m_children; l.Remove(this);
            l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (var c in t.m_children) if (c.gameObject.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }
    }

    public partial class RectTransform : Transform
    {
        internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_anchoredPosition, m_sizeDelta = new Vector2(100f, 100f), m_pivot = new Vector2(0.5f, 0.5f);

        protected RectTransform() { }

        public Vector2 anchorMin { get => m_anchorMin; set { m_anchorMin = value; } }
        public Vector2 anchorMax { get => m_anchorMax; set { m_anchorMax = value; } }
        public Vector2 anchoredPosition { get => m_anchoredPosition; set { m_anchoredPosition = value; } }
        public Vector3 anchoredPosition3D { get => new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_localPosition.z); set { m_anchoredPosition = value; m_localPosition.z = value.z; } }
        public Vector2 sizeDelta { get => m_sizeDelta; set { m_sizeDelta = value; } }
        public Vector2 pivot { get => m_pivot; set { m_pivot = value; } }
        public Vector2 offsetMin
        {
            get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set { var o = value - offsetMin; sizeDelta = m_sizeDelta - o; anchoredPosition = m_anchoredPosition + Vector2.Scale(o, Vector2.one - m_pivot); }
        }
        public Vector2 offsetMax
        {
            get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set { var o = value - offsetMax; sizeDelta = m_sizeDelta + o; anchoredPosition = m_anchoredPosition + Vector2.Scale(o, m_pivot); }
        }

        // A root RectTransform carrying a non-world-space Canvas is driven to the screen size when read;
        // a position written to it is kept, as Unity keeps it until the canvas drives it.
        bool IsScreenCanvasRoot
        {
            get
            {
                if (m_parent is RectTransform || m_gameObject == null) return false;
                foreach (var c in m_gameObject.m_components)
                    if (c.GetType().Name == "Canvas")
                    {
                        var p = c.GetType().GetProperty("renderMode");
                        return p == null || p.GetValue(c, null)?.ToString() != "WorldSpace";
                    }
                return false;
            }
        }
        Rect ParentRect => m_parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 ParentSize => m_parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                Vector2 size = IsScreenCanvasRoot ? new Vector2(Screen.width, Screen.height) : m_sizeDelta + Vector2.Scale(ParentSize, m_anchorMax - m_anchorMin);
                return new Rect(-Vector2.Scale(m_pivot, size), size);
            }
        }
        Vector2 AnchorReference
        {
            get { var pr = ParentRect; return pr.min + Vector2.Scale(pr.size, m_anchorMin + Vector2.Scale(m_anchorMax - m_anchorMin, m_pivot)); }
        }
        internal override Vector3 StandInGetLocalPosition()
        {
            if (IsScreenCanvasRoot) return new Vector3(Screen.width * m_pivot.x, Screen.height * m_pivot.y, 0f);
            var p = AnchorReference + m_anchoredPosition; return new Vector3(p.x, p.y, m_localPosition.z);
        }
        internal override void StandInSetLocalPosition(Vector3 v)
        {
            m_localPosition.z = v.z;
            m_anchoredPosition = (Vector2)v - AnchorReference;
        }
        internal override void StandInCopyTo(Transform d)
        {
            base.StandInCopyTo(d);
            if (d is RectTransform r) { r.m_anchorMin = m_anchorMin; r.m_anchorMax = m_anchorMax; r.m_anchoredPosition = m_anchoredPosition; r.m_sizeDelta = m_sizeDelta; r.m_pivot = m_pivot; }
        }
    }
}
