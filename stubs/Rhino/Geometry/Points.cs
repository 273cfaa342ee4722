// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>A point in 3D space.</summary>
    public struct Point3d : IEquatable<Point3d>
    {
        /// <summary>The value Rhino uses for "not set".</summary>
        internal const double UnsetValue = -1.23432101234321e+308;

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>A point whose coordinates are all "not set".</summary>
        public static Point3d Unset => new Point3d(UnsetValue, UnsetValue, UnsetValue);

        public double DistanceTo(Point3d other)
        {
            return (this - other).Length;
        }

        public static Point3d operator +(Point3d point, Vector3d vector)
        {
            return new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        }

        public static Point3d operator -(Point3d point, Vector3d vector)
        {
            return new Point3d(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static bool operator ==(Point3d a, Point3d b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Point3d a, Point3d b)
        {
            return !a.Equals(b);
        }

        public bool Equals(Point3d other)
        {
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return obj is Point3d other && Equals(other);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }

    /// <summary>A single precision point, as mesh vertices are handed out.</summary>
    public struct Point3f
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>A point in screen space.</summary>
    public struct Point2d
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>A direction in 3D space.</summary>
    public struct Vector3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        /// <summary>
        /// Squares the components directly, so in this stub a component beyond about 1e154
        /// overflows and the length becomes infinity, unlike RhinoCommon, which scales by the
        /// largest component first and keeps such lengths finite.
        /// </summary>
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales the vector to length 1; false (and unchanged) for a zero vector.</summary>
        public bool Unitize()
        {
            double length = Length;
            if (length == 0 || double.IsNaN(length))
            {
                return false;
            }
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>The angle between two vectors in radians (0 to pi); "not set" when one is zero.</summary>
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double lengths = a.Length * b.Length;
            if (lengths == 0)
            {
                return Point3d.UnsetValue;
            }
            double cos = (a * b) / lengths;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3d operator -(Vector3d vector)
        {
            return new Vector3d(-vector.X, -vector.Y, -vector.Z);
        }

        public static Vector3d operator *(Vector3d vector, double factor)
        {
            return new Vector3d(vector.X * factor, vector.Y * factor, vector.Z * factor);
        }

        /// <summary>The dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static implicit operator Vector3d(Vector3f vector)
        {
            return new Vector3d(vector.X, vector.Y, vector.Z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }

    /// <summary>A single precision direction, as mesh normals are handed out.</summary>
    public struct Vector3f
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Vector3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
