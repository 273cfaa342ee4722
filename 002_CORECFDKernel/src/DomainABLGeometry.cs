/*
 * Holds the geometry of an ABL domain: one box per wind direction, with a list of refinement boxes
 * per wind direction, plus the origin, a move vector and a point inside the domain. The
 * constructor builds a box for each WindDirection in the settings, with the same sizes and turned
 * by that direction's angle. AddRefinementGeometry appends one list of refinement boxes for each
 * direction in the same order. Domains and RefinementGeometries therefore line up by index when
 * both come from the same settings.
 */
using System.Collections.Generic;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel
{
    [System.Serializable]
    public class DomainABLGeometry
    {
        #region Variables
        //Wind Tunnels for different wind directions. One by one.
        private List<Box> _windTunnels = new List<Box>();
        //Refinement Geometries for different wind directions. One By one.
        private List<List<RefinementGeometry>> _refinementGeometries = new List<List<RefinementGeometry>>();

        private Vertex _origin = new Vertex();
        private Vector _moveVector = new Vector();
        private Vertex _pointInside = new Vertex();
        private double _frontalWidth;
        private double _maxBuildingHeight;
        private Vertex _minBounds;
        private Vertex _maxBounds;
        #endregion
        #region Properties
        public List<Box> Domains
        {
            get { return _windTunnels; }
            // Setting replaces the list with a new one holding the given boxes, so later changes
            // to the caller's list do not reach it.
            set
            {
                _windTunnels = new List<Box>();
                _windTunnels.AddRange(value);
            }
        }

        public List<List<RefinementGeometry>> RefinementGeometries
        {
            get { return _refinementGeometries; }
            set 
            { 
                _refinementGeometries = new List<List<RefinementGeometry>>();
                _refinementGeometries.AddRange(value);
            }
        }

        [Newtonsoft.Json.JsonProperty]
        public Vertex Origin { get { return _origin; } private set { _origin = value; } }

        public Vertex Min
        {
            get { return _minBounds; }
            set { _minBounds = value; }
        }

        public Vertex Max
        {
            get { return _maxBounds; }
            set { _maxBounds = value; }
        }

        [Newtonsoft.Json.JsonProperty]
        public Vector MoveVector { get { return _moveVector; } private set { _moveVector = value; } }

        [Newtonsoft.Json.JsonProperty]
        public Vertex PointInsideDomain { get { return _pointInside; } private set { _pointInside = value; } }

        [Newtonsoft.Json.JsonProperty]
        public double MaxBuildingHeight { get { return _maxBuildingHeight; } private set { _maxBuildingHeight = value; } }

        [Newtonsoft.Json.JsonProperty]
        public double FrontalWidth { get { return _frontalWidth; } private set { _frontalWidth = value; } }
        #endregion
        public void UpdateMoveVector(Vector vector)
        {
            _moveVector = vector;
        }



        #region Constructors
        /// <summary>
        /// For the case JSON, which then sets the members.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        private DomainABLGeometry()
        {
        }

        /// <summary>
        /// Public constructor for Domain Geometry.
        /// </summary>
        /// <param name="origin">Centroid of the input geometry.</param>
        /// <param name="height">Height of the domain.</param>
        /// <param name="width">Width of the domain.</param>
        /// <param name="upstream">Distance between building centroid and inlet face of domain. </param>
        /// <param name="downstream">Distance between building centroid and outlet of the domain</param>
        /// <param name="maxBuildingHeight">Maximum height of the context buildings. </param>
        /// <param name="frontalWidth">Frontal width of the building.</param>
        /// <param name="domainABLSettings">ABL Domain settings.</param>
        /// <param name="refinementGeometries">List of refinement geometries.</param>
        public DomainABLGeometry(Vertex origin, double height, double width, double upstream, double downstream, 
            double maxBuildingHeight, double frontalWidth, DomainABLSettings domainABLSettings, List<RefinementGeometry> refinementGeometries = null)
        {
            _origin = origin.CloneVertex();
            // The move vector shifts the origin's x and y to 0.05 and leaves z alone. For example,
            // an origin at (100, 50, 3) gives (-99.95, -49.95, 0).
            _moveVector = new Vector(-(origin.X - 0.05), -(origin.Y - 0.05), 0);
            // Sits 5 below the domain top. The top is measured from the origin only when origin z
            // is positive. For example, height 300 with origin z 2 gives 297, and origin z -3
            // still gives 295.
            _pointInside = new Vertex(origin.X, origin.Y, height - 5);

            if (origin.Z > 0)
            {
                _pointInside.Z = origin.Z + height - 5;
            }


            _frontalWidth = frontalWidth;
            _maxBuildingHeight = maxBuildingHeight;

            // The boxes follow the order of WindDirections, so box i belongs to direction i.
            foreach (WindDirection wd in domainABLSettings.WindDirections)
            {
                Box newDomain = new Box(origin, height, width, upstream, downstream, wd.Angle);
                _windTunnels.Add(newDomain);
            }

            if (refinementGeometries != null && refinementGeometries.Count > 0)
                AddRefinementGeometry(refinementGeometries, domainABLSettings, origin,  height,  width,  upstream,  downstream);
        }
        #endregion

        /// <summary>
        /// Appends to the existing lists rather than replacing them, so each call adds one more
        /// list per wind direction. LevelAboveGround entries use origin, width, upstream and
        /// downstream, so those must be passed for that type; the defaults of null and 0 are not
        /// filled in. Returns true in every case.
        /// </summary>
        public bool AddRefinementGeometry(List<RefinementGeometry> refinementGeometries, DomainABLSettings domainABLSettings, Vertex origin = null,
            double height = 0, double width = 0, double upstream = 0, double downstream = 0)
        {
            foreach (WindDirection wd in domainABLSettings.WindDirections)
            {
                List<RefinementGeometry> wRefGeometries = new List<RefinementGeometry>();

                //Create Domain By each wind direction
                for (int i = 0; i < refinementGeometries.Count; i++)
                {
                    // Each wind direction gets its own copy, named by its index in the input list.
                    RefinementGeometry refX = new RefinementGeometry(refinementGeometries[i]);
                    refX.SetName(i);
                    Box wDomain = new Box(refX.Box);

                    if(refX.Type == Utilities.RefinementGeometryType.LevelAboveGround)
                    {
                        // A LevelAboveGround box covers the whole domain footprint for this
                        // direction, with the refinement's Height as its height.
                        wDomain = new Box(origin, refX.Height, width, upstream, downstream, wd.Angle);
                    }
                    else
                    {
                        // Other types are rebuilt around the stored box origin, with half the
                        // length on each side, turned by this direction's angle.
                        wDomain = new Box(refX.Box.Origin, refX.Height, refX.Width, refX.Length / 2, refX.Length / 2, wd.Angle);
                    }

                    refX.Box = wDomain;
                    wRefGeometries.Add(refX);
                }

                // An empty input adds nothing at all, rather than one empty list per direction.
                if (wRefGeometries.Count > 0)
                {
                    _refinementGeometries.Add(wRefGeometries);
                }
            }

            return true;
        }
    }
}
