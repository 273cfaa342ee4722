/*
 * Reads an EnSight Gold case file into this object: the format, the geometry model name,
 * constants, three variable lists and time sets. The file is a text file split into FORMAT,
 * GEOMETRY, VARIABLE and TIME sections. ReadCase fills these values through the public setters.
 * ReadGeometry then builds the geometry from CaseFolder and the GeometryModel that ReadCase found,
 * and ReadVariables has each listed variable read its own file with this case passed in, so
 * ReadCase must run first. Reset clears every field, and IsValid shows only which constructor or
 * Reset last set it, not whether any read succeeded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace CORE.CFD.Kernel.EnsightGold
{
    [Serializable]
    public class EnsightGoldCase
    {
        /// <summary>
        /// Keyed by constant name; ReadCase keeps the last value when a name appears twice in the
        /// file.
        /// </summary>
        private Dictionary<string, Constant> constantsPerCase = new Dictionary<string, Constant>();
        /// <summary>
        /// The three variable lists hold the entries from the matching VARIABLE lines in file
        /// order; ReadVariables casts every entry to EnsightGoldVariable.
        /// </summary>
        private List<Variable> vectorPerElement = new List<Variable>();
        private List<Variable> scalarPerElement = new List<Variable>();
        private List<Variable> scalarPerNode = new List<Variable>();
        /// <summary>
        /// One entry per time set of the TIME section, in file order.
        /// </summary>
        private List<TimeSet> timeSets = new List<TimeSet>();

        private string caseFile;
        private string caseFolder;
        private string format;
        private string geometryModel;
        /// <summary>
        /// Set true only by the two-argument constructor; no read method in this class changes it.
        /// </summary>
        private bool isValid;
        private EnsightGoldGeometry geo;

        /// <summary>
        /// Leaves CaseFile null, so ReadCase fails with a message until CaseFile is set.
        /// </summary>
        public EnsightGoldCase()
        {
            Reset();

            isValid = false;
        }

        /// <summary>
        /// Only stores the paths and does not touch the disk, so IsValid is true even if the file
        /// does not exist.
        /// </summary>
        public EnsightGoldCase(string CaseFile, string CaseFolder)
        {
            Reset();
            caseFile = CaseFile;
            caseFolder = CaseFolder;

            isValid = true;
        }


        #region Properties

        /// <summary>
        /// Path opened by ReadCase; a relative path resolves against the process working directory.
        /// </summary>
        public string CaseFile
        {
            get { return caseFile; }
            set
            {
                caseFile = value;
            }
        }
        public EnsightGoldGeometry Geometry
        {
            get { return geo; }
            set { geo = value; }
        }
        /// <summary>
        /// Combined with GeometryModel to locate the binary geometry file.
        /// </summary>
        public string CaseFolder
        {
            get { return caseFolder; }
            set { caseFolder = value; }
        }
        public bool IsValid
        {
            get { return isValid; }
        }
        /// <summary>
        /// Builds a new list on every call: vectors per element first, then scalars per element,
        /// then scalars per node. Adding to or removing from the returned list leaves the case
        /// unchanged.
        /// </summary>
        public List<Variable> Variables
        {
            get
            {
                List<Variable> l = new List<Variable>();
                l.AddRange(vectorPerElement);
                l.AddRange(scalarPerElement);
                l.AddRange(scalarPerNode);
                return l;
            }
        }

        public string Format { get => format; set => format = value; }
        public string GeometryModel { get => geometryModel; set => geometryModel = value; }
        public Dictionary<string, Constant> ConstantsPerCase { get => constantsPerCase; set => constantsPerCase = value; }
        /// <summary>
        /// ReadCase assigns these only when it found at least one entry, so a read that finds none
        /// keeps whatever list was there before.
        /// </summary>
        public List<Variable> VectorPerElement { get => vectorPerElement; set => vectorPerElement = value; }
        public List<Variable> ScalarPerElement { get => scalarPerElement; set => scalarPerElement = value; }
        public List<Variable> ScalarPerNode { get => scalarPerNode; set => scalarPerNode = value; }
        public List<TimeSet> TimeSets { get => timeSets; set => timeSets = value; }

        #endregion



        /// <summary>
        /// Replaces every collection with a new empty one instead of clearing it, so lists a caller
        /// obtained earlier keep their contents. The paths are dropped too, so CaseFile must be set
        /// again before ReadCase.
        /// </summary>
        public void Reset()
        {
            constantsPerCase = new Dictionary<string, Constant>();
            vectorPerElement = new List<Variable>();
            scalarPerElement = new List<Variable>();
            scalarPerNode = new List<Variable>();
            timeSets = new List<TimeSet>();
            caseFile = null;
            caseFolder = null;
            format = null;
            geometryModel = null;
            isValid = false;
            geo = null;
        }
        /// <summary>
        /// Scans the file line by line with one flag per section. A section keyword such as
        /// GEOMETRY or TIME must stand alone on its line. Keys such as type:, model: or time set:
        /// are matched with StartsWith on the untrimmed line, so they count only when they begin in
        /// the first column. Results gather in locals and are copied to the case after the loop,
        /// even when an exception stopped it part way.
        /// </summary>
        public bool ReadCase(out string message)
        {
            bool successful = true;
            message = "";
            EnsightGoldCase Case = this;
            // read header
            bool FORMAT = false;
            bool GEOMETRY = false;
            bool VARIABLE = false;
            bool TIME = false;
            Dictionary<string, Constant> constants = new Dictionary<string, Constant>();
            List<Variable> vectorPerElementsVariables = new List<Variable>();
            List<Variable> scalarPerElementVariables = new List<Variable>();
            List<Variable> scalarPerNodeVariables = new List<Variable>();
            List<TimeSet> timeSets = new List<TimeSet>();
            // The time set being filled; it is pushed to timeSets when the next time set: line
            // arrives.
            TimeSet ts = new TimeSet();
            List<double> timeValues = new List<double>();
            // Counts time set: lines whose number parsed, so the first such line never pushes the
            // still empty ts.
            int timesets = 0;
            int read;
            // True after a time values: line, so indented lines that follow are read as more time
            // values; a new time set: line turns it off.
            bool filenameTimeNumbers = false;
            try
            {

                using (StreamReader sr = new StreamReader(Case.CaseFile))
                {
                    string line;
                    // Read lines from the file until the end of 
                    // the file is reached.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            if (line.Trim().Equals("FORMAT"))
                            {
                                FORMAT = true;
                            }
                            else
                            {
                                string[] lineParts;
                                // The value after the colon becomes Format, e.g. type: ensight
                                // gold gives ensight gold. A value containing another colon splits
                                // into more than two parts and is ignored.
                                if (FORMAT && line.StartsWith("type:"))
                                {
                                    lineParts = line.Split(':');
                                    if (lineParts.Length == 2)
                                    {
                                        Case.Format = lineParts[1].Trim();
                                    }
                                }
                                // start with geometry
                                if (line.Trim().Equals("GEOMETRY"))
                                {
                                    // stop reading format
                                    FORMAT = false;
                                    // The format is checked when GEOMETRY is reached. A missing
                                    // format, or any value other than exactly ensight gold after
                                    // trimming (case-sensitive), ends the read with false.
                                    if (string.IsNullOrEmpty(Case.Format))
                                    {
                                        message = "Case Format not set before Geometry found!";
                                        successful = false;
                                        break;
                                    }
                                    else if (!Case.Format.Equals("ensight gold"))
                                    {
                                        message = string.Format("Case Format not in the correct format..! Found: {0}", Case.Format);
                                        successful = false;
                                        break;
                                    }
                                    else
                                    {
                                        GEOMETRY = true;
                                    }
                                }
                                else
                                {
                                    // start reading geometry
                                    if (GEOMETRY && line.StartsWith("model:"))
                                    {
                                        // The text after model: is the geometry file name relative
                                        // to CaseFolder, e.g. model: mesh.geo stores mesh.geo; a
                                        // line with a second colon is ignored.
                                        lineParts = line.Split(':');
                                        if (lineParts.Length == 2)
                                        {
                                            Case.GeometryModel = lineParts[1].Trim();
                                        }
                                    }
                                    // start with variables
                                    if (line.Trim().Equals("VARIABLE"))
                                    {
                                        // stop geometry
                                        GEOMETRY = false;
                                        VARIABLE = true;
                                    }
                                    else
                                    {
                                        double value = 0;
                                        string variableName = "";
                                        string unit = "";
                                        string type = "";
                                        // continue reading variables
                                        if (VARIABLE && line.StartsWith("constant per case:"))
                                        {
                                            // Takes the last space-separated field as the value
                                            // and the first as name[unit]. Example: constant per
                                            // case: density[kg/m3] 1.2 gives name density, unit
                                            // kg/m3 and value 1.2; without brackets the unit is -.
                                            // A line whose value does not parse is skipped.
                                            lineParts = line.Split(':');
                                            if (lineParts.Length == 2)
                                            {
                                                lineParts = lineParts[1].Trim().Split(' ');
                                                // unit, variableName, value
                                                if (lineParts.Length >= 2 && double.TryParse(lineParts[lineParts.Length - 1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                                                {
                                                    lineParts = lineParts[0].Split('[');
                                                    if (lineParts.Length == 2)
                                                    {
                                                        variableName = lineParts[0];
                                                        unit = lineParts[1].Replace("]", "");
                                                    }
                                                    else
                                                    {
                                                        variableName = lineParts[0];
                                                        unit = "-";
                                                    }
                                                    Constant c = new Constant(value, unit);
                                                    constants[variableName] = c;
                                                }
                                            }
                                        }
                                        // vector per element
                                        if (VARIABLE && line.StartsWith("vector per element:"))
                                        {
                                            // Each of the three variable kinds goes through
                                            // ReadVariableLine into its own list, tagged with the
                                            // same text as the line's key.
                                            type = "vector per element";
                                            ReadVariableLine(line, type, ref vectorPerElementsVariables);
                                        }
                                        // scalar per element
                                        if (VARIABLE && line.StartsWith("scalar per element:"))
                                        {
                                            type = "scalar per element";
                                            ReadVariableLine(line, type, ref scalarPerElementVariables);
                                        }

                                        // scalar per node
                                        if (VARIABLE && line.StartsWith("scalar per node:"))
                                        {
                                            type = "scalar per node";
                                            ReadVariableLine(line, type, ref scalarPerNodeVariables);
                                        }
                                        // start reading timeset
                                        if (line.Trim().Equals("TIME"))
                                        {
                                            // stop reading variables
                                            VARIABLE = false;
                                            TIME = true;
                                        }
                                        else
                                        {

                                            if (TIME && line.StartsWith("time set:"))
                                            {
                                                // A second or later time set: line first pushes the
                                                // set built so far, with its collected values if it
                                                // had any, then starts a new set and a new value
                                                // list.
                                                if (timesets > 0)
                                                {
                                                    // add times
                                                    if (timeValues.Count > 0)
                                                    {
                                                        ts.TimeValues = timeValues;
                                                    }

                                                    timeSets.Add(ts);
                                                    ts = new TimeSet();
                                                    timeValues = new List<double>();

                                                }

                                                lineParts = line.Split(':');
                                                // The number and the counter change only when the
                                                // number parses; a time set: line with an unreadable
                                                // number leaves the current set being filled.
                                                if (lineParts.Length == 2 && int.TryParse(lineParts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out read))
                                                {
                                                    ts.Number = read;
                                                    timesets++;
                                                    filenameTimeNumbers = false;
                                                }
                                            }
                                            // Number of steps, filename start number and filename
                                            // increment go into the current set; each keeps its
                                            // previous value when its number does not parse.
                                            if (TIME && line.StartsWith("number of steps:"))
                                            {
                                                lineParts = line.Split(':');
                                                if (lineParts.Length == 2 && int.TryParse(lineParts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out read))
                                                {
                                                    ts.NrSteps = read;
                                                }
                                            }
                                            if (TIME && line.StartsWith("filename start number:"))
                                            {
                                                lineParts = line.Split(':');
                                                if (lineParts.Length == 2 && int.TryParse(lineParts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out read))
                                                {
                                                    ts.StartNumber = read;
                                                }
                                            }
                                            if (TIME && line.StartsWith("filename increment:"))
                                            {
                                                lineParts = line.Split(':');
                                                if (lineParts.Length == 2 && int.TryParse(lineParts[1].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out read))
                                                {
                                                    ts.FileIncrement = read;
                                                }
                                            }
                                            if (TIME && line.StartsWith("time values:"))
                                            {
                                                filenameTimeNumbers = true;
                                                lineParts = line.Split(':');
                                                // Values on this line are split on single spaces;
                                                // empty fields from repeated spaces fail to parse
                                                // and are skipped. Example: time values: 0.0 0.5 1.0
                                                // adds three values.
                                                if (lineParts.Length > 1 && !string.IsNullOrEmpty(lineParts[1]))
                                                {
                                                    lineParts = lineParts[1].Split(' ');
                                                    foreach (string s in lineParts)
                                                    {
                                                        if (double.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                                                        {
                                                            timeValues.Add(value);
                                                        }
                                                    }
                                                }
                                            }
                                            // Continuation lines must start with three spaces and
                                            // follow a time values: line of the same set; other
                                            // indented lines in the TIME section are ignored.
                                            if (TIME && line.StartsWith("   ") && filenameTimeNumbers)
                                            {
                                                lineParts = line.Split(' ');
                                                foreach (string s in lineParts)
                                                {
                                                    if (double.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                                                    {
                                                        timeValues.Add(value);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text goes into message, and the data collected before the
                // exception is still assigned below.
                message = string.Format("Case file could not be read: {0}", e.Message);
                successful = false;
            }

            // Each collection replaces the case's one only when it holds entries, so empty
            // sections leave the case's earlier values in place.
            if (constants.Count > 0)
            {
                Case.ConstantsPerCase = constants;
            }

            if (vectorPerElementsVariables.Count > 0)
            {
                Case.VectorPerElement = vectorPerElementsVariables;
            }

            if (scalarPerElementVariables.Count > 0)
            {
                Case.ScalarPerElement = scalarPerElementVariables;
            }

            if (scalarPerNodeVariables.Count > 0)
            {
                Case.ScalarPerNode = scalarPerNodeVariables;
            }

            // The last time set is only stored if it collected time values. A final set with steps
            // but no values is dropped; the earlier sets are still assigned to the case.
            if (timeValues.Count > 0)
            {
                ts.TimeValues = timeValues;
                timeSets.Add(ts);
            }
            if (timeSets.Count > 0)
            {
                Case.TimeSets = timeSets;
            }
            return successful;
        }
        /// <summary>
        /// Returns false when the geometry reported a read failure in the message.
        /// </summary>
        public bool ReadGeometry(out string message)
        {
            bool successful = false;
            message = "";

            // The geometry reads its file inside its constructor and reports failures through
            // message rather than by throwing, so the result here depends on message being empty.
            // ReadCase must have set CaseFolder and GeometryModel first.
            geo = new EnsightGoldGeometry(this, out message);

            if (geo != null && string.IsNullOrEmpty(message))
                successful = true;

            return successful;
        }
        /// <summary>
        /// Has every variable of the three lists read its own file, passing this case, and writes
        /// the variable back to its slot. message holds only what the last variable reported. The
        /// result is true when any list had an entry, whatever the messages said. An entry that is
        /// not an EnsightGoldVariable throws InvalidCastException, which this method does not
        /// catch.
        /// </summary>
        public bool ReadVariables(out string message)
        {
            bool success = false;
            message = "";
            EnsightGoldVariable variable = null;

            for (int i = 0; i < vectorPerElement.Count; i++)
            {
                variable = (EnsightGoldVariable)vectorPerElement[i];
                variable.ReadVariableFile(this, out message);

                vectorPerElement[i] = variable;
                success = true;
            }
            for (int i = 0; i < scalarPerElement.Count; i++)
            {
                variable = (EnsightGoldVariable)scalarPerElement[i];
                variable.ReadVariableFile(this, out message);

                scalarPerElement[i] = variable;
                success = true;
            }
            for (int i = 0; i < scalarPerNode.Count; i++)
            {
                variable = (EnsightGoldVariable)scalarPerNode[i];
                variable.ReadVariableFile(this, out message);

                scalarPerNode[i] = variable;
                success = true;
            }

            return success;
        }

        /// <summary>
        /// this is a method for reading variable lines
        /// it is too specific for the given ensight case file examples it was developed with...could fail with other examples!!!
        /// </summary>
        /// <param name="line"></param>
        /// <param name="type"></param>
        /// <param name="variableList"></param>
        private void ReadVariableLine(string line, string type, ref List<Variable> variableList)
        {
            string variableName = "";
            string filename = "";
            string unit = "";
            int idFile = 0;
            // Starts as an empty variable. This empty entry is still added when the text after the
            // colon has fewer than two fields. A line with more than one colon adds nothing.
            EnsightGoldVariable v = new EnsightGoldVariable();
            // vector per element: 1 Elemental_Mass_Velocity   <Timesetfile>_Element_Velocity####.dat
            //                      1 Kinetic Energy <Timesetfile>_Element_k_E####.dat 
            string[] lineParts = line.Split(':');
            if (lineParts.Length == 2)
            {
                // Splits on any run of whitespace, so the wide gaps in the example lines collapse
                // into single separators.
                lineParts = System.Text.RegularExpressions.Regex.Split(lineParts[1].Trim(), @"\s+");

                if (lineParts.Length >= 2)
                {
                    // set name and unit
                    variableName = string.Join(" ", lineParts, 0, lineParts.Length - 1);
                    // The name is every field but the last. The unit comes from the first keyword
                    // found in the name, checked case-sensitively in this order, and stays empty
                    // when none matches; e.g. Elemental_Mass_Velocity gives m/s.
                    if (variableName.Contains("Velocity"))
                    {
                        unit = "m/s";
                    }
                    else if (variableName.Contains("Pressure"))
                    {
                        unit = "Pa";
                    }
                    else if (variableName.Contains("k_e") || variableName.Contains("k_n"))
                    {
                        unit = "m2/s2";
                    }
                    else if (variableName.Contains("y_"))
                    {
                        unit = "";
                    }
                    else if (variableName.Contains("Strain"))
                    {
                        unit = "m/m";
                    }

                    // The last field is the data file name, kept as written with its placeholder
                    // characters.
                    filename = lineParts[lineParts.Length - 1].Trim();
                    // scalar/vector per node/element: 1        95  Fluid_Pressure <Timesetfile>_Fluid_Pressure.####.dat"
                    //                                                <Timesetfile>_Node_Velocity####.dat

                    v = new EnsightGoldVariable(variableName, type, unit, filename);
                }
                // This overrides the two-field result. If field 0 is not an integer, v keeps the
                // two-field variable, whose name is every field before the file.
                if (lineParts.Length >= 3)
                {
                    // set name and unit
                    variableName = string.Join(" ", lineParts, 1, lineParts.Length - 2);
                    // Here the first field is left out of the name. unit is not reset, so a name
                    // that matches no keyword keeps the unit found in the two-field pass.
                    if (variableName.Contains("Velocity"))
                    {
                        unit = "m/s";
                    }
                    else if (variableName.Contains("Pressure"))
                    {
                        unit = "Pa";
                    }
                    else if (variableName.Contains("k_e") || variableName.Contains("k_n"))
                    {
                        unit = "m2/s2";
                    }
                    else if (variableName.Contains("y_"))
                    {
                        unit = "";
                    }
                    else if (variableName.Contains("Strain"))
                    {
                        unit = "m/m";
                    }

                    filename = lineParts[lineParts.Length - 1].Trim();
                    // scalar/vector per node/element: 1        95  Fluid_Pressure <Timesetfile>_Fluid_Pressure.####.dat"
                    //                                                <Timesetfile>_Node_Velocity####.dat
                    if (int.TryParse(lineParts[0].Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out idFile))
                    {
                        // Example: 1 Elemental_Mass_Velocity v####.dat first gives the name 1
                        // Elemental_Mass_Velocity, then Elemental_Mass_Velocity with file id 1.
                        // For 1 95 Fluid_Pressure p####.dat, the name becomes 95 Fluid_Pressure
                        // with unit Pa and file id 1.
                        v = new EnsightGoldVariable(variableName, type, unit, filename, idFile);
                    }
                }
                // Added whether or not either branch built a named variable.
                variableList.Add(v);
            }

        }

    }

    /// <summary>
    /// A case constant's value and unit as parsed by ReadCase; the unit is - when the file gave
    /// none.
    /// </summary>
    public class Constant
    {
        public Constant()
        {


        }
        public Constant(double value, string unit)
        {
            this.Value = value;
            this.Unit = unit;
        }
        public double Value { get; set; }
        public string Unit { get; set; }
    }
}
