/*
 * Writes solver dictionaries from bundled templates. fvOptions adds one porous-source block per
 * vegetation zone, using the winter or summer leaf area density and an axis pair built from the
 * wind direction chosen by index. transportProperties and turbulenceProperties copy their
 * templates to location unchanged. Each method returns the result of Utilities.WriteFile.
 */
using CORE.CFD.Kernel.ExportCaseFiles;
using CORE.Library.Geometries;
using System.Globalization;
using System.IO;
using System.Text;

namespace CORE.CFD.Kernel.ExportCaseFiles.OF5
{
    public class ExportDictionariesConstant
    {
        /// <summary>
        /// index selects an entry of Domain.Settings.WindDirections. It is read only when there is
        /// at least one vegetation.
        /// </summary>
        public static bool fvOptions(CaseCompiled caseCompiled, int index, string location)
        {
            string resource = "fvOptions";
            string path = Path.Combine(location, resource);
            StringBuilder text = new StringBuilder(Utilities.ReadResource(resource));

            string oldWord = "//...insert all Porous Media Names here...";
            string newWord = "";
            string physicalTagName = "";
            string lad = "";
            Vector flowDir = new Vector();
            Vector flowDirCross = new Vector();

            // With no vegetation, the template is written as is, placeholder included.
            if (caseCompiled.Vegetations != null && caseCompiled.Vegetations.Count > 0)
            {
                foreach (Vegetation veg in caseCompiled.Vegetations)
                {
                    physicalTagName = veg.Attributes.Name;
                    lad = veg.Attributes.WinterLAD.ToString(CultureInfo.InvariantCulture);

                    // Winter LAD is the default; IsSummerVegetation switches every zone to its
                    // summer value.
                    if (caseCompiled.Domain.Settings.IsSummerVegetation)
                    {
                        lad = veg.Attributes.SummerLAD.ToString(CultureInfo.InvariantCulture);
                    }

                    // The direction does not depend on the vegetation, so all blocks share one
                    // axis pair.
                    flowDir = caseCompiled.Domain.Settings.WindDirections[index].Direction;
                    // e2 is the flow direction crossed with the vertical basis vector: a
                    // horizontal axis perpendicular to the flow.
                    flowDirCross = flowDir.CrossProduct(Vector.ZBasis);

                    newWord = newWord + physicalTagName + "\n";
                    newWord += "{\n";
                    newWord += "    type            explicitPorositySource;\n";
                    newWord += "    active          yes;\n";
                    newWord += "\n";
                    newWord += "    explicitPorositySourceCoeffs\n";
                    newWord += "    {\n";
                    newWord += "       selectionMode   cellZone;\n";
                    // The cell zone in the dictionary takes the vegetation's own name, the same as
                    // the block name.
                    newWord = newWord + "       cellZone        " + physicalTagName + ";\n";
                    newWord += "\n";
                    newWord += "        type DarcyForchheimer;\n";
                    newWord += "\n";
                    newWord += "        DarcyForchheimerCoeffs\n";
                    newWord += "        {\n";
                    newWord += "            d    d (0 0 0);\n";
                    // The Darcy term is zero, and the LAD fills all three Forchheimer components;
                    // for example, LAD 1.5 gives f (1.5 1.5 1.5).
                    newWord = newWord + "            f    f (" + lad + " " + lad + " " + lad + ");\n";
                    newWord += "\n";
                    newWord += "            coordinateSystem\n";
                    newWord += "            {\n";
                    newWord += "                type cartesian;\n";
                    newWord += "                origin (0 0 0);\n";
                    newWord += "                coordinateRotation\n";
                    newWord += "                {\n";
                    newWord += "                    type  axesRotation;\n";
                    newWord = newWord + "                    e1    (" + flowDir.X.ToString(CultureInfo.InvariantCulture) + " " + flowDir.Y.ToString(CultureInfo.InvariantCulture) + " " + flowDir.Z.ToString(CultureInfo.InvariantCulture) + ");\n";
                    newWord = newWord + "                    e2    (" + flowDirCross.X.ToString(CultureInfo.InvariantCulture) + " " + flowDirCross.Y.ToString(CultureInfo.InvariantCulture) + " " + flowDirCross.Z.ToString(CultureInfo.InvariantCulture) + ");\n";
                    newWord += "                }\n";
                    newWord += "            }\n";
                    newWord += "        }\n";
                    newWord += "    }\n";
                    newWord += "}\n";
                    newWord += "\n";
                }
                text.Replace(oldWord, newWord);
            }
             return Utilities.WriteFile(text.ToString(), path);
        }

        /// <summary>
        /// Copies the template verbatim; caseCompiled does not affect the output, and the same
        /// holds for turbulenceProperties below.
        /// </summary>
        public static bool transportProperties(CaseCompiled caseCompiled, string location)
        {
            string resource = "transportProperties";
            string path = Path.Combine(location, resource);

            return Utilities.WriteFile(Utilities.ReadResource(resource), path);
        }

        public static bool turbulenceProperties(CaseCompiled caseCompiled, string location)
        {
            string resource = "turbulenceProperties";
            string path = Path.Combine(location, resource);

            return Utilities.WriteFile(Utilities.ReadResource(resource), path);
        }
    }
}
