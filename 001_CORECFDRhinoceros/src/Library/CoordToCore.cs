/*
 * Copies a Rhino point's X, Y and Z into a new CORE vertex.
 */
using CoreGeo = CORE.Library.Geometries;
using RhGeo = Rhino.Geometry;

namespace CORE.Library.Rhinoceros
{
    /// <summary>Rhino coordinates to CORE coordinates.</summary>
    public static class CoordToCore
    {
        public static CoreGeo.Vertex ToCoreVertex(RhGeo.Point3d point)
        {
            return new CoreGeo.Vertex(point.X, point.Y, point.Z);
        }
    }
}
