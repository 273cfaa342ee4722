// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>Kinds of document objects, used as pick filters.</summary>
    [Flags]
    public enum ObjectType : uint
    {
        None = 0,
        Point = 1,
        Curve = 4,
        Brep = 16,
        Mesh = 32,
        Extrusion = 1073741824
    }

    /// <summary>How text lines up with its plane's origin.</summary>
    public enum TextHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>The properties of a document object; here its layer.</summary>
    public class ObjectAttributes
    {
        /// <summary>Index of the object's layer in the layer table (0 unless set).</summary>
        public int LayerIndex { get; set; }
    }

    /// <summary>A document object: an id, its geometry (kept as given) and its attributes.</summary>
    public class RhinoObject
    {
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes ?? new ObjectAttributes();
            if (geometry is Rhino.Geometry.Point)
            {
                ObjectType = ObjectType.Point;
            }
            else if (geometry is Curve)
            {
                ObjectType = ObjectType.Curve;
            }
            else if (geometry is Rhino.Geometry.Brep)
            {
                ObjectType = ObjectType.Brep;
            }
            else if (geometry is Rhino.Geometry.Mesh)
            {
                ObjectType = ObjectType.Mesh;
            }
            else if (geometry is Extrusion)
            {
                ObjectType = ObjectType.Extrusion;
            }
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        public ObjectType ObjectType { get; }
    }

    /// <summary>A reference to an object of the active document, by id.</summary>
    public class ObjRef
    {
        public ObjRef(Guid id)
        {
            ObjectId = id;
        }

        public Guid ObjectId { get; }

        /// <summary>The object's point; null when it is missing or not a point.</summary>
        public Rhino.Geometry.Point Point()
        {
            return Find()?.Geometry as Rhino.Geometry.Point;
        }

        /// <summary>The object's mesh; null when it is missing or not a mesh.</summary>
        public Rhino.Geometry.Mesh Mesh()
        {
            return Find()?.Geometry as Rhino.Geometry.Mesh;
        }

        /// <summary>The object's brep (an extrusion as a brep); null when it is missing or neither.</summary>
        public Rhino.Geometry.Brep Brep()
        {
            GeometryBase geometry = Find()?.Geometry;
            if (geometry is Extrusion extrusion)
            {
                return extrusion.ToBrep();
            }
            return geometry as Rhino.Geometry.Brep;
        }

        private RhinoObject Find()
        {
            return RhinoDoc.ActiveDoc?.Objects.FindId(ObjectId);
        }
    }

    /// <summary>A layer of the document.</summary>
    public class Layer
    {
        internal Layer(string name, Color color, int index)
        {
            Name = name;
            Color = color;
            Index = index;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public Color Color { get; }
        public int Index { get; }

        /// <summary>Deleted layers stay in the table at their index.</summary>
        public bool IsDeleted { get; internal set; }
    }
}
