/*
 * Builds the epsilon, k, nut, p, omega, U and numbered T field files, plus the ABLConditions and
 * initialConditions include files, for an OpenFOAM case. Each static method loads a template of
 * the same name through Utilities.ReadResource and rewrites every "  5.0" to "  dev". It then
 * swaps marker lines for text generated from CaseCompiled and returns the bool reported by
 * Utilities.WriteFile for the path under location. Geometry loops emit one block per geometry
 * whose name does not contain exiPropExclude, in collection order. Where writeBoundaryData is
 * offered, it switches the inlet between a file-mapped value and an atmospheric profile built from
 * $ variables named like the entries ABLConditions writes.
 */
using CORE.Library.Geometries;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CORE.CFD.Kernel.ExportCaseFiles.OFdev
{
    /// <summary>
    /// Holds static writers with no shared state, so callers may run them in any order; each call
    /// touches only its own file name under location.
    /// </summary>
    public class ExportDictionaries0
    {
        /// <summary>
        /// Writes epsilon: the inlet block depends only on writeBoundaryData, and every included
        /// geometry gets the same wall-function block, with only its name changing.
        /// </summary>
        public static bool epsilon(CaseCompiled caseCompiled, string exiPropExclude, bool writeBoundaryData, string location)
        {
            string fileName = "epsilon";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            // StringBuilder.Replace changes every occurrence, not only the one in the header, so
            // any other "  5.0" text in the template is rewritten too; every method in this file
            // starts with this same step.
            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            //Inlet Properties
            searchString = "    //...insert Inlet Properties here...";
            // The mapped variant reads inlet values from data files instead of computing them. The
            // default variant pulls Uref, Zref, z0 and the other entries from $ variables.
            if (writeBoundaryData)
            {
                replaceString = "    Inlet\n    {\n        type            timeVaryingMappedFixedValue;\n        offset          0;\n        setAverage      0;\n    }";
            }
            else
            {
                replaceString = "    Inlet\n    {\n        type            atmBoundaryLayerInletEpsilon;\n        Uref            $Uref;\n        Zref            $Zref;\n        zDir            $zDir;\n        flowDir         $flowDir;\n        z0              $z0;\n        value           $internalField;\n        zGround         $zGround;\n    }";
            }
            // If the template lacks this marker, Replace does nothing and the file is written
            // without an inlet block.
            dataOutput.Replace(searchString, replaceString);

            //Create String to replace
            searchString = "    //...insert all Geometry Names here...";
            replaceString = "";
            string geoName = "";
            // Exclusion is a substring test: with exiPropExclude "Ext", geometries named "Ext_1"
            // and "Wall_Ext" are both skipped. A null exiPropExclude makes Contains throw.
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (!geoName.Contains(exiPropExclude))
                {
                    // Blocks are accumulated into one string and inserted with a single Replace;
                    // each ends with a line of five spaces as a separator.
                    replaceString += "    " + geoName + "\n";
                    replaceString += "    {\n";
                    replaceString += "        type            epsilonWallFunction;\n";
                    replaceString += "        value           $internalField;\n";
                    replaceString += "    }\n";
                    replaceString += "     \n";
                }
            }
            dataOutput.Replace(searchString, replaceString);

            // The bool from Utilities.WriteFile is passed straight back; this method neither
            // retries nor inspects it.
            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes k with the same flow as epsilon, but the default inlet takes its parameters from
        /// the include file instead of $ variables, and open boundaries are treated differently
        /// from walls.
        /// </summary>
        public static bool k(CaseCompiled caseCompiled, string exiPropExclude, bool writeBoundaryData, string location)
        {
            string fileName = "k";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            //Inlet Properties
            searchString = "    //...insert Inlet Properties here...";
            if (writeBoundaryData)
            {
                replaceString = "    Inlet\n    {\n        type            timeVaryingMappedFixedValue;\n        offset          0;\n        setAverage      0;\n    }";
            }
            else
            {
                replaceString = "    Inlet\n    {\n        type            atmBoundaryLayerInletK;\n        #include        \"include/ABLConditions\"\n    }";
            }
            dataOutput.Replace(searchString, replaceString);

            //Create String to replace
            searchString = "    //...insert all Geometry Names here...";
            replaceString = "";
            string geoName = "";
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (!geoName.Contains(exiPropExclude))
                {
                    replaceString += "    " + geoName + "\n";
                    replaceString += "    {\n";
                    // Only inletOutlet geometries get freestream; every other boundary type, rough
                    // walls included, falls to kqRWallFunction with a zero value.
                    if (geo.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet)
                    {
                        replaceString += "        type            freestream;\n";
                        replaceString += "        value           uniform 0.00375;\n";
                        replaceString += "        freestreamValue uniform 0.00375;\n";
                    }
                    else
                    {
                        replaceString += "        type            kqRWallFunction;\n";
                        replaceString += "        value           uniform 0.0;\n";
                    }

                    replaceString += "    }\n";
                    replaceString += "     \n";
                }
            }
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes nut; there is no inlet marker here, so only geometry blocks are generated, each
        /// with a roughness chosen per geometry.
        /// </summary>
        public static bool nut(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string fileName = "nut";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            //Create String to replace
            searchString = "    //...insert all Geometry Names here...";
            replaceString = "";
            string geoName = "";
            // z0Value is reset to 0, a smooth wall, for every geometry and set otherwise only for
            // rough walls or the renamed Ground case.
            string z0Value = "";
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (!geoName.Contains(exiPropExclude))
                {
                    // Trace: an atmRoughWallFunction geometry with WallRoughness 0.05 gives "z0
                    // uniform 0.05;". A non-inletOutlet geometry named "Ground_A" with
                    // WallRoughness -1 gives "z0 $z0;". Any other wall gives "z0 uniform 0;".
                    z0Value = "0";
                    if (geo.Attributes.BoundaryType.Type == Utilities.BoundaryType.atmRoughWallFunction)
                    {
                        z0Value = geo.Attributes.BoundaryType.WallRoughness.ToString(CultureInfo.InvariantCulture);
                    }

                    //In Case where Ground boundary is renamed and is not a smooth wall
                    if ((geoName.Contains("Ground")) && (geo.Attributes.BoundaryType.WallRoughness == -1))
                    {
                        // This test runs after the rough-wall test, so it overrides any
                        // roughness-derived value: a WallRoughness of -1 on a Ground-named
                        // geometry defers to the $z0 variable.
                        z0Value = "$z0";
                    }

                    replaceString += "    " + geoName + "\n";
                    replaceString += "    {\n";
                    // inletOutlet geometries get a calculated nut and no z0 line, so the roughness
                    // worked out above is not written for them.
                    if (geo.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet)
                    {
                        replaceString += "        type            calculated;\n";
                    }
                    else
                    {
                        replaceString += "        type            nutkAtmRoughWallFunction;\n";

                        // The same condition as above picks the syntax: the $z0 reference is
                        // written bare, while a number needs the uniform keyword.
                        if ((geoName.Contains("Ground")) && (geo.Attributes.BoundaryType.WallRoughness == -1))
                        {
                            replaceString += "        z0              " + z0Value + ";\n";
                        }
                        else
                        {
                            replaceString += "        z0              uniform " + z0Value + ";\n";
                        }

                    }
                    replaceString += "        value           uniform 0.0;\n";
                    replaceString += "    }\n";
                    replaceString += "     \n";
                }
            }
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes p: every included geometry gets zeroGradient whatever its boundary type, and no
        /// inlet marker is filled.
        /// </summary>
        public static bool p(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string fileName = "p";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            //Create String to replace
            searchString = "    //...insert all Geometry Names here...";
            replaceString = "";
            string geoName = "";
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (!geoName.Contains(exiPropExclude))
                {
                    replaceString += "    " + geoName + "\n";
                    replaceString += "    {\n";
                    replaceString += "        type            zeroGradient;\n";
                    replaceString += "    }\n";
                    replaceString += "     \n";
                }
            }
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes omega: inletOutlet geometries become freestream at the internal field value and
        /// every other type gets omegaWallFunction, with both sharing the trailing value line.
        /// </summary>
        public static bool omega(CaseCompiled caseCompiled, string exiPropExclude, string location)
        {
            string fileName = "omega";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            //Create String to replace
            searchString = "    //...insert all Geometry Names here...";
            replaceString = "";
            string geoName = "";
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (!geoName.Contains(exiPropExclude))
                {
                    replaceString += "    " + geoName + "\n";
                    replaceString += "    {\n";
                    if (geo.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet)
                    {
                        replaceString += "        type            freestream;\n";
                        replaceString += "        freestreamValue $internalField;\n";
                    }
                    else
                    {
                        replaceString += "        type            omegaWallFunction;\n";
                    }
                    replaceString += "        value           $internalField;\n";
                    replaceString += "    }\n";
                    replaceString += "     \n";
                }
            }
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes U: open boundaries take their own InletVector, while walls get zero velocity,
        /// moving or fixed depending on whether the case has any rotating zone.
        /// </summary>
        public static bool U(CaseCompiled caseCompiled, string exiPropExclude, bool writeBoundaryData, string location)
        {
            string fileName = "U";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            //Inlet Properties
            searchString = "    //...insert Inlet Properties here...";
            // U is a vector field, so the mapped inlet needs a vector offset (0 0 0) rather than
            // the scalar 0 used in k and epsilon.
            if (writeBoundaryData)
            {
                replaceString = "    Inlet\n    {\n        type            timeVaryingMappedFixedValue;\n        offset          (0 0 0);\n        setAverage      off;\n    }";
            }
            else
            {
                replaceString = "    Inlet\n    {\n        type            atmBoundaryLayerInletVelocity;\n        Uref            $Uref;\n        Zref            $Zref;\n        flowDir         $flowDir;\n        zDir            $zDir;\n        z0              $z0;\n        zGround         $zGround;\n        value           $internalField;\n    }";
            }
            dataOutput.Replace(searchString, replaceString);

            //Create String to replace
            searchString = "    //...insert all Geometry Names here...";
            replaceString = "";
            string geoName = "";
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (!geoName.Contains(exiPropExclude))
                {
                    replaceString += "    " + geoName + "\n";
                    replaceString += "    {\n";
                    // These blocks have no value line. The vector is printed with invariant
                    // culture, so 5.5 stays "5.5" under any locale, e.g. (0 5.5 0).
                    if (geo.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet)
                    {
                        var iv = geo.Attributes.BoundaryType.InletVector;

                        replaceString += "        type             inletOutlet;\n";
                        replaceString += "        inletValue       uniform (" + iv.X.ToString(CultureInfo.InvariantCulture) + " " + iv.Y.ToString(CultureInfo.InvariantCulture) + " " + iv.Z.ToString(CultureInfo.InvariantCulture) + ");\n";
                    }
                    else if (caseCompiled.Geometries.Where(a => a.Attributes.IsRotatingZone).ToList().Count > 0)
                    {
                        if (!geoName.Contains("Ground"))
                        {
                            replaceString += "        type             movingWallVelocity;\n";
                            replaceString += "        value            uniform (0 0 0);\n";
                        }
                        else
                        {
                            replaceString += "        type             uniformFixedValue;\n";
                            replaceString += "        uniformValue     (0 0 0);\n";
                            replaceString += "        value            uniform (0 0 0);\n";
                        }
                    }
                    else
                    {
                        replaceString += "        type             uniformFixedValue;\n";
                        replaceString += "        uniformValue     (0 0 0);\n";
                        replaceString += "        value            uniform (0 0 0);\n";
                    }
                    replaceString += "    }\n";
                    replaceString += "     \n";

                }
            }
            dataOutput.Replace(searchString, replaceString);

            //Remove Outlet Conditions
            searchString = "value           $internalField;";
            replaceString = "";
            dataOutput.Replace(searchString, replaceString);


            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes one scalar file per index from the shared T1 template: index 2 gives a file named
        /// T2. Only the inletOutlet geometry whose name equals boundaryName carries its
        /// Concentration, other open boundaries are fixed at 0, and walls get zeroGradient.
        /// </summary>
        public static bool T(CaseCompiled caseCompiled, string exiPropExclude, string location, int index, string boundaryName)
        {
            string templateName = "T1";
            string fileName = "T" + index.ToString();
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(templateName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            // Without this, the header would still declare object T while the file is named T plus
            // the index, e.g. T2.
            searchString = "object      T;";
            replaceString = "object      " + fileName + ";";
            dataOutput.Replace(searchString, replaceString);

            //Create String to replace
            searchString = "    //...insert all Geometry Names here...";
            replaceString = "";
            string geoName = "";
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (!geoName.Contains(exiPropExclude))
                {
                    replaceString += "    " + geoName + "\n";
                    replaceString += "    {\n";
                    if (geo.Attributes.BoundaryType.Type == Utilities.BoundaryType.inletOutlet)
                    {
                        replaceString += "        type            fixedValue;\n";

                        // This is an exact, case-sensitive comparison, unlike the substring
                        // exclusion test; if no geometry matches boundaryName, every open boundary
                        // is written with 0.
                        if (geo.Attributes.Name == boundaryName)
                        {
                            double cp = geo.Attributes.BoundaryType.Concentration;
                            replaceString += "        value           uniform " + cp.ToString(CultureInfo.InvariantCulture) + ";\n";
                        }
                        else
                        {
                            replaceString += "        value           uniform 0;\n";
                        }
                    }
                    else
                    {
                        replaceString += "        type            zeroGradient;\n";
                    }
                    replaceString += "    }\n";
                    replaceString += "     \n";
                }
            }
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes the ABLConditions include for one wind direction: reference speed and height,
        /// roughness, flow and vertical directions, ground height and turbulent kinetic energy.
        /// </summary>
        public static bool ABLConditions(CaseCompiled caseCompiled, WindDirection dir, int index, string location)
        {
            string fileName = "ABLConditions";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            searchString = "//Insert ABL Conditions here...";
            replaceString = "";
            BoundaryCondition boundaryCondition = new BoundaryCondition();

            //Find Applicable Boundary Condition
            foreach (BoundaryCondition bound in caseCompiled.Domain.BoundaryConditions)
            {
                // The loop never breaks, so with several ABL inlet conditions the last one in the
                // list wins. With none, the freshly constructed BoundaryCondition is what gets
                // read below.
                if ((bound.Type == Utilities.BoundaryType.atmBoundaryLayerInlet) || (bound.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain))
                {
                    boundaryCondition = bound;
                }
            }

            // A one-entry z0 list means one profile serves every direction: with index 3 it
            // becomes 0, and VrefTop[0], z0[0] and KineticEnergy[0] are written. Otherwise index
            // must be in range for all three lists, or the indexer throws.
            if (boundaryCondition.z0.Count == 1)
            {
                index = 0;
            }
            replaceString += "Uref                 " + boundaryCondition.VrefTop[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            replaceString += "Zref                 " + boundaryCondition.HrefTop.ToString(CultureInfo.InvariantCulture) + ";\n";
            replaceString += "z0                   uniform " + boundaryCondition.z0[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            // flowDir is written exactly as dir.Direction holds it, without normalizing, while
            // zDir is fixed to +Z.
            replaceString += "flowDir              (" + dir.Direction.X.ToString(CultureInfo.InvariantCulture) + " " + dir.Direction.Y.ToString(CultureInfo.InvariantCulture) + " " + dir.Direction.Z.ToString(CultureInfo.InvariantCulture) + ");\n";
            replaceString += "zDir                 (0 0 1);\n";
            replaceString += "zGround              uniform 0.03;\n";
            replaceString += "turbulentKE          " + boundaryCondition.KineticEnergy[index].ToString(CultureInfo.InvariantCulture) + ";\n";

            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes initialConditions: zero velocity and pressure, plus the kinetic energy and
        /// epsilon for the chosen direction. These come from the same last-matching ABL condition,
        /// with the same single-entry index rule, as in ABLConditions.
        /// </summary>
        public static bool initialConditions(CaseCompiled caseCompiled, int index, string location)
        {
            string fileName = "initialConditions";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            searchString = "//Insert initial Conditions here...";
            replaceString = "";
            BoundaryCondition boundaryCondition = new BoundaryCondition();

            //Find Applicable Boundary Condition
            foreach (BoundaryCondition bound in caseCompiled.Domain.BoundaryConditions)
            {
                if ((bound.Type == Utilities.BoundaryType.atmBoundaryLayerInlet) || (bound.Type == Utilities.BoundaryType.atmBoundaryLayerInletWithTerrain))
                {
                    boundaryCondition = bound;
                }
            }

            if (boundaryCondition.z0.Count == 1)
            {
                index = 0;
            }
            replaceString += "flowVelocity         (0 0 0);\n";
            replaceString += "pressure             0;\n";
            replaceString += "turbulentKE          " + boundaryCondition.KineticEnergy[index].ToString(CultureInfo.InvariantCulture) + ";\n";
            // Epsilon shares its index with KineticEnergy, but the fallback to 0 is decided by
            // z0.Count alone, so these lists must have matching lengths.
            replaceString += "turbulentEpsilon     " + boundaryCondition.Epsilon[index].ToString(CultureInfo.InvariantCulture) + ";\n";

            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }
    }
}
