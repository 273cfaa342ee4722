using System;
using System.Collections.Generic;
using System.Linq;
using CORE.Library.Geometries;
using CORE.Library.Units;
using g3;

namespace CORE.CFD.Kernel
{

    /// <summary>
    /// The RegBox extended box class with data attributes
    /// </summary>
    [Serializable]
    public class Box
    {
        private Library.Geometries.Vertex[] _vertices;
        private Library.Geometries.Vertex _origin;
        private Library.Geometries.Vertex _minCoor;
        private Library.Geometries.Vertex _maxCoor;
        private double _width;
        private double _height;
        private double _length;
        private bool _isValid;

        /// <summary>
        /// Get the raw 8 vertices that define the box, i.e. minX,minY,minZ;maxX,minY,minZ;minX,maxY,minZ;maxX,maxY,minZ;minX,minY,maxZ;maxX,minY,maxZ;minX,maxY,maxZ;maxX,maxY,maxZ;
        /// </summary>
        public Vertex[] Vertices
        {
            get { return _vertices; }
        }

        public Vertex Origin
        {
            get { return _origin; }
        }

        public Vertex Min
        {
            get { return _minCoor; }
        }


        public Vertex Max
        {
            get { return _maxCoor; }
        }

        public bool IsValid
        {
            get { return _isValid; }
        }
        [Newtonsoft.Json.JsonProperty]
        public double Width
        {
            get { return _width; }
            private set { _width = value; }
        }
        [Newtonsoft.Json.JsonProperty]
        public double Height
        {
            get { return _height; }
            private set { _height = value; }
        }
        [Newtonsoft.Json.JsonProperty]
        public double Length
        {
            get { return _length; }
            private set { _length = value; }
        }

        /// <summary>
        /// Constructor without any rotation / preset origin
        /// </summary>
        /// <param name="box"></param>
        public Box(Box box):this(box, box.Origin, 0)
        {
        }

        /// <summary>
        /// Constructor for setting a preset origin. The center of the box really.
        /// No Rotation
        /// </summary>
        /// <param name="box"></param>
        /// <param name="origin"></param>
        public Box(Box box, Vertex origin) : this(box,origin,0)
        {
        }

        /// <summary>
        /// Constructor on a new box object for setting origin and rotation angle around the center
        /// </summary>
        /// <param name="box"></param>
        /// <param name="origin"></param>
        /// <param name="angle"></param>
        public Box(Box box, Vertex origin, double angle)
        {
            // The copy gets its own vertices, moved from the source box's origin to the origin
            // given, and is then rotated about that origin.
            _vertices = box.Vertices.Select(v => new Vertex(v.X + origin.X - box.Origin.X, v.Y + origin.Y - box.Origin.Y, v.Z + origin.Z - box.Origin.Z)).ToArray();
            _origin = origin.CloneVertex();
            _isValid = box.IsValid;
            _minCoor = new Vertex();
            _maxCoor = new Vertex();
            FindMinMax(_vertices);
            Rotate(origin,angle);
            // The source's nominal sizes are restored after the rotation, as in the constructor
            // that builds a box from its sizes.
            _width = box.Width;
            _height = box.Height;
            _length = box.Length;
        }

        /// <summary>
        /// Constructor for setting origin and rotation angle around the center
        /// </summary>
        /// <param name="vertices"></param>
        public Box(List<Vertex> vertices) : this(vertices.ToArray())
        { }

        /// <summary>
        /// Constructor for setting origin and rotation angle around the center
        /// </summary>
        /// <param name="vertices"></param>
        public Box(Vertex[] vertices) : this(vertices, new Vertex()) { }


        /// <summary>
        /// Constructor for setting origin and rotation angle around the center
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="origin">Where the object is located relative to the indicated global origin</param>
        public Box(List<Vertex> vertices, Vertex origin) : this (vertices.ToArray(),origin) { }

        /// <summary>
        /// Constructor for setting origin and rotation angle around the center
        /// </summary>
        /// <param name="vertices"></param>
        /// <param name="origin">Where the object is located relative to the indicated global origin</param>
        // The case JSON reads a box back through this constructor: Min, Max and IsValid follow
        // from the vertices, and the sizes are set after it.
        [Newtonsoft.Json.JsonConstructor]
        public Box(Vertex[] vertices, Vertex origin)
        {
            _vertices = vertices;
            _origin = origin.CloneVertex();
            _isValid = true;
            _minCoor = new Vertex();
            _maxCoor = new Vertex();
            FindMinMax(vertices);

            // Min, max and the size values are worked out before this check, so even an invalid
            // box reports bounds from whatever vertices it was given.
            if (vertices.Length != 8)
            {
                _isValid = false;
                return;
            }
        }

        /// <summary>
        /// Creates a box without any rotation / origin
        /// </summary>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <param name="upstream"></param>
        /// <param name="downstream"></param>
        public Box(double height, double width, double upstream, double downstream) : this(new Vertex(),height,width,upstream,downstream)
        {
        }

        /// <summary>
        /// Creates a box with an origin (the center point really) but no rotation
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <param name="upstream"></param>
        /// <param name="downstream"></param>
        public Box(Vertex origin, double height, double width, double upstream, double downstream) : this(origin,height,width,upstream,downstream,0)
        {
        }

