/*
 * Generates OpenFOAM case files and a run script from a CaseCompiled model. Each method except
 * applications reads a template with Utilities.ReadResource, replaces every "  5.0" with "  7.0",
 * and swaps fixed placeholder lines for text built from the case. The result is written to
 * location joined with the template name through Utilities.WriteFile, and that call's bool is
 * returned. The methods share no state: each one takes the case, and some also take a domain index
 * (for per-domain vertices, refinement boxes, planes or seed points) and an exclusion substring
 * for geometry names. Every coordinate is shifted by Domain.Geometry.MoveVector and formatted with
 * the invariant culture, so decimals always use a period.
 */
using CORE.Library.Geometries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Text;

namespace CORE.CFD.Kernel.ExportCaseFiles.OF7
{
    /// <summary>
    /// Holds only static methods, and none depends on another having run. Calling order matters
    /// only in that the script from applications runs tools whose dictionaries carry the names
    /// these methods write.
    /// </summary>
    public class ExportDictionariesSystem
    {
        #region Functions
        #region BlockMeshDict
        /// <summary>
        /// Writes the background block mesh for domain index: the corner vertices of Domains[index]
        /// shifted by MoveVector, and the cell count along each axis. index must be valid for
        /// Domains and the domain needs at least eight vertices, or array indexing throws before
        /// anything is written.
        /// </summary>
        public static bool blockMeshDict(CaseCompiled caseCompiled, int index, string location)
        {
            string name = "blockMeshDict";
            // The output file takes the same name as the template resource it was built from.
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            string[] oldS;
            string[] newS;

            // string.Replace swaps every occurrence of "  5.0" in the template, not just the
            // first. The same step opens every method here that reads a template.
            oldS = new string[] { "  5.0" };
            newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            Vertex[] vertices = caseCompiled.Domain.Geometry.Domains[index].Vertices;

            // Fit into geometry
            for (int j = 0; j < vertices.Length; j++)
            {
                // Each corner is shifted by the same MoveVector that is later applied to
                // refinement boxes, probe points and planes, so all written coordinates share one
                // frame.
                Vertex v = vertices[j];
                v += caseCompiled.Domain.Geometry.MoveVector;
                vertices[j] = v;
            }

            // Create vertices string
            oldS = new string[] { "        //Insert Vertices here..." };
            List<string> rows = new List<string>();
            // Only the first eight vertices are written, in array order, and that order becomes
            // the vertex numbering in the file; any further vertices are ignored.
            rows.Add("        (" + vertices[0].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[0].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[0].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            rows.Add("        (" + vertices[1].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[1].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[1].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            rows.Add("        (" + vertices[2].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[2].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[2].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            rows.Add("        (" + vertices[3].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[3].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[3].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            rows.Add("        (" + vertices[4].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[4].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[4].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            rows.Add("        (" + vertices[5].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[5].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[5].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            rows.Add("        (" + vertices[6].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[6].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[6].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            // The eighth row has no trailing newline, so whatever follows the placeholder in the
            // template continues directly after the last vertex.
            rows.Add("        (" + vertices[7].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[7].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[7].Z.ToString(CultureInfo.InvariantCulture) + ")");

            // Rows are joined as they are; the only separators are the "\n" characters inside each
            // row.
            StringBuilder sb = new StringBuilder();
            foreach (string row in rows)
            {
                sb.Append(row);
            }

            newS = new string[] { sb.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            // Calculate nr of cells
            string nrX = Math.Round(caseCompiled.Domain.Length / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);
            string nrY = Math.Round(caseCompiled.Domain.Width / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);
            string nrZ = Math.Round(caseCompiled.Domain.Height / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);

            // All three counts replace "XX YY ZZ" in one step, in Length, Width, Height order,
            // separated by single spaces.
            oldS = new string[] { "XX YY ZZ" };
            newS = new string[] { nrX + " " + nrY + " " + nrZ };
            data = data.Replace(oldS[0], newS[0]);

            // The method's result is whatever Utilities.WriteFile reports for writing data to
            // path.
            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region ControlDict
        /// <summary>
        /// Fills run settings from SolverSettings by replacing exact default lines. Each old string
        /// must match the template character for character, padding included; if one does not,
        /// Replace leaves data unchanged and that setting silently keeps its template default.
        /// </summary>
        public static bool controlDict(CaseCompiled caseCompiled, string location)
        {
            string name = "controlDict";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);
            // Insert application;
            string application = caseCompiled.SolverSettings.Application.ToString();
            oldS = new string[] { "application     simpleFoam;" };
            newS = new string[] { "application     " + application + ";" };
            data = data.Replace(oldS[0], newS[0]);
            // Insert EnderTime
            string endTime = caseCompiled.SolverSettings.EndTime.ToString(CultureInfo.InvariantCulture);
            oldS = new string[] { "endTime         2000;" };
            newS = new string[] { "endTime         " + endTime + ";" };
            data = data.Replace(oldS[0], newS[0]);
            // Insert DeltaT
            string deltaT = caseCompiled.SolverSettings.DeltaT.ToString(CultureInfo.InvariantCulture);
            oldS = new string[] { "deltaT          1;" };
            newS = new string[] { "deltaT          " + deltaT + ";" };
            data = data.Replace(oldS[0], newS[0]);
            // Insert WriteInterval
            string writeInterval = caseCompiled.SolverSettings.WriteInterval.ToString(CultureInfo.InvariantCulture);
            oldS = new string[] { "writeInterval   100;" };
            newS = new string[] { "writeInterval   " + writeInterval + ";" };
            data = data.Replace(oldS[0], newS[0]);
            // Insert PurgeWrite
            string purgeWrite = caseCompiled.SolverSettings.PurgeWrite.ToString();
            oldS = new string[] { "purgeWrite      3;" };
            newS = new string[] { "purgeWrite      " + purgeWrite + ";" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert libs;
            oldS = new string[] { "//libs (\"libatmosphericModels.so\");" };
            newS = new string[] { "libs (\"libatmosphericModels.so\");" };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region DecomposeParDict
        /// <summary>
        /// Sets the subdomain count to NrProcessors and the split triple to "N 1 1". With
        /// NrProcessors 8 the file gets "numberOfSubdomains  8;" and "8 1 1", so all splitting
        /// happens along the first direction.
        /// </summary>
        public static bool decomposeParDict(CaseCompiled caseCompiled, string location)
        {
            string name = "decomposeParDict";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert NrProcessors;
            string nrProcessors = caseCompiled.SolverSettings.NrProcessors.ToString();
            oldS = new string[] { "numberOfSubdomains  36;" };
            newS = new string[] { "numberOfSubdomains  " + nrProcessors + ";" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert MethodConfiguration
            oldS = new string[] { "36 1 1" };
            newS = new string[] { nrProcessors + " 1 1" };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region FvSchemes
        /// <summary>
        /// Copies the fvSchemes template to location, changing only the "  5.0" text.
        /// </summary>
        public static bool fvSchemes(CaseCompiled caseCompiled, string location)
        {
            string name = "fvSchemes";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region FvSolution
        /// <summary>
        /// Copies the fvSolution template to location, changing only the "  5.0" text.
        /// </summary>
        public static bool fvSolution(CaseCompiled caseCompiled, string location)
        {
            string name = "fvSolution";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region MeshQualityDict
        /// <summary>
        /// Besides the version text, points the #includeEtc line at the meshQualityDict under
        /// caseDicts/mesh/generation instead of directly under caseDicts.
        /// </summary>
        public static bool meshQualityDict(CaseCompiled caseCompiled, string location)
        {
            string name = "meshQualityDict";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            // Update include file
            oldS = new string[] { "#includeEtc \"caseDicts/meshQualityDict\"" };
            newS = new string[] { "#includeEtc \"caseDicts/mesh/generation/meshQualityDict\"" };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region snappyHexMeshDict
        /// <summary>
        /// Fills the snappyHexMesh template section by section: geometry entries, feature edge
        /// refinements, refinement surfaces, refinement regions, locationInMesh and surface layer
        /// counts. Geometry and vegetation names containing exiPropExclude are left out of every
        /// section, but refinement boxes are not filtered. index selects this domain's list of
        /// refinement boxes.
        /// </summary>
        public static bool snappyHexMeshDict(CaseCompiled caseCompiled, int index, string exiPropExclude, string location)
        {
            string name = "snappyHexMeshDict";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert geometry, Vegetation and subDiv boxes
            string geometryName = "";
            // Solid geometries come first, then vegetation, then refinement boxes, one block each.
            // STL entries are keyed by name plus ".stl" and carry the bare name, which the later
            // sections use to refer to them.
            oldS = new string[] { "    //Insert all geometry, vegetation and subDiv boxes here..." };
            List<string> rows = new List<string>();
            Vertex min = new Vertex();
            Vertex max = new Vertex();

            foreach (Geometry geometry in caseCompiled.Geometries)
            {
                geometryName = geometry.Attributes.Name;

                // Exclusion is a substring test: a name containing exiPropExclude anywhere is
                // skipped, not only an exact match.
                if (!geometryName.Contains(exiPropExclude))
                {
                    rows.Add("    " + geometryName + ".stl\n");
                    rows.Add("    {\n");
                    rows.Add("        type triSurfaceMesh;\n");
                    rows.Add("        name " + geometryName + ";\n");
                    rows.Add("    }\n");
                    rows.Add("\n");
                }
            }

            // A null or empty vegetation list adds nothing. Vegetation surfaces are registered
            // here but get no feature edges, refinement surface or layers below; they appear again
            // only as distance-mode refinement regions.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation vegetation in caseCompiled.Vegetations)
                {
                    geometryName = vegetation.Attributes.Name;

                    if (!geometryName.Contains(exiPropExclude))
                    {
                        rows.Add("    " + geometryName + ".stl\n");
                        rows.Add("    {\n");
                        rows.Add("        type triSurfaceMesh;\n");
                        rows.Add("        name " + geometryName + ";\n");
                        rows.Add("    }\n");
                        rows.Add("\n");
                    }
                }
            }

            // The four checks cover each step of reaching RefinementGeometries[index]: a null
            // outer list, an index past its end, a null inner list, or an empty inner list each
            // skip the boxes without throwing.
            if (caseCompiled.Domain.Geometry.RefinementGeometries != null &&
                caseCompiled.Domain.Geometry.RefinementGeometries.Count > index &&
                caseCompiled.Domain.Geometry.RefinementGeometries[index] != null &&
                caseCompiled.Domain.Geometry.RefinementGeometries[index].Count > 0)
            {
                foreach (RefinementGeometry refinementGeometry in caseCompiled.Domain.Geometry.RefinementGeometries[index])
                {
                    geometryName = refinementGeometry.Name;
                    // Box corners get the same MoveVector shift as the blockMesh vertices. These
                    // entries use the bare name with no ".stl" and type searchableBox.
                    min = refinementGeometry.Box.Min;
                    min += caseCompiled.Domain.Geometry.MoveVector;
                    max = refinementGeometry.Box.Max;
                    max += caseCompiled.Domain.Geometry.MoveVector;

                    rows.Add("    " + geometryName + "\n");
                    rows.Add("    {\n");
                    rows.Add("        type searchableBox;\n");
                    rows.Add("        min (" + min.X.ToString(CultureInfo.InvariantCulture) + "  " + min.Y.ToString(CultureInfo.InvariantCulture) + "  " + min.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                    rows.Add("        max (" + max.X.ToString(CultureInfo.InvariantCulture) + "  " + max.Y.ToString(CultureInfo.InvariantCulture) + "  " + max.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                    rows.Add("    }\n");
                    rows.Add("\n");
                }
            }

            StringBuilder sb1 = new StringBuilder();
            foreach (string row in rows)
            {
                sb1.Append(row);
            }

            newS = new string[] { sb1.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            // Insert edge refinements
            int level = 3;

            oldS = new string[] { "       //Insert feature edge refinements here..." };
            // rows is replaced with a new list so this section does not repeat the geometry block
            // just written.
            rows = new List<string>();

            foreach (Geometry geometry in caseCompiled.Geometries)
            {
                geometryName = geometry.Attributes.Name;

                if (!geometryName.Contains(exiPropExclude))
                {
                    // The edge level is reset to 3 for each geometry and raised to 4 when its Type
                    // contains any of the first three Utilities.TypeNames. Low resolution then
                    // forces 2 regardless of type, so a matching type at Low resolution still
                    // writes 2.
                    level = 3;
                    if (geometry.Attributes.Type.Contains(Utilities.TypeNames[0]) ||
                    geometry.Attributes.Type.Contains(Utilities.TypeNames[1]) ||
                    geometry.Attributes.Type.Contains(Utilities.TypeNames[2]))
                    {
                        level = 4;
                    }

                    if (caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
                    {
                        level = 2;
                    }

                    rows.Add("       {\n");
                    // The .eMesh name is the geometry name plus extension, the feature edge file
                    // that surfaceFeatureExtract produces for the STL listed in
                    // surfaceFeatureExtractDict.
                    rows.Add("       file \"" + geometryName + ".eMesh\";\n");
                    rows.Add("       level " + level + ";\n");
                    rows.Add("       }\n");
                    rows.Add("\n");
                }
            }

            StringBuilder sb2 = new StringBuilder();
            foreach (string row in rows)
            {
                sb2.Append(row);
            }

            newS = new string[] { sb2.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            // Insert refinements surfaces
            int maxLevelIncrement = 1;
            level = 3;

            oldS = new string[] { "        //Insert Refinement surfaces here..." };
            rows = new List<string>();

            foreach (Geometry geometry in caseCompiled.Geometries)
            {
                geometryName = geometry.Attributes.Name;

                if (!geometryName.Contains(exiPropExclude))
                {
                    // The minimum level is the geometry's own RefinementLevel and the maximum is
                    // one higher, so RefinementLevel 2 writes "level (2 3);". The earlier level
                    // values are overwritten before use.
                    level = geometry.Attributes.RefinementLevel;

                    rows.Add("        " + geometryName + "\n");
                    rows.Add("        {\n");
                    rows.Add("            // Surface-wise min and max refinement level\n");
                    rows.Add("            level (" + level + " " + (level + maxLevelIncrement) + ");\n");
                    rows.Add("\n");
                    rows.Add("            //- Optional increment (on top of max level) in small gaps\n");
                    // Every surface gets the same fixed gap increment of 2, independent of
                    // resolution.
                    rows.Add("            gapLevelIncrement 2;\n");
                    rows.Add("        }\n");
                    rows.Add("\n");
                }
            }

            StringBuilder sb3 = new StringBuilder();
            foreach (string row in rows)
            {
                sb3.Append(row);
            }

            newS = new string[] { sb3.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            // Insert refinements regions
            int boxMinLevel = 3;
            int boxMaxLevel = 4;
            double distMin = 1.0;
            double distMax = 3.0;
            Utilities.RefinementMode refinementMode = Utilities.RefinementMode.inside;

            oldS = new string[] { "        //Insert Refinement regions here..." };
            rows = new List<string>();

            if (caseCompiled.Domain.Geometry.RefinementGeometries != null &&
                caseCompiled.Domain.Geometry.RefinementGeometries.Count > index &&
                caseCompiled.Domain.Geometry.RefinementGeometries[index] != null &&
                caseCompiled.Domain.Geometry.RefinementGeometries[index].Count > 0)
            {
                foreach (RefinementGeometry refinementGeometry in caseCompiled.Domain.Geometry.RefinementGeometries[index])
                {
                    geometryName = refinementGeometry.Name;
                    boxMinLevel = refinementGeometry.RefinementInfo.MinRefinementLevel;
                    boxMaxLevel = refinementGeometry.RefinementInfo.MaxRefinementLevel;
                    distMin = refinementGeometry.RefinementInfo.DistanceForMinLevel;
                    distMax = refinementGeometry.RefinementInfo.DistanceForMaxLevel;
                    refinementMode = refinementGeometry.RefinementInfo.Mode;

                    rows.Add("        " + geometryName + "\n");
                    rows.Add("        {\n");
                    // The mode line uses the enum member name from ToString, so the names inside,
                    // outside and distance are written as the keywords in the file.
                    rows.Add("            mode " + refinementMode.ToString() + ";\n");

                    // Inside and outside modes take one level pair. Distance mode writes
                    // (distance level) pairs, the maximum level at distMax first and the minimum
                    // level at distMin after it. Any other mode gets a mode line but no levels.
                    if (refinementMode == Utilities.RefinementMode.inside || refinementMode == Utilities.RefinementMode.outside)
                    {
                        // Example: MinRefinementLevel 3 and MaxRefinementLevel 4 write "levels ((3
                        // 4));".
                        rows.Add("            levels ((" + boxMinLevel + " " + boxMaxLevel + "));\n");
                    }
                    else if (refinementMode == Utilities.RefinementMode.distance)
                    {
                        // Example: maximum level 5 at 1.5 and minimum level 3 at 4.0 write "levels
                        // ((1.5 5) (4 3));". A whole-number double formats without a decimal part.
                        rows.Add("            levels ((" + distMax.ToString(CultureInfo.InvariantCulture) + " " + boxMaxLevel + ") (" + distMin.ToString(CultureInfo.InvariantCulture) + " " + boxMinLevel + "));\n");
                    }

                    rows.Add("        }\n");
                    rows.Add("\n");
                }
            }

            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation vegetation in caseCompiled.Vegetations)
                {
                    geometryName = vegetation.Attributes.Name;

                    if (!geometryName.Contains(exiPropExclude))
                    {
                        // Every vegetation that is not excluded gets the same fixed distance
                        // region: level 5 within 1.0, 4 within 2.5 and 3 within 5.0, regardless of
                        // resolution.
                        refinementMode = Utilities.RefinementMode.distance;

                        rows.Add("        " + geometryName + "\n");
                        rows.Add("        {\n");
                        rows.Add("            mode " + refinementMode.ToString() + ";\n");
                        rows.Add("            levels ((1.0 5) (2.5 4) (5.0 3));\n");
                        rows.Add("        }\n");
                        rows.Add("\n");
                    }
                }
            }

            StringBuilder sb4 = new StringBuilder();
            foreach (string row in rows)
            {
                sb4.Append(row);
            }

            newS = new string[] { sb4.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            // Insert LocationInMesh
            Vertex pointInsideDomain = caseCompiled.Domain.Geometry.PointInsideDomain;
            pointInsideDomain += caseCompiled.Domain.Geometry.MoveVector;
            pointInsideDomain += new Vector(0.05, 0.05, 0.05);

            // The default line must match the template exactly, spacing included, or the
            // template's point stays in place.
            oldS = new string[] { "    locationInMesh (0.5   0.5   99.0);" };
            newS = new string[] { "    locationInMesh (" + pointInsideDomain.X.ToString(CultureInfo.InvariantCulture) + "  " + pointInsideDomain.Y.ToString(CultureInfo.InvariantCulture) + "  " + pointInsideDomain.Z.ToString(CultureInfo.InvariantCulture) + ");" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert SurfaceLayers
            int nrLayers = 5;
            if (caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
            {
                nrLayers = 3;
            }

            oldS = new string[] { "        //Insert Nr of Surface Layers here... " };
            rows = new List<string>();

            foreach (Geometry geometry in caseCompiled.Geometries)
            {
                geometryName = geometry.Attributes.Name;

                if (!geometryName.Contains(exiPropExclude))
                {
                    rows.Add("        " + geometryName + "\n");
                    rows.Add("        {\n");
                    rows.Add("            nSurfaceLayers " + nrLayers + ";\n");
                    rows.Add("        }\n");
                    rows.Add("\n");
                }
            }

            // A Bottom entry with the same layer count is always appended, even when no geometry
            // passed the filter; exiPropExclude does not apply to it.
            rows.Add("        Bottom\n");
            rows.Add("        {\n");
            rows.Add("            nSurfaceLayers " + nrLayers + ";\n");
            rows.Add("        }\n");
            rows.Add("\n");

            StringBuilder sb5 = new StringBuilder();
            foreach (string row in rows)
            {
                sb5.Append(row);
            }

            newS = new string[] { sb5.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region SurfaceFeatureExtractDict
        /// <summary>
        /// Writes one entry per solid geometry that is not excluded, keyed by its STL file name,
        /// extracting edges from the surface with includedAngle 150 and no OBJ output. Vegetation
        /// and refinement boxes are not listed, matching the feature edge section of
        /// snappyHexMeshDict.
        /// </summary>
        public static bool surfaceFeatureExtractDict(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string name = "surfaceFeatureExtractDict";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert Geometry names
            oldS = new string[] { "//...insert all Geometry Names here..." };
            List<string> rows = new List<string>();
            string geometryName = "";

            foreach (Geometry geometry in caseCompiled.Geometries)
            {
                // ".stl" is appended before the exclusion test, so here exiPropExclude is matched
                // against the name with its extension; the other methods test the bare name.
                geometryName = geometry.Attributes.Name + ".stl";

                if (!geometryName.Contains(exiPropExclude))
                {
                    rows.Add(geometryName + "\n");
                    rows.Add("{\n");
                    rows.Add("    // How to obtain raw features (extractFromFile || extractFromSurface)\n");
                    rows.Add("    extractionMethod extractFromSurface;\n");
                    rows.Add("    extractFromSurfaceCoeffs\n");
                    rows.Add("    {\n");
                    rows.Add("        // Mark edges whose adjacent surface normals are at an angle less\n");
                    rows.Add("        // than includedAngle as features\n");
                    rows.Add("        // - 0  : selects no edges\n");
                    rows.Add("        // - 180: selects all edges\n");
                    rows.Add("        includedAngle   150;\n");
                    rows.Add("    }\n");
                    rows.Add("\n");
                    rows.Add("    // Write options\n");
                    rows.Add("    // Write features to obj format for postprocessing\n");
                    rows.Add("    writeObj no;\n");
                    rows.Add("}\n");
                    rows.Add("\n");
                }
            }

            StringBuilder sb1 = new StringBuilder();
            foreach (string row in rows)
            {
                sb1.Append(row);
            }

            newS = new string[] { sb1.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region Sets
        /// <summary>
        /// Writes one points set per ComfortProjected or ComfortRoof post-processor that has at
        /// least one analysis point; all other types and empty point lists are skipped. No domain
        /// index is taken, so every call writes the same full set of points.
        /// </summary>
        public static bool sets(CaseCompiled caseCompiled, string location)
        {
            string name = "sets";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert postprocessors points
            oldS = new string[] { "//Include any Sets of Comfort Points in here..." };
            List<string> rows = new List<string>();
            string postProcessorName = "";
            Vertex point = new Vertex();

            foreach (PostProcessingGeometry postProcessingGeometry in caseCompiled.PostProcessors)
            {
                if (postProcessingGeometry.Type == Utilities.PostProcessingType.ComfortProjected || postProcessingGeometry.Type == Utilities.PostProcessingType.ComfortRoof)
                {
                    if (postProcessingGeometry.AnalysisPoints != null && postProcessingGeometry.AnalysisPoints.Count > 0)
                    {
                        postProcessorName = postProcessingGeometry.Name;

                        rows.Add(postProcessorName + "\n");
                        rows.Add("    {\n");
                        rows.Add("        type    points;\n");
                        // Points are declared unordered with xyz axes and listed one per row
                        // inside the points parentheses.
                        rows.Add("        ordered false;\n");
                        rows.Add("        axis    xyz;\n");
                        rows.Add("        points  (\n");

                        for (int k = 0; k < postProcessingGeometry.AnalysisPoints.Count; k++)
                        {
                            point = postProcessingGeometry.AnalysisPoints[k];
                            // Each analysis point gets the MoveVector shift so it lies in the same
                            // frame as the mesh written by blockMeshDict.
                            point += caseCompiled.Domain.Geometry.MoveVector;

                            rows.Add("           ( " + point.X.ToString(CultureInfo.InvariantCulture) + "  " + point.Y.ToString(CultureInfo.InvariantCulture) + "  " + point.Z.ToString(CultureInfo.InvariantCulture) + ")\n");
                        }

                        rows.Add("        );\n");
                        rows.Add("    }\n");
                        rows.Add("\n");
                    }
                }
            }

            StringBuilder sb1 = new StringBuilder();
            foreach (string row in rows)
            {
                sb1.Append(row);
            }

            newS = new string[] { sb1.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region  Surfaces
        /// <summary>
        /// Builds sampling surfaces for two post-processor types and gathers the fields to sample.
        /// Each CuttingPlane processor yields one cuttingPlane entry per plane; each
        /// SurfaceExtractResults processor yields patch entries from geometries whose Type matches.
        /// Fields from both kinds go into one de-duplicated list that fills a second placeholder.
        /// </summary>
        public static bool surfaces(CaseCompiled caseCompiled, int index, string location)
        {
            string name = "surfaces";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert postprocessors surfaces
            oldS = new string[] { "//Include any surfaces to extract values from..." };
            List<string> rows = new List<string>();
            string postProcessorName = "";
            string paddedIndex = "";
            int nr = 0;
            Plane plane = new Plane();
            Vertex origin = new Vertex();
            string fields = "";

            foreach (PostProcessingGeometry postProcessingGeometry in caseCompiled.PostProcessors)
            {
                if (postProcessingGeometry.Type == Utilities.PostProcessingType.CuttingPlane)
                {
                    postProcessorName = postProcessingGeometry.Name;

                    // Fields are de-duplicated by whole line, one name per line.
                    if (!fields.Split('\n').Contains(postProcessingGeometry.Field))
                    {
                        fields = fields + postProcessingGeometry.Field + "\n";
                    }

                    // X and Y planes are held per domain and selected by index; a null list or one
                    // too short for index writes nothing for that axis.
                    if (postProcessingGeometry.PlanesX != null && postProcessingGeometry.PlanesX.Count > index)
                    {
                        for (int j = 0; j < postProcessingGeometry.PlanesX[index].Count; j++)
                        {
                            plane = postProcessingGeometry.PlanesX[index][j];

                            origin = plane.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;

                            // The plane index is padded to three digits: j 5 becomes "005", 42
                            // becomes "042" and 123 stays "123", so entry names sort in order up
                            // to 999. From 1000 on the digits simply grow.
                            paddedIndex = j.ToString();
                            if (j < 10)
                            {
                                paddedIndex = "0" + paddedIndex;
                            }
                            if (j < 100)
                            {
                                paddedIndex = "0" + paddedIndex;
                            }

                            rows.Add(postProcessorName + "_X_" + paddedIndex + "\n");
                            rows.Add("    {\n");
                            rows.Add("        type            cuttingPlane;\n");
                            rows.Add("        planeType\t    pointAndNormal;\n");
                            rows.Add("        pointAndNormalDict\n");
                            rows.Add("        {\n");
                            // Only the base point gets the MoveVector shift; the normal is a
                            // direction and is written as it is.
                            rows.Add("        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            rows.Add("        normalVector    (" + plane.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            rows.Add("        }\n");
                            rows.Add("        interpolate     true;\n");
                            rows.Add("        filtering       none;\n");
                            rows.Add("    }\n");
                            rows.Add("\n");
                        }
                    }

                    if (postProcessingGeometry.PlanesY != null && postProcessingGeometry.PlanesY.Count > index)
                    {
                        for (int j = 0; j < postProcessingGeometry.PlanesY[index].Count; j++)
                        {
                            plane = postProcessingGeometry.PlanesY[index][j];

                            origin = plane.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;

                            paddedIndex = j.ToString();
                            if (j < 10)
                            {
                                paddedIndex = "0" + paddedIndex;
                            }
                            if (j < 100)
                            {
                                paddedIndex = "0" + paddedIndex;
                            }

                            rows.Add(postProcessorName + "_Y_" + paddedIndex + "\n");
                            rows.Add("    {\n");
                            rows.Add("        type            cuttingPlane;\n");
                            rows.Add("        planeType\t    pointAndNormal;\n");
                            rows.Add("        pointAndNormalDict\n");
                            rows.Add("        {\n");
                            rows.Add("        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            rows.Add("        normalVector    (" + plane.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            rows.Add("        }\n");
                            rows.Add("        interpolate     true;\n");
                            rows.Add("        filtering       none;\n");
                            rows.Add("    }\n");
                            rows.Add("\n");
                        }
                    }

                    // PlanesZ is a flat list not selected by index, so every call writes all Z
                    // planes whatever domain index it receives.
                    if (postProcessingGeometry.PlanesZ != null && postProcessingGeometry.PlanesZ.Count > 0)
                    {
                        for (int j = 0; j < postProcessingGeometry.PlanesZ.Count; j++)
                        {
                            plane = postProcessingGeometry.PlanesZ[j];

                            origin = plane.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;

                            paddedIndex = j.ToString();
                            if (j < 10)
                            {
                                paddedIndex = "0" + paddedIndex;
                            }
                            if (j < 100)
                            {
                                paddedIndex = "0" + paddedIndex;
                            }

                            rows.Add(postProcessorName + "_Z_" + paddedIndex + "\n");
                            rows.Add("    {\n");
                            rows.Add("        type            cuttingPlane;\n");
                            rows.Add("        planeType\t    pointAndNormal;\n");
                            rows.Add("        pointAndNormalDict\n");
                            rows.Add("        {\n");
                            rows.Add("        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            rows.Add("        normalVector    (" + plane.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            rows.Add("        }\n");
                            rows.Add("        interpolate     true;\n");
                            rows.Add("        filtering       none;\n");
                            rows.Add("    }\n");
                            rows.Add("\n");
                        }
                    }
                }
                else if (postProcessingGeometry.Type == Utilities.PostProcessingType.SurfaceExtractResults)
                {
                    postProcessorName = postProcessingGeometry.Name;

                    // Same field de-duplication as for cutting planes; the field is added even if
                    // no geometry ends up matching below.
                    if (!fields.Split('\n').Contains(postProcessingGeometry.Field))
                    {
                        fields = fields + postProcessingGeometry.Field + "\n";
                    }

                    // Every geometry whose Type contains Surface is matched. With zero offset, one
                    // patch entry is written per geometry, named postProcessorName_<patch>. With a
                    // non-zero offset, all patches go into a single patchInternalField entry that
                    // is moved along OffsetDirection times Offset.
                    if (postProcessingGeometry.Surface != "")
                    {
                        nr = 0;
                        string patchNames = "";

                        // A null OffsetDirection becomes a default Vector before it is scaled by
                        // Offset. The scaled vector is used only in the patchInternalField branch.
                        Vector dir = postProcessingGeometry.OffsetDirection;
                        if (dir == null)
                        {
                            dir = new Vector();
                        }

                        dir = dir * postProcessingGeometry.Offset;

                        foreach (Geometry geometry in caseCompiled.Geometries)
                        {
                            // Matching is a substring test on Attributes.Type, and exiPropExclude
                            // is not applied here, so a geometry left out of the mesh dictionaries
                            // can still be matched.
                            if (geometry.Attributes.Type.Contains(postProcessingGeometry.Surface))
                            {
                                // Names are joined with single spaces and counted in nr. When nr
                                // stays zero, nothing is written for this processor.
                                if (nr > 0)
                                {
                                    patchNames = patchNames + " ";
                                }
                                patchNames = patchNames + geometry.Attributes.Name;
                                nr++;
                            }
                        }

                        if (nr > 0)
                        {
                            if (postProcessingGeometry.Offset == 0)
                            {
                                // With Offset exactly 0 the joined names are split apart again for
                                // one entry each. Processor S over patches A and B gives entries
                                // S_A and S_B.
                                string[] names = patchNames.Split(' ');
                                for (int l = 0; l < names.Length; l++)
                                {
                                    rows.Add(postProcessorName + "_" + names[l] + "\n");
                                    rows.Add("    {\n");
                                    rows.Add("        type            patch;\n");
                                    rows.Add("        patches         (" + names[l] + ");\n");
                                    rows.Add("        triangulate     true;\n");
                                    rows.Add("    }\n");
                                    rows.Add("\n");
                                }
                            }
                            else
                            {
                                // With a non-zero Offset, all matched patches share one entry
                                // named after the processor alone, sampled at the uniform offset.
                                rows.Add(postProcessorName + "\n");
                                rows.Add("    {\n");
                                rows.Add("        type            patchInternalField;\n");
                                rows.Add("        patches         (" + patchNames + ");\n");
                                rows.Add("        offsetMode      uniform;\n");
                                rows.Add("        offset          (" + dir.X.ToString(CultureInfo.InvariantCulture) + " " + dir.Y.ToString(CultureInfo.InvariantCulture) + " " + dir.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                                rows.Add("        interpolate     true;\n");
                                rows.Add("        triangulate     true;\n");
                                rows.Add("    }\n");
                                rows.Add("\n");
                            }
                        }
                    }
                }
            }

            StringBuilder sb1 = new StringBuilder();
            foreach (string row in rows)
            {
                sb1.Append(row);
            }

            newS = new string[] { sb1.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            // Insert fields
            oldS = new string[] { "//Insert fields to sample..." };
            // The collected field names, one per line, replace the fields placeholder. If no
            // processor of either type exists, the placeholder is replaced with nothing.
            newS = new string[] { fields };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region StreamLines
        /// <summary>
        /// Concatenates the seed points of every Streamlines processor for domain index into one
        /// list, each shifted by MoveVector. A processor whose point list is null or has no entry
        /// at index adds nothing.
        /// </summary>
        public static bool streamLines(CaseCompiled caseCompiled, int index, string location)
        {
            string name = "streamLines";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);

            // Insert seedPoints streamLines
            oldS = new string[] { "//Insert all the seed points here..." };
            List<string> rows = new List<string>();
            Vertex point = new Vertex();

            foreach (PostProcessingGeometry postProcessingGeometry in caseCompiled.PostProcessors)
            {
                if (postProcessingGeometry.Type == Utilities.PostProcessingType.Streamlines)
                {
                    if (postProcessingGeometry.StreamlinePoints != null && postProcessingGeometry.StreamlinePoints.Count > index)
                    {
                        for (int k = 0; k < postProcessingGeometry.StreamlinePoints[index].Count; k++)
                        {
                            point = postProcessingGeometry.StreamlinePoints[index][k];

                            point += caseCompiled.Domain.Geometry.MoveVector;

                            // Coordinates are separated by single spaces here, where the other
                            // writers use two.
                            rows.Add("        (" + point.X.ToString(CultureInfo.InvariantCulture) + " " + point.Y.ToString(CultureInfo.InvariantCulture) + " " + point.Z.ToString(CultureInfo.InvariantCulture) + ")\n");
                        }
                    }
                }
            }

            StringBuilder sb1 = new StringBuilder();
            foreach (string row in rows)
            {
                sb1.Append(row);
            }

            newS = new string[] { sb1.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region TopoSetDict
        /// <summary>
        /// For each vegetation that is not excluded, writes two actions: a cellSet built from the
        /// vegetation STL by surfaceToCell, then a cellZoneSet made from that set under the same
        /// name. The zone action reads the set, so it must stay after the set action.
        /// </summary>
        public static bool topoSetDict(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string name = "topoSetDict";
            string path = System.IO.Path.Combine(location, name);
            string data = Utilities.ReadResource(name);
            // update version;
            string[] oldS = new string[] { "  5.0" };
            string[] newS = new string[] { "  7.0" };
            data = data.Replace(oldS[0], newS[0]);
            // Insert porous zones
            oldS = new string[] { "// Include any Vegetation as porous zone here..." };
            List<string> rows = new List<string>();
            string geometryName = "";
            // This is the same point as locationInMesh in snappyHexMeshDict (inside point plus
            // MoveVector plus 0.05 per axis), written here as the single outsidePoints entry.
            Vertex point = caseCompiled.Domain.Geometry.PointInsideDomain;
            point += caseCompiled.Domain.Geometry.MoveVector;
            point += new Vector(0.05, 0.05, 0.05);

            // Vegetation as porous volumes
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation vegetation in caseCompiled.Vegetations)
                {
                    geometryName = vegetation.Attributes.Name;

                    if (!geometryName.Contains(exiPropExclude))
                    {
                        rows.Add("    {\n");
                        rows.Add("        name    " + geometryName + ";\n");
                        rows.Add("        type    cellSet;\n");
                        rows.Add("        action  new;\n");
                        rows.Add("        source  surfaceToCell;\n");
                        rows.Add("        sourceInfo\n");
                        rows.Add("        {\n");
                        // The file path is relative to the case folder and uses the same name plus
                        // ".stl" as the geometry entry in snappyHexMeshDict.
                        rows.Add("            file                   \"constant/triSurface/" + geometryName + ".stl\";\n");
                        rows.Add("            useSurfaceOrientation  false;\n");
                        rows.Add("            outsidePoints          ((" + point.X.ToString(CultureInfo.InvariantCulture) + " " + point.Y.ToString(CultureInfo.InvariantCulture) + " " + point.Z.ToString(CultureInfo.InvariantCulture) + "));\n");
                        rows.Add("            includeCut             true;\n");
                        rows.Add("            includeInside          true;\n");
                        rows.Add("            includeOutside         false;\n");
                        rows.Add("            nearDistance           -1;\n");
                        rows.Add("            curvature              -100;\n");
                        rows.Add("        }\n");
                        rows.Add("    }\n");
                        rows.Add("\n");
                        rows.Add("    {\n");
                        rows.Add("        name    " + geometryName + ";\n");
                        rows.Add("        type    cellZoneSet;\n");
                        rows.Add("        action  new;\n");
                        rows.Add("        source  setToCellZone;\n");
                        rows.Add("        sourceInfo\n");
                        rows.Add("        {\n");
                        rows.Add("            set " + geometryName + ";\n");
                        rows.Add("        }\n");
                        rows.Add("    }\n");
                        rows.Add("\n");
                    }
                }
            }

            StringBuilder sb1 = new StringBuilder();
            foreach (string row in rows)
            {
                sb1.Append(row);
            }

            newS = new string[] { sb1.ToString() };
            data = data.Replace(oldS[0], newS[0]);

            return Utilities.WriteFile(data, path);
        }
        #endregion
        #region Applications
        /// <summary>
        /// Writes a shell script directly, with no template and so no version replacement. It runs
        /// the steps in a fixed order: background mesh, feature extraction, decomposition, parallel
        /// snappyHexMesh, an optional topoSet, checkMesh, the solver, three sampling passes,
        /// reconstruction and cleanup. Each tool writes to log, which is copied to a step-specific
        /// name before the next step overwrites it.
        /// </summary>
        public static bool applications(CaseCompiled caseCompiled, string location)
        {
            string name = "applications";
            string path = System.IO.Path.Combine(location, name);

            List<string> rows = new List<string>();
            string nrProc = caseCompiled.SolverSettings.NrProcessors.ToString();
            rows.Add("blockMesh > log\n");
            rows.Add("cp log blockMesh.log\n");
            rows.Add("surfaceFeatureExtract > log\n");
            rows.Add("cp log surfaceFeatureExtract.log\n");
            // Decomposition comes before snappyHexMesh so meshing runs in parallel across
            // NrProcessors ranks, the same count written into decomposeParDict.
            rows.Add("decomposePar > log\n");
            rows.Add("cp log decomposePar.log\n");
            rows.Add("mpirun -np " + nrProc + " snappyHexMesh -overwrite -parallel > log\n");
            rows.Add("cp log snappyHexMesh-parallel.log\n");

            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                // topoSet runs only when vegetation exists, the same condition under which
                // topoSetDict receives any zones.
                rows.Add("mpirun -np " + nrProc + " topoSet -parallel > log\n");
                rows.Add("cp log topoSet-parallel.log\n");
            }

            rows.Add("mpirun -np " + nrProc + " checkMesh -parallel > log\n");
            rows.Add("cp log checkMesh-parallel.log\n");

            // All processor 0 folders are deleted before any copying starts. Each one is then
            // replaced by a copy of the case's 0 folder; with NrProcessors 4 that covers
            // processor0 to processor3.
            for (int j = 0; j < caseCompiled.SolverSettings.NrProcessors; j++)
            {
                rows.Add("rm -rf ./processor" + j + "/0\n");
            }
            for (int j = 0; j < caseCompiled.SolverSettings.NrProcessors; j++)
            {
                rows.Add("cp -r 0 ./processor" + j + "/0\n");
            }

            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                for (int j = 0; j < caseCompiled.SolverSettings.NrProcessors; j++)
                {
                    // Each processor gets a triSurface folder with a copy of every vegetation's
                    // <name>_TopSurface.stl. This method takes no exclusion text, so all
                    // vegetation names are copied.
                    rows.Add("mkdir ./processor" + j + "/constant/triSurface/\n");

                    foreach (Vegetation vegetation in caseCompiled.Vegetations)
                    {
                        rows.Add("cp ./constant/triSurface/" + vegetation.Attributes.Name + "_TopSurface.stl ./processor" + j + "/constant/triSurface/" + vegetation.Attributes.Name + "_TopSurface.stl\n");
                    }
                }
            }

            rows.Add("mpirun -np " + nrProc + " simpleFoam -parallel > log\n");
            rows.Add("cp log simpleFoam-parallel.log\n");

            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                // The kEpsilon turbulence file is copied in after the solver run and before the
                // sampling passes, so only those passes read it.
                rows.Add("cp constant/turbulenceProperties.kEpsilon constant/turbulenceProperties\n");
            }

            // The three passes call the streamLines, sets and surfaces function objects, the names
            // of the dictionaries written above. -latestTime limits sampling to the final time.
            rows.Add("mpirun -np " + nrProc + " simpleFoam -parallel -postProcess -funcs \"(streamLines)\" -latestTime > log\n");
            rows.Add("cp log simpleFoam-parallel-sample-streamLines.log\n");
            rows.Add("mpirun -np " + nrProc + " simpleFoam -parallel -postProcess -funcs \"(sets)\" -latestTime > log\n");
            rows.Add("cp log simpleFoam-parallel-sample-sets.log\n");
            rows.Add("mpirun -np " + nrProc + " simpleFoam -parallel -postProcess -funcs \"(surfaces)\" -latestTime > log\n");
            rows.Add("cp log simpleFoam-parallel-sample-surfaces.log\n");
            // The mesh and then the last time step are reconstructed into the case root, which
            // must happen before the processor folders are removed below.
            rows.Add("reconstructParMesh -constant > log\n");
            rows.Add("cp log reconstructParMesh-constant.log\n");
            rows.Add("reconstructPar -latestTime > log\n");
            rows.Add("cp log reconstructPar-latestTime.log\n");

            for (int j = 0; j < caseCompiled.SolverSettings.NrProcessors; j++)
            {
                rows.Add("rm -rf ./processor" + j + "\n");
            }

            // foamLog reads the saved solver log, which the earlier copy preserved after later
            // steps overwrote log.
            rows.Add("foamLog simpleFoam-parallel.log\n");

            StringBuilder sb1 = new StringBuilder();
            foreach (string row in rows)
            {
                sb1.Append(row);
            }

            // Every row already ends with "\n", so the script is written one command per line.
            return Utilities.WriteFile(sb1.ToString(), path);
        }
        #endregion

        #endregion
    }
}
