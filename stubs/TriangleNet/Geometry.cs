// Stand-in for Triangle.NET's TriangleNet.Geometry (Point, Vertex, Contour, Polygon): plain input geometry.
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    public partial class Point
    {
        internal double x, y;

        public Point(double x, double y) { this.x = x; this.y = y; }

        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }

        public override string ToString() { return "[" + x + ", " + y + "]"; }
    }

    public partial class Vertex : Point
    {
        /// <summary>
        /// The mark argument is dropped in this stub, whereas Triangle.NET keeps it as the vertex's
        /// label.
        /// </summary>
        public Vertex(double x, double y, int mark) : base(x, y) { }
    }

    public partial class Contour
    {
        public Contour(IEnumerable<Vertex> points)
        {
            Points = new List<Vertex>(points);
        }

        public List<Vertex> Points { get; private set; }
    }

    public partial interface IPolygon
    {
    }

    /// <summary>Outer contours and holes, kept as given; Triangulate (ExtensionMethods) meshes them.</summary>
    public partial class Polygon : IPolygon
    {
        internal readonly List<Contour> contours = new List<Contour>();
        internal readonly List<Contour> holeContours = new List<Contour>();

        public void Add(Contour contour, bool hole = false)
        {
            if (hole)
            {
                holeContours.Add(contour);
            }
            else
            {
                contours.Add(contour);
            }
        }
    }

    public static partial class ExtensionMethods
    {
        /// <summary>Triangulates the polygon's outer contours (see TriangleNet.Mesh).</summary>
        public static Meshing.IMesh Triangulate(this IPolygon polygon)
        {
            var p = polygon as Polygon;
            // Any other IPolygon throws here, while Triangle.NET's Triangulate accepts any
            // IPolygon.
            if (p == null) throw new System.NotSupportedException("Only TriangleNet.Geometry.Polygon is supported.");
            return TriangleNet.Mesh.FromPolygon(p);
        }
    }
}
