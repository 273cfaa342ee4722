using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CORE.Library.Rhinoceros;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using CoreGeo = CORE.Library.Geometries;

namespace CORE.CFD.RhinoUtil
{
    /// <summary>
    /// Rhino-side helpers: loading the objects of a layer as CORE meshes, the canopy tops of
    /// vegetation, and the dashed lines and arrows of the previews.
    /// </summary>
    public static class Utilities
    {
        /// <summary>Absolute tolerance in model units (metres) when curves become polylines.</summary>
        public static readonly double tol = 0.001;

        /// <summary>Angle tolerance in radians (1 degree) when curves become polylines.</summary>
        public static readonly double angTol = Math.PI / 180.0;

        /// <summary>Shortest polyline segment; 0 keeps every point.</summary>
        public static readonly double minL = 0.0;

        /// <summary>Longest polyline segment; 0 means no limit.</summary>
        public static readonly double maxL = 0.0;

        /// <summary>Names of the object kinds a layer can hold.</summary>
        public static readonly string
            meshName = "Mesh",
            brepName = "Brep",
            extrName = "Extrusion",
            blockName = "Block";

        /// <summary>
        /// Line patterns by name, for <see cref="ParseDashPattern"/>: lengths in units of the scale,
        /// positive drawn and negative left out, repeated along the curve; "None" is a solid line.
        /// </summary>
        public static readonly Dictionary<string, string> DashPattern = new Dictionary<string, string>
        {
            { "None", "" },
            { "Dash", "1,-0.5" }
        };

        /// <summary>
        /// The objects on the named layer as CORE meshes, one per object: meshes as they are, breps
        /// and extrusions meshed with edges no longer than meshSize (or by meshingParameters when
        /// given); other objects are skipped. The objects' outlines (a mesh's naked edges, a brep's
        /// edges) are appended to edges, and mergedMesh becomes all the meshes joined. The type is
        /// the layer's role, reported in the log line.
        /// </summary>
        public static List<CoreGeo.Mesh> LoadMeshesFromLayer(string layerName, string type, double meshSize, ObjectTable objects, ref List<CoreGeo.Polyline> edges, ref CoreGeo.Mesh mergedMesh, MeshingParameters meshingParameters = null)
        {
            MeshingParameters parameters = meshingParameters ?? new MeshingParameters { MaximumEdgeLength = meshSize };
            List<CoreGeo.Mesh> meshes = new List<CoreGeo.Mesh>();
            Mesh merged = new Mesh();
            if (edges == null)
            {
                edges = new List<CoreGeo.Polyline>();
            }

            foreach (RhinoObject rhinoObject in objects.FindByLayer(layerName))
            {
                GeometryBase geometry = rhinoObject.Geometry;
                if (geometry is Extrusion extrusion)
                {
                    geometry = extrusion.ToBrep();
                }

                Mesh mesh;
                List<Polyline> outlines = new List<Polyline>();
                if (geometry is Mesh objectMesh)
                {
                    mesh = objectMesh;
                    outlines.AddRange(objectMesh.GetNakedEdges());
                }
                else if (geometry is Brep brep)
                {
                    mesh = new Mesh();
                    foreach (Mesh faceMesh in Mesh.CreateFromBrep(brep, parameters))
                    {
                        mesh.Append(faceMesh);
                    }
                    foreach (BrepEdge edge in brep.Edges)
                    {
                        outlines.Add(((Curve)edge).ToPolyline(tol, angTol, minL, maxL).ToPolyline());
                    }
                }
                else
                {
                    continue;
                }
                if (mesh.Faces.Count == 0)
                {
                    continue;
                }

                // Converting first gives the Rhino mesh its normals, which Append then keeps.
                meshes.Add(MeshToCore.ToCoreMesh(mesh));
                merged.Append(mesh);
                edges.AddRange(outlines.Select(CurveToCore.ToCorePolyline));
            }

            mergedMesh = MeshToCore.ToCoreMesh(merged);
            RhinoApp.WriteLine("Loaded " + meshes.Count + " objects from layer " + layerName + " (" + type + ").");
            return meshes;
        }

        /// <summary>
        /// The top surface of each canopy mesh: its upward-facing triangles (unit normal Z above
        /// 1e-6, so faces must face outwards), with only the vertices they use and normals
        /// computed from them. top becomes all of them joined.
        /// </summary>
        public static List<CoreGeo.Mesh> GenerateVegetationTopSurface(List<CoreGeo.Mesh> meshes, ref CoreGeo.Mesh top)
        {
            List<CoreGeo.Mesh> tops = new List<CoreGeo.Mesh>();
            CoreGeo.Mesh joined = new CoreGeo.Mesh();
            foreach (CoreGeo.Mesh mesh in meshes)
            {
                CoreGeo.Mesh upper = new CoreGeo.Mesh();
                Dictionary<int, int> kept = new Dictionary<int, int>();
                Func<int, int> keep = index =>
                {
                    if (!kept.TryGetValue(index, out int newIndex))
                    {
                        newIndex = upper.Vertices.Count;
                        kept.Add(index, newIndex);
                        upper.AddVertex(mesh.Vertices[index].CloneVertex());
                    }
                    return newIndex;
                };
                foreach (CoreGeo.MeshFace face in mesh.Faces)
                {
                    CoreGeo.Vector normal = FaceNormal(mesh, face);
                    if (normal.Magnitude > 0 && normal.Z / normal.Magnitude > 1e-6)
                    {
                        upper.AddFace(new CoreGeo.MeshFace(keep(face.A), keep(face.B), keep(face.C)));
                    }
                }
                ComputeNormals(upper);
                tops.Add(upper);
                Append(joined, upper);
            }
            top = joined;
            return tops;
        }

