// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A triangle (C equal to D) or a quad, given by vertex indices.</summary>
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c)
        {
            A = a;
            B = b;
            C = c;
            D = c;
        }

        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }

        public bool IsQuad => C != D;
    }

    /// <summary>
    /// A polygon mesh of triangles and quads. Vertices are kept in double precision; normals and
    /// colours are per vertex once computed or created.
    /// </summary>
    public class Mesh : GeometryBase
    {
        internal readonly List<Point3d> vertices = new List<Point3d>();
        internal readonly List<MeshFace> faces = new List<MeshFace>();
        internal readonly List<Vector3f> normals = new List<Vector3f>();
        internal readonly List<Vector3f> faceNormals = new List<Vector3f>();
        internal readonly List<Color> colors = new List<Color>();
        private MeshTopologyEdgeList topologyEdges;

        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
            Normals = new MeshVertexNormalList(this);
            FaceNormals = new MeshFaceNormalList(this);
            VertexColors = new MeshVertexColorList(this);
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public MeshVertexNormalList Normals { get; }
        public MeshFaceNormalList FaceNormals { get; }
        public MeshVertexColorList VertexColors { get; }

        /// <summary>The edges between vertices at the same places (built on first use after a change).</summary>
        public MeshTopologyEdgeList TopologyEdges => topologyEdges ?? (topologyEdges = new MeshTopologyEdgeList(this));

        /// <summary>Forgets what was derived from the vertices and faces.</summary>
        internal void Changed()
        {
            topologyEdges = null;
            faceNormals.Clear();
        }

        /// <summary>One mesh per face of the brep, each side split into pieces no longer than the parameters' maximum edge length.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            double maxEdge = meshingParameters == null ? 0 : meshingParameters.MaximumEdgeLength;
            return brep.Faces.Select(f => f.ToMesh(maxEdge)).ToArray();
        }

        /// <summary>
        /// Adds the other mesh's vertices and faces; normals and colours stay only when both meshes
        /// have one per vertex.
        /// </summary>
        public void Append(Mesh other)
        {
            bool keepNormals = normals.Count == vertices.Count && other.normals.Count == other.vertices.Count;
            bool keepColors = colors.Count == vertices.Count && other.colors.Count == other.vertices.Count;
            int offset = vertices.Count;
            vertices.AddRange(other.vertices);
            faces.AddRange(other.faces.Select(f => new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset)));
            if (keepNormals)
            {
                normals.AddRange(other.normals);
            }
            else
            {
                normals.Clear();
            }
            if (keepColors)
            {
                colors.AddRange(other.colors);
            }
            else
            {
                colors.Clear();
            }
            Changed();
        }

        /// <summary>
        /// Drops faces that refer to missing vertices, then vertices that no face uses, renumbering
        /// the faces; per-vertex normals and colours follow their vertices.
        /// </summary>
        public bool Compact()
        {
            int count = vertices.Count;
            faces.RemoveAll(f => f.A < 0 || f.B < 0 || f.C < 0 || f.D < 0 || f.A >= count || f.B >= count || f.C >= count || f.D >= count);
            int[] map = Enumerable.Repeat(-1, count).ToArray();
            foreach (MeshFace f in faces)
            {
                map[f.A] = map[f.B] = map[f.C] = map[f.D] = 0;
            }
            int next = 0;
            for (int i = 0; i < count; i++)
            {
                if (map[i] == 0)
                {
                    map[i] = next++;
                }
            }
            Func<int, bool> used = i => map[i] >= 0;
            List<Point3d> keptVertices = vertices.Where((v, i) => used(i)).ToList();
            List<Vector3f> keptNormals = normals.Count == count ? normals.Where((n, i) => used(i)).ToList() : new List<Vector3f>();
            List<Color> keptColors = colors.Count == count ? colors.Where((c, i) => used(i)).ToList() : new List<Color>();
            List<MeshFace> renumbered = faces.Select(f => new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
            vertices.Clear();
            vertices.AddRange(keptVertices);
            normals.Clear();
            normals.AddRange(keptNormals);
            colors.Clear();
            colors.AddRange(keptColors);
            faces.Clear();
            faces.AddRange(renumbered);
            Changed();
            return true;
        }

        /// <summary>
        /// The boundary of the mesh: edges used by one face only, joined into polylines (none for
        /// a closed mesh).
        /// </summary>
        public Polyline[] GetNakedEdges()
        {
            MeshTopologyEdgeList edges = TopologyEdges;
            List<Curve> naked = new List<Curve>();
            for (int i = 0; i < edges.Count; i++)
            {
                if (edges.GetConnectedFaces(i).Length == 1)
                {
                    naked.Add(edges.EdgeLine(i).ToNurbsCurve());
                }
            }
            return Curve.JoinCurves(naked).Select(c => new Polyline(c.points)).ToArray();
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return BoundingBox.FromPoints(vertices);
        }

        /// <summary>The face's normal scaled by its area times two (quads by their diagonals); zero for a face with a missing vertex.</summary>
        internal Vector3d FaceNormal(MeshFace f)
        {
            int count = vertices.Count;
            if (f.A < 0 || f.B < 0 || f.C < 0 || f.D < 0 || f.A >= count || f.B >= count || f.C >= count || f.D >= count)
            {
                return new Vector3d();
            }
            return f.IsQuad
                ? Vector3d.CrossProduct(vertices[f.C] - vertices[f.A], vertices[f.D] - vertices[f.B])
                : Vector3d.CrossProduct(vertices[f.B] - vertices[f.A], vertices[f.C] - vertices[f.A]);
        }

        internal static Vector3f ToVector3f(Vector3d v)
        {
            return new Vector3f((float)v.X, (float)v.Y, (float)v.Z);
        }
    }
}

