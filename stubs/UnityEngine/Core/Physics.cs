// Stand-in for UnityEngine.Physics, Collider, BoxCollider, SphereCollider, Rigidbody, RaycastHit: colliders are
// world-space boxes/spheres; trigger enter/exit come from their overlaps each frame; Raycast tests them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// No body is simulated here: Rigidbody holds nothing, and colliders only report overlaps and
    /// ray hits from their current transforms. For boxes and meshes, the overlap test uses
    /// world-space axis-aligned bounds, so a rotated box overlaps anything inside its enclosing
    /// box, unlike Unity's exact shapes.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public partial class Collider : Component
    {
        internal bool m_enabled = true;
        public bool enabled { get => m_enabled; set { if (m_enabled == value) return; m_enabled = value; if (m_gameObject != null) EngineHost.RefreshComponent(this); } }
        internal override bool StandInEnabled => m_enabled;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);
        public Bounds bounds => StandInWorldBounds();
        internal bool StandInLive => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
        internal virtual Bounds StandInWorldBounds() => new Bounds(transform.position, Vector3.zero);
        internal virtual bool StandInRaycast(Ray ray, float max, out RaycastHit hit) { hit = default; return false; }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds StandInWorldBounds()
        {
            var m = transform.localToWorldMatrix; var h = size * 0.5f; Bounds b = default; bool first = true;
            for (int i = 0; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z));
                if (first) { b = new Bounds(p, Vector3.zero); first = false; } else b.Encapsulate(p);
            }
            return b;
        }
        internal override bool StandInRaycast(Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            var m = transform.localToWorldMatrix; var inv = m.inverse;
            var lo = inv.MultiplyPoint3x4(ray.origin); var ld = inv.MultiplyVector(ray.direction);
            var lb = new Bounds(center, size);
            if (ld.sqrMagnitude == 0 || !lb.IntersectRay(new Ray(lo, ld), out _)) return false;
            // distances along the unnormalised local direction map 1:1 onto world distances along ray.direction
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0; float sign = -1;
            var mn = lb.min; var mx = lb.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ld[i]) < 1e-12f) continue;
                float t1 = (mn[i] - lo[i]) / ld[i], t2 = (mx[i] - lo[i]) / ld[i]; float s = -1;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
            }
            // A collider holding the ray's origin is not reported, as in Unity.
            if (tmin > tmax || tmin < 0) return false;
            float d = tmin;
            if (d > max) return false;
            var ln = Vector3.zero; ln[axis] = sign;
            hit = new RaycastHit { point = ray.GetPoint(d), distance = d, normal = m.MultiplyVector(ln).normalized, collider = this };
            return true;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        internal override Bounds StandInWorldBounds() { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); }
        internal override bool StandInRaycast(Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            var c = WorldCenter; float r = WorldRadius; var oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r, disc = b * b - cc;
            if (disc < 0) return false;
            float sq = Mathf.Sqrt(disc), t = -b - sq;
            if (t < 0 || t > max) return false; // t < 0: behind the origin, or around it (not reported, as in Unity)
            var p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, distance = t, normal = (p - c).normalized, collider = this };
            return true;
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds StandInWorldBounds()
        {
            if (sharedMesh == null) return base.StandInWorldBounds();
            var lb = sharedMesh.bounds; var m = transform.localToWorldMatrix; var h = lb.extents; Bounds b = default;
            for (int i = 0; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(lb.center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z));
                if (i == 0) b = new Bounds(p, Vector3.zero); else b.Encapsulate(p);
            }
            return b;
        }
        // Ray against the mesh's triangles (both faces), nearest hit.
        internal override bool StandInRaycast(Ray ray, float max, out RaycastHit hit)
        {
            hit = default; if (sharedMesh == null) return false;
            var v = sharedMesh.vertices; var tri = sharedMesh.triangles; var m = transform.localToWorldMatrix;
            bool found = false; float best = max;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = m.MultiplyPoint3x4(v[tri[i]]), b = m.MultiplyPoint3x4(v[tri[i + 1]]), c = m.MultiplyPoint3x4(v[tri[i + 2]]);
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2); float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-9f) continue;
                float inv = 1f / det; var s = ray.origin - a; float u = Vector3.Dot(s, p) * inv; if (u < 0 || u > 1) continue;
                var q = Vector3.Cross(s, e1); float w = Vector3.Dot(ray.direction, q) * inv; if (w < 0 || u + w > 1) continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t >= 0 && t <= best)
                {
                    // Back faces are hit too, and the normal is turned to face the ray, whereas
                    // Unity, with queriesHitBackfaces off by default, ignores the back faces of
                    // mesh colliders.
                    best = t; found = true; var n = Vector3.Cross(e1, e2).normalized; if (Vector3.Dot(n, ray.direction) > 0) n = -n;
                    hit = new RaycastHit { point = ray.GetPoint(t), distance = t, normal = n, collider = this };
                }
            }
            return found;
        }
    }

    public partial class Rigidbody : Component
    {
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        static readonly HashSet<(Collider, Collider)> s_pairs = new HashSet<(Collider, Collider)>();
        internal static void ResetState() { s_pairs.Clear(); queriesHitTriggers = true; }

        static List<Collider> LiveColliders()
        {
            var l = new List<Collider>();
            foreach (var go in EngineHost.s_gameObjects)
                if (!go.m_destroyed && go.activeInHierarchy)
                    foreach (var c in go.m_components) if (c is Collider col && col.StandInLive) l.Add(col);
            return l;
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb) { float r = sa.WorldRadius + sb.WorldRadius; return (sa.WorldCenter - sb.WorldCenter).sqrMagnitude <= r * r; }
            if (a is SphereCollider s1) return b.bounds.SqrDistance(s1.WorldCenter) <= s1.WorldRadius * s1.WorldRadius;
            if (b is SphereCollider s2) return a.bounds.SqrDistance(s2.WorldCenter) <= s2.WorldRadius * s2.WorldRadius;
            return a.bounds.Intersects(b.bounds);
        }

        static void Send(Collider self, Collider other, string msg)
        {
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody; if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour && !c.m_destroyed)
                    {
                        var r = EngineHost.Call(c, msg, other, true);
                        if (r is System.Collections.IEnumerator e && go.activeInHierarchy) ((MonoBehaviour)c).StartCoroutine(e);
                    }
        }

        // Each frame: OnTriggerEnter for new overlapping pairs (one of them a trigger), OnTriggerExit for pairs that
        // stopped overlapping while both colliders stayed live.
        internal static void StepTriggers()
        {
            var cols = LiveColliders();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var a = cols[i]; var b = cols[j];
                    // Unlike Unity, which needs a Rigidbody on at least one collider, no Rigidbody
                    // is needed here. Overlaps are checked once per StepTriggers call rather than
                    // once per physics step, and OnTriggerStay and collision messages are never
                    // sent.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (Overlap(a, b)) now.Add(a.m_instanceId < b.m_instanceId ? (a, b) : (b, a));
                }
            foreach (var p in s_pairs)
                if (!now.Contains(p) && p.Item1.StandInLive && p.Item2.StandInLive) { Send(p.Item1, p.Item2, "OnTriggerExit"); Send(p.Item2, p.Item1, "OnTriggerExit"); }
            foreach (var p in now)
                if (!s_pairs.Contains(p) && p.Item1.StandInLive && p.Item2.StandInLive) { Send(p.Item1, p.Item2, "OnTriggerEnter"); Send(p.Item2, p.Item1, "OnTriggerEnter"); }
            s_pairs.Clear(); foreach (var p in now) s_pairs.Add(p);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !triggers)) continue;
                if (c.StandInRaycast(ray, maxDistance, out var h)) hits.Add(h);
            }
            // Hits are sorted nearest first here, whereas Unity's RaycastAll promises no order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = all.Length > 0 ? all[0] : default; return all.Length > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, q);
    }
}
