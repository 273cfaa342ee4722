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
    public class ExportDictionaries0
    {
        #region Public Static Methods 

        /// <summary>
        /// Write epsilon file that define boundary conditions for epsilon field.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool epsilon(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            // Get file and location path.
            string filename = "epsilon";
            // The output file is named after the embedded resource it is built from, so the two
            // names must stay equal.
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            // StringBuilder.Replace changes every occurrence, so any "  5.0" elsewhere in the
            // template becomes "  7.0" too.
            file.Replace(findText, repText);

            // Geometry Names
            findText = @"    //...insert all Geometry Names here...";
            repText = @"";
            string geomName = "";
            foreach (Geometry g in caseCompiled.Geometries)
            {
                geomName = g.Attributes.Name;

                // Geometries whose name contains exiPropExclude get no patch entry. A null
                // exiPropExclude throws from string.Contains.
                if (!geomName.Contains(exiPropExclude))  // IF geometry Name does not have the ExportPropOption as a flag do not put in dictionary.
                {
                    repText = repText + "    " + geomName + "\n";
                    repText += @"    {" + "\n";
                    repText += @"        type            epsilonWallFunction;" + "\n";
                    repText += @"        value           $internalField;" + "\n";
                    repText += @"    }" + "\n";
                    // The line of spaces separates patch entries. Its exact whitespace does not
                    // affect how the dictionary is parsed.
                    repText += @"     " + "\n";

                }
            }
            // If no geometry qualifies, the placeholder is replaced by nothing. If the template
            // lacks the exact placeholder, nothing is inserted.
            file.Replace(findText, repText);

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write k file that define boundary conditions for turbulent kinetic energy field.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool k(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            // Get file and location path.
            string filename = "k";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // Geometry Names
            findText = @"    //...insert all Geometry Names here...";
            repText = @"";
            string geomName = "";
            foreach (Geometry g in caseCompiled.Geometries)
            {
                geomName = g.Attributes.Name;

                // Same exclusion rule as in epsilon: matching names are left out of the boundary
                // field.
                if (!geomName.Contains(exiPropExclude))  // IF geometry Name does not have the ExportPropOption as a flag do not put in dictionary.
                {
                    repText = repText + "    " + geomName + "\n";
                    repText += @"    {" + "\n";
                    repText += @"        type            kqRWallFunction;" + "\n";
                    repText += @"        value           uniform 0.0;" + "\n";
                    repText += @"    }" + "\n";
                    repText += @"     " + "\n";
                }
            }
            file.Replace(findText, repText);

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write nut file that define boundary conditions for turbulent viscosity field.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool nut(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            // Get file and location path.
            string filename = "nut";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // Geometry Names
            findText = @"    //...insert all Geometry Names here...";
            repText = @"";
            string geomName = "";
            string wallRoughness = "";
            
            foreach (Geometry g in caseCompiled.Geometries)
            {
                geomName = g.Attributes.Name;

                if (!geomName.Contains(exiPropExclude))  // IF geometry Name does not have the ExportPropOption as a flag do not put in dictionary.
                {
                    // Reset for every geometry so an earlier Atm value does not carry over to a
                    // smooth wall.
                    wallRoughness = "0"; // Smooth unless an Atm boundary
                    if (g.Attributes.BoundaryType.Type == Utilities.BoundaryType.atmRoughWallFunction) // Atm boundary
                    {
                        // Invariant culture keeps '.' as the decimal separator, e.g. 0.03 and not
                        // "0,03", whatever the machine locale.
                        wallRoughness = g.Attributes.BoundaryType.WallRoughness.ToString(CultureInfo.InvariantCulture);
                    }

                    // This runs after the Atm check so it wins: a geometry named with "Ground" and
                    // roughness -1 gets the $z0 macro whatever its boundary type.
                    if (geomName.Contains("Ground") && g.Attributes.BoundaryType.WallRoughness == -1)
                    {
                        wallRoughness = "$z0";
                    }

                    repText = repText + "    " + geomName + "\n";
                    repText += @"    {" + "\n";
                    // Every included patch gets this wall function, with roughness 0 standing for
                    // a smooth wall.
                    repText += @"        type            nutkAtmRoughWallFunction;" + "\n";
                    // The macro is written without "uniform", since $z0 already expands to a
                    // complete entry. Numeric roughness needs the "uniform" prefix.
                    if (geomName.Contains("Ground") && g.Attributes.BoundaryType.WallRoughness == -1)
                    {
                         repText = repText + "        z0              " + wallRoughness + ";" + "\n";
                    }
                    else
                    {
                        repText = repText + "        z0              uniform " + wallRoughness + ";" + "\n";
                    }
                    repText += @"        value           uniform 0.0;" + "\n";
                    repText += @"    }" + "\n";
                    repText += @"     " + "\n";
                }
            }
            file.Replace(findText, repText);

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write p file that define boundary conditions for pressure field.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool p(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            // Get file and location path.
            string filename = "p";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // Geometry Names
            findText = @"    //...insert all Geometry Names here...";
            repText = @"";
            string geomName = "";
            foreach (Geometry g in caseCompiled.Geometries)
            {
                geomName = g.Attributes.Name;

                // Same exclusion rule as the other fields. Every included patch gets zeroGradient
                // pressure.
                if (!geomName.Contains(exiPropExclude))  // IF geometry Name does not have the ExportPropOption as a flag do not put in dictionary.
                {
                    repText = repText + "    " + geomName + "\n";
                    repText += @"    {" + "\n";
                    repText += @"        type            zeroGradient;" + "\n";
                    repText += @"    }" + "\n";
                    repText += @"     " + "\n";
                }
            }

            file.Replace(findText, repText);

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write U file that define boundary conditions for flow field.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool U(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            // Get file and location path.
            string filename = "U";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // Geometry Names
            findText = @"    //...insert all Geometry Names here...";
            repText = @"";
            string geomName = "";

            foreach (Geometry g in caseCompiled.Geometries)
            {
                geomName = g.Attributes.Name;

                if (!geomName.Contains(exiPropExclude))  // IF geometry Name does not have the ExportPropOption as a flag do not put in dictionary.
                {
                    repText = repText + "    " + geomName + "\n";
                    repText += @"    {" + "\n";
                    repText += @"        type             uniformFixedValue;" + "\n";
                    repText += @"        uniformValue     (0 0 0);" + "\n";
                    repText += @"        value            uniform (0 0 0);" + "\n";
                    repText += @"    }" + "\n";
                    repText += @"     " + "\n";
                }
            }
            file.Replace(findText, repText);

            // Remove all other value entries.
            findText = @"value           $internalField;";
            repText = @"";
            file.Replace(findText, repText);

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write ABLConditions file always to the 0 directory that define the flow conditions including inlet wind profile.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="dir">The wind direction to be assigned to the inlet boundary condition.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool ABLConditions(CaseCompiled caseCompiled, WindDirection dir, int index, string location)
        {
            // Get file and location path.
            string filename = "ABLConditions";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // ABLConditions
            findText = @"//Insert ABL Conditions here...";
            repText = @"";
            BoundaryCondition inlet = new BoundaryCondition();
            // The last inlet-type condition in the list wins. With none, the default-constructed
            // BoundaryCondition is read below.
            foreach (BoundaryCondition bc in caseCompiled.Domain.BoundaryConditions)
            {
                if (bc.Type == Utilities.BoundaryType.atmBoundaryLayerInlet || bc.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                {
                    inlet = bc;
                }
            }
            // A single z0 entry means one profile for all wind directions, so index is forced to
            // 0. Otherwise index selects the per-direction values. It must lie within VrefTop, z0
            // and KineticEnergy.
            if (inlet.z0.Count == 1)
            {
                index = 0;
            }
            repText = repText + "Uref                 " + inlet.VrefTop[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            // The reference height is one value for all directions and is not indexed.
            repText = repText + "Zref                 " + inlet.HrefTop.ToString(CultureInfo.InvariantCulture) + ";\n";
            repText = repText + "z0                   uniform " + inlet.z0[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            // Components are written in invariant culture, e.g. a direction (0.7071, 0.7071, 0)
            // becomes "(0.7071 0.7071 0)".
            repText = repText + "flowDir              (" + dir.Direction.X.ToString(CultureInfo.InvariantCulture) + " " + dir.Direction.Y.ToString(CultureInfo.InvariantCulture) + " " + dir.Direction.Z.ToString(CultureInfo.InvariantCulture) + ");\n";
            repText += @"zDir                 (0 0 1);" + "\n";
            // zDir and zGround are fixed text, independent of the case.
            repText += @"zGround              uniform 0.03;" + "\n";
            repText = repText + "turbulentKE          " + inlet.KineticEnergy[index].ToString(CultureInfo.InvariantCulture) + ";\n";

            file.Replace(findText, repText);

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        /// <summary>
        /// Write initialConditions file always to the 0 directory that define the flow conditions that define the initial flow field.
        /// </summary>
        /// <param name="caseCompiled">The caseCompiled that was created in the Simulate File/Button and passed to all relevant write functions.</param>
        /// <param name="location">The location to write the file.</param>
        /// <returns>True if the file was written, false if an error occurs.</returns>
        public static bool initialConditions(CaseCompiled caseCompiled, int index, string location)
        {
            // Get file and location path.
            string filename = "initialConditions";
            string filelocation = Path.Combine(location, filename);

            // Read file and perform string replacement 
            StringBuilder file = new StringBuilder(Utilities.ReadResource(filename));

            // Version number
            string findText = @"  5.0";
            string repText = @"  7.0";
            file.Replace(findText, repText);

            // initialConditions
            findText = @"//Insert initial Conditions here...";
            repText = @"";
            BoundaryCondition inlet = new BoundaryCondition();
            foreach (BoundaryCondition bc in caseCompiled.Domain.BoundaryConditions)
            {
                if (bc.Type == Utilities.BoundaryType.atmBoundaryLayerInlet || bc.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                {
                    inlet = bc;
                }
            }
            // Same index rule as ABLConditions, applied here to KineticEnergy and Epsilon.
            if (inlet.z0.Count == 1)
            {
                index = 0;
            }
            // The flow starts at rest with zero pressure. Only the turbulence values come from the
            // inlet.
            repText += @"flowVelocity         (0 0 0);" + "\n";
            repText += @"pressure             0;" + "\n";
            repText = repText + "turbulentKE          " + inlet.KineticEnergy[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            repText = repText + "turbulentEpsilon     " + inlet.Epsilon[index].ToString(CultureInfo.InvariantCulture) + ";\n";

            file.Replace(findText, repText);

            return Utilities.WriteFile(file.ToString(), filelocation);
        }

        #endregion
    }
}
