/*
 * Each test gets a new instance, since xUnit builds the class once per test, so the constructor
 * makes a fresh Rhino document with one layer per role plus a deleted one and fills it with a
 * small model. The tests then drive RhinoCFDContextPipeline against that document: reading layers,
 * meshing geometry and vegetation, answering picks from a queue, meshing comfort roofs, and
 * colouring solution fields read from small VTK and EnSight cases written to temporary folders.
 * Drawing is checked through the draw calls that the active view's DisplayPipeline records,
 * filtered by method name in Drawn, and command output through RhinoApp.Calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CORE.CFD.Kernel;
using CORE.CFD.Kernel.Colour;
using CORE.CFD.Kernel.VTK;
using CORE.CFD.Rhinoceros;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Xunit;
using CoreGeo = CORE.Library.Geometries;
using PPType = CORE.CFD.Kernel.Utilities.PostProcessingType;

namespace CORE.CFD.Tests
{
    /// <summary>
    /// The Rhino-side jobs of RhinoCFDContextPipeline on a small model: an open building mesh, a
    /// proposed extrusion and box, a ground, two trees, two roofs and two points, each on its layer.
    /// </summary>
    public class RhinoPipelineTests
    {
        private readonly RhinoDoc doc;
        private readonly RhinoCFDContextPipeline pipeline;
        private readonly Guid buildingMesh, roof1, roof2, point1, point2;

        public RhinoPipelineTests()
        {
            // The new document becomes the active one before anything is added, and the pipeline
            // is created last, once the document holds every layer and object.
            doc = RhinoDoc.ActiveDoc = RhinoDoc.Create(null);
            // Clearing the pick queue and the recorded calls keeps answers or cancels left over
            // from an earlier test out of this one; the pick test counts its cancels from this
            // empty start.
            RhinoGet.ClearQueue();
            RhinoApp.Calls.Clear();
            // Each call adds a new layer and returns attributes pointing at it, so layer indices
            // follow the order of the calls below.
            Func<string, ObjectAttributes> layer = name => new ObjectAttributes { LayerIndex = doc.Layers.Add(name, Color.Gray) };
            ObjectAttributes buildings = layer("Buildings"), proposed = layer("Proposed"), ground = layer("Ground"),
                trees = layer("Trees"), roofs = layer("Roofs"), points = layer("Points");
            // A layer is added and deleted at once so that GetRhinoLayers can be seen to skip
            // deleted layers: its expected six names leave "Old" out.
            doc.Layers.Delete(doc.Layers.Add("Old", Color.Red), true);

            // Vertices 0 to 3 are the footprint at z 0 and 4 to 7 the same square at z 20; the
            // five faces are four sides and a top, so the mesh stays open at the bottom.
            Mesh mesh = new Mesh();
            foreach (double z in new[] { 0.0, 20.0 })
            {
                mesh.Vertices.Add(0, 0, z); mesh.Vertices.Add(10, 0, z); mesh.Vertices.Add(10, 10, z); mesh.Vertices.Add(0, 10, z);
            }
            mesh.Faces.AddFace(0, 1, 5, 4); mesh.Faces.AddFace(1, 2, 6, 5); mesh.Faces.AddFace(2, 3, 7, 6);
            mesh.Faces.AddFace(3, 0, 4, 7); mesh.Faces.AddFace(4, 5, 6, 7);
            buildingMesh = doc.Objects.AddMesh(mesh, buildings);
            // The square repeats its first point to close, and the extrusion is capped, so the
            // proposed layer holds this solid and the box below as two meshes.
            PolylineCurve square = new PolylineCurve(new[] { new Point3d(20, 0, 0), new Point3d(30, 0, 0), new Point3d(30, 10, 0), new Point3d(20, 10, 0), new Point3d(20, 0, 0) });
            doc.Objects.AddExtrusion(Extrusion.Create(square, 15, true), proposed);
            doc.Objects.AddBrep(Box(40, 0, 0, 50, 10, 30), proposed);
            // The ground is a 200 by 200 rectangle at z 0, centred on the origin.
            doc.Objects.AddBrep(Rectangle(-100, -100, 100, 100, 0), ground);
            // Each tree is a 4 m cube from z 4 to z 8, which is why the vegetation's top surface
            // lies at z 8.
            doc.Objects.AddBrep(Box(60, 0, 4, 64, 4, 8), trees);
            doc.Objects.AddBrep(Box(70, 0, 4, 74, 4, 8), trees);
            // The first roof, 4 by 3, sits on the building mesh's top at z 20; the second sits on
            // the 30 m box's top.
            roof1 = doc.Objects.AddBrep(Rectangle(2, 2, 6, 5, 20), roofs);
            roof2 = doc.Objects.AddBrep(Rectangle(42, 2, 46, 5, 30), roofs);
            point1 = doc.Objects.AddPoint(new Point3d(5, 5, 0), points);
            point2 = doc.Objects.AddPoint(new Point3d(25, 5, 1), points);
            pipeline = new RhinoCFDContextPipeline();
        }

        /// <summary>
        /// The box is given by two opposite corners and becomes a six-faced brep.
        /// </summary>
        private static Brep Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            return Brep.CreateFromBox(new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)));
        }

        /// <summary>
        /// The corners go round the rectangle in order at one height, with 0.001 as the tolerance.
        /// </summary>
        private static Brep Rectangle(double x0, double y0, double x1, double y1, double z)
        {
            return Brep.CreateFromCornerPoints(new Point3d(x0, y0, z), new Point3d(x1, y0, z), new Point3d(x1, y1, z), new Point3d(x0, y1, z), 0.001);
        }

        private List<Geometry> InputGeometry()
        {
            var attributes = new List<GeometryAttributes> {
                new GeometryAttributes("Buildings", "Existing", 0.001, 4, 2, Color.White, Color.Gray, 15),
                new GeometryAttributes("Proposed", "Proposed", 0.001, 4, 2, Color.Yellow, Color.Gray, 15),
                new GeometryAttributes("Ground", "Ground", -1, 2, 1, Color.Green, Color.Gray, 50) };
            // Only three of the six layers are asked for, and the result follows this list's
            // order.
            return pipeline.GetInputGeometry(attributes, new List<string> { "Buildings", "Proposed", "Ground" });
        }

        private List<Vegetation> InputVegetation()
        {
            var attributes = new List<VegetationAttributes> {
                new VegetationAttributes("Trees", "Proposed", 1.6, 0.4, "PlaneTree", 20, 0.2, 1, Color.Olive, Color.Gray, 15) };
            return pipeline.GetInputVegetation(attributes, new List<string> { "Trees" });
        }

        private List<DrawCall> Drawn(string method)
        {
            // The calls come back in the order they were recorded, so tests can index the drawn
            // meshes by position.
            return doc.Views.ActiveView.DisplayPipeline.Calls.Where(c => c.Method == method).ToList();
        }

        [Fact]
        public void GetRhinoLayersGivesTheUndeletedLayersAndMetres()
        {
            Dictionary<Guid, string> layers = pipeline.GetRhinoLayers(out string units);

            // The document comes from a null template, and its units are reported as metres.
            Assert.Equal("m", units);
            Assert.Equal(new[] { "Buildings", "Proposed", "Ground", "Trees", "Roofs", "Points" }, layers.Values);
            // The keys are the ids of the undeleted layers in the document's own layer order.
            Assert.Equal(doc.Layers.Where(l => !l.IsDeleted).Select(l => l.Id), layers.Keys);
        }

        [Fact]
        public void GetInputGeometryMeshesEachSelectedLayer()
        {
            List<Geometry> geometry = InputGeometry();

            Assert.Equal(new[] { "Buildings", "Proposed", "Ground" }, geometry.Select(g => g.Attributes.Name));
            Assert.Equal(new[] { 1, 2, 1 }, geometry.Select(g => g.Meshes.Count));
            // Quads become two triangles: 5 quads of the mesh, 6 + 10 of the breps, 16 of the ground.
            Assert.Equal(new[] { 10, 32, 32 }, geometry.Select(g => g.MergedMesh.Faces.Count));
            // The mesh keeps its 8 vertices; the ground's 25 are the 5 by 5 grid behind its 16
            // quads.
            Assert.Equal(new[] { 8, 56, 25 }, geometry.Select(g => g.MergedMesh.Vertices.Count));
            // The mesh's open bottom, 12 edges per brep, the ground's 4 edges.
            Assert.Equal(new[] { 1, 24, 4 }, geometry.Select(g => g.Edges.Count));
            // The single edge of the open bottom has five vertices for four corners, as a loop
            // that repeats its start.
            Assert.Equal(5, geometry[0].Edges[0].Vertices.Count);
        }

        [Fact]
        public void GetInputVegetationGivesTreesWithTheirTops()
        {
            Vegetation trees = Assert.Single(InputVegetation());

            // Both cubes stay separate meshes; each gives 12 triangles and 12 edges, hence 24 of
            // each in all.
            Assert.Equal(2, trees.Meshes.Count);
            Assert.Equal(24, trees.MergedMesh.Faces.Count);
            Assert.Equal(24, trees.Edges.Count);
            Assert.All(trees.TopSurfaceMesh.Vertices, v => Assert.Equal(8, v.Z));
            // Only the two cube tops at z 8 form the top surface, two triangles each.
            Assert.Equal(4, trees.TopSurfaceMesh.Faces.Count);
        }

        [Fact]
        public void PicksAnswerFromTheQueueAndACancelGivesNull()
        {
            // The answers are consumed in queue order: the mesh for the probe picks, the two
            // points for the plane origins, the point for the forces origin, then the two roofs.
            RhinoGet.QueueObjects(buildingMesh);
            RhinoGet.QueueObjects(point1, point2);
            RhinoGet.QueuePoint(new Point3d(1, 2, 3));
            RhinoGet.QueueObjects(roof1, roof2);

            // Probe locations are the picked mesh's vertices in its own order, each written as
            // x,y,z followed by the object's id.
            Assert.Equal(new[] { "0,0,0", "10,0,0", "10,10,0", "0,10,0", "0,0,20", "10,0,20", "10,10,20", "0,10,20" }.Select(p => p + "," + buildingMesh),
                pipeline.LoadProbeLocations());
            Assert.Equal(new[] { "5,5,0", "25,5,1" }, pipeline.SelectPlanesOrigin().Select(v => v.X + "," + v.Y + "," + v.Z));
            CoreGeo.Vertex forces = pipeline.SelectForcesOrigin();
            Assert.Equal(new[] { 1.0, 2, 3 }, new[] { forces.X, forces.Y, forces.Z });
            Assert.Equal(new[] { roof1, roof2 }, pipeline.SelectComfortRoofSurfaces());

            // With the queue empty, every further pick is cancelled and gives null, and each of
            // the four cancels is recorded once in RhinoApp.Calls.
            Assert.Null(pipeline.LoadProbeLocations());
            Assert.Null(pipeline.SelectPlanesOrigin());
            Assert.Null(pipeline.SelectForcesOrigin());
            Assert.Null(pipeline.SelectComfortRoofSurfaces());
            Assert.Equal(4, RhinoApp.Calls.Count(c => c.EndsWith(" Cancel")));
        }

        [Fact]
        public void GetComfortRoofSurfacesMeshesEachRoofFromItsOwnSamples()
        {
            List<PostProcessingGeometry> roofs = pipeline.GetComfortRoofSurfaces(new List<Guid> { roof1, roof2 });

            Assert.Equal(2, roofs.Count);
            for (int k = 0; k < 2; k++)
            {
                PostProcessingGeometry roof = roofs[k];
                // The expected x origin and height switch with the roof, so each mesh is checked
                // against its own outline.
                double x0 = k == 0 ? 2 : 42, z = k == 0 ? 20 : 30;
                Assert.Equal(PPType.ComfortRoof, roof.Type);
                Assert.Equal(4, roof.EdgeCurves.Count);
                // 35 inner grid points, 56 on the outline, 58 and 55 on the outline offset out and
                // in; their Delaunay triangles fill the hull of 59 points: 2 x 204 - 2 - 59.
                Assert.Equal(204, roof.Mesh.Vertices.Count);
                Assert.Equal(347, roof.Mesh.Faces.Count);
                // Every vertex lies on the roof's plane and within 0.06 of its outline, so the
                // outward offset stays inside that margin.
                Assert.All(roof.Mesh.Vertices, v => Assert.True(v.X > x0 - 0.06 && v.X < x0 + 4.06 && v.Y > 1.94 && v.Y < 5.06 && v.Z == z));
            }
        }

        [Fact]
        public void VisualiseGeometryDrawsTheMeshesInTheirColoursAndTheOutlines()
        {
            pipeline.VisualiseGeometry(InputGeometry(), InputVegetation());

            List<DrawCall> meshes = Drawn("DrawMeshFalseColors");
            // The first vertex colour of each drawn mesh is the colour given in that layer's
            // attributes, in the order buildings, proposed, ground, trees.
            Assert.Equal(new[] { Color.White, Color.Yellow, Color.Green, Color.Olive }, meshes.Select(c => ((Mesh)c.Arguments[0]).VertexColors[0]));
            // One edge of the building mesh, 24 of the proposed breps, 4 of the ground and 24 of
            // the trees, each drawn as one curve.
            Assert.Equal(1 + 24 + 4 + 24, Drawn("DrawCurve").Count);
        }

        [Fact]
        public void VisualiseDomainDrawsTheDomainBoxCircleArrowsAndLabels()
        {
            var settings = new DomainABLSettings("PROP", Kernel.Utilities.Resolution.Low, true, 3, 0.15, 300,
                new List<WindDirection> { new WindDirection(0, 4), new WindDirection(90, 4) });
            var inlet = new BoundaryCondition("Inlet", Kernel.Utilities.BoundaryType.atmBoundaryLayerInlet, 0, new List<double> { 0.3 }, 10, 10, 0.03, 0);
            // The domain is built from the same three input geometries that the other tests mesh.
            DomainABL domain = DomainABL.CreateFromGeometry(InputGeometry(), settings, new List<BoundaryCondition> { inlet });

            pipeline.VisualiseDomain(domain);

            // A north label, then one label per wind direction in degrees.
            Assert.Equal(new[] { "N", "0", "90" }, Drawn("Draw3dText").Select(c => ((Text3d)c.Arguments[0]).Text));
            Assert.Equal(3, Drawn("DrawMeshShaded").Count);
            // The 12 edges of the domain box, then 70 dashes (18 drawn, 9 left out) around the 300 m
            // search circle.
            List<Curve> curves = Drawn("DrawCurve").Select(c => (Curve)c.Arguments[0]).ToList();
            Assert.Equal(12 + 70, curves.Count);
            // The union of the first twelve curves' bounding boxes must equal the first domain box
            // to six decimals.
            BoundingBox box = curves.Take(12).Aggregate(new BoundingBox(), (b, c) => BoundingBox.Union(b, c.GetBoundingBox(false)));
            Kernel.Box domainBox = domain.Geometry.Domains[0];
            double[] expected = { domainBox.Min.X, domainBox.Min.Y, domainBox.Min.Z, domainBox.Max.X, domainBox.Max.Y, domainBox.Max.Z };
            double[] drawn = { box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z };
            Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(expected[i], drawn[i], 6));
        }

        [Fact]
        public void VisualisePostProcessingDrawsTheMeshesOfRoofsAndProbesOnly()
        {
            // Of the four items, only this roof comes with a mesh, so it alone should be drawn.
            List<PostProcessingGeometry> items = pipeline.GetComfortRoofSurfaces(new List<Guid> { roof1 });
            // As the new-project pages build them: no mesh, planes before Calculate.
            items.Add(new PostProcessingGeometry("comfortProjected_Ground", PPType.ComfortProjected, "Ground", null, 1.5, new CoreGeo.Vector(0, 0, 1.5), Kernel.Utilities.ResultType.Averaged, 0.2));
            items.Add(new PostProcessingGeometry("cuttingPlane", PPType.CuttingPlane, 1, 1, new List<double> { 1.5 }, "U", Kernel.Utilities.ResultType.Averaged, 0.2));
            items.Add(new PostProcessingGeometry("probes", PPType.ProbePoints, "U", new List<CoreGeo.Vertex> { new CoreGeo.Vertex(1, 1, 1) }, null, 0.2));

            pipeline.VisualisePostProcessing(items);

            DrawCall drawn = Assert.Single(Drawn("DrawMeshFalseColors"));
            Assert.Equal(Color.DeepPink, ((Mesh)drawn.Arguments[0]).VertexColors[0]);
            // 204 vertices is the count the roof test finds for the same roof.
            Assert.Equal(204, ((Mesh)drawn.Arguments[0]).Vertices.Count);
        }

        private static string NewFolder()
        {
            // A new folder for each call keeps the cases written by different tests apart.
            string folder = Path.Combine(Path.GetTempPath(), "rhino-results-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A VTK case of two parts: a flat strip of two quads with data, and two triangles folded at 90 degrees.</summary>
        private static VTKCase Results()
        {
            string folder = NewFolder();
            // The strip's six points form two rows of three along x at y 0 and 1, split into two
            // quads (VTK type 9, offsets 4 and 8); p and the comfort field run 0 to 5 over the
            // points, and nut is 2 and 4 per cell.
            File.WriteAllText(Path.Combine(folder, "strip.vtu"), Vtu("0 0 0 1 0 0 2 0 0 0 1 0 1 1 0 2 1 0", "0 1 4 3 1 2 5 4", "4 8", "9 9",
                "<PointData><DataArray type=\"Float64\" Name=\"p\" format=\"ascii\">0 1 2 3 4 5</DataArray>" +
                "<DataArray type=\"Float64\" Name=\"LAWSON_LDDC_comfort\" format=\"ascii\">0 1 2 3 4 5</DataArray></PointData>" +
                "<CellData><DataArray type=\"Float64\" Name=\"nut\" format=\"ascii\">2 4</DataArray></CellData>"));
            // The fold's two triangles (VTK type 5) share the edge from point 0 to point 1; one
            // lies in the z 0 plane and the other in the y 0 plane, and it carries no data.
            File.WriteAllText(Path.Combine(folder, "fold.vtu"), Vtu("0 0 0 1 0 0 1 1 0 1 0 1", "0 1 2 0 3 1", "3 6", "5 5", ""));
            string caseFile = Path.Combine(folder, "case.vtm");
            // The multiblock file names the two parts Ground and Building and points at the piece
            // files by names relative to the folder.
            File.WriteAllText(caseFile, "<?xml version=\"1.0\"?><VTKFile type=\"vtkMultiBlockDataSet\" version=\"1.0\"><vtkMultiBlockDataSet>" +
                "<Block index=\"0\" name=\"Ground\"><DataSet index=\"0\" file=\"strip.vtu\"/></Block>" +
                "<Block index=\"1\" name=\"Building\"><DataSet index=\"0\" file=\"fold.vtu\"/></Block></vtkMultiBlockDataSet></VTKFile>");
            var results = new VTKCase(caseFile, folder);
            // The && chain stops at the first read that fails, so the message shown is that
            // step's.
            Assert.True(results.ReadCase(out string message) && results.ReadGeometry(out message) && results.ReadVariables(out message), message);
            return results;
        }

        private static string Vtu(string points, string connectivity, string offsets, string types, string data)
        {
            // Point and cell counts come from splitting on single spaces, three coordinates to a
            // point and one type to a cell.
            int n = points.Split(' ').Length / 3, cells = types.Split(' ').Length;
            return "<?xml version=\"1.0\"?><VTKFile type=\"UnstructuredGrid\" version=\"1.0\"><UnstructuredGrid>" +
                $"<Piece NumberOfPoints=\"{n}\" NumberOfCells=\"{cells}\">" +
                $"<Points><DataArray type=\"Float64\" NumberOfComponents=\"3\" format=\"ascii\">{points}</DataArray></Points>" +
                $"<Cells><DataArray type=\"Int32\" Name=\"connectivity\" format=\"ascii\">{connectivity}</DataArray>" +
                $"<DataArray type=\"Int32\" Name=\"offsets\" format=\"ascii\">{offsets}</DataArray>" +
                $"<DataArray type=\"UInt8\" Name=\"types\" format=\"ascii\">{types}</DataArray></Cells>{data}</Piece></UnstructuredGrid></VTKFile>";
        }

        [Fact]
        public void VisualiseSolutionFieldColoursByTheVariableWithItsLegendThenBakesAndPurges()
        {
            VTKCase results = Results();
            Variable p = results.Variables.Single(v => v.Name == "p");
            Gradient distress = Gradient.Distress();
            // Passed as the extreme doubles, the limits come back as the data's own range, here 0
            // and 5.
            double min = double.MinValue, max = double.MaxValue;

            pipeline.VisualiseSolutionField(results.Geometry, results.Geometry.GeometryParts, distress, ref min, ref max, p, true);

            Assert.Equal(new[] { 0.0, 5 }, new[] { min, max });
            List<Mesh> meshes = Drawn("DrawMeshFalseColors").Select(c => (Mesh)c.Arguments[0]).ToList();
            Assert.Equal(new[] { 2, 2 }, meshes.Select(m => m.Faces.Count));
            // Strip node i holds p = i, so its colour is the gradient's at i / 5.
            Assert.Equal(Enumerable.Range(0, 6).Select(i => distress.ColourAt(i / 5.0)), Enumerable.Range(0, 6).Select(i => meshes[0].VertexColors[i]));
            // The folded part has no p values and is drawn white throughout.
            Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(Color.White.ToArgb(), meshes[1].VertexColors[i].ToArgb()));
            Assert.Single(Drawn("DrawCurve"));
            Bitmap legend = ((DisplayBitmap)Assert.Single(Drawn("DrawBitmap")).Arguments[0]).Bitmap;
            // The legend's top-left pixel carries the gradient's colour at 0.
            Assert.Equal(distress.ColourAt(0).ToArgb(), legend.GetPixel(0, 0).ToArgb());
            Assert.Equal(6, Drawn("Draw2dText").Count);

            int objects = doc.Objects.Count;
            // Baking adds the two drawn part meshes to the document as mesh objects.
            pipeline.BakeGeometry(true);
            Assert.Equal(objects + 2, doc.Objects.Count);
            Assert.All(doc.Objects.Skip(objects), o => Assert.IsType<Mesh>(o.Geometry));

            // After the purge, a redraw records no draw calls at all.
            pipeline.PurgePreview();
            doc.Views.Redraw();
            Assert.Empty(doc.Views.ActiveView.DisplayPipeline.Calls);
        }

        [Theory]
        [InlineData("p")]
        [InlineData("LAWSON_LDDC_comfort")]
        public void EachFramesLegendBitmapIsReleasedOnTheNextFrame(string variable)
        {
            VTKCase results = Results();
            double min = double.MinValue, max = double.MaxValue;

            pipeline.VisualiseSolutionField(results.Geometry, results.Geometry.GeometryParts, Gradient.Default(), ref min, ref max, results.Variables.Single(v => v.Name == variable), true);
            DisplayBitmap first = (DisplayBitmap)Assert.Single(Drawn("DrawBitmap")).Arguments[0];
            // The redraw draws a new legend bitmap for the next frame and releases the first one.
            doc.Views.Redraw();

            Assert.NotSame(first, Assert.Single(Drawn("DrawBitmap")).Arguments[0]);
            // A released System.Drawing bitmap throws ArgumentException when its size is read,
            // which shows the first frame's bitmap was disposed.
            Assert.Throws<ArgumentException>(() => first.Bitmap.Width);
        }

        [Fact]
        public void PreviewDrawsAndBakesAPolylineCurve()
        {
            PolylineCurve outline = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0) });

            // The curve instance itself is drawn, not a copy.
            pipeline.Preview(new List<GeometryBase> { outline }, false);

            Assert.Same(outline, Assert.Single(Drawn("DrawCurve")).Arguments[0]);
            int objects = doc.Objects.Count;
            // Baking with false adds just the one previewed curve to the document.
            pipeline.BakeGeometry(false);
            Assert.Equal(objects + 1, doc.Objects.Count);
        }

        [Fact]
        public void ElementValuesAreAveragedAtSharedNodesWithinTheGivenLimits()
        {
            VTKCase results = Results();
            Gradient gradient = Gradient.Default();
            // Limits given as 2 and 6 are kept as they are rather than replaced by the data's
            // range.
            double min = 2, max = 6;

            // Only the strip is passed, and the last argument is left out; no legend bitmap is
            // drawn then.
            pipeline.VisualiseSolutionField(results.Geometry, new List<Part> { results.Geometry.GeometryParts[0] }, gradient, ref min, ref max, results.Variables.Single(v => v.Name == "nut"));

            Mesh strip = (Mesh)Assert.Single(Drawn("DrawMeshFalseColors")).Arguments[0];
            Assert.Equal(new[] { 2.0, 6 }, new[] { min, max });
            // Cell values 2 and 4 are averaged at shared nodes: nodes 0 and 3 touch only the first
            // quad (2), nodes 1 and 4 both quads (3), nodes 2 and 5 only the second (4).
            double[] nodeValues = { 2, 3, 4, 2, 3, 4 };
            // Colours sit at (v - 2) / 4 within the limits, so 2, 3 and 4 map to 0, 0.25 and 0.5.
            Assert.Equal(nodeValues.Select(v => gradient.ColourAt((v - 2) / 4)), Enumerable.Range(0, 6).Select(i => strip.VertexColors[i]));
            Assert.Empty(Drawn("DrawBitmap"));
        }

        /// <summary>An 80-byte text record of an EnSight C-binary file.</summary>
        private static void Record(BinaryWriter writer, string text)
        {
            // The text is padded with NUL characters to 80, and BinaryWriter writes ASCII
            // characters one byte each, giving an 80-byte record.
            writer.Write(text.PadRight(80, '\0').ToCharArray());
        }

        [Fact]
        public void EnsightPartsShowTheirFacesAtTheLastTimeStep()
        {
            // The same strip as one EnSight part with its border as a bar3, and a pressure at the
            // steps 100 and 200 (10 to 15, then 20 to 25).
            string folder = NewFolder();
            using (var geo = new BinaryWriter(File.Create(Path.Combine(folder, "strip.geo"))))
            {
                // The header records: the binary tag, two description lines, node and element ids
                // off, then the first part.
                foreach (string text in new[] { "C Binary", "Pacefish", "description line 2", "node id off", "element id off", "part" }) { Record(geo, text); }
                // Part number 1, its name, and its 6 nodes.
                geo.Write(1); Record(geo, "Ground"); Record(geo, "coordinates"); geo.Write(6);
                // Coordinates go in blocks: all six x (0 1 2 0 1 2), then all y (three 0, three
                // 1), then all z (zero).
                foreach (float c in new float[] { 0, 1, 2, 0, 1, 2, 0, 0, 0, 1, 1, 1, 0, 0, 0, 0, 0, 0 }) { geo.Write(c); }
                Record(geo, "quad4"); geo.Write(2);
                // One-based node ids of the same two quads as the VTK strip.
                foreach (int node in new[] { 1, 2, 5, 4, 2, 3, 6, 5 }) { geo.Write(node); }
                Record(geo, "bar3"); geo.Write(1);
                foreach (int node in new[] { 1, 3, 2 }) { geo.Write(node); }
            }
            foreach (int step in new[] { 100, 200 })
            {
                using (var values = new BinaryWriter(File.Create(Path.Combine(folder, "strip_Node_Pressure" + step + ".dat"))))
                {
                    Record(values, "Node_Pressure"); Record(values, "part"); values.Write(1); Record(values, "coordinates");
                    // Node i holds step / 10 + i, so step 100 gives 10 to 15 and step 200 gives 20
                    // to 25.
                    for (int i = 0; i < 6; i++) { values.Write((float)(step / 10 + i)); }
                }
            }
            string caseFile = Path.Combine(folder, "strip.case");
            // The asterisks in the variable file name stand for the step number, taken from start
            // 100 with increment 100.
            File.WriteAllText(caseFile, "FORMAT\ntype: ensight gold\nGEOMETRY\nmodel: strip.geo\nVARIABLE\nscalar per node: 1  Node_Pressure  strip_Node_Pressure***.dat\n" +
                "TIME\ntime set: 1\nnumber of steps: 2\nfilename start number: 100\nfilename increment: 100\ntime values: 1.0 2.0\n");
            var results = new Kernel.EnsightGold.EnsightGoldCase(caseFile, folder);
            Assert.True(results.ReadCase(out string message) && results.ReadGeometry(out message) && results.ReadVariables(out message), message);
            UIGeometry geometry = (UIGeometry)results.Geometry;
            Gradient gradient = Gradient.Default();
            double min = double.MinValue, max = double.MaxValue;

            pipeline.VisualiseSolutionField(geometry, geometry.GeometryParts, gradient, ref min, ref max, results.Variables.Single());

            Mesh strip = (Mesh)Assert.Single(Drawn("DrawMeshFalseColors")).Arguments[0];
            Assert.Equal(2, strip.Faces.Count);
            // A range of 20 to 25 shows the values of step 200, the last step, were read.
            Assert.Equal(new[] { 20.0, 25 }, new[] { min, max });
            // Node i holds 20 + i, so its colour is the gradient's at (20 + i - 20) / 5 = i / 5.
            Assert.Equal(Enumerable.Range(0, 6).Select(i => gradient.ColourAt(i / 5.0)), Enumerable.Range(0, 6).Select(i => strip.VertexColors[i]));
        }

        [Fact]
        public void PlatformIconAndProbeButtonTextAnswer()
        {
            // The using block disposes the icon once its size is checked.
            using (Bitmap icon = pipeline.GetPlatformIcon())
            {
                Assert.True(icon.Width > 0 && icon.Height > 0);
            }
            Assert.Equal("Load meshes", pipeline.GetProbeButtonText());
        }
    }
}
