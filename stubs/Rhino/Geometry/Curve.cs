// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>Base of every geometry that can be previewed or kept in a document.</summary>
    public abstract class GeometryBase
    {
        /// <summary>The world-aligned box around the geometry (always exact here).</summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);
    }

    /// <summary>A point object, as a picked point object hands it out.</summary>
    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; set; }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(Location, Location);
        }
    }

    /// <summary>How offset segments meet at a corner.</summary>
    public enum CurveOffsetCornerStyle
    {
        None,
        Sharp,
        Round,
        Smooth,
        Chamfer
    }

    /// <summary>
    /// A curve. Every curve here is piecewise straight: points in order with an increasing
    /// parameter at each point; between two points the curve and its parameter run linearly.
    /// </summary>
    public class Curve : GeometryBase
    {
        /// <summary>Distance under which two end points are the same point when joining.</summary>
        private const double JoinTolerance = 1e-6;

        internal readonly List<Point3d> points;
        internal readonly List<double> parameters;

        internal Curve(IEnumerable<Point3d> curvePoints, IEnumerable<double> curveParameters)
        {
            points = new List<Point3d>(curvePoints);
            parameters = new List<double>(curveParameters);
            if (points.Count < 2 || points.Count != parameters.Count)
            {
                throw new ArgumentException("A curve needs at least two points and one parameter per point.");
            }
        }

        /// <summary>Parameters 0, 1, 2, ... at the points.</summary>
        internal static IEnumerable<double> IndexParameters(int count)
        {
            return Enumerable.Range(0, count).Select(i => (double)i);
        }

        internal bool IsClosed => points.Count > 2 && points[0].DistanceTo(points[points.Count - 1]) <= JoinTolerance;

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            return BoundingBox.FromPoints(points);
        }

        /// <summary>The point at parameter t (clamped to the curve's domain).</summary>
        public Point3d PointAt(double t)
        {
            int last = points.Count - 1;
            if (t <= parameters[0])
            {
                return points[0];
            }
            if (t >= parameters[last])
            {
                return points[last];
            }
            int i = parameters.BinarySearch(t);
            if (i >= 0)
            {
                return points[i];
            }
            i = ~i - 1;
            double s = (t - parameters[i]) / (parameters[i + 1] - parameters[i]);
            return points[i] + (points[i + 1] - points[i]) * s;
        }

        /// <summary>The parameter of the curve point nearest to the given point.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            double best = double.MaxValue;
            t = parameters[0];
            for (int i = 0; i < points.Count - 1; i++)
            {
                double s = SegmentClosest(points[i], points[i + 1], testPoint);
                Point3d p = points[i] + (points[i + 1] - points[i]) * s;
                double d = p.DistanceTo(testPoint);
                if (d < best)
                {
                    best = d;
                    t = parameters[i] + s * (parameters[i + 1] - parameters[i]);
                }
            }
            return true;
        }

        /// <summary>Where along segment a-b (0 to 1) the point nearest to p lies.</summary>
        internal static double SegmentClosest(Point3d a, Point3d b, Point3d p)
        {
            Vector3d ab = b - a;
            double l2 = ab * ab;
            if (l2 == 0)
            {
                return 0;
            }
            return Math.Max(0, Math.Min(1, ((p - a) * ab) / l2));
        }

        public double GetLength()
        {
            double length = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                length += points[i].DistanceTo(points[i + 1]);
            }
            return length;
        }

        /// <summary>The parameter at the given length along the curve from its start.</summary>
        public bool LengthParameter(double segmentLength, out double t)
        {
            t = parameters[0];
            if (segmentLength < 0)
            {
                return false;
            }
            double walked = 0;
            for (int i = 0; i < points.Count - 1; i++)
            {
                double piece = points[i].DistanceTo(points[i + 1]);
                if (walked + piece >= segmentLength && piece > 0)
                {
                    double s = (segmentLength - walked) / piece;
                    t = parameters[i] + s * (parameters[i + 1] - parameters[i]);
                    return true;
                }
                walked += piece;
            }
            t = parameters[points.Count - 1];
            return segmentLength <= walked + JoinTolerance;
        }

        /// <summary>The part of the curve between parameters t0 and t1 (t0 below t1), else null.</summary>
        public Curve Trim(double t0, double t1)
        {
            t0 = Math.Max(t0, parameters[0]);
            t1 = Math.Min(t1, parameters[parameters.Count - 1]);
            if (!(t0 < t1))
            {
                return null;
            }
            List<Point3d> pts = new List<Point3d> { PointAt(t0) };
            List<double> ts = new List<double> { t0 };
            for (int i = 0; i < points.Count; i++)
            {
                if (parameters[i] > t0 && parameters[i] < t1)
                {
                    pts.Add(points[i]);
                    ts.Add(parameters[i]);
                }
            }
            pts.Add(PointAt(t1));
            ts.Add(t1);
            return new Curve(pts, ts);
        }

        /// <summary>
        /// The parameters of points spaced segmentLength apart along the curve; the start and end
        /// are included when includeEnds is true (a closed curve's end, being its start, once).
        /// Null for a length that is not positive.
        /// </summary>
        public double[] DivideByLength(double segmentLength, bool includeEnds)
        {
            if (!(segmentLength > 0))
            {
                return null;
            }
            double length = GetLength();
            List<double> result = new List<double>();
            if (includeEnds)
            {
                result.Add(parameters[0]);
            }
            int count = (int)Math.Floor(length / segmentLength + 1e-9);
            for (int k = 1; k <= count; k++)
            {
                double s = k * segmentLength;
                if (s >= length - 1e-9 * Math.Max(1, length))
                {
                    break;
                }
                LengthParameter(s, out double t);
                result.Add(t);
            }
            if (includeEnds && !IsClosed)
            {
                result.Add(parameters[parameters.Count - 1]);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The curve as a polyline: the points are kept (the curve is already straight pieces, so
        /// the tolerances are met), points closer than minimumLength to the one before are dropped,
        /// and pieces longer than maximumLength are split evenly (a length of 0 means no limit).
        /// </summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            List<Point3d> kept = new List<Point3d> { points[0] };
            for (int i = 1; i < points.Count; i++)
            {
                bool lastPoint = i == points.Count - 1;
                if (!lastPoint && minimumLength > 0 && points[i].DistanceTo(kept[kept.Count - 1]) < minimumLength)
                {
                    continue;
                }
                kept.Add(points[i]);
            }
            List<Point3d> result = new List<Point3d> { kept[0] };
            for (int i = 1; i < kept.Count; i++)
            {
                Point3d a = kept[i - 1];
                Point3d b = kept[i];
                int pieces = maximumLength > 0 ? Math.Max(1, (int)Math.Ceiling(a.DistanceTo(b) / maximumLength - 1e-9)) : 1;
                for (int k = 1; k <= pieces; k++)
                {
                    result.Add(k == pieces ? b : a + (b - a) * ((double)k / pieces));
                }
            }
            return new PolylineCurve(result);
        }

        /// <summary>A copy with the same points and parameters.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            return new NurbsCurve(points, parameters);
        }

        /// <summary>
        /// Joins curves whose ends meet into polylines, in input order: each joined curve starts
        /// with the first curve not yet used and grows at its end, then at its start, reversing
        /// pieces where needed.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            List<List<Point3d>> left = inputCurves.Where(c => c != null).Select(c => new List<Point3d>(c.points)).ToList();
            List<Curve> joined = new List<Curve>();
            while (left.Count > 0)
            {
                List<Point3d> chain = left[0];
                left.RemoveAt(0);
                bool grown = true;
                while (grown && !(chain.Count > 2 && chain[0].DistanceTo(chain[chain.Count - 1]) <= JoinTolerance))
                {
                    grown = false;
                    for (int i = 0; i < left.Count && !grown; i++)
                    {
                        List<Point3d> piece = left[i];
                        Point3d end = chain[chain.Count - 1];
                        Point3d start = chain[0];
                        if (piece[0].DistanceTo(end) <= JoinTolerance)
                        {
                            chain.AddRange(piece.Skip(1));
                        }
                        else if (piece[piece.Count - 1].DistanceTo(end) <= JoinTolerance)
                        {
                            chain.AddRange(Enumerable.Reverse(piece).Skip(1));
                        }
                        else if (piece[piece.Count - 1].DistanceTo(start) <= JoinTolerance)
                        {
                            chain.InsertRange(0, piece.Take(piece.Count - 1));
                        }
                        else if (piece[0].DistanceTo(start) <= JoinTolerance)
                        {
                            chain.InsertRange(0, Enumerable.Reverse(piece).Take(piece.Count - 1));
                        }
                        else
                        {
                            continue;
                        }
                        left.RemoveAt(i);
                        grown = true;
                    }
                }
                joined.Add(new PolylineCurve(chain));
            }
            return joined.ToArray();
        }

        /// <summary>
        /// The curve offset in the plane by distance, positive to the right of the curve's
        /// direction seen from the plane's normal (outwards for a counter-clockwise loop in world
        /// XY). Offset pieces meet in sharp corners (the only style supported); each point keeps
        /// its height above the plane. The tolerance is not needed: the result is exact.
        /// </summary>
        public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
        {
            if (cornerStyle != CurveOffsetCornerStyle.Sharp)
            {
                throw new NotSupportedException("Only sharp offset corners are supported.");
            }
            List<Point3d> local = new List<Point3d>();
            foreach (Point3d p in points)
            {
                Point3d q = plane.ToPlane(p);
                if (local.Count == 0 || Math.Abs(q.X - local[local.Count - 1].X) + Math.Abs(q.Y - local[local.Count - 1].Y) > 1e-12)
                {
                    local.Add(q);
                }
            }
            bool closed = IsClosed && local.Count > 3;
            if (closed)
            {
                local.RemoveAt(local.Count - 1);
            }
            int n = local.Count;
            int segments = closed ? n : n - 1;
            if (segments < 1)
            {
                return new Curve[0];
            }
            // Unit normals, to the right of each piece.
            List<Vector3d> normals = new List<Vector3d>();
            for (int i = 0; i < segments; i++)
            {
                Point3d a = local[i];
                Point3d b = local[(i + 1) % n];
                Vector3d d = new Vector3d(b.X - a.X, b.Y - a.Y, 0);
                d.Unitize();
                normals.Add(new Vector3d(d.Y, -d.X, 0));
            }
            List<Point3d> result = new List<Point3d>();
            for (int i = 0; i < n; i++)
            {
                Vector3d shift;
                if (!closed && i == 0)
                {
                    shift = normals[0];
                }
                else if (!closed && i == n - 1)
                {
                    shift = normals[segments - 1];
                }
                else
                {
                    Vector3d n1 = normals[(i - 1 + segments) % segments];
                    Vector3d n2 = normals[i % segments];
                    double cos = n1 * n2;
                    // Where the two offset pieces cross; parallel pieces just shift.
                    shift = cos > -1 + 1e-9 ? (n1 + n2) * (1.0 / (1.0 + cos)) : n2;
                }
                Point3d q = local[i];
                result.Add(plane.PointAt(q.X + shift.X * distance, q.Y + shift.Y * distance, q.Z));
            }
            if (closed)
            {
                result.Add(result[0]);
            }
            return new Curve[] { new PolylineCurve(result) };
        }
    }

    /// <summary>A curve through points, its parameter the point index (0, 1, 2, ...).</summary>
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points)
            : base(points, IndexParameters(points.Count()))
        {
        }

        public Polyline ToPolyline()
        {
            return new Polyline(points);
        }
    }

    /// <summary>The curve kind that previews draw and bake (here straight pieces like every curve).</summary>
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points, IEnumerable<double> parameters)
            : base(points, parameters)
        {
        }
    }

    /// <summary>Points joined by straight pieces.</summary>
    public class Polyline : List<Point3d>
    {
        public Polyline()
        {
        }

        public Polyline(IEnumerable<Point3d> points)
            : base(points)
        {
        }

        /// <summary>The polyline as a curve, its parameter the point index; null with fewer than two points.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            return Count < 2 ? null : new NurbsCurve(this, Curve.IndexParameters(Count));
        }
    }
}
