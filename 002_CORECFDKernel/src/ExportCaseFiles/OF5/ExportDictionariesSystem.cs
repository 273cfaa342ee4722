/*
 * Builds the system dictionaries of an OpenFOAM case. Each method loads the template of the same
 * name through Utilities.ReadResource, swaps fixed placeholder strings for text generated from the
 * compiled case, and returns Utilities.WriteFile's result for location/<name>.
 * StringBuilder.Replace changes every occurrence and does nothing when a placeholder is absent, so
 * each placeholder literal must match its template character for character. Every point written is
 * shifted by the geometry's MoveVector, and the meshing and topoSet methods skip geometries and
 * vegetation whose name contains the exclusion substring. The int index selects one domain's
 * vertices, refinement boxes, X/Y cutting planes or streamline seeds, and file names must agree
 * across methods, e.g. vegetation STLs are <name>_<type>.stl in both snappyHexMeshDict and
 * topoSetDict.
 */
using CORE.Library.Geometries;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CORE.CFD.Kernel.ExportCaseFiles.OF5
{
    public class ExportDictionariesSystem
    {
        #region meshing

        /// <summary>
        /// write a block mesh dictionary 
        /// </summary>
        public static bool blockMeshDict(CaseCompiled caseCompiled, int index, string location)
        {
            // One string names both the embedded template and the output file.
            string dictionaryName = "blockMeshDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);
            
            // All edits below are made in memory on the template text; nothing reaches disk until
            // WriteFile at the end.
            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            // These are the vertices of the domain selected by index. The loop below overwrites
            // each entry with its shifted copy, so the corner lines that follow are built from
            // shifted coordinates.
            var vertices = caseCompiled.Domain.Geometry.Domains[index].Vertices;

            for (int i = 0; i < vertices.Length; i++)
            {
                var vertex = vertices[i];

                //move to correct UTM
                vertex += caseCompiled.Domain.Geometry.MoveVector;

                vertices[i] = vertex;

            }

            //vertices

            string old = "        //Insert Vertices here...";

            // Exactly eight corners are written, so Vertices must hold at least eight entries or
            // this throws IndexOutOfRangeException. Coordinates are written with a decimal point
            // whatever the machine's culture.
            string newText = "        (" + vertices[0].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[0].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[0].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            newText += "        (" + vertices[1].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[1].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[1].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            newText += "        (" + vertices[2].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[2].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[2].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            newText += "        (" + vertices[3].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[3].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[3].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            newText += "        (" + vertices[4].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[4].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[4].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            newText += "        (" + vertices[5].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[5].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[5].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            newText += "        (" + vertices[6].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[6].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[6].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            newText += "        (" + vertices[7].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[7].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[7].Z.ToString(CultureInfo.InvariantCulture) + ")";

            // The eight corner lines replace a single placeholder line. The first line carries its
            // own indentation, and the last has no trailing newline, so the template's own line
            // break follows it.
            text.Replace(old, newText);

            //Sizing

            string cellL = Math.Round(caseCompiled.Domain.Length / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);
            // Cell counts per axis are the domain size divided by CellSize, rounded with
            // Math.Round's default round-half-to-even rule. For example, Length 500 with CellSize
            // 8 gives 62.5, which is written as 62, while 63.5 would become 64.
            string cellW = Math.Round(caseCompiled.Domain.Width / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);
            string cellH = Math.Round(caseCompiled.Domain.Height / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);

            // Every occurrence of this token is replaced by the three counts in length, width,
            // height order.
            old = "XX YY ZZ";
            newText = cellL + " " + cellW + " " + cellH;

            text.Replace(old, newText);


            return Utilities.WriteFile(text.ToString(), outputPath); 


        }

        /// <summary>
        /// write a control Dict
        /// </summary>
        public static bool controlDict(CaseCompiled caseCompiled, string location)
        {

            string dictionaryName = "controlDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);


            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            // Each placeholder contains the template's default value. If that default changes in
            // the resource, the replacement stops matching and the default is silently kept.
            string value = caseCompiled.SolverSettings.Application.ToString();

            string old = "application     simpleFoam;";

            string newText = "application     " + value + ";";

            text.Replace(old, newText);


            // EndTime, DeltaT and WriteInterval use the invariant culture so fractional values
            // keep a decimal point. Application and PurgeWrite are formatted with plain ToString.
            value = caseCompiled.SolverSettings.EndTime.ToString(CultureInfo.InvariantCulture);

            old = "endTime         2000;";

            newText = "endTime         " + value + ";";

            text.Replace(old, newText);


            value = caseCompiled.SolverSettings.DeltaT.ToString(CultureInfo.InvariantCulture);

            old = "deltaT          1;";

            newText = "deltaT          " + value + ";";

            text.Replace(old, newText);


            value = caseCompiled.SolverSettings.WriteInterval.ToString(CultureInfo.InvariantCulture);

            old = "writeInterval   100;";

            newText = "writeInterval   " + value + ";";

            text.Replace(old, newText);


            value = caseCompiled.SolverSettings.PurgeWrite.ToString();

            old = "purgeWrite      3;";

            newText = "purgeWrite      " + value + ";";

            text.Replace(old, newText);




            return Utilities.WriteFile(text.ToString(), outputPath);

        }

        /// <summary>
        /// write a decompose Par Dict
        /// </summary>
        public static bool decomposeParDict(CaseCompiled caseCompiled, string location)
        {
            string dictionaryName = "decomposeParDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);

            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            //# of subDomains

            string value = (Environment.ProcessorCount - 1).ToString();
            // The subdomain count is one less than the machine's logical processor count, so 8
            // processors give 7.
            string old = "numberOfSubdomains  36;";
            string newText = "numberOfSubdomains  " + value + ";";

            text.Replace(old, newText);

            // The split triple is rewritten to <value> 1 1 so its product equals
            // numberOfSubdomains. For example, 7 1 1 divides the mesh along the first axis only.
            old = "36 1 1";
            newText = value + " 1 1";

            text.Replace(old, newText);

            return Utilities.WriteFile(text.ToString(), outputPath);

        }

        /// <summary>
        /// write fvSchemes
        /// </summary>
        public static bool fvSchemes(CaseCompiled caseCompiled, string location)
        {
            string dictionaryName = "fvSchemes";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);


            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            // The template is written exactly as it was read.
            return Utilities.WriteFile(text.ToString(), outputPath);

        }

        /// <summary>
        /// write Fv Solution
        /// </summary>
        public static bool fvSolution(CaseCompiled caseCompiled, string location)
        {
            string dictionaryName = "fvSolution";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);


            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            // Like fvSchemes, this writes the template exactly as it was read.
            return Utilities.WriteFile(text.ToString(), outputPath);

        }

        /// <summary>
        /// write meshQualityDict
        /// </summary>
        public static bool meshQualityDict(CaseCompiled caseCompiled, string location)
        {

            string dictionaryName = "meshQualityDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);

            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            return Utilities.WriteFile(text.ToString(), outputPath);


        }

        /// <summary>
        /// create the snappyHexMeshDict
        /// </summary>
        public static bool snappyHexMeshDict(CaseCompiled caseCompiled, int index, string exiPropExclude, string location)
        {
            string dictionaryName = "snappyHexMeshDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);

            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));


            //1.  Add all geometry as tri surface meshes for feature maps
            string name = "";

            // Section 1 gathers every searchable geometry into one string. It adds a
            // triSurfaceMesh per geometry, then one per vegetation, then a searchableBox per
            // refinement box of this domain.
            string old = "    //Insert all geometry, vegetation and subDiv boxes here...";

            string newText = "";

            foreach (var geom in caseCompiled.Geometries)
            {

                name = geom.Attributes.Name;


                // Exclusion is a substring test, so an exclude value of Prop skips both Prop_A and
                // Tower_Proposed, and a null value makes string.Contains throw
                // ArgumentNullException. The same test recurs in every geometry and vegetation
                // loop below.
                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                newText += "    " + name + ".stl" + "\n";
                newText += "    {" + "\n";
                newText += "        type triSurfaceMesh;" + "\n";
                // The name set here is the one the feature, surface and layer sections below refer
                // to.
                newText += "        name " + name + ";" + "\n";
                newText += "    }" + "\n";
                newText += "" + "\n";
            }

            // Vegetation is optional; a null or empty list adds nothing.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (var vegetation in caseCompiled.Vegetations)
                {
                    name = vegetation.Attributes.Name;

                    if (name.Contains(exiPropExclude))
                    {
                        continue;
                    }

                    // The STL export names a vegetation file <name>_<type>.stl.
                    newText += "    " + name + "_" + vegetation.Attributes.Type + ".stl" + "\n";
                    newText += "    {" + "\n";
                    newText += "        type triSurfaceMesh;" + "\n";
                    // The surface name omits the type suffix, even though the file does not. The
                    // vegetation region block added later under the plain name refers to this
                    // surface.
                    newText += "        name " + name + ";" + "\n";
                    newText += "    }" + "\n";
                    newText += "" + "\n";

                }
            }


            // The check covers a missing list, an index past its end, and a null or empty entry
            // for this domain; all four must pass before any box is written.
            if (caseCompiled.Domain.Geometry.RefinementGeometries != null
                && caseCompiled.Domain.Geometry.RefinementGeometries.Count > index
                && caseCompiled.Domain.Geometry.RefinementGeometries[index] != null
                && caseCompiled.Domain.Geometry.RefinementGeometries[index].Count > 0)
            {

                Vertex min;
                Vertex max;

                foreach (var rf in caseCompiled.Domain.Geometry.RefinementGeometries[index])
                {
                    //refinement box name
                    name = rf.Name;

                    // Both corners are shifted by the same vector, so the box keeps its size and
                    // its min and max relation on each axis.
                    min = rf.Box.Min;
                    //move to correct UTM
                    min += caseCompiled.Domain.Geometry.MoveVector;


                    max = rf.Box.Max;
                    //move to correct UTM
                    max += caseCompiled.Domain.Geometry.MoveVector;

                    // The box is declared under the refinement name, which the matching region
                    // block in the volumetric section reuses.
                    newText += "    " + name + "" + "\n";
                    newText += "    {" + "\n";
                    newText += "        type searchableBox;" + "\n";
                    newText += "        min (" + min.X.ToString(CultureInfo.InvariantCulture) + "  " + min.Y.ToString(CultureInfo.InvariantCulture) + "  " + min.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                    newText += "        max (" + max.X.ToString(CultureInfo.InvariantCulture) + "  " + max.Y.ToString(CultureInfo.InvariantCulture) + "  " + max.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                    newText += "    }" + "\n";
                    newText += "" + "\n";



                }

            }

            // All geometry, vegetation and box entries replace the one placeholder together.
            text.Replace(old, newText);




            //2.  Where we would normally see features.file eMeshes.  Now incorporated into "object" iteration
            int refinementLevel = 3;

            // Section 2 writes one features entry per non-excluded geometry, each reading
            // <name>.eMesh with no directory. refinementLevel is reset for each geometry so one
            // geometry's level does not carry over to the next.
            old = "       //Insert feature edge refinements here...";

            newText = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                name = geom.Attributes.Name;

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                refinementLevel = 3;
                // Level rules: 3 by default, 4 when the type contains Existing, Proposed or
                // Context, and 2 at Low resolution whatever the type. A Context geometry therefore
                // gets 4, or 2 at Low resolution.
                if (geom.Attributes.Type.Contains("Existing") || geom.Attributes.Type.Contains("Proposed") || geom.Attributes.Type.Contains("Context"))
                {
                    refinementLevel = 4;
                }

                if (caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
                {
                    refinementLevel = 2;
                }

                newText += "       {" + "\n";
                newText += "       file \"" + name + ".eMesh\";" + "\n";
                newText += "       level " + refinementLevel.ToString() + ";" + "\n";
                newText += "       }" + "\n";
                newText += "" + "\n";



            }

            text.Replace(old, newText);


            //     surface wise refinement

            int maxLevelIncrement = 1;

            refinementLevel = 3;

            old = "        //Insert Refinement surfaces here...";

            newText = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                name = geom.Attributes.Name;

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                // Each surface uses its own RefinementLevel as the minimum and one more as the
                // maximum, so a level of 3 writes level (3 4). Every surface gets the same
                // gapLevelIncrement of 2.
                refinementLevel = geom.Attributes.RefinementLevel;

                newText += "        " + name + "" + "\n";
                newText += "        {" + "\n";
                newText += "            // Surface-wise min and max refinement level" + "\n";
                newText += "            level (" + refinementLevel.ToString() + " " + (refinementLevel + maxLevelIncrement).ToString() + ");" + "\n";
                newText += "" + "\n";
                newText += "            //- Optional increment (on top of max level) in small gaps" + "\n";
                newText += "            gapLevelIncrement 2;" + "\n";
                newText += "        }" + "\n";
                newText += "" + "\n";


            }

            text.Replace(old, newText);

            //   volumetric refinement


            int boxMinLevel = 3;
            // These defaults are overwritten from each box's RefinementInfo before use.
            int boxMaxLevel = 4;
            double boxMinDist = 1.0;
            double boxMaxDist = 3.0;

            Utilities.RefinementMode mode = Utilities.RefinementMode.inside;

            old = "        //Insert Refinement regions here...";

            newText = "";

            // This is the same check as in section 1, so a box gets a region block only when it
            // was also declared as a searchableBox above.
            if (caseCompiled.Domain.Geometry.RefinementGeometries != null
                && caseCompiled.Domain.Geometry.RefinementGeometries.Count > index
                && caseCompiled.Domain.Geometry.RefinementGeometries[index] != null
                && caseCompiled.Domain.Geometry.RefinementGeometries[index].Count > 0)
            {

                foreach (var rf in caseCompiled.Domain.Geometry.RefinementGeometries[index])
                {
                    //refinement box name
                    name = rf.Name;

                    boxMinLevel = rf.RefinementInfo.MinRefinementLevel;
                    boxMaxLevel = rf.RefinementInfo.MaxRefinementLevel;
                    boxMinDist = rf.RefinementInfo.DistanceForMinLevel;
                    boxMaxDist = rf.RefinementInfo.DistanceForMaxLevel;
                    mode = rf.RefinementInfo.Mode;

                    newText += "        " + name + "" + "\n";
                    newText += "        {" + "\n";
                    // The mode is written with the enum's ToString, so member names such as inside
                    // or distance appear verbatim in the dictionary.
                    newText += "            mode " + mode.ToString() + ";" + "\n";

                    // Inside and outside modes write a single level pair (min max). Distance mode
                    // writes (distance level) pairs, the max level at its distance first, so the
                    // distances rise as the levels fall. Any other mode writes a block with no
                    // levels line.
                    if (mode == Utilities.RefinementMode.inside || mode == Utilities.RefinementMode.outside)
                    {
                        //levels ((1E15 4)); 
                        newText += "            levels ((" + boxMinLevel.ToString() + " " + boxMaxLevel.ToString() + "));" + "\n";
                    }
                    else if (mode == Utilities.RefinementMode.distance)
                    {
                        //levels ((200.0 2) (500.0 1)); 
                        newText += "            levels ((" + boxMaxDist.ToString(CultureInfo.InvariantCulture) + " " + boxMaxLevel.ToString() + ") (" + boxMinDist.ToString(CultureInfo.InvariantCulture) + " " + boxMinLevel.ToString() + "));" + "\n";
                    }

                    newText += "        }" + "\n";
                    newText += "" + "\n";

                }

            }


            // Vegetation regions are appended after the boxes in the same text. Each uses distance
            // mode with a fixed ladder of (distance level) pairs: 1.0 with level 5, 2.5 with 4,
            // and 5.0 with 3.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (var vegetation in caseCompiled.Vegetations)
                {
                    name = vegetation.Attributes.Name;

                    if (name.Contains(exiPropExclude))
                    {
                        continue;
                    }

                    mode = Utilities.RefinementMode.distance;

                    newText += "        " + name + "" + "\n";
                    newText += "        {" + "\n";
                    newText += "            mode " + mode.ToString() + ";" + "\n";
                    newText += "            levels ((1.0 5) (2.5 4) (5.0 3));" + "\n";
                    newText += "        }" + "\n";
                    newText += "" + "\n";
                }
            }

            // Box and vegetation regions replace the one region placeholder together.
            text.Replace(old, newText);



            //4.  Location in mesh

            Vertex pointInside = caseCompiled.Domain.Geometry.PointInsideDomain;

            //move to correct UTM
            pointInside += caseCompiled.Domain.Geometry.MoveVector;

            //add a little extra to make sure we're not in a Stl or meshing box
            pointInside += new Vector(0.05, 0.05, 0.05);

            // The template's seed line must read exactly as below for the shifted and nudged point
            // to be inserted.
            old = "    locationInMesh (0.5   0.5   99.0);";

            newText = "    locationInMesh (" + pointInside.X.ToString(CultureInfo.InvariantCulture) + "  " + pointInside.Y.ToString(CultureInfo.InvariantCulture) + "  " + pointInside.Z.ToString(CultureInfo.InvariantCulture) + ");";

            text.Replace(old, newText);



            //5.  Finally, set surface layers
            int nrLayers = 5;

            // Each geometry gets five layers, or three at Low resolution. The same count goes to a
            // fixed Bottom patch appended after the geometries, while vegetation gets no layers
            // entry.
            if (caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
            {
                nrLayers = 3;
            }

            old = "        //Insert Nr of Surface Layers here... ";

            newText = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                name = geom.Attributes.Name;

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                newText += "        " + name + "" + "\n";
                newText += "        {" + "\n";
                newText += "            nSurfaceLayers " + nrLayers.ToString() + ";" + "\n";
                newText += "        }" + "\n";
                newText += "" + "\n";

            }


            // Bottom is written even when every geometry has been excluded.
            newText += "        Bottom" + "\n";
            newText += "        {" + "\n";
            newText += "            nSurfaceLayers " + nrLayers.ToString() + ";" + "\n";
            newText += "        }" + "\n";
            newText += "" + "\n";

            text.Replace(old, newText);


            return Utilities.WriteFile(text.ToString(), outputPath);


        }


        /// <summary>
        /// write the surface FeatureExtractDict
        /// </summary>
        public static bool surfaceFeatureExtractDict(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {

            string dictionaryName = "surfaceFeatureExtractDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);


            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            string old = "//...insert all Geometry Names here...";

            string newText = "";

            string name = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                // The .stl suffix is appended before the exclusion test, so here the substring is
                // also matched against the suffix and across the join between name and suffix.
                name = geom.Attributes.Name + ".stl";

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                // Every entry has identical settings, including includedAngle 150 and writeObj no;
                // only the file name varies.
                newText += name + "\n";
                newText += "{" + "\n";
                newText += "    // How to obtain raw features (extractFromFile || extractFromSurface)" + "\n";
                newText += "    extractionMethod extractFromSurface;" + "\n";
                newText += "    extractFromSurfaceCoeffs" + "\n";
                newText += "    {" + "\n";
                newText += "        // Mark edges whose adjacent surface normals are at an angle less" + "\n";
                newText += "        // than includedAngle as features" + "\n";
                newText += "        // - 0  : selects no edges" + "\n";
                newText += "        // - 180: selects all edges" + "\n";
                newText += "        includedAngle   150;" + "\n";
                newText += "    }" + "\n";
                newText += "" + "\n";
                newText += "    // Write options" + "\n";
                newText += "    // Write features to obj format for postprocessing" + "\n";
                newText += "    writeObj no;" + "\n";
                newText += "}" + "\n";
                newText += "" + "\n";

            }

            text.Replace(old, newText);

            return Utilities.WriteFile(text.ToString(), outputPath);

        }

        #endregion

        #region dependent dictionaries

        /// <summary>
        /// write a sampleSets Directory
        /// </summary>
        public static bool sets(CaseCompiled caseCompiled, string location)
        {

            string dictionaryName = "sets";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);


            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));


            string old = "//Include any Sets of Comfort Points in here...";

            string newText = "";

            string set = "";

            // Only ComfortProjected and ComfortRoof processors with at least one analysis point
            // produce a set, named after the processor. All other types are skipped.
            foreach (var pp in caseCompiled.PostProcessors)
            {
                if (pp.Type == Utilities.PostProcessingType.ComfortProjected || pp.Type == Utilities.PostProcessingType.ComfortRoof)
                {
                    if (pp.AnalysisPoints != null && pp.AnalysisPoints.Count > 0)
                    {

                        set = pp.Name;

                        newText += "" + set + "" + "\n";
                        newText += "    {" + "\n";
                        newText += "        type    points;" + "\n";
                        newText += "        ordered false;" + "\n";
                        newText += "        axis    xyz;" + "\n";
                        newText += "        points  (" + "\n";

                        Vertex v = new Vertex();

                        //move to correct UTM
                        for (int i = 0; i < pp.AnalysisPoints.Count; i++)
                        {
                            // Points are written in list order, each shifted by MoveVector.
                            v = pp.AnalysisPoints[i];

                            v += caseCompiled.Domain.Geometry.MoveVector;

                            newText += "           ( " + v.X.ToString(CultureInfo.InvariantCulture) + "  " + v.Y.ToString(CultureInfo.InvariantCulture) + "  " + v.Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
                        }


                        newText += "        );" + "\n";
                        newText += "    }" + "\n";
                        newText += "" + "\n";
                    }
                }
            }

            // When no processor qualifies, the placeholder is replaced by nothing.
            text.Replace(old, newText);

            return Utilities.WriteFile(text.ToString(), outputPath);

        }


        /// <summary>
        /// write a surfaces folder
        /// </summary>
        public static bool surfaces(CaseCompiled caseCompiled, int index, string location)
        {

            string dictionaryName = "surfaces";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);

            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));


            string old = "//Include any surfaces to extract values from...";

            string newText = "";

            string surf = "";

            string ind = "";

            int count = 0;

            Plane p = new Plane();

            Vertex origin = new Vertex();


            //field names
            string fields = "";

            // One pass over the post processors builds both the surface entries and the
            // newline-separated field list. The field list fills its own placeholder after the
            // loop.
            foreach (var pp in caseCompiled.PostProcessors)
            {
                if (pp.Type == Utilities.PostProcessingType.CuttingPlane)
                {

                    surf = pp.Name;

                    //add field
                    if (!fields.Split('\n').Contains(pp.Field))
                    {
                        // A field is appended only if it is not already a line of the list, so
                        // processors sampling U, p and U again produce U and p once each.
                        fields = fields + pp.Field + "\n";
                    }

                    //X boundaries
                    if (pp.PlanesX != null && pp.PlanesX.Count > index)
                    {
                        // X and Y planes are stored per domain and read at index, while Z planes
                        // form one flat list shared by every domain.
                        for (int i = 0; i < pp.PlanesX[index].Count; i++)
                        {
                            p = pp.PlanesX[index][i];

                            //move to correct UTM
                            origin = p.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;


                            ind = i.ToString();

                            // Indices are zero-padded to three digits: 7 becomes 007, 42 becomes
                            // 042, and 123 stays 123.
                            if (i < 10) { ind = "0" + ind; }
                            if (i < 100) { ind = "0" + ind; }

                            // Entry names take the form <processor>_X_<nnn>, so planes from
                            // different processors stay distinct as long as the processor names
                            // differ.
                            newText += surf + "_X_" + ind + "" + "\n";
                            newText += "    {" + "\n";
                            newText += "        type            cuttingPlane;" + "\n";
                            newText += "        planeType\t    pointAndNormal;" + "\n";
                            newText += "        pointAndNormalDict" + "\n";
                            newText += "        {" + "\n";
                            // The base point is the shifted origin. The normal is a direction, so
                            // it is written unshifted.
                            newText += "        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            newText += "        normalVector    (" + p.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            newText += "        }" + "\n";
                            newText += "        interpolate     true;" + "\n";
                            newText += "        triangulate     true;" + "\n";
                            newText += "    }" + "\n";
                            newText += "" + "\n";
                        }
                    }

                    //Y boundaries
                    if (pp.PlanesY != null && pp.PlanesY.Count > index)
                    {
                        for (int i = 0; i < pp.PlanesY[index].Count; i++)
                        {
                            p = pp.PlanesY[index][i];

                            //move to correct UTM
                            origin = p.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;


                            ind = i.ToString();

                            if (i < 10) { ind = "0" + ind; }
                            if (i < 100) { ind = "0" + ind; }

                            newText += surf + "_Y_" + ind + "" + "\n";
                            newText += "    {" + "\n";
                            newText += "        type            cuttingPlane;" + "\n";
                            newText += "        planeType\t    pointAndNormal;" + "\n";
                            newText += "        pointAndNormalDict" + "\n";
                            newText += "        {" + "\n";
                            newText += "        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            newText += "        normalVector    (" + p.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            newText += "        }" + "\n";
                            newText += "        interpolate     true;" + "\n";
                            newText += "        triangulate     true;" + "\n";
                            newText += "    }" + "\n";
                            newText += "" + "\n";
                        }
                    }

                    //Z Boundaries
                    if (pp.PlanesZ != null && pp.PlanesZ.Count > 0)
                    {
                        // Z planes are not filtered by index, so every domain's file lists all of
                        // them.
                        for (int i = 0; i < pp.PlanesZ.Count; i++)
                        {
                            p = pp.PlanesZ[i];

                            //move to correct UTM
                            origin = p.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;

                            ind = i.ToString();

                            if (i < 10) { ind = "0" + ind; }
                            if (i < 100) { ind = "0" + ind; }

                            newText += surf + "_Z_" + ind + "" + "\n";
                            newText += "    {" + "\n";
                            newText += "        type            cuttingPlane;" + "\n";
                            newText += "        planeType\t    pointAndNormal;" + "\n";
                            newText += "        pointAndNormalDict" + "\n";
                            newText += "        {" + "\n";
                            newText += "        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            newText += "        normalVector    (" + p.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            newText += "        }" + "\n";
                            newText += "        interpolate     true;" + "\n";
                            newText += "        triangulate     true;" + "\n";
                            newText += "    }" + "\n";
                            newText += "" + "\n";
                        }
                    }
                }
                else if (pp.Type == Utilities.PostProcessingType.SurfaceExtractResults)
                {
                    surf = pp.Name;

                    //add field
                    if (!fields.Split('\n').Contains(pp.Field))
                    {
                        fields = fields + pp.Field + "\n";
                    }

                    // An empty Surface writes no entry, although its field has already been added
                    // above.
                    if (pp.Surface != "")
                    {
                        count = 0;

                        string patch = "";

                        //search for the corresponding geometry
                        foreach (var geom in caseCompiled.Geometries)
                        {
                            // Matching is a substring test on the geometry type, and every match
                            // is kept. The patches line lists all matching names joined by single
                            // spaces, e.g. A B C for three matches.
                            if (geom.Attributes.Type.Contains(pp.Surface))
                            {
                                if(count > 0)
                                {
                                    patch += " ";
                                }

                                patch += geom.Attributes.Name;
                                count++;
                            }
                        }

                        // With no matching geometry, no entry is written for this processor.
                        if (count > 0)
                        {
                            newText += surf + "" + "\n";
                            newText += "    {" + "\n";
                            newText += "        type            patchInternalField;" + "\n";
                            newText += "        patches         (" + patch + ");" + "\n";
                            newText += "        offsetMode      uniform;" + "\n";
                            // OffsetDirection is a direction, so it is written without the move
                            // vector.
                            newText += "        offset          (" + pp.OffsetDirection.X.ToString(CultureInfo.InvariantCulture) + " " + pp.OffsetDirection.Y.ToString(CultureInfo.InvariantCulture) + " " + pp.OffsetDirection.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            newText += "        interpolate     true;" + "\n";
                            newText += "        triangulate     true;" + "\n";
                            newText += "    }" + "\n";
                            newText += "" + "\n";
                        }
                    }
                }




            }

            text.Replace(old, newText);


            // This runs after the loop so that fields from every processor are included. Each
            // field is on its own line, newline-terminated.
            old = "//Insert fields to sample...";

            newText = fields;

            text.Replace(old, newText);



            return Utilities.WriteFile(text.ToString(), outputPath);

        }

        /// <summary>
        /// write stream lines dictionary
        /// </summary>
        public static bool streamLines(CaseCompiled caseCompiled, int index, string location)
        {
            string dictionaryName = "streamLines";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);

            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));


            string old = "//Insert all the seed points here...";

            string newText = "";

            Vertex v = new Vertex();


            // Seeds from every Streamlines processor for this domain go into one list, in
            // processor order and then point order.
            foreach (var pp in caseCompiled.PostProcessors)
            {
                if (pp.Type == Utilities.PostProcessingType.Streamlines)
                {
                    // A processor with fewer seed lists than index + 1 contributes nothing; with
                    // no seeds at all the placeholder becomes empty.
                    if (pp.StreamlinePoints != null && pp.StreamlinePoints.Count > index)
                    {
                        for (int i = 0; i < pp.StreamlinePoints[index].Count; i++)
                        {
                            v = pp.StreamlinePoints[index][i];

                            //move to correct UTM
                            v += caseCompiled.Domain.Geometry.MoveVector;

                            newText += "        (" + v.X.ToString(CultureInfo.InvariantCulture) + " " + v.Y.ToString(CultureInfo.InvariantCulture) + " " + v.Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";

                        }
                    }
                }
            }

            text.Replace(old, newText);

            return Utilities.WriteFile(text.ToString(), outputPath);



        }


        /// <summary>
        /// write a topo set Dictionary 
        /// </summary>
        public static bool topoSetDict(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {

            string dictionaryName = "topoSetDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);

            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            // Every occurrence of this exact literal, including its two leading spaces, becomes
            // 7.0.
            string old = "  5.0";

            string newText = "  7.0";

            text.Replace(old, newText);



            old = "// Include any Vegetation as porous zone here...";



            newText = "";

            string name = "";

            //vegetation as porous zones
            Vertex pointInside = caseCompiled.Domain.Geometry.PointInsideDomain;

            //move to correct UTM
            pointInside += caseCompiled.Domain.Geometry.MoveVector;

            //add a little extra to make sure we're not in a Stl or meshing box
            pointInside += new Vector(0.05, 0.05, 0.05);

            // Each non-excluded vegetation gets two actions. Their outside point is the same
            // shifted and nudged point that snappyHexMeshDict uses as locationInMesh.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (var vegetation in caseCompiled.Vegetations)
                {
                    name = vegetation.Attributes.Name;

                    if (name.Contains(exiPropExclude))
                    {
                        continue;
                    }

                    // The first action creates a cellSet named after the vegetation, selecting
                    // cells cut by or inside its STL surface relative to the outside point.
                    newText += "    {" + "\n";
                    newText += "        name    " + name + ";" + "\n";
                    newText += "        type    cellSet;" + "\n";
                    newText += "        action  new;" + "\n";
                    newText += "        source  surfaceToCell;" + "\n";
                    newText += "        sourceInfo" + "\n";
                    newText += "        {" + "\n";
                    // This path must match the vegetation STL name declared in snappyHexMeshDict's
                    // geometry section.
                    newText += "            file                   \"constant/triSurface/" + name + "_" + vegetation.Attributes.Type + ".stl\";" + "\n";
                    newText += "            useSurfaceOrientation  false;" + "\n";
                    newText += "            outsidePoints          ((" + pointInside.X.ToString(CultureInfo.InvariantCulture) + " " + pointInside.Y.ToString(CultureInfo.InvariantCulture) + " " + pointInside.Z.ToString(CultureInfo.InvariantCulture) + "));" + "\n";
                    newText += "            includeCut             true;" + "\n";
                    newText += "            includeInside          true;" + "\n";
                    newText += "            includeOutside         false;" + "\n";
                    newText += "            nearDistance           -1;" + "\n";
                    newText += "            curvature              -100;" + "\n";
                    newText += "        }" + "\n";
                    newText += "    }" + "\n";
                    newText += "" + "\n";
                    // The second action builds a cellZoneSet from the set just created, so it must
                    // follow the cellSet action of the same name.
                    newText += "    {" + "\n";
                    newText += "        name    " + name + ";" + "\n";
                    newText += "        type    cellZoneSet;" + "\n";
                    newText += "        action  new;" + "\n";
                    newText += "        source  setToCellZone;" + "\n";
                    newText += "        sourceInfo" + "\n";
                    newText += "        {" + "\n";
                    newText += "            set " + name + ";" + "\n";
                    newText += "        }" + "\n";
                    newText += "    }" + "\n";
                    newText += "" + "\n";
                }
            }

            text.Replace(old, newText);

            return Utilities.WriteFile(text.ToString(), outputPath);


        }



        #endregion

    }
}
