// Stand-in for Triangle.NET's TriangleNet.Topology.Triangle and TriangleNet.Meshing.IMesh: the result of a triangulation.
using System.Collections.Generic;
using TriangleNet.Geometry;

namespace TriangleNet.Topology
{
    /// <summary>Three vertices in counter-clockwise order.</summary>
    public partial class Triangle
    {
        internal readonly Vertex[] vertices = new Vertex[3];

        public Vertex GetVertex(int index) { return vertices[index]; }
    }
}

namespace TriangleNet.Meshing
{
    public partial interface IMesh
    {
        ICollection<Vertex> Vertices { get; }
        ICollection<TriangleNet.Topology.Triangle> Triangles { get; }
    }
}
