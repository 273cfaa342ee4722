/*
 * Reads a binary EnSight Gold geometry file, named by a case's CaseFolder and GeometryModel, into
 * parts. Each part holds node coordinates, optional node ids and the connectivity for each element
 * type. The constructor does the whole read and passes back a message. The file is read as a
 * series of 80-character text records, each followed where needed by 32-bit integers and floats. A
 * counter walks the header records; then each part record starts a new EnsightGoldPart, and each
 * element type record fills one block of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel.EnsightGold
{
    [Serializable]
    public class EnsightGoldGeometry : UIGeometry
    {

        /// <summary>
        /// Bounding box from the extents record; both keep their default when the file has no
        /// extents.
        /// </summary>
        private Vertex min;
        private Vertex max;
        
        public Vertex Min
        {
            get { return min; }
            set { min = value; }
        }
        public Vertex Max
        {
            get { return max; }
            set { max = value; }
        }

        /// <summary>
        /// Parses during construction; a failed read still returns an object and reports only
        /// through message.
        /// </summary>
        public EnsightGoldGeometry(EnsightGoldCase Case, out string message)
        {
            
            message = "";
            ReadGeometry(Case, out message);
        }

        /// <summary>
        /// Any exception is caught and turned into message with false. This includes one from
        /// EnsureCountFits, an unknown element type name, or a file that ends in the middle of a
        /// value.
        /// </summary>
        public bool ReadGeometry(EnsightGoldCase Case, out string message)
        {
            bool successful = true;
            message = "";
            string filePath = Path.Combine(Case.CaseFolder, Case.GeometryModel);

            try
            {
                using (FileStream fs = File.OpenRead(filePath))
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    // empty line lineLength
                    int lineLength = 80;
                    int startIndex = 0;
                    // Holds one text record: reader.Read fills up to 80 characters, which for
                    // single-byte text is one 80-byte record, and null characters are removed
                    // afterwards. Trailing spaces are kept, so keywords compared with Equals must
                    // be null-padded.
                    char[] buffer = new char[lineLength];

                    // reading out geometry into dictionary

                    bool read = true;
                    // Record counter: 0 to 4 are the header, 5 is the optional extents record, 6
                    // expects the first part, and 7 and up are element blocks or further parts.
                    int count = 0;
                    // first Line is the description line: "description line"
                    string nodeIDs = "off";
                    // The id modes from records 3 and 4; id arrays are read only when the mode is
                    // given or ignore.
                    string elementIDs = "off";
                    float[] xyzMinMax = new float[6];
                    int partNumber = 0;
                    int nn = 0;
                    float[] xrd;
                    float[] yrd;
                    float[] zrd;
                    int[] nids;
                    int n = 0;
                    int nodesPerElement = 1;
                    string line = "";
                    int[] elementIDArr;
                    int[] combIDArr;
                    // The part being filled; it is added to GeometryParts when the next part
                    // record starts, or after the loop.
                    EnsightGoldPart part = new EnsightGoldPart();

                    // Records 0 to 4 are the header: the binary marker, two description lines, the
                    // node id mode and the element id mode. Reading stops, and the read fails, if
                    // record 0 or record 1 does not match the expected text.
                    while (read && reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        // read 80 char, by setting startIndex = 0 and lineLength=80
                        reader.Read(buffer, startIndex, lineLength);
                        line = new string(buffer).Replace("\0", string.Empty);

                        // Record 0 must be exactly C Binary, and record 1 must contain a fixed
                        // marker text.
                        if (count == 0 && !line.Equals("C Binary"))
                        {
                            message = string.Format("Geometry file is not C Binary: {0}", line);
                            successful = false;
                            read = false;
                        }
                        if (count == 1 && !line.Contains("Pacefish"))
                        {
                            message = string.Format("Geometry file is not a Pacefish geometry: {0}", line);
                            successful = false;
                            read = false;
                        }
                        else if (count == 1)
                        {
                            this.Description.Add(line);
                        }
                        if (count == 2 && !line.Contains("description line 2"))
                        {
                            this.Description.Add(line);
                        }
                        if (count == 3)
                        {
                            // The mode is the last space-separated word of the record, e.g. node
                            // id given gives given.
                            string[] lineParts = line.Split(' ');
                            nodeIDs = lineParts[lineParts.Length - 1];
                        }
                        if (count == 4)
                        {
                            string[] lineParts = line.Split(' ');
                            elementIDs = lineParts[lineParts.Length - 1];
                        }
                        if (count == 5 && line.Equals("extents"))
                        {
                            // Six floats in the order xmin, xmax, ymin, ymax, zmin, zmax; Min
                            // takes elements 0, 2 and 4, Max takes 1, 3 and 5.
                            for (int j = 0; j < 6; j++)
                            {
                                xyzMinMax[j] = reader.ReadSingle();
                            }
                            min = new Vertex(xyzMinMax[0], xyzMinMax[2], xyzMinMax[4]);
                            max = new Vertex(xyzMinMax[1], xyzMinMax[3], xyzMinMax[5]);
                        }
                        else if (count == 5 && line.Equals("part"))
                        {
                            // Without extents the first part record arrives at 5; moving the
                            // counter to 6 lets the part branch below handle this same record.
                            count++;
                        }
                        if (count >= 6 && line.Equals("part"))
                        {
                            // A previous part with no element blocks, such as the initial empty
                            // one, is dropped instead of added.
                            if (part.Elements.Count > 0)
                            {
                                this.GeometryParts.Add(part);
                            }
                            part = new EnsightGoldPart();
                            // A part record is followed by an int part number, an 80-character
                            // description and a coordinates record; anything else in place of
                            // coordinates ends the read.
                            partNumber = reader.ReadInt32();
                            part.PartNumber = partNumber;
                            reader.Read(buffer, startIndex, lineLength);
                            line = new string(buffer).Replace("\0", string.Empty);
                            part.Description = line;
                            reader.Read(buffer, startIndex, lineLength);
                            line = new string(buffer).Replace("\0", string.Empty);
                            if (!line.Equals("coordinates"))
                            {
                                read = false;
                                continue;
                            }
                            nn = reader.ReadInt32();
                            // Each node takes three floats, plus one int when ids are present. So
                            // 1000 nodes with given ids need at least 16000 bytes left.
                            EnsureCountFits(reader, nn, 3L * sizeof(float) + ((nodeIDs.Equals("given") || nodeIDs.Equals("ignore")) ? sizeof(int) : 0));
                            xrd = new float[nn];
                            yrd = new float[nn];
                            zrd = new float[nn];
                            if (nodeIDs.Equals("given") || nodeIDs.Equals("ignore"))
                            {
                                nids = new int[nn];
                                for (int i = 0; i < nn; i++)
                                {
                                    nids[i] = reader.ReadInt32();
                                }
                                part.IDs = new List<int>();
                                part.IDs.AddRange(nids);
                            }
                            // Coordinates are stored as all x values, then all y, then all z, not
                            // interleaved per node.
                            for (int i = 0; i < nn; i++)
                            {
                                xrd[i] = reader.ReadSingle();
                            }
                            part.X.AddRange(xrd);

                            for (int i = 0; i < nn; i++)
                            {
                                yrd[i] = reader.ReadSingle();
                            }
                            part.Y.AddRange(yrd);

                            for (int i = 0; i < nn; i++)
                            {
                                zrd[i] = reader.ReadSingle();
                            }
                            part.Z.AddRange(zrd);
                            part.NodeCount = nn;
                            // Moves the counter past 6 so the records that follow are treated as
                            // element blocks.
                            count++;
                        }
                        // after reading the coordinates/ids for nodes, the element id and corresponding nodes are read out:
                        // Element types:
                        // - 3D block, element order not specified
                        // - 2D face, element order not specified
                        // - coordinates give the xyz or xy of the position of the vertexes of the element
                        // - groupID are not implemented (and not seen?!)
                        // - reference: https://www.ensight.com/ensight/cor_ensight_file_geom.pdf
                        // hex8 - hexadehedral - 3D:
                        // quad4, tria3, nsided 2D:
                        else if (count >= 7)
                        {
                            // read elements
                            if (line.StartsWith("block"))
                            {
                                // A record starting with block stops the read here; the parts read
                                // so far are kept.
                                read = false;
                                continue;
                            }
                            // The record text, e.g. tria3, is parsed as an Enums.ElementType name,
                            // and its numeric value is used as nodes per element. A name not in
                            // that enum throws and ends the read through the catch.
                            nodesPerElement = (int)((Enums.ElementType)Enum.Parse(typeof(Enums.ElementType), line));
                            n = reader.ReadInt32();
                            // This bound also keeps n * nodesPerElement within int range, since
                            // the product cannot exceed a quarter of the remaining bytes.
                            EnsureCountFits(reader, n, (long)nodesPerElement * sizeof(int) + ((elementIDs.Equals("given") || elementIDs.Equals("ignore")) ? sizeof(int) : 0));

                            // read ids (if given)
                            combIDArr = new int[n * nodesPerElement];
                            if (elementIDs.Equals("given") || elementIDs.Equals("ignore"))
                            {
                                elementIDArr = new int[n];
                                for (int i = 0; i < n; i++)
                                {
                                    elementIDArr[i] = reader.ReadInt32();
                                }
                                // The element id dictionary is made for the part's first element
                                // block and keeps the ids of every element type of the part.
                                part.ElementIDs = part.ElementIDs ?? new Dictionary<string, List<int>>();
                                part.ElementIDs[line] = elementIDArr.ToList();
                            }
                            // Connectivity is flat: element i of this block uses entries
                            // i*nodesPerElement up to (i+1)*nodesPerElement-1, e.g. two tria3
                            // elements give six ints.
                            for (int i = 0; i < n * nodesPerElement; i++)
                            {
                                combIDArr[i] = reader.ReadInt32();
                            }

                            // link element id with nodes
                            part.Elements[line] = combIDArr.ToList();
                            // Keyed by element type, so a second block of the same type in one
                            // part replaces the first.
                            part.ElementCount[line] = n;
                        }
                        else
                        {
                            // Header records and any record that matches no branch only advance
                            // the counter.
                            count++;
                        }
                    }
                    // The final part is added here when its PartNumber is not -1, whether or not
                    // it has elements. This also sets the result back to true, so callers such as
                    // the case's ReadGeometry judge success by message.
                    if (part.PartNumber != -1)
                    {
                        // add last part
                        this.GeometryParts.Add(part);
                        successful = true;
                    }
                }
            }
            catch (Exception e)
            {
                message = string.Format("Geometry file could not be read: {0}", e.Message);
                successful = false;
            }
            return successful;
        }

        /// <summary>
        /// Throws InvalidDataException when count items of bytesPerItem bytes cannot fit in the
        /// bytes left in the stream. Comparing count with remaining / bytesPerItem avoids a
        /// multiplication that could overflow. Example: 100 bytes left at 16 bytes per item allow
        /// at most 6 items, so 7 throws.
        /// </summary>
        private static void EnsureCountFits(BinaryReader reader, int count, long bytesPerItem)
        {
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count < 0 || bytesPerItem < 0 || (bytesPerItem > 0 && count > remaining / bytesPerItem))
            {
                throw new InvalidDataException(string.Format("Item count {0} does not fit the remaining geometry file size.", count));
            }
        }
    }

    /// <summary>
    /// One part: X, Y and Z lists with NodeCount entries, optional node ids, and for each element
    /// type name the flat connectivity, the element count and, when present, the element ids.
    /// </summary>
    [Serializable]
    public class EnsightGoldPart : Part
    {
        private int nn;
        private List<float> coordinatesX = new List<float>();
        private List<float> coordinatesY = new List<float>();
        private List<float> coordinatesZ = new List<float>();
        /// <summary>
        /// Null unless the file had node ids for this part.
        /// </summary>
        private List<int> nodeIds;
        private Dictionary<string, List<int>> elements = new Dictionary<string, List<int>>();
        /// <summary>
        /// Null until the part's first element block that carries ids.
        /// </summary>
        private Dictionary<string, List<int>> elementIDs;
        private Dictionary<string, int> elementCount = new Dictionary<string, int>();

        public int NodeCount
        {
            get { return nn; }
            set { this.nn = value; }
        }
        public List<float> X
        {
            get { return coordinatesX; }
            set { this.coordinatesX = value; }
        }
        public List<float> Y
        {
            get { return coordinatesY; }
            set { this.coordinatesY = value; }
        }
        public List<float> Z
        {
            get { return coordinatesZ; }
            set { this.coordinatesZ = value; }
        }
        public List<int> IDs
        {
            get { return nodeIds; }
            set { this.nodeIds = value; }
        }
        public Dictionary<string, List<int>> Elements
        {
            get { return elements; }
            set { this.elements = value; }
        }
        public Dictionary<string, List<int>> ElementIDs
        {
            get { return elementIDs; }
            set { this.elementIDs = value; }
        }
        public Dictionary<string, int> ElementCount
        {
            get { return elementCount; }
            set { this.elementCount = value; }
        }
        public EnsightGoldPart()
        {

        }
        public EnsightGoldPart(int PartNumber, string Description)
            : this()
        {
            this.PartNumber = PartNumber;
            this.Description = Description;
        }
        /// <summary>
        /// The lists are stored as given, not copied. NodeCount is the shortest of the three
        /// lengths, e.g. 10, 10 and 9 give 9.
        /// </summary>
        public EnsightGoldPart(int PartNumber, string Description, List<float> X, List<float> Y, List<float> Z)
            : this(PartNumber, Description)
        {
            this.coordinatesX = X;
            this.coordinatesY = Y;
            this.coordinatesZ = Z;
            this.nn = Math.Min(X.Count, Math.Min(Y.Count, Z.Count));
        }
        public EnsightGoldPart(int PartNumber, string Description, List<int> ID, List<float> X, List<float> Y, List<float> Z)
            : this(PartNumber, Description, X, Y, Z)
        {
            this.nodeIds = ID;
        }
    }
}
