/*
 * Holds a 3-D vector. Normalize, Negate and Rotate change its own components, while CrossProduct,
 * the scaling operators and the Vertex conversion return new objects. Rotate builds on Normalize
 * and CrossProduct to apply Rodrigues' formula.
 */
using System;
using CORE.Library.Units;

namespace CORE.Library.Geometries
{
    /// <summary>
    /// A direction in 3D space. Normalize, Negate and Rotate change the vector in place.
    /// </summary>
    [Serializable]
    public class Vector
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector() { }

        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>A new (0, 1, 0) on every call.</summary>
        public static Vector YBasis => new Vector(0, 1, 0);

        /// <summary>A new (0, 0, 1) on every call.</summary>
        public static Vector ZBasis => new Vector(0, 0, 1);

        /// <summary>
        /// Euclidean length: (3, 4, 0) gives 5.
        /// </summary>
        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

        public void Normalize()
        {
            double length = Magnitude;
            // A zero vector is left as it is instead of becoming NaN from 0 / 0.
            if (length == 0) return;
            X /= length;
            Y /= length;
            Z /= length;
        }

        public void Negate()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        /// <summary>
        /// Rotates the vector in place about the axis (Rodrigues' formula), counter-clockwise for
        /// a positive angle in degrees when looking down the axis.
        /// </summary>
        public void Rotate(Vector axis, AngularUnit angle)
        {
            // Normalizes a copy, so the caller's axis is not changed.
            Vector k = new Vector(axis.X, axis.Y, axis.Z);
            k.Normalize();
            // AngularUnit values are in degrees: 90 becomes π/2.
            double radians = angle.Value * Math.PI / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            Vector cross = k.CrossProduct(this);
            double dot = k.X * X + k.Y * Y + k.Z * Z;
            // Worked case: rotating (1, 0, 0) about (0, 0, 1) by 90 degrees gives cross (0, 1, 0),
            // dot 0, cos 0 and sin 1, so the result is (0, 1, 0).
            double x = X * cos + cross.X * sin + k.X * dot * (1 - cos);
            double y = Y * cos + cross.Y * sin + k.Y * dot * (1 - cos);
            double z = Z * cos + cross.Z * sin + k.Z * dot * (1 - cos);
            // These are assigned only after all three are computed, since each formula reads the
            // original X, Y and Z.
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Right-handed: (1, 0, 0) × (0, 1, 0) is (0, 0, 1).
        /// </summary>
        public Vector CrossProduct(Vector other)
        {
            return new Vector(
                Y * other.Z - Z * other.Y,
                Z * other.X - X * other.Z,
                X * other.Y - Y * other.X);
        }

        public static Vector operator *(Vector v, double factor)
        {
            return new Vector(v.X * factor, v.Y * factor, v.Z * factor);
        }

        public static Vector operator *(double factor, Vector v)
        {
            return v * factor;
        }

        public static explicit operator Vertex(Vector v)
        {
            return new Vertex(v.X, v.Y, v.Z);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }
}
