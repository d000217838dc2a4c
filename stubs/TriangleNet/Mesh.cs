// Stand-in for Triangle.NET's TriangleNet.Mesh, IPredicates and TrianglePool: ear clipping of simple polygons, then Delaunay edge flips inside each polygon.
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;

namespace TriangleNet
{
    public partial interface IPredicates
    {
        /// <summary>Positive when a, b, c turn counter-clockwise, negative clockwise, zero on a line.</summary>
        double CounterClockwise(Point a, Point b, Point c);
        /// <summary>Positive when p lies inside the circle through a, b, c (counter-clockwise).</summary>
        double InCircle(Point a, Point b, Point c, Point p);
    }

    /// <summary>Plain double-precision predicates (not the adaptive exact ones of Triangle.NET).</summary>
    internal sealed class PlainPredicates : IPredicates
    {
        public double CounterClockwise(Point a, Point b, Point c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        public double InCircle(Point a, Point b, Point c, Point p)
        {
            double adx = a.x - p.x, ady = a.y - p.y, bdx = b.x - p.x, bdy = b.y - p.y, cdx = c.x - p.x, cdy = c.y - p.y;
            double ad = adx * adx + ady * ady, bd = bdx * bdx + bdy * bdy, cd = cdx * cdx + cdy * cdy;
            return adx * (bdy * cd - bd * cdy) - ady * (bdx * cd - bd * cdx) + ad * (bdx * cdy - bdy * cdx);
        }
    }

    /// <summary>Hands out the triangles of one mesh.</summary>
    public partial class TrianglePool
    {
        private readonly List<Triangle> triangles = new List<Triangle>();

        public Triangle Get()
        {
            var t = new Triangle();
            triangles.Add(t);
            return t;
        }

        internal List<Triangle> Items { get { return triangles; } }
    }

    public partial class Mesh : IMesh
    {
        private readonly List<Vertex> vertices = new List<Vertex>();
        private readonly TrianglePool pool = new TrianglePool();
        private readonly IPredicates predicates = new PlainPredicates();

        public ICollection<Vertex> Vertices { get { return vertices; } }
        public ICollection<Triangle> Triangles { get { return pool.Items; } }

        internal static Mesh FromPolygon(Polygon polygon)
        {
            // A polygon with holes throws here, whereas Triangle.NET carves the holes out of the
            // mesh.
            if (polygon.holeContours.Count > 0)
                throw new NotSupportedException("Polygons with holes are not triangulated by this stand-in.");
            var mesh = new Mesh();
            var found = new List<List<Vertex[]>>();
            foreach (Contour contour in polygon.contours)
            {
                var tris = mesh.EarClip(mesh.Ring(contour.Points));
                mesh.MakeDelaunay(tris);
                found.Add(tris);
            }
            foreach (var tris in found)
                foreach (var t in tris)
                {
                    Triangle tri = mesh.pool.Get();
                    t.CopyTo(tri.vertices, 0);
                }
            return mesh;
        }

        /// <summary>The contour as a counter-clockwise ring of distinct vertices; a point met again reuses the first vertex there.</summary>
        private List<Vertex> Ring(List<Vertex> points)
        {
            var ring = new List<Vertex>();
            foreach (Vertex p in points)
            {
                Vertex v = vertices.Find(q => q.x == p.x && q.y == p.y);
                if (v == null)
                {
                    v = p;
                    vertices.Add(v);
                }
                if (ring.Count == 0 || ring[ring.Count - 1] != v) ring.Add(v);
            }
            if (ring.Count > 1 && ring[0] == ring[ring.Count - 1]) ring.RemoveAt(ring.Count - 1);
            double area = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                Vertex a = ring[i], b = ring[(i + 1) % ring.Count];
                area += a.x * b.y - b.x * a.y;
            }
            if (area < 0) ring.Reverse();
            return ring;
        }

        private List<Vertex[]> EarClip(List<Vertex> ring)
        {
            var tris = new List<Vertex[]>();
            while (ring.Count >= 3)
            {
                int n = ring.Count, ear = -1, flat = -1;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    Vertex a = ring[(i + n - 1) % n], b = ring[i], c = ring[(i + 1) % n];
                    double turn = predicates.CounterClockwise(a, b, c);
                    if (turn == 0 && flat < 0) flat = i;
                    if (turn > 0 && !AnyInside(ring, a, b, c)) ear = i;
                }
                if (ear >= 0)
                {
                    tris.Add(new[] { ring[(ear + n - 1) % n], ring[ear], ring[(ear + 1) % n] });
                    ring.RemoveAt(ear);
                }
                else if (flat >= 0)
                    ring.RemoveAt(flat); // on a line with its neighbours: nothing to cut there
                else
                    break; // no ear left: the contour crosses itself
            }
            return tris;
        }

        private bool AnyInside(List<Vertex> ring, Vertex a, Vertex b, Vertex c)
        {
            foreach (Vertex p in ring)
            {
                if (p == a || p == b || p == c) continue;
                if (predicates.CounterClockwise(a, b, p) >= 0 && predicates.CounterClockwise(b, c, p) >= 0
                    && predicates.CounterClockwise(c, a, p) >= 0)
                    return true;
            }
            return false;
        }

        /// <summary>Lawson flips of edges shared by two triangles of one contour; the contour's edges stay.</summary>
        private void MakeDelaunay(List<Vertex[]> tris)
        {
            // Flipping stops when this budget runs out, and TryFlip skips nearly cocircular cases
            // within a tolerance. The stub's result is therefore not guaranteed to be Delaunay,
            // whereas Triangle.NET returns a constrained Delaunay triangulation.
            int budget = 10 * (tris.Count + 1) * (tris.Count + 1);
            bool flipped = true;
            while (flipped && budget-- > 0)
            {
                flipped = false;
                for (int i = 0; i < tris.Count && !flipped; i++)
                    for (int j = i + 1; j < tris.Count && !flipped; j++)
                        flipped = TryFlip(tris, i, j);
            }
        }

        private bool TryFlip(List<Vertex[]> tris, int i, int j)
        {
            Vertex[] t1 = tris[i], t2 = tris[j];
            for (int k = 0; k < 3; k++)
                for (int m = 0; m < 3; m++)
                {
                    Vertex u = t1[k], v = t1[(k + 1) % 3];
                    if (t2[m] != v || t2[(m + 1) % 3] != u) continue;
                    Vertex p = t1[(k + 2) % 3], q = t2[(m + 2) % 3];
                    double scale = Math.Abs(predicates.CounterClockwise(u, v, p)) + Math.Abs(predicates.CounterClockwise(v, u, q));
                    if (predicates.InCircle(u, v, p, q) <= 1e-9 * scale * scale) return false;
                    if (predicates.CounterClockwise(u, q, p) <= 0 || predicates.CounterClockwise(q, v, p) <= 0) return false;
                    tris[i] = new[] { u, q, p };
                    tris[j] = new[] { q, v, p };
                    return true;
                }
            return false;
        }
    }
}
