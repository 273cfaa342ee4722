using CoreGeo = CORE.Library.Geometries;
using RhGeo = Rhino.Geometry;

namespace CORE.Library.Rhinoceros
{
    /// <summary>Rhino meshes to CORE meshes.</summary>
    public static class MeshToCore
    {
        /// <summary>
        /// The same vertices in the same order, each with its normal (computed on the Rhino mesh
        /// first when it has not one per vertex, since the CORE side writes them to STL), and
        /// triangles: a quad ABCD becomes ABC and ACD.
        /// </summary>
        public static CoreGeo.Mesh ToCoreMesh(RhGeo.Mesh mesh)
        {
            if (mesh.Normals.Count != mesh.Vertices.Count)
            {
                mesh.Normals.ComputeNormals();
            }
            CoreGeo.Mesh result = new CoreGeo.Mesh();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                RhGeo.Point3d point = mesh.Vertices.Point3dAt(i);
                RhGeo.Vector3f normal = mesh.Normals[i];
                result.AddVertex(new CoreGeo.Vertex(point.X, point.Y, point.Z));
                result.AddNormal(new CoreGeo.Vector(normal.X, normal.Y, normal.Z));
            }
            foreach (RhGeo.MeshFace face in mesh.Faces)
            {
                result.AddFace(new CoreGeo.MeshFace(face.A, face.B, face.C));
                if (face.IsQuad)
                {
                    result.AddFace(new CoreGeo.MeshFace(face.A, face.C, face.D));
                }
            }
            return result;
        }
    }
}
