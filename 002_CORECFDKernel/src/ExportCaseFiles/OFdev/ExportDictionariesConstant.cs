/*
 * Writes case dictionaries and inlet boundary data for an OpenFOAM case, each by loading a
 * template through Utilities.ReadResource, rewriting every "  5.0" to "  dev", filling marker text
 * from CaseCompiled and writing to location. One group edits model settings: porous vegetation
 * sources, turbulence model choice and rotating MRF zones. The other group writes the inlet point
 * list and the matching velocity, k and epsilon value lists. Those four walk the same
 * InletProfiles[index] in the same nested order, so the nth value line pairs with the nth point,
 * and each puts the row total in place of "xCount". Point coordinates and MRF origins are shifted
 * by the domain geometry's MoveVector.
 */
using CORE.Library.Geometries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CORE.CFD.Kernel.ExportCaseFiles.OFdev
{
    /// <summary>
    /// Static writers with no shared state; each returns the bool from Utilities.WriteFile.
    /// </summary>
    public class ExportDictionariesConstant
    {
        /// <summary>
        /// Writes fvOptions with one porous-source block per vegetation for wind direction index;
        /// with no vegetation the marker line is left in the template and the file is still
        /// written.
        /// </summary>
        public static bool fvOptions(CaseCompiled caseCompiled, int index, string location)
        {
            string fileName = "fvOptions";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            //Create Porous Media String to Replace
            searchString = "//...insert all Porous Media Names here...";
            replaceString = "";
            string vegName = "";
            string ladString = "";
            int faceCount = 0;
            Vector dir = new Vector();
            Vector crossDir = new Vector();
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation veg in caseCompiled.Vegetations)
                {
                    // Example: Name "Tree1" and Type "Roof" give "Tree1_Roof", used as the block
                    // name and cell zone and giving the surface file Tree1_Roof_TopSurface.stl;
                    // the substring "Roof" also selects Proposed patches below.
                    vegName = veg.Attributes.Name + "_" + veg.Attributes.Type;
                    // Winter LAD is the default; summer LAD replaces it only when
                    // IsSummerVegetation is true.
                    ladString = veg.Attributes.WinterLAD.ToString(CultureInfo.InvariantCulture);
                    if (caseCompiled.Domain.Settings.IsSummerVegetation == true)
                    {
                        ladString = veg.Attributes.SummerLAD.ToString(CultureInfo.InvariantCulture);
                    }
                    // Every vegetation reads the same direction. e1 is this direction and e2 its
                    // CrossProduct with the Z basis, so the coordinate system follows the wind for
                    // this index.
                    dir = caseCompiled.Domain.Settings.WindDirections[index].Direction;
                    crossDir = dir.CrossProduct(Vector.ZBasis);
                    faceCount = 0;

                    string groundPatches = "";

                    //Retrieve Ground or Proposed Faces
                    string checkName = "Ground";
                    // Roof, Balcony and Terrace vegetation look for "Proposed" in geometry Type,
                    // and everything else looks for "Ground"; Type, not Name, is tested, and only
                    // as a substring.
                    if (vegName.Contains("Roof") || vegName.Contains("Balcony") || vegName.Contains("Terrace")) { checkName = "Proposed"; }

                    foreach (Geometry geo in caseCompiled.Geometries)
                    {
                        if (geo.Attributes.Type.Contains(checkName))
                        {
                            if (faceCount > 0) { groundPatches += " "; }
                            groundPatches += geo.Attributes.Name;
                            faceCount++;
                        }
                    }
                    // With no matching geometry the patch list falls back to Bottom and faceCount
                    // becomes 1, so the faceCount > 0 block below runs for every vegetation.
                    if (faceCount == 0)
                    {
                        groundPatches = "Bottom";
                        faceCount++;
                    }

                    //Create string if vegetation is contained in view
                    if (faceCount > 0)
                    {
                        //Create String to replace
                        replaceString += vegName + "\n";
                        replaceString += "{\n";
                        replaceString += "    type            explicitPorositySource;\n";
                        replaceString += "    active          yes;\n";
                        replaceString += "\n";
                        replaceString += "    explicitPorositySourceCoeffs\n";
                        replaceString += "    {\n";
                        replaceString += "       selectionMode   cellZone;\n";
                        replaceString += "       cellZone        " + vegName + ";\n";
                        replaceString += "\n";
                        replaceString += "        type powerLawLopesdaCosta;\n";
                        replaceString += "\n";
                        // LAD was formatted with invariant culture, so a value such as 1.5 is
                        // never written as 1,5 under other locales.
                        replaceString += "        Sigma  " + ladString + "; // Leaf Area Density LAD [m2 m-3] - typically between 0.5-2.0 m2 m-3 for deciduous trees, varies over the height\n";
                        replaceString += "        Cd     0.25; // leaf drag coefficient - typically varies between 0.1-0.3\n";
                        replaceString += "        C1     1.0; // Model exponent coefficient\n";
                        replaceString += "        zDir   (0 0 1);\n";
                        replaceString += "        searchSpan 30.0;\n";
                        replaceString += "        topSurface " + vegName + "_TopSurface.stl;\n";
                        replaceString += "        groundPatches (" + groundPatches + ");\n";
                        replaceString += "\n";
                        replaceString += "        coordinateSystem\n";
                        replaceString += "        {\n";
                        replaceString += "            type cartesian;\n";
                        replaceString += "            origin (0 0 0);\n";
                        replaceString += "            coordinateRotation\n";
                        replaceString += "            {\n";
                        replaceString += "                type  axesRotation;\n";
                        replaceString += "                e1    (" + dir.X.ToString(CultureInfo.InvariantCulture) + " " + dir.Y.ToString(CultureInfo.InvariantCulture) + " " + dir.Z.ToString(CultureInfo.InvariantCulture) + ");\n";
                        replaceString += "                e2    (" + crossDir.X.ToString(CultureInfo.InvariantCulture) + " " + crossDir.Y.ToString(CultureInfo.InvariantCulture) + " " + crossDir.Z.ToString(CultureInfo.InvariantCulture) + ");\n";
                        replaceString += "            }\n";
                        replaceString += "        }\n";
                        replaceString += "    }\n";
                        replaceString += "}\n";
                        replaceString += "\n";
                    }
                }
                dataOutput.Replace(searchString, replaceString);
            }
            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Only rewrites the version text; caseCompiled is not read. momentumTransport below does
        /// the same.
        /// </summary>
        public static bool transportProperties(CaseCompiled caseCompiled, string location)
        {
            string fileName = "transportProperties";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        public static bool momentumTransport(CaseCompiled caseCompiled, string location)
        {
            string fileName = "momentumTransport";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Uses the one turbulenceProperties template for both outputs; the .kEpsilon file keeps
        /// the template's model line, while the plain file may have that line edited below.
        /// </summary>
        public static bool turbulenceProperties(CaseCompiled caseCompiled, string location, bool isKEpsilon)
        {
            string fileName = "turbulenceProperties";
            string filePath = System.IO.Path.Combine(location, fileName);
            if (isKEpsilon)
            {
                filePath = System.IO.Path.Combine(location, fileName + ".kEpsilon");
            }

            string searchString = "  5.0";
            string replaceString = "  dev";
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));
            dataOutput.Replace(searchString, replaceString);

            if (!isKEpsilon)
            {
                if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
                {
                    searchString = "kEpsilon;  //kEpsilonLopesdaCosta;";
                    replaceString = "kEpsilonLopesdaCosta;";
                    dataOutput.Replace(searchString, replaceString);
                }
            }

            // Both edits search for the same template text, so when vegetation exists the first
            // edit has already consumed it and this one finds nothing: vegetation keeps
            // kEpsilonLopesdaCosta even when kOmegaSST is selected. Without vegetation, kOmegaSST
            // replaces the line.
            if (!isKEpsilon && caseCompiled.SolverSettings.TurbulenceModel == Utilities.TurbulenceModel.kOmegaSST)
            {
                searchString = "kEpsilon;  //kEpsilonLopesdaCosta;";
                replaceString = "kOmegaSST;";
                dataOutput.Replace(searchString, replaceString);
            }

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes one MRF zone per rotating geometry, named MRF1, MRF2 and so on in geometry order;
        /// non-rotating geometries use up no number.
        /// </summary>
        public static bool MRFProperties(CaseCompiled caseCompiled, string location)
        {
            string fileName = "MRFProperties";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            searchString = "//...insert all Rotating MRF Zones here...";
            replaceString = "";
            string geoName = "";
            Vector vector;
            Vertex correctedOrigin;
            double speed;
            int count = 1;
            foreach (Geometry geo in caseCompiled.Geometries)
            {
                geoName = geo.Attributes.Name;
                if (geo.Attributes.IsRotatingZone)
                {
                    vector = geo.Attributes.RotationalAxis;
                    correctedOrigin = geo.Attributes.Origin;
                    // The origin is shifted by the domain geometry's MoveVector, the same offset
                    // applied to inlet points; the axis is a direction and is written unshifted.
                    correctedOrigin += caseCompiled.Domain.Geometry.MoveVector;
                    speed = geo.Attributes.RotationalSpeed;

                    replaceString += "MRF" + count + "\n";
                    replaceString += "{\n";
                    replaceString += "        cellZone             " + geoName + ";\n";
                    replaceString += "        active               on;\n";
                    replaceString += "        nonRotatingPatches   ();\n";
                    replaceString += "        origin               (" + correctedOrigin.X.ToString(CultureInfo.InvariantCulture) + " " + correctedOrigin.Y.ToString(CultureInfo.InvariantCulture) + " " + correctedOrigin.Z.ToString(CultureInfo.InvariantCulture) + "); \n";
                    replaceString += "        axis                 (" + vector.X.ToString(CultureInfo.InvariantCulture) + " " + vector.Y.ToString(CultureInfo.InvariantCulture) + " " + vector.Z.ToString(CultureInfo.InvariantCulture) + "); \n";
                    // RotationalSpeed is written as given; no unit conversion happens here.
                    replaceString += "        omega constant       " + speed.ToString(CultureInfo.InvariantCulture) + ";\n";
                    replaceString += "}\n";
                    replaceString += "\n";
                    count += 1;
                }
            }
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes the inlet point list: each row key of InletProfiles[index], shifted by
        /// MoveVector, as "(x y z)", one per line.
        /// </summary>
        public static bool points(CaseCompiled caseCompiled, int index, BoundaryCondition boundaryCondition, string location)
        {
            string fileName = "points";
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(fileName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            replaceString = "";
            Vertex v;
            int count = 0;
            Vertex moveVector = (Vertex)caseCompiled.Domain.Geometry.MoveVector;
            // One profile set is reused for every wind direction, as in ABLConditions; otherwise
            // index must be in range or the indexer throws.
            if (boundaryCondition.InletProfiles.Count == 1)
            {
                index = 0;
            }
            //Create points
            foreach (Dictionary<Vertex, double[]> profile in boundaryCondition.InletProfiles[index])
            {
                foreach (KeyValuePair<Vertex, double[]> row in profile)
                {
                    v = row.Key + moveVector;
                    replaceString += "(" + v.X.ToString(CultureInfo.InvariantCulture) + " " + v.Y.ToString(CultureInfo.InvariantCulture) + " " + v.Z.ToString(CultureInfo.InvariantCulture) + ")\n";
                }
                // count is the sum of row counts, e.g. profiles of 40 and 25 rows give 65, the
                // same count boundaryU, boundaryK and boundaryEpsilon produce for the same
                // boundaryCondition and index.
                count += profile.Count();
            }
            //Create Point counts
            searchString = "xCount";
            var countString = count.ToString();
            // Every "xCount" in the template receives this total.
            dataOutput.Replace(searchString, countString);

            //Write file
            searchString = "//...insert all Point Locations here...";
            dataOutput.Replace(searchString, replaceString);
            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Writes the inlet velocity list to a file named U (the template name with "Boundary"
        /// removed), one vector per profile row in the same order as points.
        /// </summary>
        public static bool boundaryU(CaseCompiled caseCompiled, WindDirection dir, int index, BoundaryCondition boundaryCondition, string location)
        {
            var templateName = "UBoundary";
            string fileName = templateName.Replace("Boundary", "");
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(templateName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            replaceString = "";
            Vector windDirection = dir.Direction;
            double v = 0;
            int count = 0;
            if (boundaryCondition.InletProfiles.Count == 1)
            {
                index = 0;
            }
            //Create values
            foreach (Dictionary<Vertex, double[]> profile in boundaryCondition.InletProfiles[index])
            {
                foreach (KeyValuePair<Vertex, double[]> row in profile)
                {
                    // Value[0] is used as the speed and laid along dir.Direction after Normalize:
                    // for direction (3 4 0) and Value[0] 10, unit-length scaling gives (6 8 0).
                    v = row.Value[0];
                    windDirection = dir.Direction;
                    windDirection.Normalize();
                    windDirection = windDirection * v;
                    replaceString += "(" + windDirection.X.ToString(CultureInfo.InvariantCulture) + " " + windDirection.Y.ToString(CultureInfo.InvariantCulture) + " " + windDirection.Z.ToString(CultureInfo.InvariantCulture) + ")\n";
                }
                count += profile.Count();
            }
            //Create Point counts
            searchString = "xCount";
            var countString = count.ToString();
            dataOutput.Replace(searchString, countString);

            //Write file
            searchString = "//...insert all Boundary Velocities here...";
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Uses the same walk as boundaryU but writes Value[2] of each row as a bare scalar to a
        /// file named k.
        /// </summary>
        public static bool boundaryK(CaseCompiled caseCompiled, WindDirection dir, int index, BoundaryCondition boundaryCondition, string location)
        {
            var templateName = "kBoundary";
            string fileName = templateName.Replace("Boundary", "");
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(templateName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            replaceString = "";
            double v = 0;
            int count = 0;
            if (boundaryCondition.InletProfiles.Count == 1)
            {
                index = 0;
            }
            //Create values
            foreach (Dictionary<Vertex, double[]> profile in boundaryCondition.InletProfiles[index])
            {
                foreach (KeyValuePair<Vertex, double[]> row in profile)
                {
                    v = row.Value[2];
                    replaceString += v.ToString(CultureInfo.InvariantCulture) + "\n";
                }
                count += profile.Count();
            }
            //Create Point counts
            searchString = "xCount";
            var countString = count.ToString();
            dataOutput.Replace(searchString, countString);

            //Write file
            searchString = "//...insert all Boundary K values here...";
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }

        /// <summary>
        /// Uses the same walk again, writing Value[3] of each row to a file named epsilon; each row
        /// array needs at least four entries or indexing throws.
        /// </summary>
        public static bool boundaryEpsilon(CaseCompiled caseCompiled, WindDirection dir, int index, BoundaryCondition boundaryCondition, string location)
        {
            var templateName = "epsilonBoundary";
            string fileName = templateName.Replace("Boundary", "");
            string filePath = System.IO.Path.Combine(location, fileName);
            //file template
            System.Text.StringBuilder dataOutput = new System.Text.StringBuilder(Utilities.ReadResource(templateName));

            string searchString = "  5.0";
            string replaceString = "  dev";
            dataOutput.Replace(searchString, replaceString);

            replaceString = "";
            double v = 0;
            int count = 0;
            if (boundaryCondition.InletProfiles.Count == 1)
            {
                index = 0;
            }
            //Create values
            foreach (Dictionary<Vertex, double[]> profile in boundaryCondition.InletProfiles[index])
            {
                foreach (KeyValuePair<Vertex, double[]> row in profile)
                {
                    v = row.Value[3];
                    replaceString += v.ToString(CultureInfo.InvariantCulture) + "\n";
                }
                count += profile.Count();
            }
            //Create Point counts
            searchString = "xCount";
            var countString = count.ToString();
            dataOutput.Replace(searchString, countString);

            //Write file
            searchString = "//...insert all Boundary Epsilon values here...";
            dataOutput.Replace(searchString, replaceString);

            return Utilities.WriteFile(dataOutput.ToString(), filePath);
        }
    }
}
