/*
 * Builds solver field dictionaries by loading a named template resource, replacing a placeholder
 * line with generated text, and writing the result to a file under location named after the
 * resource. The five per-surface writers (epsilon, k, nut, p, U) emit one patch block for each
 * geometry whose name does not contain exiPropExclude, in the order of caseCompiled.Geometries.
 * ABLConditions and initialConditions instead look up the atmospheric inlet boundary condition and
 * write scalar entries taken from its per-direction lists at index. Every method returns the
 * result of Utilities.WriteFile.
 */
using CORE.CFD.Kernel.ExportCaseFiles;
using System.Globalization;
using System.IO;
using System.Text;

namespace CORE.CFD.Kernel.ExportCaseFiles.OF5
{
    /// <summary>
    /// Static writers only, with no shared state, so the methods can run in any order; each reads
    /// its own template and writes its own file.
    /// </summary>
    public class ExportDictionaries0
    {
        /// <summary>
        /// Each kept surface gets an epsilonWallFunction block whose value refers to
        /// $internalField.
        /// </summary>
        public static bool epsilon(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string resource = "epsilon";
            string path = Path.Combine(location, resource);
            // The template name is also the output file name, so this writes location/epsilon.
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "    //...insert all Geometry Names here...";
            string newWord = "";
            string geometryName = "";

            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geometryName = geo.Attributes.Name;
                // This is a substring test, not an equality test: with exclusion text "Exi",
                // surfaces named "Exi" and "Exi_2" are both skipped.
                if (!geometryName.Contains(exiPropExclude))
                {
                    newWord += "    " + geometryName + "\n";
                    newWord += "    {\n";
                    newWord += "        type            epsilonWallFunction;\n";
                    newWord += "        value           $internalField;\n";
                    newWord += "    }\n";
                    // The blocks are joined with \n whatever the platform's newline, and a spacer
                    // line follows each block.
                    newWord += "     \n";
                }

            }
            // StringBuilder.Replace swaps every occurrence of the placeholder. If the template
            // lacks it, the template is written unchanged; if no surface is kept, the placeholder
            // line is simply removed.
            text.Replace(oldWord, newWord);

            return Utilities.WriteFile(text.ToString(), path);
        }

        /// <summary>
        /// Uses the same per-surface pattern with kqRWallFunction and a zero value, then makes two
        /// more substitutions in the template's inlet section.
        /// </summary>
        public static bool k(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string resource = "k";
            string path = Path.Combine(location, resource);
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "    //...insert all Geometry Names here...";
            string newWord = "";
            string geometryName = "";

            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geometryName = geo.Attributes.Name;
                if (!geometryName.Contains(exiPropExclude))
                {
                    newWord += "    " + geometryName + "\n";
                    newWord += "    {\n";
                    newWord += "        type            kqRWallFunction;\n";
                    newWord += "        value           uniform 0.0;\n";
                    newWord += "    }\n";
                    newWord += "     \n";
                }
            }
            text.Replace(oldWord, newWord);

            //OF6 case file template, changed to values consistent with OF5 version
            oldWord = "        type            atmBoundaryLayerInletK;";
            newWord = "        type            uniformFixedValue;";
            text.Replace(oldWord, newWord);
            // The match must be exact, including the spaces around the slash, or nothing is
            // replaced. The new line refers to turbulentKE, the entry that ABLConditions and
            // initialConditions write.
            oldWord = "        #include        \"include / ABLConditions\"";
            newWord = "        uniformValue    constant $turbulentKE;";
            text.Replace(oldWord, newWord);

