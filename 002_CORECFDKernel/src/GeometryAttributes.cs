/*
 * Holds the settings of one geometry: name, type, refinement level, edge thickness, colours, mesh
 * size, a boundary condition and optional rotating-zone data. The JSON constructor turns the wall
 * roughness into an atmRoughWallFunction boundary condition named after the geometry. The two
 * static helpers change an existing attributes object in place.
 */
using System;
using System.Collections.Generic;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel
{
    [System.Serializable]
    public class GeometryAttributes
    {
        private string _name;
        private string _type;

        private int _refinementLevel;
        private int _edgeThickness;

        private System.Drawing.Color _surfaceColour;
        private System.Drawing.Color _edgeColour;
        private BoundaryCondition _boundaryType;

        private double _meshSize;

        /// <summary>
        /// The defaults are an origin at (0, 0, 0) and a +z axis, which are used until
        /// CreateRotationZone sets its own values.
        /// </summary>
        private Vertex _origin = new Vertex(0,0,0);
        private Vector _axis = new Vector(0,0,1);

        private bool _isRotatingZone;
        private double _speed;

        public string Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Type has no setter, so only the parameterised constructor sets it; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public string Type { get { return _type; } }
        public int RefinementLevel { get { return _refinementLevel; } set { _refinementLevel = value; } }
        public int EdgeThickness { get { return _edgeThickness; } set { _edgeThickness = value; } }
        public System.Drawing.Color SurfaceColour { get { return _surfaceColour; } set { _surfaceColour = value; } }
        public System.Drawing.Color EdgeColour { get { return _edgeColour; } set { _edgeColour = value; } }
        public BoundaryCondition BoundaryType { get { return _boundaryType; } set { _boundaryType = value; } }
        public double MeshSize { get { return _meshSize; } set { _meshSize = value; } }
        public bool IsRotatingZone { get { return _isRotatingZone; } set { _isRotatingZone = value; } }
        public Vertex Origin { get { return _origin; } set { _origin = value; } }
        public Vector RotationalAxis { get { return _axis; } set { _axis = value; } }
        public double RotationalSpeed { get { return _speed; } set { _speed = value; } }

        public GeometryAttributes()
        {

        }
        [Newtonsoft.Json.JsonConstructor]
        public GeometryAttributes(string name, string type, double wallRoughness, int refinementLevel,
            int edgeThickness, System.Drawing.Color surfaceColour, System.Drawing.Color edgeColour, 
            double meshSize)
        {
            _name = name;
            _type = type;
            _refinementLevel = refinementLevel;
            _edgeThickness = edgeThickness;
            _surfaceColour = surfaceColour;
            _edgeColour = edgeColour;
            // The wall roughness is not stored in a field of its own; it lives only inside this
            // boundary condition.
            _boundaryType = new BoundaryCondition(name, Utilities.BoundaryType.atmRoughWallFunction,
                wallRoughness, (List<double>)null, 10, 10, 0.03, 0);
            _meshSize = meshSize;
        }

        /// <summary>
        /// Sets all four rotating-zone members and leaves the boundary condition as it is.
        /// </summary>
        public static void CreateRotationZone(ref GeometryAttributes geometryAttributes, Vertex Origin, Vector Axis, double RotationalSpeed)
        {
            geometryAttributes.IsRotatingZone = true;
            geometryAttributes.Origin = Origin;
            geometryAttributes.RotationalAxis = Axis;
            geometryAttributes.RotationalSpeed = RotationalSpeed;
        }

        public static void SetBoundaryToInlet(ref GeometryAttributes geometryAttributes, Vector inletVector, bool passiveScalar, double concentration)
        {
            // Replaces the boundary condition, including its wall roughness, with an inletOutlet
            // condition that keeps the geometry's name.
            geometryAttributes._boundaryType = new BoundaryCondition(geometryAttributes.Name, Utilities.BoundaryType.inletOutlet, inletVector, passiveScalar, concentration);
        }
    }
}
