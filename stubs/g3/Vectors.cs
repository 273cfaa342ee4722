// Stand-in replacement for geometry3Sharp (g3): only the members the kernel calls, written from its callers.
// The small value types: Vector3d, Vector3f, Vector2d, Vector2f and Index3i.
using System;

namespace g3
{
    /// <summary>
    /// A 3D point or direction in doubles. Mutable fields, copied by value.
    /// </summary>
    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// The vector with each component made non-negative.
        /// </summary>
        public Vector3d Abs
        {
            get { return new Vector3d(Math.Abs(x), Math.Abs(y), Math.Abs(z)); }
        }

        /// <summary>
        /// Euclidean distance to another point.
        /// </summary>
        public double Distance(Vector3d v)
        {
            double dx = v.x - x, dy = v.y - y, dz = v.z - z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3d operator *(double f, Vector3d v)
        {
            return new Vector3d(f * v.x, f * v.y, f * v.z);
        }

        public static implicit operator Vector3d(Vector3f v)
        {
            return new Vector3d(v.x, v.y, v.z);
        }

        internal static Vector3d Sub(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        internal static double Dot(Vector3d a, Vector3d b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        internal static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        internal double Length
        {
            get { return Math.Sqrt(x * x + y * y + z * z); }
        }

        /// <summary>
        /// Unit vector in the same direction, or zero for a zero vector.
        /// </summary>
        internal Vector3d Normalized
        {
            get
            {
                double length = Length;
                return length > 0 ? (1.0 / length) * this : new Vector3d(0, 0, 0);
            }
        }
    }

    /// <summary>
    /// A 3D point, direction or colour in floats. Mutable fields, copied by value.
    /// </summary>
    public struct Vector3f
    {
        public float x;
        public float y;
        public float z;

        public Vector3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3f(double x, double y, double z)
        {
            this.x = (float)x;
            this.y = (float)y;
            this.z = (float)z;
        }

        public Vector3f(Vector3d v)
        {
            x = (float)v.x;
            y = (float)v.y;
            z = (float)v.z;
        }

        /// <summary>
        /// (0, 0, 0).
        /// </summary>
        public static Vector3f Zero
        {
            get { return new Vector3f(0f, 0f, 0f); }
        }

        public static bool operator ==(Vector3f a, Vector3f b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3f a, Vector3f b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3f other && this == other;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 7) ^ (z.GetHashCode() << 14);
        }
    }

    /// <summary>
    /// A 2D point in doubles.
    /// </summary>
    public struct Vector2d
    {
        public double x;
        public double y;

        public Vector2d(Vector2f v)
        {
            x = v.x;
            y = v.y;
        }

        internal Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// A 2D point in floats.
    /// </summary>
    public struct Vector2f
    {
        public float x;
        public float y;

        internal Vector2f(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// Three integer indices, e.g. the vertex ids of a triangle.
    /// </summary>
    public struct Index3i
    {
        public int a;
        public int b;
        public int c;

        internal Index3i(int a, int b, int c)
        {
            this.a = a;
            this.b = b;
            this.c = c;
        }
    }
}
