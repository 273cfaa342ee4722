// Stand-in replacement for geometry3Sharp (g3): only the members the kernel calls, written from its callers.
// Rays, ray-triangle hits and the mesh "tree": the queries are brute force over the triangles.
using System;
using System.Collections.Generic;

namespace g3
{
    /// <summary>
    /// A ray: an origin and a unit direction, so a ray parameter is a distance.
    /// </summary>
    public struct Ray3d
    {
        internal Vector3d Origin;
        internal Vector3d Direction;

        /// <summary>
        /// A ray from origin along direction (normalised here).
        /// </summary>
        public Ray3d(Vector3d origin, Vector3d direction)
        {
            Origin = origin;
            Direction = direction.Normalized;
        }

        /// <summary>
        /// The point at distance d along the ray.
        /// </summary>
        public Vector3d PointAt(double d)
        {
            return Origin + d * Direction;
        }
    }

    /// <summary>
    /// The result of a ray-triangle intersection test.
    /// </summary>
    public class IntrRay3Triangle3
    {
        /// <summary>
        /// Distance along the ray to the hit; double.MaxValue when the ray misses.
        /// </summary>
        public double RayParameter;

        internal IntrRay3Triangle3(Ray3d ray, Vector3d v0, Vector3d v1, Vector3d v2)
        {
            RayParameter = Intersect(ray, v0, v1, v2, out double t) ? t : double.MaxValue;
        }

        /// <summary>
        /// Moller-Trumbore ray-triangle test. Hits on edges and corners count, so a ray through
        /// a shared edge hits both triangles; hits behind the origin do not count.
        /// </summary>
        internal static bool Intersect(Ray3d ray, Vector3d v0, Vector3d v1, Vector3d v2, out double t)
        {
            const double BarycentricTolerance = 1e-9;
            t = double.MaxValue;
            Vector3d e1 = Vector3d.Sub(v1, v0);
            Vector3d e2 = Vector3d.Sub(v2, v0);
            Vector3d p = Vector3d.Cross(ray.Direction, e2);
            double det = Vector3d.Dot(e1, p);
            // Parallel rays (or degenerate triangles) give a determinant near zero relative to
            // the triangle's size.
            double scale = Vector3d.Cross(e1, e2).Length;
            if (scale == 0 || Math.Abs(det) <= 1e-12 * scale)
            {
                return false;
            }
            double inv = 1.0 / det;
            Vector3d s = Vector3d.Sub(ray.Origin, v0);
            double u = Vector3d.Dot(s, p) * inv;
            if (u < -BarycentricTolerance || u > 1 + BarycentricTolerance)
            {
                return false;
            }
            Vector3d q = Vector3d.Cross(s, e1);
            double v = Vector3d.Dot(ray.Direction, q) * inv;
            if (v < -BarycentricTolerance || u + v > 1 + BarycentricTolerance)
            {
                return false;
            }
            double d = Vector3d.Dot(e2, q) * inv;
            if (d < 0)
            {
                return false;
            }
            t = d;
            return true;
        }
    }

    /// <summary>
    /// Queries on one triangle of a mesh.
    /// </summary>
    public static class MeshQueries
    {
        /// <summary>
        /// Intersects the ray with triangle tID of mesh.
        /// </summary>
        public static IntrRay3Triangle3 TriangleIntersection(DMesh3 mesh, int tID, Ray3d ray)
        {
            Index3i t = mesh.GetTriangle(tID);
            return new IntrRay3Triangle3(ray, mesh.GetVertex(t.a), mesh.GetVertex(t.b), mesh.GetVertex(t.c));
        }
    }

    /// <summary>
    /// Spatial queries on a mesh: nearest ray hit, mesh-mesh intersection test and segments.
    /// Build takes a snapshot of the mesh's triangles and bounds; the queries test every
    /// triangle (pairs are first screened by their boxes).
    /// </summary>
    public class DMeshAABBTree3
    {
        /// <summary>
        /// How the tree is built. Every strategy gives the same answers here.
        /// </summary>
        public enum BuildStrategy
        {
            TopDownMidpoint
        }

        /// <summary>
        /// One piece of the intersection of two meshes: the segment point0-point1 where a
        /// triangle of each mesh meet (equal points for a single touching point).
        /// </summary>
        public class SegmentIntersection
        {
            public Vector3d point0;
            public Vector3d point1;
        }

        /// <summary>
        /// Result of FindAllIntersections.
        /// </summary>
        public class IntersectionsQueryResult
        {
            public List<SegmentIntersection> Segments = new List<SegmentIntersection>();
        }

        private readonly DMesh3 _mesh;
        private Vector3d[][] _triangles;
        private AxisAlignedBox3d[] _triangleBoxes;
        private AxisAlignedBox3d _bounds;
        private double _tolerance;