        /// <summary>
        /// Creates a box with a rotation angle, but no origin (the center is the global origin)
        /// </summary>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <param name="upstream"></param>
        /// <param name="downstream"></param>
        /// <param name="angle"></param>
        public Box(double height, double width, double upstream, double downstream, double angle) : this(new Vertex(), height, width, upstream, downstream,angle)
        {
        }

        /// <summary>
        /// Constructor for creating a box moved to a specified position and rotated around it's center. The angle is given in which direction to shoot the box (zx to xy orientation)
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="height"></param>
        /// <param name="width"></param>
        /// <param name="upstream"></param>
        /// <param name="downstream"></param>
        /// <param name="angle"></param>
        public Box(Vertex origin, double height, double width, double upstream, double downstream, double angle)
        {
            _origin = origin.CloneVertex();
            Vertex[] vert = new Vertex[8];
            double halfWidth = width / 2;
            double minX = origin.X - halfWidth;
            double maxX = origin.X + halfWidth;
            // Y runs downstream below the origin and upstream above it, so before rotation the
            // box's length lies along Y.
            double minY = origin.Y - downstream;
            double maxY = origin.Y + upstream;
            double minZ = 0;

            // Start from the ground level
            if (origin.Z < 0)
            {               
                minZ = origin.Z;
            }

            double maxZ = height;
            // A raised origin lifts the top by the height, while the floor stays at 0. For
            // example, origin Z of 5 and height 20 gives Z from 0 to 25.
            if (origin.Z > 0)
            {
                maxZ = origin.Z + height;
            }
            
            // Corner order: even indices are at max Y, and indices 4 to 7 repeat 0 to 3 at the
            // top. Callers index these corners, for example 0 and 2 as the two ends of the
            // upstream face.
            vert[0] = new Vertex(minX, maxY, minZ);
            vert[1] = new Vertex(minX, minY, minZ);
            vert[2] = new Vertex(maxX, maxY, minZ);
            vert[3] = new Vertex(maxX, minY, minZ);
            vert[4] = new Vertex(minX, maxY, maxZ);
            vert[5] = new Vertex(minX, minY, maxZ);
            vert[6] = new Vertex(maxX, maxY, maxZ);
            vert[7] = new Vertex(maxX, minY, maxZ);
            _vertices = vert;
            _isValid = true;

            _minCoor = new Vertex();
            _maxCoor = new Vertex();
            FindMinMax(vert);
            Rotate(origin, angle);
            // The nominal sizes are restored after the rotation, because FindMinMax sets the size
            // to the axis-aligned extent, which grows for angles that are not multiples of 90
            // degrees.
            _width = width;
            _length = upstream + downstream;
            _height = height;
        }

        /// <summary>
        /// Rotate the box in degrees around the center - origin
        /// </summary>
        /// <param name="origin">The point to rotate about (i.e. the center most likely</param>
        /// <param name="angle">The angle in degrees</param>
        /// <returns></returns>
        public bool Rotate(Vertex origin, double angle)
        {
            // This local value is never used; the rotation below uses the negated angle in degrees
            // about the Z axis, so a positive angle turns clockwise when seen from above.
            AngularUnit degrees = new AngularUnit("angle",-angle);
            Vector3d vector;

            for(int i = 0; i < _vertices.Length; i++)
            {
                vector = new Vector3d(_vertices[i].X, _vertices[i].Y, _vertices[i].Z);
                vector = MeshTransforms.Rotate(vector, new Vector3d(origin.X, origin.Y, origin.Z), Quaterniond.AxisAngleD(new Vector3d(0, 0, 1),-angle));
                _vertices[i] = new Vertex(vector.x, vector.y, vector.z);
            }

            // The stored origin is rotated about the same pivot, so it stays consistent with the
            // vertices.
            vector = new Vector3d(_origin.X, _origin.Y, _origin.Z);
            vector = MeshTransforms.Rotate(vector, new Vector3d(origin.X, origin.Y, origin.Z), Quaterniond.AxisAngleD(new Vector3d(0, 0, 1),-angle));
            _origin = new Vertex(vector.x, vector.y, vector.z);

            FindMinMax(_vertices);

            return true;
        }

        /// <summary>
        /// Recomputes axis-aligned bounds and overwrites width, length and height with those
        /// extents. An empty array leaves min at MaxValue and max at MinValue.
        /// </summary>
        private bool FindMinMax(Vertex[] vertices)
        {
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;

            foreach(Vertex vertex in vertices)
            {
                if (vertex.X < minX)
                    minX = vertex.X;
                if (vertex.X > maxX)
                    maxX = vertex.X;
                if (vertex.Y < minY)
                    minY = vertex.Y;
                if (vertex.Y > maxY)
                    maxY = vertex.Y;
                if (vertex.Z < minZ)
                    minZ = vertex.Z;
                if (vertex.Z > maxZ)
                    maxZ = vertex.Z;
            }

            _minCoor = new Vertex(minX, minY, minZ);
            _maxCoor = new Vertex(maxX, maxY, maxZ);

            _width = maxX - minX;
            _length = maxY - minY;
            _height = maxZ - minZ;

            return true;
        }
    }
}
