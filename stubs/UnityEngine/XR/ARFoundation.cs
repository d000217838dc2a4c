// Stand-in for AR Foundation 1.0 (UnityEngine.XR.ARFoundation): session, session origin, plane and point cloud managers.
// No device: the host adds, merges and removes planes through ARPlaneManager's stand-in-only methods.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.XR;

namespace UnityEngine.XR.ARFoundation
{
    public static partial class ARSubsystemManager
    {
        private static XRPlaneSubsystem s_PlaneSubsystem;
        public static XRPlaneSubsystem planeSubsystem
        {
            get { return s_PlaneSubsystem ?? (s_PlaneSubsystem = new XRPlaneSubsystem()); }
        }
        public static void StartSubsystems() { planeSubsystem.Start(); }
        public static void StopSubsystems() { planeSubsystem.Stop(); }
    }

    /// <summary>Enabling starts the subsystems, disabling stops them; Reset removes every tracked plane.</summary>
    public partial class ARSession : MonoBehaviour
    {
        protected virtual void OnEnable() { ARSubsystemManager.StartSubsystems(); }
        protected virtual void OnDisable() { ARSubsystemManager.StopSubsystems(); }

        public void Reset()
        {
            foreach (ARPlaneManager manager in FindObjectsOfType<ARPlaneManager>())
                manager.RemoveAllPlanes();
        }
    }

    public partial struct ARRaycastHit
    {
        public ARRaycastHit(TrackableId trackableId, float distance)
        {
            this.trackableId = trackableId;
            this.distance = distance;
        }
        public TrackableId trackableId { get; }
        public float distance { get; }
    }

    /// <summary>Holds the AR camera; planes are placed under trackablesParent (session space).</summary>
    public partial class ARSessionOrigin : MonoBehaviour
    {
        [SerializeField] private Camera m_Camera;
        private Transform m_TrackablesParent;

        public Camera camera { get { return m_Camera; } set { m_Camera = value; } }

        public Transform trackablesParent
        {
            get
            {
                if (m_TrackablesParent == null)
                {
                    m_TrackablesParent = new GameObject("Trackables").transform;
                    m_TrackablesParent.SetParent(transform, false);
                }
                return m_TrackablesParent;
            }
        }

        /// <summary>Casts from the camera through the screen point against the planes of this object's
        /// ARPlaneManager; one hit per plane (its inner polygon, else its bounds, else its infinite plane,
        /// as far as the mask allows), nearest first.</summary>
        public bool Raycast(Vector3 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypeMask = TrackableType.All)
        {
            hitResults.Clear();
            ARPlaneManager manager = GetComponent<ARPlaneManager>();
            Camera cam = camera != null ? camera : Camera.main;
            if (manager == null || cam == null) return false;
            // The device casts from the camera itself, not from the near plane.
            Ray ray = cam.ScreenPointToRay(screenPoint);
            if (!cam.orthographic) ray = new Ray(cam.transform.position, ray.direction);
            foreach (ARPlane plane in manager.planes)
            {
                Transform t = plane.transform;
                Vector3 normal = t.up;
                float denom = Vector3.Dot(ray.direction, normal);
                if (Mathf.Abs(denom) < 1e-6f) continue;
                float distance = Vector3.Dot(t.position - ray.origin, normal) / denom;
                if (distance < 0) continue;
                Vector3 local = t.InverseTransformPoint(ray.origin + ray.direction * distance);
                var flat = new Vector2(local.x, local.z);
                TrackableType type = TrackableType.None;
                if ((trackableTypeMask & TrackableType.PlaneWithinPolygon) != 0 && plane.BoundaryContains(flat))
                    type = TrackableType.PlaneWithinPolygon;
                else if ((trackableTypeMask & TrackableType.PlaneWithinBounds) != 0 && plane.BoundsContain(flat))
                    type = TrackableType.PlaneWithinBounds;
                else if ((trackableTypeMask & TrackableType.PlaneWithinInfinity) != 0)
                    type = TrackableType.PlaneWithinInfinity;
                if (type != TrackableType.None)
                    hitResults.Add(new ARRaycastHit(plane.boundedPlane.Id, distance));
            }
            hitResults.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hitResults.Count > 0;
        }
    }

    public partial struct ARPlaneAddedEventArgs
    {
        public ARPlaneAddedEventArgs(ARPlane plane) { this.plane = plane; }
        public ARPlane plane { get; }
    }

    public partial struct ARPlaneUpdatedEventArgs
    {
        public ARPlaneUpdatedEventArgs(ARPlane plane) { this.plane = plane; }
        public ARPlane plane { get; }
    }

    public partial struct ARPlaneRemovedEventArgs
    {
        public ARPlaneRemovedEventArgs(ARPlane plane) { this.plane = plane; }
        public ARPlane plane { get; }
    }

    public partial struct ARPlaneBoundaryChangedEventArgs
    {
        public ARPlaneBoundaryChangedEventArgs(ARPlane plane) { this.plane = plane; }
        public ARPlane plane { get; }
    }

    /// <summary>One tracked plane. Its transform (under the session origin's trackablesParent) is the
    /// plane's pose; the boundary is a polygon in the plane's local x/z.</summary>
    public partial class ARPlane : MonoBehaviour
    {
        internal readonly List<Vector2> boundary = new List<Vector2>();

