using System;
using System.Collections.Generic;

namespace CORE.Library.Geometries
{
    /// <summary>
    /// A plane through an origin with a normal. The plane keeps its own copy of the origin, so
    /// moving or rotating it leaves the vertex it was made from unchanged.
    /// </summary>
    [Serializable]
    public class Plane
    {
        public Vertex Origin { get; set; } = new Vertex();
        public Vector Normal { get; set; } = Vector.ZBasis;

        public Plane() { }

        public Plane(Vector normal, Vertex origin)
        {
            Normal = new Vector(normal.X, normal.Y, normal.Z);
            Origin = origin.CloneVertex();
        }

        /// <summary>Moves the plane's origin in place.</summary>
        public void Move(Vector move)
        {
            Origin.X += move.X;
            Origin.Y += move.Y;
            Origin.Z += move.Z;
        }
    }

    /// <summary>An open or closed polyline through its vertices in order.</summary>
    [Serializable]
    public class Polyline
    {
        public List<Vertex> Vertices { get; } = new List<Vertex>();
    }
}
