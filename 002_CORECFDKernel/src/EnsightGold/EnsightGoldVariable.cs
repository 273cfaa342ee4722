/*
 * Loads the values of an EnSight Gold binary variable, from one file or from one file per time
 * step, into nested dictionaries keyed by part number, element type and time step.
 * ReadVariableFile first expands the variable's file name into a list of paths using the case's
 * time sets. It then walks each file as a series of 80-character records: a description, then for
 * each part a part keyword and number, followed by either a coordinates block (per-node variables)
 * or one block per element type (per-element variables). Value counts come from the matching part
 * in the case geometry, so that geometry has to be read first. Values gather in local lists that
 * SaveValues moves into the Scalar or VectorX/Y/Z dictionaries whenever a new block starts and at
 * end of file, while Min and Max track the value range, using magnitude for vectors.
 */
using CORE.Library.Geometries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CORE.CFD.Kernel.EnsightGold
{
    /// <summary>
    /// Holds the decoded values of one variable; being serializable, the four value dictionaries
    /// are part of the serialized state.
    /// </summary>
    [Serializable]
    public class EnsightGoldVariable : Variable
    {
        #region Variable Declarations
        /// <summary>
        /// Maps part number to element type to time step to values in file order. Per-node values
        /// sit under the element type "coordinates". The time key is the file number of the step,
        /// or 0 for a single unnumbered file.
        /// </summary>
        private Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> scalar = new Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>>();
        /// <summary>
        /// Holds the X components of vector variables, in the same shape as scalar. Index i in the
        /// X, Y and Z lists for the same keys forms one vector.
        /// </summary>
        private Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> vectorX = new Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>>();
        private Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> vectorY = new Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>>();
        private Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> vectorZ = new Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>>();
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the scalar.
        /// </summary>
        /// <value>
        /// The 4 dimensional scalar list organized by part, element type and time step.
        /// </value>
        public Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> Scalar { get { return this.scalar; } }
        /// <summary>
        /// Gets the vector x.
        /// </summary>
        /// <value>
        /// The 4 dimensional vector x list organized by part, element type and time step.
        /// </value>
        public Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> VectorX { get { return this.vectorX; } }
        /// <summary>
        /// Gets the vector y.
        /// </summary>
        /// <value>
        /// The 4 dimensional vector y list organized by part, element type and time step.
        /// </value>
        public Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> VectorY { get { return this.vectorY; } }
        /// <summary>
        /// Gets the vector z.
        /// </summary>
        /// <value>
        /// The 4 dimensional vector z list organized by part, element type and time step.
        /// </value>
        public Dictionary<int, Dictionary<string, Dictionary<int, List<float>>>> VectorZ { get { return this.vectorZ; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EnsightGoldVariable"/> class.
        /// </summary>
        public EnsightGoldVariable()
        {

        }
        /// <summary>
        /// Initializes a new instance of the <see cref="EnsightGoldVariable"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="units">The units.</param>
        /// <param name="file">The file.</param>
        public EnsightGoldVariable(string name, string type, string units, string file)
        {
            // The file name is kept relative and is joined to the case folder only when read. A
            // run of '*' in it marks where the step number goes.
            this.FileName = file;
            this.Name = name;
            this.Type = type;
            this.Units = units;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="EnsightGoldVariable"/> class.
        /// </summary>
        /// <param name="name">A string containing the name of the variable.</param>
        /// <param name="type">A string containing the type of the variable.</param>
        /// <param name="units">A string containing the units of the variable.</param>
        /// <param name="file">A string containing the path of the variable file.</param>
        /// <param name="timeSet">A number referring to the bound time set.</param>
        public EnsightGoldVariable(string name, string type, string units, string file, int timeSet) : this (name, type, units, file)
        {
            // ReadVariableFile reads the steps of this time set only.
            this.TimeSet = timeSet;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Reads the variable file.
        /// </summary>
        /// <param name="Case">The case.</param>
        /// <param name="message">The message.</param>
        /// <returns>
        /// Returns a value indicating the read value is successfull.
        /// </returns>
        public bool ReadVariableFile(EnsightGoldCase Case, out string message)
        {
            // Stays empty on success. On failure it holds only the most recent error, because
            // later failures overwrite it.
            message = "";
            // Becomes false on any failure but never stops the remaining files; the caller learns
            // only that at least one file failed.
            bool readValue = true;
            string path = Path.Combine(Case.CaseFolder, this.FileName);
            string currentPath = path;
            string replacePattern = "";
            // Becomes a .NET standard numeric format such as "D4", which zero-pads the step number
            // to the placeholder width.
            string numberPattern = "D";
            // The number of time sets to scan, not the number of files. It stays 1 without time
            // sets so the fallback branch below still runs once.
            int nrFiles = 1;
            //in the case without a binding time set BEWARE because it is not tested
            List<string> paths = new List<string>();
            int currentTime = 0;
            List<int> timesteps = new List<int>();
            if (Case.TimeSets.Count > 0)
            {
                nrFiles = Case.TimeSets.Count;
                // Counts every '*' in the whole path, folder included. That count sets both the
                // text to replace and the padding width.
                int patternLength = path.Count(s => s == '*');
                char[] pattern = new char[patternLength];
                for (int i = 0; i < patternLength; i++)
                {
                    pattern[i] = '*';
                }
                replacePattern = new string(pattern);
                numberPattern += patternLength.ToString();
            }
            // Only the variable's own time set gives files; a variable line without a time set takes
            // the first set.
            for (int i = 0; i < nrFiles; i++)
            {
                string incremental = "";
                // The replacePattern test comes first, so with no time sets (replacePattern empty)
                // the short-circuit keeps Case.TimeSets[i] from being indexed on an empty list.
                // Paths also stay empty when no set's Number matches TimeSet, which leads to the
                // fallback below.
                if (replacePattern.Length > 0 && (Case.TimeSets[i].Number == this.TimeSet || (this.TimeSet == -1 && i == 0)))
                {
                    TimeSet ts = Case.TimeSets[i];
                    int step = ts.StartNumber;
                    // NrSteps of 0 is clamped so MaxTime is never negative.
                    MaxTime = Math.Max(0, ts.NrSteps - 1);
                    // Selects the last step as the current one after loading.
                    CurrentTime = MaxTime;
                    for (int j = 0; j < ts.NrSteps; j++)
                    {
                        // Example: with "pres.****", numberPattern "D4" and step 5, incremental is
                        // "0005" and the path becomes "pres.0005".
                        incremental = step.ToString(numberPattern);
                        currentPath = path.Replace(replacePattern, incremental);
                        paths.Add(currentPath);
                        // The time key is the file number, not the step index. StartNumber 10,
                        // FileIncrement 5 and NrSteps 3 give keys 10, 15 and 20, while MaxTime is
                        // 2.
                        timesteps.Add(step);
                        step += ts.FileIncrement;
                    }
                }
                // Without time sets, without a '*' placeholder in the file name, or when the set
                // has no steps, the path is read once, after the last set, as a single file under
                // time step 0.
                if (paths.Count == 0 && i == nrFiles - 1)
                {
                    paths.Add(path);
                    timesteps.Add(0);
                }
            }
            // Each file is read inside its own try. A failing file marks the result false, and the
            // next file is still attempted.
            for (int filecounter = 0; filecounter < paths.Count; filecounter++)
            {
                currentPath = paths[filecounter];
                currentTime = timesteps[filecounter];

                try
                {
                    using (FileStream fs = File.OpenRead(currentPath))
                    {
                        BinaryReader binaryReader = new BinaryReader(fs);
                        // EnSight Gold binary strings are fixed 80-character records.
                        int size = 80;
                        int index = 0;
                        char[] cString = new char[size];
                        bool fileInterpreted = true;
                        // Counts only the 80-character records read at the top of the loop, not
                        // the part number, inner keyword or float reads. Record 0 is the
                        // description and record 1 is the first part keyword.
                        int fileline = 0;

                        int partId = 0;
                        int pointCount = 0;
                        // Reset for every file, so the range left afterwards is that of the last
                        // file opened. If no value is read, Min and Max stay at these extremes.
                        Min = double.MaxValue;
                        Max = double.MinValue;

                        //xyz values if applicable
                        float xVal, yVal, zVal;
                        double vectorLength;

                        List<float> scalars = new List<float>();
                        List<float> xVals = new List<float>();
                        List<float> yVals = new List<float>();
                        List<float> zVals = new List<float>();
                        int nrElements = 0;

                        string elementType = "";
                        EnsightGoldPart currentPart = null;
                        // Ends at end of stream or as soon as a record cannot be interpreted.
                        // Values already saved stay in the dictionaries.
                        while (fileInterpreted && binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
                        {
                            binaryReader.Read(cString, index, size);

                            // Only null characters are stripped. The keyword tests below therefore
                            // match only records padded with nulls.
                            string newstring = new string(cString).Replace("\0", string.Empty);
                            if (fileline == 0)
                            {
                                // Overwritten by each file, so the description of the last file
                                // read remains.
                                Description = newstring;
                            }
                            if (fileline >= 1 && newstring.Equals("part"))
                            {
                                // Flushes the previous part's collected values before partId is
                                // overwritten. The fresh lists keep the stored lists from being
                                // changed afterwards.
                                SaveValues(partId, elementType, currentTime, scalars, xVals, yVals, zVals);
                                scalars = new List<float>();
                                xVals = new List<float>();
                                yVals = new List<float>();
                                zVals = new List<float>();

                                // The part number follows the part keyword as a 32-bit integer.
                                partId = binaryReader.ReadInt32();
                                currentPart = (EnsightGoldPart)Case.Geometry.GeometryParts.Find(x => x.PartNumber == partId);
                                // Stops this file only. The lists were just emptied, so the final
                                // SaveValues stores nothing for the unknown part.
                                if (currentPart == null)
                                {
                                    message = string.Format("Can't find the appropriate part with nr: {0}", partId);
                                    readValue = false;
                                    fileInterpreted = false;
                                    continue;
                                }
                                if (Type.Contains("per node"))
                                {
                                    SaveValues(partId, elementType, currentTime, scalars, xVals, yVals, zVals);
                                    scalars = new List<float>();
                                    xVals = new List<float>();
                                    yVals = new List<float>();
                                    zVals = new List<float>();

                                    // The file does not store the count, so the node count of the
                                    // geometry part sets how many floats are read.
                                    pointCount = currentPart.NodeCount;
                                    binaryReader.Read(cString, index, size);
                                    newstring = new string(cString).Replace("\0", string.Empty);
                                    // A per-node part must continue with a "coordinates" record.
                                    // Anything else ends interpretation of this file.
                                    if (!newstring.Equals("coordinates"))
                                    {
                                        fileInterpreted = false;
                                        continue;
                                    }
                                    // Per-node values are stored under the key "coordinates".
                                    elementType = newstring;
                                    if (Type.Equals("scalar per node"))
                                    {
                                        // Reads one float per node, widening Max and Min as it
                                        // goes.
                                        float[] tempVals = new float[pointCount];
                                        for (int i = 0; i < pointCount; i++)
                                        {
                                            float s = binaryReader.ReadSingle();
                                            tempVals[i] = s;
                                            if (s > Max)
                                            {
                                                Max = s;
                                            }
                                            if (s < Min)
                                            {
                                                Min = s;
                                            }
                                        }
                                        scalars = tempVals.ToList();
                                    }
                                    else if (Type.Equals("vector per node"))
                                    {
                                        // Components are stored in blocks: all X values, then all
                                        // Y, then all Z, each with one entry per node.
                                        float[] tempXVals = new float[pointCount];
                                        float[] tempYVals = new float[pointCount];
                                        float[] tempZVals = new float[pointCount];

                                        for (int i = 0; i < pointCount; i++)
                                        {
                                            xVal = binaryReader.ReadSingle();
                                            tempXVals[i] = xVal;
                                        }
                                        xVals = tempXVals.ToList();
                                        for (int i = 0; i < pointCount; i++)
                                        {
                                            yVal = binaryReader.ReadSingle();
                                            tempYVals[i] = yVal;

                                        }
                                        yVals = tempYVals.ToList();
                                        for (int i = 0; i < pointCount; i++)
                                        {
                                            zVal = binaryReader.ReadSingle();
                                            tempZVals[i] = zVal;
                                        }
                                        zVals = tempZVals.ToList();
                                        for (int i = 0; i < pointCount; i++)
                                        {
                                            // The range is tracked on vector length, not on
                                            // components: (3, 4, 0) counts as 5.
                                            vectorLength = new Vector(tempXVals[i], tempYVals[i], tempZVals[i]).Magnitude;
                                            if (Max < vectorLength)
                                            {
                                                Max = vectorLength;
                                            }
                                            if (Min > vectorLength)
                                            {
                                                Min = vectorLength;
                                            }
                                        }
                                    }
                                }
                            }
                            // For per-element variables, every record after a part header that is
                            // not "part" names an element type. fileline >= 2 keeps the
                            // description from being taken as one.
                            if (fileline >= 2 && !newstring.Equals("part") && Type.Contains("per element"))
                            {
                                // Flushes the previous element type's block before elementType
                                // changes.
                                SaveValues(partId, elementType, currentTime, scalars, xVals, yVals, zVals);
                                scalars = new List<float>();
                                xVals = new List<float>();
                                yVals = new List<float>();
                                zVals = new List<float>();

                                elementType = newstring;
                                // A record starting with "block" ends interpretation of this file.
                                // Values collected before it were saved just above.
                                if (elementType.StartsWith("block"))
                                {
                                    fileInterpreted = false;
                                    continue;
                                }
                                // The element count comes from the geometry part. An element type
                                // the part does not list throws KeyNotFoundException, and a
                                // missing earlier part record leaves currentPart null; the catch
                                // below reports either case as a failed read.
                                nrElements = currentPart.ElementCount[elementType];
                                if (Type.Equals("scalar per element"))
                                {

                                    float[] tempVals = new float[nrElements];
                                    for (int i = 0; i < nrElements; i++)
                                    {
                                        float s = binaryReader.ReadSingle();
                                        tempVals[i] = s;
                                        if (s > Max)
                                        {
                                            Max = s;
                                        }
                                        if (s < Min)
                                        {
                                            Min = s;
                                        }
                                    }
                                    scalars = tempVals.ToList();
                                }
                                else if (Type.Equals("vector per element"))
                                {
                                    // The same blockwise X, Y, Z layout as for nodes, with one
                                    // entry per element of this type.
                                    float[] tempXVals = new float[nrElements];
                                    float[] tempYVals = new float[nrElements];
                                    float[] tempZVals = new float[nrElements];

                                    for (int i = 0; i < nrElements; i++)
                                    {
                                        xVal = binaryReader.ReadSingle();
                                        tempXVals[i] = xVal;
                                    }
                                    xVals = tempXVals.ToList();
                                    for (int i = 0; i < nrElements; i++)
                                    {
                                        yVal = binaryReader.ReadSingle();
                                        tempYVals[i] = yVal;
                                    }
                                    yVals = tempYVals.ToList();
                                    for (int i = 0; i < nrElements; i++)
                                    {
                                        zVal = binaryReader.ReadSingle();
                                        tempZVals[i] = zVal;
                                    }
                                    zVals = tempZVals.ToList();
                                    for (int i = 0; i < nrElements; i++)
                                    {
                                        // As for nodes, Min and Max follow the vector length of
                                        // each element.
                                        vectorLength = new Vector(tempXVals[i], tempYVals[i], tempZVals[i]).Magnitude;
                                        if (Max < vectorLength)
                                        {
                                            Max = vectorLength;
                                        }
                                        if (Min > vectorLength)
                                        {
                                            Min = vectorLength;
                                        }
                                    }
                                }
                            }
                            // Counted after both branches, so the record just read decides which
                            // branch handles the next one.
                            fileline++;
                        }
                        // Stores the last block of the file, which no later part or element record
                        // flushes.
                        SaveValues(partId, elementType, currentTime, scalars, xVals, yVals, zVals);
                    }
                }
                catch (Exception ex)
                {
                    // Any I/O, lookup or parse error in this file ends up here. Only the text of
                    // the latest one survives.
                    message = string.Format("Variable file could not be read: {0}", ex.Message);
                    readValue = false;
                }
            }
            return readValue;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Saves the values by the specified part identifier.
        /// </summary>
        /// <param name="partId">The part identifier.</param>
        /// <param name="elementType">Type of the element.</param>
        /// <param name="currentTime">The current time.</param>
        /// <param name="scalars">The scalars.</param>
        /// <param name="xVals">The x values.</param>
        /// <param name="yVals">The y values.</param>
        /// <param name="zVals">The z values.</param>
        private void SaveValues(int partId, string elementType, int currentTime, List<float> scalars, List<float> xVals, List<float> yVals, List<float> zVals)
        {
            // Empty lists store nothing, so the flushes on freshly emptied lists are harmless.
            // Lists are stored as given, not copied here, which is why the caller hands over new
            // lists after each call.
            if (scalars.Count > 0)
            {
                if (this.scalar.ContainsKey(partId))
                {
                    if (this.scalar[partId].ContainsKey(elementType))
                    {
                        // Dictionary.Add throws when this time key already exists for the part and
                        // element type. That happens when a part repeats within a file, or when
                        // ReadVariableFile runs again on the same instance, since the dictionaries
                        // are never cleared; the caller's catch reports it as a failed read.
                        this.scalar[partId][elementType].Add(currentTime, scalars);
                    }
                    else
                    {
                        Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                        tempValues.Add(currentTime, scalars);
                        this.scalar[partId].Add(elementType, tempValues);
                    }
                }
                else
                {
                    Dictionary<string, Dictionary<int, List<float>>> tempElementValues = new Dictionary<string, Dictionary<int, List<float>>>();
                    Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                    tempValues.Add(currentTime, scalars);
                    tempElementValues.Add(elementType, tempValues);
                    this.scalar.Add(partId, tempElementValues);
                }
            }
            // Y and Z are written under the X count test, so the three component dictionaries
            // always receive the same keys together.
            if (xVals.Count > 0)
            {
                if (this.vectorX.ContainsKey(partId))
                {
                    if (this.vectorX[partId].ContainsKey(elementType))
                    {
                        this.vectorX[partId][elementType].Add(currentTime, xVals);
                    }
                    else
                    {
                        Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                        tempValues.Add(currentTime, xVals);
                        this.vectorX[partId].Add(elementType, tempValues);
                    }
                }
                else
                {
                    Dictionary<string, Dictionary<int, List<float>>> tempElementValues = new Dictionary<string, Dictionary<int, List<float>>>();
                    Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                    tempValues.Add(currentTime, xVals);
                    tempElementValues.Add(elementType, tempValues);
                    this.vectorX.Add(partId, tempElementValues);
                }
                // Y uses the same part, element type and time keys as X, so the components line up
                // when looked up.
                if (this.vectorY.ContainsKey(partId))
                {
                    if (this.vectorY[partId].ContainsKey(elementType))
                    {
                        this.vectorY[partId][elementType].Add(currentTime, yVals);
                    }
                    else
                    {
                        Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                        tempValues.Add(currentTime, yVals);
                        this.vectorY[partId].Add(elementType, tempValues);
                    }
                }
                else
                {
                    Dictionary<string, Dictionary<int, List<float>>> tempElementValues = new Dictionary<string, Dictionary<int, List<float>>>();
                    Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                    tempValues.Add(currentTime, yVals);
                    tempElementValues.Add(elementType, tempValues);
                    this.vectorY.Add(partId, tempElementValues);
                }
                // Z completes the triple and follows the same key path as X and Y.
                if (this.vectorZ.ContainsKey(partId))
                {
                    if (this.vectorZ[partId].ContainsKey(elementType))
                    {
                        this.vectorZ[partId][elementType].Add(currentTime, zVals);
                    }
                    else
                    {
                        Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                        tempValues.Add(currentTime, zVals);
                        this.vectorZ[partId].Add(elementType, tempValues);
                    }
                }
                else
                {
                    Dictionary<string, Dictionary<int, List<float>>> tempElementValues = new Dictionary<string, Dictionary<int, List<float>>>();
                    Dictionary<int, List<float>> tempValues = new Dictionary<int, List<float>>();
                    tempValues.Add(currentTime, zVals);
                    tempElementValues.Add(elementType, tempValues);
                    this.vectorZ.Add(partId, tempElementValues);
                }
            }

        }
        #endregion
    }
    /// <summary>
    /// Class for defining a TimeSet
    /// </summary>
    public class TimeSet
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        public int Number { get; set; }
        /// <summary>
        /// Gets or sets the nr steps.
        /// </summary>
        /// <value>
        /// The nr steps.
        /// </value>
        public int NrSteps { get; set; }
        /// <summary>
        /// Gets or sets the start number.
        /// </summary>
        /// <value>
        /// The start number.
        /// </value>
        public int StartNumber { get; set; }
        /// <summary>
        /// Gets or sets the file increment.
        /// </summary>
        /// <value>
        /// The file increment.
        /// </value>
        public int FileIncrement { get; set; }
        /// <summary>
        /// Gets or sets the time values.
        /// </summary>
        /// <value>
        /// The time values.
        /// </value>
        public List<double> TimeValues { get; set; }
        #endregion
    }
    #region Enums
    /// <summary>
    /// Class containing enums regarding the variable
    /// </summary>
    public class Enums
    {
        #region Public Enums
        /// <summary>
        /// The value of each member is the number in its name, which for EnSight Gold element types
        /// is the node count per element.
        /// </summary>
        [System.ComponentModel.Description("Element Types")]
        public enum ElementType
        {
            /// <summary>
            /// Several members share a value, such as bar3 and tria3 (3) or quad8 and hexa8 (8).
            /// Converting a number back to a name therefore cannot tell them apart.
            /// </summary>
            point = 1,
            bar2 = 2,
            bar3 = 3,
            tria3 = 3,
            tria6 = 6,
            quad4 = 4,
            quad8 = 8,
            tetra4 = 4,
            tetra10 = 10,
            pyramid5 = 5,
            pyramid13 = 13,
            penta6 = 6,
            penta15 = 15,
            hexa8 = 8,
            hexa20 = 20,
            /// <summary>
            /// nsided and nfaced have no fixed node count, so both use -1.
            /// </summary>
            nsided = -1,
            nfaced = -1
        }
        #endregion
    }
    #endregion
}
