/*
 * Builds the small case the tests share, from kernel classes: box and plate meshes, geometries
 * merging several meshes, a tree, a wind domain with refinements and an inlet, post-processors and
 * one scenario adding a tower. Case ties these together with LBM or simpleFoam solver settings.
 * Export writes the case to disk and throws with the exporter's messages when that fails. Each
 * call builds new objects, so a test that changes one case leaves others built here untouched.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CORE.CFD.Kernel;
using CORE.Library.Geometries;
using static CORE.CFD.Kernel.Utilities;

namespace CORE.CFD.Tests
{
    /// <summary>
    /// A small model joined through the kernel's classes the way the program joins them
    /// (CFDMainCaseViewModel): two proposed buildings, a context block and a ground plate as
    /// meshes, one tree, two wind directions, the program's refinements and inlet, its
    /// post-processors (comfort points, cutting planes, forces) plus probes, and one additional
    /// scenario.
    /// </summary>
    internal static class TestModel
    {
        /// <summary>A closed box mesh with outward faces and one normal per vertex.</summary>
        public static Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            Mesh mesh = new Mesh();
            // Centre of the box; each vertex normal points from it to the corner, for example
            // (-10, -10, -15) before normalising at corner (0, 0, 0) of a 20 by 20 by 30 box.
            double cx = (x0 + x1) / 2, cy = (y0 + y1) / 2, cz = (z0 + z1) / 2;
            // Vertices 0 to 3 form the bottom ring and 4 to 7 the top, each counter-clockwise seen
            // from above, starting at (x0, y0).
            foreach (double z in new[] { z0, z1 })
            {
                foreach (double[] xy in new[] { new[] { x0, y0 }, new[] { x1, y0 }, new[] { x1, y1 }, new[] { x0, y1 } })
                {
                    mesh.AddVertex(new Vertex(xy[0], xy[1], z));
                    Vector normal = new Vector(xy[0] - cx, xy[1] - cy, z - cz);
                    normal.Normalize();
                    mesh.AddNormal(normal);
                }
            }
            // Two triangles per side, wound so the right-hand rule points outward: bottom 0,2,1
            // gives a downward normal, top 4,5,6 an upward one, and side 0,1,5 faces -Y.
            int[][] faces =
            {
                new[] { 0, 2, 1 }, new[] { 0, 3, 2 }, new[] { 4, 5, 6 }, new[] { 4, 6, 7 },
                new[] { 0, 1, 5 }, new[] { 0, 5, 4 }, new[] { 1, 2, 6 }, new[] { 1, 6, 5 },
                new[] { 2, 3, 7 }, new[] { 2, 7, 6 }, new[] { 3, 0, 4 }, new[] { 3, 4, 7 },
            };
            foreach (int[] f in faces)
            {
                mesh.AddFace(new MeshFace(f[0], f[1], f[2]));
            }
            return mesh;
        }

        /// <summary>A flat square plate at height 0, facing up.</summary>
        public static Mesh Plate(double min, double max)
        {
            Mesh mesh = new Mesh();
            // Counter-clockwise seen from above, so faces 0,1,2 and 0,2,3 face +Z, matching the
            // four normals.
            mesh.AddVertex(new Vertex(min, min, 0));
            mesh.AddVertex(new Vertex(max, min, 0));
            mesh.AddVertex(new Vertex(max, max, 0));
            mesh.AddVertex(new Vertex(min, max, 0));
            for (int i = 0; i < 4; i++)
            {
                mesh.AddNormal(new Vector(0, 0, 1));
            }
            mesh.AddFace(new MeshFace(0, 1, 2));
            mesh.AddFace(new MeshFace(0, 2, 3));
            return mesh;
        }

        /// <summary>A geometry made of the given meshes, with the attributes the program gives its layer group.</summary>
        public static Geometry Geometry(string layer, string group, double roughness, double meshSize, params Mesh[] meshes)
        {
            // Every test geometry uses 4, 2, white and gray; only layer, group, roughness and mesh
            // size vary.
            GeometryAttributes attributes = new GeometryAttributes(layer, group, roughness, 4, 2, Color.White, Color.Gray, meshSize);
            Mesh merged = new Mesh();
            foreach (Mesh mesh in meshes)
            {
                // The offset is the count of vertices already merged, so each mesh's face indices
                // point at its own vertices. For example, the second box's face 0,2,1 becomes
                // 8,10,9.
                int offset = merged.Vertices.Count;
                merged.Vertices.AddRange(mesh.Vertices);
                merged.Normals.AddRange(mesh.Normals);
                foreach (MeshFace face in mesh.Faces)
                {
                    merged.AddFace(new MeshFace(face.A + offset, face.B + offset, face.C + offset));
                }
            }
            // Keeps the separate meshes beside the merged one, with no polylines.
            return new Geometry(attributes, new List<Mesh>(meshes), new List<Polyline>(), merged);
        }

        public static List<Geometry> Geometries()
        {
            // Two proposed buildings of 20 by 20 by 30 and 15 by 25 by 18, a context block 12
            // high, and a ground plate 350 wide from -150 to 200.
            return new List<Geometry>
            {
                Geometry("Buildings", "Proposed", 0.001, 15, Box(0, 0, 0, 20, 20, 30), Box(40, 0, 0, 55, 25, 18)),
                Geometry("Context", "Context", 0.005, 25, Box(-60, -40, 0, -40, -10, 12)),
                Geometry("Ground", "Ground", -1, 50, Plate(-150, 200)),
            };
        }

        public static Vegetation Tree()
        {
            VegetationAttributes attributes = new VegetationAttributes("Trees", "Proposed", 1.6, 0.4, "PlaneTree", 20, 0.2,
                1, Color.Green, Color.Gray, 15);
            // The crown is a 6 by 6 by 6 box from height 3 to 9; the top is a unit plate.
            Mesh crown = Box(25, 30, 3, 31, 36, 9);
            Mesh top = Plate(0, 1);
            return new Vegetation(attributes, new List<Mesh> { crown }, new List<Polyline>(), new List<Mesh> { top }, crown, top);
        }

        /// <summary>The domain as the program sizes it: two directions, medium quality, its refinements and inlet.</summary>
        public static DomainABL Domain(List<Geometry> geometries, params double[] angles)
        {
            List<WindDirection> directions = new List<WindDirection>();
            // Without angles the default directions are 0 and 90.
            foreach (double angle in angles.Length > 0 ? angles : new double[] { 0, 90 })
            {
                directions.Add(new WindDirection(angle, 16));
            }
            DomainABLSettings settings = new DomainABLSettings("PROP", Resolution.Medium, true, 4.0, 0.1, 300, directions)
            { RegionOfInterest = 300, RelativeHeight = 1.5 };
            List<BoundaryCondition> inlet = new List<BoundaryCondition>
            {
                new BoundaryCondition("Inlet", BoundaryType.atmBoundaryLayerInlet, 0, new List<double> { 0.3 }, 10, 10, 0.03, 0)
            };
            // Two level-above-ground refinements, at 5 and 25, and two bounding-box refinements,
            // the second also including the Context group.
            List<RefinementGeometry> refinements = new List<RefinementGeometry>
            {
                new RefinementGeometry(RefinementGeometryType.LevelAboveGround, new RefinementInfo(RefinementMode.inside, 3, 4, 3.0, 1.0), 5.0, 0, 0, 0, null, null, null),
                new RefinementGeometry(RefinementGeometryType.LevelAboveGround, new RefinementInfo(RefinementMode.inside, 2, 3, 3.0, 1.0), 25.0, 0, 0, 0, null, null, null),
                new RefinementGeometry(RefinementGeometryType.GeometryBoundingBox, new RefinementInfo(RefinementMode.inside, 3, 4), 5.0, 5.0, 5.0, 0, null, null,
                    new List<string> { "Existing", "Proposed" }),
                new RefinementGeometry(RefinementGeometryType.GeometryBoundingBox, new RefinementInfo(RefinementMode.inside, 2, 3), 5.0, 5.0, 5.0, 0, null, null,
                    new List<string> { "Existing", "Proposed", "Context" }),
            };
            // The domain is sized from the geometries, so it must be built from the same list the
            // case uses.
            return DomainABL.CreateFromGeometry(geometries, settings, inlet, null, refinements);
        }

        public static List<PostProcessingGeometry> PostProcessors()
        {
            // Ground comfort points at 1.5, one cutting plane at 2.0 on U, forces on the Buildings
            // layer, and two named probes.
            return new List<PostProcessingGeometry>
            {
                new PostProcessingGeometry("comfortProjected_Ground", PostProcessingType.ComfortProjected, "Ground", null, 1.5,
                    new Vector(0, 0, 1.5), ResultType.Averaged, 0.2),
                new PostProcessingGeometry("cuttingPlane", PostProcessingType.CuttingPlane, 1, 1, new List<double> { 2.0 }, "U",
                    ResultType.Averaged, 0.2),
                new PostProcessingGeometry("extractForcesMoments_Buildings", PostProcessingType.ForcesMoments, "Buildings", 0.2,
                    new Vertex(10, 10, 0)),
                new PostProcessingGeometry("probes", PostProcessingType.ProbePoints, "U",
                    new List<Vertex> { new Vertex(30, 10, 1.5), new Vertex(-20, 30, 10) }, new List<string> { "street", "square" }, 0.2),
            };
        }

        /// <summary>
        /// The whole case: LBM with the program's solver settings, or simpleFoam for the given
        /// OpenFOAM version.
        /// </summary>
        public static CaseCompiled Case(Solver solver = Solver.Incompressible_LBM, double openFoamVersion = 7)
        {
            List<Geometry> geometries = Geometries();
            // LBM and simpleFoam use different constructors; openFoamVersion only reaches the
            // simpleFoam one.
            SolverSettings settings = solver == Solver.Incompressible_LBM
                ? new SolverSettings(solver, "LawsonLDDC", 0.02, 2000, 1, 100, 3, 36)
                : new SolverSettings(solver, openFoamVersion, 2000, 1, 100, 3, 4);
            // One scenario, Scenario1, adds a 10 by 10 by 45 tower on the Tower layer.
            Dictionary<string, List<Geometry>> scenarios = new Dictionary<string, List<Geometry>>
            {
                { "Scenario1", new List<Geometry> { Geometry("Tower", "AdditionalScenario", 0.001, 15, Box(60, 40, 0, 70, 50, 45)) } }
            };
            // 1-Test becomes the project name on the service.
            return new CaseCompiled(geometries, Domain(geometries), settings, "1-Test", new List<Vegetation> { Tree() },
                PostProcessors(), scenarios);
        }

        /// <summary>Exports the case to disk and returns the folder it was written to.</summary>
        public static string Export(CaseCompiled caseCompiled)
        {
            List<string> output = new List<string>();
            // ExportToDisk gathers its messages in output; on failure they are joined into the
            // exception so the cause shows in the test result.
            if (!caseCompiled.ExportToDisk(ref output))
            {
                throw new IOException(string.Join("; ", output));
            }
            return caseCompiled.ExportPath;
        }
    }
}
