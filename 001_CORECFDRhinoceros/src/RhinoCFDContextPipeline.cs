/*
 * Connects the CFD kernel to Rhino. It asks the user to pick meshes, points, polysurfaces and a
 * data file, reads geometry and vegetation from named layers, and turns kernel results back into
 * Rhino meshes, curves and text for preview. Every preview goes through the one display conduit
 * the class creates, so the conduit holds what is drawn along with the legend range, variable
 * name, units and gradient that ColourMesh writes into it. A solution field is rebuilt per part as
 * a Rhino mesh by VisualiseSolutionField, coloured by ColourMesh, outlined by FindEdges and then
 * handed to Preview. Comfort roofs are picked as object ids by SelectComfortRoofSurfaces and later
 * sampled and triangulated by GetComfortRoofSurfaces. The Rhino picking methods return null when
 * the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Input;

using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Delaunay;

using RHCFD = CORE.CFD.Kernel;
using RHCFDEG = CORE.CFD.Kernel.EnsightGold;
using RHCFDENUM = CORE.CFD.Kernel.EnsightGold.Enums;
using RHCFDVTK = CORE.CFD.Kernel.VTK;
using RHUTIL = CORE.CFD.RhinoUtil.Utilities;

using RHCore = CORE.Library.Rhinoceros;
using CoreGeo = CORE.Library.Geometries;


namespace CORE.CFD.Rhinoceros {
    //------------------------------------------------------------
    // Main Interface
    //------------------------------------------------------------
    public class RhinoCFDContextPipeline : RHCFD.ICFDContextPipeline {
        #region Fields
        /// <summary>
        /// Created once in the constructor and shared by every preview, purge and bake call.
        /// ColourMesh also sets its legend range, variable name, units and gradient, so the legend
        /// follows the field coloured last.
        /// </summary>
        private CoreCFDDisplayConduit Conduit { get; set; }
        /// <summary>
        /// Tessellation settings copied from the shared utilities. GetComfortRoofSurfaces refers to
        /// the tolerance as this.tol, because a local variable named tol hides this field there,
        /// and uses these values to turn Brep edges into boundary polylines.
        /// </summary>
        private double
            tol = RHUTIL.tol,
            angTol = RHUTIL.angTol,
            minL = RHUTIL.minL,
            maxL = RHUTIL.maxL;
        private string
            meshName = RHUTIL.meshName,
            brepName = RHUTIL.brepName,
            extrName = RHUTIL.extrName,
            blockName = RHUTIL.blockName;
        #endregion

        #region Constructors
        /// <summary>
        /// The conduit is assigned at construction, so every provider and visualisation method can
        /// call it without a null check.
        /// </summary>
        public RhinoCFDContextPipeline() {
            Conduit = new CoreCFDDisplayConduit();
        }
        #endregion

        #region Providers

        // Provide a Preview for the current context...
        public void Preview(List<GeometryBase> Geometry, bool legend) {
            Conduit.Add(Geometry, legend);
        }

        /// <summary>
        /// Overload for 3D text. The i-th colour belongs to the i-th text, which is how
        /// VisualiseDomain builds the two lists.
        /// </summary>
        public void Preview(List<Text3d> Text3d, List<Color> TextColours, bool legend) {
            Conduit.Add(Text3d, TextColours, legend);
        }

        // Purge current context preview...
        public void PurgePreview() {
            Conduit.Purge();
        }

        // Bake the current geometry to the current context...
        public void BakeGeometry(bool drawMeshesOnly) {
            // Bakes into the active document, not into a document supplied by the caller.
            Conduit.Bake(RhinoDoc.ActiveDoc, drawMeshesOnly);
        }

        // Provide the Load Button Text...
        public string GetProbeButtonText() {
            return "Load meshes";
        }

        // Provide the Platform Icon to use...
        public Bitmap GetPlatformIcon() {
            return Properties.Resources.Rhino;
        }
        #endregion
        #region Selection methods

        // Load meshes for probe locations...
        public List<string> LoadProbeLocations() {
            // Ids are added in the same order as the selected objects, so inside the loop
            // meshGUIDs[i] is the id of probeMeshes[i].
            List<string> meshGUIDs = new List<string>();
            // A cancelled or failed pick returns null rather than an empty list, so callers must
            // check for null.
            if (RhinoGet.GetMultipleObjects("Select Meshes, location of vertices will be used as probe locations", false, ObjectType.Mesh, out ObjRef[] probeMeshes) != Result.Success) { return null; }
            if (probeMeshes == null || probeMeshes.Length < 1) { return null; }
            // One "x,y,z,description" string per vertex, the description being the id of the mesh
            // it came from, so that each mesh stays one probe set.
            List<string> probeLocations = new List<string>();
            for (int i = 0; i < probeMeshes.Length; i++) {
                meshGUIDs.Add(probeMeshes[i].ObjectId.ToString());
                Mesh probeMesh = probeMeshes[i].Mesh();
                for (int j = 0; j < probeMesh.Vertices.Count; j++) {
                    Point3d vertex = probeMesh.Vertices.Point3dAt(j);
                    // The invariant culture keeps the decimal separator a period in every locale,
                    // so the commas only separate fields. For example, vertex (1.5, 2, 0) of a
                    // mesh with id G gives "1.5,2,0,G".
                    probeLocations.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", vertex.X, vertex.Y, vertex.Z, meshGUIDs[i]));
                }
            }
            // The count reported is the number of meshes, not the number of probe vertices.
            if (meshGUIDs.Count > 0) { RhinoApp.WriteLine("Successfully selected " + meshGUIDs.Count + " meshes."); }
            else { RhinoApp.WriteLine("No meshes selected!"); }
            return probeLocations;
        }

        /// <summary>
        /// Returns an empty list, never null, when the dialog is cancelled. It keeps only names of
        /// files that exist at the time of the check. ShowDialog returns a nullable bool, which is
        /// why it is compared with true.
        /// </summary>
        public List<string> GetWindDataFromFile() {
            List<string> filePaths = new List<string>();
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog {
                Multiselect = false,
                Filter = "CSV (Comma delimited), Text files (Tab delimited) (*.csv; *.stat; *.txt)|*.csv; *.stat; *.txt| All files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            if (openFileDialog.ShowDialog() == true) {
                string[] fileNames = openFileDialog.FileNames;
                if (fileNames.Length > 0) {
                    foreach (string fileName in fileNames) {
                        if (fileName.Length > 0) {
                            if (System.IO.File.Exists(fileName)) { filePaths.Add(fileName); }
                        }
                    }
                }
            }
            return filePaths;
        }

        // Pick result planes origin, can cancel operation as not important...
        public List<CoreGeo.Vertex> SelectPlanesOrigin() {
            List<CoreGeo.Vertex> origins = new List<CoreGeo.Vertex>();
            // A cancelled pick or an empty selection returns null. Otherwise each picked point
            // object becomes one origin, in pick order.
            if (RhinoGet.GetMultipleObjects("Select points for result planes location", false, ObjectType.Point, out ObjRef[] probePoints) != Result.Success) { return null; }
            if (probePoints == null || probePoints.Length < 1) { return null; }
            Point3d point = Point3d.Unset;
            for (int i = 0; i < probePoints.Length; i++) {
                point = probePoints[i].Point().Location;
                // Converted to the kernel's vertex type before it leaves the method.
                origins.Add(RHCore.CoordToCore.ToCoreVertex(point));
            }
            if (origins.Count > 0) { RhinoApp.WriteLine("Successfully selected " + origins.Count + " points."); }
            else {
                RhinoApp.WriteLine("No points selected, using the global origin...");
                origins.Add(new CoreGeo.Vertex(0.0, 0.0, 0.0));
            }
            return origins;
        }

        // Load geometry from the matching layers...
        public List<RHCFD.Geometry> GetInputGeometry(List<RHCFD.GeometryAttributes> attributes, List<string> layerNames) {
            List<RHCFD.Geometry> geometryList = new List<RHCFD.Geometry>();
            List<string> layerIds = new List<string>();
            RhinoDoc modelManager = RhinoDoc.ActiveDoc;
            ObjectTable objectTable = modelManager.Objects;
            // Non-deleted layers sorted by name, so matching layers are found alphabetically, and
            // that order sets the order of the returned geometry.
            List<Layer> layers = modelManager.Layers.Where(bb => !bb.IsDeleted).OrderBy(aa => aa.Name).ToList();

            // Layers are selected by name as for vegetation...
            foreach (string name in layerNames) {
                foreach (Layer layer in layers) {
                    // Matching is by substring. A requested name "Build" matches both "Build" and
                    // "Buildings", and a layer matched by two requested names is listed twice.
                    if (layer.Name.Contains(name)) { layerIds.Add(layer.Name); }
                }
            }

            // Each attribute loads its layer once, with its own outlines and merged mesh...
            bool[] loadedData = new bool[attributes.Count];
            // An attribute is loaded only when its Name equals a matched layer name exactly.
            // loadedData stops a layer listed twice from being loaded twice for the same
            // attribute.
            foreach (string id in layerIds) {
                for (int j = 0; j < attributes.Count; j++) {
                    RHCFD.GeometryAttributes attrib = attributes[j];
                    if (id == attrib.Name && !loadedData[j]) {
                        List<CoreGeo.Polyline> edges = new List<CoreGeo.Polyline>();
                        CoreGeo.Mesh merged = new CoreGeo.Mesh();
                        // Fresh edges and merged objects are passed by ref for each attribute,
                        // then passed with the returned meshes into the new Geometry.
                        List<CoreGeo.Mesh> meshes = RHUTIL.LoadMeshesFromLayer(attrib.Name, attrib.Type, attrib.MeshSize, objectTable, ref edges, ref merged, null);
                        geometryList.Add(new RHCFD.Geometry(attrib, meshes, edges, merged));
                        loadedData[j] = true;
                    }
                }
            }

            // Attributes whose names match no layer are left out, so the result can be shorter
            // than attributes.
            return geometryList;
        }

        // Load vegetation from the matching layers...
        public List<RHCFD.Vegetation> GetInputVegetation(List<RHCFD.VegetationAttributes> attributes, List<string> layerNames) {
            // Create required List...
            List<RHCFD.Vegetation> vegetationList = new List<RHCFD.Vegetation>();

            // List of layer IDs and Names...
            List<string> layerIds = new List<string>();

            // The polylines for all the the vegetations...
            List<CoreGeo.Polyline> treeExtraAllPolylines = new List<CoreGeo.Polyline>();

            // Active document...
            RhinoDoc modelManager = RhinoDoc.ActiveDoc;

            // object table...
            ObjectTable objectTable = modelManager.Objects;

            // Use linq to select all relevant layers...
            List<Layer> layers = modelManager.Layers.Where(bb => !bb.IsDeleted).OrderBy(aa => aa.Name).ToList();

            // Select relevant layers...
            foreach (string name in layerNames) {
                foreach (Layer layer in layers) {
                    string layerName = layer.Name;
                    // Same substring rule as in GetInputGeometry: a layer matched by several
                    // requested names appears several times in layerIds.
                    if (layerName.Contains(name)) { layerIds.Add(layerName); }
                }
            }

            // Bool array...
            bool[] loadedData = new bool[attributes.Count];

            // Replaced by each attribute's MeshSize before it is used.
            double meshSize = 15.0;
            CoreGeo.Mesh treeBounds = new CoreGeo.Mesh();
            CoreGeo.Mesh top = new CoreGeo.Mesh();
            foreach (string id in layerIds) {
                for (int j = 0; j < attributes.Count; j++) {
                    RHCFD.VegetationAttributes attrib = attributes[j];
                    // An attribute loads only on an exact name match, and only once, through the
                    // same loadedData guard as for geometry.
                    if (id == attrib.Name && !loadedData[j]) {
                        meshSize = attrib.MeshSize;
                        // treeBounds and top are replaced for each attribute, so each Vegetation
                        // gets its own bounds and top mesh. treeExtraAllPolylines is created once
                        // before the loops, and that same list is passed to every load and every
                        // Vegetation.
                        treeBounds = new CoreGeo.Mesh();
                        top = new CoreGeo.Mesh();
                        List<CoreGeo.Mesh> meshes = new List<CoreGeo.Mesh>();
                        meshes = RHUTIL.LoadMeshesFromLayer(attrib.Name, attrib.Type, meshSize, objectTable, ref treeExtraAllPolylines, ref treeBounds, null);

                        List<CoreGeo.Mesh> topMeshes = new List<CoreGeo.Mesh>();
                        // Builds the top surface from the loaded meshes. Both the returned list
                        // and the ref top mesh go into the Vegetation.
                        topMeshes = RHUTIL.GenerateVegetationTopSurface(meshes, ref top);
                        RHCFD.Vegetation vegetation = new RHCFD.Vegetation(attrib, meshes, treeExtraAllPolylines, topMeshes, treeBounds, top);
                        if (vegetation != null) {
                            vegetationList.Add(vegetation);
                            loadedData[j] = true;
                        }
                    }
                }
            }

            // Holds one Vegetation per loaded attribute, in the order its layer was found.
            return vegetationList;
        }

        // Select meshes to extract values from for Comfort...
        public List<Guid> SelectComfortRoofSurfaces() {
            List<Guid> surfaceIds = new List<Guid>();
            // A cancelled pick or an empty selection returns null. Only ids are kept, and
            // GetComfortRoofSurfaces resolves them again later.
            if (RhinoGet.GetMultipleObjects("Select polysurfaces to extract comfort values", false, ObjectType.Brep, out ObjRef[] probeBreps) != Result.Success) { return null; }
            if (probeBreps == null || probeBreps.Length < 1) { return null; }
            for (int i = 0; i < probeBreps.Length; i++) { surfaceIds.Add(probeBreps[i].ObjectId); }
            if (surfaceIds.Count > 0) { RhinoApp.WriteLine("Successfully selected " + surfaceIds.Count + " surfaces."); }
            else { RhinoApp.WriteLine("No surfaces selected!"); }
            return surfaceIds;
        }
        // Calculate node positions for sample region for values extraction...
        public List<RHCFD.PostProcessingGeometry> GetComfortRoofSurfaces(List<Guid> ObjectIds) {
            List<RHCFD.PostProcessingGeometry> postProcessingGeometries = new List<RHCFD.PostProcessingGeometry>();

            List<Brep> breps = new List<Brep>();
            for (int i = 0; i < ObjectIds.Count; i++) {
                // Ids that no longer resolve to a Brep are skipped, so the result may hold fewer
                // entries than ObjectIds.
                Brep surface = new ObjRef(ObjectIds[i]).Brep();
                if (surface != null) { breps.Add(surface); }
            }

            // Every result shares this name and the ComfortRoof type, with one
            // PostProcessingGeometry per Brep.
            string name = "ComfortAnalysisRoofs";
            RHCFD.Utilities.PostProcessingType type = RHCFD.Utilities.PostProcessingType.ComfortRoof;
            // tolerance is the sample spacing (0.5). The local tol (0.07) decides both whether a
            // grid point lies on the Brep and whether it is too close to an edge. offPoints (0.05)
            // is how far the extra boundary rows sit from the edges, and offSet is the tolerance
            // given to Curve.Offset.
            double tolerance = 0.5;
            double offSet = 0.001;
            double tol = 0.07;
            double offPoints = 0.05;

            int Xdir = 1;
            int Ydir = 1;

            Point3d minPoint = Point3d.Unset;
            Point3d evalPoint = Point3d.Unset;

            double u = 0.0;
            double v = 0.0;
            double t = 0.0;

            foreach (Brep brep in breps) {
                List<Point3d> samplePoints = new List<Point3d>();
                BrepEdgeList edges = brep.Edges;
                List<CoreGeo.Polyline> boundaries = new List<CoreGeo.Polyline>();
                foreach (BrepEdge edge in edges) {
                    // Each edge is also kept as a kernel polyline, made with the class
                    // tessellation fields, and these form the boundaries stored with the result.
                    var polyline = ((Curve)edge).ToPolyline(this.tol, angTol, minL, maxL).ToPolyline();
                    boundaries.Add(RHCore.CurveToCore.ToCorePolyline(polyline));
                }

                foreach (BrepFace face in brep.Faces) {
                    // A single non-planar face stops the whole call with an exception, so no
                    // result is returned for any Brep.
                    if (!face.IsPlanar()) { throw new Exception("Brep Face is not planar!"); }
                    face.GetSurfaceSize(out double Xsize, out double Ysize);
                    // Both parameter directions are reset to 0..1, so a grid position becomes a
                    // fraction of the face's size.
                    face.SetDomain(0, new Interval(0.0, 1.0));
                    face.SetDomain(1, new Interval(0.0, 1.0));

                    // Grid counts come from the size. A 10 x 4 face gives Xdir 20 and Ydir 8, that
                    // is 21 x 9 points with u = j / 20 and v = i / 8, one every 0.5 units.
                    Xdir = Convert.ToInt32(Math.Round(Xsize / tolerance));
                    Ydir = Convert.ToInt32(Math.Round(Ysize / tolerance));
                    for (int i = 0; i < Ydir + 1; i++) {
                        for (int j = 0; j < Xdir + 1; j++) {
                            u = Convert.ToDouble(j) / (Xsize / tolerance);
                            v = Convert.ToDouble(i) / (Ysize / tolerance);
                            // PointAt evaluates the untrimmed surface. A point in a trimmed-away
                            // area has its closest Brep point on the trim edge, usually farther
                            // than tol away, and is dropped.
                            evalPoint = face.PointAt(u, v);
                            if (evalPoint != Point3d.Unset) {
                                minPoint = brep.ClosestPoint(evalPoint);
                                if (minPoint.DistanceTo(evalPoint) < tol) {
                                    // Points within tol of any edge are dropped here because the
                                    // edges get their own evenly spaced points below. This keeps
                                    // near-duplicate nodes out of the triangulation.
                                    bool checkOverlap = false;

                                    // Edge evaluation...
                                    foreach (BrepEdge edge in edges) {
                                        ((Curve)edge).ClosestPoint(minPoint, out t);
                                        if (((Curve)edge).PointAt(t).DistanceTo(minPoint) < tol) {
                                            checkOverlap = true;
                                            break;
                                        }
                                    }
                                    if (!checkOverlap) { samplePoints.Add(minPoint); }
                                }
                            }
                        }
                    }
                }

                // The Brep edges are joined into longer curves, and each curve is divided every
                // tolerance / 2 (0.25 units) with its end points included.
                Curve[] boundaryCurves = Curve.JoinCurves(edges);
                foreach (Curve curve in boundaryCurves) {
                    double[] curveCenter = curve.DivideByLength(tolerance / 2, true);
                    for (int j = 0; j < curveCenter.Length; j++) {
                        Point3d point = curve.PointAt(curveCenter[j]);
                        samplePoints.Add(point);
                    }

                    // Duplicate curves just outside the boundary edges
                    Curve[] offCurvesPos = curve.Offset(Plane.WorldXY, offPoints, offSet, CurveOffsetCornerStyle.Sharp);
                    // Points along the copy offset by +offPoints, spaced the same way as on the
                    // boundary itself.
                    foreach (Curve curvePos in offCurvesPos) {
                        double[] curveCenterPos = curvePos.DivideByLength(tolerance / 2, true);
                        for (int j = 0; j < curveCenterPos.Length; j++) {
                            Point3d point = curvePos.PointAt(curveCenterPos[j]);
                            samplePoints.Add(point);
                        }
                    }
                    // A second copy at -offPoints lies on the opposite side. Together with the
                    // points on the edge, this gives three close rows across each boundary. Both
                    // offsets are made in the World XY plane.
                    Curve[] offCurvesNeg = curve.Offset(Plane.WorldXY, -offPoints, offSet, CurveOffsetCornerStyle.Sharp);
                    foreach (Curve curveNeg in offCurvesNeg) {
                        double[] curveCenterNeg = curveNeg.DivideByLength(tolerance / 2, true);
                        for (int j = 0; j < curveCenterNeg.Length; j++) {
                            Point3d point = curveNeg.PointAt(curveCenterNeg[j]);
                            samplePoints.Add(point);
                        }
                    }
                }

                // Node2List keeps the X and Y of each sample point, so the Delaunay triangulation
                // is made in plan view. Solve_Faces finds the triangles and Solve_Mesh builds a
                // mesh from them.
                Node2List list = new Node2List(samplePoints);

                Mesh mesh = new Mesh();
                List<Face> faces = new List<Face>();
                faces = Solver.Solve_Faces(list, tol);
                Mesh delaunayMesh = Solver.Solve_Mesh(list, tol, ref faces);

                // Vertices are the sample points in their original order and at their full
                // heights. Only the faces are copied from the Delaunay mesh, so face indices refer
                // to positions in samplePoints.
                mesh.Vertices.AddVertices(samplePoints);
                mesh.Faces.AddFaces(delaunayMesh.Faces);
                mesh.Normals.ComputeNormals();
                mesh.Compact();

                // The Rhino mesh is converted to the kernel mesh type and stored together with the
                // edge polylines collected earlier.
                CoreGeo.Mesh comfortMesh = RHCore.MeshToCore.ToCoreMesh(mesh);

                RHCFD.PostProcessingGeometry postProcessingGeometry = new RHCFD.PostProcessingGeometry(name, type, comfortMesh, boundaries);
                postProcessingGeometries.Add(postProcessingGeometry);
            }
            return postProcessingGeometries;
        }

        // Get Forces Point from selection or just as origin if cancelled...
        public CoreGeo.Vertex SelectForcesOrigin() {
            CoreGeo.Vertex forcesPoint = new CoreGeo.Vertex(0.0, 0.0, 0.0);
            Point3d point = Point3d.Unset;
            // A cancelled pick or an unset point returns null. The zero vertex created above is
            // returned only through a successful pick, after it is overwritten.
            if (RhinoGet.GetPoint("Select a point to calculate Forces and Moments", false, out point) != Result.Success) { return null; }
            if (point == Point3d.Unset) { return null; }
            forcesPoint = RHCore.CoordToCore.ToCoreVertex(point);
            RhinoApp.WriteLine("Successfully selected point: " + forcesPoint);
            return forcesPoint;
        }

        // Get set of Layers in the Rhino Document...
        public Dictionary<Guid, string> GetRhinoLayers(out string units) {
            Dictionary<Guid, string> layerNames = new Dictionary<Guid, string>();

            RhinoApp.WriteLine("Reading Layers to use in the CFD simulation...");
            LayerTable layers = RhinoDoc.ActiveDoc.Layers;
            // The unit system name of the active document is returned through units alongside the
            // layers.
            units = RhinoDoc.ActiveDoc.GetUnitSystemName(true, true, true, true);

            Guid layerId = Guid.Empty;
            // Layers are visited by table index. Deleted layers are skipped, and each remaining
            // layer is keyed by its Id, so two layers with the same name both appear.
            for (int i = 0; i < layers.Count; i++) {
                Layer layer = layers.FindIndex(i);
                layerId = layer.Id;
                if (layer.IsDeleted) { continue; }
                layerNames[layerId] = layer.Name;
            }
            return layerNames;
        }
        #endregion
        #region Visualisations

        /// <summary>
        /// Each part selected in Parts becomes its own Rhino mesh, and all meshes plus their crease
        /// lines go to the conduit in one Preview call. MinValue and MaxValue are passed by ref
        /// into ColourMesh, which may replace them with the variable's range. With Variable null,
        /// the parts stay white and the range is untouched.
        /// </summary>
        public void VisualiseSolutionField(RHCFD.UIGeometry Geometry, List<RHCFD.Part> Parts, RHCFD.Colour.Gradient Gradient, ref double MinValue, ref double MaxValue, RHCFD.Variable Variable = null, bool ShowLegend = false) {
            List<Mesh> solutionMeshMerged = new List<Mesh>();

            int numberOfVertexNodes = 1;
            List<int> vertexElement;

            int vertexElementSize;
            string vertexElementType;

            Mesh mesh;
            Rhino.Geometry.Point3f vertexCoordinate;
            double[] pt;
            MeshFace meshFace;
            int startPoint;
            int[] meshFaceConnectivity;
            List<Line> edges = new List<Line>();

            /* Components for EnsightGold */
            bool isEnsightGold = false;
            RHCFDEG.EnsightGoldPart egPart = null;

            /* Components for VTK */
            RHCFDVTK.VTKPart vtkPart = null;

            // Parts only filters by PartNumber; the mesh data always comes from
            // Geometry.GeometryParts.
            foreach (RHCFD.Part part in Geometry.GeometryParts) {
                /* Don't show meshes not selected by the user. */
                if (Parts.Where(a => a.PartNumber == part.PartNumber).ToList().Count == 0) { continue; }

                /* Process merged mesh */
                if (part.GetType() == typeof(RHCFDEG.EnsightGoldPart)) {
                    // The format is decided per part from its runtime type and then steers both
                    // the vertex and the element reading below and the lookups in ColourMesh.
                    isEnsightGold = true;
                    egPart = (RHCFDEG.EnsightGoldPart)part;
                } else if (part.GetType() == typeof(RHCFDVTK.VTKPart)) {
                    isEnsightGold = false;
                    vtkPart = (RHCFDVTK.VTKPart)part;
                }

                /* Create empty mesh */
                mesh = new Mesh();

                if (isEnsightGold) {
                    /* Process vertices */
                    for (int i = 0; i < egPart.X.Count; i++) {
                        vertexCoordinate = new Rhino.Geometry.Point3f(egPart.X[i], egPart.Y[i], egPart.Z[i]);
                        mesh.Vertices.Add(vertexCoordinate);
                    }
                } else {
                    /* Process vertices */
                    for (int i = 0; i < vtkPart.Points.Count; i++) {
                        pt = vtkPart.Points[i];
                        vertexCoordinate = new Rhino.Geometry.Point3f((float)pt[0], (float)pt[1], (float)pt[2]);
                        mesh.Vertices.Add(vertexCoordinate);
                    }
                }

                /* Process elements, */
                if (isEnsightGold) {
                    for (int i = 0; i < egPart.ElementCount.Count; i++) {
                        vertexElementType = egPart.ElementCount.ElementAt(i).Key;
                        vertexElementSize = egPart.ElementCount[vertexElementType];
                        vertexElement = egPart.Elements[vertexElementType];
                        // The element type name is parsed into an enum whose integer value is the
                        // number of nodes per element, used as the stride; only tria3 and quad4
                        // become faces (bar3 and tetra4 share their node counts), other types are
                        // skipped.
                        numberOfVertexNodes = (int)(RHCFDENUM.ElementType)Enum.Parse(typeof(RHCFDENUM.ElementType), vertexElementType);

                        /* Tri's and Quad's, create borders of mesh */
                        for (int j = 0; j < vertexElementSize; j++) {
                            // Connectivity is flat, with numberOfVertexNodes entries per element,
                            // and EnsightGold indices are 1-based, hence the - 1. For tria3,
                            // element j = 2 starts at entry 6 and uses entries 6, 7 and 8, each
                            // minus 1 as vertex index.
                            startPoint = j * numberOfVertexNodes;
                            if (vertexElementType == "tria3") {
                                meshFace = new MeshFace(vertexElement[startPoint] - 1, vertexElement[startPoint + 1] - 1, vertexElement[startPoint + 2] - 1);
                                mesh.Faces.AddFace(meshFace);
                            } else if (vertexElementType == "quad4") {
                                meshFace = new MeshFace(vertexElement[startPoint] - 1, vertexElement[startPoint + 1] - 1, vertexElement[startPoint + 2] - 1, vertexElement[startPoint + 3] - 1);
                                mesh.Faces.AddFace(meshFace);
                            }
                        }
                    }
                } else {
                    // VTK cell indices are 0-based and used as they are. Cells with 3 or 4 nodes
                    // become faces and all other cells are skipped.
                    for (int i = 0; i < vtkPart.Cells.Count; i++) {
                        meshFaceConnectivity = vtkPart.Cells[i];
                        if (meshFaceConnectivity.Length == 3) {
                            meshFace = new MeshFace(meshFaceConnectivity[0], meshFaceConnectivity[1], meshFaceConnectivity[2]);
                            mesh.Faces.AddFace(meshFace);
                        } else if (meshFaceConnectivity.Length == 4) {
                            meshFace = new MeshFace(meshFaceConnectivity[0], meshFaceConnectivity[1], meshFaceConnectivity[2], meshFaceConnectivity[3]);
                            mesh.Faces.AddFace(meshFace);
                        }
                    }
                }

                // Every vertex starts white so ColourMesh can set colours by index, and vertices
                // that receive no value stay white.
                mesh.VertexColors.CreateMonotoneMesh(Color.FromArgb(255, Color.White));

                /* Colour Mesh */
                if (Variable != null) { mesh = ColourMesh(part, Variable, mesh, isEnsightGold, Gradient, ref MinValue, ref MaxValue); }

                mesh.Normals.ComputeNormals();
                mesh.Compact();
                // Crease lines from every part are gathered into one list, using a 30 degree
                // threshold between neighbouring face normals.
                edges.AddRange(FindEdges(mesh, 30));

                // Parts that produced no faces are not shown.
                if (mesh.Faces.Count > 0) { solutionMeshMerged.Add(mesh); }
            }

            List<GeometryBase> meshesToDisplay = new List<GeometryBase>();

            foreach (Mesh m in solutionMeshMerged) {
                meshesToDisplay.Add(m);
            }

            foreach (Line line in edges) {
                // Lines are sent as NURBS curves because Preview takes GeometryBase and a Line is
                // not one.
                meshesToDisplay.Add(line.ToNurbsCurve());
            }

            Preview(meshesToDisplay, ShowLegend);
        }

        /// <summary>
        /// Returns the lines of edges shared by exactly two faces whose normals differ by more than
        /// Angle degrees. Boundary edges with one face and edges with three or more faces are
        /// skipped. For example, Angle 30 becomes about 0.5236 radians, so faces whose normals
        /// differ by 45 degrees give a line and faces at 10 degrees do not.
        /// </summary>
        private static List<Line> FindEdges(Mesh Ms, double Angle) {
            List<Line> Edges = new List<Line>();

            /* Convert the angle from degress to radians */
            Angle = Angle * Math.PI / 180;

            // Face normals are computed here because the angle test reads them, and the caller
            // only computed vertex normals.
            Ms.FaceNormals.ComputeFaceNormals();

            for (int i = 0; i < Ms.TopologyEdges.Count; i++) {
                int[] joint_faces = Ms.TopologyEdges.GetConnectedFaces(i);
                if (joint_faces.Length != 2) { continue; }
                if (Vector3d.VectorAngle(Ms.FaceNormals[joint_faces[0]], Ms.FaceNormals[joint_faces[1]]) <= Angle) { continue; }
                Edges.Add(Ms.TopologyEdges.EdgeLine(i));
            }

            return (Edges);
        }

        /// <summary>
        /// Works out one value per vertex of this part from Variable, maps each value through the
        /// gradient and writes it into the mesh's vertex colours, then returns the same mesh. Part
        /// and Variable must be of the format given by isEnsightGold, otherwise the casts below
        /// throw.
        /// </summary>
        private Mesh ColourMesh(RHCFD.Part Part, RHCFD.Variable Variable, Mesh mesh, bool isEnsightGold, RHCFD.Colour.Gradient gradient, ref double MinValue, ref double MaxValue) {
            /* EnsightGold */
            RHCFDEG.EnsightGoldPart egPart = null;
            RHCFDEG.EnsightGoldVariable egVariable = null;

            /* VTK */
            RHCFDVTK.VTKVariable vtkVariable = null;

            if (isEnsightGold) {
                egPart = (RHCFDEG.EnsightGoldPart)Part;
                egVariable = (RHCFDEG.EnsightGoldVariable)Variable;
            } else {
                _ = (RHCFDVTK.VTKPart)Part;
                vtkVariable = (RHCFDVTK.VTKVariable)Variable;
            }
            // localMesh refers to the same mesh object as the argument, so the colours are written
            // into the caller's mesh.
            Mesh localMesh = mesh;

            MeshFace meshFace;
            List<float> scalarValuesFloat = new List<float>();
            List<float> vectorValuesXFloat = new List<float>(), vectorValuesYFloat = new List<float>(), vectorValuesZFloat = new List<float>();
            List<double> scalarValuesDouble = new List<double>();
            List<double[]> vectorValuesDouble = new List<double[]>();

            // double.MinValue and double.MaxValue act as "not set" markers, and otherwise the
            // caller's range is kept. Names containing LAWSON, Lawson, NEN8100, Davenport or
            // London always take the variable's own Min and Max.
            if (MinValue == double.MinValue || Variable.Name.Contains("LAWSON") || Variable.Name.Contains("Lawson") || Variable.Name.Contains("NEN8100") || Variable.Name.Contains("Davenport") || Variable.Name.Contains("London")) {
                MinValue = Variable.Min;
            }

            if (MaxValue == double.MaxValue || Variable.Name.Contains("LAWSON") || Variable.Name.Contains("Lawson") || Variable.Name.Contains("NEN8100") || Variable.Name.Contains("Davenport") || Variable.Name.Contains("London")) {
                MaxValue = Variable.Max;
            }

            // The chosen range, name, units and gradient go to the conduit so the legend matches
            // the colours below.
            Conduit.MinValue = MinValue;
            // Because MinValue and MaxValue are ref, a range taken from the variable here also
            // becomes the caller's range for later parts.
            Conduit.MaxValue = MaxValue;
            Conduit.Variable = Variable.Name;
            Conduit.Units = Variable.Units;
            Conduit.m_Gradient = gradient;

            /* Time */
            int Time = Variable.CurrentTime;
            // CurrentTime counts the steps from 0, while EnsightGold values are keyed by the files'
            // step numbers, so the key is the step number at that position.
            Dictionary<int, List<float>> steps = isEnsightGold ? egVariable.Scalar.Concat(egVariable.VectorX).Where(a => a.Key == Part.PartNumber).SelectMany(a => a.Value.Values).FirstOrDefault() : null;
            // Example: with step keys 1, 2 and 3 and CurrentTime 0, Time becomes 1. If CurrentTime
            // is not below the number of steps, it is kept unchanged as the key.
            if (steps != null && Time < steps.Count) { Time = steps.Keys.OrderBy(k => k).ElementAt(Time); }

            /* Node values for scalar & vector fields. */
            double[] vector;
            double incrementValue;
            List<double> nodeValues = new List<double>();
            List<int> numberOfAddedElements = new List<int>();
            string dataObject = string.Empty;
            // Variable.Type selects one of four cases by exact string. Any other type leaves
            // nodeValues empty, and the mesh stays white.
            if (Variable.Type.Equals("scalar per node")) {
                if (isEnsightGold) {
                    /* Check variables dictionary for matching number of elements. */
                    if (egVariable.Scalar.ContainsKey(Part.PartNumber)) {
                        dataObject = "coordinates";
                        // EnsightGold values are looked up by part, then by data object
                        // ("coordinates" for per-node data), then by time key.
                        scalarValuesFloat = egVariable.Scalar[Part.PartNumber][dataObject][Time];
                        // Values are used only when there is exactly one per vertex; otherwise no
                        // vertex is coloured.
                        if (scalarValuesFloat.Count == localMesh.Vertices.Count) {
                            for (int i = 0; i < localMesh.Vertices.Count; i++) {
                                incrementValue = scalarValuesFloat[i];
                                nodeValues.Add(incrementValue);
                            }
                        }
                    }
                } else {
                    if (vtkVariable.Scalar.ContainsKey(Part.PartNumber)) {
                        scalarValuesDouble = vtkVariable.Scalar[Part.PartNumber];
                        if (scalarValuesDouble.Count == localMesh.Vertices.Count) {
                            for (int i = 0; i < localMesh.Vertices.Count; i++) {
                                incrementValue = scalarValuesDouble[i];
                                nodeValues.Add(incrementValue);
                            }
                        }
                    }
                }

            } else if (Variable.Type.Equals("vector per node")) {
                if (isEnsightGold) {
                    if (egVariable.VectorX.ContainsKey(Part.PartNumber) && egVariable.VectorY.ContainsKey(Part.PartNumber) && egVariable.VectorZ.ContainsKey(Part.PartNumber)) {
                        dataObject = "coordinates";
                        vectorValuesXFloat = egVariable.VectorX[Part.PartNumber][dataObject][Time];
                        vectorValuesYFloat = egVariable.VectorY[Part.PartNumber][dataObject][Time];
                        vectorValuesZFloat = egVariable.VectorZ[Part.PartNumber][dataObject][Time];
                        if (vectorValuesXFloat.Count == localMesh.Vertices.Count && vectorValuesYFloat.Count == localMesh.Vertices.Count && vectorValuesZFloat.Count == localMesh.Vertices.Count) {
                            for (int i = 0; i < localMesh.Vertices.Count; i++) {
                                // Vector fields are shown by magnitude, so (3, 4, 0) gives 5.
                                incrementValue = new CoreGeo.Vector(vectorValuesXFloat[i], vectorValuesYFloat[i], vectorValuesZFloat[i]).Magnitude;
                                nodeValues.Add(incrementValue);
                            }
                        }
                    }
                } else {
                    if (vtkVariable.Vector.ContainsKey(Part.PartNumber)) {
                        vectorValuesDouble = vtkVariable.Vector[Part.PartNumber];
                        if (vectorValuesDouble.Count == localMesh.Vertices.Count) {
                            for (int i = 0; i < localMesh.Vertices.Count; i++) {
                                vector = vectorValuesDouble[i];
                                if (vector.Length == 3) {
                                    incrementValue = new CoreGeo.Vector(vector[0], vector[1], vector[2]).Magnitude;
                                    nodeValues.Add(incrementValue);
                                }
                            }
                        }
                    }
                }

            } else if (Variable.Type.Equals("scalar per element")) {
                if (isEnsightGold) {
                    // totalElements counts every element, including types that were not turned
                    // into faces. The values are therefore used only when every element became a
                    // face and faces line up one to one with elements.
                    int totalElements = 0;
                    foreach (KeyValuePair<string, int> elementData in egPart.ElementCount) {
                        totalElements += elementData.Value;
                    }
                    // addedElements walks the faces in the order VisualiseSolutionField added
                    // them, element type by element type in ElementCount order.
                    int addedElements = 0;
                    if (totalElements == localMesh.Faces.Count && egVariable.Scalar.ContainsKey(Part.PartNumber)) {
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues.Add(0.0);
                            numberOfAddedElements.Add(0);
                        }
                        for (int i = 0; i < egVariable.Scalar[Part.PartNumber].Count; i++) {
                            dataObject = egPart.ElementCount.ElementAt(i).Key;
                            scalarValuesFloat = egVariable.Scalar[Part.PartNumber][dataObject][Time];
                            for (int j = 0; j < egPart.ElementCount[dataObject]; j++) {
                                // Each element value is added to the three or four corner vertices
                                // of its face, and each corner's visit is counted.
                                meshFace = localMesh.Faces[addedElements];
                                incrementValue = scalarValuesFloat[j];
                                nodeValues[meshFace.A] += incrementValue; numberOfAddedElements[meshFace.A] += 1;
                                nodeValues[meshFace.B] += incrementValue; numberOfAddedElements[meshFace.B] += 1;
                                nodeValues[meshFace.C] += incrementValue; numberOfAddedElements[meshFace.C] += 1;
                                if (meshFace.IsQuad) { nodeValues[meshFace.D] += incrementValue; numberOfAddedElements[meshFace.D] += 1; }
                                addedElements++;
                            }
                        }
                        // Each vertex ends at the mean of its faces, so a vertex shared by faces
                        // with values 2 and 4 becomes 3.
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues[i] /= numberOfAddedElements[i];
                        }
                    }
                } else {
                    // VTK per-element data needs exactly one value per face, taken in the same
                    // order as the cells that became faces.
                    if (vtkVariable.Scalar.ContainsKey(Part.PartNumber) && vtkVariable.Scalar[Part.PartNumber].Count == localMesh.Faces.Count) {
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues.Add(0.0);
                            numberOfAddedElements.Add(0);
                        }
                        scalarValuesDouble = vtkVariable.Scalar[Part.PartNumber];
                        for (int i = 0; i < scalarValuesDouble.Count; i++) {
                            meshFace = localMesh.Faces[i];
                            incrementValue = scalarValuesDouble[i];
                            nodeValues[meshFace.A] += incrementValue; numberOfAddedElements[meshFace.A] += 1;
                            nodeValues[meshFace.B] += incrementValue; numberOfAddedElements[meshFace.B] += 1;
                            nodeValues[meshFace.C] += incrementValue; numberOfAddedElements[meshFace.C] += 1;
                            if (meshFace.IsQuad) { nodeValues[meshFace.D] += incrementValue; numberOfAddedElements[meshFace.D] += 1; }
                        }
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues[i] /= numberOfAddedElements[i];
                        }
                    }
                }
            } else if (Variable.Type.Equals("vector per element")) {
                if (isEnsightGold) {
                    int totalElements = 0;
                    foreach (KeyValuePair<string, int> elementData in egPart.ElementCount) {
                        totalElements += elementData.Value;
                    }
                    int addedElements = 0;
                    if (totalElements == localMesh.Faces.Count && egVariable.VectorX.ContainsKey(Part.PartNumber)) {
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues.Add(0.0);
                            numberOfAddedElements.Add(0);
                        }
                        for (int i = 0; i < egVariable.VectorX[Part.PartNumber].Count; i++) {
                            dataObject = egPart.ElementCount.ElementAt(i).Key;
                            vectorValuesXFloat = egVariable.VectorX[Part.PartNumber][dataObject][Time];
                            vectorValuesYFloat = egVariable.VectorY[Part.PartNumber][dataObject][Time];
                            vectorValuesZFloat = egVariable.VectorZ[Part.PartNumber][dataObject][Time];
                            for (int j = 0; j < egPart.ElementCount[dataObject]; j++) {
                                meshFace = localMesh.Faces[addedElements];
                                // Per-element vectors also reduce to their magnitude before being
                                // spread to the corners.
                                incrementValue = new CoreGeo.Vector(vectorValuesXFloat[j], vectorValuesYFloat[j], vectorValuesZFloat[j]).Magnitude;
                                nodeValues[meshFace.A] += incrementValue; numberOfAddedElements[meshFace.A] += 1;
                                nodeValues[meshFace.B] += incrementValue; numberOfAddedElements[meshFace.B] += 1;
                                nodeValues[meshFace.C] += incrementValue; numberOfAddedElements[meshFace.C] += 1;
                                if (meshFace.IsQuad) { nodeValues[meshFace.D] += incrementValue; numberOfAddedElements[meshFace.D] += 1; }
                                addedElements++;
                            }
                        }
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues[i] /= numberOfAddedElements[i];
                        }
                    }
                } else {
                    // The VTK vector case has the same one-value-per-face requirement as the
                    // scalar case, and each face's magnitude is averaged onto its corners.
                    if (vtkVariable.Vector.ContainsKey(Part.PartNumber) && vtkVariable.Vector[Part.PartNumber].Count == localMesh.Faces.Count) {
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues.Add(0.0);
                            numberOfAddedElements.Add(0);
                        }
                        vectorValuesDouble = vtkVariable.Vector[Part.PartNumber];
                        for (int i = 0; i < vectorValuesDouble.Count; i++) {
                            vector = vectorValuesDouble[i];
                            meshFace = localMesh.Faces[i];
                            incrementValue = new CoreGeo.Vector(vector[0], vector[1], vector[2]).Magnitude;
                            nodeValues[meshFace.A] += incrementValue; numberOfAddedElements[meshFace.A] += 1;
                            nodeValues[meshFace.B] += incrementValue; numberOfAddedElements[meshFace.B] += 1;
                            nodeValues[meshFace.C] += incrementValue; numberOfAddedElements[meshFace.C] += 1;
                            if (meshFace.IsQuad) { nodeValues[meshFace.D] += incrementValue; numberOfAddedElements[meshFace.D] += 1; }
                        }
                        for (int i = 0; i < localMesh.Vertices.Count; i++) {
                            nodeValues[i] /= numberOfAddedElements[i];
                        }
                    }
                }
            }

            for (int i = 0; i < nodeValues.Count; i++) {
                // Normalises against the range: with MinValue 0 and MaxValue 10, a value of 2.5
                // gives 0.25. Values outside the range give fractions below 0 or above 1, which
                // are passed to ColourAt as they are.
                double value = (nodeValues[i] - MinValue) / (MaxValue - MinValue);
                Color vertexColour = gradient.ColourAt(value);
                localMesh.VertexColors[i] = vertexColour;
            }

            return localMesh;
        }

        /// <summary>
        /// Shows each geometry and vegetation merged mesh in its attribute's surface colour, with
        /// its edge polylines, in one Preview call without a legend.
        /// </summary>
        public void VisualiseGeometry(List<RHCFD.Geometry> geometryList, List<RHCFD.Vegetation> vegetationList) {
            List<Mesh> meshes = new List<Mesh>();
            List<Polyline> curves = new List<Polyline>();

            foreach (RHCFD.Geometry geometry in geometryList) {
                // The merged mesh is drawn, not the separate per-object meshes.
                Mesh mesh = RHCore.MeshToRh.ToRhMesh(geometry.MergedMesh);
                mesh.VertexColors.CreateMonotoneMesh(geometry.Attributes.SurfaceColour);
                meshes.Add(mesh);

                foreach (CoreGeo.Polyline curve in geometry.Edges) {
                    Polyline polyline = RHCore.CurveToRh.ToRhPolyline(curve);
                    curves.Add(polyline);
                }
            }

            foreach (RHCFD.Vegetation vegetation in vegetationList) {
                Mesh mesh = RHCore.MeshToRh.ToRhMesh(vegetation.MergedMesh);
                mesh.VertexColors.CreateMonotoneMesh(vegetation.Attributes.SurfaceColour);
                meshes.Add(mesh);

                foreach (CoreGeo.Polyline curve in vegetation.Edges) {
                    Polyline polyline = RHCore.CurveToRh.ToRhPolyline(curve);
                    curves.Add(polyline);
                }
            }

            List<GeometryBase> meshesToDisplay = new List<GeometryBase>();

            foreach (Mesh m in meshes) {
                meshesToDisplay.Add(m);
            }

            foreach (Polyline line in curves) {
                meshesToDisplay.Add(line.ToNurbsCurve());
            }

            Preview(meshesToDisplay, false);
        }

        /// <summary>
        /// Draws the computational domain box for one wind direction, a dashed circle of the
        /// minimum search radius at maximum building height, a north arrow, and one labelled arrow
        /// per wind direction.
        /// </summary>
        public void VisualiseDomain(RHCFD.DomainABL domainABL) {
            // cnt stays 0, so the box uses the first domain and the first wind direction.
            int cnt = 0;
            int numWind = domainABL.Settings.WindDirections.Count;
            if (cnt < 0) { cnt = 0; }
            if (cnt >= numWind) { cnt = numWind - 1; }
            List<Curve> wdBoundaryCurves = new List<Curve>();
            List<Curve> curvesR = new List<Curve>();
            List<System.Drawing.Color> curvesColor = new List<System.Drawing.Color>();
            List<int> curvesThickness = new List<int>();
            List<Mesh> meshes = new List<Mesh>();
            List<DisplayMaterial> materials = new List<DisplayMaterial>();
            List<Text3d> text3ds = new List<Text3d>();
            List<System.Drawing.Color> textColors = new List<System.Drawing.Color>();
            RHCFD.Box compDom = domainABL.Geometry.Domains[cnt];
            Point3d[] pts = new Point3d[compDom.Vertices.Length];
            for (int i = 0; i < compDom.Vertices.Length; i++) {
                CoreGeo.Vertex vtx = compDom.Vertices[i].CloneVertex();
                pts[i] = new Point3d(vtx.X, vtx.Y, vtx.Z);
            }

            CoreGeo.Vertex cen = domainABL.Geometry.Origin.CloneVertex();
            CoreGeo.Vector vect = domainABL.Settings.WindDirections[cnt].Direction;
            Vector3d wdVectPlane = new Vector3d(vect.X, vect.Y, vect.Z);
            // The plane's X axis follows the wind direction, and its Y axis is wind × Z, which is
            // horizontal and perpendicular to the wind. For example, wind (1, 0, 0) gives a Y axis
            // of (0, -1, 0).
            Vector3d ptVectPlane = Vector3d.CrossProduct(wdVectPlane, Vector3d.ZAxis);
            Plane pCompDom = new Plane(new Point3d(cen.X, cen.Y, cen.Z), wdVectPlane, ptVectPlane);

            // The box is fitted around the domain vertices in that plane, so it lines up with the
            // wind rather than with the world axes.
            Box compDomBox = new Box(pCompDom, pts);
            wdBoundaryCurves.AddRange(compDomBox.ToBrep().Edges);

            List<GeometryBase> meshesToDisplay = new List<GeometryBase>();

            foreach (Curve m in wdBoundaryCurves) {
                meshesToDisplay.Add(m.ToNurbsCurve());
            }

            // This first Preview call sends only the box edges; arrows, circle and labels follow
            // in later calls.
            Preview(meshesToDisplay, false);

            /* Next drawing the circle */
            double radius = domainABL.Settings.MinimumSearchRadius;
            string pattern = "Dash";
            System.Drawing.Color color = System.Drawing.Color.Black;
            int thickness = 3;
            double textHeight = 40.0;

            // The circle and arrows are raised to the maximum building height so they draw above
            // the buildings.
            cen.Z = domainABL.Geometry.MaxBuildingHeight;
            Plane pCir = new Plane(new Point3d(cen.X, cen.Y, cen.Z), Vector3d.XAxis, Vector3d.YAxis);

            Circle circleCfd = new Circle(pCir, radius);
            // Falls back to "None" when "Dash" is not a key, then replaces the name with the
            // table's pattern string. The dash lengths are scaled by 6 * thickness = 18.
            if (!RHUTIL.DashPattern.ContainsKey(pattern)) { pattern = "None"; }
            pattern = RHUTIL.DashPattern[pattern];
            double[] dashArray = RHUTIL.ParseDashPattern(pattern, Convert.ToDouble(6 * thickness));
            Curve[] dashedCircles = RHUTIL.ApplyDashPattern(circleCfd.ToNurbsCurve(), dashArray);

            foreach (Curve curveCfd in dashedCircles) {
                curvesR.Add(curveCfd);
                curvesColor.Add(color);
                curvesThickness.Add(thickness);
            }

            List<Mesh> arrows = new List<Mesh>();
            List<string> labels = new List<string>();
            List<Plane> textPlanes = new List<Plane>();
            Vector3d initVec = new Vector3d(0, -1, 0);
            Vector3d perpVec = Vector3d.CrossProduct(-initVec, Vector3d.ZAxis);
            // North arrow: initVec (0, -1, 0) places arrowStart at the circle centre plus radius
            // along +Y, and the arrow plane's X axis, -initVec, points along +Y.
            Point3d arrowStart = pCir.Origin - initVec * radius;
            Plane arrowPlane = new Plane(arrowStart, -initVec, perpVec);
            // Each size given for the north arrow is 1.5 times the matching wind-arrow size, for
            // example 2.25 against 1.5 text heights.
            arrows.Add(RHUTIL.DrawArrow(arrowPlane, 2.25 * textHeight, 1.125 * Convert.ToDouble(thickness), 1.5 * textHeight));
            labels.Add("N");
            textPlanes.Add(new Plane(arrowStart, perpVec, -initVec));

            for (int i = 0; i < domainABL.Settings.WindDirections.Count; i++) {
                vect = domainABL.Settings.WindDirections[i].Direction;
                initVec = new Vector3d(vect.X, vect.Y, vect.Z);
                perpVec = Vector3d.CrossProduct(initVec, Vector3d.ZAxis);
                // Each wind arrow starts on the circle opposite its direction vector, at centre
                // minus direction times radius, with its plane's X axis along that vector.
                arrowStart = pCir.Origin - initVec * radius;
                arrowPlane = new Plane(arrowStart, initVec, perpVec);
                arrows.Add(RHUTIL.DrawArrow(arrowPlane, 1.5 * textHeight, 0.75 * Convert.ToDouble(thickness), textHeight));
                // Wind arrows are labelled with their angle, in the same order as the arrows, so
                // labels[i] and textPlanes[i] pair with arrows[i].
                labels.Add(domainABL.Settings.WindDirections[i].Angle.ToString());
                textPlanes.Add(new Plane(arrowStart, -perpVec, -initVec));
            }

            foreach (Mesh arr in arrows) {
                meshes.Add(arr);
                materials.Add(new DisplayMaterial(color));
            }

            for (int i = 0; i < labels.Count; i++) {
                string label = labels[i];
                Plane plane = textPlanes[i];
                // Labels are moved textHeight (40) along their plane's negative Y. The N label
                // then moves back 1.75 * 40 = 70, ending 30 along +Y, and is drawn 30 units high
                // instead of 20.
                plane.Origin += plane.YAxis * -textHeight;
                Text3d text = new Text3d(label, plane, 0.5 * textHeight);
                if (label == "N") {
                    plane.Origin += plane.YAxis * 1.75 * textHeight;
                    text = new Text3d(label, plane, 0.75 * textHeight);
                }
                text.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
                text3ds.Add(text);
                textColors.Add(color);
            }

            List<GeometryBase> objsToDisplay = new List<GeometryBase>();

            foreach (Mesh m in meshes) {
                objsToDisplay.Add(m);
            }

            foreach (Curve curve in curvesR) {
                objsToDisplay.Add(curve.ToNurbsCurve());
            }

            // Arrows and the dashed circle go in one call and the labels in another, because text
            // takes the separate overload with its colour list.
            Preview(objsToDisplay, false);
            Preview(text3ds, textColors, false);
        }

        /// <summary>
        /// Shows probe and comfort meshes in one Preview call without a legend.
        /// </summary>
        public void VisualisePostProcessing(List<RHCFD.PostProcessingGeometry> postProcessing) {
            List<Mesh> meshes = new List<Mesh>();
            Mesh current = new Mesh();
            foreach (RHCFD.PostProcessingGeometry probes in postProcessing) {
                // Only probe and comfort meshes are shown, all in one pink colour, without field
                // values; items without a mesh (projected comfort and probes before Calculate)
                // show nothing.
                if ((probes.Type.Equals(RHCFD.Utilities.PostProcessingType.ProbePoints) || probes.Type.Equals(RHCFD.Utilities.PostProcessingType.ComfortRoof) || probes.Type.Equals(RHCFD.Utilities.PostProcessingType.ComfortProjected)) && probes.Mesh != null) {
                    current = RHCore.MeshToRh.ToRhMesh(probes.Mesh);
                    Color color = Color.DeepPink;
                    current.VertexColors.CreateMonotoneMesh(color);
                    meshes.Add(current);
                }
            }

            //recording the index of mesh result
            int tmpIndex = 0;
            // For cutting planes, the X and Y plane sets at position tmpIndex (0) and all Z planes
            // are collected.
            List<CoreGeo.Plane> profilePls = new List<CoreGeo.Plane>();
            foreach (RHCFD.PostProcessingGeometry probes in postProcessing) {
                // The planes exist only after Calculate; before it there is nothing to collect.
                if (probes.Type.Equals(RHCFD.Utilities.PostProcessingType.CuttingPlane) && probes.PlanesX.Count > tmpIndex && probes.PlanesY.Count > tmpIndex) {
                    profilePls.AddRange(probes.PlanesX[tmpIndex]);
                    profilePls.AddRange(probes.PlanesY[tmpIndex]);
                    profilePls.AddRange(probes.PlanesZ);
                }
            }

            Plane rhplane = default;
            List<Point3d> pts = new List<Point3d>();
            // Each kernel plane is converted to a Rhino plane, and its origin is recorded.
            foreach (CoreGeo.Plane result in profilePls) {
                rhplane = RHCore.CoordToRh.ToRhPlane(result);
                pts.Add(rhplane.Origin);
            }

            List<GeometryBase> meshesToDisplay = new List<GeometryBase>();
            foreach (Mesh m in meshes) {
                meshesToDisplay.Add(m);
            }

            Preview(meshesToDisplay, false);
        }
        #endregion
    }
}
