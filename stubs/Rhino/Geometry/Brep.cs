// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>Base of the surface kinds.</summary>
    public abstract class Surface : GeometryBase
    {
    }

    /// <summary>How finely breps are meshed.</summary>
    public class MeshingParameters
    {
        /// <summary>The longest mesh edge wanted; 0 means no limit.</summary>
        public double MaximumEdgeLength { get; set; }
    }

    /// <summary>
    /// A boundary representation made of planar faces, each bounded by one polygon. Faces of
    /// closed breps made here face outwards.
    /// </summary>
    public class Brep : GeometryBase
    {
        /// <summary>Distance under which two edge end points are the same point.</summary>
        private const double EdgeTolerance = 1e-9;

        /// <summary>One face per polygon; a polygon's order gives the face's normal (counter-clockwise seen from its front).</summary>
        internal Brep(IEnumerable<Point3d[]> loops)
        {
            List<BrepFace> faces = loops.Select(loop => new BrepFace(loop)).ToList();
            List<BrepEdge> edges = new List<BrepEdge>();
            foreach (BrepFace face in faces)
            {
                Point3d[] loop = face.loop;
                for (int i = 0; i < loop.Length; i++)
                {
                    Point3d a = loop[i];
                    Point3d b = loop[(i + 1) % loop.Length];
                    bool known = edges.Any(e =>
                        (e.points[0].DistanceTo(a) <= EdgeTolerance && e.points[1].DistanceTo(b) <= EdgeTolerance) ||
                        (e.points[0].DistanceTo(b) <= EdgeTolerance && e.points[1].DistanceTo(a) <= EdgeTolerance));
                    if (!known)
                    {
                        edges.Add(new BrepEdge(a, b));
                    }
                }
            }
            Faces = new BrepFaceList(faces);
            Edges = new BrepEdgeList(edges);
        }

        public BrepFaceList Faces { get; }
        public BrepEdgeList Edges { get; }

        /// <summary>A closed box with six faces.</summary>
        public static Brep CreateFromBox(BoundingBox box)
        {
            return new Box(Plane.WorldXY, new Interval(box.Min.X, box.Max.X), new Interval(box.Min.Y, box.Max.Y), new Interval(box.Min.Z, box.Max.Z)).ToBrep();
        }

        /// <summary>
        /// A single face through four corners in order (its front is the side from which they run
        /// counter-clockwise); null when the corners are not in one plane within tolerance.
        /// </summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance)
        {
            Vector3d normal = Vector3d.CrossProduct(corner2 - corner1, corner3 - corner1);
            if (!normal.Unitize() || Math.Abs((corner4 - corner1) * normal) > tolerance)
            {
                return null;
            }
            return new Brep(new List<Point3d[]> { new[] { corner1, corner2, corner3, corner4 } });
        }

        /// <summary>The point of the brep nearest to the test point.</summary>
        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset;
            double bestDistance = double.MaxValue;
            foreach (BrepFace face in Faces)
            {
                Point3d p = face.ClosestPoint(testPoint);
                double d = p.DistanceTo(testPoint);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = p;
                }
            }
            return best;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return BoundingBox.FromPoints(Faces.SelectMany(f => f.loop));
        }
    }

    /// <summary>
    /// A planar face bounded by a polygon. Its underlying (untrimmed) surface is the rectangle
    /// around the polygon in the face's frame (X along the polygon's first side); the surface
    /// parameters run over that rectangle, from 0 to its width and height until SetDomain.
    /// </summary>
    public class BrepFace : Surface
    {
        internal readonly Point3d[] loop;
        internal readonly Plane frame;
        private readonly double x0, x1, y0, y1;
        private readonly Interval[] domains = new Interval[2];

        internal BrepFace(Point3d[] polygon)
        {
            List<Point3d> pts = polygon.ToList();
            if (pts.Count > 3 && pts[0].DistanceTo(pts[pts.Count - 1]) <= 1e-12)
            {
                pts.RemoveAt(pts.Count - 1);
            }
            loop = pts.ToArray();
            frame = new Plane(loop[0], loop[1] - loop[0], Vector3d.CrossProduct(NewellNormal(loop), loop[1] - loop[0]));
            BoundingBox box = BoundingBox.FromPoints(loop.Select(p => frame.ToPlane(p)));
            x0 = box.Min.X;
            x1 = box.Max.X;
            y0 = box.Min.Y;
            y1 = box.Max.Y;
            domains[0] = new Interval(0, x1 - x0);
            domains[1] = new Interval(0, y1 - y0);
        }

        /// <summary>The polygon's area-weighted normal (length twice the area).</summary>
        internal static Vector3d NewellNormal(IList<Point3d> polygon)
        {
            double nx = 0, ny = 0, nz = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                Point3d a = polygon[i];
                Point3d b = polygon[(i + 1) % polygon.Count];
                nx += (a.Y - b.Y) * (a.Z + b.Z);
                ny += (a.Z - b.Z) * (a.X + b.X);
                nz += (a.X - b.X) * (a.Y + b.Y);
            }
            return new Vector3d(nx, ny, nz);
        }

        /// <summary>Always true: every face here is planar.</summary>
        public bool IsPlanar()
        {
            return true;
        }

        /// <summary>The width and height of the underlying rectangle.</summary>
        public bool GetSurfaceSize(out double width, out double height)
        {
            width = x1 - x0;
            height = y1 - y0;
            return true;
        }

        /// <summary>Sets the parameter range of direction 0 (u) or 1 (v); false for an empty or reversed range.</summary>
        public bool SetDomain(int direction, Interval domain)
        {
            if (direction < 0 || direction > 1 || !(domain.T0 < domain.T1))
            {
                return false;
            }
            domains[direction] = domain;
            return true;
        }

        /// <summary>The point of the underlying rectangle at surface parameters (u, v).</summary>
        public Point3d PointAt(double u, double v)
        {
            double su = domains[0].Length == 0 ? 0 : (u - domains[0].T0) / domains[0].Length;
            double sv = domains[1].Length == 0 ? 0 : (v - domains[1].T0) / domains[1].Length;
            return frame.PointAt(x0 + su * (x1 - x0), y0 + sv * (y1 - y0));
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return BoundingBox.FromPoints(loop);
        }

        /// <summary>The point of the trimmed face nearest to p.</summary>
        internal Point3d ClosestPoint(Point3d p)
        {
            Point3d q = frame.ToPlane(p);
            if (Inside(q.X, q.Y))
            {
                return frame.PointAt(q.X, q.Y);
            }
            Point3d best = loop[0];
            for (int i = 0; i < loop.Length; i++)
            {
                Point3d a = loop[i];
                Point3d b = loop[(i + 1) % loop.Length];
                Point3d c = a + (b - a) * Curve.SegmentClosest(a, b, p);
                if (c.DistanceTo(p) < best.DistanceTo(p))
                {
                    best = c;
                }
            }
            return best;
        }

        /// <summary>Whether frame coordinates (x, y) lie inside the polygon (even-odd rule).</summary>
        private bool Inside(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = loop.Length - 1; i < loop.Length; j = i++)
            {
                Point3d a = frame.ToPlane(loop[i]);
                Point3d b = frame.ToPlane(loop[j]);
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// The face as a mesh facing like the face. Every side is split into equal pieces no longer
        /// than maxEdge (so neighbouring faces share their edge points exactly); a rectangle becomes
        /// a grid of quads, any other polygon triangles by ear clipping of its split outline.
        /// </summary>
        internal Mesh ToMesh(double maxEdge)
        {
            Func<double, int> pieces = length => maxEdge > 0 ? Math.Max(1, (int)Math.Ceiling(length / maxEdge - 1e-9)) : 1;
            Mesh mesh = new Mesh();
            if (IsRectangle())
            {
                Point3d p0 = loop[0];
                Vector3d du = loop[1] - p0;
                Vector3d dv = loop[3] - p0;
                int nu = pieces(du.Length);
                int nv = pieces(dv.Length);
                for (int j = 0; j <= nv; j++)
                {
                    for (int i = 0; i <= nu; i++)
                    {
                        Point3d p = j == 0 ? Along(loop[0], loop[1], i, nu)
                            : j == nv ? Along(loop[3], loop[2], i, nu)
                            : i == 0 ? Along(loop[0], loop[3], j, nv)
                            : i == nu ? Along(loop[1], loop[2], j, nv)
                            : p0 + du * ((double)i / nu) + dv * ((double)j / nv);
                        mesh.Vertices.Add(p);
                    }
                }
                for (int j = 0; j < nv; j++)
                {
                    for (int i = 0; i < nu; i++)
                    {
                        int a = j * (nu + 1) + i;
                        mesh.Faces.AddFace(a, a + 1, a + nu + 2, a + nu + 1);
                    }
                }
            }
            else
            {
                for (int k = 0; k < loop.Length; k++)
                {
                    Point3d a = loop[k];
                    Point3d b = loop[(k + 1) % loop.Length];
                    int n = pieces(a.DistanceTo(b));
                    for (int i = 0; i < n; i++)
                    {
                        mesh.Vertices.Add(Along(a, b, i, n));
                    }
                }
                List<Point3d> outline = Enumerable.Range(0, mesh.Vertices.Count).Select(i => frame.ToPlane(mesh.Vertices.Point3dAt(i))).ToList();
                foreach (int[] t in EarClip(outline))
                {
                    mesh.Faces.AddFace(t[0], t[1], t[2]);
                }
            }
            mesh.Normals.ComputeNormals();
            return mesh;
        }

        /// <summary>
        /// Point i of n equal pieces from a to b, computed from the same end whichever way the side
        /// is walked, so that the two faces of an edge get the very same points.
        /// </summary>
        private static Point3d Along(Point3d a, Point3d b, int i, int n)
        {
            if (i == 0)
            {
                return a;
            }
            if (i == n)
            {
                return b;
            }
            bool fromA = a.X != b.X ? a.X < b.X : a.Y != b.Y ? a.Y < b.Y : a.Z < b.Z;
            return fromA ? a + (b - a) * ((double)i / n) : b + (a - b) * ((double)(n - i) / n);
        }

        private bool IsRectangle()
        {
            if (loop.Length != 4)
            {
                return false;
            }
            Vector3d du = loop[1] - loop[0];
            Vector3d dv = loop[3] - loop[0];
            double size = du.Length + dv.Length;
            return Math.Abs(du * dv) <= 1e-9 * du.Length * dv.Length && (loop[0] + du + dv).DistanceTo(loop[2]) <= 1e-9 * size;
        }

        /// <summary>Triangles (counter-clockwise) of a counter-clockwise polygon given by its X and Y.</summary>
        private static List<int[]> EarClip(List<Point3d> polygon)
        {
            Func<Point3d, Point3d, Point3d, double> cross = (a, b, c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            List<int> left = Enumerable.Range(0, polygon.Count).ToList();
            List<int[]> triangles = new List<int[]>();
            while (left.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < left.Count && ear < 0; i++)
                {
                    int ia = left[(i - 1 + left.Count) % left.Count], ib = left[i], ic = left[(i + 1) % left.Count];
                    Point3d a = polygon[ia], b = polygon[ib], c = polygon[ic];
                    double area = cross(a, b, c);
                    if (area <= 1e-12 * (Math.Abs(b.X - a.X) + Math.Abs(b.Y - a.Y) + Math.Abs(c.X - b.X) + Math.Abs(c.Y - b.Y)))
                    {
                        continue;
                    }
                    bool blocked = false;
                    foreach (int k in left)
                    {
                        if (k == ia || k == ib || k == ic)
                        {
                            continue;
                        }
                        Point3d p = polygon[k];
                        if (cross(a, b, p) >= 0 && cross(b, c, p) >= 0 && cross(c, a, p) >= 0)
                        {
                            blocked = true;
                            break;
                        }
                    }
                    if (!blocked)
                    {
                        ear = i;
                        triangles.Add(new[] { ia, ib, ic });
                    }
                }
                if (ear < 0)
                {
                    // Nothing left but points in a line: no more area to cover.
                    break;
                }
                left.RemoveAt(ear);
            }
            if (left.Count == 3 && cross(polygon[left[0]], polygon[left[1]], polygon[left[2]]) > 0)
            {
                triangles.Add(new[] { left[0], left[1], left[2] });
            }
            return triangles;
        }
    }

    /// <summary>A straight brep edge, its parameter running from 0 to 1.</summary>
    public class BrepEdge : Curve
    {
        internal BrepEdge(Point3d start, Point3d end)
            : base(new[] { start, end }, new[] { 0.0, 1.0 })
        {
        }
    }

    /// <summary>A polygon swept along a straight path.</summary>
    public class Extrusion : Surface
    {
        private readonly Point3d[] profile;
        private readonly Vector3d path;
        private readonly bool closed;
        private readonly bool capped;

        private Extrusion(Point3d[] profilePoints, Vector3d pathVector, bool isClosed, bool cap)
        {
            profile = profilePoints;
            path = pathVector;
            closed = isClosed;
            capped = cap;
        }

        /// <summary>
        /// Extrudes a planar curve by height along the normal of its plane, the normal taken
        /// upwards (+Z) for a horizontal curve; a negative height goes the other way. A closed
        /// curve gives walls facing outwards and, with cap, a bottom and a top face.
        /// </summary>
        public static Extrusion Create(Curve planarCurve, double height, bool cap)
        {
            bool isClosed = planarCurve.IsClosed;
            List<Point3d> pts = planarCurve.points.ToList();
            if (isClosed)
            {
                pts.RemoveAt(pts.Count - 1);
            }
            Vector3d normal = BrepFace.NewellNormal(pts);
            if (!normal.Unitize())
            {
                normal = Vector3d.ZAxis;
            }
            if (normal.Z < 0)
            {
                normal = -normal;
            }
            Vector3d pathVector = normal * height;
            if (isClosed && BrepFace.NewellNormal(pts) * pathVector < 0)
            {
                pts.Reverse();
            }
            return new Extrusion(pts.ToArray(), pathVector, isClosed, cap && isClosed);
        }

        public Brep ToBrep()
        {
            List<Point3d[]> loops = new List<Point3d[]>();
            int sides = closed ? profile.Length : profile.Length - 1;
            for (int i = 0; i < sides; i++)
            {
                Point3d a = profile[i];
                Point3d b = profile[(i + 1) % profile.Length];
                loops.Add(new[] { a, b, b + path, a + path });
            }
            if (capped)
            {
                loops.Add(profile.Reverse().ToArray());
                loops.Add(profile.Select(p => p + path).ToArray());
            }
            return new Brep(loops);
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return BoundingBox.FromPoints(profile.Concat(profile.Select(p => p + path)));
        }
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>The faces of a brep.</summary>
    public class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly List<BrepFace> faces;

        internal BrepFaceList(List<BrepFace> brepFaces)
        {
            faces = brepFaces;
        }

        public int Count => faces.Count;

        public IEnumerator<BrepFace> GetEnumerator()
        {
            return faces.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The edges of a brep, each shared edge once.</summary>
    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly List<BrepEdge> edges;

        internal BrepEdgeList(List<BrepEdge> brepEdges)
        {
            edges = brepEdges;
        }

        public int Count => edges.Count;

        public IEnumerator<BrepEdge> GetEnumerator()
        {
            return edges.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
