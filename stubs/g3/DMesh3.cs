// Stand-in replacement for geometry3Sharp (g3): only the members the kernel calls, written from its callers.
// The triangle mesh DMesh3 with its vertex info, bounds box and the MeshEditor append.
using System;
using System.Collections.Generic;

namespace g3
{
    /// <summary>
    /// What AppendVertex needs: the position, and a normal when bHaveN is set.
    /// </summary>
    public struct NewVertexInfo
    {
        public Vector3d v;
        public Vector3f n;
        public bool bHaveN;
    }

    /// <summary>
    /// An axis-aligned box. An empty box has Min = +MaxValue and Max = -MaxValue.
    /// </summary>
    public struct AxisAlignedBox3d
    {
        public Vector3d Min;
        public Vector3d Max;

        internal static AxisAlignedBox3d Empty
        {
            get
            {
                return new AxisAlignedBox3d
                {
                    Min = new Vector3d(double.MaxValue, double.MaxValue, double.MaxValue),
                    Max = new Vector3d(-double.MaxValue, -double.MaxValue, -double.MaxValue)
                };
            }
        }

        /// <summary>
        /// The middle of the box.
        /// </summary>
        public Vector3d Center
        {
            get { return new Vector3d(0.5 * (Min.x + Max.x), 0.5 * (Min.y + Max.y), 0.5 * (Min.z + Max.z)); }
        }

        /// <summary>
        /// Max - Min.
        /// </summary>
        public Vector3d Diagonal
        {
            get { return Vector3d.Sub(Max, Min); }
        }

        /// <summary>
        /// Extent along X.
        /// </summary>
        public double Width
        {
            get { return Math.Max(Max.x - Min.x, 0); }
        }

        /// <summary>
        /// Extent along Y.
        /// </summary>
        public double Height
        {
            get { return Math.Max(Max.y - Min.y, 0); }
        }

        internal void Contain(Vector3d p)
        {
            Min = new Vector3d(Math.Min(Min.x, p.x), Math.Min(Min.y, p.y), Math.Min(Min.z, p.z));
            Max = new Vector3d(Math.Max(Max.x, p.x), Math.Max(Max.y, p.y), Math.Max(Max.z, p.z));
        }

        internal bool Intersects(AxisAlignedBox3d b, double tolerance)
        {
            return Min.x <= b.Max.x + tolerance && b.Min.x <= Max.x + tolerance
                && Min.y <= b.Max.y + tolerance && b.Min.y <= Max.y + tolerance
                && Min.z <= b.Max.z + tolerance && b.Min.z <= Max.z + tolerance;
        }
    }

    /// <summary>
    /// An indexed triangle mesh with optional per-vertex normals and colours. Vertex and
    /// triangle ids are 0, 1, 2, ... in the order they were appended (nothing is ever removed).
    /// Colours are kept as given (the kernel uses 0-255 components).
    /// </summary>
    public class DMesh3
    {
        /// <summary>
        /// The id meaning "no vertex / no triangle", e.g. a query that hit nothing.
        /// </summary>
        public const int InvalidID = -1;

        private static readonly Vector3f DefaultColor = new Vector3f(255f, 255f, 255f);

        private readonly List<Vector3d> _vertices = new List<Vector3d>();
        private readonly List<Index3i> _triangles = new List<Index3i>();
        private readonly bool _wantNormals;
        private readonly List<Vector3f> _normals = new List<Vector3f>();
        private readonly List<bool> _hasNormal = new List<bool>();
        private List<Vector3f> _colors;
        private AxisAlignedBox3d? _bounds;
        private Vector3f[] _computedNormals;

        /// <summary>
        /// bWantNormals keeps the normals given in NewVertexInfo (otherwise they are dropped
        /// and normals come from the triangles); bWantColors starts with vertex colours (white,
        /// 255) switched on. UVs and triangle groups are accepted and not kept: nothing reads
        /// them.
        /// </summary>
        public DMesh3(bool bWantNormals = true, bool bWantColors = false, bool bWantUVs = false, bool bWantTriGroups = false)
        {
            _wantNormals = bWantNormals;
            if (bWantColors)
            {
                _colors = new List<Vector3f>();
            }
        }

        public int VertexCount
        {
            get { return _vertices.Count; }
        }

        public int TriangleCount
        {
            get { return _triangles.Count; }
        }

        /// <summary>
        /// True once colours are switched on (ctor flag, EnableVertexColors or SetVertexColor).
        /// </summary>
        public bool HasVertexColors
        {
            get { return _colors != null; }
        }

        /// <summary>
        /// Bounds of all vertices, recomputed after any change; the empty box for no vertices.
        /// </summary>
        public AxisAlignedBox3d CachedBounds
        {
            get
            {
                if (!_bounds.HasValue)
                {
                    AxisAlignedBox3d box = AxisAlignedBox3d.Empty;
                    foreach (Vector3d p in _vertices)
                    {
                        box.Contain(p);
                    }
                    _bounds = box;
                }
                return _bounds.Value;
            }
        }

        /// <summary>
        /// Every vertex position in id order.
        /// </summary>
        public IEnumerable<Vector3d> Vertices()
        {
            return _vertices;
        }

        public Vector3d GetVertex(int vID)
        {
            return _vertices[vID];
        }