        public BoundedPlane boundedPlane { get; internal set; }

        public event Action<ARPlaneBoundaryChangedEventArgs> boundaryChanged;

        /// <summary>The boundary points in session space.</summary>
        public bool TryGetBoundary(List<Vector3> boundaryOut)
        {
            boundaryOut.Clear();
            if (boundary.Count == 0) return false;
            Matrix4x4 pose = Matrix4x4.TRS(transform.localPosition, transform.localRotation, Vector3.one);
            foreach (Vector2 p in boundary)
                boundaryOut.Add(pose.MultiplyPoint3x4(new Vector3(p.x, 0, p.y)));
            return true;
        }

        internal void RaiseBoundaryChanged()
        {
            boundaryChanged?.Invoke(new ARPlaneBoundaryChangedEventArgs(this));
        }

        internal bool BoundsContain(Vector2 p)
        {
            if (boundary.Count == 0) return false;
            Vector2 min = boundary[0], max = boundary[0];
            foreach (Vector2 b in boundary) { min = Vector2.Min(min, b); max = Vector2.Max(max, b); }
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
        }

        /// <summary>Even-odd test of a point in plane space against the boundary polygon.</summary>
        internal bool BoundaryContains(Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = boundary.Count - 1; i < boundary.Count; j = i++)
            {
                Vector2 a = boundary[i], b = boundary[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>Raises planeAdded/planeUpdated/planeRemoved for the planes the host reports, while it is
    /// enabled and the plane subsystem runs (an enabled ARSession starts it).</summary>
    [RequireComponent(typeof(ARSessionOrigin))]
    public partial class ARPlaneManager : MonoBehaviour
    {
        private static ulong s_NextId;
        internal readonly List<ARPlane> planes = new List<ARPlane>();

        [SerializeField] private GameObject m_PlanePrefab;
        public GameObject planePrefab { get { return m_PlanePrefab; } set { m_PlanePrefab = value; } }

        public event Action<ARPlaneAddedEventArgs> planeAdded;
        public event Action<ARPlaneUpdatedEventArgs> planeUpdated;
        public event Action<ARPlaneRemovedEventArgs> planeRemoved;

        private bool Detecting { get { return isActiveAndEnabled && ARSubsystemManager.planeSubsystem.running; } }

        /// <summary>Stand-in only: the device found a plane. Pose in session space; boundary in the plane's
        /// local x/z. Returns null (nothing happens) while detection is off.</summary>
        public ARPlane AddPlane(Vector3 center, Quaternion rotation, IList<Vector2> boundary)
        {
            if (!Detecting) return null;
            var id = new TrackableId(++s_NextId, 0);
            GameObject go = planePrefab != null ? Instantiate(planePrefab) : new GameObject();
            go.name = "ARPlane " + id;
            go.transform.SetParent(GetComponent<ARSessionOrigin>().trackablesParent, false);
            ARPlane plane = go.GetComponent<ARPlane>();
            if (plane == null) plane = go.AddComponent<ARPlane>();
            plane.boundedPlane = new BoundedPlane { Id = id, SubsumedById = TrackableId.InvalidId };
            planes.Add(plane);
            SetShape(plane, center, rotation, boundary);
            planeAdded?.Invoke(new ARPlaneAddedEventArgs(plane));
            return plane;
        }

        /// <summary>Stand-in only: the device merged plane into survivor; plane gets SubsumedById and an
        /// update (remove it afterwards with RemovePlane, as a device would).</summary>
        public bool MergePlane(ARPlane plane, ARPlane survivor)
        {
            if (!Detecting || !planes.Contains(plane)) return false;
            BoundedPlane bp = plane.boundedPlane;
            bp.SubsumedById = survivor.boundedPlane.Id;
            plane.boundedPlane = bp;
            planeUpdated?.Invoke(new ARPlaneUpdatedEventArgs(plane));
            return true;
        }

        /// <summary>Stand-in only: the device lost a plane; raises planeRemoved and destroys its object.</summary>
        public bool RemovePlane(ARPlane plane)
        {
            if (!Detecting) return false;
            return Remove(plane);
        }

        internal void RemoveAllPlanes()
        {
            foreach (ARPlane plane in planes.ToArray())
                Remove(plane);
        }

        private bool Remove(ARPlane plane)
        {
            if (!planes.Remove(plane)) return false;
            planeRemoved?.Invoke(new ARPlaneRemovedEventArgs(plane));
            Destroy(plane.gameObject);
            return true;
        }

        private static void SetShape(ARPlane plane, Vector3 center, Quaternion rotation, IList<Vector2> boundary)
        {
            plane.transform.localPosition = center;
            plane.transform.localRotation = rotation;
            plane.boundary.Clear();
            plane.boundary.AddRange(boundary);
            plane.RaiseBoundaryChanged();
        }
    }

    /// <summary>Plain component; the host builds the point cloud object (ARPointCloud with a ParticleSystem).</summary>
    public partial class ARPointCloudManager : MonoBehaviour
    {
    }

    public partial class ARPointCloud : MonoBehaviour
    {
    }
}
