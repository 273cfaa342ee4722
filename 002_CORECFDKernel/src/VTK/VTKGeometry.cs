/*
 * Reads every block of a VTKCase into parts with VTK's XML unstructured grid reader, one file per
 * BlockDataSet resolved against the case folder. For each file it copies the point coordinates,
 * each cell's point ids, and every named point and cell data array into plain lists and
 * dictionaries on a VTKPart, then adds the part to GeometryParts. Arrays with one component become
 * scalars, and arrays with any other component count become vectors. VTKVariable later holds one
 * variable's data per part number and is filled by VTKCase.ReadVariables from these parts. Reading
 * stops at the first file that cannot be read or that throws.
 */
using CORE.Library.Geometries;
using Kitware.VTK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

namespace CORE.CFD.Kernel.VTK
{
    [Serializable]
    public class VTKGeometry : UIGeometry
    {
        /// <summary>
        /// The bool from ReadGeometry is not kept, so callers learn of a failure only from a
        /// non-empty message, which is what VTKCase.ReadGeometry checks.
        /// </summary>
        public VTKGeometry(VTKCase Case, out string message)
            : base()
        {
            message = "";
            ReadGeometry(Case, out message);
        }

        /// <summary>
        /// Returns false with a message at the first block whose file the reader rejects or whose
        /// reading throws, and parts added before that block stay. Each successful block appends
        /// one part to GeometryParts, which this method never clears, so a second call appends the
        /// same parts again.
        /// </summary>
        public bool ReadGeometry(VTKCase Case, out string message)
        {
            bool b = true;
            message = "";
            XmlDocument xml_doc = new XmlDocument();
            string blockFile;
            List<double[]> points = new List<double[]>();
            List<int[]> cells = new List<int[]>();
            List<double> values_ = new List<double>();
            List<double[]> vectors_ = new List<double[]>();
            List<double> values = new List<double>();
            List<double[]> vectors = new List<double[]>();
            Dictionary<string, List<double>> pointDataDictS = new Dictionary<string, List<double>>();
            Dictionary<string, List<double[]>> pointDataDictV = new Dictionary<string, List<double[]>>();

            Dictionary<string, List<double>> cellDataDictS = new Dictionary<string, List<double>>();
            Dictionary<string, List<double[]>> cellDataDictV = new Dictionary<string, List<double[]>>();

            double[] point = new double[3];
            int[] cell = new int[3];

            vtkIdList idList = new vtkIdList();
            int pSize = 0;
            vtkDataArray array;
            string name;
            double value = 0;
            double[] vector = new double[3];


            VTKPart part = new VTKPart();
            // noOfPoints is reused below as the count of points, then cells, then point arrays,
            // then cell arrays.
            int noOfPoints = 0;
            int noOfTuples = 0;

            foreach (BlockDataSet db in Case.BlockData)
            {
                // Path.Combine returns db.File unchanged when it is an absolute path.
                blockFile = Path.Combine(Case.CaseFolder, db.File);
                // Fresh lists and dictionaries for each block are needed because the part keeps
                // these objects by reference; reusing them would make all parts share one set of
                // data.
                points = new List<double[]>();
                cells = new List<int[]>();
                pointDataDictS = new Dictionary<string, List<double>>();
                pointDataDictV = new Dictionary<string, List<double[]>>();

                cellDataDictS = new Dictionary<string, List<double>>();
                cellDataDictV = new Dictionary<string, List<double[]>>();
                try
                {
                    Kitware.VTK.vtkXMLUnstructuredGridReader vtkXMLUnstructuredGridReader1 = Kitware.VTK.vtkXMLUnstructuredGridReader.New();
                    // A zero from CanReadFile ends the whole read, not only this block.
                    if (vtkXMLUnstructuredGridReader1.CanReadFile(blockFile) == 0)
                    {
                        message = String.Format("Cannot read file: {0}", blockFile);
                        vtkXMLUnstructuredGridReader1.Dispose();
                        return false;
                    }
                    else
                    {
                        vtkXMLUnstructuredGridReader1.SetFileName(blockFile);
                        // Update executes the reader so that GetOutput below holds the file's
                        // data.
                        vtkXMLUnstructuredGridReader1.Update();

                        vtkDataSetMapper vtkDataSetMapper1 = vtkDataSetMapper.New();
                        vtkDataSetMapper1.SetInputConnection(vtkXMLUnstructuredGridReader1.GetOutputPort());
                        vtkUnstructuredGrid vtkUnstructuredGrid1 = vtkXMLUnstructuredGridReader1.GetOutput();

                        vtkPoints vtkPoints1 = vtkUnstructuredGrid1.GetPoints();
                        vtkCellArray vtkCellArray1 = vtkUnstructuredGrid1.GetCells();
                        vtkPointData vtkPointData1 = vtkUnstructuredGrid1.GetPointData();
                        vtkCellData vtkCellData1 = vtkUnstructuredGrid1.GetCellData();

                        // The block index becomes the part number that VTKVariable later uses as
                        // its key, and the block name becomes the description.
                        part = new VTKPart(db.Index, db.Name);

                        //Get point set
                        noOfPoints = (int)vtkPoints1.GetNumberOfPoints();
                        for (int i = 0; i < noOfPoints; i++)
                        {
                            point = vtkPoints1.GetPoint(i);
                            points.Add(point);
                        }

                        //Get cell open
                        noOfPoints = (int)vtkCellArray1.GetNumberOfCells();
                        // InitTraversal must come before GetNextCell. Each call fills idList with
                        // the next cell's point ids, which index into this part's Points list, and
                        // each int[] is sized from idList because cells can have different point
                        // counts.
                        vtkCellArray1.InitTraversal();
                        for (int i = 0; i < noOfPoints; i++)
                        {
                            vtkCellArray1.GetNextCell(idList);
                            pSize = (int)idList.GetNumberOfIds();
                            cell = new int[pSize];
                            for (int p = 0; p < pSize; p++)
                            {
                                cell[p] = (int)idList.GetId(p);
                            }
                            cells.Add(cell);
                        }

                        //Get data per point
                        noOfPoints = vtkPointData1.GetNumberOfArrays();
                        for (int i = 0; i < noOfPoints; i++)
                        {
                            // Arrays are stored under their name, so two arrays with the same name
                            // in one block make Dictionary.Add throw; the catch below then ends
                            // the read.
                            array = vtkPointData1.GetArray(i);
                            name = array.GetName();
                            pSize = array.GetNumberOfComponents();

                            // A new list for each array, since the dictionary stores the list
                            // object itself.
                            values = new List<double>();
                            vectors = new List<double[]>();

                            noOfTuples = (int)array.GetNumberOfTuples();
                            for (int p = 0; p < noOfTuples; p++)
                            {
                                // The component count decides the target. For example, a
                                // 3-component array with 100 tuples gives 100 double[3] entries in
                                // the vector list, while a 1-component array gives 100 doubles in
                                // the scalar list.
                                if (pSize == 1)
                                {
                                    value = array.GetTuple1(p);
                                    values.Add(value);
                                }
                                else
                                {
                                    vector = new double[pSize];
                                    // Sizes 2, 3, 4 and 9 use the matching GetTuple call; any
                                    // other size is read one component at a time with GetComponent
                                    // into the freshly sized array.
                                    if (pSize == 2)
                                    {
                                        vector = array.GetTuple2(p);
                                    }
                                    else if (pSize == 3)
                                    {
                                        vector = array.GetTuple3(p);
                                    }
                                    else if (pSize == 4)
                                    {
                                        vector = array.GetTuple4(p);
                                    }
                                    else if (pSize == 9)
                                    {
                                        vector = array.GetTuple9(p);
                                    }
                                    else
                                    {
                                        for (int c = 0; c < pSize; c++)
                                        {
                                            vector[c] = array.GetComponent(p, c);
                                        }
                                    }
                                    vectors.Add(vector);
                                }
                            }
                            // An array with zero tuples fills neither list and is left out of the
                            // part.
                            if (values.Count > 0)
                            {
                                pointDataDictS.Add(name, values);
                            }
                            if (vectors.Count > 0)
                            {
                                pointDataDictV.Add(name, vectors);
                            }
                        }

                        //Get data per cell
                        noOfPoints = vtkCellData1.GetNumberOfArrays();
                        // Cell arrays follow the same rules as point arrays, but they have one
                        // tuple per cell, so their lists line up with Cells by position instead of
                        // with Points.
                        for (int i = 0; i < noOfPoints; i++)
                        {
                            array = vtkCellData1.GetArray(i);
                            name = array.GetName();
                            pSize = array.GetNumberOfComponents();

                            values_ = new List<double>();
                            vectors_ = new List<double[]>();

                            noOfTuples = (int)array.GetNumberOfTuples();
                            for (int p = 0; p < noOfTuples; p++)
                            {
                                if (pSize == 1)
                                {
                                    value = array.GetTuple1(p);
                                    values_.Add(value);
                                }
                                else
                                {
                                    vector = new double[pSize];
                                    if (pSize == 2)
                                    {
                                        vector = array.GetTuple2(p);
                                    }
                                    else if (pSize == 3)
                                    {
                                        vector = array.GetTuple3(p);
                                    }
                                    else if (pSize == 4)
                                    {
                                        vector = array.GetTuple4(p);
                                    }
                                    else if (pSize == 9)
                                    {
                                        vector = array.GetTuple9(p);
                                    }
                                    else
                                    {
                                        for (int c = 0; c < pSize; c++)
                                        {
                                            vector[c] = array.GetComponent(p, c);
                                        }
                                    }
                                    vectors_.Add(vector);
                                }
                            }
                            if (values_.Count > 0)
                            {
                                cellDataDictS.Add(name, values_);
                            }
                            if (vectors_.Count > 0)
                            {
                                cellDataDictV.Add(name, vectors_);
                            }
                        }

                        // The part is added only after all of its data has been read, so a block
                        // that throws partway adds no part.
                        part.Points = points;
                        part.Cells = cells;
                        part.PointDataScalars = pointDataDictS;
                        part.PointDataVectors = pointDataDictV;
                        part.CellDataScalars = cellDataDictS;
                        part.CellDataVectors = cellDataDictV;
                        GeometryParts.Add(part);
                        vtkDataSetMapper1.Dispose();
                        vtkXMLUnstructuredGridReader1.Dispose();

                    }
                }
                catch (Exception ex)
                {
                    // The loop ends here with the exception text, and no block after this one is
                    // read.
                    message = ex.Message;
                    b = false;
                    return b;
                }
            }
            return b;
        }
    }

