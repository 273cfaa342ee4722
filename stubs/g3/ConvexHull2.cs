// Stand-in replacement for geometry3Sharp (g3): only the members the kernel calls, written from its callers.
// The 2D convex hull and the polygon it gives.
using System;
using System.Collections.Generic;

namespace g3
{
    /// <summary>
    /// The convex hull of a set of 2D points (Andrew's monotone chain).
    /// </summary>
    public class ConvexHull2
    {
        private readonly List<Vector2d> _hull;

        /// <summary>
        /// Computes the hull of vertices; corners whose turn is within epsilon (a distance) of a
        /// straight line are left out.
        /// </summary>
        public ConvexHull2(IList<Vector2d> vertices, double epsilon)
        {
            List<Vector2d> points = new List<Vector2d>(vertices);
            points.Sort((p, q) => p.x != q.x ? p.x.CompareTo(q.x) : p.y.CompareTo(q.y));
            _hull = new List<Vector2d>();
            if (points.Count < 3)
            {
                _hull.AddRange(points);
                return;
            }
            // Lower chain left to right, then upper chain right to left: counter-clockwise.
            Vector2d[] chain = new Vector2d[2 * points.Count];
            int k = 0;
            for (int i = 0; i < points.Count; i++)
            {
                while (k >= 2 && !IsLeftTurn(chain[k - 2], chain[k - 1], points[i], epsilon))
                {
                    k--;
                }
                chain[k++] = points[i];
            }
            int lower = k + 1;
            for (int i = points.Count - 2; i >= 0; i--)
            {
                while (k >= lower && !IsLeftTurn(chain[k - 2], chain[k - 1], points[i], epsilon))
                {
                    k--;
                }
                chain[k++] = points[i];
            }
            // The last point repeats the first.
            for (int i = 0; i < k - 1; i++)
            {
                _hull.Add(chain[i]);
            }
        }

        /// <summary>
        /// The hull as a counter-clockwise polygon (fewer than 3 vertices when the points are
        /// all on one line).
        /// </summary>
        public Polygon2d GetHullPolygon()
        {
            return new Polygon2d(_hull);
        }

        /// <summary>
        /// True when c lies more than epsilon to the left of the line from a to b.
        /// </summary>
        private static bool IsLeftTurn(Vector2d a, Vector2d b, Vector2d c, double epsilon)
        {
            double abx = b.x - a.x, aby = b.y - a.y;
            double cross = abx * (c.y - a.y) - aby * (c.x - a.x);
            double length = Math.Sqrt(abx * abx + aby * aby);
            return cross > epsilon * length;
        }
    }

    /// <summary>
    /// A closed 2D polygon.
    /// </summary>
    public class Polygon2d
    {
        private readonly List<Vector2d> _vertices;

        internal Polygon2d(IEnumerable<Vector2d> vertices)
        {
            _vertices = new List<Vector2d>(vertices);
        }

        /// <summary>
        /// The enclosed area (shoelace formula, always non-negative).
        /// </summary>
        public double Area
        {
            get
            {
                double twice = 0;
                for (int i = 0; i < _vertices.Count; i++)
                {
                    Vector2d p = _vertices[i];
                    Vector2d q = _vertices[(i + 1) % _vertices.Count];
                    twice += p.x * q.y - q.x * p.y;
                }
                return Math.Abs(0.5 * twice);
            }
        }
    }
}
