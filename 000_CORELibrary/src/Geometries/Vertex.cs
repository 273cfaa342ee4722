using System;
using CORE.Library.Units;
using System.ComponentModel;
using System.Globalization;

namespace CORE.Library.Geometries
{
    /// <summary>
    /// A point in 3D space. Two vertices are equal when their coordinates are equal, so a vertex
    /// can key a dictionary by position.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(VertexConverter))]
    public class Vertex : IEquatable<Vertex>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vertex() { }

        public Vertex(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vertex CloneVertex()
        {
            return new Vertex(X, Y, Z);
        }

        /// <summary>
        /// Rotates the vertex in place about an axis through the origin, counter-clockwise for a
        /// positive angle (in degrees) when looking down the axis.
        /// </summary>
        public void Rotate(Vector axis, AngularUnit angle)
        {
            Vector rotated = new Vector(X, Y, Z);
            rotated.Rotate(axis, angle);
            X = rotated.X;
            Y = rotated.Y;
            Z = rotated.Z;
        }

        public static Vertex operator +(Vertex a, Vector b)
        {
            return new Vertex(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vertex operator +(Vertex a, Vertex b)
        {
            return new Vertex(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector operator -(Vertex a, Vertex b)
        {
            return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static explicit operator Vector(Vertex v)
        {
            return new Vector(v.X, v.Y, v.Z);
        }

        public bool Equals(Vertex other)
        {
            return other != null && X == other.X && Y == other.Y && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Vertex);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        }

        /// <summary>
        /// "X,Y,Z" in the invariant culture, precise enough to be read back by <see cref="Parse"/>.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R},{2:R}", X, Y, Z);
        }

        public static Vertex Parse(string text)
        {
            string[] parts = text.Split(',');
            return new Vertex(
                double.Parse(parts[0], CultureInfo.InvariantCulture),
                double.Parse(parts[1], CultureInfo.InvariantCulture),
                double.Parse(parts[2], CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Converts a vertex to and from its text, so that it can be written and read back as a
    /// JSON dictionary key.
    /// </summary>
    public class VertexConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return value is string text ? Vertex.Parse(text) : base.ConvertFrom(context, culture, value);
        }
    }
}
