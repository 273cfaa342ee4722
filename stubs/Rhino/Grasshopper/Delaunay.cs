// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Geometry
{
    /// <summary>The X and Y of points, in input order.</summary>
    public class Node2List
    {
        internal readonly List<double> x = new List<double>();
        internal readonly List<double> y = new List<double>();

        public Node2List(IEnumerable<Point3d> points)
        {
            foreach (Point3d p in points)
            {
                x.Add(p.X);
                y.Add(p.Y);
            }
        }
    }
}

namespace Grasshopper.Kernel.Geometry.Delaunay
{
    /// <summary>A triangle given by three node indices, counter-clockwise in XY.</summary>
    public class Face
    {
        public Face(int a, int b, int c)
        {
            A = a;
            B = b;
            C = c;
        }

        public int A { get; }
        public int B { get; }
        public int C { get; }
    }

    /// <summary>
    /// 2D Delaunay triangulation (Bowyer-Watson) of the nodes' XY. Face indices refer to the
    /// nodes' input order. A node at the same XY as an earlier one (closer than a billionth of
    /// the nodes' extent) is left out of every face. The second argument, which the plug-in
    /// passes as a tolerance, is not needed: nothing is perturbed or merged by it.
    /// </summary>
    public static class Solver
    {
        public static List<Face> Solve_Faces(Node2List nodes, double tolerance)
        {
            return Triangulate(nodes);
        }

        /// <summary>
        /// A mesh with one vertex per node (X, Y, 0) and the given faces, or, when none are given,
        /// those of the triangulation (which are then handed back through faces).
        /// </summary>
        public static Mesh Solve_Mesh(Node2List nodes, double tolerance, ref List<Face> faces)
        {
            if (faces == null || faces.Count == 0)
            {
                faces = Triangulate(nodes);
            }
            Mesh mesh = new Mesh();
            for (int i = 0; i < nodes.x.Count; i++)
            {
                mesh.Vertices.Add(nodes.x[i], nodes.y[i], 0);
            }
            foreach (Face f in faces)
            {
                mesh.Faces.AddFace(f.A, f.B, f.C);
            }
            return mesh;
        }

        /// <summary>A triangle with its circumcircle, for the sweep below.</summary>
        private sealed class Triangle
        {
            public readonly int A, B, C;
            public readonly double Cx, Cy, R;

            public Triangle(int a, int b, int c, double[] x, double[] y)
            {
                A = a;
                B = b;
                C = c;
                double d = 2 * (x[a] * (y[b] - y[c]) + x[b] * (y[c] - y[a]) + x[c] * (y[a] - y[b]));
                double a2 = x[a] * x[a] + y[a] * y[a], b2 = x[b] * x[b] + y[b] * y[b], c2 = x[c] * x[c] + y[c] * y[c];
                Cx = (a2 * (y[b] - y[c]) + b2 * (y[c] - y[a]) + c2 * (y[a] - y[b])) / d;
                Cy = (a2 * (x[c] - x[b]) + b2 * (x[a] - x[c]) + c2 * (x[b] - x[a])) / d;
                R = Math.Sqrt((x[a] - Cx) * (x[a] - Cx) + (y[a] - Cy) * (y[a] - Cy));
            }

            /// <summary>Whether p lies strictly inside the circumcircle (the in-circle determinant).</summary>
            public bool InCircle(int p, double[] x, double[] y)
            {
                double adx = x[A] - x[p], ady = y[A] - y[p];
                double bdx = x[B] - x[p], bdy = y[B] - y[p];
                double cdx = x[C] - x[p], cdy = y[C] - y[p];
                double det = (adx * adx + ady * ady) * (bdx * cdy - cdx * bdy)
                    - (bdx * bdx + bdy * bdy) * (adx * cdy - cdx * ady)
                    + (cdx * cdx + cdy * cdy) * (adx * bdy - bdx * ady);
                return det > 0;
            }
        }

        private static List<Face> Triangulate(Node2List nodes)
        {
            int n = nodes.x.Count;
            List<Face> result = new List<Face>();
            if (n < 3)
            {
                return result;
            }
            // Work centred and scaled to about unit size, with three far corners after the nodes.
            double minX = nodes.x.Min(), maxX = nodes.x.Max(), minY = nodes.y.Min(), maxY = nodes.y.Max();
            double scale = Math.Max(maxX - minX, maxY - minY);
            if (scale == 0)
            {
                return result;
            }
            double midX = (minX + maxX) / 2, midY = (minY + maxY) / 2;
            double[] x = new double[n + 3];
            double[] y = new double[n + 3];
            for (int i = 0; i < n; i++)
            {
                x[i] = (nodes.x[i] - midX) / scale;
                y[i] = (nodes.y[i] - midY) / scale;
            }
            const double far = 1e4;
            x[n] = -far; y[n] = -far;
            x[n + 1] = far; y[n + 1] = -far;
            x[n + 2] = 0; y[n + 2] = far;

            // Insert left to right: a triangle whose circle lies wholly left of the next node
            // can no longer change and is set aside.
            int[] order = Enumerable.Range(0, n).OrderBy(i => x[i]).ThenBy(i => y[i]).ToArray();
            List<Triangle> open = new List<Triangle> { new Triangle(n, n + 1, n + 2, x, y) };
            List<Triangle> done = new List<Triangle>();
            List<int> inserted = new List<int>();
            const double same = 1e-9;
            foreach (int p in order)
            {
                bool duplicate = false;
                for (int k = inserted.Count - 1; k >= 0 && x[p] - x[inserted[k]] <= same; k--)
                {
                    if (Math.Abs(y[p] - y[inserted[k]]) <= same)
                    {
                        duplicate = true;
                        break;
                    }
                }
                if (duplicate)
                {
                    continue;
                }
                inserted.Add(p);

                Dictionary<long, int[]> boundary = new Dictionary<long, int[]>();
                List<Triangle> keep = new List<Triangle>(open.Count);
                foreach (Triangle t in open)
                {
                    if (t.InCircle(p, x, y))
                    {
                        foreach (int[] e in new[] { new[] { t.A, t.B }, new[] { t.B, t.C }, new[] { t.C, t.A } })
                        {
                            long key = ((long)Math.Min(e[0], e[1]) << 32) | (uint)Math.Max(e[0], e[1]);
                            if (!boundary.Remove(key))
                            {
                                boundary.Add(key, e);
                            }
                        }
                    }
                    else if (t.Cx + t.R < x[p] - same)
                    {
                        done.Add(t);
                    }
                    else
                    {
                        keep.Add(t);
                    }
                }
                foreach (int[] e in boundary.Values)
                {
                    keep.Add(new Triangle(e[0], e[1], p, x, y));
                }
                open = keep;
            }
            foreach (Triangle t in done.Concat(open))
            {
                if (t.A < n && t.B < n && t.C < n)
                {
                    result.Add(new Face(t.A, t.B, t.C));
                }
            }
            return result;
        }
    }
}
