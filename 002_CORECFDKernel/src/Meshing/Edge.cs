using CORE.Library.Geometries;
using System;

namespace CORE.CFD.Kernel.Meshing
{
    /// <summary>
    /// Edge class for edges on a block in BlockMeshDict.
    /// </summary>
    [Serializable]
    public class Edge
    {
        private Vertex _p0;
        private Vertex _p1;
        private double _v0;
        private double _v1;
        private Interval _interval;
        private Vector _dir;

        /// <summary>
        /// Gets or sets the start point
        /// </summary>
        public Vertex P0
        {
            get { return _p0; }
            set { _p0 = value; }
        }
        /// <summary>
        /// Gets or sets the end point
        /// </summary>
        public Vertex p1
        {
            get { return _p1; }
            set { _p1 = value; }
        }
        /// <summary>
        /// Gets or sets the parameter value for the starting vertex
        /// </summary>
        public double V0
        {
            get { return _v0; }
            set { _v0 = value; }
        }
        /// <summary>
        /// Gets or sets the parameter value for the end vertex
        /// </summary>
        public double V1
        {
            get { return _v1; }
            set { _v1 = value; }
        }
        /// <summary>
        /// Gets the direction vector
        /// </summary>
        public Vector Direction
        {
            get { return _dir; }
        }
        /// <summary>
        /// Gets the interval
        /// </summary>
        public Interval Interval
        {
            get { return _interval; }
        }
        /// <summary>
        /// Construct edge
        /// </summary>
        /// <param name="p0">Start point</param>
        /// <param name="p1">End point</param>
        /// <param name="v0">Parameter value for start point</param>
        /// <param name="v1">Parameter value for end point</param>
        public Edge(Vertex p0, Vertex p1, double v0, double v1)
        {
            _p0 = p0;
            _p1 = p1;
            _v0 = v0;
            _v1 = v1;
            // The direction is the full span from start to end, not a unit vector, so
            // interpolation reaches p1 when the parameter equals v1.
            _dir = p1 - p0;
            _interval = new Interval(v0, v1);
        }

        /// <summary>
        /// Construct (simple) edge
        /// </summary>
        /// <param name="p0">The starting point</param>
        /// <param name="p1">The end point</param>
        public Edge(Vertex p0, Vertex p1)
            : this(p0, p1, 0, 1)
        {
        }

        /// <summary>
        /// Gets the interpolated point for a given value
        /// </summary>
        /// <param name="val">Length parameter value</param>
        /// <returns>The interpolated point</returns>
        public Vertex GetInterpolatedPoint(double val)
        {
            return _p0 + (_interval.GetInterpolatedValue(val) * _dir);
        }
    }
}