        /// <summary>
        /// The normal given for the vertex, or else the unit area-weighted average of its
        /// triangles' normals (zero for a vertex in no triangle).
        /// </summary>
        public Vector3f GetVertexNormal(int vID)
        {
            if (vID < 0 || vID >= _vertices.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(vID));
            }
            if (_hasNormal[vID])
            {
                return _normals[vID];
            }
            if (_computedNormals == null)
            {
                Vector3d[] sums = new Vector3d[_vertices.Count];
                foreach (Index3i t in _triangles)
                {
                    // The cross product's length is twice the area, so larger faces weigh more.
                    Vector3d p0 = _vertices[t.a];
                    Vector3d n = Vector3d.Cross(Vector3d.Sub(_vertices[t.b], p0), Vector3d.Sub(_vertices[t.c], p0));
                    sums[t.a] += n;
                    sums[t.b] += n;
                    sums[t.c] += n;
                }
                _computedNormals = new Vector3f[sums.Length];
                for (int i = 0; i < sums.Length; i++)
                {
                    _computedNormals[i] = new Vector3f(sums[i].Normalized);
                }
            }
            return _computedNormals[vID];
        }

        /// <summary>
        /// The vertex colour; throws when the mesh has no colours.
        /// </summary>
        public Vector3f GetVertexColor(int vID)
        {
            if (_colors == null)
            {
                throw new InvalidOperationException("The mesh has no vertex colours.");
            }
            return _colors[vID];
        }

        public Index3i GetTriangle(int tID)
        {
            return _triangles[tID];
        }

        /// <summary>
        /// Adds a vertex and returns its id.
        /// </summary>
        public int AppendVertex(NewVertexInfo info)
        {
            _vertices.Add(info.v);
            bool keepNormal = _wantNormals && info.bHaveN;
            _normals.Add(keepNormal ? info.n : Vector3f.Zero);
            _hasNormal.Add(keepNormal);
            if (_colors != null)
            {
                _colors.Add(DefaultColor);
            }
            Changed();
            return _vertices.Count - 1;
        }

        /// <summary>
        /// Adds the triangle (v0, v1, v2) and returns its id; throws for a vertex id not in the
        /// mesh.
        /// </summary>
        public int AppendTriangle(int v0, int v1, int v2)
        {
            if (!IsVertex(v0) || !IsVertex(v1) || !IsVertex(v2))
            {
                throw new ArgumentException(string.Format("Triangle ({0}, {1}, {2}) names a vertex not in the mesh ({3} vertices).", v0, v1, v2, _vertices.Count));
            }
            _triangles.Add(new Index3i(v0, v1, v2));
            Changed();
            return _triangles.Count - 1;
        }

        /// <summary>
        /// Sets one vertex colour, switching colours on (white for the others) if they were off.
        /// </summary>
        public void SetVertexColor(int vID, Vector3f c)
        {
            if (!IsVertex(vID))
            {
                throw new ArgumentOutOfRangeException(nameof(vID));
            }
            EnsureColors();
            _colors[vID] = c;
        }

        /// <summary>
        /// Switches colours on and gives every vertex the colour c.
        /// </summary>
        public void EnableVertexColors(Vector3f c)
        {
            EnsureColors();
            for (int i = 0; i < _colors.Count; i++)
            {
                _colors[i] = c;
            }
        }

        internal bool HasStoredNormal(int vID)
        {
            return _hasNormal[vID];
        }

        internal void TranslateVertices(Vector3d d)
        {
            for (int i = 0; i < _vertices.Count; i++)
            {
                _vertices[i] = _vertices[i] + d;
            }
            _bounds = null;
        }

        private bool IsVertex(int vID)
        {
            return vID >= 0 && vID < _vertices.Count;
        }

        private void EnsureColors()
        {
            if (_colors == null)
            {
                _colors = new List<Vector3f>();
                for (int i = 0; i < _vertices.Count; i++)
                {
                    _colors.Add(DefaultColor);
                }
            }
        }

        private void Changed()
        {
            _bounds = null;
            _computedNormals = null;
        }
    }

    /// <summary>
    /// Mesh editing: appending one mesh to another.
    /// </summary>
    public static class MeshEditor
    {
        /// <summary>
        /// Copies the vertices (with their given normals and, if either mesh has them, colours)
        /// and triangles of append into appendTo. append is not changed.
        /// </summary>
        public static void Append(DMesh3 appendTo, DMesh3 append)
        {
            int offset = appendTo.VertexCount;
            int count = append.VertexCount;
            for (int i = 0; i < count; i++)
            {
                bool hasN = append.HasStoredNormal(i);
                appendTo.AppendVertex(new NewVertexInfo
                {
                    v = append.GetVertex(i),
                    n = hasN ? append.GetVertexNormal(i) : Vector3f.Zero,
                    bHaveN = hasN
                });
                if (append.HasVertexColors)
                {
                    appendTo.SetVertexColor(offset + i, append.GetVertexColor(i));
                }
            }
            int triangles = append.TriangleCount;
            for (int t = 0; t < triangles; t++)
            {
                Index3i tri = append.GetTriangle(t);
                appendTo.AppendTriangle(tri.a + offset, tri.b + offset, tri.c + offset);
            }
        }
    }
}
