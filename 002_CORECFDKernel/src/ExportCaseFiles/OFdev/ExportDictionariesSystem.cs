/*
 * Fills text templates for a CFD case and writes each result to a file in a given folder. Most
 * methods read a named template through Utilities.ReadResource, replace fixed marker strings with
 * text built from the CaseCompiled model, and return whatever Utilities.WriteFile reports.
 * Coordinates from the model are shifted by Domain.Geometry.MoveVector before printing. Numbers
 * mostly go through the invariant culture, so decimals always use a dot. Several outputs depend on
 * each other by name: the T1..Tn passive-scalar numbering, the probes0 and scalarTransportT files
 * included by controlDict, and the streamLines, sets and surfaces functions that the run scripts
 * call.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System;
using CORE.Library.Geometries;
using System.IO;

namespace CORE.CFD.Kernel.ExportCaseFiles.OFdev
{
    /// <summary>
    /// Has only static methods and no fields. Each method builds and writes one file from the
    /// CaseCompiled it is given, so the only links between calls are the file, field and function
    /// names they write.
    /// </summary>
    public class ExportDictionariesSystem
    {
        /// <summary>
        /// Writes blockMeshDict for the domain at position index in Domain.Geometry.Domains.
        /// Domains[index] must exist and hold at least eight vertices, or the formatting lines
        /// throw IndexOutOfRangeException. The cell counts come from the whole-domain Length, Width
        /// and Height, not from the chosen sub-domain.
        /// </summary>
        public static bool blockMeshDict(CaseCompiled caseCompiled, int index, string location)
        {
            string fileName = "blockMeshDict";
            string filePath = Path.Combine(location, fileName);

            string contents = 
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            // Every template starts with this substitution: each occurrence of "  5.0", with two
            // leading spaces, becomes "  dev". string.Replace changes every match and leaves the
            // text unchanged, with no error, when a marker is absent. The same holds for every
            // marker replaced in this class.
            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);

            Vertex[] baseVertices = caseCompiled.Domain.Geometry.Domains[index].Vertices;

            // Adds MoveVector to each vertex and stores the sum back into baseVertices. That is
            // the array read from Domains[index].Vertices, so any other holder of that same array
            // sees the moved values afterwards.
            for (int i = 0; i < baseVertices.Length; i++)
            {
                Vertex v = baseVertices[i];
                v = v + caseCompiled.Domain.Geometry.MoveVector;
                baseVertices[i] = v;
            }

            toFind = "        //Insert Vertices here...";
            List<string> verticesLines;
            StringBuilder stringBuilder;

            // Writes vertices 0 to 7 in array order, one "(x  y  z)" line each, with two spaces
            // between components. The eighth line has no trailing newline, so whatever follows the
            // marker in the template continues right after the last vertex.
            verticesLines = new List<string>(); 
            verticesLines.Add("        (" + baseVertices[0].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[0].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[0].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            verticesLines.Add("        (" + baseVertices[1].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[1].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[1].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            verticesLines.Add("        (" + baseVertices[2].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[2].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[2].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            verticesLines.Add("        (" + baseVertices[3].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[3].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[3].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            verticesLines.Add("        (" + baseVertices[4].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[4].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[4].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            verticesLines.Add("        (" + baseVertices[5].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[5].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[5].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            verticesLines.Add("        (" + baseVertices[6].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[6].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[6].Z.ToString(CultureInfo.InvariantCulture) + ")\n");
            verticesLines.Add("        (" + baseVertices[7].X.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[7].Y.ToString(CultureInfo.InvariantCulture) + "  " + baseVertices[7].Z.ToString(CultureInfo.InvariantCulture) + ")");
            stringBuilder = new StringBuilder();
            foreach (string s in verticesLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);

            double lengthInX, lengthInY, lengthInZ;

            // The cell count per axis is the extent divided by CellSize, rounded with Math.Round's
            // default round-half-to-even rule. For example, Length 100 and CellSize 3 give 33.33,
            // written as 33, while an exact 2.5 would become 2.
            lengthInX = Math.Round(caseCompiled.Domain.Length/caseCompiled.Domain.Settings.CellSize);
            lengthInY = Math.Round(caseCompiled.Domain.Width / caseCompiled.Domain.Settings.CellSize);
            lengthInZ = Math.Round(caseCompiled.Domain.Height / caseCompiled.Domain.Settings.CellSize);

            toFind = "XX YY ZZ";
            // Fills the "XX YY ZZ" marker with the three counts separated by single spaces. For
            // example, counts of 33, 20 and 10 give "33 20 10".
            toReplace = lengthInX.ToString(CultureInfo.InvariantCulture) + " " + lengthInY.ToString(CultureInfo.InvariantCulture) + " " + lengthInZ.ToString(CultureInfo.InvariantCulture);

            contents = contents.Replace(toFind, toReplace);
            
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes controlDict by overwriting defaults found in the template. Each marker includes
        /// the template's default value and exact spacing, for example "endTime         2000;". If
        /// the template's spacing or default differs, that key keeps its template value.
        /// </summary>
        public static bool controlDict(CaseCompiled caseCompiled, string location)
        {
            string fileName = "controlDict";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            // The application name comes from SolverSettings.Application's ToString. For an enum,
            // that is the member name, which replaces the default "simpleFoam".
            string value = caseCompiled.SolverSettings.Application.ToString();
            toFind = "application     simpleFoam;";
            toReplace = "application     " + value + ";";
            contents = contents.Replace(toFind, toReplace);

            //endTime
            value = caseCompiled.SolverSettings.EndTime.ToString(CultureInfo.InvariantCulture);
            toFind = "endTime         2000;";
            toReplace = "endTime         " + value + ";";
            contents = contents.Replace(toFind, toReplace);

            //deltaT
            value = caseCompiled.SolverSettings.DeltaT.ToString(CultureInfo.InvariantCulture);
            toFind = "deltaT          1;";
            toReplace = "deltaT          " + value + ";";
            contents = contents.Replace(toFind, toReplace);

            //writeInterval
            value = caseCompiled.SolverSettings.WriteInterval.ToString(CultureInfo.InvariantCulture);
            toFind = "writeInterval   100;";
            toReplace = "writeInterval   " + value + ";";
            contents = contents.Replace(toFind, toReplace);

            //purgeWrite
            value = caseCompiled.SolverSettings.PurgeWrite.ToString();
            toFind = "purgeWrite      3;";
            toReplace = "purgeWrite      " + value + ";";
            contents = contents.Replace(toFind, toReplace);

            //libs
            toFind = "//libs (\"libatmosphericModels.so\");";
            // Uncomments the libs line for libatmosphericModels.so in every case, whether or not
            // the case has vegetation or atmospheric boundaries.
            toReplace = "libs (\"libatmosphericModels.so\");";
            contents = contents.Replace(toFind, toReplace);

            //probes
            if(caseCompiled.PostProcessors.Where(pp => pp.Type == Utilities.PostProcessingType.ProbePoints).ToList().Count > 0)
            {
                // The probes0 include is uncommented only when at least one post-processor has
                // type ProbePoints. That file is written by the probes method.
                toFind = "//    #include \"probes0\"";
                toReplace = "#include \"probes0\"";
                contents = contents.Replace(toFind, toReplace);
            }

            //ScalarTransport
            if (caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet).ToList().Count > 0)
            {
                // Replaces the commented include with one #includeFunc line per geometry whose
                // PassiveScalar is true, numbered from 1 in Geometries order. For example, two
                // such geometries give scalarTransportT1 and scalarTransportT2, which match the
                // files scalarTransport writes for index 1 and 2. The block runs only when some
                // geometry has an inletOutlet boundary type. If none of them is passive-scalar,
                // the marker is replaced by nothing.
                toFind = "//    #includeFunc \"scalarTransportT1\"";
                int i = 1;
                StringBuilder stb = new StringBuilder();
                foreach (Geometry geo in caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.PassiveScalar ==  true).ToList())
                {
                    stb.Append("#includeFunc \"scalarTransportT" + i.ToString() + "\"\n");
                    i++;
                }
                
                toReplace = stb.ToString();
                contents = contents.Replace(toFind, toReplace);
            }

            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Puts NrProcessors into both the numberOfSubdomains entry and the "36 1 1" split. For
        /// example, NrProcessors 8 gives "numberOfSubdomains  8;" and "8 1 1". The first marker
        /// does not contain "36 1 1", so the two replacements cannot interfere with each other.
        /// </summary>
        public static bool decomposeParDict(CaseCompiled caseCompiled, string location)
        {
            string fileName = "decomposeParDict";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);
            string toFind = "  5.0";
            string toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            string value = caseCompiled.SolverSettings.NrProcessors.ToString();
            toFind = "numberOfSubdomains  36;";
            toReplace = "numberOfSubdomains  " + value + ";";
            string newContents = contents.Replace(toFind, toReplace);


            toFind = "36 1 1";
            toReplace = value + " 1 1";
            newContents = newContents.Replace(toFind, toReplace);
            return Utilities.WriteFile(newContents, filePath);
        }

        /// <summary>
        /// Writes fvSchemes, adding a "div(phi,Tn) bounded Gauss upwind;" line for each
        /// passive-scalar geometry. It uses the same trigger, the same 1-based numbering and the
        /// same empty result as the scalar-transport block in controlDict.
        /// </summary>
        public static bool fvSchemes(CaseCompiled caseCompiled, string location)
        {
            string fileName = "fvSchemes";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            //ScalarTransport
            if (caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet).ToList().Count > 0)
            {
                toFind = "    // div(phi,T1) bounded Gauss upwind;";
                int i = 1;
                StringBuilder stb = new StringBuilder();
                foreach (Geometry geo in caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.PassiveScalar == true).ToList())
                {
                    stb.Append("    div(phi,T" + i.ToString() + ") bounded Gauss upwind;\n");
                    i++;
                }

                toReplace = stb.ToString();
                contents = contents.Replace(toFind, toReplace);
            }
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes fvSolution. The non-orthogonal corrector count depends on rotating zones and the
        /// turbulence model, and each passive scalar gets its own relaxation entry.
        /// </summary>
        public static bool fvSolution(CaseCompiled caseCompiled, string location)
        {
            string fileName = "fvSolution";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);

            // A rotating zone raises nNonOrthogonalCorrectors from 1 to 4. The kOmegaSST step
            // below searches for the same "1;" text, so the order of the two steps decides the
            // result. With a rotating zone and kOmegaSST, the first step has already written 4,
            // the second finds nothing and 4 stays. With kOmegaSST alone, the value becomes 2.
            if (caseCompiled.Geometries.Where(a => a.Attributes.IsRotatingZone == true).ToList().Count > 0)
            {
                toFind = "nNonOrthogonalCorrectors 1;";
                toReplace = "nNonOrthogonalCorrectors 4;";
                contents = contents.Replace(toFind, toReplace);
            }


            if (caseCompiled.SolverSettings.TurbulenceModel == Utilities.TurbulenceModel.kOmegaSST)
            {
                toFind = "nNonOrthogonalCorrectors 1;";
                toReplace = "nNonOrthogonalCorrectors 2;";
                contents = contents.Replace(toFind, toReplace);
            }

            if (caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet).ToList().Count > 0)
            {
                // Replaces the template's single "T.*" pattern entry with explicit entries T1..Tn,
                // each at 0.9. For example, two passive-scalar geometries give the lines "T1
                // 0.9;" and "T2              0.9;".
                toFind = "        \"T.*\"           0.9;";
                int i = 1;
                StringBuilder stb = new StringBuilder();
                foreach (Geometry geo in caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.PassiveScalar == true).ToList())
                {
                    stb.Append("        T" + i.ToString() + "              0.9;\n");
                    i++;
                }

                toReplace = stb.ToString();
                contents = contents.Replace(toFind, toReplace);
            }
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Only changes the #includeEtc path from "caseDicts/meshQualityDict" to
        /// "caseDicts/mesh/generation/meshQualityDict". The CaseCompiled argument is not read.
        /// </summary>
        public static bool meshQualityDict(CaseCompiled caseCompiled, string location)
        {
            string fileName = "meshQualityDict";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);

            toFind = "#includeEtc \"caseDicts/meshQualityDict\"";
            toReplace = "#includeEtc \"caseDicts/mesh/generation/meshQualityDict\"";
            contents = contents.Replace(toFind, toReplace);
            
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes the file probes0, the name that controlDict includes. It collects, in
        /// PostProcessors order, every point of every ProbePoints post-processor whose ProbeList is
        /// non-null and non-empty. Each point is shifted by MoveVector and written on its own "( x
        /// y  z)" line. With no probes, the marker becomes an empty string.
        /// </summary>
        public static bool probes(CaseCompiled caseCompiled, string location)
        {
            string fileName = "probes0";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            toFind = "    // ...insert all Probe Locations here...";
            List<string> lines = new List<string>();
            toReplace = "";


            Vertex vertex = new Vertex();
            foreach (PostProcessingGeometry geo in caseCompiled.PostProcessors)
            {
                if (geo.Type == Utilities.PostProcessingType.ProbePoints)
                {
                    if (geo.ProbeList != null && geo.ProbeList.Count > 0)
                    {

                        for (int i = 0; i < geo.ProbeList.Count; i++)
                        {
                            vertex = geo.ProbeList[i];
                            vertex = vertex + caseCompiled.Domain.Geometry.MoveVector;
                            lines.Add("           ( " + vertex.X.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Y.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Z.ToString(CultureInfo.InvariantCulture) + ")\n");
                        }
                    }
                }
            }
            
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in lines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();
            contents = contents.Replace(toFind, toReplace);
            
            //ScalarTransport
            if (caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet).ToList().Count > 0)
            {
                // Extends the sampled fields with the passive scalars. For example, two
                // passive-scalar geometries turn "fields ( p U );" into "fields ( p U T1 T2 );".
                toFind = "fields ( p U );";
                int i = 1;
                toReplace = "fields ( p U";
                foreach (Geometry geo in caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.PassiveScalar == true).ToList())
                {
                    toReplace += " T" + i.ToString();
                    i++;
                }
                toReplace += " );";
                contents = contents.Replace(toFind, toReplace);
            }

            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes one function file per scalar: index 3 produces the file scalarTransportT3 with
        /// "field           T3;". Every index reads the same unnumbered template
        /// "scalarTransportT", and only the line matching "field           T1;" is changed.
        /// </summary>
        public static bool scalarTransport(CaseCompiled caseCompiled, string location, int index)
        {
            string fileName = "scalarTransportT" + index.ToString();
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource("scalarTransportT");

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            toFind = "field           T1;";
            toReplace = "field           T" + index.ToString() + ";";
            contents = contents.Replace(toFind, toReplace);


            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes snappyHexMeshDict for the domain at position index. It fills six markers in turn:
        /// geometry, feature edges, refinement surfaces, refinement regions, locationInMesh and
        /// surface layers. Any geometry or vegetation whose name contains exiPropExclude is left
        /// out of every section. A null exiPropExclude makes the first name test throw
        /// ArgumentNullException.
        /// </summary>
        public static bool snappyHexMeshDict(CaseCompiled caseCompiled, int index, string exiPropExclude, string location)
        {
            string fileName = "snappyHexMeshDict";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);

            // Geometries
            toFind = "    //Insert all geometry, vegetation and subDiv boxes here...";
            List<string> listOfLines = new List<string>();
            toReplace = "";


            Vertex min = new Vertex(), max = new Vertex();


            string name;
            // Each kept geometry becomes a triSurfaceMesh entry that reads "<Name>.stl" and is
            // named <Name>. The later sections refer to the surface by that same name.
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                name = geo.Attributes.Name;
                if (!name.Contains(exiPropExclude))
                {
                    listOfLines.Add("    " + name + ".stl\n");
                    listOfLines.Add("    {\n");
                    listOfLines.Add("        type triSurfaceMesh;\n");
                    listOfLines.Add("        name " + name + ";\n");
                    listOfLines.Add("    }\n");
                    listOfLines.Add("\n");
                }
            }

            // Vegetation surfaces are named "<Name>_<Type>" here and in every other method that
            // refers to them. The exclusion test checks that combined name.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation geo in caseCompiled.Vegetations)
                {
                    name = geo.Attributes.Name + "_" + geo.Attributes.Type;
                    if (!name.Contains(exiPropExclude))
                    {
                        listOfLines.Add("    " + name + ".stl\n");
                        listOfLines.Add("    {\n");
                        listOfLines.Add("        type triSurfaceMesh;\n");
                        listOfLines.Add("        name " + name + ";\n");
                        listOfLines.Add("    }\n");
                        listOfLines.Add("\n");
                    }
                }
            }

            // RefinementGeometries holds one list per domain. Boxes are written only when the list
            // at position index exists and is non-empty. Each box's Min and Max corners are
            // shifted by MoveVector, so the boxes sit in the same frame as the moved blockMesh
            // vertices. The box names written here are the ones the refinement-region section
            // looks up.
            if(caseCompiled.Domain.Geometry.RefinementGeometries != null
                    && caseCompiled.Domain.Geometry.RefinementGeometries.Count > index
                    && caseCompiled.Domain.Geometry.RefinementGeometries[index] != null
                    && caseCompiled.Domain.Geometry.RefinementGeometries[index].Count > 0)

            {
                foreach (RefinementGeometry r in caseCompiled.Domain.Geometry.RefinementGeometries[index])
                {
                    name = r.Name;

                    min = r.Box.Min;
                    min = min + caseCompiled.Domain.Geometry.MoveVector;
                    max = r.Box.Max;
                    max = max + caseCompiled.Domain.Geometry.MoveVector;
                    listOfLines.Add("    " + name + "\n");
                    listOfLines.Add("    {\n");
                    listOfLines.Add("        type searchableBox;\n");
                    listOfLines.Add("        min (" + min.X.ToString(CultureInfo.InvariantCulture) + "  " + min.Y.ToString(CultureInfo.InvariantCulture) + "  " + min.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                    listOfLines.Add("        max (" + max.X.ToString(CultureInfo.InvariantCulture) + "  " + max.Y.ToString(CultureInfo.InvariantCulture) + "  " + max.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                    listOfLines.Add("    }\n");
                    listOfLines.Add("\n");
                }
            }


            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();
            
            contents = contents.Replace(toFind, toReplace);
            

            // maxLevelIncrement sets the gap between the minimum and maximum surface level.
            // refinementLevel is reused by three sections below, each of which assigns its own
            // value before use.
            int maxLevelIncrement = 1;
            int refinementLevel = 3;

            // Feature Edge Refinement
            toFind = "       //Insert feature edge refinements here...";
            listOfLines = new List<string>();
            toReplace = "";


            foreach (Geometry geo in caseCompiled.Geometries)
            {
                name = geo.Attributes.Name;
                if (!name.Contains(exiPropExclude))
                {
                    // The feature-edge level is 4 by default, and 5 when the geometry's Type
                    // contains "Existing", "Proposed" or "Context". Low resolution overrides both
                    // to 2, because that check runs last. Each entry points at "<Name>.eMesh".
                    refinementLevel = 4;
                    if (geo.Attributes.Type.Contains("Existing") || geo.Attributes.Type.Contains("Proposed") || geo.Attributes.Type.Contains("Context"))
                    {
                        refinementLevel = 5;
                    }

                    if (caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
                    {
                        refinementLevel = 2;
                    }

                    listOfLines.Add("       {\n");
                    listOfLines.Add("       file \"" + name + ".eMesh\";\n");
                    listOfLines.Add("       level " + refinementLevel.ToString() + ";\n");
                    listOfLines.Add("       }\n");
                    listOfLines.Add("\n");
                }
            }


            stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);

            //Refinement surface

            toFind = "        //Insert Refinement surfaces here...";
            listOfLines = new List<string>();
            toReplace = "";

            foreach (Geometry geo in caseCompiled.Geometries)
            {
                // The 3 assigned here is always overwritten by the geometry's own RefinementLevel
                // for every kept geometry. The pair written is (level, level + maxLevelIncrement),
                // so a geometry at level 3 gets "level (3 4)".
                refinementLevel = 3;

                name = geo.Attributes.Name;

                if (!name.Contains(exiPropExclude))
                {
                    refinementLevel = geo.Attributes.RefinementLevel;

                    listOfLines.Add("        " + name + "\n");
                    listOfLines.Add("        {\n");
                    listOfLines.Add("            // Surface-wise min and max refinement level\n");
                    listOfLines.Add("            level (" + refinementLevel.ToString() + " " + (refinementLevel + maxLevelIncrement).ToString() + ");\n");
                    listOfLines.Add("\n");
                    listOfLines.Add("            //- Optional increment (on top of max level) in small gaps\n");
                    listOfLines.Add("            gapLevelIncrement 1;\n");

                    // A rotating-zone geometry also gets a faceZone and a cellZone named after
                    // itself, with cellZoneInside set to inside.
                    if (geo.Attributes.IsRotatingZone)
                    {
                        listOfLines.Add("\n");
                        listOfLines.Add("            faceZone        " + name + "; \n");
                        listOfLines.Add("            cellZone        " + name + "; \n");
                        listOfLines.Add("            cellZoneInside  inside; \n");
                    }

                    listOfLines.Add("        }\n");
                    listOfLines.Add("\n");
                }
            }

            stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);



            // Refinement regions
            int refinementLevelDefault = 3;
            int refinementLevelMaxDefault = 4;
            double distanceForMinLevel = 1;
            double distanceForMaxLevel = 3;
            Utilities.RefinementMode mode = Utilities.RefinementMode.inside;


            toFind = "        //Insert Refinement regions here...";
            listOfLines = new List<string>();
            toReplace = "";


            // The regions section uses the same presence test as the box section above. The
            // rotating-zone regions are written only inside this block, so they appear only when
            // the domain at index has refinement boxes.
            if(caseCompiled.Domain.Geometry.RefinementGeometries != null
                    && caseCompiled.Domain.Geometry.RefinementGeometries.Count > index
                    && caseCompiled.Domain.Geometry.RefinementGeometries[index] != null
                    && caseCompiled.Domain.Geometry.RefinementGeometries[index].Count > 0)
            {


                foreach (RefinementGeometry r in caseCompiled.Domain.Geometry.RefinementGeometries[index])
                {
                    name = r.Name;

                    // Box settings come from each RefinementInfo. In distance mode, the pairs are
                    // written as (distance level), the max level first, so distances rise.
                    refinementLevelDefault = r.RefinementInfo.MinRefinementLevel;
                    refinementLevelMaxDefault = r.RefinementInfo.MaxRefinementLevel;
                    distanceForMinLevel = r.RefinementInfo.DistanceForMinLevel;
                    distanceForMaxLevel = r.RefinementInfo.DistanceForMaxLevel;
                    mode = r.RefinementInfo.Mode;

                    listOfLines.Add("        " + name + "\n");
                    listOfLines.Add("        {\n");
                    listOfLines.Add("            mode " + mode.ToString() + ";\n");
                    // Inside and outside modes write a single pair "levels ((min max))". For
                    // example, MinRefinementLevel 2 and MaxRefinementLevel 4 give "levels ((2
                    // 4))". A mode other than inside, outside or distance writes no levels line.
                    if (mode == Utilities.RefinementMode.inside || mode == Utilities.RefinementMode.outside)
                    {
                        listOfLines.Add("            levels ((" + refinementLevelDefault.ToString() + " " + refinementLevelMaxDefault.ToString() + "));\n");
                    }
                    else if(mode == Utilities.RefinementMode.distance)
                    {
                        // For example, DistanceForMaxLevel 1 with MaxRefinementLevel 5, and
                        // DistanceForMinLevel 3 with MinRefinementLevel 3, give "levels ((1 5) (3
                        // 3))".
                        listOfLines.Add("            levels ((" + distanceForMaxLevel.ToString(CultureInfo.InvariantCulture) + " " + refinementLevelMaxDefault.ToString() + ") (" + distanceForMinLevel.ToString(CultureInfo.InvariantCulture) + " " + refinementLevelDefault.ToString() + "));\n");
                    }
                    listOfLines.Add("        }\n");
                    listOfLines.Add("\n");
                }

                // Each rotating zone gets a distance region named after the geometry. The region's
                // five distance bands step the level down by one every 2.0 units.
                List<Geometry> rotatingZones = caseCompiled.Geometries.Where(a => a.Attributes.IsRotatingZone == true).ToList();
                foreach(Geometry r in rotatingZones)
                {
                    name = r.Attributes.Name;

                    refinementLevelDefault = r.Attributes.RefinementLevel;
                    refinementLevelMaxDefault = refinementLevelDefault + 1;
                    mode = Utilities.RefinementMode.distance;

                    listOfLines.Add("        " + name + "\n");
                    listOfLines.Add("        {\n");
                    listOfLines.Add("            mode " + mode.ToString() + ";\n");
                    // The base level is raised to at least 8 before the bands are written. For
                    // example, RefinementLevel 6 becomes 8 and gives "levels ((2.0 7) (4.0 6) (6.0
                    // 5) (8.0 4) (10.0 3))", while RefinementLevel 10 gives (2.0 9) down to (10.0
                    // 5). The refinementLevelMaxDefault value set above is not written.
                    if (refinementLevelDefault < 8)
                        refinementLevelDefault = 8;
                    listOfLines.Add("            levels ((2.0 " + (refinementLevelDefault - 1).ToString() + ") (4.0 " + (refinementLevelDefault - 2).ToString() + ") (6.0 " + (refinementLevelDefault - 3).ToString() + ") (8.0 " + (refinementLevelDefault - 4).ToString() + ") (10.0 " + (refinementLevelDefault - 5).ToString() + "));\n");
                    listOfLines.Add("        }\n");
                    listOfLines.Add("\n");
                }
            }
            // Every kept vegetation surface gets a distance region with fixed bands: level 5
            // within 1.0, level 4 within 2.5 and level 3 within 5.0. These bands do not depend on
            // index or on the refinement boxes.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation geo in caseCompiled.Vegetations)
                {
                    name = geo.Attributes.Name + "_" + geo.Attributes.Type;
                    if (!name.Contains(exiPropExclude))
                    {
                        mode = Utilities.RefinementMode.distance;
                        listOfLines.Add("        " + name + "\n");
                        listOfLines.Add("        {\n");
                        listOfLines.Add("            mode " + mode.ToString() + ";\n");
                        listOfLines.Add("            levels ((1.0 5) (2.5 4) (5.0 3));\n");
                        listOfLines.Add("        }\n");
                        listOfLines.Add("\n");
                    }
                }
            }

            stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);






            // locationInMesh is PointInsideDomain shifted by MoveVector and then by 0.05 on each
            // axis. topoSetDict computes the same point for its outsidePoints, so both files name
            // one location.
            Vertex pointInDomain = caseCompiled.Domain.Geometry.PointInsideDomain;
            pointInDomain = pointInDomain + caseCompiled.Domain.Geometry.MoveVector;
            pointInDomain = pointInDomain + new Vector(0.05, 0.05, 0.05);


            //Location in Mesh
            toFind = "    locationInMesh (0.5   0.5   99.0);";
            toReplace = "    locationInMesh (" + pointInDomain.X.ToString(CultureInfo.InvariantCulture) + "  " + pointInDomain.Y.ToString(CultureInfo.InvariantCulture) + "  " + pointInDomain.Z.ToString(CultureInfo.InvariantCulture) + ");";
            contents = contents.Replace(toFind, toReplace);

            // Every kept geometry, plus the fixed "Bottom" patch, gets 5 surface layers, or 3 at
            // Low resolution.
            refinementLevel = 5;
            if(caseCompiled.Domain.Settings.Resolution == Utilities.Resolution.Low)
            {
                refinementLevel = 3;
            }

            toFind = "        //Insert Nr of Surface Layers here... ";
            
            listOfLines = new List<string>();
            toReplace = "";

            foreach (Geometry geo in caseCompiled.Geometries)
            {
                name = geo.Attributes.Name;
                if (!name.Contains(exiPropExclude))
                {
                    listOfLines.Add("        " + name + "\n");
                    listOfLines.Add("        {\n");
                    listOfLines.Add("            nSurfaceLayers " + refinementLevel.ToString() + ";\n");
                    listOfLines.Add("        }\n");
                    listOfLines.Add("\n");
                }
            }
            // The Bottom entry is always added, even when no geometry is kept. The patch name
            // "Bottom" has to exist in the mesh for this entry to apply.
            listOfLines.Add("        Bottom\n");
            listOfLines.Add("        {\n");
            listOfLines.Add("            nSurfaceLayers " + refinementLevel.ToString() + ";\n");
            listOfLines.Add("        }\n");
            listOfLines.Add("\n");



            stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);

            
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes surfaceFeaturesDict. It lists the kept geometry STL files on one surfaces line
        /// and then adds fixed feature-extraction settings.
        /// </summary>
        public static bool surfaceFeaturesDict(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string fileName = "surfaceFeaturesDict";
            string filePath = Path.Combine(location, fileName);
            
            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            toFind = "//...insert all Geometry Names here...";
            List<string> listOfLines = new List<string>();
            toReplace = "";

            string nameCheck = "";
            string surfaceNames = "";
            int j = 0;
            // j counts the names already kept. Once it is above zero, a space is added before each
            // later geometry, so the names come out separated as in "\"A.stl\" \"B.stl\"". The
            // exclusion test here runs on the quoted file name, including ".stl", not on the bare
            // name as in snappyHexMeshDict.
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                if(j > 0)
                {
                    surfaceNames = surfaceNames + " ";
                }

                nameCheck = "\"" + geo.Attributes.Name + ".stl\"";

                if(!nameCheck.Contains(exiPropExclude))
                {
                    surfaceNames = surfaceNames + nameCheck;
                    j++;
                }
            }


            // Edges count as features when the angle between their faces is below 150 degrees.
            // Open edges are kept and non-manifold edges are dropped, as the embedded comments
            // describe.
            listOfLines.Add("surfaces (" + surfaceNames + ");\n");
            listOfLines.Add("\n");
            listOfLines.Add("// Identify a feature when angle between faces < includedAngle\n");
            listOfLines.Add("includedAngle       150;\n");
            listOfLines.Add("\n");
            listOfLines.Add("subsetFeatures\n");
            listOfLines.Add("{\n");
            listOfLines.Add("    // Keep nonManifold edges (edges with >2 connected faces)\n");
            listOfLines.Add("    nonManifoldEdges no;\n");
            listOfLines.Add("\n");
            listOfLines.Add("    // Keep open edges (edges with 1 connected face)\n");
            listOfLines.Add("    openEdges yes;\n");
            listOfLines.Add("}\n");
            listOfLines.Add("\n");
            

            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();
            
            contents = contents.Replace(toFind, toReplace);
            
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes the sets function. Its name is run as "-funcs (sets)" by the applications script.
        /// </summary>
        public static bool sets(CaseCompiled caseCompiled, string location)
        {
            string fileName = "sets";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            //Sets
            toFind = "//Include any Sets of Comfort Points in here...";
            List<string> listOfLines = new List<string>();
            toReplace = "";

            string name = "";
            Vertex vertex = new Vertex();
            foreach (PostProcessingGeometry geo in caseCompiled.PostProcessors)
            {
                // Only ComfortProjected and ComfortRoof post-processors with a non-empty
                // AnalysisPoints list produce a set. Each set is an unordered "points" set named
                // after the post-processor, and each point is shifted by MoveVector.
                if (geo.Type == Utilities.PostProcessingType.ComfortProjected || geo.Type == Utilities.PostProcessingType.ComfortRoof)
                {
                    if (geo.AnalysisPoints != null && geo.AnalysisPoints.Count > 0)
                    {
                        name = geo.Name;

                        listOfLines.Add(name + "\n");
                        listOfLines.Add("    {\n");
                        listOfLines.Add("        type    points;\n");
                        listOfLines.Add("        ordered false;\n");
                        listOfLines.Add("        axis    xyz;\n");
                        listOfLines.Add("        points  (\n");

                        for (int i = 0; i < geo.AnalysisPoints.Count; i++)
                        {
                            vertex = geo.AnalysisPoints[i];
                            vertex = vertex + caseCompiled.Domain.Geometry.MoveVector;
                            listOfLines.Add("           ( " + vertex.X.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Y.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Z.ToString(CultureInfo.InvariantCulture) + ")\n");
                        }
                        listOfLines.Add("        );\n");
                        listOfLines.Add("    }\n");
                        listOfLines.Add("\n");
                    }
                }
            }
            
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);


            //ScalarTransport

            if (caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet).ToList().Count > 0)
            {
                // Replaces the "additional fields" marker with one indented T1..Tn line per
                // passive-scalar geometry. Like the other scalar blocks, this runs only when an
                // inletOutlet boundary exists.
                toFind = "// Add additional fields to extract";
                int i = 1;
                toReplace = "";
                foreach (Geometry geo in caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.PassiveScalar == true).ToList())
                {
                    toReplace += "    T" + i.ToString() + "\n";
                    i++;
                }
                contents = contents.Replace(toFind, toReplace);
            }
            
            return Utilities.WriteFile(contents, filePath);
        }
        
        /// <summary>
        /// Writes the surfaces function for the domain at position index. It emits cutting planes
        /// and patch extractions from the post-processors, then fills the list of fields to sample.
        /// </summary>
        public static bool surfaces(CaseCompiled caseCompiled, int index, string location)
        {
            string fileName = "surfaces";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            toFind = "//Include any surfaces to extract values from...";
            List<string> listOfLines = new List<string>();
            toReplace = "";

            string name = "";
            string paddedIndex = "";

            int nrSurface = 0;

            Plane plane = new Plane();
            Vertex vertex = new Vertex();


            // field gathers the distinct field names, one per line, each ending in "\n". The
            // Split/Contains test compares whole lines, so "U" and "Ux" count as two names. A
            // repeated name is added only once.
            string field = "";
            foreach (PostProcessingGeometry geo in caseCompiled.PostProcessors)
            {


                if (geo.Type == Utilities.PostProcessingType.CuttingPlane)
                {
                    name = geo.Name;

                    // Fields are collected once each, one per line, compared line by line.
                    if (field.Split('\n').Contains(geo.Field))
                    {

                    }
                    else
                    {
                        field = field + geo.Field + "\n";
                    }


                    // PlanesX and PlanesY hold one plane list per domain, and only the list at
                    // position index is written. Each plane is a pointAndNormal cutting plane. Its
                    // origin is shifted by MoveVector, while its normal is printed unchanged.
                    if (geo.PlanesX != null && geo.PlanesX.Count > index)
                    {
                        for (int i = 0; i < geo.PlanesX[index].Count; i++)
                        {
                            plane = geo.PlanesX[index][i];

                            vertex = plane.Origin;
                            vertex = vertex + caseCompiled.Domain.Geometry.MoveVector;

                            // The plane number is zero-padded to three digits: i = 7 passes both
                            // tests and becomes "007", i = 42 passes only the second and becomes
                            // "042", and i = 123 stays "123". For example, a post-processor named
                            // Cut produces "Cut_X_007".
                            paddedIndex = i.ToString();
                            if (i < 10)
                                paddedIndex = "0" + paddedIndex;
                            if (i < 100)
                                paddedIndex = "0" + paddedIndex;
                            listOfLines.Add(name + "_X_" + paddedIndex + "\n");
                            listOfLines.Add("    {\n");
                            listOfLines.Add("        type            cuttingPlane;\n");
                            listOfLines.Add("        planeType\t    pointAndNormal;\n");
                            listOfLines.Add("        pointAndNormalDict\n");
                            listOfLines.Add("        {\n");
                            listOfLines.Add("        basePoint       (" + vertex.X.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Y.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            listOfLines.Add("        normalVector    (" + plane.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            listOfLines.Add("        }\n");
                            listOfLines.Add("        interpolate     true;\n");
                            listOfLines.Add("        filtering       none;\n");
                            listOfLines.Add("    }\n");
                            listOfLines.Add("\n");
                        }
                    }

                    if (geo.PlanesY != null && geo.PlanesY.Count > index)
                    {
                        for (int i = 0; i < geo.PlanesY[index].Count; i++)
                        {
                            plane = geo.PlanesY[index][i];

                            vertex = plane.Origin;
                            vertex = vertex + caseCompiled.Domain.Geometry.MoveVector;

                            paddedIndex = i.ToString();
                            if (i < 10)
                                paddedIndex = "0" + paddedIndex;
                            if (i < 100)
                                paddedIndex = "0" + paddedIndex;
                            listOfLines.Add(name + "_Y_" + paddedIndex + "\n");
                            listOfLines.Add("    {\n");
                            listOfLines.Add("        type            cuttingPlane;\n");
                            listOfLines.Add("        planeType\t    pointAndNormal;\n");
                            listOfLines.Add("        pointAndNormalDict\n");
                            listOfLines.Add("        {\n");
                            listOfLines.Add("        basePoint       (" + vertex.X.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Y.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            listOfLines.Add("        normalVector    (" + plane.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            listOfLines.Add("        }\n");
                            listOfLines.Add("        interpolate     true;\n");
                            listOfLines.Add("        filtering       none;\n");
                            listOfLines.Add("    }\n");
                            listOfLines.Add("\n");
                        }
                    }

                    // Unlike X and Y, PlanesZ is a single list shared by all domains, so every
                    // call writes all Z planes whatever the index.
                    if (geo.PlanesZ != null && geo.PlanesZ.Count > 0)
                    {
                        for (int i = 0; i < geo.PlanesZ.Count; i++)
                        {
                            plane = geo.PlanesZ[i];

                            vertex = plane.Origin;
                            vertex = vertex + caseCompiled.Domain.Geometry.MoveVector;

                            paddedIndex = i.ToString();
                            if (i < 10)
                                paddedIndex = "0" + paddedIndex;
                            if (i < 100)
                                paddedIndex = "0" + paddedIndex;
                            listOfLines.Add(name + "_Z_" + paddedIndex + "\n");
                            listOfLines.Add("    {\n");
                            listOfLines.Add("        type            cuttingPlane;\n");
                            listOfLines.Add("        planeType\t    pointAndNormal;\n");
                            listOfLines.Add("        pointAndNormalDict\n");
                            listOfLines.Add("        {\n");
                            listOfLines.Add("        basePoint       (" + vertex.X.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Y.ToString(CultureInfo.InvariantCulture) + "  " + vertex.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            listOfLines.Add("        normalVector    (" + plane.Normal.X.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Y.ToString(CultureInfo.InvariantCulture) + "  " + plane.Normal.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                            listOfLines.Add("        }\n");
                            listOfLines.Add("        interpolate     true;\n");
                            listOfLines.Add("        filtering       none;\n");
                            listOfLines.Add("    }\n");
                            listOfLines.Add("\n");
                        }
                    }

                }
                else if (geo.Type == Utilities.PostProcessingType.SurfaceExtractResults)
                {
                    name = geo.Name;

                    if (field.Split('\n').Contains(geo.Field))
                    {

                    }
                    else
                    {
                        field = field + geo.Field + "\n";
                    }

                    // Surface is a substring matched against each geometry's Type, and every match
                    // is collected into a space-separated name list. When nothing matches,
                    // nrSurface stays 0 and no entry is written.
                    if (geo.Surface != "")
                    {
                        nrSurface = 0;
                        string names = "";

                        //Extra surface info
                        Vector offsetVector = geo.OffsetDirection;
                        // A missing OffsetDirection is treated as a zero vector so the
                        // multiplication below can run.
                        if (offsetVector == null)
                            offsetVector = new Vector();
                        // The offset printed is the direction scaled by Offset. For example,
                        // direction (0, 0, 1) with Offset 1.5 gives "(0 0 1.5)".
                        offsetVector *= geo.Offset;
                        foreach (Geometry surfaceGeo in caseCompiled.Geometries)
                        {
                            if (surfaceGeo.Attributes.Type.Contains(geo.Surface))
                            {
                                if (nrSurface > 0)
                                    names += " ";
                                names += surfaceGeo.Attributes.Name;

                                nrSurface++;
                            }
                        }

                        string[] allNames;
                        if (nrSurface > 0)
                        {
                            

                            // At zero offset, one patch entry is written per matched surface,
                            // named after the post-processor and the surface.
                            if (geo.Offset == 0.0)
                            {
                                // With zero offset, each matched patch gets its own entry, named
                                // "<post-processor>_<patch>", that samples that patch directly.
                                // The list is split back apart on single spaces.
                                allNames = names.Split(' ');
                                foreach (string patchName in allNames)
                                {

                                    listOfLines.Add(name + "_" + patchName + "\n");
                                    listOfLines.Add("    {\n");
                                    listOfLines.Add("        type            patch;\n");
                                    listOfLines.Add("        patches         (" + patchName + ");\n");
                                    listOfLines.Add("        triangulate     true;\n");
                                    listOfLines.Add("    }\n");
                                    listOfLines.Add("\n");
                                }
                            }
                            else
                            {
                                // With a non-zero offset, one patchInternalField entry covers all
                                // matched patches together. Its values are taken at the uniform
                                // offset from the patch faces.
                                listOfLines.Add(name + "\n");
                                listOfLines.Add("    {\n");
                                listOfLines.Add("        type            patchInternalField;\n");
                                listOfLines.Add("        patches         (" + names + ");\n");
                                listOfLines.Add("        offsetMode      uniform;\n");
                                listOfLines.Add("        offset          (" + offsetVector.X.ToString(CultureInfo.InvariantCulture) + " " + offsetVector.Y.ToString(CultureInfo.InvariantCulture) + " " + offsetVector.Z.ToString(CultureInfo.InvariantCulture) + ");\n");
                                listOfLines.Add("        interpolate     true;\n");
                                listOfLines.Add("        triangulate     true;\n");
                                listOfLines.Add("    }\n");
                                listOfLines.Add("\n");
                            }
                        }
                    }
                }
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);




            // The sample-field marker receives the collected field lines followed by T1..Tn. This
            // replacement runs even when no scalar block applies, in which case only the collected
            // fields are written.
            toFind = "//Insert fields to sample...";
            toReplace = field;


            //ScalarTransport
            if (caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet).ToList().Count > 0)
            {
                int i = 1;
                foreach (Geometry geo in caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.PassiveScalar == true).ToList())
                {
                    toReplace += "        T" + i.ToString() + "\n";
                    i++;
                }
                
            }

            contents = contents.Replace(toFind, toReplace);

            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes the streamLines seed points for the domain at position index. It takes the point
        /// list at that position from every Streamlines post-processor that has one, shifted by
        /// MoveVector and written one "(x y z)" per line.
        /// </summary>
        public static bool streamLines(CaseCompiled caseCompiled, int index, string location)
        {
            string fileName = "streamLines";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            toFind = "//Insert all the seed points here...";
            List<string> listOfLines = new List<string>();
            toReplace = "";

            Vertex vertex = new Vertex();

            string name;
            foreach (PostProcessingGeometry geo in caseCompiled.PostProcessors)
            {
                if (geo.Type == Utilities.PostProcessingType.Streamlines)
                {
                    if(geo.StreamlinePoints != null && geo.StreamlinePoints.Count > index)
                    {
                        name = geo.Name;

                        for (int j = 0; j < geo.StreamlinePoints[index].Count; j++)
                        {
                            vertex = geo.StreamlinePoints[index][j];
                            vertex = vertex + caseCompiled.Domain.Geometry.MoveVector;
                            listOfLines.Add("        (" + vertex.X.ToString(CultureInfo.InvariantCulture) + " " + vertex.Y.ToString(CultureInfo.InvariantCulture) + " " + vertex.Z.ToString(CultureInfo.InvariantCulture) + ")\n");
                        }
                    }
                }
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();
            
            contents = contents.Replace(toFind, toReplace);

            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes topoSetDict. Each kept vegetation surface becomes a porous cell zone through two
        /// actions, described below.
        /// </summary>
        public static bool topoSetDict(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string fileName = "topoSetDict";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            toFind = "  5.0";
            toReplace = "  dev";
            contents = contents.Replace(toFind, toReplace);
            
            // Vegetation
            toFind = "// Include any Vegetation as porous zone here...";
            List<string> listOfLines = new List<string>();
            toReplace = "";

            string name = "";
            // This is the same shifted interior point used for locationInMesh. It is passed as
            // outsidePoints, so cells on that side of each vegetation surface count as outside.
            Vertex p = caseCompiled.Domain.Geometry.PointInsideDomain;
            p = p + caseCompiled.Domain.Geometry.MoveVector;
            p = p + new Vector(0.05, 0.05, 0.05);
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation geo in caseCompiled.Vegetations)
                {
                    name = geo.Attributes.Name + "_" + geo.Attributes.Type;
                    if (!name.Contains(exiPropExclude))
                    {
                        // The first action builds a cellSet from the cells inside or cut by
                        // "constant/triSurface/<Name>_<Type>.stl". The second turns that set into
                        // a cellZone of the same name, so the two actions must run in this order.
                        listOfLines.Add("    {\n");
                        listOfLines.Add("        name    " + name + ";\n");
                        listOfLines.Add("        type    cellSet;\n");
                        listOfLines.Add("        action  new;\n");
                        listOfLines.Add("        source  surfaceToCell;\n");
                        listOfLines.Add("        sourceInfo\n");
                        listOfLines.Add("        {\n");
                        listOfLines.Add("            file                   \"constant/triSurface/" + name + ".stl\";\n");
                        listOfLines.Add("            useSurfaceOrientation  false;\n");
                        listOfLines.Add("            outsidePoints          ((" + p.X.ToString(CultureInfo.InvariantCulture) + " " + p.Y.ToString(CultureInfo.InvariantCulture) + " " + p.Z.ToString(CultureInfo.InvariantCulture) + "));\n");
                        listOfLines.Add("            includeCut             true;\n");
                        listOfLines.Add("            includeInside          true;\n");
                        listOfLines.Add("            includeOutside         false;\n");
                        listOfLines.Add("            nearDistance           -1;\n");
                        listOfLines.Add("            curvature              -100;\n");
                        listOfLines.Add("        }\n");
                        listOfLines.Add("    }\n");
                        listOfLines.Add("\n");
                        listOfLines.Add("    {\n");
                        listOfLines.Add("        name    " + name + ";\n");
                        listOfLines.Add("        type    cellZoneSet;\n");
                        listOfLines.Add("        action  new;\n");
                        listOfLines.Add("        source  setToCellZone;\n");
                        listOfLines.Add("        sourceInfo\n");
                        listOfLines.Add("        {\n");
                        listOfLines.Add("            set " + name + ";\n");
                        listOfLines.Add("        }\n");
                        listOfLines.Add("    }\n");
                        listOfLines.Add("\n");
                    }
                }
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in listOfLines)
            {
                stringBuilder.Append(s);
            }
            toReplace = stringBuilder.ToString();

            contents = contents.Replace(toFind, toReplace);
            
            
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes the "applications" shell script from scratch, without a template. It runs
        /// meshing, the solver and post-processing in a fixed order on NrProcessors processes.
        /// NrProcessors 0 leaves every per-processor loop empty and writes "-np 0".
        /// </summary>
        public static bool applications(CaseCompiled caseCompiled, string location)
        {
            string fileName = "applications";
            string filePath = Path.Combine(location, fileName);

            string contents;
            
            List<string> lines = new List<string>();
            string nr = caseCompiled.SolverSettings.NrProcessors.ToString();

            // Each tool writes to "log", which is then copied to a per-step file. The copy is
            // needed because the next step overwrites "log".
            lines.Add("blockMesh > log\n");
            lines.Add("cp log blockMesh.log\n");
            lines.Add("surfaceFeatures > log\n");
            lines.Add("cp log surfaceFeatures.log\n");
            lines.Add("decomposePar > log\n");
            lines.Add("cp log decomposePar.log\n");
            // The order matters: surfaceFeatures and decomposePar must finish before the parallel
            // snappyHexMesh run. topoSet runs only for vegetation cases, after meshing and before
            // checkMesh.
            lines.Add("mpirun -np " + nr + " --oversubscribe snappyHexMesh -overwrite -parallel > log\n");
            lines.Add("cp log snappyHexMesh-parallel.log\n");
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                lines.Add("mpirun -np " + nr + " --oversubscribe topoSet -parallel > log\n");
                lines.Add("cp log topoSet-parallel.log\n");
            }
            lines.Add("mpirun -np " + nr + " --oversubscribe checkMesh -parallel > log\n");
            lines.Add("cp log checkMesh-parallel.log\n");
            // Deletes each processor's 0 directory and copies the case's 0 directory into it. The
            // loops cover processor0 up to processor(NrProcessors - 1).
            for (int i = 0; i < caseCompiled.SolverSettings.NrProcessors; i++)
            {
                lines.Add("rm -rf ./processor" + i.ToString() + "/0\n");
            }
            for (int i = 0; i < caseCompiled.SolverSettings.NrProcessors; i++)
            {
                lines.Add("cp -r 0 ./processor" + i.ToString() + "/0\n");
            }
            // Vegetation cases also copy each "<Name>_<Type>_TopSurface.stl" into every
            // processor's constant/triSurface folder, creating that folder first.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                for (int i = 0; i < caseCompiled.SolverSettings.NrProcessors; i++)
                {
                    lines.Add("mkdir ./processor" + i.ToString() + "/constant/triSurface/\n");
                    foreach (Vegetation geo in caseCompiled.Vegetations)
                    {
                        lines.Add("cp ./constant/triSurface/" + geo.Attributes.Name + "_" + geo.Attributes.Type + "_TopSurface.stl ./processor" + i.ToString() + "/constant/triSurface/" + geo.Attributes.Name + "_" + geo.Attributes.Type + "_TopSurface.stl\n");
                    }
                }
            }
            lines.Add("mpirun -np " + nr + " --oversubscribe simpleFoam -parallel > log\n");
            lines.Add("cp log simpleFoam-parallel.log\n");
            
            // After the solve, vegetation cases overwrite constant/turbulenceProperties with the
            // kEpsilon variant. The post-processing runs below then read the replaced file.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                lines.Add("cp constant/turbulenceProperties.kEpsilon constant/turbulenceProperties\n");
            }
            
            // Runs the streamLines, sets and surfaces functions on the latest time. Their names
            // are the file names written by the methods of the same name in this class.
            lines.Add("mpirun -np " + nr + " --oversubscribe simpleFoam -parallel -postProcess -funcs \"(streamLines)\" -latestTime > log\n");
            lines.Add("cp log simpleFoam-parallel-sample-streamLines.log\n");
            lines.Add("mpirun -np " + nr + " --oversubscribe simpleFoam -parallel -postProcess -funcs \"(sets)\" -latestTime > log\n");
            lines.Add("cp log simpleFoam-parallel-sample-sets.log\n");
            lines.Add("mpirun -np " + nr + " --oversubscribe simpleFoam -parallel -postProcess -funcs \"(surfaces)\" -latestTime > log\n");
            lines.Add("cp log simpleFoam-parallel-sample-surfaces.log\n");
            // Rebuilds the mesh and the latest time from the processor directories. After that,
            // every processor directory is removed and foamLog parses the solver log.
            lines.Add("reconstructParMesh -constant > log\n");
            lines.Add("cp log reconstructParMesh-constant.log\n");
            lines.Add("reconstructPar -latestTime > log\n");
            lines.Add("cp log reconstructPar-latestTime.log\n");
            for (int i = 0; i < caseCompiled.SolverSettings.NrProcessors; i++)
            {
                lines.Add("rm -rf ./processor" + i.ToString() + "\n");
            }
            lines.Add("foamLog simpleFoam-parallel.log\n");

            StringBuilder stringBuilder = new StringBuilder();
            foreach (string s in lines)
            {
                stringBuilder.Append(s);
            }
            contents = stringBuilder.ToString();

            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes the job script "of.slurm". Every "$caseName" is replaced with the case name, with
        /// spaces turned into hyphens, and every "$noProcessors" with NrProcessors.
        /// </summary>
        public static bool slurmScript(CaseCompiled caseCompiled, string location)
        {
            string fileName = "of.slurm";
            string filePath = Path.Combine(location, fileName);

            string contents = 
                Utilities.ReadResource(fileName);

            string toFind, toReplace;

            //Case Name slurm name
            toFind = "$caseName";
            // Only spaces are replaced. Other characters in CaseName pass through unchanged.
            toReplace = caseCompiled.CaseName.Replace(' ', '-');
            contents = contents.Replace(toFind, toReplace);

            //Number of processors
            toFind = "$noProcessors";
            toReplace = caseCompiled.SolverSettings.NrProcessors.ToString();
            contents = contents.Replace(toFind, toReplace);

            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Copies the Allclean template unchanged. Neither the "  5.0" substitution nor the
        /// CaseCompiled argument is used.
        /// </summary>
        public static bool allClean(CaseCompiled caseCompiled, string location)
        {
            string fileName = "Allclean";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);
            
            return Utilities.WriteFile(contents, filePath);
        }

        /// <summary>
        /// Writes Allrun by expanding three anchor lines of the template. Each replacement repeats
        /// its anchor text first, so the original command stays and the new lines follow it. If an
        /// anchor occurs more than once, every copy is expanded.
        /// </summary>
        public static bool allRun(CaseCompiled caseCompiled, string location)
        {
            string fileName = "Allrun";
            string filePath = Path.Combine(location, fileName);

            string contents =
                Utilities.ReadResource(fileName);

            string toFind;
            
            //Veg
            toFind = "runParallel snappyHexMesh -overwrite";

            List<string> lines = new List<string>();
            string s = "";

            StringBuilder stringBuilder = new StringBuilder();

            // For vegetation cases, "runParallel topoSet" is added right after the snappyHexMesh
            // line. Without vegetation that line is left alone.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                lines.Add(toFind + "\n");
                lines.Add("runParallel topoSet\n");
                foreach (string line in lines)
                {
                    stringBuilder.Append(line);
                }
                s = stringBuilder.ToString();
                contents = contents.Replace(toFind, s);
            }


            //Reconstruct

            toFind = "runParallel checkMesh";

            lines = new List<string>();

            List<string> processorRemovalLines = new List<string>();

            // Lines added after checkMesh reset each processor's 0 directory from the case's 0
            // directory. Vegetation cases also get the top-surface copies, following the same
            // steps as the applications script.
            lines.Add(toFind + "\n");
            lines.Add("\n");
            // Collects the processor-directory removal lines while the reset lines are built. They
            // are inserted later, after the reconstructPar anchor.
            for (int i = 0; i < caseCompiled.SolverSettings.NrProcessors; i++)
            {
                processorRemovalLines.Add("rm -rf ./processor" + i.ToString() + "\n");
                lines.Add("rm -rf ./processor" + i.ToString() + "/0\n");
            }
            for (int i = 0; i < caseCompiled.SolverSettings.NrProcessors; i++)
            {
                lines.Add("cp -r 0 ./processor" + i.ToString() + "/0\n");
            }
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                for (int i = 0; i < caseCompiled.SolverSettings.NrProcessors; i++)
                {
                    lines.Add("mkdir ./processor" + i.ToString() + "/constant/triSurface/\n");
                    foreach (Vegetation geo in caseCompiled.Vegetations)
                    {
                        lines.Add("cp ./constant/triSurface/" + geo.Attributes.Name + "_" + geo.Attributes.Type + "_TopSurface.stl ./processor" + i.ToString() + "/constant/triSurface/" + geo.Attributes.Name + "_" + geo.Attributes.Type + "_TopSurface.stl\n");
                    }
                }
            }

            stringBuilder = new StringBuilder();
            foreach (string line in lines)
            {
                stringBuilder.Append(line);
            }
            s = stringBuilder.ToString();
            contents = contents.Replace(toFind, s);



            //Remove processor folders
            toFind = "runApplication reconstructPar -latestTime";

            // Deletes every processor directory after reconstructPar, one rm line per processor,
            // which is the same cleanup that ends the applications script.
            stringBuilder = new StringBuilder();
            stringBuilder.Append(toFind + "\n");
            stringBuilder.Append("\n");
            foreach (string line in processorRemovalLines)
            {
                stringBuilder.Append(line);
            }
            s = stringBuilder.ToString();
            contents = contents.Replace(toFind, s);
            
            return Utilities.WriteFile(contents, filePath);
        }
    }
}
