/*
 * Writes case tables as CSV files into a given folder: one inlet profile table per wind direction
 * and one probe table per probe-point post processor. Both methods only read the compiled case,
 * and files are named from case data, so a repeated wind or processor name overwrites the earlier
 * file. Numbers use the invariant culture so the decimal separator is always a point, and probe
 * coordinates are shifted by the geometry's MoveVector first.
 */
using CORE.Library.Geometries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CORE.CFD.Kernel.ExportCaseFiles.IncompressibleLBM
{
    class ExportLBMCase
    {

        /// <summary>
        /// Selects the first boundary condition of type atmBoundaryLayerInlet and writes
        /// inletABL_&lt;wind name&gt;.csv for each wind direction. It returns false without writing
        /// anything when the selected condition's type is UnSet, otherwise true.
        /// </summary>
        public static bool ExportABLInletTables(CaseCompiled caseCompiled, string location)
        {
            bool result = false;

            BoundaryCondition inlet = new BoundaryCondition();

            for (int i = 0; i < caseCompiled.Domain.BoundaryConditions.Count; i++)
            {
                inlet = caseCompiled.Domain.BoundaryConditions[i];

                if (inlet.Type == Utilities.BoundaryType.atmBoundaryLayerInlet)
                {
                    break;
                }
            }

            if (inlet.Type == Utilities.BoundaryType.UnSet)
            {
                return result;
            }

            var profiles = inlet.InletProfiles; //[wind direction][face (normally 1)][vertex] 

            int index = 0;

            //wind profiles
            for (int w = 0; w < caseCompiled.Domain.Settings.WindDirections.Count; w++)
            {

                // When there is one profile per wind direction, each direction uses its own
                // profile. Otherwise index stays 0, so three directions and one profile give three
                // files with identical rows.
                if (caseCompiled.Domain.Settings.WindDirections.Count == profiles.Count)
                {
                    index = w;
                }

                string windName = caseCompiled.Domain.Settings.WindDirections[w].Name;

                var profile = profiles[index][0]; //Vertex and array UI,I

                //write abl input file table
                using (var sw = new System.IO.StreamWriter(System.IO.Path.Combine(location, "inletABL_" + windName + ".csv")))
                {
                    sw.WriteLine("Height" + "," + "(U) Velocity" + "," + "(I) Turb. intensity");


                    
                    foreach (var entry in profile)
                    {
                        sw.WriteLine(entry.Key.Z.ToString(CultureInfo.InvariantCulture) + "," + entry.Value[0].ToString(CultureInfo.InvariantCulture) + "," + entry.Value[1].ToString(CultureInfo.InvariantCulture));
                    }


                }




            }

            return true;
        }


        /// <summary>
        /// write analysis points / post processors 
        /// </summary>
        public static bool ExportProbes(CaseCompiled caseCompiled, string location)
        {

            string postName = "";

            //Velocity profiles
            Dictionary<string, double[]> probes = new Dictionary<string, double[]>();

            Vector vector;

            string name = "";

            List<Vertex> points = new List<Vertex>();

            //move to correct UTM
            Vector move = caseCompiled.Domain.Geometry.MoveVector;

            foreach (var pp in caseCompiled.PostProcessors)
            {
                // The table is reset for each post processor, so a processor that is not
                // ProbePoints leaves it empty and writes no file.
                probes = new Dictionary<string, double[]>();

                if (pp.Type == Utilities.PostProcessingType.ProbePoints)
                {
                    probes = new Dictionary<string, double[]>();

                    points = pp.ProbeList;

                    postName = pp.Name;



                    for (int i = 0; i < points.Count; i++)
                    {
                        name = i.ToString();

                        //move to correct UTM
                        vector = (Vector)(points[i] + move);


                        // Labels are zero-based positions in ProbeList, so keys never collide and
                        // rows keep list order; 3 points give labels 0, 1 and 2.
                        probes.Add(name, new double[] { vector.X, vector.Y, vector.Z });

                    }




                }

                if (probes.Count > 0)
                {
                    //write probe table
                    using (var sw = new System.IO.StreamWriter(System.IO.Path.Combine(location, "probeTable_" + postName + ".csv")))
                    {
                        sw.WriteLine("\"Label\",\"X\",\"Y\",\"Z\"");

                        foreach (KeyValuePair<string, double[]> entry in probes)
                        {
                            sw.WriteLine(entry.Key + "," + entry.Value[0].ToString(CultureInfo.InvariantCulture) + "," + entry.Value[1].ToString(CultureInfo.InvariantCulture) + "," + entry.Value[2].ToString(CultureInfo.InvariantCulture));
                        }


                    }
                }


            }


            // Returns true even when no processor produced a table.
            return true;
        }



    }
}
