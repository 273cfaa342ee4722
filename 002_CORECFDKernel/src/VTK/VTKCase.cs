/*
 * Loads a multiblock VTK case in three steps that must run in order. ReadCase parses the case XML
 * into BlockDataSet entries. ReadGeometry hands the case to VTKGeometry, which reads each block
 * file from CaseFolder into parts. ReadVariables walks those parts and merges their named arrays
 * into four variable lists, split by kind (scalar or vector) and by location (cell or point). Each
 * variable keeps one data list per part number and a Min/Max range covering all parts; ResetMinMax
 * replaces that range with a fixed one for some known criterion names. Each step returns a bool
 * and an out message.
 */
using CORE.Library.Geometries;
using Kitware.VTK;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace CORE.CFD.Kernel.VTK
{
    /// <summary>
    /// Holds the state shared by the three reading steps. Reset replaces the lists with new ones
    /// rather than clearing them, and ReadCase does the same for BlockData, so a list reference
    /// taken earlier keeps its old contents.
    /// </summary>
    [Serializable]
    public class VTKCase
    {

        #region properties
        /// <summary>
        /// Path of the case XML loaded by ReadCase. The block file names inside it are resolved
        /// against CaseFolder, not against this path.
        /// </summary>
        private string caseFile;
        public string CaseFile
        {
            get { return caseFile; }
            set { caseFile = value; }
        }

        /// <summary>
        /// Joined with each BlockDataSet.File by Path.Combine in VTKGeometry. If a File is an
        /// absolute path, this folder plays no part for that block.
        /// </summary>
        private string caseFolder;
        public string CaseFolder
        {
            get { return caseFolder; }
            set { caseFolder = value; }
        }

        /// <summary>
        /// Filled by ReadCase in document order; VTKGeometry reads one part for each entry.
        /// </summary>
        private List<BlockDataSet> blockDataSets = new List<BlockDataSet>();
        public List<BlockDataSet> BlockData
        {
            get { return blockDataSets; }
            set { blockDataSets = value; }
        }

        //Case validity for first check within Note
        private bool isValid;
        /// <summary>
        /// Set to true only by the two-argument constructor, which does not check that the file
        /// exists. Reset sets it back to false, and none of the Read methods change it.
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
        }

        /// <summary>
        /// Cleared by Reset; none of the reading methods in this class set it.
        /// </summary>
        private string format;
        public string Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// All variables of this entire case, regardless of type (scalar, vector) or location (point/cell)
        /// </summary>
        public List<Variable> Variables
        {
            // Builds a new list on every call, ordered vector per element, scalar per element,
            // vector per node, scalar per node. Adding to or removing from the result leaves the
            // case unchanged, but the Variable objects in it are the case's own.
            get
            {
                List<Variable> vars = new List<Variable>();
                vars.AddRange(vectorPerElement);
                vars.AddRange(scalarPerElement);
                vars.AddRange(vectorPerNode);
                vars.AddRange(scalarPerNode);
                return vars;
            }
        }

        private VTKGeometry geo;
        public VTKGeometry Geometry
        {
            get { return geo; }
            set { geo = value; }
        }
        #region Variables

        /// <summary>
        /// The four lists below are filled by ReadVariables, each holding VTKVariable objects whose
        /// Type string matches the list. ReadVariables casts found entries back to VTKVariable, so
        /// an entry of any other Variable type put in through a setter makes that cast throw.
        /// </summary>
        private List<Variable> vectorPerElement = new List<Variable>();
        public List<Variable> VectorPerElement
        {
            get { return vectorPerElement; }
            set { vectorPerElement = value; }
        }
        private List<Variable> scalarPerElement = new List<Variable>();
        public List<Variable> ScalarPerElement
        {
            get { return scalarPerElement; }
            set { scalarPerElement = value; }
        }

        private List<Variable> scalarPerNode = new List<Variable>();
        public List<Variable> ScalarPerNode
        {
            get { return scalarPerNode; }
            set { scalarPerNode = value; }
        }
        private List<Variable> vectorPerNode = new List<Variable>();
        public List<Variable> VectorPerNode
        {
            get { return vectorPerNode; }
            set { vectorPerNode = value; }
        }
        #endregion
        #endregion

        #region constructors
        /// <summary>
        /// Leaves the case with no paths and invalid. CaseFile and CaseFolder must be set before
        /// ReadCase and ReadGeometry can succeed.
        /// </summary>
        public VTKCase()
        {
            this.Reset();
            this.isValid = false;
        }

        public VTKCase(string CaseFile, string CaseFolder)
        {
            // Reset runs first because it nulls both paths and clears IsValid; assigning the
            // arguments afterwards is what keeps them.
            this.Reset();
            this.caseFile = CaseFile;
            this.caseFolder = CaseFolder;
            this.isValid = true;
        }
        #endregion

        /// <summary>
        /// Replaces every list with a new empty one and clears the paths, Format and IsValid.
        /// Geometry is left as it is, so a later ReadVariables without a new ReadGeometry still
        /// walks the old parts.
        /// </summary>
        public void Reset()
        {
            this.blockDataSets = new List<BlockDataSet>();
            this.vectorPerElement = new List<Variable>();
            this.scalarPerElement = new List<Variable>();
            this.scalarPerNode = new List<Variable>();
            this.vectorPerNode = new List<Variable>();
            this.caseFile = null;
            this.caseFolder = null;
            this.format = null;
            this.isValid = false;
        }

        /// <summary>
        /// Loads CaseFile as XML and rebuilds BlockData from its Block elements. If the load fails,
        /// it returns false with the exception text and leaves BlockData untouched. A file with no
        /// matching blocks still returns true, with an empty list.
        /// </summary>
        public bool ReadCase(out string message)
        {
            bool noErrors = true;
            message = "";
            VTKCase c = this;
            XmlDocument xml_doc = new XmlDocument();
            try
            {
                xml_doc.Load(c.CaseFile);
            }
            catch (Exception e)
            {
                message = e.Message;
                noErrors = false;
                return noErrors;
            }
            // Every Block that holds a DataSet under any vtkMultiBlockDataSet is collected, nested
            // ones included, in document order.
            XmlNodeList xn = xml_doc.DocumentElement.SelectNodes("descendant::vtkMultiBlockDataSet");
            // Blocks go into a fresh list that is assigned only at the end, so an exception from a
            // missing attribute leaves the previous BlockData in place.
            var blocks = new List<BlockDataSet>();

            foreach (var node in xn)
            {
                // The predicate keeps only Block elements that have a direct DataSet child, which
                // skips blocks that only group other blocks.
                foreach (XmlNode block in ((XmlNode)node).SelectNodes("descendant::Block[DataSet]"))
                {
                    // A missing or unparsable index attribute leaves the index at 0, while a
                    // missing name or file throws because the attributes are read without null
                    // checks.
                    int index = 0;
                    int.TryParse(block.Attributes["index"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out index);
                    string name = block.Attributes["name"].Value;
                    // Only the first DataSet below the block in document order supplies the file.
                    string file = block.SelectSingleNode("descendant::DataSet").Attributes["file"].Value;
                    BlockDataSet blockData = new BlockDataSet(index, name, file);
                    blocks.Add(blockData);
                }
            }
            this.blockDataSets = blocks;
            return noErrors;
        }

        /// <summary>
        /// Returns false when the geometry reported an error in the message.
        /// </summary>
        public bool ReadGeometry(out string message)
        {
            // VTKGeometry reads every block file in its constructor and reports failure only
            // through the message, so an empty message is the success test. Geometry is replaced
            // even on failure, and it keeps the parts read before the failing block.
            bool noErrors = false;
            message = "";
            this.geo = new VTKGeometry(this, out message);
            if (this.geo != null && string.IsNullOrEmpty(message))
                noErrors = true;
            return noErrors;
        }

        /// <summary>
        /// Requires Geometry from ReadGeometry; without it, the loop over its parts throws. Returns
        /// true once any part has at least one array, and false when there are no parts or no
        /// arrays. The lists are never cleared here, so calling it again over the same parts finds
        /// each variable already present, and the Add for an existing part number throws.
        /// </summary>
        public bool ReadVariables(out string message)
        {
            bool noErrors = false;
            message = "";

            List<double> values = new List<double>();
            List<double[]> vectors = new List<double[]>();
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            VTKVariable var = null;
            string type = "";
            int index;
            // Parts are merged by variable name and kind. The first part that carries a name
            // creates the VTKVariable, and later parts add their own list under their PartNumber
            // to that same object.
            foreach (VTKPart part in geo.GeometryParts)
            {

                //scalar cell data case
                foreach (var s in part.CellDataScalars)
                {
                    // Min and max restart for each new variable; a variable already met in an
                    // earlier part starts from its stored range below.
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    string a = s.Key;
                    values = s.Value;

                    type = "scalar per element";
                    // FindIndex returns -1 for a name not yet seen, which selects the create
                    // branch here and the Add branch further down.
                    index = scalarPerElement.FindIndex(x => x.Name == a && x.Type == type);
                    if (index != -1)
                    {
                        var = (VTKVariable)scalarPerElement[index];
                        // Example: part 1 holds [2, 5] and part 2 holds [1, 3] under one name.
                        // After part 1 the variable stores Min 2 and Max 5; part 2 starts from
                        // those values and ends with Min 1 and Max 5.
                        minValue = var.Min;
                        maxValue = var.Max;
                    }
                    else
                    {
                        var = new VTKVariable(a, type);
                    }
                    // Two parts with the same PartNumber and the same array name make this Add
                    // throw ArgumentException.
                    var.Scalar.Add(part.PartNumber, values);

                    foreach (var v in values)
                    {
                        if (v < minValue)
                            minValue = v;
                        if (v > maxValue)
                            maxValue = v;
                    }
                    // The stored range covers every part read so far.
                    var.Min = minValue;
                    var.Max = maxValue;
                    if (index == -1)
                    {
                        // ResetMinMax runs after every part, so a fixed range for a known
                        // criterion name overrides the computed one each time, and the next part
                        // starts merging from that fixed range.
                        scalarPerElement.Add(ResetMinMax(var));
                    }
                    else
                    {
                        scalarPerElement[index] = ResetMinMax(var);
                    }
                    noErrors = true;
                }

                //vector cell data case
                foreach (var s in part.CellDataVectors)
                {
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    string a = s.Key;
                    vectors = s.Value;

                    type = "vector per element";
                    // Vector cell data follows the same merge as scalars, but the range is taken
                    // over vector lengths.
                    index = vectorPerElement.FindIndex(x => x.Name == a && x.Type == type);
                    if (index != -1)
                    {
                        var = (VTKVariable)vectorPerElement[index];
                        minValue = var.Min;
                        maxValue = var.Max;
                    }
                    else
                    {
                        var = new VTKVariable(a, type);
                    }
                    var.Vector.Add(part.PartNumber, vectors);

                    foreach (var v in vectors)
                    {
                        double val1 = 0;
                        foreach (double _v in v)
                        {
                            val1 += _v * _v;
                        }
                        // The range uses the Euclidean length over all components, so (3, 4, 0)
                        // counts as 5 and the direction of a vector does not affect Min or Max.
                        val1 = Math.Sqrt(val1);
                        if (val1 < minValue)
                            minValue = val1;
                        if (val1 > maxValue)
                            maxValue = val1;
                    }
                    var.Min = minValue;
                    var.Max = maxValue;
                    if (index == -1)
                    {
                        vectorPerElement.Add(ResetMinMax(var));
                    }
                    else
                    {
                        vectorPerElement[index] = ResetMinMax(var);
                    }
                    noErrors = true;
                }
                //point data scalar case
                foreach (var s in part.PointDataScalars)
                {
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    string a = s.Key;
                    values = s.Value;

                    type = "scalar per node";
                    // Point data goes into the per-node lists, so an array name found in both cell
                    // and point data becomes two separate variables.
                    index = scalarPerNode.FindIndex(x => x.Name == a && x.Type == type);
                    if (index != -1)
                    {
                        var = (VTKVariable)scalarPerNode[index];
                        minValue = var.Min;
                        maxValue = var.Max;
                    }
                    else
                    {
                        var = new VTKVariable(a, type);
                    }
                    var.Scalar.Add(part.PartNumber, values);

                    foreach (var v in values)
                    {
                        if (v < minValue)
                            minValue = v;
                        if (v > maxValue)
                            maxValue = v;
                    }
                    var.Min = minValue;
                    var.Max = maxValue;
                    if (index == -1)
                    {
                        scalarPerNode.Add(ResetMinMax(var));
                    }
                    else
                    {
                        scalarPerNode[index] = ResetMinMax(var);
                    }
                    noErrors = true;
                }

                //point data vector case
                foreach (var s in part.PointDataVectors)
                {
                    minValue = double.MaxValue;
                    maxValue = double.MinValue;
                    string a = s.Key;
                    vectors = s.Value;

                    type = "vector per node";
                    // Same merge as vector cell data, stored in the per-node vector list.
                    index = vectorPerNode.FindIndex(x => x.Name == a && x.Type == type);
                    if (index != -1)
                    {
                        var = (VTKVariable)vectorPerNode[index];
                        minValue = var.Min;
                        maxValue = var.Max;
                    }
                    else
                    {
                        var = new VTKVariable(a, type);
                    }
                    var.Vector.Add(part.PartNumber, vectors);

                    foreach (var v in vectors)
                    {
                        double val1 = 0;
                        foreach (double _v in v)
                        {
                            val1 += _v * _v;
                        }
                        val1 = Math.Sqrt(val1);
                        if (val1 < minValue)
                            minValue = val1;
                        if (val1 > maxValue)
                            maxValue = val1;
                    }
                    var.Min = minValue;
                    var.Max = maxValue;
                    if (index == -1)
                    {
                        vectorPerNode.Add(ResetMinMax(var));
                    }
                    else
                    {
                        vectorPerNode[index] = ResetMinMax(var);
                    }
                    noErrors = true;
                }
            }
            return noErrors;
        }

        /// <summary>
        /// Sets a fixed Min and Max when the name contains one of the listed substrings. The match
        /// is ordinal and case-sensitive, and the first matching branch wins; for example, a name
        /// containing LAWSON_LDDC_comfort gets 0 to 5. Other names keep their computed range.
        /// Returns the same object it was given.
        /// </summary>
        private VTKVariable ResetMinMax(VTKVariable variable)
        {
            if (variable.Name.Contains("LAWSON_LDDC_comfort"))
            {
                variable.Min = 0;
                variable.Max = 5;
            }
            else if (variable.Name.Contains("LAWSON_2001_criterion"))
            {
                variable.Min = 0;
                variable.Max = 6;
            }
            else if (variable.Name.Contains("Lawson_criterion"))
            {
                variable.Min = 0;
                variable.Max = 4;
            }
            else if (variable.Name.Contains("LAWSON_LDDC_criterion"))
            {
                variable.Min = 0;
                variable.Max = 5;
            }
            else if (variable.Name.Contains("Lawson_LDDC_Distress_Criteria") || variable.Name.Contains("LAWSON_LDDC_Distress_Criteria"))
            {
                variable.Min = 0;
                variable.Max = 2;
            }
            else if (variable.Name.Contains("London_LDDC"))
            {
                variable.Min = 0;
                variable.Max = 5;
            }
            else if (variable.Name.Contains("Davenport_criterion"))
            {
                variable.Min = 0;
                variable.Max = 5;
            }
            else if (variable.Name.Contains("NEN8100_COMFORT_criterion"))
            {
                variable.Min = 0;
                variable.Max = 4;
            }
            else if (variable.Name.Contains("NEN8100_DANGER_criterion"))
            {
                variable.Min = 0;
                variable.Max = 2;
            }
            return variable;
        }

    }


    /// <summary>
    /// Class for storing general info on block data sets within a Multiblock vtk file
    /// </summary>
    [Serializable]
    public class BlockDataSet
    {
        /// <summary>
        /// Index comes from the block's index attribute and becomes the part number in VTKGeometry.
        /// File is joined with CaseFolder, and Name becomes the part description.
        /// </summary>
        public int Index { get; set; }
        public string File { get; set; }
        public string Name { get; set; }

        public BlockDataSet()
        {
        }

        public BlockDataSet(int index, string name, string file)
        {
            Index = index;
            Name = name;
            File = file;
        }
    }
}