        /// <summary>
        /// A tree over mesh; with autoBuild it is built at once, otherwise on Build() or on the
        /// first query.
        /// </summary>
        public DMeshAABBTree3(DMesh3 mesh, bool autoBuild = false)
        {
            _mesh = mesh ?? throw new ArgumentNullException(nameof(mesh));
            if (autoBuild)
            {
                Build();
            }
        }

        /// <summary>
        /// The mesh the tree was made for.
        /// </summary>
        public DMesh3 Mesh
        {
            get { return _mesh; }
        }

        /// <summary>
        /// Bounds of the mesh as of the last build.
        /// </summary>
        public AxisAlignedBox3d Bounds
        {
            get
            {
                EnsureBuilt();
                return _bounds;
            }
        }

        /// <summary>
        /// Builds (or rebuilds, after the mesh changed) the tree.
        /// </summary>
        public void Build(BuildStrategy eStrategy = BuildStrategy.TopDownMidpoint)
        {
            int count = _mesh.TriangleCount;
            _triangles = new Vector3d[count][];
            _triangleBoxes = new AxisAlignedBox3d[count];
            for (int i = 0; i < count; i++)
            {
                Index3i t = _mesh.GetTriangle(i);
                Vector3d[] tri = new Vector3d[] { _mesh.GetVertex(t.a), _mesh.GetVertex(t.b), _mesh.GetVertex(t.c) };
                AxisAlignedBox3d box = AxisAlignedBox3d.Empty;
                box.Contain(tri[0]);
                box.Contain(tri[1]);
                box.Contain(tri[2]);
                _triangles[i] = tri;
                _triangleBoxes[i] = box;
            }
            _bounds = _mesh.CachedBounds;
            double size = _mesh.VertexCount > 0 ? _bounds.Diagonal.Length : 0;
            _tolerance = 1e-9 * Math.Max(size, 1.0);
        }

        /// <summary>
        /// The triangle first hit along the ray (smallest distance, hits behind the origin
        /// ignored), or DMesh3.InvalidID for no hit.
        /// </summary>
        public int FindNearestHitTriangle(Ray3d ray)
        {
            EnsureBuilt();
            int best = DMesh3.InvalidID;
            double bestT = double.MaxValue;
            for (int i = 0; i < _triangles.Length; i++)
            {
                Vector3d[] tri = _triangles[i];
                if (IntrRay3Triangle3.Intersect(ray, tri[0], tri[1], tri[2], out double t) && t < bestT)
                {
                    bestT = t;
                    best = i;
                }
            }
            return best;
        }

        /// <summary>
        /// True when some triangle of this mesh meets some triangle of the other mesh
        /// (crossing, touching or overlapping in a shared plane).
        /// </summary>
        public bool TestIntersection(DMeshAABBTree3 otherTree)
        {
            bool found = false;
            ForEachIntersection(otherTree, segments =>
            {
                found = true;
                return false;
            });
            return found;
        }

        /// <summary>
        /// Every intersection segment between a triangle of this mesh and one of the other.
        /// Crossing triangles give their common segment; triangles in one plane give the parts
        /// of each one's edges that lie inside the other.
        /// </summary>
        public IntersectionsQueryResult FindAllIntersections(DMeshAABBTree3 otherTree)
        {
            IntersectionsQueryResult result = new IntersectionsQueryResult();
            ForEachIntersection(otherTree, segments =>
            {
                result.Segments.AddRange(segments);
                return true;
            });
            return result;
        }

        /// <summary>
        /// Calls visit with the segments of each pair of triangles that meet, until visit
        /// returns false.
        /// </summary>
        private void ForEachIntersection(DMeshAABBTree3 other, Func<List<SegmentIntersection>, bool> visit)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            EnsureBuilt();
            other.EnsureBuilt();
            double tol = Math.Max(_tolerance, other._tolerance);
            if (_triangles.Length == 0 || other._triangles.Length == 0 || !_bounds.Intersects(other._bounds, tol))
            {
                return;
            }
            for (int i = 0; i < _triangles.Length; i++)
            {
                if (!_triangleBoxes[i].Intersects(other._bounds, tol))
                {
                    continue;
                }
                for (int j = 0; j < other._triangles.Length; j++)
                {
                    if (!_triangleBoxes[i].Intersects(other._triangleBoxes[j], tol))
                    {
                        continue;
                    }
                    List<SegmentIntersection> segments = TriangleTriangle.Segments(_triangles[i], other._triangles[j], tol);
                    if (segments.Count > 0 && !visit(segments))
                    {
                        return;
                    }
                }
            }
        }

        private void EnsureBuilt()
        {
            if (_triangles == null)
            {
                Build();
            }
        }
    }
}
