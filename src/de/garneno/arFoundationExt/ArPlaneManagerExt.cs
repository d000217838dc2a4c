/*
 * Tracks the AR planes reported by the ARPlaneManager on the same object in a map from TrackableId
 * to ARPlane. When a plane merges into another, its id points to the surviving plane, so several
 * keys can share one plane. On that map it builds screen raycasts to a plane, a de-duplicated
 * plane list and bulk toggling of plane visibility, and it switches plane detection and the point
 * cloud and its particles on and off. The particle system is looked up in Update because an
 * ARPointCloud may appear only after startup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.Experimental.XR;

namespace de.garneno.arFoundationExt
{
    [RequireComponent(typeof(ARPlaneManager))]
    public class ArPlaneManagerExt : MonoBehaviour
    {
        private ARPlaneManager planeManager;
        private ARPointCloudManager pointCloudManager;
        private ParticleSystem pointCloudParticles;
        private ARSessionOrigin sessionOrigin;
        /// <summary>
        /// Only the plane events change this map, and after merges several keys can hold the same
        /// plane.
        /// </summary>
        Dictionary<TrackableId, ARPlane> idToPlanes = new Dictionary<TrackableId, ARPlane>();
        /// <summary>
        /// Static, so it is shared by every instance and overwritten by each raycast.
        /// </summary>
        static List<ARRaycastHit> s_Hits = new List<ARRaycastHit>();

        void Awake()
        {
            planeManager = GetComponent<ARPlaneManager>();
            planeManager.planeAdded += PlaneManager_PlaneAdded;
            planeManager.planeRemoved += PlaneManager_PlaneRemoved;
            planeManager.planeUpdated += PlaneManager_PlaneUpdated;
            sessionOrigin = GetComponent<ARSessionOrigin>();
            pointCloudManager = GetComponent<ARPointCloudManager>();
        }

        private void Update()
        {
            // Searched every frame until found, since the scene may have no point cloud yet.
            if (pointCloudParticles == null)
            {
                pointCloudParticles = TryToGetPointCloudParticles();
            }
        }

        /// <summary>
        /// The manager is toggled even before the particles are found; stopping also clears the
        /// particles already shown.
        /// </summary>
        public void EnablePointCloud(bool enable)
        {
            if (pointCloudManager)
                pointCloudManager.enabled = enable;
            if (pointCloudParticles && enable)
            {
                pointCloudParticles.Play();
            }
            else if (pointCloudParticles && !enable)
            {
                Debug.Log("Disable PointCloud");
                pointCloudParticles.Stop();
                pointCloudParticles.Clear();
                Debug.Log("Disabled PointCloud");
                Debug.Log("Found " + (FindObjectsOfType<ARPointCloud>().Length - 1) + " other PointClouds");
            }
        }

        public void EnableUpdatingPlanes(bool enable)
        {
            // Acts on the static plane subsystem, so detection changes for the whole session
            // rather than for this component.
            if (enable)
                ARSubsystemManager.planeSubsystem.Start();
            else
                ARSubsystemManager.planeSubsystem.Stop();
        }

        public ARPlane RaycastARPlane(Vector2 screenPosition)
        {
            // Only hits inside a plane's polygon count, and only the first hit is checked. A hit
            // on an id not in the map returns null.
            if (sessionOrigin.Raycast(screenPosition, s_Hits, TrackableType.PlaneWithinPolygon))
            {
                if (idToPlanes.ContainsKey(s_Hits[0].trackableId))
                    return idToPlanes[s_Hits[0].trackableId];
            }

            return null;
        }

        /// <summary>
        /// Merged keys map to the same ARPlane, so duplicates are dropped by reference, e.g. {1→A,
        /// 2→A, 3→B} gives [A, B].
        /// </summary>
        public List<ARPlane> GetAllDifTrackedARPlanes()
        {
            List<ARPlane> difTrackedPlanes = new List<ARPlane>();

            foreach (KeyValuePair<TrackableId, ARPlane> pair in idToPlanes)
            {
                if (!difTrackedPlanes.Contains(pair.Value))
                {
                    difTrackedPlanes.Add(pair.Value);
                }
            }

            return difTrackedPlanes;
        }

        public int TrackedARPlanesCount()
        {
            return GetAllDifTrackedARPlanes().Count;
        }

        /// <summary>
        /// With no list, it acts on every distinct tracked plane. Each plane must carry an
        /// ArPlaneSmoothMeshVisualizer, a Collider and a Renderer, because the GetComponent results
        /// are used without a null check.
        /// </summary>
        public void EnableVisibilityOnPlanes(bool enable, List<ARPlane> planes = null)
        {
            if (planes == null)
            {
                planes = GetAllDifTrackedARPlanes();
            }
            foreach (ARPlane p in planes)
            {
                p.GetComponent<ArPlaneSmoothMeshVisualizer>().enabled = enable;
                p.GetComponent<Collider>().enabled = enable;
                p.GetComponent<Renderer>().enabled = enable;
            }

        }

        public override string ToString()
        {
            // The header counts distinct planes while the loop lists every key, so redirected ids
            // can make the list longer than the count.
            string s = "ARPlaneManagerExt " + TrackedARPlanesCount() + " ARPlanes:\n\n";
            int i = 1;
            foreach (KeyValuePair<TrackableId, ARPlane> pair in idToPlanes)
            {
                s += (i) + ". " + pair.Key.ToString() + "\t:\t" + pair.Value.GetInstanceID() + "\n";
                i++;
            }
            return s;
        }

        private ParticleSystem TryToGetPointCloudParticles()
        {
            ARPointCloud arPointCloud = FindObjectOfType<ARPointCloud>();
            if (arPointCloud != null)
            {
                return arPointCloud.GetComponent<ParticleSystem>();
            }
            else
            {
                return null;
            }
        }

        private void PlaneManager_PlaneAdded(ARPlaneAddedEventArgs obj)
        {
            // Indexer assignment, so a repeated add for the same id overwrites the entry instead
            // of throwing.
            idToPlanes[obj.plane.boundedPlane.Id] = obj.plane;
        }

        private void PlaneManager_PlaneUpdated(ARPlaneUpdatedEventArgs obj)
        {
            BoundedPlane plane = obj.plane.boundedPlane;
            // A merged plane keeps its id in the map, now pointing at the plane that absorbed it:
            // with A (id 1) merged into B (id 2), {1→A, 2→B} becomes {1→B, 2→B}. If the absorbing
            // plane is unknown, the id is dropped.
            if (plane.SubsumedById != TrackableId.InvalidId)
            {
                if (idToPlanes.ContainsKey(obj.plane.boundedPlane.SubsumedById))
                {
                    idToPlanes[obj.plane.boundedPlane.Id] = idToPlanes[obj.plane.boundedPlane.SubsumedById];
                }
                else
                {
                    idToPlanes.Remove(obj.plane.boundedPlane.Id);
                }
            }
        }

        /// <summary>
        /// Applies the same redirect on removal, so a merged id keeps resolving to the surviving
        /// plane; ids redirected to the removed plane go with it.
        /// </summary>
        private void PlaneManager_PlaneRemoved(ARPlaneRemovedEventArgs obj)
        {
            // The keys are copied first, since removing while enumerating the Dictionary throws.
            // This drops the plane's own id and any id still pointing at it.
            foreach (TrackableId id in new List<TrackableId>(idToPlanes.Keys)) if (idToPlanes[id] == obj.plane) idToPlanes.Remove(id);
            // Continuing the example, if A still reports B as its absorber, removing A first
            // deletes nothing, since id 1 already points to B, and then sets 1→B again.
            if (idToPlanes.ContainsKey(obj.plane.boundedPlane.SubsumedById))
            {
                idToPlanes[obj.plane.boundedPlane.Id] = idToPlanes[obj.plane.boundedPlane.SubsumedById];
            }
            else
            {
                idToPlanes.Remove(obj.plane.boundedPlane.Id);
            }
        }
    }


}