namespace Rhino.Geometry.Collections
{
    /// <summary>The vertices of a mesh.</summary>
    public class MeshVertexList
    {
        private readonly Mesh mesh;

        internal MeshVertexList(Mesh owner)
        {
            mesh = owner;
        }

        public int Count => mesh.vertices.Count;

        /// <summary>The vertex in single precision.</summary>
        public Point3f this[int index]
        {
            get
            {
                Point3d p = mesh.vertices[index];
                return new Point3f((float)p.X, (float)p.Y, (float)p.Z);
            }
        }

        /// <summary>The vertex in double precision.</summary>
        public Point3d Point3dAt(int index)
        {
            return mesh.vertices[index];
        }

        public int Add(Point3f vertex)
        {
            return Add(new Point3d(vertex.X, vertex.Y, vertex.Z));
        }

        public int Add(Point3d vertex)
        {
            mesh.vertices.Add(vertex);
            mesh.Changed();
            return mesh.vertices.Count - 1;
        }

        public int Add(double x, double y, double z)
        {
            return Add(new Point3d(x, y, z));
        }

        /// <summary>Adds the points in order.</summary>
        public bool AddVertices(IEnumerable<Point3d> vertices)
        {
            mesh.vertices.AddRange(vertices);
            mesh.Changed();
            return true;
        }
    }

    /// <summary>The faces of a mesh.</summary>
    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly Mesh mesh;

        internal MeshFaceList(Mesh owner)
        {
            mesh = owner;
        }

        public int Count => mesh.faces.Count;

        public MeshFace this[int index] => mesh.faces[index];

        public int AddFace(MeshFace face)
        {
            mesh.faces.Add(face);
            mesh.Changed();
            return mesh.faces.Count - 1;
        }

