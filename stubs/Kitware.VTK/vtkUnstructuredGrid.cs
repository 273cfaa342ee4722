// Stand-in replacement for Kitware.VTK (ActiViz): only the members the kernel calls, written from its callers.
// The data model: an unstructured grid with its points, cells and named data arrays.
using System;
using System.Collections.Generic;

namespace Kitware.VTK
{
    /// <summary>
    /// A grid of points and cells, each cell a list of point ids, with data per point and per
    /// cell.
    /// </summary>
    public class vtkUnstructuredGrid
    {
        private readonly vtkPoints _points = new vtkPoints();
        private readonly vtkCellArray _cells = new vtkCellArray();
        private readonly vtkPointData _pointData = new vtkPointData();
        private readonly vtkCellData _cellData = new vtkCellData();

        public vtkPoints GetPoints()
        {
            return _points;
        }

        public vtkCellArray GetCells()
        {
            return _cells;
        }

        public vtkPointData GetPointData()
        {
            return _pointData;
        }

        public vtkCellData GetCellData()
        {
            return _cellData;
        }
    }

    /// <summary>
    /// Point coordinates, three per point.
    /// </summary>
    public class vtkPoints
    {
        internal readonly List<double> Coordinates = new List<double>();

        public long GetNumberOfPoints()
        {
            return Coordinates.Count / 3;
        }

        /// <summary>
        /// A new array {x, y, z} for point id.
        /// </summary>
        public double[] GetPoint(long id)
        {
            if (id < 0 || id >= GetNumberOfPoints())
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }
            int i = (int)(3 * id);
            return new double[] { Coordinates[i], Coordinates[i + 1], Coordinates[i + 2] };
        }
    }

    /// <summary>
    /// The cells as lists of point ids, read in order with InitTraversal and GetNextCell.
    /// </summary>
    public class vtkCellArray
    {
        internal readonly List<long[]> Cells = new List<long[]>();
        private int _next;

        public long GetNumberOfCells()
        {
            return Cells.Count;
        }

        /// <summary>
        /// Starts reading the cells again from the first.
        /// </summary>
        public void InitTraversal()
        {
            _next = 0;
        }

        /// <summary>
        /// Puts the next cell's point ids into pts and returns 1; returns 0 (pts emptied)
        /// when no cells are left.
        /// </summary>
        public int GetNextCell(vtkIdList pts)
        {
            pts.Ids.Clear();
            if (_next >= Cells.Count)
            {
                return 0;
            }
            pts.Ids.AddRange(Cells[_next++]);
            return 1;
        }
    }

    /// <summary>
    /// A list of ids.
    /// </summary>
    public class vtkIdList
    {
        internal readonly List<long> Ids = new List<long>();

        public long GetNumberOfIds()
        {
            return Ids.Count;
        }

        public long GetId(long i)
        {
            return Ids[(int)i];
        }
    }

    /// <summary>
    /// Named data arrays attached to a grid's points or cells.
    /// </summary>
    public abstract class vtkDataSetAttributes
    {
        internal readonly List<vtkDataArray> Arrays = new List<vtkDataArray>();

        public int GetNumberOfArrays()
        {
            return Arrays.Count;
        }

        /// <summary>
        /// The array at index, or null if there is none.
        /// </summary>
        public vtkDataArray GetArray(int index)
        {
            return index >= 0 && index < Arrays.Count ? Arrays[index] : null;
        }
    }

    /// <summary>
    /// Data arrays per point.
    /// </summary>
    public class vtkPointData : vtkDataSetAttributes
    {
    }

    /// <summary>
    /// Data arrays per cell.
    /// </summary>
    public class vtkCellData : vtkDataSetAttributes
    {
    }

    /// <summary>
    /// A named array of tuples, each of NumberOfComponents values, held as doubles.
    /// </summary>
    public class vtkDataArray
    {
        private readonly string _name;
        private readonly int _components;
        internal readonly List<double> Values = new List<double>();

        internal vtkDataArray(string name, int components)
        {
            _name = name;
            _components = components;
        }

        public string GetName()
        {
            return _name;
        }

        public int GetNumberOfComponents()
        {
            return _components;
        }

        public long GetNumberOfTuples()
        {
            return Values.Count / _components;
        }

        public double GetTuple1(long i)
        {
            return GetTuple(i, 1)[0];
        }

        public double[] GetTuple2(long i)
        {
            return GetTuple(i, 2);
        }

        public double[] GetTuple3(long i)
        {
            return GetTuple(i, 3);
        }

        public double[] GetTuple4(long i)
        {
            return GetTuple(i, 4);
        }

        public double[] GetTuple9(long i)
        {
            return GetTuple(i, 9);
        }

        /// <summary>
        /// Component compIdx of tuple tupleIdx.
        /// </summary>
        public double GetComponent(long tupleIdx, int compIdx)
        {
            return Values[(int)(tupleIdx * _components) + compIdx];
        }

        /// <summary>
        /// A new array with tuple i; the size must match the number of components.
        /// </summary>
        private double[] GetTuple(long i, int size)
        {
            if (size != _components)
            {
                throw new InvalidOperationException(string.Format("Array '{0}' has {1} components, not {2}.", _name, _components, size));
            }
            if (i < 0 || i >= GetNumberOfTuples())
            {
                throw new ArgumentOutOfRangeException(nameof(i));
            }
            double[] tuple = new double[size];
            Values.CopyTo((int)(i * size), tuple, 0, size);
            return tuple;
        }
    }
}
