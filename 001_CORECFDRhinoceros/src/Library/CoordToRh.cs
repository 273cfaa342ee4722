using CoreGeo = CORE.Library.Geometries;
using RhGeo = Rhino.Geometry;

namespace CORE.Library.Rhinoceros
{
    /// <summary>CORE coordinates to Rhino coordinates.</summary>
    public static class CoordToRh
    {
        /// <summary>The plane through the CORE plane's origin with its normal (the in-plane axes are Rhino's choice).</summary>
        public static RhGeo.Plane ToRhPlane(CoreGeo.Plane plane)
        {
            return new RhGeo.Plane(
                new RhGeo.Point3d(plane.Origin.X, plane.Origin.Y, plane.Origin.Z),
                new RhGeo.Vector3d(plane.Normal.X, plane.Normal.Y, plane.Normal.Z));
        }
    }
}
