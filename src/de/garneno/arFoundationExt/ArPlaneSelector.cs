/*
 * Lets the first touch pick one AR plane through ArPlaneManagerExt on the same object. While a
 * plane is selected, the other planes are hidden and plane detection and the point cloud are
 * stopped; DeselectPlane or ResetSession undo this.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;

namespace de.garneno.arFoundationExt
{
    public class ArPlaneSelector : MonoBehaviour
    {
        private ArPlaneManagerExt arPlaneManager;
        protected ARPlane selectedPlane;

        protected void Start()
        {
            arPlaneManager = GetComponent<ArPlaneManagerExt>();
        }
        private void Update()
        {
            // Only a touch's first frame counts, and only while nothing is selected, so a tap
            // selects once until DeselectPlane clears the selection.
            if (selectedPlane == null && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
                SelectPlaneAt(Input.GetTouch(0).position);
        }

        protected bool SelectPlaneAt(Vector2 screenPos)
        {
            // Assigned even on a miss, which leaves selectedPlane null so the next tap tries
            // again.
            selectedPlane = arPlaneManager.RaycastARPlane(screenPos);

            if (selectedPlane != null)
            {
                List<ARPlane> other = arPlaneManager.GetAllDifTrackedARPlanes();
                other.Remove(selectedPlane);
                arPlaneManager.EnableVisibilityOnPlanes(false, other);

                arPlaneManager.EnableUpdatingPlanes(false);
                arPlaneManager.EnablePointCloud(false);
                return true;
            }
            return false;
        }

        protected void DeselectPlane()
        {
            selectedPlane = null;
            arPlaneManager.EnableVisibilityOnPlanes(true);
            arPlaneManager.EnableUpdatingPlanes(true);

            arPlaneManager.EnablePointCloud(true);
        }

        protected void ResetSession()
        {
            DeselectPlane();
            // Deselects first, so planes, detection and the point cloud are back on before the
            // session restarts.
            ARSession session = FindObjectOfType<ARSession>();
            session.Reset();
        }
    }
}
