/*
 * Builds a case folder on disk from a compiled case and fills it with solver input. For the
 * simpleFoam application it writes one OpenFOAM case per wind direction; for the incompressible
 * LBM application it writes a single case with inlet tables, probes and geometry. Run picks a
 * unique, day-stamped folder under the user's NuadaCFD folder, dispatches to a per-version
 * dictionary writer, then calls ExportSTL and finally serialises the compiled case to JSON, each
 * later step running only while the accumulated result is still true. Every writer chains
 * exporters that return a bool and stops at the first false. ExportSTL stages meshes in a
 * temporary folder, copies them into the case and deletes the staging files only after copying
 * reported success.
 */
using CORE.CFD.Kernel.ExportCaseFiles.OF5;
using g3;
using Kitware.VTK;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace CORE.CFD.Kernel.ExportCaseFiles
{
    /// <summary>
    /// Stateless entry point; all members are static and share nothing except the folders they
    /// write into, so Run is the only public way in and fixes the order of steps.
    /// </summary>
    public class ExportCFD
    {
        /// <summary>
        /// Returns true only if the dictionaries, the STL copy and the JSON file were all produced.
        /// Failures inside the called writers show up as false, while folder-naming, copy and
        /// serialisation problems surface as exceptions. The caseCompiled argument is modified,
        /// because its ExportPath is set to the new case folder.
        /// </summary>
        public static bool Run(CaseCompiled caseCompiled)
        {
            bool result = true;

            // NuadaCFD folder has to exist...
            string exportPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NuadaCFD");
            // Created on first use, so later Path.Combine calls always point into an existing
            // root.
            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }

            var toDay = DateTime.Today;
            // Two-digit year, month and day; this string both prefixes the new folder name and is
            // used to recognise folders created earlier on the same day.
            string caseDatePartOfFolderName = toDay.ToString("yyMMdd");

            // Find subdirectories in the export path, retrieve maximum name
            string[] subDirectories = Directory.GetDirectories(exportPath);
            // Ends up one above the highest index found among today's folders, or 0 when there are
            // none, so the first case of a day gets index 0000.
            int maxNameSubDirectoryIndex = 0;
            int currentNameSubDirectoryIndex = 0;

            if (subDirectories != null && subDirectories.Length != 0)
            {
                for (int j = 0; j < subDirectories.Length; j++)
                {
                    string name = subDirectories[j];

                    // name should be today...
                    if (name.Contains(caseDatePartOfFolderName))
                    {
                        // Only the last path segment is parsed, so underscores in parent
                        // directories do not shift the split positions.
                        name = name.Split(Path.DirectorySeparatorChar).Last();

                        string[] splitted = name.Split('_');

                        // Folders with fewer than three underscore-separated parts are ignored;
                        // longer case names with extra underscores still parse, because only part
                        // 1 is read.
                        if (splitted != null && splitted.Length >= 3)
                        {
                            try
                            {
                                // Part 1 is the zero-padded sequence number written by this
                                // method, for example "0007" parses to 7.
                                currentNameSubDirectoryIndex = Convert.ToInt32(splitted[1]);

                                // Keeps the next free index rather than the maximum itself: with
                                // today's folders numbered 3 and 7, the loop moves to 4 and then
                                // 8, and a later 5 changes nothing, so the new folder gets 8.
                                if (currentNameSubDirectoryIndex >= maxNameSubDirectoryIndex)
                                {
                                    maxNameSubDirectoryIndex = currentNameSubDirectoryIndex + 1;
                                }
                            }
                            catch
                            {
                                // Any same-day folder whose second part is not an integer aborts
                                // the whole export instead of being skipped.
                                throw new Exception("String is not in the expected format of a number...");
                            }
                        }
                    }
                }
            }

            // maxNameSubDirectoryIndex should be at least 4 digits wide...
            string toStringSubIndex = maxNameSubDirectoryIndex.ToString();

            // Left-pads to four digits step by step: 8 gets three zeros and becomes "0008", 42
            // becomes "0042", 123 becomes "0123"; 1000 and above stay unpadded and simply grow
            // wider.
            if (maxNameSubDirectoryIndex < 10)
                toStringSubIndex = "0" + toStringSubIndex;

            if (maxNameSubDirectoryIndex < 100)
                toStringSubIndex = "0" + toStringSubIndex;

            if (maxNameSubDirectoryIndex < 1000)
                toStringSubIndex = "0" + toStringSubIndex;

            // The domain settings supply the ExiProp tag, resolution, vegetation season and wind
            // directions used below.
            var domainABLSettings = caseCompiled.Domain.Settings;

            // Add the vegetation season to the name
            string strVegetation = "WinterVEG";

            // Winter is the default label; the summer flag only switches it when set to true.
            if(domainABLSettings.IsSummerVegetation == true)
            {
                strVegetation = "SummerVEG";
            }

            // and no vegetation
            if(caseCompiled.Vegetations == null || caseCompiled.Vegetations.Count == 0)
            {
                // Checked after the season, so an empty or null vegetation list overrides both
                // season labels.
                strVegetation = "noVEG";
            }

            // Resulting layout: date, padded index, the literal CFD, case name, ExiProp tag,
            // resolution and vegetation label, joined by underscores. The date and index sit in
            // parts 0 and 1 so the scan above can find them again.
            string caseDirectoryName = caseDatePartOfFolderName + "_" + toStringSubIndex + "_CFD_" + caseCompiled.CaseName + "_" + domainABLSettings.ExiProp + "_" 
                + domainABLSettings.Resolution.ToString() + "_" + strVegetation;
            exportPath = Path.Combine(exportPath, caseDirectoryName);
            if (!Directory.Exists(exportPath))
            {
                Directory.CreateDirectory(exportPath);
            }

            // Stored on the case before any writer runs, so the serialised JSON at the end carries
            // the folder it was written into.
            caseCompiled.ExportPath = exportPath;

            // Derives the geometry type to exclude from the ExiProp tag: "EXI" maps to TypeNames
            // entry 1, "PROP" maps to entry 0, and any other value is passed on unchanged to every
            // writer and to ExportSTL.
            string exiPropExclude = caseCompiled.Domain.Settings.ExiProp;

            if (exiPropExclude == "EXI")
                exiPropExclude = Utilities.TypeNames[1];
            if (exiPropExclude == "PROP")
                exiPropExclude = Utilities.TypeNames[0];

            // for each wind direction present create a sub directory and export an OpenFOAM case
            // if compiling for LBM (indoor) wind directions will be ignored...
            if (caseCompiled.SolverSettings.Application == Utilities.Solver.simpleFoam)
            {
                // Each wind direction becomes a complete, independent OpenFOAM case in a subfolder
                // named after the direction; the index i is passed so the writers can pick the
                // per-direction data.
                for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
                {
                    WindDirection windDirection = caseCompiled.Domain.Settings.WindDirections[i];

                    // An existing folder is reused; the writers write into it without clearing it
                    // first.
                    string caseFolder = Path.Combine(exportPath, windDirection.Name);
                    if (!Directory.Exists(caseFolder))
                    {
                        Directory.CreateDirectory(caseFolder);
                    }


                    // OFversion 5 goes to the OF5 writers and 7 goes to the OFdev writers; any
                    // other value writes no dictionaries and leaves result unchanged.
                    if(caseCompiled.SolverSettings.OFversion == 5)
                    {
                        // A failed wind direction keeps result false, whatever the later ones give.
                        result &= OF5Export(caseCompiled, windDirection, i, exiPropExclude, caseFolder);
                    }
                    else if(caseCompiled.SolverSettings.OFversion == 7)
                    {
                        result &= OFdevExport(caseCompiled, windDirection, i, exiPropExclude, caseFolder);
                    }
                }
            }
            else if(caseCompiled.SolverSettings.Application == Utilities.Solver.Incompressible_LBM)
            {
                // LBM writes one case at the top folder level, and wind directions play no part in
                // its folder structure.
                result = LBMExport(caseCompiled, exportPath);
            }

            // The STL export is skipped once any dictionary writer has failed, so a broken case
            // gets no geometry or JSON.
            if (result)
            {
                // Overwrites the earlier success flag; ExportSTL returns false when it copies
                // nothing, for example when there are no wind directions or no meshes.
                result = ExportSTL(caseCompiled, exiPropExclude, exportPath);
            }

            // Export the compiled case result
            if (result)
            {
                try
                {

                    // A minute-stamped file name lets several exports into the same case folder
                    // keep separate snapshots.
                    SerializeCase(Path.Combine(exportPath, "caseCompiled_" + DateTime.Now.ToString("yyMMdd_HHmm") + ".json"), caseCompiled);
                }
                catch (Exception ex)
                {
                    // Wraps any serialisation failure so the caller sees one exception type with
                    // the original message appended.
                    throw new Exception(string.Format("Serialisation didn't succeed... - {0}", ex.Message));
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the whole CaseCompiled graph with Newtonsoft's default settings; only properties
        /// it can serialise end up in the file.
        /// </summary>
        private static void SerializeCase(string fileName, CaseCompiled caseCompiled)
        {
            var serializer = new JsonSerializer();

            // StreamWriter creates or overwrites the file, and both writers are disposed so the
            // JSON is flushed even if serialisation throws.
            using (StreamWriter sw = new StreamWriter(fileName))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, caseCompiled);
            }
        }

        /// <summary>
        /// Prepares the ABLinlet and Geometry subfolders, then writes inlet tables followed by
        /// probes; the first writer returning false ends the method with false.
        /// </summary>
        private static bool LBMExport(CaseCompiled caseCompiled, string caseFolder)
        {
            string inletFolder = Path.Combine(caseFolder, "ABLinlet");
            if (!Directory.Exists(inletFolder))
            {
                Directory.CreateDirectory(inletFolder);
            }

            string geometryFolder = Path.Combine(caseFolder, "Geometry");
            if (!Directory.Exists(geometryFolder))
            {
                Directory.CreateDirectory(geometryFolder);
            }

            // Inlet tables are written before probes; a failure here means no probe file is
            // written at all.
            if (!IncompressibleLBM.ExportLBMCase.ExportABLInletTables(caseCompiled, inletFolder))
                return false;
            if (!IncompressibleLBM.ExportLBMCase.ExportProbes(caseCompiled, geometryFolder))
                return false;

            return true;
        }
        /// <summary>
        /// Writes one OpenFOAM 5 case: creates the 0, constant, system, 0/include and
        /// constant/triSurface folders, then calls each dictionary writer in turn. It returns false
        /// as soon as one of them fails, leaving the case partly written. The triSurface folder
        /// later receives the STL files copied by ExportSTL.
        /// </summary>
        private static bool OF5Export(CaseCompiled caseCompiled, WindDirection windDirection, int index, string exiPropExclude, string caseFolder)
        {
            string folder0 = Path.Combine(caseFolder, "0");
            string folderConstant = Path.Combine(caseFolder, "constant");
            string folderSystem = Path.Combine(caseFolder, "system");
            string folderInclude = Path.Combine(folder0, "include");
            string folderTriSurface = Path.Combine(folderConstant, "triSurface");

            // Each folder is created before any writer runs, because the writers only receive a
            // path.
            if (!Directory.Exists(folder0))
            {
                Directory.CreateDirectory(folder0);
            }

            if (!Directory.Exists(folderConstant))
            {
                Directory.CreateDirectory(folderConstant);
            }

            if (!Directory.Exists(folderSystem))
            {
                Directory.CreateDirectory(folderSystem);
            }

            if (!Directory.Exists(folderInclude))
            {
                Directory.CreateDirectory(folderInclude);
            }

            if (!Directory.Exists(folderTriSurface))
            {
                Directory.CreateDirectory(folderTriSurface);
            }

            // Export Folder 0...
            if (!ExportDictionaries0.epsilon(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!ExportDictionaries0.k(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!ExportDictionaries0.nut(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!ExportDictionaries0.p(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!ExportDictionaries0.U(caseCompiled, exiPropExclude, folder0))
                return false;

            // The ABL inlet and initial-condition includes go into 0/include and take the wind
            // direction index, unlike the field files above that are shared across directions.
            if (!ExportDictionaries0.ABLConditions(caseCompiled, windDirection, index, folderInclude))
                return false;

            if (!ExportDictionaries0.initialConditions(caseCompiled, index, folderInclude))
                return false;

            // Export Folder constant...
            if (!ExportDictionariesConstant.transportProperties(caseCompiled, folderConstant))
                return false;

            // The OF5 turbulence writer is called once, whereas the OF7 and OFdev writers below
            // are called twice with a flag.
            if (!ExportDictionariesConstant.turbulenceProperties(caseCompiled, folderConstant))
                return false;

            if (!ExportDictionariesConstant.fvOptions(caseCompiled, index, folderConstant))
                return false;

            // Export Folder system...
            if (!ExportDictionariesSystem.blockMeshDict(caseCompiled, index, folderSystem))
                return false;

            if (!ExportDictionariesSystem.controlDict(caseCompiled, folderSystem))
                return false;

            if (!ExportDictionariesSystem.decomposeParDict(caseCompiled, folderSystem))
                return false;

            if (!ExportDictionariesSystem.fvSchemes(caseCompiled, folderSystem))
                return false;

            if (!ExportDictionariesSystem.fvSolution(caseCompiled, folderSystem))
                return false;

            if (!ExportDictionariesSystem.meshQualityDict(caseCompiled, folderSystem))
                return false;

            // snappyHexMesh, feature extraction and topoSet receive the excluded type, so geometry
            // of that type is left out of meshing.
            if (!ExportDictionariesSystem.snappyHexMeshDict(caseCompiled, index, exiPropExclude, folderSystem))
                return false;

            if (!ExportDictionariesSystem.surfaceFeatureExtractDict(caseCompiled, exiPropExclude, folderSystem))
                return false;

            if (!ExportDictionariesSystem.topoSetDict(caseCompiled, exiPropExclude, folderSystem))
                return false;

            if (!ExportDictionariesSystem.sets(caseCompiled, folderSystem))
                return false;

            if (!ExportDictionariesSystem.surfaces(caseCompiled, index, folderSystem))
                return false;

            if (!ExportDictionariesSystem.streamLines(caseCompiled, index, folderSystem))
                return false;

            return true;
        }

        /// <summary>
        /// Same layout and writer order as OF5Export but uses the OF7 writers, calls
        /// turbulenceProperties twice and adds an applications file at the case root.
        /// </summary>
        private static bool OF7Export(CaseCompiled caseCompiled, WindDirection windDirection, int index, string exiPropExclude, string caseFolder)
        {
            string folder0 = Path.Combine(caseFolder, "0");
            string folderConstant = Path.Combine(caseFolder, "constant");
            string folderSystem = Path.Combine(caseFolder, "system");
            string folderInclude = Path.Combine(folder0, "include");
            string folderTriSurface = Path.Combine(folderConstant, "triSurface");

            if (!Directory.Exists(folder0))
            {
                Directory.CreateDirectory(folder0);
            }

            if (!Directory.Exists(folderConstant))
            {
                Directory.CreateDirectory(folderConstant);
            }

            if (!Directory.Exists(folderSystem))
            {
                Directory.CreateDirectory(folderSystem);
            }

            if (!Directory.Exists(folderInclude))
            {
                Directory.CreateDirectory(folderInclude);
            }

            if (!Directory.Exists(folderTriSurface))
            {
                Directory.CreateDirectory(folderTriSurface);
            }



            // Export Folder 0...
            if (!OF7.ExportDictionaries0.epsilon(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!OF7.ExportDictionaries0.k(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!OF7.ExportDictionaries0.nut(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!OF7.ExportDictionaries0.p(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!OF7.ExportDictionaries0.U(caseCompiled, exiPropExclude, folder0))
                return false;

            if (!OF7.ExportDictionaries0.ABLConditions(caseCompiled, windDirection, index, folderInclude))
                return false;

            if (!OF7.ExportDictionaries0.initialConditions(caseCompiled, index, folderInclude))
                return false;

            // Export Folder constant...
            if (!OF7.ExportDictionariesConstant.transportProperties(caseCompiled, folderConstant))
                return false;

            // The writer is called with false and then with true; each call is a separate step
            // that can end the export.
            if (!OF7.ExportDictionariesConstant.turbulenceProperties(caseCompiled, folderConstant, false))
                return false;

            if (!OF7.ExportDictionariesConstant.turbulenceProperties(caseCompiled, folderConstant, true))
                return false;

            if (!OF7.ExportDictionariesConstant.fvOptions(caseCompiled, index, folderConstant))
                return false;

            // Export Folder system...
            if (!OF7.ExportDictionariesSystem.blockMeshDict(caseCompiled, index, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.controlDict(caseCompiled, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.decomposeParDict(caseCompiled, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.fvSchemes(caseCompiled, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.fvSolution(caseCompiled, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.meshQualityDict(caseCompiled, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.snappyHexMeshDict(caseCompiled, index, exiPropExclude, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.surfaceFeatureExtractDict(caseCompiled, exiPropExclude, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.topoSetDict(caseCompiled, exiPropExclude, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.sets(caseCompiled, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.surfaces(caseCompiled, index, folderSystem))
                return false;

            if (!OF7.ExportDictionariesSystem.streamLines(caseCompiled, index, folderSystem))
                return false;

            // Receives the case folder rather than system, so its output sits at the case root.
            if(!OF7.ExportDictionariesSystem.applications(caseCompiled, caseFolder))
                return false;

            return true;
        }
        /// <summary>
        /// Writes one case with the OFdev writers, which Run uses for OFversion 7. Beyond the base
        /// dictionaries it adds a passive-scalar file per flagged geometry, and MRF and
        /// momentum-transport files only when matching geometries exist. It also writes run
        /// scripts, and boundary data for each inlet of type atmBoundaryLayerInletWithTerrain. The
        /// first writer that returns false ends the method with false.
        /// </summary>
        private static bool OFdevExport(CaseCompiled caseCompiled, WindDirection windDirection, 
            int index, string exiPropExclude, string baseCaseFolder)
        {
            string folder0 = Path.Combine(baseCaseFolder, "0");
            string folderConstant = Path.Combine(baseCaseFolder, "constant");
            string folderSystem = Path.Combine(baseCaseFolder, "system");
            string folderInclude = Path.Combine(folder0, "include");
            string folderTriSurface = Path.Combine(folderConstant, "triSurface");
            string folderConstboundaryData = Path.Combine(folderConstant, "boundaryData");

            // Found before any file is written, because the epsilon, k and U writers need to know
            // whether such inlets exist.
            bool hasAtmBoundaryWithTerrain = false;
            // The list itself is reused at the end to write one boundaryData set per matching
            // boundary.
            List<BoundaryCondition> atmBoundaryWithTerrain = caseCompiled.Domain.BoundaryConditions.Where(bc => bc.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain).ToList();
            if (atmBoundaryWithTerrain.Count > 0)
            {
                hasAtmBoundaryWithTerrain = true;
            }

            if (!Directory.Exists(folder0))
            {
                Directory.CreateDirectory(folder0);
            }

            if (!Directory.Exists(folderConstant))
            {
                Directory.CreateDirectory(folderConstant);
            }

            if (!Directory.Exists(folderSystem))
            {
                Directory.CreateDirectory(folderSystem);
            }

            if (!Directory.Exists(folderInclude))
            {
                Directory.CreateDirectory(folderInclude);
            }

            if (!Directory.Exists(folderTriSurface))
            {
                Directory.CreateDirectory(folderTriSurface);
            }

            // Export Folder 0...
            if (!OFdev.ExportDictionaries0.epsilon(caseCompiled, exiPropExclude, hasAtmBoundaryWithTerrain, folder0))
                return false;

            if (!OFdev.ExportDictionaries0.k(caseCompiled, exiPropExclude, hasAtmBoundaryWithTerrain, folder0))
                return false;

            // Always export nut
            if (!OFdev.ExportDictionaries0.nut(caseCompiled, exiPropExclude, folder0))
                return false;
            
            // Always export p
            if (!OFdev.ExportDictionaries0.p(caseCompiled, exiPropExclude, folder0))
                return false;

            // Omega is written for every case, next to epsilon and k.
            if(!OFdev.ExportDictionaries0.omega(caseCompiled, exiPropExclude, folder0))
                return false;

            // Always export U
            if (!OFdev.ExportDictionaries0.U(caseCompiled, exiPropExclude, hasAtmBoundaryWithTerrain, folder0))
                return false;

            // Check for passive scalars...
            int counter = 1;
            // Each geometry whose boundary type is marked PassiveScalar gets its own scalar field.
            List<Geometry> psGeometries = caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.PassiveScalar == true).ToList();

            foreach (Geometry psGeometry in psGeometries)
            {
                // The counter numbers the scalar fields and their transport entries in the same
                // way: two flagged geometries give fields 1 and 2, in the order of the Geometries
                // list.
                if(!OFdev.ExportDictionaries0.T(caseCompiled, exiPropExclude, folder0, counter, psGeometry.Attributes.Name))
                    return false;

                // Written into system alongside the field, so both steps for one scalar have to
                // succeed before the next scalar is handled.
                if(!OFdev.ExportDictionariesSystem.scalarTransport(caseCompiled, folderSystem, counter))
                    return false;

                counter++;
            }

            // Always export ABLConditions
            if (!OFdev.ExportDictionaries0.ABLConditions(caseCompiled, windDirection, index, folderInclude))
                return false;

            // Always export initialConditions
            if (!OFdev.ExportDictionaries0.initialConditions(caseCompiled, index, folderInclude))
                return false;

            // Export Folder constant...
            if (!OFdev.ExportDictionariesConstant.transportProperties(caseCompiled, folderConstant))
                return false;

            if (!OFdev.ExportDictionariesConstant.turbulenceProperties(caseCompiled, folderConstant, false))
                return false;

            if (!OFdev.ExportDictionariesConstant.turbulenceProperties(caseCompiled, folderConstant, true))
                return false;

            if (!OFdev.ExportDictionariesConstant.fvOptions(caseCompiled, index, folderConstant))
                return false;

            // Rotational zones, MRF
            List<Geometry> rotGeometries = caseCompiled.Geometries.Where(a => a.Attributes.IsRotatingZone == true).ToList();

            // MRF properties are written only when at least one geometry is marked as a rotating
            // zone.
            if (rotGeometries.Count > 0)
            {
                if (!OFdev.ExportDictionariesConstant.MRFProperties(caseCompiled, folderConstant))
                    return false;
            }

            // Additional reverse boundaries need a momentum transport dictionary
            List<Geometry> inletOutletGeometries = caseCompiled.Geometries.Where(a => a.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet).ToList();

            // The momentum transport dictionary is written only when at least one geometry has the
            // inletOutlet boundary type.
            if(inletOutletGeometries.Count > 0)
            {
                if (!OFdev.ExportDictionariesConstant.momentumTransport(caseCompiled, folderConstant))
                    return false;
            }

            // Export Folder system...
            if (!OFdev.ExportDictionariesSystem.blockMeshDict(caseCompiled, index, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.controlDict(caseCompiled, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.decomposeParDict(caseCompiled, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.fvSchemes(caseCompiled, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.fvSolution(caseCompiled, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.meshQualityDict(caseCompiled, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.snappyHexMeshDict(caseCompiled, index, exiPropExclude, folderSystem))
                return false;

            // The OFdev writer uses surfaceFeaturesDict where the OF5 and OF7 paths write
            // surfaceFeatureExtractDict.
            if (!OFdev.ExportDictionariesSystem.surfaceFeaturesDict(caseCompiled, exiPropExclude, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.topoSetDict(caseCompiled, exiPropExclude, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.probes(caseCompiled, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.sets(caseCompiled, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.surfaces(caseCompiled, index, folderSystem))
                return false;

            if (!OFdev.ExportDictionariesSystem.streamLines(caseCompiled, index, folderSystem))
                return false;

            // Applications, Slurm script, Allclean and Allrun are written to the case root, not
            // into system.
            if(!OFdev.ExportDictionariesSystem.applications(caseCompiled, baseCaseFolder))
                return false;

            // Export Instructions for runOnCluster or runLocal using Slurm
            if (!OFdev.ExportDictionariesSystem.slurmScript(caseCompiled, baseCaseFolder))
                return false;

            if (!OFdev.ExportDictionariesSystem.allClean(caseCompiled, baseCaseFolder))
                return false;

            if(!OFdev.ExportDictionariesSystem.allRun(caseCompiled, baseCaseFolder))
                return false;

            // Boundaries of type atmBoundaryLayerInletWithTerrain need boundary data...
            if(hasAtmBoundaryWithTerrain)
            {
                // Each such boundary gets constant/boundaryData/<boundary name> holding the points
                // file, and a 0 subfolder holding the U, k and epsilon data; folders are created
                // only in this branch.
                foreach(BoundaryCondition bc in atmBoundaryWithTerrain)
                {
                    string folderConstantboundaryDataBC = Path.Combine(folderConstboundaryData, bc.Name);
                    string folderBoundaryDataBC = Path.Combine(folderConstantboundaryDataBC, "0");

                    if (!Directory.Exists(folderConstboundaryData))
                    {
                        Directory.CreateDirectory(folderConstboundaryData);
                    }

                    if (!Directory.Exists(folderConstantboundaryDataBC))
                    {
                        Directory.CreateDirectory(folderConstantboundaryDataBC);
                    }

                    if (!Directory.Exists(folderBoundaryDataBC))
                    {
                        Directory.CreateDirectory(folderBoundaryDataBC);
                    }

                    // Points go to the boundary folder itself, while the field values below go
                    // into its 0 subfolder.
                    if (!OFdev.ExportDictionariesConstant.points(caseCompiled, index, bc, folderConstantboundaryDataBC))
                        return false;

                    if (!OFdev.ExportDictionariesConstant.boundaryU(caseCompiled, windDirection, index, bc, folderBoundaryDataBC))
                        return false;

                    if (!OFdev.ExportDictionariesConstant.boundaryK(caseCompiled, windDirection, index, bc, folderBoundaryDataBC))
                        return false;

                    if (!OFdev.ExportDictionariesConstant.boundaryEpsilon(caseCompiled, windDirection, index, bc, folderBoundaryDataBC))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns every geometry, vegetation and additional-scenario mesh into STL files in a
        /// tempBake staging folder, shifted by the domain move vector. For simpleFoam it writes one
        /// STL per mesh and copies the whole set into each wind direction's constant/triSurface.
        /// For LBM it also builds zip archives of the whole scene and of each additional scenario
        /// and copies everything into Geometry. It returns true only if at least one copy
        /// succeeded; the staging files are deleted only in that case.
        /// </summary>
        private static bool ExportSTL(CaseCompiled caseCompiled, string exiPropExclude, string baseFolder)
        {
            // Starts false and is set true only by a successful copy, so an export with nothing to
            // copy reports failure and leaves tempBake in place.
            bool result = false;

            // Temp folder...
            string tempFolder = Path.Combine(baseFolder, "tempBake");

            // Staging sits inside the case folder; a tempBake left over from an earlier run is
            // reused.
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }

            // Naming
            string fileName = "";
            string geoName = "";
            string additionalScenario = "";

            // Temp DMesh
            DMesh3 dMesh = new DMesh3(true, false, false, false);

            // Geometries, terrain and vegetation of the base scenario
            List<WriteMesh> exportMeshes = new List<WriteMesh>();

            // Meshes to export together with the additional scenario meshes
            List<WriteMesh> exportMeshesToMerge = new List<WriteMesh>();

            // All additional scenarios (e.g. wind urban scenarios)
            List<WriteMesh> exportMeshesPerScenario = new List<WriteMesh>();

            // Maps each additional scenario name to the meshes that make up that scenario's scene;
            // it is read only in the LBM branch.
            Dictionary<string, List<WriteMesh>> exportScenarios = new Dictionary<string, List<WriteMesh>>();

            WriteOptions opts;
            opts = new WriteOptions();
            opts = WriteOptions.Defaults;
            // Binary STL is used for geometries and for all LBM files, while vegetation in the
            // simpleFoam branch is written with the unmodified default options.
            opts.bWriteBinary = true;

            // If there is moveVector which was added to the terrain (negative terrain needs so much offset)
            // Also offset the written geometries on the moveVector (they may contain terrain as well) 
            CORE.Library.Geometries.Vector moveVector = caseCompiled.Domain.Geometry.MoveVector;

            // Applied to every mesh written here, so the geometry stays aligned with a terrain
            // that was shifted by the same vector.
            Vector3d offSetVector = new Vector3d(moveVector.X, moveVector.Y, moveVector.Z);

            List<string> exportFiles = new List<string>();
            List<string> fileNamesAdditionalScenarios = new List<string>();
            List<string> fileNamesToMergeAdditionalScenarios = new List<string>();

            // Each geometry is converted and translated separately; dMesh is replaced on every
            // pass, so every list entry holds its own mesh object.
            foreach (var geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;

                dMesh = Utilities.ToDMesh(geo.MergedMesh);

                MeshTransforms.Translate(dMesh, offSetVector);

                // simpleFoam writes the file immediately; LBM only collects meshes and writes them
                // after all scenarios are gathered.
                if (caseCompiled.SolverSettings.Application == Utilities.Solver.simpleFoam)
                {
                    fileName = geoName + ".stl";
                    exportFiles.Add(fileName);

                    // The STL solid is named after the geometry, and exportFiles records the file
                    // name for copying and cleanup.
                    StandardMeshWriter.WriteFile(Path.Combine(tempFolder, fileName), new List<WriteMesh>() { new WriteMesh(dMesh, geoName) }, opts);
                }
                else if(caseCompiled.SolverSettings.Application == Utilities.Solver.Incompressible_LBM)
                {
                    // Every geometry goes into the base scene, including the excluded types.
                    exportMeshes.Add(new WriteMesh(dMesh, geoName));

                    // Barries and Sensors to be meshed aside...
                    if(geo.Attributes.Type.Contains(Utilities.TypeNames[0]) == false && geo.Attributes.Type.Contains(Utilities.TypeNames[1]) == false)
                    {
                        // Only meshes whose Type contains neither TypeNames entry are kept for
                        // merging into the additional scenarios.
                        exportMeshesToMerge.Add(new WriteMesh(dMesh, geoName));
                    }
                }

                
            }

            foreach (var veg in caseCompiled.Vegetations)
            {
                geoName = veg.Attributes.Name;

                dMesh = Utilities.ToDMesh(veg.MergedMesh);

                MeshTransforms.Translate(dMesh, offSetVector);

                if (caseCompiled.SolverSettings.Application == Utilities.Solver.simpleFoam)
                {
                    // The vegetation type is added to the name, so vegetation files differ from
                    // geometry files of the same name.
                    geoName = geoName + "_" + veg.Attributes.Type;
                    fileName = geoName + ".stl";
                    exportFiles.Add(fileName);

                    // Written with an empty solid name and default options, unlike geometries.
                    StandardMeshWriter.WriteFile(Path.Combine(tempFolder, fileName), new List<WriteMesh>() { new WriteMesh(dMesh, "") }, WriteOptions.Defaults);

                    // Version 7 also gets a separate top-surface STL for each vegetation, named
                    // with a _TopSurface suffix.
                    if(caseCompiled.SolverSettings.OFversion == 7)
                    {
                        dMesh = Utilities.ToDMesh(veg.TopSurfaceMesh);

                        MeshTransforms.Translate(dMesh, offSetVector);

                        fileName = geoName + "_TopSurface.stl";

                        exportFiles.Add(fileName);

                        StandardMeshWriter.WriteFile(Path.Combine(tempFolder, fileName), new List<WriteMesh>() { new WriteMesh(dMesh, "") }, WriteOptions.Defaults);
                    }
                }
                else if (caseCompiled.SolverSettings.Application == Utilities.Solver.Incompressible_LBM)
                {
                    exportMeshes.Add(new WriteMesh(dMesh, geoName));

                    if (veg.Attributes.Type.Contains(Utilities.TypeNames[0]) == false && veg.Attributes.Type.Contains(Utilities.TypeNames[1]) == false)
                    {
                        exportMeshesToMerge.Add(new WriteMesh(dMesh, geoName));
                    }
                }
            }
            // Additional scenarios will only contain geometries
            foreach (var scenario in caseCompiled.AdditionalScenarios)
            {
                // The scenario key prefixes every mesh name, so a scenario geometry called Wall in
                // scenario A becomes "A-Wall".
                additionalScenario = scenario.Key;


                // A new list per scenario; the shared base meshes are added by reference, so each
                // scenario scene starts from the same base without the excluded types.
                exportMeshesPerScenario = new List<WriteMesh>();
                exportMeshesPerScenario.AddRange(exportMeshesToMerge);
                foreach (var geo in scenario.Value)
                {
                    geoName = additionalScenario + "-" + geo.Attributes.Name;

                    dMesh = Utilities.ToDMesh(geo.MergedMesh);

                    MeshTransforms.Translate(dMesh, offSetVector);

                    if (caseCompiled.SolverSettings.Application == Utilities.Solver.simpleFoam)
                    {
                        fileName = geoName + ".stl";
                        exportFiles.Add(fileName);

                        // In simpleFoam mode scenario files join exportFiles and are therefore
                        // copied into every wind direction case together with the base geometry.
                        StandardMeshWriter.WriteFile(Path.Combine(tempFolder, fileName), new List<WriteMesh>() { new WriteMesh(dMesh, geoName) }, opts);
                    }
                    else if(caseCompiled.SolverSettings.Application == Utilities.Solver.Incompressible_LBM)
                    {
                        exportMeshesPerScenario.Add(new WriteMesh(dMesh, geoName));
                    }
                }

                // The indexer overwrites an earlier entry with the same key instead of throwing.
                exportScenarios[additionalScenario] = exportMeshesPerScenario;
            }

            // Create zip archives to distribute...
            if(caseCompiled.SolverSettings.Application == Utilities.Solver.Incompressible_LBM)
            {
                // Create an STL per each geometry incl. basic geometry, terrain, sensors, barries and vegetation
                foreach (var writeMesh in exportMeshes)
                {
                    // Every collected LBM mesh, including the excluded types, gets its own STL
                    // named after the mesh.
                    fileName = writeMesh.Name + ".stl";

                    exportFiles.Add(fileName);

                    StandardMeshWriter.WriteFile(Path.Combine(tempFolder, fileName), new List<WriteMesh>() { writeMesh }, opts);
                }

                // Whole scene combined
                fileName = "mergedGeometry.zip";

                // The base archive bundles every file in exportFiles so far, which in LBM mode is
                // exactly the base scene STLs.
                var zipArchive = ZipFile.Open(Path.Combine(tempFolder, fileName), ZipArchiveMode.Create);

                foreach (string zipFile in exportFiles)
                {
                    ZipFileExtensions.CreateEntryFromFile(zipArchive, Path.Combine(tempFolder, zipFile), zipFile, CompressionLevel.Optimal);
                }

                // Disposing writes the archive's directory and closes the file, so the zip on disk
                // is complete before it is copied below.
                zipArchive.Dispose();

                // Added after zipping so the archive is not placed inside itself, yet is still
                // copied and deleted with the STLs.
                exportFiles.Add(fileName);

                foreach (var scenario in exportScenarios)
                {
                    // Reset per scenario so each zip contains only that scenario's files.
                    fileNamesAdditionalScenarios = new List<string>();

                    additionalScenario = scenario.Key;

                    // Create STLs for the additional scenarios
                    foreach (var writeMesh in scenario.Value)
                    {
                        // Base meshes in each scenario rewrite the same file names already written
                        // above, so the staged files are simply overwritten with the same content.
                        fileName = writeMesh.Name + ".stl";

                        fileNamesAdditionalScenarios.Add(fileName);

                        StandardMeshWriter.WriteFile(Path.Combine(tempFolder, fileName), new List<WriteMesh>() { writeMesh }, opts);
                    }

                    // Zip files for the aditional scenario (i.e. all wind directions)
                    fileName = "mergedGeometry-" + additionalScenario + ".zip";

                    // One archive per scenario, named mergedGeometry-<scenario>.zip, holding the
                    // shared base meshes plus that scenario's geometries.
                    zipArchive = ZipFile.Open(Path.Combine(tempFolder, fileName), ZipArchiveMode.Create);

                    foreach (string zipFile in fileNamesAdditionalScenarios)
                    {
                        ZipFileExtensions.CreateEntryFromFile(zipArchive, Path.Combine(tempFolder, zipFile), zipFile, CompressionLevel.Optimal);
                    }

                    zipArchive.Dispose();

                    // Memory all files and zip file to purge at the end...
                    fileNamesToMergeAdditionalScenarios.AddRange(fileNamesAdditionalScenarios);

                    // Both the scenario STLs and the zip are recorded so they are copied to
                    // Geometry and later removed from tempBake; names repeated across scenarios
                    // are handled by the existence checks further down.
                    fileNamesToMergeAdditionalScenarios.Add(fileName);
                }
            }

            // Simple, just copy, if CFD
            if (caseCompiled.SolverSettings.Application == Utilities.Solver.simpleFoam)
            {
                // Copy files to case directories...
                for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
                {
                    WindDirection windDirection = caseCompiled.Domain.Settings.WindDirections[i];

                    // Each wind direction case gets its own full copy of all staged files in
                    // constant/triSurface.
                    string targetFolder = Path.Combine(Path.Combine(baseFolder, windDirection.Name), "constant", "triSurface");

                    if (!Directory.Exists(targetFolder))
                    {
                        Directory.CreateDirectory(targetFolder);
                    }

                    foreach (string exportFile in exportFiles)
                    {
                        try
                        {
                            if (File.Exists(Path.Combine(tempFolder, exportFile)))
                            {
                                // Copying without overwrite throws when the target file already
                                // exists, for example after exporting twice into the same case
                                // folder, and that is turned into the exception below.
                                File.Copy(Path.Combine(tempFolder, exportFile), Path.Combine(targetFolder, exportFile));
                            }

                            // Set after each listed file, even one skipped because it was missing,
                            // so success means only that the loop ran without throwing.
                            result = true;
                        }
                        catch (Exception ex)
                        {
                            result = false;
                            // Any copy failure aborts the whole export by exception; the false
                            // assignment before it has no effect on the caller.
                            throw new Exception(string.Format("Can't copy the stl file: {0}. Does the file exist already? Then delete. Does the folder exist?... - {1}", exportFile, ex.Message));
                        }
                    }
                }
            }
            // Copy files to the Geometry folder, if LBM
            else if (caseCompiled.SolverSettings.Application == Utilities.Solver.Incompressible_LBM)
            {
                string targetFolder = Path.Combine(baseFolder, "Geometry");

                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }

                // Copy the geometric files
                foreach (string exportFile in exportFiles)
                {
                    try
                    {
                        // Files already present in Geometry are skipped instead of causing an
                        // error, which also absorbs the repeated base mesh names across scenarios.
                        if(File.Exists(Path.Combine(tempFolder, exportFile)) && File.Exists(Path.Combine(targetFolder, exportFile)) == false)
                        {
                            File.Copy(Path.Combine(tempFolder, exportFile), Path.Combine(targetFolder, exportFile));
                            // result turns true only when a file is actually copied; if every
                            // target already exists, the method returns false.
                            result = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        throw new Exception(string.Format("Can't copy the stl file: {0}. Does the file exist already? Then delete. Does the folder exist?... - {1}", exportFile, ex.Message));
                    }
                }

                // Copy the additional scenario files
                foreach (string exportFile in fileNamesToMergeAdditionalScenarios)
                {
                    try
                    {
                        // Same rule as the base files: copy only when staged and not yet present.
                        if (File.Exists(Path.Combine(tempFolder, exportFile)) && File.Exists(Path.Combine(targetFolder, exportFile)) == false)
                        {
                            File.Copy(Path.Combine(tempFolder, exportFile), Path.Combine(targetFolder, exportFile));
                            result = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        throw new Exception(string.Format("Can't copy the stl file: {0}. Does the file exist already? Then delete. Does the folder exist?... - {1}", exportFile, ex.Message));
                    }
                }
            }

            // Remove temp folder if files did copy...
            if (result)
            {
                // Deletes every staged base file and the base zip; files missing from tempBake are
                // skipped.
                foreach (string exportFile in exportFiles)
                {
                    try
                    {
                        if (File.Exists(Path.Combine(tempFolder, exportFile)))
                        {
                            File.Delete(Path.Combine(tempFolder, exportFile));
                            result = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        throw new Exception(string.Format("Can't remove the temporary file: {0} - {1}", exportFile, ex.Message));
                    }
                }

                // Deletes the scenario STLs and scenario zips; duplicate names are harmless, since
                // the existence check skips files already deleted.
                foreach (string exportFile in fileNamesToMergeAdditionalScenarios)
                {
                    try
                    {
                        if (File.Exists(Path.Combine(tempFolder, exportFile)))
                        {
                            File.Delete(Path.Combine(tempFolder, exportFile));
                            result = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        throw new Exception(string.Format("Can't remove the temporary file: {0} - {1}", exportFile, ex.Message));
                    }
                }

                try
                {
                    if (Directory.Exists(tempFolder))
                    {
                        // Without the recursive flag, Directory.Delete removes only an empty
                        // folder, so every file written into tempBake has to appear in one of the
                        // two lists above, or this step throws.
                        Directory.Delete(tempFolder);
                        result = true;
                    }
                    
                }
                catch (Exception ex)
                {
                    result = false;
                    throw new Exception(string.Format("Can't remove the temporary folder: {0} - {1}", tempFolder, ex.Message));
                }
            }

            // False here makes Run skip JSON serialisation, so a case without copied geometry has
            // no snapshot file.
            return result;
        }
    }
}