        public int AddFace(int vertex1, int vertex2, int vertex3)
        {
            return AddFace(new MeshFace(vertex1, vertex2, vertex3));
        }

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            return AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
        }

        /// <summary>Adds the faces in order; returns their indices.</summary>
        public int[] AddFaces(IEnumerable<MeshFace> faces)
        {
            List<MeshFace> added = faces.ToList();
            int first = mesh.faces.Count;
            mesh.faces.AddRange(added);
            mesh.Changed();
            return Enumerable.Range(first, added.Count).ToArray();
        }

        public IEnumerator<MeshFace> GetEnumerator()
        {
            return mesh.faces.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The unit normals at the vertices of a mesh.</summary>
    public class MeshVertexNormalList
    {
        private readonly Mesh mesh;

        internal MeshVertexNormalList(Mesh owner)
        {
            mesh = owner;
        }

        public int Count => mesh.normals.Count;

        public Vector3f this[int index] => mesh.normals[index];

        /// <summary>
        /// Each vertex gets the area-weighted mean of the normals of the faces using it; a vertex
        /// no face uses gets a zero normal.
        /// </summary>
        public bool ComputeNormals()
        {
            Vector3d[] sums = new Vector3d[mesh.vertices.Count];
            foreach (MeshFace f in mesh.faces)
            {
                Vector3d n = mesh.FaceNormal(f);
                if (n.Length == 0)
                {
                    continue;
                }
                sums[f.A] += n;
                sums[f.B] += n;
                sums[f.C] += n;
                if (f.IsQuad)
                {
                    sums[f.D] += n;
                }
            }
            mesh.normals.Clear();
            foreach (Vector3d sum in sums)
            {
                Vector3d n = sum;
                n.Unitize();
                mesh.normals.Add(Mesh.ToVector3f(n));
            }
            return true;
        }
    }

    /// <summary>The unit normals of the faces of a mesh.</summary>
    public class MeshFaceNormalList
    {
        private readonly Mesh mesh;

        internal MeshFaceNormalList(Mesh owner)
        {
            mesh = owner;
        }

        public Vector3f this[int index] => mesh.faceNormals[index];

        /// <summary>One unit normal per face (zero for a face without area).</summary>
        public bool ComputeFaceNormals()
        {
            mesh.faceNormals.Clear();
            foreach (MeshFace f in mesh.faces)
            {
                Vector3d n = mesh.FaceNormal(f);
                n.Unitize();
                mesh.faceNormals.Add(Mesh.ToVector3f(n));
            }
            return true;
        }
    }

    /// <summary>The colours at the vertices of a mesh.</summary>
    public class MeshVertexColorList
    {
        private readonly Mesh mesh;

        internal MeshVertexColorList(Mesh owner)
        {
            mesh = owner;
        }

        public int Count => mesh.colors.Count;

        public Color this[int index]
        {
            get { return mesh.colors[index]; }
            set { mesh.colors[index] = value; }
        }

        /// <summary>Gives every vertex the same colour.</summary>
        public bool CreateMonotoneMesh(Color baseColor)
        {
            mesh.colors.Clear();
            mesh.colors.AddRange(Enumerable.Repeat(baseColor, mesh.vertices.Count));
            return true;
        }
    }

    /// <summary>
    /// The edges of a mesh, vertices at the same place counting as one (as Rhino's topology does),
    /// in the order the faces first use them.
    /// </summary>
    public class MeshTopologyEdgeList
    {
        private readonly List<Line> lines = new List<Line>();
        private readonly List<List<int>> connectedFaces = new List<List<int>>();

        internal MeshTopologyEdgeList(Mesh mesh)
        {
            Dictionary<Point3d, int> places = new Dictionary<Point3d, int>();
            int[] place = mesh.vertices.Select(p =>
            {
                if (!places.TryGetValue(p, out int id))
                {
                    id = places.Count;
                    places.Add(p, id);
                }
                return id;
            }).ToArray();
            Dictionary<long, int> known = new Dictionary<long, int>();
            for (int fi = 0; fi < mesh.faces.Count; fi++)
            {
                MeshFace f = mesh.faces[fi];
                int[] corners = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                for (int k = 0; k < corners.Length; k++)
                {
                    int a = corners[k];
                    int b = corners[(k + 1) % corners.Length];
                    int pa = place[a], pb = place[b];
                    if (pa == pb)
                    {
                        continue;
                    }
                    long key = ((long)Math.Min(pa, pb) << 32) | (uint)Math.Max(pa, pb);
                    if (!known.TryGetValue(key, out int edge))
                    {
                        edge = lines.Count;
                        known.Add(key, edge);
                        lines.Add(new Line(mesh.vertices[a], mesh.vertices[b]));
                        connectedFaces.Add(new List<int>());
                    }
                    connectedFaces[edge].Add(fi);
                }
            }
        }

        public int Count => lines.Count;

        /// <summary>The faces using the edge.</summary>
        public int[] GetConnectedFaces(int topologyEdgeIndex)
        {
            return connectedFaces[topologyEdgeIndex].ToArray();
        }

        public Line EdgeLine(int topologyEdgeIndex)
        {
            return lines[topologyEdgeIndex];
        }
    }
}