        /// <summary>The face's normal, its length twice the face's area.</summary>
        private static CoreGeo.Vector FaceNormal(CoreGeo.Mesh mesh, CoreGeo.MeshFace face)
        {
            CoreGeo.Vertex a = mesh.Vertices[face.A];
            return (mesh.Vertices[face.B] - a).CrossProduct(mesh.Vertices[face.C] - a);
        }

        /// <summary>One normal per vertex: the area-weighted mean of its faces' normals.</summary>
        private static void ComputeNormals(CoreGeo.Mesh mesh)
        {
            CoreGeo.Vector[] sums = mesh.Vertices.Select(v => new CoreGeo.Vector(0, 0, 0)).ToArray();
            foreach (CoreGeo.MeshFace face in mesh.Faces)
            {
                CoreGeo.Vector n = FaceNormal(mesh, face);
                foreach (int index in new[] { face.A, face.B, face.C })
                {
                    sums[index].X += n.X;
                    sums[index].Y += n.Y;
                    sums[index].Z += n.Z;
                }
            }
            mesh.Normals.Clear();
            foreach (CoreGeo.Vector sum in sums)
            {
                sum.Normalize();
                mesh.AddNormal(sum);
            }
        }

        /// <summary>Adds copies of the other mesh's vertices, normals and faces.</summary>
        private static void Append(CoreGeo.Mesh mesh, CoreGeo.Mesh other)
        {
            int offset = mesh.Vertices.Count;
            foreach (CoreGeo.Vertex vertex in other.Vertices)
            {
                mesh.AddVertex(vertex.CloneVertex());
            }
            foreach (CoreGeo.Vector normal in other.Normals)
            {
                mesh.AddNormal(new CoreGeo.Vector(normal.X, normal.Y, normal.Z));
            }
            foreach (CoreGeo.MeshFace face in other.Faces)
            {
                mesh.AddFace(new CoreGeo.MeshFace(face.A + offset, face.B + offset, face.C + offset));
            }
        }

        /// <summary>
        /// The lengths of a pattern ("1,-0.5": numbers split by commas, semicolons or spaces)
        /// times the scale; none for an empty pattern.
        /// </summary>
        public static double[] ParseDashPattern(string pattern, double scale)
        {
            return (pattern ?? "")
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture) * scale)
                .ToArray();
        }

        /// <summary>
        /// The drawn pieces of the curve under the dash lengths, walked from its start: a positive
        /// length is drawn, a negative one left out, the lengths repeating to the curve's end. With
        /// no lengths (or none drawn) the curve is returned whole.
        /// </summary>
        public static Curve[] ApplyDashPattern(Curve curve, double[] dashes)
        {
            if (dashes == null || !dashes.Any(d => d > 0))
            {
                return new[] { curve };
            }
            List<Curve> pieces = new List<Curve>();
            double length = curve.GetLength();
            double walked = 0;
            for (int i = 0; walked < length; i = (i + 1) % dashes.Length)
            {
                double end = Math.Min(length, walked + Math.Abs(dashes[i]));
                if (dashes[i] > 0 && end > walked && curve.LengthParameter(walked, out double t0) && curve.LengthParameter(end, out double t1))
                {
                    Curve piece = curve.Trim(t0, t1);
                    if (piece != null)
                    {
                        pieces.Add(piece);
                    }
                }
                walked = end;
            }
            return pieces.ToArray();
        }

        /// <summary>
        /// A flat arrow in the plane, from its origin along its X axis: a shaft width wide up to
        /// headSize before the tip, then a head headSize long and two thirds of headSize wide.
        /// </summary>
        public static Mesh DrawArrow(Plane plane, double length, double width, double headSize)
        {
            double shaftEnd = Math.Max(0.0, length - headSize);
            double half = width / 2.0;
            double headHalf = headSize / 3.0;
            Mesh arrow = new Mesh();
            arrow.Vertices.Add(plane.PointAt(0, -half));
            arrow.Vertices.Add(plane.PointAt(shaftEnd, -half));
            arrow.Vertices.Add(plane.PointAt(shaftEnd, half));
            arrow.Vertices.Add(plane.PointAt(0, half));
            arrow.Vertices.Add(plane.PointAt(shaftEnd, -headHalf));
            arrow.Vertices.Add(plane.PointAt(length, 0));
            arrow.Vertices.Add(plane.PointAt(shaftEnd, headHalf));
            if (shaftEnd > 0)
            {
                arrow.Faces.AddFace(0, 1, 2, 3);
            }
            arrow.Faces.AddFace(4, 5, 6);
            arrow.Normals.ComputeNormals();
            arrow.Compact();
            return arrow;
        }
    }
}
