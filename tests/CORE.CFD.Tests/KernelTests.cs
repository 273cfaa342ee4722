/*
 * Exercises the CFD kernel end to end on the shared test model and on small result files that the
 * tests write themselves. The model is compiled into a case, which fixes the post-processors, the
 * boundary-layer domain for each wind direction and the log-law inlet profiles. That case is
 * exported to a dated, numbered folder holding inlet and probe tables, zipped STL geometry and the
 * case JSON. Synthetic EnSight Gold and VTK results written to temp folders go through the
 * readers' ReadCase, ReadGeometry and ReadVariables steps in that order. Further tests cover
 * legend bitmaps, log-file switching and reading a case back from JSON or binary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using CORE.CFD.Kernel;
using CORE.CFD.Kernel.Colour;
using CORE.CFD.Kernel.EnsightGold;
using CORE.CFD.Kernel.ExportCaseFiles;
using CORE.CFD.Kernel.VTK;
using CORE.Library.Geometries;
using Xunit;
using static CORE.CFD.Kernel.Utilities;

namespace CORE.CFD.Tests
{
    /// <summary>The kernel's jobs on the shared test model and on small result files written here.</summary>
    public class KernelTests
    {
        /// <summary>
        /// Names of the test model's two wind directions, 0 and 90 degrees. They are the suffixes
        /// of the exported inlet CSV files and the names the settings must read back with.
        /// </summary>
        private static readonly string[] Directions = { "000", "090" };

        /// <summary>
        /// Compares the three coordinates as one array within 1e-6, so a failure shows the whole
        /// point rather than a single axis.
        /// </summary>
        private static void AssertPoint(double x, double y, double z, Vertex v)
        {
            Assert.Equal(new[] { x, y, z }, new[] { v.X, v.Y, v.Z }, new DoubleTolerance(1e-6));
        }

        /// <summary>
        /// Tolerant comparer for sequence Assert.Equal. GetHashCode returns 0 so every value lands
        /// in one bucket and Equals alone decides, because nearby values may not hash alike.
        /// </summary>
        private class DoubleTolerance : IEqualityComparer<double>
        {
            private readonly double _tolerance;
            public DoubleTolerance(double tolerance) { _tolerance = tolerance; }
            public bool Equals(double a, double b) { return Math.Abs(a - b) <= _tolerance; }
            public int GetHashCode(double d) { return 0; }
        }

        [Fact]
        public void CaseCalculatesThePostProcessorsOfTheViewModels()
        {
            // Post-processor names carry their type, an optional target and their index in the
            // list, in the order the case holds them.
            CaseCompiled c = TestModel.Case();

            Assert.True(c.IsValid);
            Assert.Equal(new[] { "comfortProjected_Ground0", "cuttingPlane1", "extractForcesMoments_Buildings2", "probes3" },
                c.PostProcessors.Select(p => p.Name));
            PostProcessingGeometry planes = c.PostProcessors[1];
            // One across-wind and one along-wind plane per direction through the domain origin, turned with the wind.
            AssertPoint(27.5, 12.5, 0, planes.PlanesX[1][0].Origin);
            AssertPoint(0, 1, 0, (Vertex)planes.PlanesX[0][0].Normal);
            AssertPoint(1, 0, 0, (Vertex)planes.PlanesX[1][0].Normal);
            AssertPoint(0, -1, 0, (Vertex)planes.PlanesY[1][0].Normal);
            // The horizontal cutting plane is one plane, not one per direction, at 2 m above the
            // domain origin's ground level.
            AssertPoint(27.5, 12.5, 2, planes.PlanesZ.Single().Origin);
            AssertPoint(10, 10, 0, c.PostProcessors[2].CenterPoint);
            Assert.Equal(2, c.PostProcessors[3].ProbeList.Count);
            AssertPoint(0, 0, 0, (Vertex)c.Domain.Geometry.MoveVector);
            // Streamlines whose spacing is left at its default have no seeds and are not valid.
            c.PostProcessors = new List<PostProcessingGeometry> { new PostProcessingGeometry("streamlines", PostProcessingType.Streamlines, 10.0, 10.0, 0.0, 50.0) };
            // Replacing the list swaps in one streamline post-processor, whose own IsValid is then
            // checked.
            Assert.False(c.PostProcessors.Single().IsValid);
        }

        [Fact]
        public void DomainIsOrientedPerWindDirectionAndItsInletFilled()
        {
            // Builds the ABL domain from the test model's geometries with the model's default
            // settings and inlet.
            DomainABL domain = TestModel.Domain(TestModel.Geometries());

            // Width: the largest convex-hull silhouette (3012.3 m2 at 135 degrees) over the blockage 0.1 and height 150.
            Assert.Equal(new[] { 150, 200.8, 150, 300 }, new[] { domain.Height, domain.Width, domain.Upstream, domain.Downstream });
            // Frontal width is expected as the largest silhouette area divided by 30, to two
            // decimals.
            Assert.Equal(3012.27 / 30, domain.Geometry.FrontalWidth, 2);
            AssertPoint(27.5, 12.5, 0, domain.Geometry.Origin);
            // North wind: inlet 150 m north of the origin; east wind: 150 m east.
            AssertPoint(-72.9, -287.5, 0, domain.Geometry.Domains[0].Min);
            AssertPoint(127.9, 162.5, 150, domain.Geometry.Domains[0].Max);
            // East wind: upstream and downstream now run along x, 27.5 + 150 = 177.5 and 27.5 −
            // 300 = -272.5, and the width along y, 12.5 ± 100.4.
            AssertPoint(-272.5, -87.9, 0, domain.Geometry.Domains[1].Min);
            AssertPoint(177.5, 112.9, 150, domain.Geometry.Domains[1].Max);
            BoundaryCondition inlet = domain.BoundaryConditions.Single();
            // The top inlet height 163.84 is 0.01 doubled fourteen times, the first doubling at or
            // above the 150 m domain height.
            Assert.Equal(163.84, inlet.InletProfiles.Single().Single().Keys.Last().Z, 6);
            // Points to exclude where no context geometry stands leave nothing to drop.
            Assert.True(DomainABL.CreateFromGeometry(TestModel.Geometries().Where(g => g.Attributes.Type != "Context").ToList(), domain.Settings,
                new List<BoundaryCondition>(), new List<Vertex> { new Vertex(-50, -20, 0) }).IsValid);

            // Copies of the east-wind box keep its sizes; one moved 100 m east and turned on to the
            // south lies there and leaves the east-wind box as it was.
            Box east = domain.Geometry.Domains[1];
            // Worked: rotated by 90 about (127.5, 12.5), the width lies along x, 127.5 ± 100.4 =
            // 27.1 to 227.9. Upstream 150 lies south at y = -137.5 and downstream 300 lies north
            // at 312.5.
            Box south = new Box(east, new Vertex(127.5, 12.5, 0), 90);
            Assert.Equal(new[] { 200.8, 150, 450, 200.8, 150, 450 },
                new[] { new Box(east).Width, new Box(east).Height, new Box(east).Length, south.Width, south.Height, south.Length }, new DoubleTolerance(1e-6));
            // Vertex 1 of the east box still has the original min x and max y, so building the
            // rotated copy did not move it.
            AssertPoint(-272.5, 112.9, 0, east.Vertices[1]);
            AssertPoint(27.1, -137.5, 0, south.Min);
            AssertPoint(227.9, 312.5, 150, south.Max);
            // A region without a box, such as a cylinder, copies too.
            Assert.Equal(5, new RefinementGeometry(new RefinementGeometry(RefinementGeometryType.Cylinder, null, 10, 0, 0, 5, new Vertex())).Radius);
        }

        /// <summary>
        /// Expected heights follow four times the tallest top above the ground level, with 150 as
        /// the floor. A 60 m top on ground 0 gives 240, on ground 5 gives 4 × 55 = 220, and 30 m
        /// gives 120, raised to 150. Upstream equals the height and downstream is twice it.
        /// </summary>
        [Theory]
        [InlineData(60, 0, 0.1, 240, 240, 0)]
        [InlineData(60, 5, 0.1, 220, 243.0, 5)]
        [InlineData(30, 0, 0.02, 150, 1004.1, 0)]
        [InlineData(30, -1, 0.1, 150, 200.8, -1)]
        [InlineData(60, 100, 0.1, 240, 240, 100, 100)]
        [InlineData(160, 100, 0.02, 640, 2803.1, 100, 100)]
        public void DomainHeightFollowsTheBuildingAboveGroundAndWidthTheBlockage(double top, double groundZ, double blockage,
            double height, double width, double groundLevel, double lift = 0)
        {
            List<Geometry> geometries = TestModel.Geometries();
            // The proposed buildings become a block of variable top and a second 18 m block,
            // replacing the model's first geometry.
            geometries[0] = TestModel.Geometry("Buildings", "Proposed", 0.001, 15, TestModel.Box(0, 0, 0, 20, 20, top), TestModel.Box(40, 0, 0, 55, 25, 18));
            // A second context block just beyond the 300 m search radius, which only a domain over
            // 600 m high reaches; buildings and context stand on ground raised by the lift.
            geometries[1] = TestModel.Geometry("Context", "Context", 0.005, 25, TestModel.Box(-60, -40, 0, -40, -10, 12), TestModel.Box(330, 0, 0, 340, 20, 12));
            // ToList takes each lifted vertex of buildings and context once before raising it; the
            // default lift of 0 leaves them as built.
            geometries.Take(2).SelectMany(g => g.MergedMesh.Vertices).ToList().ForEach(v => v.Z += lift);
            // Flattens the ground mesh to the case's ground height, so ground level can differ
            // from the buildings' base.
            geometries[2].MergedMesh.Vertices.ForEach(v => v.Z = groundZ);
            // Settings hold the factor 4.0, the blockage of the case, the 300 m search radius and
            // a single north direction.
            DomainABLSettings settings = new DomainABLSettings("PROP", Resolution.Medium, true, 4.0, blockage, 300,
                new List<WindDirection> { new WindDirection(0, 16) });

            DomainABL domain = DomainABL.CreateFromGeometry(geometries, settings,
                new List<BoundaryCondition> { new BoundaryCondition("Inlet", BoundaryType.atmBoundaryLayerInlet, 0, new List<double> { 0.3 }) });

            // The ground level: where the buildings meet the ground, or the ground under them if nothing touches it.
            Assert.Equal(new[] { height, width, height, 2 * height, groundLevel, groundLevel },
                new[] { domain.Height, domain.Width, domain.Upstream, domain.Downstream, domain.Geometry.Origin.Z, domain.BoundaryConditions[0].GroundHeight },
                new DoubleTolerance(1e-6));
        }

        /// <summary>Log law U = u*/k ln((z + z0)/z0) with u* = vref k/ln(href/z0ref) ln(1e5/z0ref)/ln(1e5/z0).</summary>
        private static double LogLaw(double z, double z0)
        {
            return 10 / Math.Log(10 / 0.03) * Math.Log(1e5 / 0.03) / Math.Log(1e5 / z0) * Math.Log((z + z0) / z0);
        }

        [Theory]
        [InlineData(new[] { 0.03, 0.3 }, 2)]
        [InlineData(new[] { 0.3 }, 1)]
        [InlineData(new[] { 0.03, 0.3, 1.0 }, 0)]
        public void InletProfileIsTheLogLawOfEachDirectionsRoughness(double[] z0, int profiles)
        {
            // The roughness set after the reference speed and heights.
            BoundaryCondition inlet = new BoundaryCondition("Inlet", BoundaryType.atmBoundaryLayerInlet, 0, null, 10, 10, 0.03, 0) { z0 = z0.ToList() };
            List<WindDirection> directions = new List<WindDirection> { new WindDirection(0, 16), new WindDirection(90, 16) };
            // Three roughnesses for two directions cannot be matched to them, so SetDirectional_z0
            // must throw; a single roughness gives one shared profile.
            if (profiles == 0)
            {
                Assert.Throws<Exception>(() => inlet.SetDirectional_z0(150, directions));
                return;
            }

            // The 150 passed in is the domain height that the profile heights must reach.
            Assert.True(inlet.SetDirectional_z0(150, directions));

            Assert.Equal(profiles, inlet.InletProfiles.Count);
            for (int d = 0; d < profiles; d++)
            {
                Dictionary<Vertex, double[]> profile = inlet.InletProfiles[d].Single();
                // Heights 0, 0.01, then doubling up to the first at or above the domain top.
                Assert.Equal(new[] { 0, 0.01, 0.02, 0.04 }, profile.Keys.Take(4).Select(k => k.Z));
                Assert.Equal(163.84, profile.Keys.Last().Z, 6);
                // 10.24 is 0.01 doubled ten times, so it is a key of every profile; Vertex lookup
                // relies on its equality on coordinates.
                double[] at10 = profile[new Vertex(0, 0, 10.24)];
                Assert.Equal(LogLaw(10.24, z0[d]), at10[0], 0.01);
                // Turbulence intensity sqrt(2k/3)/U, divided by 100.
                Assert.Equal(Math.Sqrt(2 * at10[2] / 3) / at10[0] / 100, at10[1], 6);
                // VrefTop per direction is the log-law speed at the 150 m domain top, within 0.02.
                Assert.Equal(LogLaw(150, z0[d]), inlet.VrefTop[d], 0.02);
            }
        }

        private static List<string[]> Rows(string file)
        {
            // Splits on bare commas, so any decimal comma in an exported number would break a row
            // into extra cells.
            return File.ReadAllLines(file).Select(l => l.Split(',')).ToList();
        }

        private static string[] Entries(string zip)
        {
            // Entry names are sorted so the check does not depend on the order the archive stores
            // them.
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                return archive.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray();
            }
        }

        [Fact]
        public void LbmExportWritesTheInletAndProbeTablesTheZippedGeometryAndTheCase()
        {
            CaseCompiled c = TestModel.Case();
            // Directional terrain: the program gives one roughness per wind direction.
            BoundaryCondition inlet = c.Domain.BoundaryConditions[0];
            // Two roughnesses, one per wind direction, give each direction its own inlet profile
            // before export.
            inlet.z0 = new List<double> { 0.03, 0.3 };
            inlet.SetDirectional_z0(c.Domain.Height, c.Domain.Settings.WindDirections);

            // The export runs through WithDecimalComma; the comma split and invariant parsing
            // below only pass if numbers are written with a point.
            string folder = OpenFoamExportTests.WithDecimalComma(() => TestModel.Export(c));

            // Export folders sit in one program folder under the user's personal folder.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NuadaCFD"), Path.GetDirectoryName(folder));
            // Name pattern: six-digit date, four-digit counter, then case name, exi/prop,
            // resolution and vegetation season.
            Assert.Matches(@"^\d{6}_\d{4}_CFD_1-Test_PROP_Medium_SummerVEG$", Path.GetFileName(folder));
            for (int d = 0; d < 2; d++)
            {
                // The columns 003 hands to SimScale: 1 height, 2 velocity, 3 turbulence intensity.
                List<string[]> rows = Rows(Path.Combine(folder, "ABLinlet", "inletABL_" + Directions[d] + ".csv"));
                Assert.Equal(new[] { "Height", "(U) Velocity", "(I) Turb. intensity" }, rows[0]);
                // Every profile point must appear in order as height, velocity and intensity,
                // within 1e-9 of the profile values.
                Assert.Equal(inlet.InletProfiles[d][0].SelectMany(p => new[] { p.Key.Z, p.Value[0], p.Value[1] }),
                    rows.Skip(1).SelectMany(r => r.Select(v => double.Parse(v, CultureInfo.InvariantCulture))), new DoubleTolerance(1e-9));
                // The height cell must read exactly "10.24", which checks the text form as well as
                // the value.
                string[] at10 = rows.Single(r => r[0] == "10.24");
                Assert.Equal(LogLaw(10.24, inlet.z0[d]), double.Parse(at10[1], CultureInfo.InvariantCulture), 0.01);
            }
            string geometry = Path.Combine(folder, "Geometry");
            // The probe table has a quoted header and then one unquoted row per probe, labelled
            // from 0.
            Assert.Equal(new[] { "\"Label\",\"X\",\"Y\",\"Z\"", "0,30,10,1.5", "1,-20,30,10" },
                File.ReadAllLines(Path.Combine(geometry, "probeTable_probes3.csv")));
            Assert.Equal(new[] { "Buildings.stl", "Context.stl", "Ground.stl", "Trees.stl" }, Entries(Path.Combine(geometry, "mergedGeometry.zip")));
            // A scenario keeps everything but the existing and proposed buildings, and adds its own.
            Assert.Equal(new[] { "Context.stl", "Ground.stl", "Scenario1-Tower.stl", "Trees.stl" },
                Entries(Path.Combine(geometry, "mergedGeometry-Scenario1.zip")));
            // Binary STL: 80-byte header, count, 50 bytes per triangle; the two buildings have 24.
            Assert.Equal(84 + 24 * 50, new FileInfo(Path.Combine(geometry, "Buildings.stl")).Length);
            // Exactly one case JSON is written, and the temporary bake folder is removed once the
            // export finishes.
            Assert.Single(Directory.GetFiles(folder, "caseCompiled_*.json"));
            Assert.False(Directory.Exists(Path.Combine(folder, "tempBake")));
        }

        [Theory]
        [InlineData(Resolution.Low, "EXI", false, true, 40, "_EXI_Low_WinterVEG")]
        [InlineData(Resolution.High, "PROP", true, false, 25, "_PROP_High_noVEG")]
        [InlineData(Resolution.VeryHigh, "PROP", false, false, 25, "_PROP_VeryHigh_noVEG")]
        public void ExportFolderIsNumberedAndNamedAfterTheSettings(Resolution resolution, string exiProp, bool summer, bool vegetation,
            double cellSize, string suffix)
        {
            CaseCompiled c = TestModel.Case();
            // New settings keep the case's wind directions so only exi/prop, resolution and season
            // change the folder name.
            c.Domain.Settings = new DomainABLSettings(exiProp, resolution, summer, 4.0, 0.1, 300, c.Domain.Settings.WindDirections);
            if (!vegetation)
            {
                // With no vegetation the name says noVEG whatever the season; with it, summer
                // false gives WinterVEG.
                c.Vegetations = new List<Vegetation>();
            }
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NuadaCFD");
            string today = DateTime.Today.ToString("yyMMdd");
            // The counter expected is one more than the highest among today's folders, or 0 when
            // there are none. It must be read before the export creates the new folder, as
            // "yyMMdd_0003_..." parses to 3 and gives 4.
            int next = Directory.Exists(root)
                ? Directory.GetDirectories(root, today + "_*").Select(d => int.Parse(Path.GetFileName(d).Split('_')[1]) + 1).DefaultIfEmpty(0).Max()
                : 0;

            string folder = TestModel.Export(c);

            // Cell size follows resolution: Low 40, High and VeryHigh 25.
            Assert.Equal(cellSize, c.Domain.Settings.CellSize);
            Assert.Equal(today + "_" + next.ToString("0000") + "_CFD_1-Test" + suffix, Path.GetFileName(folder));
        }

        private static void Record(BinaryWriter w, string text)
        {
            // Fixed 80-byte record, zero-padded after the ASCII text; text longer than 80 bytes
            // makes CopyTo throw.
            byte[] record = new byte[80];
            Encoding.ASCII.GetBytes(text).CopyTo(record, 0);
            w.Write(record);
        }

        private static void Write(BinaryWriter w, params float[] values)
        {
            // BinaryWriter writes each float as four little-endian bytes, the layout the C Binary
            // reader expects.
            foreach (float v in values) { w.Write(v); }
        }

        /// <summary>
        /// A C Binary EnSight Gold case as Pacefish writes it: a ground part of two triangles and a
        /// roof part of one quad and one triangle, with element ids, velocity and pressure per
        /// element at two time steps (and any further time sets given).
        /// </summary>
        private static string WriteEnsight(string folder, string format = "ensight gold", string description = "Pacefish LBM",
            string velocity = "1  Velocity  result_Velocity****.dat", string furtherTimeSets = "")
        {
            Directory.CreateDirectory(folder);
            // Time set 1 has two steps from 0 in steps of 1, so "****" stands for 0000 and 0001 in
            // the variable file names.
            File.WriteAllText(Path.Combine(folder, "result.case"), "FORMAT\ntype: " + format + "\n\nGEOMETRY\nmodel: result.geo\n\nVARIABLE\n"
                + "vector per element: " + velocity + "\nscalar per element: 1  Pressure  result_Pressure****.dat\n\n"
                + "TIME\ntime set: 1\nnumber of steps: 2\nfilename start number: 0\nfilename increment: 1\ntime values: 0.5 1.0\n" + furtherTimeSets);
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "result.geo"))))
            {
                // The first record names the binary flavour and the second is the description line
                // that the geometry reader checks. "element id given" puts an id before each
                // element's connectivity.
                foreach (string r in new[] { "C Binary", description, "description line 2", "node id off", "element id given", "extents" }) { Record(w, r); }
                // Extents as xmin, xmax, ymin, ymax, zmin, zmax.
                Write(w, 0, 10, 0, 10, 0, 20);
                foreach (int part in new[] { 1, 2 })
                {
                    Record(w, "part"); w.Write(part); Record(w, part == 1 ? "ground" : "roof"); Record(w, "coordinates"); w.Write(4);
                    // All x values of the four nodes, then all y values, forming a 10 m square; z
                    // follows on the next line.
                    Write(w, 0, 10, 10, 0, 0, 0, 10, 10);
                    Write(w, part == 1 ? new float[] { 0, 0, 0, 0 } : new float[] { 20, 20, 20, 20 });
                    Record(w, part == 1 ? "tria3" : "quad4"); w.Write(part == 1 ? 2 : 1);
                    // Part 1 has ids 11 and 12, then one-based nodes (1,2,3) and (1,3,4). Part 2
                    // has quad id 21 on nodes 1 to 4.
                    foreach (int id in part == 1 ? new[] { 11, 12, 1, 2, 3, 1, 3, 4 } : new[] { 21, 1, 2, 3, 4 }) { w.Write(id); }
                    // The roof also has one triangle, id 22, which the variable files below give
                    // no values.
                    if (part == 2) { Record(w, "tria3"); w.Write(1); foreach (int id in new[] { 22, 1, 2, 3 }) { w.Write(id); } }
                }
            }
            for (int step = 0; step < 2; step++)
            {
                using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "result_Velocity000" + step + ".dat"))))
                {
                    Record(w, "Velocity");
                    // Per element type, all x components, then all y, then all z. The ground
                    // triangles are (3+step, 4, 0) and (1, 2, 0), so only the first changes
                    // between steps.
                    Record(w, "part"); w.Write(1); Record(w, "tria3"); Write(w, 3 + step, 1, 4, 2, 0, 0);
                    // The roof quad has velocity (6, 0, 8), of magnitude 10.
                    Record(w, "part"); w.Write(2); Record(w, "quad4"); Write(w, 6, 0, 8);
                }
                using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "result_Pressure000" + step + ".dat"))))
                {
                    Record(w, "Pressure");
                    // Ground pressure is -1 then -2 on the first triangle over the steps, and 2 on
                    // the second.
                    Record(w, "part"); w.Write(1); Record(w, "tria3"); Write(w, -1 - step, 2);
                    Record(w, "part"); w.Write(2); Record(w, "quad4"); Write(w, 5);
                }
            }
            return Path.Combine(folder, "result.case");
        }

        [Fact]
        public void EnsightGoldCaseReadsPartsVariablesAndTimeSteps()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            EnsightGoldCase result = new EnsightGoldCase(WriteEnsight(folder), folder);

            // Each read step needs the one before it: case, then geometry, then variables.
            Assert.True(result.ReadCase(out string message), message);
            Assert.True(result.ReadGeometry(out message), message);
            Assert.True(result.ReadVariables(out message), message);

            Assert.Equal(new[] { 0.5, 1.0 }, result.TimeSets.Single().TimeValues);
            List<EnsightGoldPart> parts = result.Geometry.GeometryParts.Cast<EnsightGoldPart>().ToList();
            Assert.Equal(new[] { "ground", "roof" }, parts.Select(p => p.Description));
            // After the first triangle's three nodes come the second's, (1, 3, 4).
            Assert.Equal(new[] { 1, 3, 4 }, parts[0].Elements["tria3"].Skip(3));
            Assert.Equal(new float[] { 20, 20, 20, 20 }, parts[1].Z);
            Assert.Equal(new[] { 21, 22 }, parts[1].ElementIDs.SelectMany(ids => ids.Value));
            EnsightGoldVariable velocity = (EnsightGoldVariable)result.VectorPerElement.Single();
            EnsightGoldVariable pressure = (EnsightGoldVariable)result.ScalarPerElement.Single();
            Assert.Equal(new[] { "Velocity", "m/s", "Pressure", "Pa" }, new[] { velocity.Name, velocity.Units, pressure.Name, pressure.Units });
            // Values are indexed by part number, element type and step, giving one value per
            // element: step 0 x components are (3, 1).
            Assert.Equal(new float[] { 3, 1 }, velocity.VectorX[1]["tria3"][0]);
            Assert.Equal(new float[] { 4, 1 }, velocity.VectorX[1]["tria3"][1]);
            Assert.Equal(new float[] { 8 }, velocity.VectorZ[2]["quad4"][1]);
            Assert.Equal(new float[] { -2, 2 }, pressure.Scalar[1]["tria3"][1]);
            // The range is that of the last time step, the one shown: |(6, 0, 8)| = 10.
            Assert.Equal(new[] { 1.0, 1, 10 }, new[] { velocity.MaxTime, velocity.CurrentTime, velocity.Max });
            // Pressure -2 comes from the ground at step 1 and 5 from the roof quad.
            Assert.Equal(new[] { -2.0, 5 }, new[] { pressure.Min, pressure.Max });
        }

        /// <summary>
        /// Cases: single-space separators still parse; a variable on time set 2 reads only the step
        /// that set lists, file 0001; a file name without "****" is read as one step 0.
        /// </summary>
        [Theory]
        [InlineData("1 Velocity result_Velocity****.dat", "", new[] { 0, 1 }, 1)]
        [InlineData("2  Velocity  result_Velocity****.dat", "time set: 2\nnumber of steps: 1\nfilename start number: 1\nfilename increment: 1\ntime values: 1.0\n", new[] { 1 }, 0)]
        [InlineData("1  Velocity  result_Velocity0001.dat", "", new[] { 0 }, 0)]
        public void EnsightGoldVariableReadsTheStepsOfItsOwnTimeSet(string velocityLine, string furtherTimeSets, int[] steps, int maxTime)
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            EnsightGoldCase result = new EnsightGoldCase(WriteEnsight(folder, velocity: velocityLine, furtherTimeSets: furtherTimeSets), folder);

            Assert.True(result.ReadCase(out string message), message);
            Assert.True(result.ReadGeometry(out message), message);
            EnsightGoldVariable velocity = (EnsightGoldVariable)result.VectorPerElement.Single();
            // The variable is read on its own here, against the case and geometry already loaded.
            Assert.True(velocity.ReadVariableFile(result, out message), message);

            Assert.Equal("Velocity", velocity.Name);
            Assert.Equal(steps, velocity.VectorX[1]["tria3"].Keys);
            Assert.Equal(maxTime, velocity.MaxTime);
        }

        private static void WriteVtu(string file, double z, double[] velocities, double[] comfort)
        {
            // Writes one ASCII Float64 DataArray with invariant-culture numbers separated by
            // spaces.
            string Array(string name, int components, IEnumerable<double> values)
            {
                return string.Format("<DataArray type=\"Float64\" Name=\"{0}\" NumberOfComponents=\"{1}\" format=\"ascii\">{2}</DataArray>",
                    name, components, string.Join(" ", values.Select(v => v.ToString(CultureInfo.InvariantCulture))));
            }
            // Two triangles, VTK cell type 5, cover a 10 m square at height z; offsets 3 and 6 end
            // each cell's connectivity. U is given per point, the comfort class and the
            // six-component R per cell.
            File.WriteAllText(file, "<?xml version=\"1.0\"?><VTKFile type=\"UnstructuredGrid\" version=\"1.0\" byte_order=\"LittleEndian\">"
                + "<UnstructuredGrid><Piece NumberOfPoints=\"4\" NumberOfCells=\"2\"><Points>"
                + Array("Points", 3, new double[] { 0, 0, z, 10, 0, z, 10, 10, z, 0, 10, z }) + "</Points><Cells>"
                + "<DataArray type=\"Int64\" Name=\"connectivity\" format=\"ascii\">0 1 2 0 2 3</DataArray>"
                + "<DataArray type=\"Int64\" Name=\"offsets\" format=\"ascii\">3 6</DataArray>"
                + "<DataArray type=\"UInt8\" Name=\"types\" format=\"ascii\">5 5</DataArray></Cells>"
                + "<PointData>" + Array("U", 3, velocities) + "</PointData>"
                + "<CellData>" + Array("LAWSON_LDDC_comfort", 1, comfort) + Array("R", 6, Enumerable.Range(1, 12).Select(r => (double)r))
                + "</CellData></Piece></UnstructuredGrid></VTKFile>");
        }

        /// <summary>A multiblock case of a ground piece and a roof piece, as SimScale's comfort result.</summary>
        private static string WriteVtk(string folder, string roofFile = "roof.vtu", bool nested = false)
        {
            Directory.CreateDirectory(Path.Combine(folder, "blocks"));
            // Ground points carry U of magnitudes 1, 2, 3 and 0; its cells have comfort 1 and 2.
            WriteVtu(Path.Combine(folder, "blocks", "ground.vtu"), 1.5, new double[] { 1, 0, 0, 0, 2, 0, 3, 0, 0, 0, 0, 0 }, new double[] { 1, 2 });
            // Roof velocities include (0, 3, 4) at point 1 and (0, 6, 0) at point 3.
            WriteVtu(Path.Combine(folder, "blocks", "roof.vtu"), 21.5, new double[] { 2, 0, 0, 0, 3, 4, 4, 0, 0, 0, 6, 0 }, new double[] { 3, 3 });
            // The nested form wraps both blocks in one outer block, which the reader must walk
            // without listing the outer block itself.
            File.WriteAllText(Path.Combine(folder, "result.vtm"), "<?xml version=\"1.0\"?><VTKFile type=\"vtkMultiBlockDataSet\" version=\"1.0\">"
                + "<vtkMultiBlockDataSet>" + (nested ? "<Block index=\"0\" name=\"surfaces\">" : "")
                + "<Block index=\"0\" name=\"ground\"><DataSet index=\"0\" file=\"blocks/ground.vtu\"/></Block>"
                + "<Block index=\"1\" name=\"roof\"><DataSet index=\"0\" file=\"blocks/" + roofFile + "\"/></Block>"
                + (nested ? "</Block>" : "") + "</vtkMultiBlockDataSet></VTKFile>");
            return Path.Combine(folder, "result.vtm");
        }

        [Fact]
        public void VtkCaseReadsTheBlocksVariablesAndComfortRanges()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            VTKCase result = new VTKCase(WriteVtk(folder), folder);

            Assert.True(result.ReadCase(out string message), message);
            Assert.True(result.ReadGeometry(out message), message);
            Assert.True(result.ReadVariables(out message), message);

            List<VTKPart> parts = result.Geometry.GeometryParts.Cast<VTKPart>().ToList();
            Assert.Equal(new[] { "ground", "roof" }, parts.Select(p => p.Description));
            // The roof's second cell is the triangle (0, 2, 3) from the connectivity.
            Assert.Equal(new[] { 0, 2, 3 }, parts[1].Cells[1]);
            Assert.Equal(new[] { 10, 10, 21.5 }, parts[1].Points[2]);
            VTKVariable velocity = (VTKVariable)result.VectorPerNode.Single();
            VTKVariable comfort = (VTKVariable)result.ScalarPerElement.Single();
            // Point 1 of the roof, part index 1.
            Assert.Equal(new double[] { 0, 3, 4 }, velocity.Vector[1][1]);
            Assert.Equal(new double[] { 3, 3 }, comfort.Scalar[1]);
            // Velocity ranges over both pieces (|0| on the ground to |(0, 6, 0)| on the roof); the
            // comfort criterion keeps its fixed 0-5 classes.
            Assert.Equal(new double[] { 0, 6, 0, 5 }, new[] { velocity.Min, velocity.Max, comfort.Min, comfort.Max });
            // A six-component (symmetric tensor) array keeps its values.
            Assert.Equal(new double[] { 7, 8, 9, 10, 11, 12 }, ((VTKVariable)result.VectorPerElement.Single()).Vector[1][1]);

            // Blocks nested in an outer block are each listed once.
            VTKCase nested = new VTKCase(WriteVtk(Path.Combine(folder, "nested"), nested: true), Path.Combine(folder, "nested"));
            Assert.True(nested.ReadCase(out message), message);
            Assert.Equal(new[] { "ground", "roof" }, nested.BlockData.Select(b => b.Name));
        }

        [Fact]
        public void ReadersRefuseFilesTheyCannotRead()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // A case file whose type is plain "ensight", not "ensight gold".
            EnsightGoldCase notGold = new EnsightGoldCase(WriteEnsight(Path.Combine(folder, "a"), "ensight"), Path.Combine(folder, "a"));
            Assert.False(notGold.ReadCase(out string message));
            Assert.Equal("Case Format not in the correct format..! Found: ensight", message);
            // The visualiser fails on the same case file.
            Assert.False(Simscale.Utilities.Simscale_Visualise.VisualiseCase(Path.Combine(folder, "a", "result.case"), Path.Combine(folder, "a")));

            EnsightGoldCase notPacefish = new EnsightGoldCase(WriteEnsight(Path.Combine(folder, "b"), description: "OpenFOAM"), Path.Combine(folder, "b"));
            Assert.True(notPacefish.ReadCase(out message));
            // The case file reads, but the geometry reader refuses a description it does not
            // accept and adds no parts.
            Assert.False(notPacefish.ReadGeometry(out message));
            Assert.Empty(notPacefish.Geometry.GeometryParts);

            // The block file points the roof at a text file that is not a VTU grid.
            string vtm = WriteVtk(Path.Combine(folder, "c"), "roof.txt");
            File.WriteAllText(Path.Combine(folder, "c", "blocks", "roof.txt"), "not a grid");
            VTKCase notVtu = new VTKCase(vtm, Path.Combine(folder, "c"));
            Assert.True(notVtu.ReadCase(out message));
            Assert.False(notVtu.ReadGeometry(out message));
            // The message joins the folder with the file path as written in the block file,
            // forward slash included.
            Assert.Equal("Cannot read file: " + Path.Combine(folder, "c", "blocks/roof.txt"), message);
            // The ground block read before the failure stays as the one part.
            Assert.Single(notVtu.Geometry.GeometryParts);

            File.WriteAllText(vtm, "no xml");
            // A block file that is not XML fails at the case step.
            Assert.False(new VTKCase(vtm, Path.Combine(folder, "c")).ReadCase(out message));
        }

        [Fact]
        public void LegendBitmapShowsTheGradientPresets()
        {
            // The default gradient runs from blue at 0 to red at 1.
            Gradient gradient = Gradient.Default();

            Bitmap horizontal = gradient.GenerateLegendBMP(40, 3);
            Bitmap vertical = Gradient.Distress().GenerateLegendBMP(2, 30, false);

            // Each column i of the 40-wide horizontal legend has the colour at i/40 down its
            // height; row 2 is checked.
            Assert.Equal(Enumerable.Range(0, 40).Select(i => gradient.ColourAt(i / 40.0).ToArgb()),
                Enumerable.Range(0, 40).Select(i => horizontal.GetPixel(i, 2).ToArgb()));
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), horizontal.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), gradient.ColourAt(1).ToArgb());
            // Distress: green, orange, red bands from bottom to top of the vertical legend's rows.
            Assert.Equal(new[] { Color.FromArgb(152, 251, 152), Color.FromArgb(255, 160, 0), Color.FromArgb(255, 80, 0) }.Select(c => c.ToArgb()),
                new[] { 5, 15, 25 }.Select(j => vertical.GetPixel(1, j).ToArgb()));
        }

        [Fact]
        public void LogWritesToTheDefaultFileAndThenToTheCaseLog()
        {
            Log log = new Log();
            string caseFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // Before any case is set, log lines go to a dated file in the application-data folder.
            Log.SetDefaultLogPath(log.Logger, log.Manager, out string message);
            // A GUID makes the line unique, since the same dated default file may hold earlier
            // runs.
            string firstLine = "before the case " + Guid.NewGuid();
            log.Logger.Info(firstLine);
            // Switches logging to a file named after the case in the case folder.
            Log.UpdateLogConfig(log.Logger, log.Manager, caseFolder, "1-Test", out message);
            log.Logger.Info("after the case");

            string defaultFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GarvelioCFD",
                "GarvelioCFD_Log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains(firstLine, File.ReadAllText(defaultFile));
            Assert.Equal("Log path set to: " + caseFolder, message);
            string caseLog = File.ReadAllText(Path.Combine(caseFolder, "GarvelioCFD_Simulation_1-Test.log"));
            // The case log also holds the line written before the switch.
            Assert.Contains(firstLine, caseLog);
            Assert.Contains("INFO CORE.CFD.Kernel.Log after the case", caseLog);
            // After the switch the default file no longer receives lines.
            Assert.DoesNotContain("after the case", File.ReadAllText(defaultFile));
        }

        [Fact]
        public void ExportedCaseJsonReadsBackWithItsGeometriesDirectionsAndSettings()
        {
            CaseCompiled c = TestModel.Case();
            // The wind data the program adds after building the case.
            c.Domain.Settings.WindSpeedBuckets = new Dictionary<Tuple<double, double>, List<double>>
            {
                { Tuple.Create(0.0, 2.0), new List<double> { 0.1, 0.2 } }, { Tuple.Create(2.0, 4.0), new List<double> { 0.3, 0.4 } }
            };
            string json = Directory.GetFiles(TestModel.Export(c), "caseCompiled_*.json").Single();

            CaseCompiled back = ImportCFD.Deserialise(json);

            Assert.Equal("1-Test", back.CaseName);
            Assert.Equal(c.Geometries.Select(g => g.Attributes.Name + "/" + g.Attributes.Type), back.Geometries.Select(g => g.Attributes.Name + "/" + g.Attributes.Type));
            Assert.Equal("Tower", back.AdditionalScenarios["Scenario1"].Single().Attributes.Name);
            VegetationAttributes tree = back.Vegetations.Single().Attributes;
            Assert.Equal(new object[] { "Trees", "Proposed", 20.0, 0.2 }, new object[] { tree.Name, tree.VegType, tree.TreeHeight, tree.DragCoefficient });
            DomainABLSettings settings = back.Domain.Settings;
            Assert.Equal(Directions, settings.WindDirections.Select(d => d.Name));
            Assert.Equal(new double[] { 0, 90 }, settings.WindDirections.Select(d => d.Angle));
            Assert.Equal(new object[] { "PROP", Resolution.Medium, 30.0, true, 300.0 },
                new object[] { settings.ExiProp, settings.Resolution, settings.CellSize, settings.IsSummerVegetation, settings.RegionOfInterest });
            Assert.Equal(c.Domain.Settings.WindSpeedBuckets, settings.WindSpeedBuckets);
            Assert.Equal(new object[] { Solver.Incompressible_LBM, "LawsonLDDC", 36 },
                new object[] { back.SolverSettings.Application, back.SolverSettings.WindEngineeringStandard, back.SolverSettings.NrProcessors });
            Assert.Equal(c.Domain.BoundaryConditions[0].InletProfiles[0][0], back.Domain.BoundaryConditions[0].InletProfiles[0][0]);
            // The get-only members read back too: the case is valid, writes the same JSON and, given
            // back the meshes that the JSON does not hold, exports again.
            Assert.True(back.IsValid);
            // Equal serialised JSON also covers members not asserted one by one above.
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(c), Newtonsoft.Json.JsonConvert.SerializeObject(back));
            // Meshes are not in the JSON, so they are taken from the original case before
            // exporting again.
            back.Geometries = c.Geometries; back.Vegetations = c.Vegetations; back.AdditionalScenarios = c.AdditionalScenarios;
            TestModel.Export(back);

            // A binary case file reads back too; one holding a type of another kind is refused before any of its code runs.
            string binary = Path.ChangeExtension(json, ".bin");
            // The same case written with BinaryFormatter must deserialise to the same JSON.
            using (Stream stream = File.Create(binary)) { new BinaryFormatter().Serialize(stream, c); }
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(c), Newtonsoft.Json.JsonConvert.SerializeObject(ImportCFD.Deserialise(binary)));
            using (Stream stream = File.Create(binary)) { new BinaryFormatter().Serialize(stream, new NotACase()); }
            // A binary file of another type throws; Read staying false shows OnDeserialization
            // never ran, so no object of that type was completed.
            Assert.Throws<Exception>(() => ImportCFD.Deserialise(binary));
            Assert.False(NotACase.Read);
        }

        [Serializable]
        private class NotACase : IDeserializationCallback
        {
            /// <summary>
            /// Static so the test sees whether any instance was ever deserialised; it is set only
            /// in OnDeserialization.
            /// </summary>
            public static bool Read;

            public void OnDeserialization(object sender)
            {
                Read = true;
            }
        }
    }
}
