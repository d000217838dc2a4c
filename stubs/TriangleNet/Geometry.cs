// Stand-in for Triangle.NET's TriangleNet.Geometry (Point, Vertex, Contour, Polygon, ITriangle): plain input geometry.
using System.Collections.Generic;
using System.Linq;

namespace TriangleNet.Geometry
{
    public partial class Point
    {
        internal int id;
        internal int label;
        internal double x, y;

        public Point() { }
        public Point(double x, double y, int label = 0) { this.x = x; this.y = y; this.label = label; }

        public int ID { get { return id; } set { id = value; } }
        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public int Label { get { return label; } set { label = value; } }

        public override string ToString() { return "[" + x + ", " + y + "]"; }
    }

    public partial class Vertex : Point
    {
        public Vertex() { }
        public Vertex(double x, double y) : base(x, y) { }
        public Vertex(double x, double y, int mark) : base(x, y, mark) { }
    }

    public partial class Contour
    {
        public Contour(IEnumerable<Vertex> points, int marker = 0, bool convex = false)
        {
            Points = new List<Vertex>(points);
            Marker = marker;
            Convex = convex;
        }

        public List<Vertex> Points { get; private set; }
        public int Marker { get; set; }
        public bool Convex { get; set; }
    }

    public partial interface IPolygon
    {
        List<Vertex> Points { get; }
        List<Point> Holes { get; }
    }

    /// <summary>Outer contours and holes, kept as given; Triangulate (ExtensionMethods) meshes them.</summary>
    public partial class Polygon : IPolygon
    {
        internal readonly List<Contour> contours = new List<Contour>();
        internal readonly List<Contour> holeContours = new List<Contour>();

        public List<Vertex> Points { get; } = new List<Vertex>();
        public List<Point> Holes { get; } = new List<Point>();

        public void Add(Contour contour, bool hole = false)
        {
            Points.AddRange(contour.Points);
            if (hole)
            {
                holeContours.Add(contour);
                var c = contour.Points;
                Holes.Add(new Point(c.Average(p => p.x), c.Average(p => p.y)));
            }
            else
            {
                contours.Add(contour);
            }
        }
    }

    public partial interface ITriangle
    {
        int ID { get; }
        Vertex GetVertex(int index);
        int GetVertexID(int index);
    }

    public static partial class ExtensionMethods
    {
        /// <summary>Triangulates the polygon's outer contours (see TriangleNet.Mesh).</summary>
        public static Meshing.IMesh Triangulate(this IPolygon polygon)
        {
            var p = polygon as Polygon;
            if (p == null) throw new System.NotSupportedException("Only TriangleNet.Geometry.Polygon is supported.");
            return TriangleNet.Mesh.FromPolygon(p);
        }
    }
}
