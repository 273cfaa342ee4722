// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A plane: an origin and three right-handed unit axes.</summary>
    public struct Plane
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; private set; }
        public Vector3d YAxis { get; private set; }
        public Vector3d ZAxis { get; private set; }

        /// <summary>
        /// The X axis is xDirection made unit length, the normal is X x yDirection, and the Y axis
        /// is normal x X, so yDirection need not be perpendicular.
        /// </summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Vector3d x = xDirection;
            x.Unitize();
            Vector3d z = Vector3d.CrossProduct(x, yDirection);
            z.Unitize();
            Origin = origin;
            XAxis = x;
            ZAxis = z;
            YAxis = Vector3d.CrossProduct(z, x);
        }

        /// <summary>A plane through the origin with the given normal; the X axis is horizontal unless the normal is nearly vertical.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            Vector3d z = normal;
            z.Unitize();
            Vector3d x = Math.Abs(z.Z) > 0.9 ? Vector3d.CrossProduct(Vector3d.YAxis, z) : Vector3d.CrossProduct(Vector3d.ZAxis, z);
            x.Unitize();
            Origin = origin;
            XAxis = x;
            ZAxis = z;
            YAxis = Vector3d.CrossProduct(z, x);
        }

        public static Plane WorldXY => new Plane(new Point3d(0, 0, 0), Vector3d.XAxis, Vector3d.YAxis);

        /// <summary>The point at plane coordinates (u, v).</summary>
        public Point3d PointAt(double u, double v)
        {
            return Origin + XAxis * u + YAxis * v;
        }

        internal Point3d PointAt(double u, double v, double w)
        {
            return Origin + XAxis * u + YAxis * v + ZAxis * w;
        }

        /// <summary>The coordinates of a point along the plane's X, Y and Z axes.</summary>
        internal Point3d ToPlane(Point3d point)
        {
            Vector3d d = point - Origin;
            return new Point3d(d * XAxis, d * YAxis, d * ZAxis);
        }
    }

    /// <summary>A parameter range from T0 to T1.</summary>
    public struct Interval
    {
        public double T0 { get; set; }
        public double T1 { get; set; }

        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double Length => T1 - T0;
    }

    /// <summary>
    /// An axis-aligned box. <c>new BoundingBox()</c> and <c>default</c> are empty (not valid), and
    /// <see cref="Union(BoundingBox, BoundingBox)"/> ignores an empty box.
    /// </summary>
    public struct BoundingBox
    {
        private readonly bool isSet;

        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
            isSet = true;
        }

        public Point3d Min { get; }
        public Point3d Max { get; }

        public bool IsValid => isSet && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            if (!a.IsValid)
            {
                return b;
            }
            if (!b.IsValid)
            {
                return a;
            }
            return new BoundingBox(
                new Point3d(Math.Min(a.Min.X, b.Min.X), Math.Min(a.Min.Y, b.Min.Y), Math.Min(a.Min.Z, b.Min.Z)),
                new Point3d(Math.Max(a.Max.X, b.Max.X), Math.Max(a.Max.Y, b.Max.Y), Math.Max(a.Max.Z, b.Max.Z)));
        }

        /// <summary>The box around the points; empty when there are none.</summary>
        internal static BoundingBox FromPoints(IEnumerable<Point3d> points)
        {
            BoundingBox box = new BoundingBox();
            foreach (Point3d p in points)
            {
                box = Union(box, new BoundingBox(p, p));
            }
            return box;
        }
    }

    /// <summary>A straight segment.</summary>
    public struct Line
    {
        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public NurbsCurve ToNurbsCurve()
        {
            return new NurbsCurve(new[] { From, To }, new[] { 0.0, 1.0 });
        }
    }

    /// <summary>A circle in a plane, centred on the plane's origin.</summary>
    public struct Circle
    {
        /// <summary>Number of straight pieces used when the circle is turned into a curve.</summary>
        private const int Segments = 128;

        private readonly Plane plane;
        private readonly double radius;

        public Circle(Plane plane, double radius)
        {
            this.plane = plane;
            this.radius = radius;
        }

        /// <summary>
        /// A closed curve through 128 points on the circle, its parameter the angle in radians
        /// from the plane's X axis (display only: the length is within 0.01% of the circle's).
        /// </summary>
        public NurbsCurve ToNurbsCurve()
        {
            List<Point3d> points = new List<Point3d>();
            List<double> parameters = new List<double>();
            for (int i = 0; i <= Segments; i++)
            {
                double angle = 2.0 * Math.PI * i / Segments;
                points.Add(i == Segments ? points[0] : plane.PointAt(radius * Math.Cos(angle), radius * Math.Sin(angle)));
                parameters.Add(angle);
            }
            return new NurbsCurve(points, parameters);
        }
    }

    /// <summary>A box aligned with a plane.</summary>
    public struct Box
    {
        private readonly Plane plane;
        private readonly Interval x, y, z;

        /// <summary>The smallest box aligned with the plane that holds all the points.</summary>
        public Box(Plane basePlane, IEnumerable<Point3d> points)
        {
            plane = basePlane;
            List<Point3d> local = new List<Point3d>();
            foreach (Point3d p in points)
            {
                local.Add(basePlane.ToPlane(p));
            }
            BoundingBox box = BoundingBox.FromPoints(local);
            x = new Interval(box.Min.X, box.Max.X);
            y = new Interval(box.Min.Y, box.Max.Y);
            z = new Interval(box.Min.Z, box.Max.Z);
        }

        internal Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            plane = basePlane;
            x = xSize;
            y = ySize;
            z = zSize;
        }

        /// <summary>The six faces, each facing outwards.</summary>
        public Brep ToBrep()
        {
            Plane p = plane;
            Func<double, double, double, Point3d> at = (u, v, w) => p.PointAt(u, v, w);
            double x0 = x.T0, x1 = x.T1, y0 = y.T0, y1 = y.T1, z0 = z.T0, z1 = z.T1;
            return new Brep(new List<Point3d[]>
            {
                new[] { at(x0, y0, z0), at(x0, y1, z0), at(x1, y1, z0), at(x1, y0, z0) },
                new[] { at(x0, y0, z1), at(x1, y0, z1), at(x1, y1, z1), at(x0, y1, z1) },
                new[] { at(x0, y0, z0), at(x1, y0, z0), at(x1, y0, z1), at(x0, y0, z1) },
                new[] { at(x1, y1, z0), at(x0, y1, z0), at(x0, y1, z1), at(x1, y1, z1) },
                new[] { at(x0, y1, z0), at(x0, y0, z0), at(x0, y0, z1), at(x0, y1, z1) },
                new[] { at(x1, y0, z0), at(x1, y1, z0), at(x1, y1, z1), at(x1, y0, z1) },
            });
        }
    }
}
