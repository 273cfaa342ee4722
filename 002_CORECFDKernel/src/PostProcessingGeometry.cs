/*
 * Holds the settings for one post-processing item (cutting planes, streamlines, comfort points,
 * surface extracts, probes, volume box or forces) and turns them into concrete geometry once a
 * compiled case is available. Each public constructor except the parameterless one chains through
 * the private one, which sets the id to -1, suffixes the name with "-1" and marks the item
 * invalid, and then fills only the fields its kind uses. Calculate is called later with the
 * compiled case and an index. It stamps the index into the id and name, dispatches on the type to
 * one private Calculate method, and sets the valid flag when that method reports success. Those
 * methods write planes, seed points, analysis points or probe points back into the fields. Many
 * fields are shared between kinds, so what a field means depends on the type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using CORE.Library.Geometries;
using CORE.Library;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// A Postprocessing Geometry: includes planes, surfaces and edges etc. to be post processed
    /// </summary>
    [Serializable()]
    public class PostProcessingGeometry
    {

        #region Fields
        //common properties
        private string _name;
        /// <summary>
        /// Set to true only by Calculate when the type's calculation succeeds; no shown code sets
        /// it back to false afterwards.
        /// </summary>
        public bool _isValid;
        /// <summary>
        /// Stays -1 from the private constructor until Calculate assigns the caller's index.
        /// </summary>
        private int _id;
        private Utilities.PostProcessingType _type;

       /// <summary>
       /// Absolute z values of the horizontal cutting planes; CalculateCuttingPlanes makes one
       /// plane per entry.
       /// </summary>
       List<double> _zHeights = new List<double>();

        //comfort projected specific
        private string _surface;
        /// <summary>
        /// Source of the vertices used by the comfort roof and comfort projected calculations, so
        /// it must be set before those run; the surface extract calculation replaces it with the
        /// matched geometry's mesh.
        /// </summary>
        private Mesh _mesh;
        /// <summary>
        /// Number of vertical planes with a Y-facing normal for cutting planes;
        /// CalculateStreamlines overwrites it with the column count of its seed grid.
        /// </summary>
        private int _noX;
        private int _noY;
        /// <summary>
        /// Set to the number of heights by the cutting plane constructor; CalculateStreamlines
        /// overwrites it with the row count of its seed grid.
        /// </summary>
        private int _noZ=0;
        private string _field;
        /// <summary>
        /// Distance added along _offsetDir to each projected comfort point; zero leaves the hit
        /// points unshifted.
        /// </summary>
        private double _offset;
        private Vector _offsetDir = new Vector(0, 0, 1);
        /// <summary>
        /// Extra width added to the frontal width when sizing the streamline seed plane.
        /// </summary>
        private double _dW;
        /// <summary>
        /// Extra height added to the maximum building height when sizing the streamline seed plane.
        /// </summary>
        private double _dH;
        private double _planeWidth;
        private double _planeHeight;
        /// <summary>
        /// Upstream distance added to the y of the streamline seed plane, on top of the domain's
        /// minimum search radius.
        /// </summary>
        private double _dist;
        /// <summary>
        /// Seed grid spacing for streamlines; a value of 0 makes CalculateStreamlines return false.
        /// </summary>
        private double _spacing;
        /// <summary>
        /// Output of the comfort calculations: one point per roof mesh vertex, or one per projected
        /// vertex that hit a surface.
        /// </summary>
        private List<Vertex> _analysisPoints = new List<Vertex>();

        //cutting plane specific
        private List<List<Plane>> _planesX = new List<List<Plane>>();
        /// <summary>
        /// Filled like _planesX: the outer list has one entry per wind direction, the inner list
        /// one plane per requested count.
        /// </summary>
        private List<List<Plane>> _planesY = new List<List<Plane>>();
        /// <summary>
        /// Horizontal planes are not rotated, so there is a single list rather than one per wind
        /// direction.
        /// </summary>
        private List<Plane> _planesZ = new List<Plane>();

        //streamline specific
        private List<List<Vertex>> _streamlinePoints = new List<List<Vertex>>();
        // _field is shared with comfortwind
        // _dW,_dH, _planeHeight shared with comfortwind - heights
        // _planeWidth, _planeHeight shared with comfortwind
        // _dist shared with comfortwind - upstream distance
        // _spacing shared with comfortwind
        private Utilities.ResultType _resultType;
        // _fractionFromEnd shared with ForcesMoments
        // _x _y _z shared with ForcesMoments

        //velocity shadowmap specific
        private List<Polyline> _edgeList = new List<Polyline>();
        // _dW,_dH shared with comfortwind - heights
        // _fractionFromEnd shared with surfaceextractresults
        // _field shared with comfortwind

        //volumebox specific
        private double _fractionFromEnd;
        /// <summary>
        /// Volume box width, depth and height; the volume box constructor defaults them to 50, 50
        /// and 100.
        /// </summary>
        private double _x;
        private double _y;
        private double _z;

        //surface extract specific
        // _surface is shared with comfortWind

        //forcesmoments specific
        private Vertex _center;
        /// <summary>
        /// Several constructors set this to Incompressible_LBM; CalculateComfortProjected returns
        /// at once without projecting when it has that value.
        /// </summary>
        private Utilities.Solver _solver;
        // _field is shared with Comfortprojected - only for PHI
        // _fractionFromEnd shared with volumebox
        // _x _y _z shared with volumebox

        //probepoints specific
        private List<Vertex> _probeList = new List<Vertex>();
        /// <summary>
        /// Labels for the probe points, stored next to _probeList; CalculateSurfaceExtractResults
        /// replaces the probe list but leaves these labels as they are.
        /// </summary>
        private List<string> _probeLabels = new List<string>();
        // _field is shared with comfortwind
        // _fractionFromEnd shared with velocity shadowmap
        #endregion

        #region Properties
        [JsonProperty]
        public string Name { get => _name;
            // The private setters carry JsonProperty so Newtonsoft can still restore name, id and
            // type when deserializing.
            private set => _name = value;
        }
        [JsonProperty]
        public int Id { get => _id; private set => _id = value; }
        /// <summary>
        /// Read-only view of the public _isValid field.
        /// </summary>
        public bool IsValid { get => _isValid;}
        [JsonProperty]
        public Utilities.PostProcessingType Type { get => _type; private set => _type = value; }
        public int NoPlanesX { get => _noX; set => _noX = value; }
        public int NoPlanesY { get => _noY; set => _noY = value; }
        /// <summary>
        /// Not tied to HeightsPlanesZ: setting the heights through the property leaves this count
        /// unchanged.
        /// </summary>
        public int NoPlanesZ { get => _noZ; set => _noZ = value; }
        public List<double> HeightsPlanesZ {
            get => _zHeights;
            // Copies the given values into a new list, so later edits to the caller's list don't
            // reach this one; AddRange throws on a null value.
            set
            {
                _zHeights = new List<double>();
                _zHeights.AddRange(value);
            }
        }
        [JsonProperty]
        public string Surface { get => _surface; private set => _surface = value; }
        /// <summary>
        /// Excluded from JSON, so a deserialized instance has no mesh until one is assigned again.
        /// </summary>
        [JsonIgnore]
        public Mesh Mesh { get => _mesh;
            set => _mesh = value;
        }
        public string Field { get => _field;
            set => _field = value;
        }
        public double Offset { get => _offset;
            set => _offset = value;
        }
        public Vector OffsetDirection {
            get => _offsetDir;
            set => _offsetDir = value;
        }
        public double DeltaW {
            get => _dW;
            set => _dW = value;
        }
        public double DeltaH {
            get => _dH;
            set => _dH = value;
        }
        //width and height will be modulated only if we have a linestream inside that specifies given dW and dH
        //otherwisethey will be equal to the overall width and height of the vertex mesh created from dW and dH
        // - they cannot be changed independently as dW and dH are changed
        public double PlaneWidth {
            get => _planeWidth; 
            set => _planeWidth = value;
        }
        public double PlaneHeight {
            get => _planeHeight;
            set => _planeHeight = value;
        }
        public double Spacing {
            get => _spacing;
            set => _spacing = value;
        }
        public double Distance {
            get => _dist;
            set => _dist = value;
        }
        public List<Vertex> AnalysisPoints {
            get => _analysisPoints;
            set
            {
                _analysisPoints = new List<Vertex>();
                _analysisPoints.AddRange(value);
            }
        }
        /// <summary>
        /// Outer list is indexed by wind direction in the order of the case's wind directions; each
        /// inner list holds the rotated planes.
        /// </summary>
        public List<List<Plane>> PlanesX {
            get => _planesX;
            set
            {
                _planesX = new List<List<Plane>>();
                _planesX.AddRange(value);
            }
        }
        public List<List<Plane>> PlanesY {
            get => _planesY;
            set
            {
                _planesY = new List<List<Plane>>();
                _planesY.AddRange(value);
            }
        }
        public List<Plane> PlanesZ {
            get => _planesZ;
            set
            {
                _planesZ = new List<Plane>();
                _planesZ.AddRange(value);
            }
        }
        public List<List<Vertex>> StreamlinePoints {
            get => _streamlinePoints;
            set
            {
                _streamlinePoints = new List<List<Vertex>>();
                _streamlinePoints.AddRange(value);
            }
        }
        /// <summary>
        /// Excluded from JSON, like Mesh.
        /// </summary>
        [JsonIgnore]
        public List<Polyline> EdgeCurves {
            get => _edgeList;
            set
            {
                _edgeList = new List<Polyline>();
                _edgeList.AddRange(value);
            }
        }
        public List<Vertex> ProbeList {
            get => _probeList;
            set
            {
                _probeList = new List<Vertex>();
                _probeList.AddRange(value);
            }
        }
        public List<string> ProbeLabels {
            get => _probeLabels;
            set
            {
                _probeLabels = new List<string>();
                _probeLabels.AddRange(value);
            }
        }
        public Utilities.ResultType ResultType {
            get => _resultType;
            set
            {
                _resultType = value;
            }
        }
        public double FractionFromEnd {
            get => _fractionFromEnd;
            set
            {
                // Clamps instead of rejecting: for example, 1.5 is stored as 1 and -0.2 is stored
                // as 0.
                if (value < 0) { value = 0; }
                if (value > 1) { value = 1; }
                _fractionFromEnd = value;
            }
        }
        public double VolumeWidth {
            get => _x;
            set
            {
                _x = value;
            }
        }
        public double VolumeDepth {
            get => _y;
            set
            {
                _y = value;
            }
        }
        public double VolumeHeight {
            get => _z;
            set
            {
                _z = value;
            }
        }
        public Vertex CenterPoint {
            get => _center;
            set
            {
                _center = value;
            }
        }

        #endregion

        #region Constructor
        //constructors
        public PostProcessingGeometry() { }

        /// <summary>
        /// For example, the name "Plane" becomes "Plane-1", and Calculate with index 3 later turns
        /// it into "Plane3".
        /// </summary>
        private PostProcessingGeometry(string name, Utilities.PostProcessingType type)
        {
            this._id = -1;
            this._name = name + "-1";
            this._type = type;
            this._isValid = false;
        }

        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            Mesh mesh = null,
            List<Polyline> edges = null
            )
            : this(name, type)
        {
            if (mesh != null) { this._mesh = mesh; }
            // An empty edge list is ignored, which keeps the default empty list instead of storing
            // the caller's list.
            if (edges != null && edges.Count > 0)
            {
                _edgeList = new List<Polyline>();
                _edgeList.AddRange(edges);
            }

        }
        // surface extract
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            string surface = ""
            ) : this(name, type)
        {
            // An empty surface name leaves _surface at null.
            if (surface != "") { this._surface = surface; }
        }
        // surface extract
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            string surface = "",
            double fraction = 0.2,
            Vertex centerPoint = null
            ) : this(name, type, surface)
        {
            // clamp inside
            if (fraction < 0) { fraction = 0; }
            if (fraction > 1) { fraction = 1; }
            this._fractionFromEnd = fraction;
            // The item is tagged with the Lattice Boltzmann solver; this is the value that makes
            // the comfort projection return early.
            this._solver = Utilities.Solver.Incompressible_LBM;
            // A null centre point keeps the default, which is null.
            if (centerPoint != null) { _center = centerPoint; }
        }

        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            Mesh mesh = null,
            List<Polyline> edges = null,
            string surface = ""

            )
            : this(name, type, mesh, edges)
        {
            if (surface != "") { this._surface = surface; }
        }

        //cutting planes
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            int noX = 0,
            int noY = 0,
            List<double> zH = null,
            string field = ""
            ) : this(name, type)
        {
            // Zero counts are skipped, leaving the fields at their default of 0, so no vertical
            // planes are generated in that direction.
            if (noX != 0) { this._noX = noX; }
            if (noY != 0) { this._noY = noY; }
            if (zH != null)
            {
                this._zHeights = new List<double>();
                this._zHeights.AddRange(zH);
                // Keeps the horizontal plane count equal to the number of heights supplied.
                this._noZ = zH.Count;
            }
            if (field != "") { this._field = field; }

        }
        //cutting planes
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            int noX = 0,
            int noY = 0,
            List<double> zH = null,
            string field = "",
            Utilities.ResultType resultType = Utilities.ResultType.Averaged,
            double fraction = 0.2
            ) : this(name, type, noX, noY, zH, field)
        {
            
            // Unless the caller overrides them, the result type defaults to Averaged and the
            // fraction to 0.2.
            _resultType = resultType;
            _solver = Utilities.Solver.Incompressible_LBM;
            // clamp inside
            if (fraction < 0) { fraction = 0; }
            if (fraction > 1) { fraction = 1; }
            _fractionFromEnd = fraction;
        }

        //velocity shadowmap
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            Mesh mesh = null,
            List<Polyline> edges = null,
            string surface = "",
            double offset = 0,
            Vector offsetDir = null
            ) 
            : this(name, type, mesh, edges, surface)
        {
            // The direction is only taken when the offset is non-zero; with a zero offset the
            // default up vector (0, 0, 1) stays in place.
            if( offset != 0)
            {
                _offset = offset;
                _offsetDir = offsetDir;
            }
        }

        //comfort projected
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            string surface = "",
            string field = "",
            double offset = 0,
            Vector offsetDir = null
            ) : this(name, type)
        {
            if (surface != "") { this._surface = surface; }
            if (field != "") { this._field = field; }
            // As with the shadow map, the offset direction is only stored alongside a non-zero
            // offset.
            if (offset != 0)
            {
                _offset = offset;
                _offsetDir = offsetDir;
            }
        }

        //forces
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            string surface = "",
            string field = "",
            double offset = 0,
            Vector offsetDir = null,
            Utilities.ResultType resultType = Utilities.ResultType.Averaged,
            double fraction = 0.2
            ) : this(name, type, surface, field, offset, offsetDir)
        {
            // Sets the solver to Incompressible_LBM, so an instance built this way makes
            // CalculateComfortProjected return true at once.
            _resultType = resultType;
            _solver = Utilities.Solver.Incompressible_LBM;
            // clamp inside
            if (fraction < 0) { fraction = 0; }
            if (fraction > 1) { fraction = 1; }
            _fractionFromEnd = fraction;
        }

        //comfort wind
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            double dW = 0,
            double dH = 0,
            double spacing = 0,
            double distance = 0
            ) : this(name, type)
        {
            // Zero arguments leave the fields at 0; a zero spacing later stops
            // CalculateStreamlines from producing any seeds.
            if (dW != 0) { this._dW = dW; }
            if (dH != 0) { this._dH = dH; }
            if (spacing != 0) { this._spacing = spacing; }
            if (distance != 0) { this._dist = distance; }

        }

        //probe points
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            string field = "",
            List<Vertex> probeList = null,
            List<string> probeLabels = null,
            double fraction = 0.2
            ) : this(name, type)
        {
            if (field != "") { this._field = field; }
            // A null list keeps the default empty list; a supplied list is copied into a new one.
            if (probeList != null)
            {
                _probeList = new List<Vertex>();
                _probeList.AddRange(probeList);
            }
            if (probeLabels != null)
            {
                _probeLabels = new List<string>();
                _probeLabels.AddRange(probeLabels);
            }
            if (fraction < 0) { fraction = 0; }
            if (fraction > 1) { fraction = 1; }
            this._fractionFromEnd = fraction;

            
        }
        //volume box
        public PostProcessingGeometry(
            string name,
            Utilities.PostProcessingType type,
            double w = 50,
            double d = 50,
            double h = 100,
            Utilities.ResultType resultType = Utilities.ResultType.Averaged,
            double fraction = 0.2
            ) : this(name, type)
        {
            // These values are stored as given, with no range checks.
            _x = w;
            _y = d;
            _z = h;
            _resultType = resultType;
            _solver = Utilities.Solver.Incompressible_LBM;
            // clamp inside
            if (fraction < 0) { fraction = 0; }
            if (fraction > 1) { fraction = 1; }
            _fractionFromEnd = fraction;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Stamps the index into the id and name before dispatching, so the name changes even when
        /// the calculation fails. A type with no case below leaves success false, so IsValid stays
        /// false.
        /// </summary>
        public bool Calculate(CaseCompiled caseCompiled, int index)
        {
            bool success = false;
            this._id = index;
            // For example, a name "Probe-1" with index 2 becomes "Probe2".
            _name = _name.Replace("-1", index.ToString());
            //handle based on type
            switch (this._type)
            {
                case Utilities.PostProcessingType.ComfortProjected:
                    success= CalculateComfortProjected(caseCompiled);
                    break;

                case Utilities.PostProcessingType.ComfortRoof:
                    success = CalculateComfortRoofs(caseCompiled);
                    break;

                case Utilities.PostProcessingType.CuttingPlane:
                    success = CalculateCuttingPlanes(caseCompiled);
                    break;

                case Utilities.PostProcessingType.SurfaceExtractResults:
                    success = CalculateSurfaceExtractResults(caseCompiled);
                    break;

                case Utilities.PostProcessingType.Streamlines:
                    success = CalculateStreamlines(caseCompiled);
                    break;

                case Utilities.PostProcessingType.ProbePoints:
                    // Probe points need no geometry work, because the probe list was supplied at
                    // construction.
                    success = true; // no calculation required, just making sure we accept results at probe locations
                    break;

                case Utilities.PostProcessingType.VolumeBox:
                    success = true; // no calculation required
                    break;

                case Utilities.PostProcessingType.ForcesMoments:
                    // CalculateForcesMoments only fills in a default centre point.
                    success = CalculateForcesMoments(caseCompiled);
                    break;

            }
            // Success only ever raises the flag, so an earlier valid state survives a later failed
            // call.
            if (success)  {  _isValid = true; }
                return success;
        }

        /// <summary>
        /// Finds geometries whose name equals _surface and takes each one's merged mesh through
        /// DuplicateMesh. It moves every vertex a small distance along its normal and stores the
        /// moved vertices as probe points and the mesh as _mesh.
        /// </summary>
        private bool CalculateSurfaceExtractResults(CaseCompiled caseCompiled)
        {

            // Any surface name containing "Ground" is refused at once.
            if (_surface.Contains("Ground"))
            {
                // only works over solid geometries for now
                return false;
            }
            string target = _surface;
            Mesh resultMesh;
            Vector normal = new Vector(0, 0, 1);
            Vertex origin = new Vertex();
            List<Vertex> vs = new List<Vertex>();
            double offset = 0.005; // 5mm

            foreach (Geometry geom in caseCompiled.Geometries)
            {
                if (geom.Attributes.Name == target)
                {
                    // The probe list is replaced for each matching geometry, so when several
                    // geometries share the name, only the last one's points remain.
                    _probeList = new List<Vertex>();
                    resultMesh = Utilities.DuplicateMesh(geom.MergedMesh);
                    vs = resultMesh.Vertices;
                    for (int i = 0; i < vs.Count; i++)
                    {
                        // The shift is applied only when there is exactly one normal per vertex;
                        // otherwise the vertices are kept unshifted.
                        if (vs.Count == resultMesh.Normals.Count)
                        {
                            origin = vs[i];
                            normal = resultMesh.Normals[i];

                            normal.Normalize();
                            normal *= offset;

                            // For example, a vertex at (0, 0, 10) with normal (0, 0, 2) normalizes
                            // to (0, 0, 1), scales to (0, 0, 0.005) and moves to (0, 0, 10.005).
                            origin = origin + normal;

                            vs[i] = origin;
                        }
                    }
                    _probeList.AddRange(vs);

                    _mesh = resultMesh;
                }

            }

            // Returns true even when no geometry matched, leaving the previous probe list and mesh
            // in place.
            return true;
        }

        /// <summary>
        /// Merges the merged meshes of geometries whose type contains _surface into one g3 mesh and
        /// builds an AABB tree over it. It then drops each vertex of _mesh straight down onto that
        /// surface, adding the offset to every hit.
        /// </summary>
        private bool CalculateComfortProjected(CaseCompiled caseCompiled)
        {
            bool success = false;
            
            string target = _surface;
            double o = _offset;
            // With the Lattice Boltzmann solver the projection is skipped and reported as success,
            // which leaves the analysis points unchanged.
            if(_solver == Utilities.Solver.Incompressible_LBM)
            {
                return true;
            }

            List<Vertex> vs = new List<Vertex>();

            g3.DMesh3 dMesh = new g3.DMesh3(true);
            foreach (Geometry geom in caseCompiled.Geometries)
            {
                if (geom.Attributes.Type.Contains(target))
                {
                   g3.MeshEditor.Append(dMesh, Utilities.ToDMesh(geom.MergedMesh));
                }
            }
            g3.DMeshAABBTree3 tree = new g3.DMeshAABBTree3(dMesh, false);
            // The tree must be built before FindNearestHitTriangle can be queried.
            tree.Build(g3.DMeshAABBTree3.BuildStrategy.TopDownMidpoint);
            g3.Ray3d ray = new g3.Ray3d();
            g3.Vector3d hit = new g3.Vector3d();
            List<Vertex> resultVs = _mesh.Vertices;
            for (int i = 0; i < resultVs.Count; i++)
            {
                g3.Vector3d ro = new g3.Vector3d(resultVs[i].X, resultVs[i].Y, resultVs[i].Z);
                // Raising the start by the domain height puts the ray above geometry that fits in
                // the domain. For example, a vertex at z = 2 in a 300 high domain starts at z =
                // 302 and casts downward.
                ro += new g3.Vector3d(0, 0, caseCompiled.Domain.Height);
                ray = new g3.Ray3d(ro, new g3.Vector3d(0, 0, -1));
                int hitTid = tree.FindNearestHitTriangle(ray);
                // Vertices whose ray misses are dropped, so there can be fewer analysis points
                // than mesh vertices.
                if (hitTid != g3.DMesh3.InvalidID)
                {
                    g3.IntrRay3Triangle3 intr = g3.MeshQueries.TriangleIntersection(dMesh, hitTid, ray);
                    hit = ray.PointAt(intr.RayParameter);
                    // For example, a hit at z = 30 with offset 1.5 along (0, 0, 1) gives an
                    // analysis point at z = 31.5.
                    hit += (o * new g3.Vector3d(_offsetDir.X, _offsetDir.Y, _offsetDir.Z));
                    vs.Add(new Vertex(hit.x, hit.y, hit.z));
                }
            }
            // When no ray hit anything, this returns false and the earlier analysis points are
            // kept.
            if (vs.Count > 0)
            {
                _analysisPoints = new List<Vertex>();
                _analysisPoints.AddRange(vs);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Uses the vertices of _mesh directly as analysis points; an empty mesh returns false.
        /// </summary>
        private bool CalculateComfortRoofs(CaseCompiled caseCompiled)
        {
            bool success = false;
            List<Vertex> vs = new List<Vertex>();
            vs.AddRange(_mesh.Vertices);

            if (vs.Count > 0)
            {
                _analysisPoints = new List<Vertex>();
                _analysisPoints.AddRange(vs);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Builds vertical planes with normal along Y (count _noX) and along X (count _noY) around
        /// a pivot. It makes one rotated copy of those planes per wind direction, then adds
        /// unrotated horizontal planes at each requested height.
        /// </summary>
        private bool CalculateCuttingPlanes(CaseCompiled caseCompiled)
        {
            bool success = false;
            List<List<Plane>> xPlanes = new List<List<Plane>>();
            List<List<Plane>> yPlanes = new List<List<Plane>>();
            List<g3.Frame3f> targetX = new List<g3.Frame3f>();
            List<g3.Frame3f> targetY = new List<g3.Frame3f>();
            List<Plane> planesZ = new List<Plane>();

            //generate the planes in origin 
            g3.Vector3d zeroV = new g3.Vector3d(0, 0, 0);
            // This direction becomes the frame's Z axis, which is later read back as the plane
            // normal.
            g3.Vector3d direction = new g3.Vector3d(0, 1, 0);
            g3.Frame3f f = new g3.Frame3f();

            g3.Vector3d sideways = new g3.Vector3d(caseCompiled.Domain.Width, 0, 0);
            // Points in -Y with the domain length as its magnitude, and is scaled below to step
            // the X planes back from the upstream edge.
            g3.Vector3d upstream = new g3.Vector3d(0,- caseCompiled.Domain.Length, 0);

            List<WindDirection> wds = caseCompiled.Domain.Settings.WindDirections;
            double angleDeg=0; //it should get overwritten

            // The vertical planes pass through the centre point when one is set.
            Vertex o = _center ?? caseCompiled.Domain.Geometry.Origin;
            g3.Vector3d gO = new g3.Vector3d(o.X, o.Y, o.Z);
            for (int i = 1; i < _noX+1; i++)
            {
                // N/S directions
                //([0,1,0]) but on the plane of wind directions- so dot products equal to 0 
                direction = new g3.Vector3d(0, 1, 0);
                zeroV = gO;
                // With one plane it passes through that point. With more, they start at
                // the upstream edge and divide the domain length into _noX+1 equal gaps. For
                // example, with _noX = 3 they sit at 1/4, 2/4 and 3/4 of the length from that
                // edge.
                if (_noX >1)
                {
                    // For example, with Upstream 200, Length 600 and _noX = 2, the offsets are 200
                    // minus 1/3 and 2/3 of 600. That puts the planes at 0 and -200 along Y
                    // relative to the pivot.
                    zeroV += new g3.Vector3d(0, caseCompiled.Domain.Upstream, 0);
                    zeroV += (Convert.ToDouble(i) / Convert.ToDouble(_noX+1))*upstream ;
                }

                f = new g3.Frame3f(zeroV, direction);

                //add it to targetX
                targetX.Add(f);
                
            }
            // With no wind directions, no X plane groups are produced at all; with _noX = 0, each
            // wind direction still adds an empty group.
            for (int j = 0; j < wds.Count; j++)
            {
                angleDeg = wds[j].Angle;
                List<Plane> tempXPLane = new List<Plane>();
                for (int i = 0; i < targetX.Count; i++)
                {
                    f = targetX[i];
                    // Rotation is about the vertical axis through that point by the
                    // negative wind angle, giving one rotated copy of every plane per wind
                    // direction.
                    f = g3.MeshTransforms.Rotate(f, gO, g3.Quaterniond.AxisAngleD(new g3.Vector3d(0, 0, 1), -angleDeg));
                    // The frame's Z axis is taken as the plane normal and its origin as the point
                    // on the plane.
                    tempXPLane.Add(new Plane(new Vector(f.Z.x, f.Z.y, f.Z.z), new Vertex(f.Origin.x, f.Origin.y, f.Origin.z)));
                }


                xPlanes.Add(tempXPLane);
            }


            for (int i = 1; i < _noY+1; i++)
            {
                // E/W directions
                direction = new g3.Vector3d(1, 0, 0);
                zeroV = gO;
                // Multiple Y planes start at -Width/2 and step by Width/(_noY+1). For example,
                // with Width 300 and _noY = 2 they are at -50 and +50 relative to that point.
                if (_noY > 1)
                {
                    zeroV += new g3.Vector3d(-caseCompiled.Domain.Width/2, 0, 0);
                    zeroV += (Convert.ToDouble(i) / Convert.ToDouble(_noY+1)) * sideways;
                }

                f = new g3.Frame3f(zeroV, direction);
                targetY.Add(f);
            }
            // Uses the same rotation about the pivot as the X planes, so group j of both lists
            // belongs to wind direction j.
            for (int j = 0; j < wds.Count; j++)
            {
                angleDeg = wds[j].Angle;
                List<Plane> tempYPLane = new List<Plane>();
                for (int i = 0; i < targetY.Count; i++)
                {
                    f = targetY[i];
                    f= g3.MeshTransforms.Rotate(f, gO, g3.Quaterniond.AxisAngleD(new g3.Vector3d(0, 0, 1), -angleDeg));
                    tempYPLane.Add(new Plane(new Vector(f.Z.x, f.Z.y, f.Z.z), new Vertex(f.Origin.x, f.Origin.y, f.Origin.z)));
                }

                yPlanes.Add(tempYPLane);
            }

            // Z directions
            direction = new g3.Vector3d(0, 0, 1);
            for (int i = 0; i < _zHeights.Count; i++)
            {
                // Horizontal planes sit over the domain origin at each absolute height, with a
                // fixed upward normal.
                zeroV = new g3.Vector3d(caseCompiled.Domain.Geometry.Origin.X, caseCompiled.Domain.Geometry.Origin.Y, _zHeights[i]);

                // generate the frame
                f = new g3.Frame3f(zeroV, direction);


                planesZ.Add(new Plane(new Vector(f.Z.x, f.Z.y, f.Z.z), new Vertex(f.Origin.x, f.Origin.y, f.Origin.z)));
            }


            // Success only needs one non-empty outer list. Because an empty group is added per
            // wind direction, any case with wind directions succeeds even when no planes were
            // requested.
            if (xPlanes.Count > 0)
            {
                _planesX = new List<List<Plane>>();
                _planesX.AddRange(xPlanes);
                success = true;
            }

            if (yPlanes.Count > 0)
            {
                _planesY = new List<List<Plane>>();
                _planesY.AddRange(yPlanes);
                success = true;
            }

            if (planesZ.Count > 0)
            {
                _planesZ = new List<Plane>();
                _planesZ.AddRange(planesZ);
                success = true;
            }


            return success;
        }

        /// <summary>
        /// Lays a vertical grid of seed points upstream of the buildings, sized from the frontal
        /// width and the tallest building, then rotates the grid about the domain origin once per
        /// wind direction.
        /// </summary>
        private bool CalculateStreamlines(CaseCompiled caseCompiled)
        {
            bool success = false;
            List<List<Vertex>> points = new List<List<Vertex>>(); // one list per wind direction

            List<g3.Vector3d> vs = new List<g3.Vector3d>();
            // For example, a frontal width of 100 with _dW = 20 gives a seed plane 120 wide.
            double width = caseCompiled.Domain.Geometry.FrontalWidth + _dW;
            _planeWidth = width;
            double height = caseCompiled.Domain.Geometry.MaxBuildingHeight + _dH;
            _planeHeight = height;
            double sp = _spacing;
            // A spacing left at 0 gives no seed grid, so no streamlines.
            if (sp == 0)
                return success;
            double upstream = _dist;

            // The grid's corner sits half the width to one side of the origin, upstream by _dist
            // plus the minimum search radius, at ground level.
            g3.Vector3d maxCoords = new g3.Vector3d(caseCompiled.Domain.Geometry.Origin.X, caseCompiled.Domain.Geometry.Origin.Y, caseCompiled.Domain.Geometry.Origin.Z);
            maxCoords.x -= width / 2;
            maxCoords.y += upstream + caseCompiled.Domain.Settings.MinimumSearchRadius;    
            maxCoords.z = 0;
            // subdivide that into vertices with _spacing distance between them
            int noX = Convert.ToInt32(Math.Round(width / sp));
            int noZ = Convert.ToInt32(Math.Round(height / sp));
            // Overwrites the plane counts with the grid size, because these fields are shared with
            // cutting planes.
            _noX= noX;
            _noZ = noZ;
            for (int j = 0; j < noZ; j++)
            {
                for (int i = 0; i < noX; i++)
                {
                    g3.Vector3d v = maxCoords;
                    // Steps are width/noX and height/noZ from the corner, so the last column and
                    // the top row stop one step short of the far edges.
                    v.x += i * width / noX;
                    v.z += j * height / noZ;
                    vs.Add(v);

                }
            }


            List<WindDirection> wds = caseCompiled.Domain.Settings.WindDirections;
            double angleDeg = 0;
            g3.Vector3d domainOrigin = new g3.Vector3d(caseCompiled.Domain.Geometry.Origin.X, caseCompiled.Domain.Geometry.Origin.Y, caseCompiled.Domain.Geometry.Origin.Z);
            g3.Vector3d target = new g3.Vector3d();
            for (int j = 0; j < wds.Count; j++)
            {
                angleDeg = wds[j].Angle;
                List<Vertex> tempLine = new List<Vertex>();
                for (int i = 0; i < vs.Count; i++)
                {
                    target = vs[i];
                    // Rotates by the negative wind angle, matching the cutting planes, so list j
                    // follows wind direction j.
                    target = g3.MeshTransforms.Rotate(target, domainOrigin, g3.Quaterniond.AxisAngleD(new g3.Vector3d(0, 0, 1), -angleDeg));
                    tempLine.Add(new Vertex(target.x, target.y, target.z));
                }

                points.Add(tempLine);

            }

            // Succeeds whenever the case has at least one wind direction.
            if (points.Count > 0)
            {
                _streamlinePoints = new List<List<Vertex>>();
                _streamlinePoints.AddRange(points);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Only fills in the centre point, falling back to the domain origin when none was given.
        /// </summary>
        private bool CalculateForcesMoments(CaseCompiled caseCompiled)
        {
            bool success = false;
            if (_center == null)
            {
                _center = caseCompiled.Domain.Geometry.Origin;
            }
            return success;  
        }


        #endregion

    }
}
