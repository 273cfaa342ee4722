using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CORE.CFD.Kernel;
using CORE.Library.Geometries;
using Xunit;
using static CORE.CFD.Kernel.Utilities;
using OF7 = CORE.CFD.Kernel.ExportCaseFiles.OF7;

namespace CORE.CFD.Tests
{
    /// <summary>
    /// The kernel's OpenFOAM export (simpleFoam): OpenFOAM 5 goes through the OF5 writers, 7 through
    /// the OFdev writers, each writing one case folder per wind direction from the embedded templates.
    /// </summary>
    public class OpenFoamExportTests
    {
        [Theory]
        [InlineData(5, "system/surfaceFeatureExtractDict")]
        [InlineData(7, "system/surfaceFeaturesDict", "system/probes0", "0/omega", "constant/turbulenceProperties.kEpsilon",
            "constant/triSurface/Trees_Vegetation_TopSurface.stl", "Allrun", "Allclean", "of.slurm", "applications")]
        public void WritesACaseFolderPerWindDirectionWithTheCaseValues(double version, params string[] versionFiles)
        {
            CaseCompiled caseCompiled = TestModel.Case(Solver.simpleFoam, version);
            // A comfort point set as an OpenFOAM caller makes it: grid points projected onto the ground.
            var comfort = new PostProcessingGeometry("comfortPoints", PostProcessingType.ComfortProjected, TestModel.Plate(-10, 70), null,
                "Ground", 1.5, new Vector(0, 0, 1));
            Assert.True(comfort.Calculate(caseCompiled, caseCompiled.PostProcessors.Count));
            caseCompiled.PostProcessors.Add(comfort);
            AddLessTravelledInputs(caseCompiled);
            DomainABLGeometry domain = caseCompiled.Domain.Geometry;
            Vector move = domain.MoveVector;
            Func<Vertex, string> point = v => (v.X + move.X) + "  " + (v.Y + move.Y) + "  " + (v.Z + move.Z);
            string[][] corners = domain.Domains.Select(box => box.Vertices.Select(v => "(" + point(v) + ")").ToArray()).ToArray();

            string folder = WithDecimalComma(() => TestModel.Export(caseCompiled));
            Assert.Equal(4, comfort.AnalysisPoints.Count);

            string[] files =
            {
                "0/U", "0/k", "0/epsilon", "0/nut", "0/p", "0/include/ABLConditions", "0/include/initialConditions",
                "constant/transportProperties", "constant/turbulenceProperties", "constant/fvOptions",
                "system/blockMeshDict", "system/controlDict", "system/decomposeParDict", "system/fvSchemes", "system/fvSolution",
                "system/meshQualityDict", "system/snappyHexMeshDict", "system/topoSetDict", "system/sets", "system/surfaces",
                "system/streamLines",
            };
            Assert.Equal(new[] { "000", "090" }, Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(n => n));
            for (int i = 0; i < 2; i++)
            {
                WindDirection direction = caseCompiled.Domain.Settings.WindDirections[i];
                string caseFolder = Path.Combine(folder, direction.Name);
                Func<string, string> read = name => File.ReadAllText(Path.Combine(caseFolder, name));
                foreach (string file in files.Concat(versionFiles))
                {
                    Assert.True(File.Exists(Path.Combine(caseFolder, file)), file);
                    Assert.DoesNotMatch(@"(?<!Inlet Properties )here\.\.\.|XX YY ZZ|0\.5   0\.5   99\.0", read(file));
                }

                // Each patch once in the boundary fields (comments read as OpenFOAM reads them), the geometries among them.
                foreach (string field in new[] { "U", "k", "epsilon", "nut", "p" })
                {
                    string uncommented = Regex.Replace(read("0/" + field), @"//[^\n]*|/\*[\s\S]*?\*/", "");
                    Assert.Equal(new[] { "Inlet", "Outlet", "Top", "Sides", "Bottom", "Buildings", "Context", "Ground" },
                        Regex.Matches(uncommented, @"^    (\w+)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
                }
                Assert.Contains("flowDir              (" + direction.Direction.X + " " + direction.Direction.Y + " " + direction.Direction.Z + ");",
                    read("0/include/ABLConditions"));
                Assert.Contains("application     simpleFoam;", read("system/controlDict"));

                // The domain's corners for this direction and the cell counts.
                string blockMesh = read("system/blockMeshDict");
                Assert.Contains(string.Join("\n", corners[i].Select(c => "        " + c)), blockMesh);
                Assert.Contains("(15 7 5)", blockMesh);

                // Refinement regions, each geometry's surface, and every STL it names is in triSurface.
                string snappy = read("system/snappyHexMeshDict");
                Assert.Contains("        RefinementGeometry0\n        {\n            mode inside;\n            levels ((3 4));", snappy);
                Assert.Contains("        RefinementGeometry3\n        {\n            mode inside;\n            levels ((2 3));", snappy);
                Vertex inside = domain.PointInsideDomain + move + new Vector(0.05, 0.05, 0.05);
                Assert.Contains("locationInMesh (" + inside.X + "  " + inside.Y + "  " + inside.Z + ");", snappy);
                string[] stls = Regex.Matches(snappy, @"^    (\S+\.stl)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                Assert.Equal(4, stls.Length);
                Assert.All(stls, stl => Assert.True(File.Exists(Path.Combine(caseFolder, "constant", "triSurface", stl)), stl));

                // The comfort points as a point set, the cutting plane at 2 m as a surface.
                Assert.Contains(comfort.Name + "\n    {\n        type    points;\n        ordered false;\n        axis    xyz;\n        points  (\n"
                    + string.Concat(comfort.AnalysisPoints.Select(v => "           ( " + point(v) + ")\n")) + "        );", read("system/sets"));
                Assert.Matches(@"cuttingPlane1_Z_000\s*\{\s*type\s+cuttingPlane;[^}]*basePoint\s+\(\S+  \S+  2\);", read("system/surfaces"));

                AssertLessTravelledInputs(read, direction, version == 5 ? 3 : 4, version == 5 ? "f    f (1.6 1.6 1.6);" : "Sigma  1.6;");
                if (version == 7)
                {
                    // The k-epsilon variant keeps the template's model whatever the case's model.
                    Assert.Contains("RASModel        kEpsilon;", read("constant/turbulenceProperties.kEpsilon"));
                }
            }
            if (version == 7)
            {
                // The probes, included in the controlDict's functions.
                string probes = File.ReadAllText(Path.Combine(folder, "000", "system", "probes0"));
                Assert.Contains("           ( " + point(new Vertex(30, 10, 1.5)) + ")\n           ( " + point(new Vertex(-20, 30, 10)) + ")\n", probes);
                Assert.Contains("\n#include \"probes0\"", File.ReadAllText(Path.Combine(folder, "000", "system", "controlDict")));
            }
        }

        [Fact]
        public void TerrainInletIsMappedFromItsProfilesInBoundaryData()
        {
            List<Geometry> geometries = TestModel.Geometries();
            var settings = new DomainABLSettings("PROP", Resolution.Medium, true, 4.0, 0.1, 300,
                new List<WindDirection> { new WindDirection(0, 16), new WindDirection(90, 16) });
            var inlet = new List<BoundaryCondition>
            {
                new BoundaryCondition("Inlet", BoundaryType.atmBoundaryLayerInletWithTerrain, 0, new List<double> { 0.3 }, 10, 10, 0.03, 0)
            };
            DomainABL domain = DomainABL.CreateFromGeometry(geometries, settings, inlet, null, null);

            string folder = WithDecimalComma(() => TestModel.Export(new CaseCompiled(geometries, domain, new SolverSettings(Solver.simpleFoam, 7), "1-Terrain", null, null, null)));

            // The east wind's profiles, columns along its inlet face: their points and their k, in the same order.
            var rows = domain.BoundaryConditions[0].InletProfiles[1].SelectMany(profile => profile).ToList();
            Vector move = domain.Geometry.MoveVector;
            string data = Path.Combine(folder, "090", "constant", "boundaryData", "Inlet");
            Assert.Contains("\n" + rows.Count + "\n(\n" + string.Concat(rows.Select(r => "(" + (r.Key.X + move.X) + " " + (r.Key.Y + move.Y) + " "
                + (r.Key.Z + move.Z) + ")\n")) + "\n)", File.ReadAllText(Path.Combine(data, "points")));
            Assert.Contains("\n" + rows.Count + "\n(\n" + string.Concat(rows.Select(r => r.Value[2] + "\n")) + "\n)",
                File.ReadAllText(Path.Combine(data, "0", "k")));
            Assert.True(File.Exists(Path.Combine(data, "0", "U")) && File.Exists(Path.Combine(data, "0", "epsilon")));
            Assert.Contains("    Inlet\n    {\n        type            timeVaryingMappedFixedValue;",
                File.ReadAllText(Path.Combine(folder, "090", "0", "U")));
        }

        /// <summary>
        /// The OpenFOAM 7 writers, which the export does not route to, make the same of those inputs.
        /// </summary>
        [Fact]
        public void OpenFoam7WritersTakeTheLessTravelledInputsAsTheOthers()
        {
            CaseCompiled caseCompiled = TestModel.Case(Solver.simpleFoam, 7);
            AddLessTravelledInputs(caseCompiled);
            WindDirection direction = caseCompiled.Domain.Settings.WindDirections[1];
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string sub in new[] { "0", "constant", "system" })
            {
                Directory.CreateDirectory(Path.Combine(folder, sub));
            }
            Func<string, string> at = sub => Path.Combine(folder, sub);

            Assert.True(WithDecimalComma(() => OF7.ExportDictionaries0.nut(caseCompiled, "Existing", at("0"))
                && OF7.ExportDictionaries0.ABLConditions(caseCompiled, direction, 1, at("0"))
                && OF7.ExportDictionariesConstant.fvOptions(caseCompiled, 1, at("constant"))
                && OF7.ExportDictionariesSystem.snappyHexMeshDict(caseCompiled, 1, "Existing", at("system"))
                && OF7.ExportDictionariesSystem.surfaces(caseCompiled, 1, at("system"))));

            Func<string, string> read = name => File.ReadAllText(Path.Combine(folder, name));
            AssertLessTravelledInputs(read, direction, 3, "Sigma  1.6;");
            Assert.Contains("flowDir              (" + direction.Direction.X + " " + direction.Direction.Y + " " + direction.Direction.Z + ");",
                read("0/ABLConditions"));
        }

        /// <summary>Runs the export with a culture whose decimal separator is a comma.</summary>
        internal static T WithDecimalComma<T>(Func<T> run)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                return run();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Inputs that reach the writers' less travelled lines: the context as a second proposed layer that is a smooth wall,
        /// the second region refined by distance, both proposed layers sampled as surfaces, ahead of the cutting plane, for a
        /// field whose name holds the plane's, and the k-omega SST model.
        /// </summary>
        private static void AddLessTravelledInputs(CaseCompiled caseCompiled)
        {
            caseCompiled.Geometries[1].Attributes = new GeometryAttributes("Context", "Proposed", 0.005, 4, 2, Color.White, Color.Gray, 25);
            caseCompiled.Geometries[1].Attributes.BoundaryType.Type = BoundaryType.slip;
            foreach (List<RefinementGeometry> regions in caseCompiled.Domain.Geometry.RefinementGeometries)
            {
                regions[1].RefinementInfo = new RefinementInfo(RefinementMode.distance, 2, 3, 2.5, 0.5);
            }
            var surface = new PostProcessingGeometry("extractSurface", PostProcessingType.SurfaceExtractResults, "Proposed", "UMean", 0, null);
            surface.Calculate(caseCompiled, caseCompiled.PostProcessors.Count);
            caseCompiled.PostProcessors.Insert(0, surface);
            caseCompiled.SolverSettings.TurbulenceModel = TurbulenceModel.kOmegaSST;
        }

        private static void AssertLessTravelledInputs(Func<string, string> read, WindDirection direction, int groundEdgeLevel, string leafAreaDensity)
        {
            // The smooth wall takes no other layer's roughness; the rough ones keep theirs.
            string nut = read("0/nut");
            Assert.Contains("    Context\n    {\n        type            nutkAtmRoughWallFunction;\n        z0              uniform 0;", nut);
            Assert.Contains("    Buildings\n    {\n        type            nutkAtmRoughWallFunction;\n        z0              uniform 0.001;", nut);
            // Distance bands as (distance level), nearest first; the ground's edges at its own level.
            string snappy = read("system/snappyHexMeshDict");
            Assert.Contains("        RefinementGeometry1\n        {\n            mode distance;\n            levels ((0.5 3) (2.5 2));", snappy);
            Assert.Contains("file \"Ground.eMesh\";\n       level " + groundEdgeLevel + ";", snappy);
            // Both fields sampled, each surface under a name of its own.
            string surfaces = read("system/surfaces");
            Assert.Contains("(\nUMean\nU\n", surfaces);
            string[] names = Regex.Matches(surfaces, @"^(\S+)\n    \{", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(names.Distinct(), names);
            // The vegetation's drag along this direction, with its leaf area density.
            string fvOptions = read("constant/fvOptions");
            Vector d = direction.Direction;
            Assert.Contains("e1    (" + d.X + " " + d.Y + " " + d.Z + ");", fvOptions);
            Assert.Contains(leafAreaDensity, fvOptions);
        }
    }
}