            return Utilities.WriteFile(text.ToString(), path);
        }

        /// <summary>
        /// Every kept surface gets nutkAtmRoughWallFunction; only its z0 entry differs, and it is
        /// chosen from the boundary type, the name and the roughness.
        /// </summary>
        public static bool nut(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string resource = "nut";
            string path = Path.Combine(location, resource);
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "    //...insert all Geometry Names here...";
            string newWord = "";
            string geometryName = "";
            string wallRoughness = "";
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geometryName = geo.Attributes.Name;
                if (!geometryName.Contains(exiPropExclude))
                {
                    // Each surface starts smooth, z0 0; only rough-wall surfaces take their own
                    // roughness.
                    wallRoughness = "0";
                    if (geo.Attributes.BoundaryType.Type == Utilities.BoundaryType.atmRoughWallFunction)
                    {
                        // Invariant culture keeps a decimal point in the number, for example 0.5
                        // rather than 0,5.
                        wallRoughness = geo.Attributes.BoundaryType.WallRoughness.ToString(CultureInfo.InvariantCulture);
                    }

                    // A surface named "Ground..." with roughness -1 gets $z0 whatever its type. A
                    // "Roof" of type atmRoughWallFunction with roughness 0.5 gets 0.5, and any
                    // other surface stays at 0.
                    if (geometryName.Contains("Ground") && geo.Attributes.BoundaryType.WallRoughness == -1)
                    {
                        wallRoughness = "$z0";
                    }

                    newWord += "    " + geometryName + "\n";
                    newWord += "    {\n";
                    newWord += "        type            nutkAtmRoughWallFunction;\n";
                    // This repeats the test above, so the $z0 case is written without "uniform"
                    // ("z0 $z0;") while the numeric cases read, for example, "z0 uniform 0.5;".
                    if (geometryName.Contains("Ground") && geo.Attributes.BoundaryType.WallRoughness == -1)
                    {
                        newWord += "        z0              " + wallRoughness + ";\n";
                    }
                    else
                    {
                        newWord += "        z0              uniform " + wallRoughness + ";\n";
                    }
                    newWord += "        value           uniform 0.0;\n";
                    newWord += "    }\n";
                    newWord += "     \n";
                }
            }
            text.Replace(oldWord, newWord);

            return Utilities.WriteFile(text.ToString(), path);
        }

        /// <summary>
        /// Each kept surface gets zeroGradient, which needs no value entry.
        /// </summary>
        public static bool p(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string resource = "p";
            string path = Path.Combine(location, resource);
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "    //...insert all Geometry Names here...";
            string newWord = "";
            string geometryName = "";

            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geometryName = geo.Attributes.Name;
                if (!geometryName.Contains(exiPropExclude))
                {
                    newWord += "    " + geometryName + "\n";
                    newWord += "    {\n";
                    newWord += "        type            zeroGradient;\n";
                    newWord += "    }\n";
                    newWord += "     \n";
                }
            }
            text.Replace(oldWord, newWord);

            return Utilities.WriteFile(text.ToString(), path);
        }

        /// <summary>
        /// Each kept surface is held at zero velocity: uniformValue and value are both (0 0 0).
        /// </summary>
        public static bool U(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string resource = "U";
            string path = Path.Combine(location, resource);
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "    //...insert all Geometry Names here...";
            string newWord = "";
            string geometryName = "";

            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geometryName = geo.Attributes.Name;
                if (!geometryName.Contains(exiPropExclude))
                {
                    newWord += "    " + geometryName + "\n";
                    newWord += "    {\n";
                    newWord += "        type             uniformFixedValue;\n";
                    newWord += "        uniformValue     (0 0 0);\n";
                    newWord += "        value            uniform (0 0 0);\n";
                    newWord += "    }\n";
                    newWord += "     \n";
                }
            }
            text.Replace(oldWord, newWord);

            return Utilities.WriteFile(text.ToString(), path);
        }

        /// <summary>
        /// index chooses which entry of the inlet's per-direction lists is written. The flow
        /// direction comes straight from dir, not from those lists.
        /// </summary>
        public static bool ABLConditions(CaseCompiled caseCompiled, WindDirection dir, int index, string location)
        {
            string resource = "ABLConditions";
            string path = Path.Combine(location, resource);
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "//Insert ABL Conditions here...";
            string newWord = "";

            BoundaryCondition bc = new BoundaryCondition();

            // The loop does not break, so the last matching inlet in the list wins; if none
            // matches, bc stays the newly constructed default.
            foreach (BoundaryCondition condition in caseCompiled.Domain.BoundaryConditions)
            {
                if (condition.Type == Utilities.BoundaryType.atmBoundaryLayerInlet || condition.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                {
                    bc = condition;
                }
            }

            // A single z0 entry means one set of inlet values serves every direction. For example,
            // index 3 becomes 0, so VrefTop[0], z0[0] and KineticEnergy[0] are read. With more
            // entries, index must be valid in each of these lists.
            if (bc.z0.Count == 1)
            {
                index = 0;
            }

            newWord = newWord + "Uref                 " + bc.VrefTop[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            // The reference height is one scalar, shared by all directions.
            newWord = newWord + "Zref                 " + bc.HrefTop.ToString(CultureInfo.InvariantCulture) + ";\n";

            newWord = newWord + "z0                   uniform " + bc.z0[index].ToString(CultureInfo.InvariantCulture) + ";\n";

            // The flow direction goes in as given, written with a decimal point whatever the
            // machine's culture.
            newWord = newWord + "flowDir              (" + dir.Direction.X.ToString(CultureInfo.InvariantCulture) + " " + dir.Direction.Y.ToString(CultureInfo.InvariantCulture) + " " + dir.Direction.Z.ToString(CultureInfo.InvariantCulture) + ");\n";

            //Vertical direction and ground surface height
            newWord += "zDir                 (0 0 1);\n";
            newWord += "zGround              uniform 0.03;\n";

            // The kinetic energy is per direction, like Uref and z0.
            newWord = newWord + "turbulentKE          " + bc.KineticEnergy[index].ToString(CultureInfo.InvariantCulture) + ";\n";

            text.Replace(oldWord, newWord);
            return Utilities.WriteFile(text.ToString(), path);
        }

        /// <summary>
        /// Uses the same inlet search and single-entry index rule as ABLConditions. It writes zero
        /// initial velocity and pressure, plus the inlet's kinetic energy and epsilon at index.
        /// </summary>
        public static bool initialConditions(CaseCompiled caseCompiled, int index, string location)
        {
            string resource = "initialConditions";
            string path = Path.Combine(location, resource);
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "//Insert initial Conditions here...";
            string newWord = "";

            //Instead of taking the first boundary condition, search for boundary condition that has inlet velocity

            BoundaryCondition bc = new BoundaryCondition();

            foreach (BoundaryCondition condition in caseCompiled.Domain.BoundaryConditions)
            {
                if (condition.Type == Utilities.BoundaryType.atmBoundaryLayerInlet || condition.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain)
                {
                    bc = condition;
                }
            }

            if (bc.z0.Count == 1)
            {
                index = 0;
            }

            newWord += "flowVelocity         (0 0 0);\n";
            newWord += "pressure             0;\n";

            //turbulentKE and Epsilon conditions for the k-epsilon turbulence model
            newWord = newWord + "turbulentKE          " + bc.KineticEnergy[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            // The Epsilon list is indexed too, so it must also be long enough for index.
            newWord = newWord + "turbulentEpsilon     " + bc.Epsilon[index].ToString(CultureInfo.InvariantCulture) + ";\n";

            text.Replace(oldWord, newWord);
            return Utilities.WriteFile(text.ToString(), path);
        }
    }
}
