// Stand-in replacement for geometry3Sharp (g3): only the members the kernel calls, written from its callers.
// Writing meshes to STL files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace g3
{
    /// <summary>
    /// A mesh to write, with the name of its solid.
    /// </summary>
    public class WriteMesh
    {
        /// <summary>
        /// The solid's name in the file.
        /// </summary>
        public string Name;

        internal DMesh3 Mesh;

        public WriteMesh(DMesh3 mesh, string name)
        {
            Mesh = mesh ?? throw new ArgumentNullException(nameof(mesh));
            Name = name ?? "";
        }
    }

    /// <summary>
    /// How to write: binary or ASCII.
    /// </summary>
    public struct WriteOptions
    {
        /// <summary>
        /// Binary STL when true, ASCII STL when false.
        /// </summary>
        public bool bWriteBinary;

        /// <summary>
        /// The default options: ASCII.
        /// </summary>
        public static WriteOptions Defaults
        {
            get { return new WriteOptions { bWriteBinary = false }; }
        }
    }

    /// <summary>
    /// Writes meshes to a file; the format comes from the extension (only .stl here).
    /// </summary>
    public static class StandardMeshWriter
    {
        /// <summary>
        /// Writes the meshes to path (replacing the file). ASCII STL gets one "solid Name" ...
        /// "endsolid Name" block per mesh. Binary STL holds a single solid, so the meshes'
        /// triangles go into it one after the other, and the 80-byte header carries the names
        /// (joined with ", ", cut to 80 bytes). Facet normals come from the triangle corners.
        /// </summary>
        public static void WriteFile(string path, List<WriteMesh> vMeshes, WriteOptions options)
        {
            if (vMeshes == null)
            {
                throw new ArgumentNullException(nameof(vMeshes));
            }
            string extension = Path.GetExtension(path);
            if (!string.Equals(extension, ".stl", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Only .stl files can be written, not: " + path);
            }
            if (options.bWriteBinary)
            {
                WriteBinary(path, vMeshes);
            }
            else
            {
                WriteAscii(path, vMeshes);
            }
        }

        private static void WriteAscii(string path, List<WriteMesh> meshes)
        {
            using (StreamWriter w = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                w.NewLine = "\n";
                foreach (WriteMesh m in meshes)
                {
                    w.WriteLine("solid " + m.Name);
                    for (int t = 0; t < m.Mesh.TriangleCount; t++)
                    {
                        Corners(m.Mesh, t, out Vector3d a, out Vector3d b, out Vector3d c);
                        w.WriteLine("  facet normal " + Format(FacetNormal(a, b, c)));
                        w.WriteLine("    outer loop");
                        w.WriteLine("      vertex " + Format(a));
                        w.WriteLine("      vertex " + Format(b));
                        w.WriteLine("      vertex " + Format(c));
                        w.WriteLine("    endloop");
                        w.WriteLine("  endfacet");
                    }
                    w.WriteLine("endsolid " + m.Name);
                }
            }
        }

        private static void WriteBinary(string path, List<WriteMesh> meshes)
        {
            List<string> names = new List<string>();
            uint count = 0;
            foreach (WriteMesh m in meshes)
            {
                names.Add(m.Name);
                count += (uint)m.Mesh.TriangleCount;
            }
            byte[] header = new byte[80];
            byte[] text = Encoding.UTF8.GetBytes(string.Join(", ", names));
            Array.Copy(text, header, Math.Min(text.Length, header.Length));

            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(header);
                w.Write(count);
                foreach (WriteMesh m in meshes)
                {
                    for (int t = 0; t < m.Mesh.TriangleCount; t++)
                    {
                        Corners(m.Mesh, t, out Vector3d a, out Vector3d b, out Vector3d c);
                        WriteFloats(w, FacetNormal(a, b, c));
                        WriteFloats(w, a);
                        WriteFloats(w, b);
                        WriteFloats(w, c);
                        w.Write((ushort)0);
                    }
                }
            }
        }

        private static void Corners(DMesh3 mesh, int tID, out Vector3d a, out Vector3d b, out Vector3d c)
        {
            Index3i t = mesh.GetTriangle(tID);
            a = mesh.GetVertex(t.a);
            b = mesh.GetVertex(t.b);
            c = mesh.GetVertex(t.c);
        }

        /// <summary>
        /// Unit normal by the right-hand rule (a, b, c counter-clockwise), zero if degenerate.
        /// </summary>
        private static Vector3d FacetNormal(Vector3d a, Vector3d b, Vector3d c)
        {
            return Vector3d.Cross(Vector3d.Sub(b, a), Vector3d.Sub(c, a)).Normalized;
        }

        private static string Format(Vector3d v)
        {
            return v.x.ToString("R", CultureInfo.InvariantCulture) + " "
                + v.y.ToString("R", CultureInfo.InvariantCulture) + " "
                + v.z.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Three little-endian 32-bit floats (BinaryWriter writes little-endian).
        /// </summary>
        private static void WriteFloats(BinaryWriter w, Vector3d v)
        {
            w.Write((float)v.x);
            w.Write((float)v.y);
            w.Write((float)v.z);
        }
    }
}
