// Stand-in for UnityEngine.Renderer, MeshRenderer, MeshFilter and Mesh: they keep the materials and geometry set on them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        [NonSerialized] bool[] instanced = new bool[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) sharedMaterials = new[] { value }; else { m_Materials[0] = value; Instanced[0] = false; } }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); instanced = new bool[m_Materials.Length]; }
        }

        bool[] Instanced { get { if (instanced == null || instanced.Length != m_Materials.Length) instanced = new bool[m_Materials.Length]; return instanced; } }

        // Like Unity: the first access copies each shared material into this renderer's own instance.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Instance(0) : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; Instanced[0] = true; }
        }

        Material Instance(int i)
        {
            if (!Instanced[i] && m_Materials[i] != null)
            {
                m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                Instanced[i] = true;
            }
            return m_Materials[i];
        }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] bool owned;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; owned = false; } }
        // Like Unity: the first access copies the shared mesh (or makes an empty one when none is set).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); owned = true; }
                else if (!owned) { m_Mesh = m_Mesh.Copy(); owned = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; owned = true; }
        }
    }

    public partial class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public Mesh() { name = ""; }

        internal Mesh Copy()
        {
            return new Mesh
            {
                name = name + " Instance", m_Vertices = (Vector3[])m_Vertices.Clone(), m_Normals = (Vector3[])m_Normals.Clone(),
                m_Uv = (Vector2[])m_Uv.Clone(), m_SubMeshes = m_SubMeshes.ConvertAll(t => (int[])t.Clone()), bounds = bounds
            };
        }

        public Bounds bounds { get; set; }

        // Setting the vertices, like Unity, recalculates the bounds.
        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
        /// <summary>
        /// Any length is stored here, unlike Unity, which logs an out-of-bounds error when the
        /// array's length differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = (Vector2[])value.Clone(); } }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (int[] t in m_SubMeshes) all.AddRange(t); return all.ToArray(); }
            // The bounds are left as they were here, unlike Unity, which recalculates the bounds
            // when triangles are assigned.
            set { m_SubMeshes = new List<int[]> { CheckedTriangles(value) }; }
        }

        int[] CheckedTriangles(int[] t)
        {
            if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return new int[0]; }
            foreach (int i in t)
                if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return new int[0]; }
            return (int[])t.Clone();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0];
            m_SubMeshes = new List<int[]> { new int[0] }; bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
    }
}
