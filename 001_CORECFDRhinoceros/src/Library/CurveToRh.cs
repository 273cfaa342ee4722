using CoreGeo = CORE.Library.Geometries;
using RhGeo = Rhino.Geometry;

namespace CORE.Library.Rhinoceros
{
    /// <summary>CORE polylines to Rhino polylines.</summary>
    public static class CurveToRh
    {
        /// <summary>The same points in the same order.</summary>
        public static RhGeo.Polyline ToRhPolyline(CoreGeo.Polyline polyline)
        {
            RhGeo.Polyline result = new RhGeo.Polyline();
            foreach (CoreGeo.Vertex vertex in polyline.Vertices)
            {
                result.Add(new RhGeo.Point3d(vertex.X, vertex.Y, vertex.Z));
            }
            return result;
        }
    }
}
