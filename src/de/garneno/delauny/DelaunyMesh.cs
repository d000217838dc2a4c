/*
 * Turns a list of 2D outline points into a flat Unity mesh using TriangleNet. Points are collected
 * as vertices, triangulated as one polygon contour, and converted into a Unity Mesh lying in the
 * XZ plane. Each triangle is written in both windings, so the surface shows from above and below.
 * The result goes to the MeshFilter and, if one exists, the MeshCollider. Pressing Return rebuilds
 * the mesh from the inspector list outterContourTest.
 */
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;
using UnityEngine;

namespace de.garneno.delauny
{

    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class DelaunyMesh : MonoBehaviour
    {

        public List<Vector2> outterContourTest;
        List<Vertex> outterContour;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                // The contour is reset first so repeated presses don't append the same points
                // again.
                ResetOutterContour();
                foreach (Vector2 point in outterContourTest)
                {
                    AddOutterContourPoint(point);
                }
                BuildMesh();
            }
        }

        public void BuildMesh() {
            // The old mesh is destroyed before the point-count check, so with fewer than three
            // points the object is left without a new mesh.
            DeleteOldMesh();
            if (outterContour != null && outterContour.Count > 2)
            {
                //Prepare Contour
                Polygon polygon = new Polygon();
                // The point list is added as an outline, not a hole.
                polygon.Add(new Contour(outterContour), false);

                //Triangulate
                IMesh mesh = polygon.Triangulate();

                //Setup mesh
                Mesh unityMesh = IMeshToUnityMesh(mesh);
                GetComponent<MeshFilter>().mesh = unityMesh;

                if (GetComponent<MeshCollider>() != null)
                {
                    GetComponent<MeshCollider>().sharedMesh = unityMesh;
                }
            }
        }

        public void AddOutterContourPoint(Vector2 point)
        {
            if (outterContour == null)
            {
                ResetOutterContour();
            }
            outterContour.Add(new Vertex(point.x, point.y, 1));
        }

        public void ResetOutterContour() {
            outterContour = new List<Vertex>();
        }

        private void DeleteOldMesh()
        {
            Mesh oldMesh = GetComponent<MeshFilter>().mesh;
            if (oldMesh != null)
            {
                // Destroying the previous mesh keeps repeated rebuilds from piling up mesh
                // objects.
                Destroy(oldMesh);
            }
        }

        private Mesh IMeshToUnityMesh(IMesh iMesh)
        {

            int index = 0;
            Mesh unityMesh=new Mesh();
            List<Vector3> vertices = new List<Vector3>();
            // Six indices per triangle, three per winding; for example, 4 triangles give 24
            // indices.
            int[] triangles = new int[iMesh.Triangles.Count*3*2];

            foreach (Vertex vert in iMesh.Vertices)
            {
                vertices.Add(VertexToVector3(vert));
                index++;
            }
            unityMesh.vertices = vertices.ToArray();

            index = 0;
            foreach (Triangle tri in iMesh.Triangles)
            {
                // IndexOf finds the first vertex with an equal position, so duplicate positions
                // share that first index.
                triangles[index*6] = vertices.IndexOf(VertexToVector3(tri.GetVertex(0)));
                triangles[index*6+1] = vertices.IndexOf(VertexToVector3(tri.GetVertex(1)));
                triangles[index*6+2] = vertices.IndexOf(VertexToVector3(tri.GetVertex(2)));

                // The same corners in reverse order give the back face.
                triangles[index * 6+3] = vertices.IndexOf(VertexToVector3(tri.GetVertex(2)));
                triangles[index * 6+4] = vertices.IndexOf(VertexToVector3(tri.GetVertex(1)));
                triangles[index * 6+5] = vertices.IndexOf(VertexToVector3(tri.GetVertex(0)));
                index++;
            }
            unityMesh.triangles = triangles;

            return unityMesh;
        }


        private string VertexToString(Vertex vert) {
            return vert.X + "/" + vert.Y;
        }

        private Vector3 VertexToVector3(Vertex vert) {
            // The 2D Y becomes world Z at height 0; for example, (3, 5) becomes (3, 0, 5).
            return new Vector3((float)vert.X,0,(float)vert.Y);
        }

        private string MeshToString(Mesh mesh) {
            string s = "Points:\n";
            foreach (Vector3 vert in mesh.vertices)
            {
                s += vert.ToString() + "\n";
            }
            s += "Triangles:\n";
            // Each group of three consecutive indices is one triangle.
            for (int i = 0; i<mesh.triangles.Length / 3; i++)
            {
                s += i.ToString() + " " + mesh.triangles[i * 3] + "/" + mesh.triangles[i * 3 + 1] + "/" + mesh.triangles[i * 3 + 2] + "\n";
            }

            return s;
        }
    }

}
