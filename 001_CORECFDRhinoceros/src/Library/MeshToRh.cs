using CoreGeo = CORE.Library.Geometries;
using RhGeo = Rhino.Geometry;

namespace CORE.Library.Rhinoceros
{
    /// <summary>CORE meshes to Rhino meshes.</summary>
    public static class MeshToRh
    {
        /// <summary>The same vertices in the same order and the same triangles.</summary>
        public static RhGeo.Mesh ToRhMesh(CoreGeo.Mesh mesh)
        {
            RhGeo.Mesh result = new RhGeo.Mesh();
            foreach (CoreGeo.Vertex vertex in mesh.Vertices)
            {
                result.Vertices.Add(vertex.X, vertex.Y, vertex.Z);
            }
            foreach (CoreGeo.MeshFace face in mesh.Faces)
            {
                result.Faces.AddFace(face.A, face.B, face.C);
            }
            return result;
        }
    }
}