    [Serializable]
    public class VTKPart : Part
    {
        /// <summary>
        /// Point coordinates as three-element arrays, indexed by the ids stored in Cells.
        /// </summary>
        private List<double[]> pointList = new List<double[]>();
        public List<double[]> Points
        {
            get { return pointList; }
            set { pointList = value; }
        }

        /// <summary>
        /// One int[] of point ids per cell; lengths can differ between cells.
        /// </summary>
        private List<int[]> cellList = new List<int[]>();
        public List<int[]> Cells
        {
            get { return cellList; }
            set { cellList = value; }
        }



        //Per point
        private Dictionary<string, List<double>> pointDictScalar = new Dictionary<string, List<double>>();
        /// <summary>
        /// Keyed by VTK array name, with one value per point in Points order.
        /// </summary>
        public Dictionary<string, List<double>> PointDataScalars
        {
            get { return pointDictScalar; }
            set { pointDictScalar = value; }
        }
        private Dictionary<string, List<double[]>> pointDictVector = new Dictionary<string, List<double[]>>();
        public Dictionary<string, List<double[]>> PointDataVectors
        {
            get { return pointDictVector; }
            set { pointDictVector = value; }
        }

        //Per cell
        private Dictionary<string, List<double>> cellDictScalar = new Dictionary<string, List<double>>();
        /// <summary>
        /// Keyed by VTK array name, with one entry per cell in Cells order.
        /// </summary>
        public Dictionary<string, List<double>> CellDataScalars
        {
            get { return cellDictScalar; }
            set { cellDictScalar = value; }
        }
        private Dictionary<string, List<double[]>> cellDictVector = new Dictionary<string, List<double[]>>();
        public Dictionary<string, List<double[]>> CellDataVectors
        {
            get { return cellDictVector; }
            set { cellDictVector = value; }
        }
        private List<double[]> points = new List<double[]>();

