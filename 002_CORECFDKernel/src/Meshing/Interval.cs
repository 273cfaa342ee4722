using System;

namespace CORE.CFD.Kernel.Meshing
{
    /// <summary>
    /// Interval class for parameter values within a domain [t0, t1]
    /// </summary>
    [Serializable]
    public class Interval
    {
        private double _t0;
        private double _t1;

        /// <summary>
        /// Gets or sets the starting value
        /// </summary>
        public double T0
        {
            get { return _t0; }
            set { _t0 = value; }
        }
        /// <summary>
        /// Gets or sets the end value
        /// </summary>
        public double T1
        {
            get { return _t1; }
            set { _t1 = value; }
        }

        /// <summary>
        /// Returns the length / size of the interval
        /// </summary>
        public double Length
        {
            get
            {
                return _t1 - _t0;
            }
        }

        /// <summary>
        /// Gets the absolute length / size of the interval
        /// </summary>
        public double LengthAbs
        {
            get
            {
                return Math.Abs(_t1 - _t0);
            }
        }
        /// <summary>
        /// Constructs interval
        /// </summary>
        /// <param name="x">Starting value</param>
        /// <param name="y">End value</param>
        public Interval(double x, double y)
        {
            _t0 = x;
            _t1 = y;
        }

        /// <summary>
        /// Normalizes incoming linear value within the interval
        /// </summary>
        /// <param name="val">Incoming value</param>
        /// <returns>A normalized value</returns>
        public double GetInterpolatedValue(double val)
        {
            return (val - _t0) / Length;
        }
    }
}
