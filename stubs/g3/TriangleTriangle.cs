// Stand-in replacement for geometry3Sharp (g3): only the members the kernel calls, written from its callers.
// Triangle-triangle intersection segments, used by DMeshAABBTree3 (internal helper).
using System;
using System.Collections.Generic;

namespace g3
{
    /// <summary>
    /// Where two triangles meet, as segments.
    /// </summary>
    internal static class TriangleTriangle
    {
        /// <summary>
        /// The segments where triangles a and b meet (empty when they do not). Triangles in
        /// different planes give at most one segment, on the line where the planes cross; a
        /// segment of equal ends is a single touching point. Triangles in one plane give the
        /// parts of each one's edges that lie inside the other. tol is a distance.
        /// </summary>
        internal static List<DMeshAABBTree3.SegmentIntersection> Segments(Vector3d[] a, Vector3d[] b, double tol)
        {
            List<DMeshAABBTree3.SegmentIntersection> result = new List<DMeshAABBTree3.SegmentIntersection>();
            Vector3d na = Normal(a);
            Vector3d nb = Normal(b);
            if (na.Length == 0 || nb.Length == 0)
            {
                // A degenerate triangle (no area) is left out.
                return result;
            }

            // Signed distances of each triangle's corners to the other's plane.
            double[] db = Distances(b, na, a[0], tol);
            double[] da = Distances(a, nb, b[0], tol);
            if (SameSide(db) || SameSide(da))
            {
                return result;
            }

            Vector3d line = Vector3d.Cross(na, nb);
            if (AllZero(da) || AllZero(db) || line.Length < 1e-12)
            {
                Coplanar(a, b, na, tol, result);
                Coplanar(b, a, na, tol, result);
                return result;
            }
            line = line.Normalized;

            // Each triangle crosses the other's plane in a point or segment on the common line;
            // the triangles meet where those two pieces overlap.
            List<Vector3d> pa = PlaneCut(a, da);
            List<Vector3d> pb = PlaneCut(b, db);
            if (pa.Count == 0 || pb.Count == 0)
            {
                return result;
            }
            Interval(pa, line, out Vector3d a0, out double ta0, out Vector3d a1, out double ta1);
            Interval(pb, line, out _, out double tb0, out _, out double tb1);
            double lo = Math.Max(ta0, tb0);
            double hi = Math.Min(ta1, tb1);
            if (lo > hi + tol)
            {
                return result;
            }
            hi = Math.Max(hi, lo);
            result.Add(new DMeshAABBTree3.SegmentIntersection
            {
                point0 = Along(a0, ta0, a1, ta1, lo),
                point1 = Along(a0, ta0, a1, ta1, hi)
            });
            return result;
        }

        /// <summary>
        /// Unit normal of the triangle, zero when degenerate.
        /// </summary>
        private static Vector3d Normal(Vector3d[] t)
        {
            return Vector3d.Cross(Vector3d.Sub(t[1], t[0]), Vector3d.Sub(t[2], t[0])).Normalized;
        }

        private static double[] Distances(Vector3d[] t, Vector3d n, Vector3d planePoint, double tol)
        {
            double[] d = new double[3];
            for (int i = 0; i < 3; i++)
            {
                d[i] = Vector3d.Dot(n, Vector3d.Sub(t[i], planePoint));
                if (Math.Abs(d[i]) <= tol)
                {
                    d[i] = 0;
                }
            }
            return d;
        }

        private static bool SameSide(double[] d)
        {
            return (d[0] > 0 && d[1] > 0 && d[2] > 0) || (d[0] < 0 && d[1] < 0 && d[2] < 0);
        }

        private static bool AllZero(double[] d)
        {
            return d[0] == 0 && d[1] == 0 && d[2] == 0;
        }

        /// <summary>
        /// The corners lying on the plane and the points where edges cross it.
        /// </summary>
        private static List<Vector3d> PlaneCut(Vector3d[] t, double[] d)
        {
            List<Vector3d> points = new List<Vector3d>();
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3;
                if (d[i] == 0)
                {
                    points.Add(t[i]);
                }
                if (d[i] * d[j] < 0)
                {
                    double s = d[i] / (d[i] - d[j]);
                    points.Add(t[i] + s * Vector3d.Sub(t[j], t[i]));
                }
            }
            return points;
        }

