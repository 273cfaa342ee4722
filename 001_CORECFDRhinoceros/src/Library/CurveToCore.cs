using CoreGeo = CORE.Library.Geometries;
using RhGeo = Rhino.Geometry;

namespace CORE.Library.Rhinoceros
{
    /// <summary>Rhino curves to CORE polylines.</summary>
    public static class CurveToCore
    {
        /// <summary>The same points in the same order.</summary>
        public static CoreGeo.Polyline ToCorePolyline(RhGeo.Polyline polyline)
        {
            CoreGeo.Polyline result = new CoreGeo.Polyline();
            foreach (RhGeo.Point3d point in polyline)
            {
                result.Vertices.Add(new CoreGeo.Vertex(point.X, point.Y, point.Z));
            }
            return result;
        }
    }
}