        public VTKPart()
            : base()
        {
        }

        /// <summary>
        /// PartNumber and Description are inherited members; the number must be unique per part for
        /// VTKVariable's dictionaries.
        /// </summary>
        public VTKPart(int PartNumber, string Description)
            : this()
        {
            this.PartNumber = PartNumber;
            this.Description = Description;
        }

        /// <summary>
        /// Stores the given lists themselves, so later changes by the caller show up in the part.
        /// </summary>
        public VTKPart(int PartNumber, string Description, List<double[]> Points, List<int[]> Cells)
            : this(PartNumber, Description)
        {
            pointList = Points;
            cellList = Cells;
        }
    }


    [Serializable]
    public class VTKVariable : Variable
    {
        /// <summary>
        /// Maps a part number to that part's values for this variable. VTKCase.ReadVariables adds
        /// to it through the getter. A scalar variable leaves Vector empty, and a vector variable
        /// leaves Scalar empty.
        /// </summary>
        private Dictionary<int, List<double>> scalar = new Dictionary<int, List<double>>();
        public Dictionary<int, List<double>> Scalar
        {
            get { return scalar; }
        }

        private Dictionary<int, List<double[]>> vector = new Dictionary<int, List<double[]>>();
        public Dictionary<int, List<double[]>> Vector
        {
            get { return vector; }
        }

        public VTKVariable()
            : base()
        {
        }

        /// <summary>
        /// ReadVariables looks variables up by name and by exact type strings such as scalar per
        /// element, so a Type spelled differently is not found again.
        /// </summary>
        public VTKVariable(string name, string type)
            : this()
        {
            this.Name = name;
            this.Type = type;
        }
    }

}
