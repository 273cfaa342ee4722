/*
 * Stores a triangle mesh as parallel lists that callers fill through the Add methods or directly.
 * Faces refer to vertices by their index in Vertices, and normals, vertex colours and face colours
 * line up with vertices or faces only through the order in which they were added. Nothing checks
 * counts or indices, so keeping the lists in step is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CORE.Library.Geometries
{
    /// <summary>
    /// A triangle mesh. The lists are the mesh's own: changing an element changes the mesh.
    /// </summary>
    [Serializable]
    public class Mesh
    {
        public List<Vertex> Vertices { get; } = new List<Vertex>();
        public List<Vector> Normals { get; } = new List<Vector>();
        public List<MeshFace> Faces { get; } = new List<MeshFace>();
        public List<Color> VertexColors { get; } = new List<Color>();
        public List<Color> FaceColors { get; } = new List<Color>();
        public List<UV> UVs { get; } = new List<UV>();

        public void AddVertex(Vertex vertex)
        {
            Vertices.Add(vertex);
        }

        /// <summary>
        /// Adds to both lists at once, so VertexColors[i] belongs to Vertices[i] only while every
        /// vertex goes through this overload.
        /// </summary>
        public void AddVertex(Vertex vertex, Color color)
        {
            Vertices.Add(vertex);
            VertexColors.Add(color);
        }

        public void AddNormal(Vector normal)
        {
            Normals.Add(normal);
        }

        public void AddFace(MeshFace face)
        {
            Faces.Add(face);
        }

        public void AddFace(MeshFace face, Color color)
        {
            Faces.Add(face);
            FaceColors.Add(color);
        }
    }

    /// <summary>A triangle given by three vertex indices.</summary>
    [Serializable]
    public class MeshFace
    {
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }

        /// <summary>
        /// Leaves A, B and C at zero until they are set.
        /// </summary>
        public MeshFace() { }

        public MeshFace(int a, int b, int c)
        {
            A = a;
            B = b;
            C = c;
        }
    }

    /// <summary>A texture coordinate.</summary>
    [Serializable]
    public class UV
    {
        public double U { get; set; }
        public double V { get; set; }
    }
}
