using System;
using System.Collections.Generic;
using System.Linq;
using CORE.Library.Geometries;
using g3;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// Boundary Condition class. Contains a name and the type of boundary condition, wall roughness (default - 0), z0 for walls - modifiable by wind speed,
    /// Vref (default = 10), Href (default = 10), z0ref (default = 0.03), groundHeight (default = 0), inlet profiles per Wind Direction (Vertex, TKE Value) and
    /// new inlet vector.
    /// </summary>
    [Serializable]
    public class BoundaryCondition
    {
        private string _name;
        private double _wallRoughness;
        private List<double> _z0 = new List<double>();
        private double _vref;
        private double _href;
        private double _z0ref;
        private double _groundHeight;
        private bool _passiveScalar;
        private Vector _vector = new Vector();
        private double _hrefTop;
        private double _concentration = 1.0;
        private List<double> _vrefTop = new List<double>();
        private List<double> _ke = new List<double>();
        private List<double> _ep = new List<double>();
        private List<List<Dictionary<Vertex,double[]>>> _inletProfiles = new List<List<Dictionary<Vertex,double[]>>>();

        /// <summary>
        /// Get / Set the name of the Boundary condition
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Get / Set the type of Boundary condition
        /// </summary>
        public Utilities.BoundaryType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Get / Set the wall roughness, only used in older versions of OpenFOAM
        /// </summary>
        public double WallRoughness
        {
            get { return _wallRoughness; }
            set { _wallRoughness = value; }
        }

        /// <summary>
        /// Get / Set the z0 value for velocity profiles. Used if developing terrain atm velocity profiles
        /// This way you can have a different flow in for example a forested area (high z0) vs city (mid z0) vs open area (low z0)
        /// </summary>
        public List<double> z0
        {
            get { return _z0; }
            set
            {
                _z0 = new List<double>();
                _z0.AddRange(value);
            }
        }

        /// <summary>
        /// Get / Set the vref value for velocity profiles. Used if developing terrain atm velocity profiles
        /// This determines the velocity of the flow.
        /// Ensure that your Href is above the terrain if doing so.
        /// </summary>
        public double Vref
        {
            get { return _vref; }
            set { _vref = value; }
        }

        /// <summary>
        /// Get / Set the velocity at the Top Of the domain. Ensure that the Top height is below the Hrefs!
        /// </summary>
        public List<double> VrefTop
        {
            get { return _vrefTop; }
            set
            {
                _vrefTop = new List<double>();
                _vrefTop.AddRange(value);
            }
        }

        /// <summary>
        /// Get/Set the ABL Kinetic Energy and Epsilon profiles. If they're there - they're always added no need to check.
        /// </summary>
        public List<double> KineticEnergy
        {
            get { return _ke; }
            set
            {
                _ke = new List<double>();
                _ke.AddRange(value);
            }
        }
        public List<double> Epsilon
        {
            get { return _ep; }
            set
            {
                _ep = new List<double>();
                _ep.AddRange(value);
            }
        }

        /// <summary>
        /// Get/Set the Href value. i.e. the default height for velocity profile offsets from the terrain (if included)
        ///  Otherwise, the profiles will start generating around the 0.1m/0m coordinate (but subject to change) (changing this
        ///  value does automatically changes that for the ground heights)
        ///  If no terrain and we're using a high Vref value, you'll see a massive overshooting of the velocity profile.
        ///  Therefore, it's recommended to always use a reasonable Href value for the height at which your Vref is described at (default is 10.0)
        /// </summary>
        public double Href
        {
            get { return _href; }
            set { _href = value; }
        }

        /// <summary>
        /// Get/Set the Href Top value. i.e. the default height for velocity profile offsets from the terrain (if included)
        ///  Otherwise, the profiles will start generating around the 0.1m/0m coordinate (but subject to change) (changing this
        ///  value does automatically changes that for the ground heights)
        ///  If no terrain and we're using a high Vref value, you'll see a massive overshooting of the velocity profile.
        ///  Therefore, it's recommended to always use a reasonable Href value for the height at which your Vref is described at (default is 10.0)
        /// </summary>
        public double HrefTop
        {
            get { return _hrefTop; }
            set { _hrefTop = value; }
        }

        /// <summary>
        /// The z0ref value used for ABL profiles (along with vref) to determine Friction Velocity early in the code
        /// </summary>
        public double z0ref
        {
            get { return _z0ref; }
            set { _z0ref = value; }
        }

        /// <summary>
        /// Get/Set the Ground Height of the terrain. Used for velocity profiles. Defaults to 0.0.
        /// This can be left to be a 0.0. If there's terrain it'll be recognized automatically. But this is
        /// just to add an offset to all the Velocity Profile inlet points
        /// </summary>
        public double GroundHeight
        {
            get { return _groundHeight; }
            set { _groundHeight = value; }
        }

        /// <summary>
        /// Gets and sets the inlet profile directionals. For each wind direction (and a reverse direction basically) 
        /// make 1 profile along the inlet streamwise direction. Key is the height above the ground (taken from domain Ground terrain)
        /// Value is the location on the ground plane (which should be the height).
        /// </summary>
        public List<List<Dictionary<Vertex, double[]>>> InletProfiles
        {
            get { return _inletProfiles; }
            set
            {
                _inletProfiles = new List<List<Dictionary<Vertex, double[]>>>();
                _inletProfiles.AddRange(value);
            }
        }

        /// <summary>
        /// Contains a new moving vector for this specific inlet
        /// </summary>
        public Vector InletVector
        {
            get { return _vector; }
            set { _vector = value; }
        }

        /// <summary>
        /// Get / Set if Passive Scalar will be used at this boundary condition
        /// </summary>
        public bool PassiveScalar
        {
            get { return _passiveScalar; }
            set { _passiveScalar = value; }
        }
        /// <summary>
        /// Get / Set the concentration value
        /// </summary>
        public double Concentration
        {
            get { return _concentration; }
            set { _concentration = value; }
        }

        // Set in constructor
        private Utilities.BoundaryType _type = Utilities.BoundaryType.UnSet;

        /// <summary>
        /// Base constructor, no arguments. Ensure to set all the attributes manually.
        /// </summary>
        public BoundaryCondition()
        {
        }

        /// <summary>
        /// The Boundary Condition constructor
        /// </summary>
        /// <param name="name">A custom name</param>
        /// <param name="type">Input - AtmBoundaryLayer, Freestream, Noslip, slip, symmetry</param>
        /// <param name="wallRoughness">When calculating a custom velocity terrain profile, you can include a z0 value (roughness). The default is 0</param>
        /// <param name="z0">When calculating a custom velocity terrain profile, you can include a z0 value (roughness). The default is 0</param>
        /// <param name="vref">The wind speed at the reference height. 10 is a good default</param>
        /// <param name="href">The reference height. 10 is a good default</param>
        /// <param name="z0ref">The z0 (roughness of reference height)</param>
        /// <param name="groundHeight">If using ABL boundaries - we assume you're using a Terrain / Toposurface</param>
        public BoundaryCondition(string name, Utilities.BoundaryType type, double wallRoughness = 0.0, List<double> z0 = null, double vref = 10.0, double href = 10.0, double z0ref = 0.03, double groundHeight = 0.0)
        {
            _name = name;
            _type = type;
            if (wallRoughness != 0)
            {
                _wallRoughness = wallRoughness;
            }
            if (z0 != null && z0.Count > 0)
            {
                _z0 = new List<double>();
                _z0 = z0;
            }
            _vref = vref;
            _href = href;
            _z0ref = z0ref;
            _groundHeight = groundHeight;
        }
        /// <summary>
        /// Simpler Boundary constructor with custom ways for Freestream boundary conditions, i.e. the realistic inflow / outflow from the model
        /// </summary>
        /// <param name="name">A custom name</param>
        /// <param name="type">Freestream, symmetry, noslip, etc.</param>
        /// <param name="inletVector">If you want a different inlet flow direction (vs atm speed and the environmental parameters)</param>
        /// <param name="passiveScalar">Whether to include dispersion</param>
        /// <param name="concentration">The value of the concentration</param>
        public BoundaryCondition(string name, Utilities.BoundaryType type, Vector inletVector = null, bool passiveScalar = false, double concentration = 1)
        {
            _name = name;
            _type = type;
            _vector = inletVector;
            _passiveScalar = passiveScalar;
            _concentration = concentration;
        }

        /// <summary>
        /// Based on a Terrain model (or basic planes that represent the domain) as well as the windDirections,
        /// (the inlet vectors) this creates a Dictionary of Vertex and TKE values going vertically which represents the profile
        /// and applies the z0 value which represents the roughness factor. Returns boolean of whether the inlet profiles was created
        /// </summary>
        /// <param name="height">Default is set to 10 on constructor. This is the default height for calculating a profile if no terrain / groundheight is given</param>
        /// <param name="windDirections">The inlet directions for calcuating profiles for differing directions (and mirrored directions (by 180 degrees)) / (or terrains!) </param>
        /// <param name="groundHeight">the ground height of the Terrain</param>
        /// <param name="domainGeometry">If geometry is given, it takes the corners of each scenario domain (as given by the inlet directions) and calculates a
        ///  velocity profile for each 2/3/4 points based on the direction and the terrain!</param>
        /// <param name="groundMesh">The terrain mesh, so we can create the profiles further away from the inlet, becomes more accurate</param>
        public bool SetDirectional_z0(double height, List<WindDirection> windDirections, double groundHeight = 0.0, DomainABLGeometry domainGeometry = null, DMesh3 groundMesh = null)
        {
            bool result = false;
            if (Type == Utilities.BoundaryType.atmBoundaryLayerInlet || Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
            {
                double[] profile;
                double vRef, kInlet, eps;
                var domainInlet = new Dictionary<Vertex,double[]>();
                _inletProfiles = new List<List<Dictionary<Vertex,double[]>>>();
                List<Dictionary<Vertex, double[]>> inletDirectional = new List<Dictionary<Vertex, double[]>>(); //new dict for all the different scenario
                Vertex movingPoint = new Vertex(0, 0, 0);
                double x = 0.0;
                double yProj = 0.0;
                double z = 0.0;

                // Only the first roughness is read before the counts are checked, so an empty z0
                // list throws an index error here rather than the count-mismatch exception below.
                var z0Other = _z0[0]; //For averaging the different z0 profiles between terrain profilesz
                DMeshAABBTree3 spatialGround = null;
                if (groundMesh != null && groundMesh.VertexCount > 0)
                {
                    spatialGround = new DMeshAABBTree3(groundMesh);
                    spatialGround.Build(DMeshAABBTree3.BuildStrategy.TopDownMidpoint);
                }

                // One z0 per wind direction, or a single z0 shared by every direction; any other
                // count throws below.
                if (_z0.Count == windDirections.Count || _z0.Count == 1)
                {
                    _vrefTop = new List<double>();
                    _ke = new List<double>();
                    _ep = new List<double>();
                    // The top reference height and the ground height passed in replace the stored
                    // values on every call, even when no profile is built.
                    _hrefTop = height; //Set to height
                    _groundHeight = groundHeight;
                    for (int x0 = 0; x0 < windDirections.Count; x0++) //for all wind directions
                    {
                        inletDirectional = new List<Dictionary<Vertex, double[]>>(); //new dict for all the different scenario
                        // With one z0 per direction, each direction after the first switches to
                        // its own roughness; the first direction keeps the z0 read before the loop.
                        if (x0 > 0 && _z0.Count == windDirections.Count)
                        {
                            //for z0 profiles terrain (otherwise it doesn't like it later on)
                            z0Other = _z0[x0];
                        }
                        // A single shared z0 without terrain builds one profile for the first
                        // direction only, so the result lists then hold one entry rather than one
                        // per direction.
                        if (Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain || x0 <= 0 || _z0.Count != 1)
                        {
                            // The profile is evaluated at the domain top above the ground; its
                            // first three entries are stored as the top velocity, k and epsilon
                            // for this direction.
                            profile = Utilities.LogLawKE(z0Other, height - groundHeight, _vref, _href, _z0ref);
                            vRef = profile[0];
                            kInlet = profile[1];
                            eps = profile[2];

                            _vrefTop.Add(vRef);
                            _ke.Add(kInlet);
                            _ep.Add(eps);

                            int numPointsAlongWidth = 1;
                            double inletLengthCheck = 10.0;
                            if (Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                            {
                                // One sample column per 10 units of inlet width, truncated, so a
                                // width below 10 yields zero columns and an empty list for that
                                // direction. This path needs domainGeometry with a domain per
                                // direction.
                                numPointsAlongWidth = (int)(domainGeometry.Domains[x0].Width / inletLengthCheck);
                            }

                            for (int y = 0; y < numPointsAlongWidth; y++)
                            {
                                double heightAboveGround = 0.0;
                                domainInlet = new Dictionary<Vertex, double[]>();

                                if (Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                                {
                                    //find points within inlet plane to provide velocity profiles for terrain
                                    z = heightAboveGround+groundHeight;
                                    // Columns are spaced evenly from the smaller corner coordinate
                                    // between corners 0 and 2. For example, X of 0 and 100 with 10
                                    // columns puts columns at 0, 10, ..., 90; the far corner
                                    // itself is never sampled.
                                    x = y * Math.Abs(domainGeometry.Domains[x0].Vertices[2].X - domainGeometry.Domains[x0].Vertices[0].X) / numPointsAlongWidth + Math.Min(domainGeometry.Domains[x0].Vertices[0].X, domainGeometry.Domains[x0].Vertices[2].X); //get x position of that part of the inlet - ensure that the plane is created further in one axis. i.e. if the inlet Z0 is higher than the inlet Z1..
                                    yProj = y * Math.Abs(domainGeometry.Domains[x0].Vertices[2].Y - domainGeometry.Domains[x0].Vertices[0].Y) / numPointsAlongWidth + Math.Min(domainGeometry.Domains[x0].Vertices[0].Y, domainGeometry.Domains[x0].Vertices[2].Y); // get Y position - doesn't matter if we start by the Z1 or Z3 equally, since there's 4 corners (to the plane)
                                    if (groundMesh != null && groundMesh.VertexCount > 0)
                                    {
                                        // The ray starts at z = 0 and points upward, so terrain
                                        // lying wholly below zero is not hit and the column keeps
                                        // the ground-height start.
                                        Vector3d testPt = new Vector3d(x, yProj, 0);
                                        Ray3d castRay = new Ray3d(testPt, new Vector3d(0, 0, 1));
                                        int tId = spatialGround.FindNearestHitTriangle(castRay);
                                        // On a miss the column starts at the ground height instead
                                        // of the terrain surface.
                                        if (tId != DMesh3.InvalidID)
                                        {
                                            // get intersection point
                                            var intr = MeshQueries.TriangleIntersection(groundMesh, tId, castRay);
                                            testPt = castRay.PointAt(intr.RayParameter);
                                            z = testPt.z;
                                        }
                                    }
                                    movingPoint = new Vertex(x, yProj, z);
                                    if (groundHeight > 0) //just to add a value to set base line..
                                    {
                                        // A zero-velocity entry is keyed at the ground point
                                        // itself. The first profile sample below also sits at
                                        // offset 0, at the same coordinates, so the two keys can
                                        // clash on Add.
                                        domainInlet.Add(movingPoint, new double[]{0, 0});
                                    }
                                }

                                // Heights run 0, 0.01, 0.02, 0.04, ... doubling, so reaching 300
                                // takes about 16 steps; 50 steps caps the loop if the top is never
                                // reached. The last sample stored is the first at or above height
                                // plus ground height.
                                for (int i = 0; i < 50; i++)
                                {
                                    profile = Utilities.LogLawKE(z0Other,heightAboveGround, _vref, _href, _z0ref);
                                    // Stored values are Vx, Vz, k and epsilon, read from profile
                                    // entries 0, 5, 1 and 2.
                                    domainInlet.Add(new Vertex(x,yProj,z+heightAboveGround), new double[]{profile[0],profile[5],profile[1],profile[2]}); //Vx, Vz, k, e
                                    if (heightAboveGround >= height + groundHeight)
                                    {
                                        break;
                                    }
                                    if (i == 0)
                                    {
                                        heightAboveGround += 0.01;
                                    }
                                    else
                                    {
                                        heightAboveGround = heightAboveGround * 2;
                                    }
                                }
                                inletDirectional.Add(domainInlet);
                            }
                            _inletProfiles.Add(inletDirectional);
                        }
                    }
                    result = true;
                }
                else //if the z0 height (the number of terrain files uploaded to CFD generation) isn't the same as the number of WindDirections - throw an error - shouldn't be able to move forward (it won't scale)
                {
                    throw new Exception("The number of z0 values does not equal the number of Wind Directions - please provide a z0 value for all directions!");
                }
                
            }
            return result;
        }
    }
}
