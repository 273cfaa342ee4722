// Stand-in replacement for Kitware.VTK (ActiViz): only the members the kernel calls, written from its callers.
// Reading VTK XML UnstructuredGrid (.vtu) files with ASCII or base64 binary data, and the mapper the kernel connects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Kitware.VTK
{
    /// <summary>
    /// An algorithm's output port, handed from a reader to a mapper.
    /// </summary>
    public class vtkAlgorithmOutput
    {
        internal vtkAlgorithmOutput(object producer)
        {
            Producer = producer;
        }

        internal object Producer { get; }
    }

    /// <summary>
    /// Maps a data set for rendering; here it only keeps its input connection.
    /// </summary>
    public class vtkDataSetMapper
    {
        internal vtkAlgorithmOutput Input { get; private set; }

        public static vtkDataSetMapper New()
        {
            return new vtkDataSetMapper();
        }

        public void SetInputConnection(vtkAlgorithmOutput input)
        {
            Input = input;
        }

        /// <summary>
        /// Releases the input connection.
        /// </summary>
        public void Dispose()
        {
            // Only drops the stored connection in this stub; in VTK, Dispose releases the wrapped
            // native mapper, and the object should not be used after that.
            Input = null;
        }
    }

    /// <summary>
    /// Reads a VTK XML UnstructuredGrid file: every Piece's points, cells (connectivity and
    /// offsets) and PointData/CellData arrays, with DataArrays in format "ascii" or "binary"
    /// (base64, uncompressed, UInt32 or UInt64 size header, either byte order). Several pieces
    /// are joined into one grid.
    /// </summary>
    public class vtkXMLUnstructuredGridReader
    {
        private string _fileName;
        private vtkUnstructuredGrid _output = new vtkUnstructuredGrid();

        public static vtkXMLUnstructuredGridReader New()
        {
            return new vtkXMLUnstructuredGridReader();
        }

        /// <summary>
        /// 1 when fileName is an XML file whose root is a VTKFile of type UnstructuredGrid,
        /// else 0 (missing, not XML, another type).
        /// </summary>
        public int CanReadFile(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                {
                    return 0;
                }
                using (XmlReader reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    reader.MoveToContent();
                    return reader.LocalName == "VTKFile" && reader.GetAttribute("type") == "UnstructuredGrid" ? 1 : 0;
                }
            }
            catch (XmlException)
            {
                return 0;
            }
            catch (IOException)
            {
                return 0;
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
        }

        public void SetFileName(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Reads the file into a new output grid; throws with the reason when it cannot.
        /// </summary>
        public void Update()
        {
            // A missing or unreadable file makes this stub throw, unlike VTK, whose reader reports
            // the problem through its error output and does not throw.
            if (CanReadFile(_fileName) == 0)
            {
                throw new InvalidDataException("Not a readable VTK XML UnstructuredGrid file: " + _fileName);
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(_fileName);
            XmlElement root = doc.DocumentElement;
            if (!string.IsNullOrEmpty(root.GetAttribute("compressor")))
            {
                // Any compressor attribute makes this stub throw, unlike VTK, which reads
                // zlib-compressed data.
                throw new NotSupportedException("Compressed VTK data cannot be read: " + _fileName);
            }
            DataFormat format = new DataFormat
            {
                BigEndian = root.GetAttribute("byte_order") == "BigEndian",
                HeaderType = root.HasAttribute("header_type") ? root.GetAttribute("header_type") : "UInt32"
            };
            if (format.HeaderType != "UInt32" && format.HeaderType != "UInt64")
            {
                throw new NotSupportedException("Unknown header_type: " + format.HeaderType);
            }

            vtkUnstructuredGrid grid = new vtkUnstructuredGrid();
            XmlElement gridElement = Child(root, "UnstructuredGrid");
            if (gridElement == null)
            {
                throw new InvalidDataException("No UnstructuredGrid element in: " + _fileName);
            }
            foreach (XmlNode node in gridElement.ChildNodes)
            {
                if (node is XmlElement piece && piece.LocalName == "Piece")
                {
                    ReadPiece(piece, format, grid);
                }
            }
            _output = grid;
        }

        public vtkAlgorithmOutput GetOutputPort()
        {
            return new vtkAlgorithmOutput(this);
        }

        /// <summary>
        /// The grid read by the last Update (empty before).
        /// </summary>
        public vtkUnstructuredGrid GetOutput()
        {
            return _output;
        }

        /// <summary>
        /// Releases the grid read (GetOutput then returns an empty grid).
        /// </summary>
        public void Dispose()
        {
            // Swaps in an empty grid and leaves the reader usable in this stub; in VTK, Dispose
            // releases the wrapped native reader.
            _output = new vtkUnstructuredGrid();
        }

        private class DataFormat
        {
            public bool BigEndian;
            public string HeaderType;
        }

        /// <summary>
        /// Appends one Piece to the grid: its point ids are shifted past the points already
        /// there, and its data arrays are joined to the arrays of the same position.
        /// </summary>
        private static void ReadPiece(XmlElement piece, DataFormat format, vtkUnstructuredGrid grid)
        {
            long numberOfPoints = ParseCount(piece, "NumberOfPoints");
            long numberOfCells = ParseCount(piece, "NumberOfCells");
            long firstPoint = grid.GetPoints().GetNumberOfPoints();

            if (numberOfPoints > 0)
            {
                XmlElement pointsArray = Child(Child(piece, "Points"), "DataArray");
                if (pointsArray == null)
                {
                    throw new InvalidDataException("Piece has points but no Points DataArray.");
                }
                double[] coordinates = ReadValues(pointsArray, format);
                if (coordinates.Length != 3 * numberOfPoints)
                {
                    throw new InvalidDataException(string.Format("Points hold {0} values, expected {1}.", coordinates.Length, 3 * numberOfPoints));
                }
                grid.GetPoints().Coordinates.AddRange(coordinates);
            }

            if (numberOfCells > 0)
            {
                XmlElement cellsElement = Child(piece, "Cells");
                // Only connectivity and offsets are read here: this stub skips the Cells "types"
                // array, which VTK reads to give each cell its type.
                double[] connectivity = ReadValues(NamedArray(cellsElement, "connectivity"), format);
                double[] offsets = ReadValues(NamedArray(cellsElement, "offsets"), format);
                if (offsets.Length != numberOfCells)
                {
                    throw new InvalidDataException(string.Format("Cells have {0} offsets, expected {1}.", offsets.Length, numberOfCells));
                }
                long start = 0;
                for (int c = 0; c < offsets.Length; c++)
                {
                    // Each offset is the end of its cell in the connectivity list.
                    long end = (long)offsets[c];
                    if (end < start || end > connectivity.Length)
                    {
                        throw new InvalidDataException("Cell offsets do not fit the connectivity list.");
                    }
                    long[] ids = new long[end - start];
                    for (long k = start; k < end; k++)
                    {
                        ids[k - start] = firstPoint + (long)connectivity[k];
                    }
                    grid.GetCells().Cells.Add(ids);
                    start = end;
                }
            }

            ReadAttributes(Child(piece, "PointData"), format, grid.GetPointData(), numberOfPoints);
            ReadAttributes(Child(piece, "CellData"), format, grid.GetCellData(), numberOfCells);
        }

        private static void ReadAttributes(XmlElement data, DataFormat format, vtkDataSetAttributes attributes, long tuples)
        {
            if (data == null)
            {
                return;
            }
            int index = 0;
            foreach (XmlNode node in data.ChildNodes)
            {
                if (!(node is XmlElement element) || element.LocalName != "DataArray")
                {
                    continue;
                }
                string name = element.GetAttribute("Name");
                int components = element.HasAttribute("NumberOfComponents")
                    ? int.Parse(element.GetAttribute("NumberOfComponents"), CultureInfo.InvariantCulture)
                    : 1;
                if (components < 1)
                {
                    throw new InvalidDataException("DataArray '" + name + "' has no components.");
                }
                double[] values = ReadValues(element, format);
                if (values.Length != tuples * components)
                {
                    throw new InvalidDataException(string.Format("DataArray '{0}' holds {1} values, expected {2}.", name, values.Length, tuples * components));
                }
                if (index == attributes.Arrays.Count)
                {
                    attributes.Arrays.Add(new vtkDataArray(name, components));
                }
                else if (attributes.Arrays[index].GetName() != name || attributes.Arrays[index].GetNumberOfComponents() != components)
                {
                    throw new InvalidDataException("Pieces hold different data arrays ('" + name + "').");
                }
                attributes.Arrays[index].Values.AddRange(values);
                index++;
            }
        }

        /// <summary>
        /// All values of a DataArray as doubles.
        /// </summary>
        private static double[] ReadValues(XmlElement array, DataFormat format)
        {
            string type = array.GetAttribute("type");
            string dataFormat = array.GetAttribute("format");
            string text = array.InnerText;
            if (dataFormat == "ascii")
            {
                string[] tokens = text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                double[] values = new double[tokens.Length];
                for (int i = 0; i < tokens.Length; i++)
                {
                    values[i] = ParseAscii(tokens[i]);
                }
                return values;
            }
            if (dataFormat == "binary")
            {
                return DecodeBinary(text, type, format);
            }
            // The "appended" format, whose data sits in an AppendedData element, ends here with an
            // exception in this stub, unlike VTK, which reads appended raw or base64 data.
            throw new NotSupportedException(string.Format("DataArray format '{0}' cannot be read.", dataFormat));
        }

        /// <summary>
        /// One ASCII value; also takes the "nan" and "inf" spellings VTK writes.
        /// </summary>
        private static double ParseAscii(string token)
        {
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return value;
            }
            switch (token.ToLowerInvariant())
            {
                case "nan":
                case "-nan":
                    return double.NaN;
                case "inf":
                case "+inf":
                case "infinity":
                    return double.PositiveInfinity;
                case "-inf":
                case "-infinity":
                    return double.NegativeInfinity;
                default:
                    throw new InvalidDataException("Not a number in ASCII DataArray: " + token);
            }
        }

        /// <summary>
        /// Decodes base64 data: a byte-count header (UInt32 or UInt64) followed by the values.
        /// The header and the data may be encoded together or as two base64 blocks.
        /// </summary>
        private static double[] DecodeBinary(string text, string type, DataFormat format)
        {
            byte[] bytes = DecodeBase64Blocks(text);
            int headerSize = format.HeaderType == "UInt64" ? 8 : 4;
            if (bytes.Length < headerSize)
            {
                throw new InvalidDataException("Binary DataArray is shorter than its header.");
            }
            long byteCount = (long)ReadNumber(bytes, 0, format.HeaderType, format.BigEndian);
            int size = TypeSize(type);
            if (byteCount < 0 || byteCount > bytes.Length - headerSize || byteCount % size != 0)
            {
                throw new InvalidDataException("Binary DataArray size header does not match its data.");
            }
            // Every value becomes a double in this stub, so 64-bit integers beyond 2^53 lose
            // exactness; VTK keeps each array in its own value type.
            double[] values = new double[byteCount / size];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ReadNumber(bytes, headerSize + i * size, type, format.BigEndian);
            }
            return values;
        }

        /// <summary>
        /// Decodes text that may hold several base64 blocks one after another (each ends at its
        /// '=' padding).
        /// </summary>
        private static byte[] DecodeBase64Blocks(string text)
        {
            List<byte> bytes = new List<byte>();
            System.Text.StringBuilder block = new System.Text.StringBuilder();
            foreach (char ch in text)
            {
                if (char.IsWhiteSpace(ch))
                {
                    continue;
                }
                if (ch != '=' && block.Length > 0 && block[block.Length - 1] == '=')
                {
                    bytes.AddRange(Convert.FromBase64String(block.ToString()));
                    block.Clear();
                }
                block.Append(ch);
            }
            if (block.Length > 0)
            {
                bytes.AddRange(Convert.FromBase64String(block.ToString()));
            }
            return bytes.ToArray();
        }

        private static int TypeSize(string type)
        {
            switch (type)
            {
                case "Int8":
                case "UInt8":
                    return 1;
                case "Int16":
                case "UInt16":
                    return 2;
                case "Int32":
                case "UInt32":
                case "Float32":
                    return 4;
                case "Int64":
                case "UInt64":
                case "Float64":
                    return 8;
                default:
                    throw new NotSupportedException("DataArray type '" + type + "' cannot be read.");
            }
        }

        /// <summary>
        /// One value of the given VTK type at offset, as a double.
        /// </summary>
        private static double ReadNumber(byte[] bytes, int offset, string type, bool bigEndian)
        {
            byte[] b = bytes;
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                // Reverse a copy of the value's bytes into machine order.
                int size = TypeSize(type);
                b = new byte[size];
                Array.Copy(bytes, offset, b, 0, size);
                Array.Reverse(b);
                offset = 0;
            }
            switch (type)
            {
                case "Int8":
                    return (sbyte)b[offset];
                case "UInt8":
                    return b[offset];
                case "Int16":
                    return BitConverter.ToInt16(b, offset);
                case "UInt16":
                    return BitConverter.ToUInt16(b, offset);
                case "Int32":
                    return BitConverter.ToInt32(b, offset);
                case "UInt32":
                    return BitConverter.ToUInt32(b, offset);
                case "Int64":
                    return BitConverter.ToInt64(b, offset);
                case "UInt64":
                    return BitConverter.ToUInt64(b, offset);
                case "Float32":
                    return BitConverter.ToSingle(b, offset);
                default:
                    return BitConverter.ToDouble(b, offset);
            }
        }

        private static long ParseCount(XmlElement piece, string attribute)
        {
            string value = piece.GetAttribute(attribute);
            return string.IsNullOrEmpty(value) ? 0 : long.Parse(value, CultureInfo.InvariantCulture);
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            if (parent == null)
            {
                return null;
            }
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement element && element.LocalName == name)
                {
                    return element;
                }
            }
            return null;
        }

        private static XmlElement NamedArray(XmlElement parent, string name)
        {
            if (parent != null)
            {
                foreach (XmlNode node in parent.ChildNodes)
                {
                    if (node is XmlElement element && element.LocalName == "DataArray" && element.GetAttribute("Name") == name)
                    {
                        return element;
                    }
                }
            }
            throw new InvalidDataException("Cells have no '" + name + "' DataArray.");
        }
    }
}
