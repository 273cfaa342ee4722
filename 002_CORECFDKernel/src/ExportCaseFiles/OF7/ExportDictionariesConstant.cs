using System;
using System.Globalization;
using System.IO;
using System.Text;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel.ExportCaseFiles.OF7
{
    /// <summary>
    /// For export of Open Foam CaseCompiled file to OF7 format.
    /// </summary>
    public class ExportDictionariesConstant
    {
        #region Public Static Methods 

        /// <summary>
        /// Write fvOptions where resistance zones are specified.
        /// Resistance zones should be exported first to create *_TopSurface.stl files then this method relies on those existing.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool fvOptions(CaseCompiled caseCompiled, int index, string location)
        {
            // Get file and location path.
            string filename = "fvOptions";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // Porous Media Names
            findText = @"//...insert all Porous Media Names here...";
            repText = @"";
            string vegName = "";
            string LAD = "";
            int patchCount = 0;

            // Wind direction vector
            CORE.Library.Geometries.Vector flowDir = new CORE.Library.Geometries.Vector(); 

            // Complicated logic for the local 2D coordinate system in x & y, defined by the wind direction. Make sure the
            // first direction you specify is the local x-axis, this is defined by the stream-wise direction and the second defined by the cross-stream.
            CORE.Library.Geometries.Vector flowDirCross = new CORE.Library.Geometries.Vector();

            // Without vegetation the placeholder comment is left untouched, and the file is still
            // written.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation v in caseCompiled.Vegetations)
                {
                    vegName = v.Attributes.Name;
                    LAD = v.Attributes.WinterLAD.ToString(CultureInfo.InvariantCulture);
                    // The summer LAD replaces the winter one only when summer vegetation is
                    // selected.
                    if(caseCompiled.Domain.Settings.IsSummerVegetation)
                    {
                        LAD = v.Attributes.SummerLAD.ToString(CultureInfo.InvariantCulture);
                    }

                    //Set the wind direction and the direction perpendicular to this
                    flowDir = caseCompiled.Domain.Settings.WindDirections[index].Direction;
                    flowDirCross = flowDir.CrossProduct(CORE.Library.Geometries.Vector.ZBasis);
                    
                    // Collect the ground patches below the vegetation space.
                    patchCount = 0;
                    string groundPatches = "";
                    string groundType = "Ground";
                    // Roof, balcony and terrace vegetation stands on proposed geometry, so those
                    // geometries serve as its ground patches. The name test is case-sensitive.
                    if (vegName.Contains("Roof") || vegName.Contains("Balcony") || vegName.Contains("Terrace"))
                    {
                        groundType = "Proposed";
                    }

                    foreach (Geometry geom in caseCompiled.Geometries)
                    {
                        // Matching is on the geometry Type, not its Name. Matching names are
                        // joined with single spaces, e.g. "Ground1 Ground2".
                        if (geom.Attributes.Type.Contains(groundType))
                        {
                            if (patchCount > 0)
                            {
                                groundPatches += " ";
                            }
                            groundPatches += geom.Attributes.Name;
                            patchCount++;
                        }
                    }
                    // With no matching geometry, the domain's "Bottom" patch is used, so
                    // patchCount is always above zero afterwards and the check below always
                    // passes.
                    if (patchCount == 0)
                    {
                        groundPatches = "Bottom";
                        patchCount++;
                    }

                    if (patchCount > 0)
                    {
                        repText = repText + vegName + "\n";
                        repText += @"{" + "\n";
                        repText += @"    type            explicitPorositySource;" + "\n";
                        repText += @"    active          yes;" + "\n";
                        repText += @"" + "\n";
                        repText += @"    explicitPorositySourceCoeffs" + "\n";
                        repText += @"    {" + "\n";
                        repText += @"       selectionMode   cellZone;" + "\n";
                        repText = repText + "       cellZone        " + vegName + ";\n";
                        repText += @"" + "\n";
                        repText += @"        type powerLawLopesdaCosta;" + "\n";
                        repText += @"" + "\n";
                        // Sigma takes the LAD chosen above, written in invariant culture.
                        repText = repText + "        Sigma  " + LAD + "; // Leaf Area Density LAD [m2 m-3] - typically between 0.5-2.0 m2 m-3 for deciduous trees, varies over the height" + "\n";
                        repText += @"        Cd     0.25; // leaf drag coefficient - typically varies between 0.1-0.3" + "\n";
                        repText += @"        C1     1.0; // Model exponent coefficient" + "\n";
                        repText += @"        zDir   (0 0 1);" + "\n";
                        repText += @"        searchSpan 30.0;" + "\n";
                        // The zone named "Tree1" expects "Tree1_TopSurface.stl", which must
                        // already have been exported before the case runs.
                        repText = repText + @"        topSurface " + vegName + "_TopSurface.stl;" + "\n";
                        repText = repText + @"        groundPatches (" + groundPatches + @");" + "\n";
                        repText += @"" + "\n";
                        repText += @"        coordinateSystem" + "\n";
                        repText += @"        {" + "\n";
                        repText += @"            type cartesian;" + "\n";
                        repText += @"            origin (0 0 0);" + "\n";
                        repText += @"            coordinateRotation" + "\n";
                        repText += @"            {" + "\n";
                        repText += @"                type  axesRotation;" + "\n";
                        // e1 is the stream-wise axis and e2 the cross-stream one. Their order must
                        // not be swapped.
                        repText =  repText + @"                e1    (" + flowDir.X.ToString(CultureInfo.InvariantCulture) + " " + flowDir.Y.ToString(CultureInfo.InvariantCulture) + " " + flowDir.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                        repText = repText + @"                e2    (" + flowDirCross.X.ToString(CultureInfo.InvariantCulture) + " " + flowDirCross.Y.ToString(CultureInfo.InvariantCulture) + " " + flowDirCross.Z.ToString(CultureInfo.InvariantCulture) + ");" + "\n";
                        repText += @"            }" + "\n";
                        repText += @"        }" + "\n";
                        repText += @"    }" + "\n";
                        repText += @"}" + "\n";
                        repText += @"" + "\n";
                    }
                }

                file.Replace(findText, repText);
            }
            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write transportProperties always to the constant directory.
        /// </summary> 
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <returns>True if the file was successfully written, otherwise False.</returns>

        public static bool transportProperties(CaseCompiled caseCompiled, string location)
        {
            // Get file and location path.
            string filename = "transportProperties";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // Only the version number differs from the template.
            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write turbulenceProperties always to the constant directory.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was successfully written, otherwise False.</returns>
        public static bool turbulenceProperties(CaseCompiled caseCompiled, string location, bool isKEpsilon)
        {
            // Get file and location path.
            string filename = "turbulenceProperties";
            string filelocation = Path.Combine(location, filename);
            
            if(isKEpsilon)
            {
                // The kEpsilon variant goes to a separate "turbulenceProperties.kEpsilon" file, so
                // both files can exist side by side.
                filelocation = Path.Combine(location, filename + ".kEpsilon" );
            }
            
            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));


            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // Only the main file switches model, and only when vegetation is present. The kEpsilon
            // variant always keeps the template's plain model.
            if (!isKEpsilon)
            {
                if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
                {
                    // The match needs the template line exactly, including its trailing comment.
                    // Otherwise the model stays kEpsilon without any error.
                    findText = @"kEpsilon;  //kEpsilonLopesdaCosta;";
                    repText = @"kEpsilonLopesdaCosta;";
                    file.Replace(findText, repText);
                }
            }

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        #endregion
    }
}
