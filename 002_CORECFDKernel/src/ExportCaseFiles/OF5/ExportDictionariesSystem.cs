using CORE.Library.Geometries;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CORE.CFD.Kernel.ExportCaseFiles.OF5
{
    /// <summary>
    /// Each method copies a template from resources, swaps fixed placeholder strings for case data,
    /// and writes the result to location. It returns what Utilities.WriteFile returns. Every
    /// placeholder must match the template text exactly, spaces included. If it does not match,
    /// StringBuilder.Replace changes nothing and the template default is written unchanged.
    /// </summary>
    public class ExportDictionariesSystem
    {
        #region meshing

        /// <summary>
        /// write a block mesh dictionary 
        /// </summary>
        public static bool blockMeshDict(CaseCompiled caseCompiled, int index, string location)
        {
            string dictionaryName = "blockMeshDict";

            string outputPath = System.IO.Path.Combine(location, dictionaryName);
            
            var text = new StringBuilder(Utilities.ReadResource(dictionaryName));

            // This is the array held by the domain, not a copy. The loop below shifts it in place,
            // so calling this method twice for the same index adds MoveVector twice.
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
            string enu = "        (" + vertices[0].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[0].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[0].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            enu += "        (" + vertices[1].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[1].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[1].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            enu += "        (" + vertices[2].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[2].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[2].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            enu += "        (" + vertices[3].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[3].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[3].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            enu += "        (" + vertices[4].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[4].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[4].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            enu += "        (" + vertices[5].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[5].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[5].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            enu += "        (" + vertices[6].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[6].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[6].Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
            enu += "        (" + vertices[7].X.ToString(CultureInfo.InvariantCulture) + "  " + vertices[7].Y.ToString(CultureInfo.InvariantCulture) + "  " + vertices[7].Z.ToString(CultureInfo.InvariantCulture) + ")";

            text.Replace(old, enu);

            //Sizing

            string cellL = Math.Round(caseCompiled.Domain.Length / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);
            string cellW = Math.Round(caseCompiled.Domain.Width / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);
            string cellH = Math.Round(caseCompiled.Domain.Height / caseCompiled.Domain.Settings.CellSize).ToString(CultureInfo.InvariantCulture);

            old = "XX YY ZZ";
            enu = cellL + " " + cellW + " " + cellH;

            text.Replace(old, enu);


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

            // Each controlDict key is matched together with its template default value, so the
            // template's values and spacing must stay exactly as written here.
            string enu = caseCompiled.SolverSettings.Application.ToString();

            string old = "application     simpleFoam;";

            string foam = "application     " + enu + ";";

            text.Replace(old, foam);


            enu = caseCompiled.SolverSettings.EndTime.ToString(CultureInfo.InvariantCulture);

            old = "endTime         2000;";

            foam = "endTime         " + enu + ";";

            text.Replace(old, foam);


            enu = caseCompiled.SolverSettings.DeltaT.ToString(CultureInfo.InvariantCulture);

            old = "deltaT          1;";

            foam = "deltaT          " + enu + ";";

            text.Replace(old, foam);


            enu = caseCompiled.SolverSettings.WriteInterval.ToString(CultureInfo.InvariantCulture);

            old = "writeInterval   100;";

            foam = "writeInterval   " + enu + ";";

            text.Replace(old, foam);


            enu = caseCompiled.SolverSettings.PurgeWrite.ToString();

            old = "purgeWrite      3;";

            foam = "purgeWrite      " + enu + ";";

            text.Replace(old, foam);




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

            string enu = (Environment.ProcessorCount - 1).ToString();
            string old = "numberOfSubdomains  36;";
            string foam = "numberOfSubdomains  " + enu + ";";

            text.Replace(old, foam);

            // The simple-decomposition split puts all subdomains along x. The count must equal
            // numberOfSubdomains, so both replacements use the same value.
            old = "36 1 1";
            foam = enu + " 1 1";

            text.Replace(old, foam);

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

            string old = "    //Insert all geometry, vegetation and subDiv boxes here...";

            string enu = "";

            foreach (var geom in caseCompiled.Geometries)
            {

                name = geom.Attributes.Name;


                // Contains is a substring test, so an empty exiPropExclude matches every name and
                // skips everything. The same filter is applied in each section so the surfaces
                // listed match across the dictionary.
                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                enu += "    " + name + ".stl" + "\n";
                enu += "    {" + "\n";
                enu += "        type triSurfaceMesh;" + "\n";
                enu += "        name " + name + ";" + "\n";
                enu += "    }" + "\n";
                enu += "" + "\n";
            }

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
                    enu += "    " + name + "_" + vegetation.Attributes.Type + ".stl" + "\n";
                    enu += "    {" + "\n";
                    enu += "        type triSurfaceMesh;" + "\n";
                    enu += "        name " + name + ";" + "\n";
                    enu += "    }" + "\n";
                    enu += "" + "\n";

                }
            }


            // RefinementGeometries is indexed per domain. A missing, null or empty entry for this
            // index simply adds no boxes.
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

                    // Box corners are shifted by the same MoveVector as the domain so they sit in
                    // the same coordinate frame.
                    min = rf.Box.Min;
                    //move to correct UTM
                    min += caseCompiled.Domain.Geometry.MoveVector;


                    max = rf.Box.Max;
                    //move to correct UTM
                    max += caseCompiled.Domain.Geometry.MoveVector;

                    enu += "    " + name + "" + "\n";
                    enu += "    {" + "\n";
                    enu += "        type searchableBox;" + "\n";
                    enu += "        min (" + min.X.ToString(CultureInfo.InvariantCulture) + "  " + min.Y.ToString(CultureInfo.InvariantCulture) + "  " + min.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                    enu += "        max (" + max.X.ToString(CultureInfo.InvariantCulture) + "  " + max.Y.ToString(CultureInfo.InvariantCulture) + "  " + max.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                    enu += "    }" + "\n";
                    enu += "" + "\n";



                }

            }

            text.Replace(old, enu);




            //2.  Where we would normally see features.file eMeshes.  Now incorporated into "object" iteration
            int ruleOfThreeLevel = 3;

            old = "       //Insert feature edge refinements here...";

            enu = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                name = geom.Attributes.Name;

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                ruleOfThreeLevel = 3;
                if (geom.Attributes.Type.Contains("Existing") || geom.Attributes.Type.Contains("Proposed") || geom.Attributes.Type.Contains("Context"))
                {
                    ruleOfThreeLevel = 4;
                }

                if (caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
                {
                    ruleOfThreeLevel = 2;
                }

                enu += "       {" + "\n";
                enu += "       file \"" + name + ".eMesh\";" + "\n";
                enu += "       level " + ruleOfThreeLevel.ToString() + ";" + "\n";
                enu += "       }" + "\n";
                enu += "" + "\n";



            }

            text.Replace(old, enu);


            //     surface wise refinement

            int ruleOfThreeGap = 1;

            ruleOfThreeLevel = 3;

            old = "        //Insert Refinement surfaces here...";

            enu = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                name = geom.Attributes.Name;

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                ruleOfThreeLevel = geom.Attributes.RefinementLevel;

                enu += "        " + name + "" + "\n";
                enu += "        {" + "\n";
                enu += "            // Surface-wise min and max refinement level" + "\n";
                enu += "            level (" + ruleOfThreeLevel.ToString() + " " + (ruleOfThreeLevel + ruleOfThreeGap).ToString() + ");" + "\n";
                enu += "" + "\n";
                enu += "            //- Optional increment (on top of max level) in small gaps" + "\n";
                enu += "            gapLevelIncrement 2;" + "\n";
                enu += "        }" + "\n";
                enu += "" + "\n";


            }

            text.Replace(old, enu);

            //   volumetric refinement


            int boxMinLevel = 3;
            int boxMaxLevel = 4;
            double boxMinDist = 1.0;
            double boxMaxDist = 3.0;

            Utilities.RefinementMode mode = Utilities.RefinementMode.inside;

            old = "        //Insert Refinement regions here...";

            enu = "";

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

                    enu += "        " + name + "" + "\n";
                    enu += "        {" + "\n";
                    enu += "            mode " + mode.ToString() + ";" + "\n";

                    // Inside and outside modes write a single level pair (min max). Distance mode
                    // writes (distance level) pairs, the max level at its distance first, so the
                    // distances rise as the levels fall. Any other mode writes a block with no
                    // levels line.
                    if (mode == Utilities.RefinementMode.inside || mode == Utilities.RefinementMode.outside)
                    {
                        //levels ((1E15 4)); 
                        enu += "            levels ((" + boxMinLevel.ToString() + " " + boxMaxLevel.ToString() + "));" + "\n";
                    }
                    else if (mode == Utilities.RefinementMode.distance)
                    {
                        //levels ((200.0 2) (500.0 1)); 
                        enu += "            levels ((" + boxMaxDist.ToString(CultureInfo.InvariantCulture) + " " + boxMaxLevel.ToString() + ") (" + boxMinDist.ToString(CultureInfo.InvariantCulture) + " " + boxMinLevel.ToString() + "));" + "\n";
                    }

                    enu += "        }" + "\n";
                    enu += "" + "\n";

                }

            }


            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (var vegetation in caseCompiled.Vegetations)
                {
                    name = vegetation.Attributes.Name;

                    if (name.Contains(exiPropExclude))
                    {
                        continue;
                    }

                    // Vegetation always uses fixed distance bands, independent of the per-box
                    // settings above.
                    mode = Utilities.RefinementMode.distance;

                    enu += "        " + name + "" + "\n";
                    enu += "        {" + "\n";
                    enu += "            mode " + mode.ToString() + ";" + "\n";
                    enu += "            levels ((1.0 5) (2.5 4) (5.0 3));" + "\n";
                    enu += "        }" + "\n";
                    enu += "" + "\n";
                }
            }

            text.Replace(old, enu);



            //4.  Location in mesh

            Vertex pointInside = caseCompiled.Domain.Geometry.PointInsideDomain;

            //move to correct UTM
            pointInside += caseCompiled.Domain.Geometry.MoveVector;

            //add a little extra to make sure we're not in a Stl or meshing box
            pointInside += new Vector(0.05, 0.05, 0.05);

            old = "    locationInMesh (0.5   0.5   99.0);";

            enu = "    locationInMesh (" + pointInside.X.ToString(CultureInfo.InvariantCulture) + "  " + pointInside.Y.ToString(CultureInfo.InvariantCulture) + "  " + pointInside.Z.ToString(CultureInfo.InvariantCulture) + ");";

            text.Replace(old, enu);



            //5.  Finally, set surface layers
            int nrLayers = 5;

            if (caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
            {
                nrLayers = 3;
            }

            old = "        //Insert Nr of Surface Layers here... ";

            enu = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                name = geom.Attributes.Name;

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                enu += "        " + name + "" + "\n";
                enu += "        {" + "\n";
                enu += "            nSurfaceLayers " + nrLayers.ToString() + ";" + "\n";
                enu += "        }" + "\n";
                enu += "" + "\n";

            }


            // The ground patch Bottom always gets layers, even if every geometry was excluded.
            enu += "        Bottom" + "\n";
            enu += "        {" + "\n";
            enu += "            nSurfaceLayers " + nrLayers.ToString() + ";" + "\n";
            enu += "        }" + "\n";
            enu += "" + "\n";

            text.Replace(old, enu);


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

            string enu = "";

            string name = "";

            foreach (var geom in caseCompiled.Geometries)
            {
                // The exclusion test here runs on the name with .stl appended, unlike the other
                // methods, which test the bare name.
                name = geom.Attributes.Name + ".stl";

                if (name.Contains(exiPropExclude))
                {
                    continue;
                }

                enu += name + "\n";
                enu += "{" + "\n";
                enu += "    // How to obtain raw features (extractFromFile || extractFromSurface)" + "\n";
                enu += "    extractionMethod extractFromSurface;" + "\n";
                enu += "    extractFromSurfaceCoeffs" + "\n";
                enu += "    {" + "\n";
                enu += "        // Mark edges whose adjacent surface normals are at an angle less" + "\n";
                enu += "        // than includedAngle as features" + "\n";
                enu += "        // - 0  : selects no edges" + "\n";
                enu += "        // - 180: selects all edges" + "\n";
                enu += "        includedAngle   150;" + "\n";
                enu += "    }" + "\n";
                enu += "" + "\n";
                enu += "    // Write options" + "\n";
                enu += "    // Write features to obj format for postprocessing" + "\n";
                enu += "    writeObj no;" + "\n";
                enu += "}" + "\n";
                enu += "" + "\n";

            }

            text.Replace(old, enu);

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


            // Only Comfort and ComfortRoof post-processors with at least one analysis point
            // produce a set, and each set is named after its post-processor.
            string old = "//Include any Sets of Comfort Points in here...";

            string enu = "";

            string set = "";

            foreach (var pp in caseCompiled.PostProcessors)
            {
                if (pp.Type == Utilities.PostProcessingType.ComfortProjected || pp.Type == Utilities.PostProcessingType.ComfortRoof)
                {
                    if (pp.AnalysisPoints != null && pp.AnalysisPoints.Count > 0)
                    {

                        set = pp.Name;

                        enu += "" + set + "" + "\n";
                        enu += "    {" + "\n";
                        enu += "        type    points;" + "\n";
                        enu += "        ordered false;" + "\n";
                        enu += "        axis    xyz;" + "\n";
                        enu += "        points  (" + "\n";

                        Vertex v = new Vertex();

                        //move to correct UTM
                        for (int i = 0; i < pp.AnalysisPoints.Count; i++)
                        {
                            v = pp.AnalysisPoints[i];

                            // Vertex addition produces a shifted value held in v only. The
                            // post-processor's stored points are not changed.
                            v += caseCompiled.Domain.Geometry.MoveVector;

                            enu += "           ( " + v.X.ToString(CultureInfo.InvariantCulture) + "  " + v.Y.ToString(CultureInfo.InvariantCulture) + "  " + v.Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";
                        }


                        enu += "        );" + "\n";
                        enu += "    }" + "\n";
                        enu += "" + "\n";
                    }
                }
            }

            text.Replace(old, enu);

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

            string enu = "";

            string surf = "";

            string ind = "";

            int count = 0;

            Plane p = new Plane();

            Vertex origin = new Vertex();


            //field names
            string fields = "";

            foreach (var pp in caseCompiled.PostProcessors)
            {
                if (pp.Type == Utilities.PostProcessingType.CuttingPlane)
                {

                    surf = pp.Name;

                    //add field
                    if (!fields.Split('\n').Contains(pp.Field))
                    {
                        fields = fields + pp.Field + "\n";
                    }

                    //X boundaries
                    if (pp.PlanesX != null && pp.PlanesX.Count > index)
                    {
                        for (int i = 0; i < pp.PlanesX[index].Count; i++)
                        {
                            p = pp.PlanesX[index][i];

                            //move to correct UTM
                            origin = p.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;


                            ind = i.ToString();

                            // Indices are zero-padded to three digits. For example, 7 becomes 007
                            // and 42 becomes 042. From 1000 up they are not padded.
                            if (i < 10) { ind = "0" + ind; }
                            if (i < 100) { ind = "0" + ind; }

                            enu += surf + "_X_" + ind + "" + "\n";
                            enu += "    {" + "\n";
                            enu += "        type            cuttingPlane;" + "\n";
                            enu += "        planeType\t    pointAndNormal;" + "\n";
                            enu += "        pointAndNormalDict" + "\n";
                            enu += "        {" + "\n";
                            enu += "        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            enu += "        normalVector    (" + p.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            enu += "        }" + "\n";
                            enu += "        interpolate     true;" + "\n";
                            enu += "        triangulate     true;" + "\n";
                            enu += "    }" + "\n";
                            enu += "" + "\n";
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

                            enu += surf + "_Y_" + ind + "" + "\n";
                            enu += "    {" + "\n";
                            enu += "        type            cuttingPlane;" + "\n";
                            enu += "        planeType\t    pointAndNormal;" + "\n";
                            enu += "        pointAndNormalDict" + "\n";
                            enu += "        {" + "\n";
                            enu += "        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            enu += "        normalVector    (" + p.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            enu += "        }" + "\n";
                            enu += "        interpolate     true;" + "\n";
                            enu += "        triangulate     true;" + "\n";
                            enu += "    }" + "\n";
                            enu += "" + "\n";
                        }
                    }

                    //Z Boundaries
                    if (pp.PlanesZ != null && pp.PlanesZ.Count > 0)
                    {
                        for (int i = 0; i < pp.PlanesZ.Count; i++)
                        {
                            p = pp.PlanesZ[i];

                            //move to correct UTM
                            origin = p.Origin;
                            origin += caseCompiled.Domain.Geometry.MoveVector;

                            ind = i.ToString();

                            if (i < 10) { ind = "0" + ind; }
                            if (i < 100) { ind = "0" + ind; }

                            enu += surf + "_Z_" + ind + "" + "\n";
                            enu += "    {" + "\n";
                            enu += "        type            cuttingPlane;" + "\n";
                            enu += "        planeType\t    pointAndNormal;" + "\n";
                            enu += "        pointAndNormalDict" + "\n";
                            enu += "        {" + "\n";
                            enu += "        basePoint       (" + origin.X.ToString(CultureInfo.InvariantCulture) + "  " + origin.Y.ToString(CultureInfo.InvariantCulture) + "  " + origin.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            enu += "        normalVector    (" + p.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + p.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            enu += "        }" + "\n";
                            enu += "        interpolate     true;" + "\n";
                            enu += "        triangulate     true;" + "\n";
                            enu += "    }" + "\n";
                            enu += "" + "\n";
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

                    if (pp.Surface != "")
                    {
                        count = 0;

                        string patch = "";

                        //search for the corresponding geometry
                        foreach (var geom in caseCompiled.Geometries)
                        {
                            // Patches are chosen by substring match of pp.Surface against the
                            // geometry type, and their names are joined with spaces. If nothing
                            // matches, no entry is written, but the field has still been added.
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

                        if (count > 0)
                        {
                            enu += surf + "" + "\n";
                            enu += "    {" + "\n";
                            enu += "        type            patchInternalField;" + "\n";
                            enu += "        patches         (" + patch + ");" + "\n";
                            enu += "        offsetMode      uniform;" + "\n";
                            enu += "        offset          (" + pp.OffsetDirection.X.ToString(CultureInfo.InvariantCulture) + " " + pp.OffsetDirection.Y.ToString(CultureInfo.InvariantCulture) + " " + pp.OffsetDirection.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                            enu += "        interpolate     true;" + "\n";
                            enu += "        triangulate     true;" + "\n";
                            enu += "    }" + "\n";
                            enu += "" + "\n";
                        }
                    }
                }




            }

            text.Replace(old, enu);


            old = "//Insert fields to sample...";

            enu = fields;

            text.Replace(old, enu);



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

            string enu = "";

            Vertex v = new Vertex();


            foreach (var pp in caseCompiled.PostProcessors)
            {
                if (pp.Type == Utilities.PostProcessingType.Streamlines)
                {
                    if (pp.StreamlinePoints != null && pp.StreamlinePoints.Count > index)
                    {
                        // Seed points from every Streamlines post-processor for this domain index
                        // are merged into one list.
                        for (int i = 0; i < pp.StreamlinePoints[index].Count; i++)
                        {
                            v = pp.StreamlinePoints[index][i];

                            //move to correct UTM
                            v += caseCompiled.Domain.Geometry.MoveVector;

                            enu += "        (" + v.X.ToString(CultureInfo.InvariantCulture) + " " + v.Y.ToString(CultureInfo.InvariantCulture) + " " + v.Z.ToString(CultureInfo.InvariantCulture) + ")" + "\n";

                        }
                    }
                }
            }

            text.Replace(old, enu);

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

            // This replaces every occurrence of "  5.0" in the template, not one specific key.
            string old = "  5.0";

            string enu = "  7.0";

            text.Replace(old, enu);



            old = "// Include any Vegetation as porous zone here...";



            enu = "";

            string name = "";

            //vegetation as porous zones
            Vertex pointInside = caseCompiled.Domain.Geometry.PointInsideDomain;

            //move to correct UTM
            pointInside += caseCompiled.Domain.Geometry.MoveVector;

            //add a little extra to make sure we're not in a Stl or meshing box
            pointInside += new Vector(0.05, 0.05, 0.05);

            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (var vegetation in caseCompiled.Vegetations)
                {
                    name = vegetation.Attributes.Name;

                    if (name.Contains(exiPropExclude))
                    {
                        continue;
                    }

                    // Each vegetation item produces two actions. The first builds a cellSet from
                    // the STL, and the second turns that set into a cellZone with the same name.
                    // They must stay in this order, because the zone reads the set.
                    enu += "    {" + "\n";
                    enu += "        name    " + name + ";" + "\n";
                    enu += "        type    cellSet;" + "\n";
                    enu += "        action  new;" + "\n";
                    enu += "        source  surfaceToCell;" + "\n";
                    enu += "        sourceInfo" + "\n";
                    enu += "        {" + "\n";
                    enu += "            file                   \"constant/triSurface/" + name + "_" + vegetation.Attributes.Type + ".stl\";" + "\n";
                    enu += "            useSurfaceOrientation  false;" + "\n";
                    enu += "            outsidePoints          ((" + pointInside.X.ToString(CultureInfo.InvariantCulture) + " " + pointInside.Y.ToString(CultureInfo.InvariantCulture) + " " + pointInside.Z.ToString(CultureInfo.InvariantCulture) + "));" + "\n";
                    enu += "            includeCut             true;" + "\n";
                    enu += "            includeInside          true;" + "\n";
                    enu += "            includeOutside         false;" + "\n";
                    enu += "            nearDistance           -1;" + "\n";
                    enu += "            curvature              -100;" + "\n";
                    enu += "        }" + "\n";
                    enu += "    }" + "\n";
                    enu += "" + "\n";
                    enu += "    {" + "\n";
                    enu += "        name    " + name + ";" + "\n";
                    enu += "        type    cellZoneSet;" + "\n";
                    enu += "        action  new;" + "\n";
                    enu += "        source  setToCellZone;" + "\n";
                    enu += "        sourceInfo" + "\n";
                    enu += "        {" + "\n";
                    enu += "            set " + name + ";" + "\n";
                    enu += "        }" + "\n";
                    enu += "    }" + "\n";
                    enu += "" + "\n";
                }
            }

            text.Replace(old, enu);

            return Utilities.WriteFile(text.ToString(), outputPath);


        }



        #endregion

    }
}
