/*
 * Builds an ABL domain, a set of wind-tunnel boxes, around building meshes. CreateFromGeometry
 * sorts the input geometries by type into building and context meshes and finds the ground under
 * the building centre. It drops context meshes that lie beyond a search radius or sit nearest to
 * an excluded point, then sizes height, upstream, downstream and width from the remaining combined
 * mesh. The constructor turns those sizes into a DomainABLGeometry with one box per wind
 * direction. ABL inlet boundary conditions then get a directional roughness through
 * SetDirectional_z0. ExpandDomain rebuilds a domain with larger sizes and replaces the caller's
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel
{
    [System.Serializable]
    public class DomainABL
    {
        #region variables
        private double _height;
        private double _width;
        private double _length;
        private double _upstream;
        private double _downstream;
        private bool _isValid;
        private List<BoundaryCondition> _boundaryConditions;
        private DomainABLSettings _settings;
        private DomainABLGeometry _domainGeometry;
        /// <summary>
        /// Read and written only through KsFactor; nothing else in this file reads it.
        /// </summary>
        private double _ks = 32.6;
        #endregion


        #region properties


        /// <summary>
        /// Height of the ABL domain.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public double Height
        {
            get { return _height; }
            private set { _height = value; }
        }
        /// <summary>
        /// Not being used currently.
        /// </summary>
        public double KsFactor
        {
            get { return _ks; }
            set { _ks = value; }
        }
        /// <summary>
        /// Width of the ABL domain.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public double Width
        {
            get { return _width; }
            private set { _width = value; }
        }
        /// <summary>
        /// Distance between building centroid and inlet face of domain.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public double Upstream
        {
            get { return _upstream; }
            private set { _upstream = value; }
        }
        /// <summary>
        /// Distance between building centroid and outlet of the domain.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public double Downstream
        {
            get { return _downstream; }
            private set { _downstream = value; }
        }
        /// <summary>
        /// Length of the ABL domain (Upstream+DownStream).
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public double Length
        {
            get { return _length; }
            private set { _length = value; }
        }
        /// <summary>
        /// Returns true if the domain is created without errors else returns false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public bool IsValid
        {
            get { return _isValid; }
            private set { _isValid = value; }
        }
        /// <summary>
        /// List of boundary conditions for the ABL Domain (one for each wind speed provided).
        /// </summary>
        public List<BoundaryCondition> BoundaryConditions
        {
            get { return _boundaryConditions; }
            set { _boundaryConditions = value; }
        }
        /// <summary>
        /// ABL Simulation settings.
        /// </summary>
        public DomainABLSettings Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }
        /// <summary>
        /// ABL Domain geometry containing information required for creation of ABL Domain.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public DomainABLGeometry Geometry
        {
            get { return _domainGeometry; }
            private set { _domainGeometry = value; }
        }
        #endregion


        #region constructors
        /// <summary>
        /// Default constructo.
        /// </summary>
        public DomainABL()
        {

        }

        /// <summary>
        /// Public constructor for domainABL.
        /// </summary>
        /// <param name="origin"> Centroid of the input geometry..</param>
        /// <param name="height"> Height of the ABL domain. </param>
        /// <param name="width"> Width of the ABL domain. </param>
        /// <param name="upstream"> Distance between building centroid and inlet face of domain. </param>
        /// <param name="downstream"> Distance between building centroid and outlet of the domain. </param>
        /// <param name="maxBuildingHeight"> Maximum height of the context buildings. </param>
        /// <param name="frontalWidth"> Frontal width of the building. </param>
        /// <param name="boundaryConditions"> List of boundary conditions for the ABL Domain (one for each wind speed provided). </param>
        /// <param name="domainABLSettings"> ABL Simulation settings. </param>
        /// <param name="refinementGeometries"> List of refinement geometries. </param>
        public DomainABL(Vertex origin, double height, double width, double upstream, double downstream, double maxBuildingHeight, 
            double frontalWidth, List<BoundaryCondition> boundaryConditions, DomainABLSettings domainABLSettings, List<RefinementGeometry> refinementGeometries=null)
        {
            _height = height;
            _width = width;
            _upstream = upstream;
            _downstream = downstream;
            // Length is only set here and by deserialization. For example, upstream 200 and
            // downstream 400 give a length of 600.
            _length = Math.Abs(upstream + downstream);

            // The list is copied, so later adds or removes on the caller's list do not reach this
            // domain. The elements themselves are not copied. AddRange throws if
            // boundaryConditions is null.
            _boundaryConditions = new List<BoundaryCondition>();
            _boundaryConditions.AddRange(boundaryConditions);

            _settings = domainABLSettings;
            // The geometry is built without refinements first. Refinement boxes are appended
            // afterwards, one list per wind direction taken from the same settings.
            _domainGeometry = new DomainABLGeometry(origin, height, width, upstream, downstream, maxBuildingHeight, frontalWidth, domainABLSettings);
            if (refinementGeometries!=null && refinementGeometries.Count > 0)
                _domainGeometry.AddRefinementGeometry(refinementGeometries, domainABLSettings, origin, height, width, upstream, downstream); 

            // Only this constructor sets IsValid. The parameterless constructor leaves it false.
            _isValid = true;
        }
        #endregion


        /// <summary>
        /// Works only on the domain passed by ref, not on the instance the method is called on.
        /// Each delta is added to the matching size. For example, height 200 with deltaH 50 gives
        /// 250. Origin, frontal width and maximum building height carry over unchanged.
        /// </summary>
        public void ExpandDomain(ref DomainABL domain, double deltaH, double deltaW, double deltaUp, double deltaDown, List<Geometry> geometries = null)
        {
            double newHeight = domain.Height + deltaH, newWidth = domain.Width + deltaW, newUpstream = domain.Upstream + deltaUp, newDownstream = domain.Downstream + deltaDown;
            double frontalWidth = domain.Geometry.FrontalWidth;
            double maxBuildingHeight = domain.Geometry.MaxBuildingHeight;

            // Collects the ground meshes used as terrain for the inlet roughness. It stays empty
            // when no geometries are passed.
            g3.DMesh3 mesh = new g3.DMesh3();

            // BCs is the old domain's list itself, not a copy. The loop below writes into it, and
            // it is then assigned to the new domain, so both domains end up sharing it.
            List<BoundaryCondition> BCs = domain.BoundaryConditions;

            DomainABL newDomain = new DomainABL(domain.Geometry.Origin, newHeight, newWidth, newUpstream, newDownstream, maxBuildingHeight, frontalWidth, BCs, domain.Settings);

            // The new domain was built without refinements. Only the first wind direction's list
            // is re-added, and AddRefinementGeometry expands it again for every wind direction.
            if (domain.Geometry.RefinementGeometries != null && domain.Geometry.RefinementGeometries.Count > 0)
                newDomain.Geometry.AddRefinementGeometry(domain.Geometry.RefinementGeometries[0], domain.Settings, domain.Geometry.Origin, newHeight, newWidth, newUpstream, newDownstream);

            if (geometries != null && geometries.Count > 0)
            {
                // Matches by substring, so any type containing "Ground" counts.
                foreach (var buildingMesh in geometries.Where(g => g.Attributes.Type.Contains("Ground")).ToList())
                    g3.MeshEditor.Append(mesh, buildingMesh.MergedMesh.ToDMesh());
            }

            for (int i = 0; i < BCs.Count; i++)
            {
                BoundaryCondition bc = BCs[i];

                // Only the two ABL inlet types are changed; every other boundary condition passes
                // through as it is.
                if (bc.Type == Utilities.BoundaryType.atmBoundaryLayerInlet ||
                    bc.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                {
                    // The ground level here comes from each boundary condition's own GroundHeight,
                    // not from a fresh intersection search as in CreateFromGeometry.
                    bc.SetDirectional_z0(newHeight, domain.Settings.WindDirections,
                        bc.GroundHeight, newDomain.Geometry, mesh);

                    BCs[i] = bc;
                }
            }

            newDomain.BoundaryConditions = BCs;
            // The caller's variable now refers to the new domain. The old object is left in place
            // apart from the shared boundary-condition list.
            domain = newDomain;
        }


        #region Static Methods
        /// <summary>
        /// Creates ABL Domain from building mesh for a specific building and context meshes
        /// </summary>
        /// <param name="geometries"> Geometry data </param>
        /// <param name="domainABLSettings"> ABL Simulation settings </param>
        /// <param name="boundaryConditions"> List of boundary conditions for the ABL Domain (one for each wind speed provided)</param>
        /// <param name="pointsToExclude"> For whatever point from context meshes, mesh corresponding to insides that will be ignored for domain creation </param>
        /// <param name="refinementGeometries"> List of refinement geometries </param>
        /// <returns>
        /// ABL Domain
        /// </returns>
        public static DomainABL CreateFromGeometry(List<Geometry> geometries, DomainABLSettings domainABLSettings, List<BoundaryCondition> boundaryConditions, List<Vertex> pointsToExclude = null, List<RefinementGeometry> refinementGeometries = null)
        {
            // buildingMergesMesh merges every building mesh. contextMergesMesh merges the
            // TypeNames[3] meshes, which serve as the surface for the downward ray and the inlet
            // roughness. contextMLMeshes keeps each context mesh separately so it can be excluded
            // by index, and combinedMesh later holds the kept context meshes plus the building.
            g3.DMesh3 buildingMergesMesh = new g3.DMesh3();
            g3.DMesh3 contextMergesMesh = new g3.DMesh3();
            g3.DMesh3 combinedMesh = new g3.DMesh3();
            List<g3.DMesh3> buildingMLMesh = new List<g3.DMesh3>();
            List<g3.DMesh3> contextMLMeshes = new List<g3.DMesh3>();

            // These are floors. Height never drops below 150, upstream never below 150 or the
            // height, downstream never below 300 or twice the height, and width never below the
            // height.
            double height = 150, width = 150, upstream = 150, downstream = 300;

            foreach (Geometry g in geometries)
            {
                // Type is matched by substring, so one geometry can fall into more than one of the
                // groups below.
                if (g.Attributes.Type.Contains(Utilities.TypeNames[0]) || g.Attributes.Type.Contains(Utilities.TypeNames[1]))
                {
                    if (g.Meshes != null)
                    {
                        g3.MeshEditor.Append(buildingMergesMesh, g.MergedMesh.ToDMesh());
                        buildingMLMesh.AddRange(g.Meshes.ToDMesh());
                    }
                }

                if (g.Attributes.Type.Contains(Utilities.TypeNames[2]))
                {
                    if (g.Meshes != null)
                        contextMLMeshes.AddRange(g.Meshes.ToDMesh());
                }

                // Unlike the two groups above, this one does not check Meshes for null before
                // using MergedMesh.
                if (g.Attributes.Type.Contains(Utilities.TypeNames[3]))
                    g3.MeshEditor.Append(contextMergesMesh, g.MergedMesh.ToDMesh());
            }

            g3.Vector3d contextMeshMinBounds = contextMergesMesh.CachedBounds.Min;
            g3.Vector3d contextMeshMaxBounds = contextMergesMesh.CachedBounds.Max;

            g3.DMeshAABBTree3 contextMTree = new g3.DMeshAABBTree3(contextMergesMesh);
            contextMTree.Build();
            g3.Vector3d centerPoint = buildingMergesMesh.CachedBounds.Center;
            // The ray starts at the centre of the building bounding box and points straight down.
            g3.Ray3d ray = new g3.Ray3d(centerPoint, new g3.Vector3d(0, 0, -1));

            int tid = contextMTree.FindNearestHitTriangle(ray);

            // When the ray hits the context surface, the centre drops onto the hit point;
            // otherwise its z is set to 0. For example, a centre at z 40 over ground at z 2 moves
            // to z 2.
            if (tid != g3.DMesh3.InvalidID)
            {
                g3.IntrRay3Triangle3 intr = g3.MeshQueries.TriangleIntersection(contextMergesMesh, tid, ray);
                centerPoint = ray.PointAt(intr.RayParameter);
            }
            else
                centerPoint.z = 0;


            double hMultiplier = domainABLSettings.HeightMultiplier;
            double minRadius = domainABLSettings.MinimumSearchRadius;
            double blockageRatio = domainABLSettings.BlockageRatio;

            // This is a first estimate, used only to size the search radius; height is recomputed
            // later from the combined mesh. For example, a multiplier of 5 and a building top 60
            // above the centre gives max(150, 300) = 300.
            height = Math.Max(height, hMultiplier * (buildingMergesMesh.CachedBounds.Max.z - centerPoint.z));
            // The search radius is at least half the height. For example, height 300 and a setting
            // of 100 give 150.
            minRadius = Math.Max(height / 2, minRadius);
            List<int> buildingsToExclude = new List<int>();

            if (pointsToExclude != null && pointsToExclude.Count > 0)
            {
                foreach (Vertex pte in pointsToExclude)
                {
                    // For each point to exclude, the context mesh whose nearest vertex is closest
                    // to it is marked. Vertex distance is used, not distance to the surface.
                    g3.Vector3d ptxVector = new g3.Vector3d(pte.X, pte.Y, pte.Z);

                    double[] distances = new double[contextMLMeshes.Count];
                    int[] ids = new int[contextMLMeshes.Count];

                    for (int i = 0; i < contextMLMeshes.Count; i++)
                    {
                        g3.DMesh3 x = contextMLMeshes[i];
                        double minDistance = Double.MaxValue;

                        foreach (var vtx in x.Vertices())
                        {
                            double distance = ptxVector.Distance(vtx);
                            if (distance < minDistance)
                                minDistance = distance;
                        }

                        distances[i] = minDistance;
                        ids[i] = i;
                    }

                    // Sorting the distances carries the matching ids along, so ids[0] is the
                    // nearest mesh. With no context mesh there is nothing to drop.
                    Array.Sort(distances, ids);

                    if (ids.Length > 0)
                        buildingsToExclude.Add(ids[0]);
                }
            }

            // Any context mesh whose nearest vertex is farther from the centre than the search
            // radius is excluded. For example, with a radius of 150, a mesh whose closest vertex
            // is 180 away is dropped. The Contains check keeps indexes from repeating here.
            for (int i = 0; i < contextMLMeshes.Count; i++)
            {
                g3.DMesh3 x = contextMLMeshes[i];
                double minDistance = Double.MaxValue;

                foreach (var vtx in x.Vertices())
                {
                    double distance = centerPoint.Distance(vtx);
                    if (distance < minDistance)
                        minDistance = distance;
                }

                if (minDistance > minRadius && !buildingsToExclude.Contains(i))
                    buildingsToExclude.Add(i);
            }

            List<g3.DMesh3> meshesToInclude = new List<g3.DMesh3>();

            for (int i = 0; i < contextMLMeshes.Count; i++)
            {
                if (!buildingsToExclude.Contains(i))
                    meshesToInclude.Add(contextMLMeshes[i]);
            }

            foreach (var m in meshesToInclude)
                g3.MeshEditor.Append(combinedMesh, m);

            // The building is appended after the kept context meshes, so combinedMesh always
            // includes it even when every context mesh is excluded.
            g3.MeshEditor.Append(combinedMesh, buildingMergesMesh);

            // The whole bound vector is replaced, x and y included, but only when the combined
            // mesh reaches lower or higher in z than the context surface.
            if (combinedMesh.CachedBounds.Min.z < contextMeshMinBounds.z)
                contextMeshMinBounds = combinedMesh.CachedBounds.Min;

            if (combinedMesh.CachedBounds.Max.z > contextMeshMaxBounds.z)
                contextMeshMaxBounds = combinedMesh.CachedBounds.Max;


            g3.DMeshAABBTree3 combinedMTree = new g3.DMeshAABBTree3(combinedMesh);
            combinedMTree.Build();


            // MaxValue means "no intersection found". If the meshes do not touch, the ground under
            // the building's centre stands in for it below, for the height and the inlet profile.
            double intersctnZ = Double.MaxValue;

            // With no context triangles the ground is taken as z 0. Otherwise the ground is the
            // lowest z of any segment where the context surface meets the combined mesh.
            if (contextMTree.Mesh.TriangleCount > 0)
            {
                if (contextMTree.TestIntersection(combinedMTree))
                {
                    try
                    {
                        foreach (g3.DMeshAABBTree3.SegmentIntersection part in contextMTree.FindAllIntersections(combinedMTree).Segments)
                        {
                            double minimumZ = Math.Min(part.point0.z, part.point1.z);
                            if (minimumZ < intersctnZ)
                                intersctnZ = minimumZ;
                        }
                    }
                    catch (Exception)
                    {
                        // If the intersection search throws, the lowest point of the context
                        // surface's bounds is used as the ground instead.
                        intersctnZ = contextMTree.Bounds.Min.z;
                    }
                }
            }
            else
            {
                intersctnZ = 0;
            }

            // The centre drops to the intersection when that is lower. For example, a centre at z
            // 2 with an intersection at 0.5 moves to 0.5.
            if (intersctnZ < centerPoint.z)
                centerPoint.z = intersctnZ;
            if (intersctnZ == Double.MaxValue)
                intersctnZ = centerPoint.z;


            // The recorded minimum bound is widened so that it never lies above the domain origin.
            if (centerPoint.z < contextMeshMinBounds.z)
                contextMeshMinBounds.z = centerPoint.z;


            // The full vertical span of the combined mesh. It becomes the domain's maximum
            // building height and the divisor for the average frontal width.
            double fullZExtent = combinedMesh.CachedBounds.Diagonal.Abs.z;

            // Height is recomputed from the ground to the combined top. Upstream is at least the height
            // and downstream at least twice the height, all rounded to 0.1. For example, a height
            // of 200 gives upstream 200 and downstream 400.
            height = Math.Round(Math.Max(height, hMultiplier * (combinedMesh.CachedBounds.Max.z - intersctnZ)), 1);
            upstream = Math.Round(Math.Max(upstream, height), 1);
            downstream = Math.Round(Math.Max(downstream, 2 * height), 1);

            // The four view directions are -x, -y and the two diagonals between them. Each pass
            // projects every combined-mesh vertex into a frame built on one direction and takes
            // the area of its 2D convex hull. The largest area is kept as the projected frontal
            // area.
            g3.Vector3f[] vectorDirections = new g3.Vector3f[]
            {
                new g3.Vector3f(-1, 0, 0),
                new g3.Vector3f(-0.5, -0.5, 0),
                new g3.Vector3f(0, -1, 0),
                new g3.Vector3f(-0.5, 0.5, 0),
            };

            g3.Vector3f pointOrigin = new g3.Vector3f(0, 0, 0);
            List<g3.Vector2d> vertices = new List<g3.Vector2d>();

            double maxHullArea = Double.MinValue;
            for (int i = 0; i < 4; i++)
            {
                g3.Frame3f coordinateFrame = new g3.Frame3f(pointOrigin, vectorDirections[i]);
                vertices = new List<g3.Vector2d>();
                foreach (g3.Vector3d vtx in combinedMesh.Vertices())
                {
                    g3.Vector2f vtxUV = coordinateFrame.ToPlaneUV(new g3.Vector3f(vtx), 2);
                    vertices.Add(new g3.Vector2d(vtxUV));
                }
                g3.ConvexHull2 hull = new g3.ConvexHull2(vertices, 0.001);
                double hullArea = hull.GetHullPolygon().Area;
                if (hullArea > maxHullArea)
                    maxHullArea = hullArea;
            }

            double combinedMaxHeight = fullZExtent;
            double projectedArea = maxHullArea;

            // The average frontal width (area divided by height), stored as FrontalWidth.
            double averageFrontalWidth = projectedArea / combinedMaxHeight;
            // Width needed to keep the blockage ratio. For example, an area of 6000, a ratio of
            // 0.1 and a height of 300 give 6000 / 0.1 / 300 = 200, so the width becomes max(300,
            // 200) = 300.
            double effectiveFrontalWidth = projectedArea / blockageRatio / height;

            width = Math.Round(Math.Max(height, effectiveFrontalWidth), 1);

            // The origin is the building centre after it has been moved onto the ground.
            Vertex origin = new Vertex(centerPoint.x, centerPoint.y, centerPoint.z);

            // Refinements are passed as null here and added at the end, once their boxes have been
            // sized from the final domain.
            DomainABL Domain = new DomainABL(origin, height, width, upstream, downstream, combinedMaxHeight, averageFrontalWidth, boundaryConditions, domainABLSettings, null);
            // Min and Max are set after construction, from the context bounds widened in the steps
            // above.
            Domain.Geometry.Min = new Vertex(contextMeshMinBounds.x, contextMeshMinBounds.y, contextMeshMinBounds.z);
            Domain.Geometry.Max = new Vertex(contextMeshMaxBounds.x, contextMeshMaxBounds.y, contextMeshMaxBounds.z);

            // The caller's list is edited in place and then assigned to the domain, replacing the
            // copy the constructor made.
            for (int i = 0; i < boundaryConditions.Count; i++)
            {
                BoundaryCondition bc = boundaryConditions[i];

                if (bc.Type == Utilities.BoundaryType.atmBoundaryLayerInlet ||
                    bc.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                {
                    // Uses the found ground level and the context surface as the terrain for each
                    // inlet's roughness.
                    bc.SetDirectional_z0(height, domainABLSettings.WindDirections,
                        intersctnZ, Domain.Geometry, contextMergesMesh);

                    boundaryConditions[i] = bc;
                }
            }

            Domain.BoundaryConditions = boundaryConditions;

            #region Refinement Geometry

            if (refinementGeometries != null && refinementGeometries.Count > 0)
            {
                g3.Vector3d minPoint = new g3.Vector3d(0, 0, 0);

                for (int i = 0; i < refinementGeometries.Count; i++)
                {
                    RefinementGeometry ref_x = refinementGeometries[i];

                    if (ref_x.Type == Utilities.RefinementGeometryType.GeometryBoundingBox)
                    {
                        // The local names cross over. refWidth becomes the box's height and
                        // refHeight its width, which is why they are stored back swapped further
                        // down.
                        double refHeight = 2 * ref_x.Width;
                        double refWidth = ref_x.Height;
                        double refLength = 2 * ref_x.Length;

                        // combinedMesh is reused and now holds only the geometries whose type
                        // contains an entry of GeometryToInclude. A geometry that matches two
                        // entries is appended twice.
                        combinedMesh = new g3.DMesh3();

                        for (int j = 0; j < geometries.Count; j++)
                        {
                            Geometry g = geometries[j];

                            var list = ref_x.GeometryToInclude;

                            foreach (var obj in list)
                            {
                                if (g.Attributes.Type.Contains(obj))
                                    g3.MeshEditor.Append(combinedMesh, g.MergedMesh.ToDMesh());
                            }
                        }

                        // These are the x and y extents of the footprint; the larger one is the
                        // starting size.
                        double refhmin = combinedMesh.CachedBounds.Width;
                        double refhmax = combinedMesh.CachedBounds.Height;
                        double refhg = Math.Max(refhmin, refhmax);
                        var refhzmax = combinedMesh.CachedBounds.Max.z;

                        // The refinement box sits at the domain origin's x and y, at z 0.
                        minPoint = new g3.Vector3d(origin.X, origin.Y, origin.Z);
                        minPoint.z = 0;

                        // Checks the wind angles strictly between 0 and 90 degrees. With 16
                        // directions that is 3 angles: 22.5, 45 and 67.5. The projected footprint
                        // at angle a is refhmax·cos a + refhmin·sin a, tried both ways round. For
                        // example, 100 by 60 at 45 degrees gives about 113.1. With fewer than 8
                        // directions the loop does not run.
                        int angles = (int)(Domain.Settings.WindDirections.Count / 4.0) - 1;
                        double specifiedAngle = 360.0 / Domain.Settings.WindDirections.Count;

                        for (int k = 0; k < angles; k++)
                        {
                            double currAngle = (k + 1) * specifiedAngle * Math.PI / 180.0;
                            refhg = Math.Max(refhg, refhmax * Math.Cos(currAngle) + refhmin * Math.Cos((Math.PI / 2.0) - (currAngle)));
                            refhg = Math.Max(refhg, refhmin * Math.Cos(currAngle) + refhmax * Math.Cos((Math.PI / 2.0) - (currAngle)));
                        }

                        // For example, an input Width of 20, Length of 30 and Height of 10, with a
                        // footprint of 113.1 and a top at 45, give refHeight 153.1, refLength
                        // 173.1 and refWidth 55.
                        refHeight += refhg;
                        refLength += refhg;
                        refWidth += refhzmax;

                        // When context geometry is included, the horizontal sizes are capped at
                        // 1.5 times the adjusted search radius. For example, a radius of 150 caps
                        // them at 225.
                        if (ref_x.GeometryToInclude.Contains("Context"))
                        {
                            refHeight = Math.Min(refHeight, 1.5 * minRadius);
                            refLength = Math.Min(refLength, 1.5 * minRadius);
                        }

                        Vertex minVtx = new Vertex(minPoint.x, minPoint.y, minPoint.z);
                        // The box spans half of refLength on each side of its origin, upstream and
                        // downstream.
                        ref_x.Box = new Box(minVtx, refWidth, refHeight, refLength / 2, refLength / 2);
                        ref_x.Width = refHeight;
                        ref_x.Height = refWidth;
                        ref_x.Length = refLength;
                        refinementGeometries[i] = ref_x;
                    }
                    else if (ref_x.Type == Utilities.RefinementGeometryType.LevelAboveGround)
                    {
                        // For this type, Height is read as a height above the top of the context
                        // surface. For example, 10 above a top at 35 becomes 45.
                        double refhzmin = ref_x.Height;

                        double refhzmax = contextMergesMesh.CachedBounds.Max.z;
                        refhzmin += refhzmax;

                        ref_x.Height = refhzmin;
                        refinementGeometries[i] = ref_x;
                    }
                }

                // Adds the sized refinements once per wind direction, using the final domain
                // sizes, which the LevelAboveGround type needs.
                Domain.Geometry.AddRefinementGeometry(refinementGeometries, domainABLSettings, origin, height, width, upstream, downstream);
            }

            #endregion
            
            return Domain;
        }
        #endregion
    }
}
