// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    /// <summary>The objects of a document, in the order they were added.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc document;
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            document = doc;
        }

        public int Count => objects.Count;

        private Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null)
            {
                return Guid.Empty;
            }
            RhinoObject added = new RhinoObject(geometry, attributes);
            objects.Add(added);
            return added.Id;
        }

        /// <summary>Adds a mesh (on layer 0 without attributes); returns its id.</summary>
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null)
        {
            return Add(mesh, attributes);
        }

        public Guid AddBrep(Brep brep, ObjectAttributes attributes = null)
        {
            return Add(brep, attributes);
        }

        public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes = null)
        {
            return Add(extrusion, attributes);
        }

        public Guid AddPoint(Point3d point, ObjectAttributes attributes = null)
        {
            return Add(new Rhino.Geometry.Point(point), attributes);
        }

        public Guid AddCurve(Curve curve)
        {
            return Add(curve, null);
        }

        /// <summary>The object with the id; null when there is none.</summary>
        public RhinoObject FindId(Guid id)
        {
            return objects.FirstOrDefault(o => o.Id == id);
        }

        /// <summary>The objects on the first undeleted layer with the name (none when there is no such layer).</summary>
        public RhinoObject[] FindByLayer(string layerName)
        {
            Layer layer = document.Layers.FirstOrDefault(l => !l.IsDeleted && l.Name == layerName);
            if (layer == null)
            {
                return new RhinoObject[0];
            }
            return objects.Where(o => o.Attributes.LayerIndex == layer.Index).ToArray();
        }

        public bool Delete(Guid objectId, bool quiet)
        {
            return objects.RemoveAll(o => o.Id == objectId) > 0;
        }

        internal void DeleteOnLayer(int layerIndex)
        {
            objects.RemoveAll(o => o.Attributes.LayerIndex == layerIndex);
        }

        public IEnumerator<RhinoObject> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The layers of a document by index, deleted ones included.</summary>
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly RhinoDoc document;
        private readonly List<Layer> layers = new List<Layer>();

        internal LayerTable(RhinoDoc doc)
        {
            document = doc;
        }

        public int Count => layers.Count;

        /// <summary>The layer at the index; null when out of range.</summary>
        public Layer FindIndex(int index)
        {
            return index >= 0 && index < layers.Count ? layers[index] : null;
        }

        /// <summary>Adds a layer; returns its index, or -1 when an undeleted layer has the name already.</summary>
        public int Add(string layerName, Color layerColor)
        {
            if (string.IsNullOrEmpty(layerName) || layers.Any(l => !l.IsDeleted && l.Name == layerName))
            {
                return -1;
            }
            layers.Add(new Layer(layerName, layerColor, layers.Count));
            return layers.Count - 1;
        }

        /// <summary>Deletes the layer and the objects on it; the layer stays in the table, marked deleted.</summary>
        public bool Delete(int layerIndex, bool quiet)
        {
            Layer layer = FindIndex(layerIndex);
            if (layer == null || layer.IsDeleted)
            {
                return false;
            }
            layer.IsDeleted = true;
            document.Objects.DeleteOnLayer(layerIndex);
            return true;
        }

        public IEnumerator<Layer> GetEnumerator()
        {
            return layers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>The document's one view and the conduits that draw in it.</summary>
    public class ViewTable
    {
        private readonly RhinoDoc document;
        internal readonly List<DisplayConduit> conduits = new List<DisplayConduit>();

        internal ViewTable(RhinoDoc doc)
        {
            document = doc;
        }

        public RhinoView ActiveView { get; } = new RhinoView();

        /// <summary>
        /// Draws a frame: a new recording pipeline becomes the active view's
        /// <see cref="RhinoView.DisplayPipeline"/>, and every enabled conduit draws into it.
        /// </summary>
        public void Redraw()
        {
            DisplayPipeline display = new DisplayPipeline(ActiveView.ActiveViewport);
            ActiveView.DisplayPipeline = display;
            CalculateBoundingBoxEventArgs boxArgs = new CalculateBoundingBoxEventArgs(display, document);
            DrawEventArgs drawArgs = new DrawEventArgs(display, document);
            foreach (DisplayConduit conduit in conduits.ToList())
            {
                conduit.DrawFrame(boxArgs, drawArgs);
            }
        }
    }
}
