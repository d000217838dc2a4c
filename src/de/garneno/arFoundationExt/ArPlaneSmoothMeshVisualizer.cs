using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;

namespace de.garneno.arFoundationExt
{
    /// <summary>
    /// Builds the plane's mesh from its boundary with rounded corners. While disabled the mesh
    /// keeps its last shape; enabling it again rebuilds it from the current boundary.
    /// </summary>
    [RequireComponent(typeof(ARPlane))]
    [RequireComponent(typeof(MeshFilter))]
    public class ArPlaneSmoothMeshVisualizer : MonoBehaviour
    {
        /// <summary>
        /// Corner-cutting passes: each pass replaces every corner by two points at a quarter and
        /// three quarters of its edges, doubling the point count.
        /// </summary>
        [Range(0, 4)]
        public int smoothingIterations = 2;

        private ARPlane plane;
        private MeshFilter meshFilter;
        private MeshCollider meshCollider;

        /// <summary>
        /// Shared by all planes to avoid a new list per boundary update; only used on the main
        /// thread.
        /// </summary>
        private static List<Vector3> s_Boundary = new List<Vector3>();

        private void Awake()
        {
            plane = GetComponent<ARPlane>();
            meshFilter = GetComponent<MeshFilter>();
            meshCollider = GetComponent<MeshCollider>();
        }

        private void OnEnable()
        {
            plane.boundaryChanged += OnBoundaryChanged;
            UpdateMesh();
        }

        private void OnDisable()
        {
            plane.boundaryChanged -= OnBoundaryChanged;
        }

        private void OnBoundaryChanged(ARPlaneBoundaryChangedEventArgs eventArgs)
        {
            UpdateMesh();
        }

        private void UpdateMesh()
        {
            if (!plane.TryGetBoundary(s_Boundary) || s_Boundary.Count < 3)
            {
                return;
            }

            // The boundary comes in session space, which is the space of the plane's own pose,
            // so the pose is undone to get plane-local points on its x/z plane.
            Quaternion toLocal = Quaternion.Inverse(transform.localRotation);
            List<Vector2> outline = new List<Vector2>(s_Boundary.Count);
            foreach (Vector3 point in s_Boundary)
            {
                Vector3 local = toLocal * (point - transform.localPosition);
                outline.Add(new Vector2(local.x, local.z));
            }

            for (int i = 0; i < smoothingIterations; i++)
            {
                outline = CutCorners(outline);
            }

            Mesh mesh = meshFilter.mesh;
            mesh.Clear();
            BuildFan(mesh, outline);

            if (meshCollider != null)
            {
                meshCollider.sharedMesh = mesh;
            }
        }

        private static List<Vector2> CutCorners(List<Vector2> outline)
        {
            List<Vector2> smooth = new List<Vector2>(outline.Count * 2);
            for (int i = 0; i < outline.Count; i++)
            {
                Vector2 a = outline[i];
                Vector2 b = outline[(i + 1) % outline.Count];
                smooth.Add(Vector2.Lerp(a, b, 0.25f));
                smooth.Add(Vector2.Lerp(a, b, 0.75f));
            }
            return smooth;
        }

        /// <summary>
        /// A triangle fan around the centroid, which covers the convex boundaries the AR planes
        /// report. Triangles face up (+y) whichever way the boundary runs; UVs are the plane
        /// coordinates in metres, so a tiling material keeps its scale on every plane.
        /// </summary>
        private static void BuildFan(Mesh mesh, List<Vector2> outline)
        {
            int count = outline.Count;
            Vector2 centre = Vector2.zero;
            float doubleArea = 0;
            for (int i = 0; i < count; i++)
            {
                Vector2 a = outline[i];
                Vector2 b = outline[(i + 1) % count];
                centre += a;
                doubleArea += a.x * b.y - b.x * a.y;
            }
            centre /= count;
            // Unity's front faces wind clockwise seen from their front, here from above: with x
            // right and z up a counter-clockwise outline (positive area) needs its order reversed.
            bool reverse = doubleArea > 0;

            Vector3[] vertices = new Vector3[count + 1];
            Vector3[] normals = new Vector3[count + 1];
            Vector2[] uvs = new Vector2[count + 1];
            vertices[0] = new Vector3(centre.x, 0, centre.y);
            uvs[0] = centre;
            for (int i = 0; i < count; i++)
            {
                vertices[i + 1] = new Vector3(outline[i].x, 0, outline[i].y);
                uvs[i + 1] = outline[i];
            }
            for (int i = 0; i <= count; i++)
            {
                normals[i] = Vector3.up;
            }

            int[] triangles = new int[count * 3];
            for (int i = 0; i < count; i++)
            {
                int current = i + 1;
                int next = (i + 1) % count + 1;
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = reverse ? next : current;
                triangles[i * 3 + 2] = reverse ? current : next;
            }

            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
        }
    }
}
