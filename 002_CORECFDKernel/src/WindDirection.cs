using System;
using CORE.Library.Geometries;
using CORE.Library.Units;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// A class to contain information on wind direction
    /// </summary>
    [Serializable]
    public class WindDirection
    {
        private string _name;
        private double _angle;
        private Vector _direction;
        private int _totalDirs;

        /// <summary>
        /// Get the name of this direction
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Get or set the angle (in degrees) of this direction. Remember that every 22.5 degrees is a cardinal direction
        /// </summary>
        public double Angle
        {
            get { return _angle; }
            set { SetAngle(value); }
        }

        /// <summary>
        /// Get the 3D vector in this direction
        /// </summary>
        public Vector Direction
        {
            get { return _direction; }
        }

        /// <summary>
        /// Get or set the total amount of directions this wind direction is a part of, including this one
        /// </summary>
        public int NrOfTotalDirections
        {
            get { return _totalDirs; }
            set { _totalDirs = value; }
        }


        /// <summary>
        /// Construct a wind direction
        /// </summary>
        /// <param name="angle">The angle to the north / y-axis</param>
        /// <param name="totalDirections">The total amount of directions this direction is a part of, including this one</param>
        public WindDirection(double angle, int totalDirections)
        {
            SetAngle(angle);
            _totalDirs = totalDirections;
        }

        /// <summary>
        /// The name is the angle rounded to one decimal and left-padded to three integer digits,
        /// e.g. 5 gives "005" and 45 gives "045"; negative angles also get padded because they are
        /// below 10.
        /// </summary>
        private void SetAngle(double angle)
        {
            _angle = angle;
            string name = Math.Round(angle, 1).ToString();
            if (angle < 10.0)
                name = "0" + name;
            if (angle < 100.0)
                name = "0" + name;
            _name = name;
            // The vector starts at +Y (north), is rotated clockwise by the angle about Z, then
            // negated, so it points the way the wind blows towards rather than where it comes
            // from.
            Vector dir = Vector.YBasis;
            AngularUnit rot = new AngularUnit("angle", -angle);
            dir.Rotate(Vector.ZBasis, rot);
            dir.Negate();
            _direction = dir;
        }
    }
}