        /// <summary>
        /// The first and last of the points along the line direction, with their parameters.
        /// </summary>
        private static void Interval(List<Vector3d> points, Vector3d line, out Vector3d pMin, out double tMin, out Vector3d pMax, out double tMax)
        {
            pMin = pMax = points[0];
            tMin = tMax = Vector3d.Dot(line, points[0]);
            for (int i = 1; i < points.Count; i++)
            {
                double t = Vector3d.Dot(line, points[i]);
                if (t < tMin)
                {
                    tMin = t;
                    pMin = points[i];
                }
                if (t > tMax)
                {
                    tMax = t;
                    pMax = points[i];
                }
            }
        }

        /// <summary>
        /// The point at parameter t on the segment p0 (at t0) to p1 (at t1), kept within it.
        /// </summary>
        private static Vector3d Along(Vector3d p0, double t0, Vector3d p1, double t1, double t)
        {
            if (t1 - t0 <= 0)
            {
                return p0;
            }
            double s = Math.Max(0, Math.Min(1, (t - t0) / (t1 - t0)));
            return p0 + s * Vector3d.Sub(p1, p0);
        }

        /// <summary>
        /// Adds the parts of the sides of triangle edges that lie inside triangle inside (both
        /// in one plane with normal n), working in the 2D projection that drops n's largest
        /// component.
        /// </summary>
        private static void Coplanar(Vector3d[] edges, Vector3d[] inside, Vector3d n, double tol, List<DMeshAABBTree3.SegmentIntersection> result)
        {
            int drop = Math.Abs(n.x) >= Math.Abs(n.y) && Math.Abs(n.x) >= Math.Abs(n.z) ? 0 : (Math.Abs(n.y) >= Math.Abs(n.z) ? 1 : 2);
            Vector2d[] c = new Vector2d[3];
            for (int i = 0; i < 3; i++)
            {
                c[i] = Project(inside[i], drop);
            }
            double area = Cross2(Sub2(c[1], c[0]), Sub2(c[2], c[0]));
            if (area == 0)
            {
                return;
            }
            double orientation = Math.Sign(area);

            for (int e = 0; e < 3; e++)
            {
                Vector3d p = edges[e];
                Vector3d q = edges[(e + 1) % 3];
                Vector2d p2 = Project(p, drop);
                Vector2d q2 = Project(q, drop);
                double tEnter = 0, tExit = 1;
                bool outside = false;
                // Clip the edge against each side of the triangle (Cyrus-Beck), keeping the part
                // within tol of the inside.
                for (int k = 0; k < 3 && !outside; k++)
                {
                    Vector2d s0 = c[k];
                    Vector2d side = Sub2(c[(k + 1) % 3], s0);
                    double length = Math.Sqrt(side.x * side.x + side.y * side.y);
                    double f0 = orientation * Cross2(side, Sub2(p2, s0)) / length + tol;
                    double f1 = orientation * Cross2(side, Sub2(q2, s0)) / length + tol;
                    if (f0 < 0 && f1 < 0)
                    {
                        outside = true;
                    }
                    else if (f0 < 0)
                    {
                        tEnter = Math.Max(tEnter, f0 / (f0 - f1));
                    }
                    else if (f1 < 0)
                    {
                        tExit = Math.Min(tExit, f0 / (f0 - f1));
                    }
                }
                if (outside || tEnter > tExit)
                {
                    continue;
                }
                Vector3d d = Vector3d.Sub(q, p);
                result.Add(new DMeshAABBTree3.SegmentIntersection
                {
                    point0 = p + tEnter * d,
                    point1 = p + tExit * d
                });
            }
        }

        private static Vector2d Project(Vector3d p, int drop)
        {
            return drop == 0 ? new Vector2d(p.y, p.z) : (drop == 1 ? new Vector2d(p.z, p.x) : new Vector2d(p.x, p.y));
        }

        private static Vector2d Sub2(Vector2d a, Vector2d b)
        {
            return new Vector2d(a.x - b.x, a.y - b.y);
        }

        private static double Cross2(Vector2d a, Vector2d b)
        {
            return a.x * b.y - a.y * b.x;
        }
    }
}
