// Stand-in replacement for geometry3Sharp (g3): only the members the kernel calls, written from its callers.
// Frames, quaternion rotations and the MeshTransforms helpers.
using System;

namespace g3
{
    /// <summary>
    /// A coordinate frame: an origin and three orthonormal axes X, Y, Z.
    /// </summary>
    public struct Frame3f
    {
        /// <summary>
        /// The frame's origin.
        /// </summary>
        public Vector3f Origin;

        private Vector3d _x;
        private Vector3d _y;
        private Vector3d _z;

        /// <summary>
        /// A frame at origin whose Z axis points along setZ (normalised); X and Y are chosen
        /// perpendicular to it, and a Z of (0, 0, 1) gives X = (1, 0, 0), Y = (0, 1, 0).
        /// </summary>
        public Frame3f(Vector3f origin, Vector3f setZ)
            : this((Vector3d)origin, (Vector3d)setZ)
        {
        }

        /// <summary>
        /// A frame at origin whose Z axis points along setZ (normalised).
        /// </summary>
        public Frame3f(Vector3d origin, Vector3d setZ)
        {
            Origin = new Vector3f(origin);
            _z = setZ.Normalized;
            if (_z.Length == 0)
            {
                _z = new Vector3d(0, 0, 1);
            }
            // The world axis least aligned with Z gives a stable perpendicular.
            double ax = Math.Abs(_z.x), ay = Math.Abs(_z.y), az = Math.Abs(_z.z);
            Vector3d helper = ax <= ay && ax <= az ? new Vector3d(1, 0, 0)
                : (ay <= az ? new Vector3d(0, 1, 0) : new Vector3d(0, 0, 1));
            _y = Vector3d.Cross(_z, helper).Normalized;
            _x = Vector3d.Cross(_y, _z);
        }

        private Frame3f(Vector3f origin, Vector3d x, Vector3d y, Vector3d z)
        {
            Origin = origin;
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>
        /// The frame's Z axis (unit length).
        /// </summary>
        public Vector3f Z
        {
            get { return new Vector3f(_z); }
        }

        /// <summary>
        /// Projects p into the plane through the origin normal to axis nNormal (0 = X, 1 = Y,
        /// 2 = Z) and returns its coordinates along the two other axes, in axis order.
        /// </summary>
        public Vector2f ToPlaneUV(Vector3f p, int nNormal)
        {
            if (nNormal < 0 || nNormal > 2)
            {
                throw new ArgumentOutOfRangeException(nameof(nNormal));
            }
            Vector3d d = Vector3d.Sub(p, Origin);
            Vector3d u = nNormal == 0 ? _y : _x;
            Vector3d v = nNormal == 2 ? _y : _z;
            return new Vector2f((float)Vector3d.Dot(d, u), (float)Vector3d.Dot(d, v));
        }

        /// <summary>
        /// This frame rotated by q about the point origin.
        /// </summary>
        internal Frame3f Rotated(Vector3d origin, Quaterniond q)
        {
            Vector3d o = MeshTransforms.Rotate(Origin, origin, q);
            return new Frame3f(new Vector3f(o), q.Rotate(_x), q.Rotate(_y), q.Rotate(_z));
        }
    }

    /// <summary>
    /// A unit quaternion used as a rotation.
    /// </summary>
    public struct Quaterniond
    {
        private double _x;
        private double _y;
        private double _z;
        private double _w;

        /// <summary>
        /// The rotation by angleDeg degrees about axis, counter-clockwise when looking down the
        /// axis towards its start (right-hand rule).
        /// </summary>
        public static Quaterniond AxisAngleD(Vector3d axis, double angleDeg)
        {
            Vector3d a = axis.Normalized;
            double half = 0.5 * angleDeg * Math.PI / 180.0;
            double s = Math.Sin(half);
            return new Quaterniond { _x = a.x * s, _y = a.y * s, _z = a.z * s, _w = Math.Cos(half) };
        }

        /// <summary>
        /// Rotates the vector v (about the coordinate origin).
        /// </summary>
        internal Vector3d Rotate(Vector3d v)
        {
            Vector3d q = new Vector3d(_x, _y, _z);
            Vector3d t = 2.0 * Vector3d.Cross(q, v);
            return v + _w * t + Vector3d.Cross(q, t);
        }
    }

    /// <summary>
    /// Rotations of points and frames, and translation of meshes.
    /// </summary>
    public static class MeshTransforms
    {
        /// <summary>
        /// pos rotated by q about the point origin.
        /// </summary>
        public static Vector3d Rotate(Vector3d pos, Vector3d origin, Quaterniond q)
        {
            return origin + q.Rotate(Vector3d.Sub(pos, origin));
        }

        /// <summary>
        /// The frame rotated by q about the point origin: its origin moves, its axes turn.
        /// </summary>
        public static Frame3f Rotate(Frame3f f, Vector3d origin, Quaterniond q)
        {
            return f.Rotated(origin, q);
        }

        /// <summary>
        /// Moves every vertex of the mesh by v, in place.
        /// </summary>
        public static void Translate(DMesh3 mesh, Vector3d v)
        {
            mesh.TranslateVertices(v);
        }
    }
}
