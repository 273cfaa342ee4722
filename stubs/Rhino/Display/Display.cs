// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>
    /// Draws extra things in the views. Setting Enabled to true registers the conduit with the
    /// views of the document active at that moment (one document is one Rhino session here);
    /// <see cref="Rhino.DocObjects.Tables.ViewTable.Redraw"/> then runs it on every frame.
    /// </summary>
    public class DisplayConduit
    {
        private RhinoDoc document;
        private bool enabled;

        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (value == enabled)
                {
                    return;
                }
                enabled = value;
                if (value)
                {
                    document = RhinoDoc.ActiveDoc;
                    document?.Views.conduits.Add(this);
                }
                else
                {
                    document?.Views.conduits.Remove(this);
                    document = null;
                }
            }
        }

        protected virtual void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
        }

        /// <summary>Only run by a zoom to extents, which the stand-in never does.</summary>
        protected virtual void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e)
        {
        }

        protected virtual void PreDrawObjects(DrawEventArgs e)
        {
        }

        protected virtual void PostDrawObjects(DrawEventArgs e)
        {
        }

        protected virtual void DrawForeground(DrawEventArgs e)
        {
        }

        /// <summary>One frame: the bounding box, then the drawing passes in Rhino's order.</summary>
        internal void DrawFrame(CalculateBoundingBoxEventArgs boxArgs, DrawEventArgs drawArgs)
        {
            CalculateBoundingBox(boxArgs);
            PreDrawObjects(drawArgs);
            PostDrawObjects(drawArgs);
            DrawForeground(drawArgs);
        }
    }

    /// <summary>What a conduit is handed while a frame is drawn.</summary>
    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(DisplayPipeline display, RhinoDoc doc)
        {
            Display = display;
            RhinoDoc = doc;
        }

        public DisplayPipeline Display { get; }
        public RhinoViewport Viewport => Display.Viewport;
        public RhinoDoc RhinoDoc { get; }
    }

    /// <summary>Collects the box that the conduits' geometry takes up.</summary>
    public class CalculateBoundingBoxEventArgs : DrawEventArgs
    {
        internal CalculateBoundingBoxEventArgs(DisplayPipeline display, RhinoDoc doc)
            : base(display, doc)
        {
        }

        /// <summary>The union of the boxes included so far.</summary>
        internal BoundingBox BoundingBox { get; private set; }

        public void IncludeBoundingBox(BoundingBox box)
        {
            BoundingBox = BoundingBox.Union(BoundingBox, box);
        }
    }

    /// <summary>One call made on the display pipeline: the method's name and its arguments.</summary>
    public class DrawCall
    {
        internal DrawCall(string method, object[] arguments)
        {
            Method = method;
            Arguments = arguments;
        }

        public string Method { get; }
        public object[] Arguments { get; }

        public override string ToString()
        {
            return Method + "(" + string.Join(", ", Arguments.Select(a => a == null ? "null" : a.ToString())) + ")";
        }
    }

    /// <summary>
    /// A recording display pipeline: every draw call of one frame is kept, in order, in
    /// <see cref="Calls"/>. The view holds the pipeline of its last frame.
    /// </summary>
    public class DisplayPipeline
    {
        internal DisplayPipeline(RhinoViewport viewport)
        {
            Viewport = viewport;
        }

        public RhinoViewport Viewport { get; }

        /// <summary>The calls of the frame, in the order they were made.</summary>
        public List<DrawCall> Calls { get; } = new List<DrawCall>();

        private void Record(string method, params object[] arguments)
        {
            Calls.Add(new DrawCall(method, arguments));
        }

        public void DrawMeshWires(Mesh mesh, Color color)
        {
            Record(nameof(DrawMeshWires), mesh, color);
        }

        public void DrawMeshFalseColors(Mesh mesh)
        {
            Record(nameof(DrawMeshFalseColors), mesh);
        }

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material)
        {
            Record(nameof(DrawMeshShaded), mesh, material);
        }

        public void DrawCurve(Curve curve, Color color, int thickness)
        {
            Record(nameof(DrawCurve), curve, color, thickness);
        }

        public void Draw3dText(Text3d text, Color color)
        {
            Record(nameof(Draw3dText), text, color);
        }

        public void DrawBitmap(DisplayBitmap bitmap, int left, int top)
        {
            Record(nameof(DrawBitmap), bitmap, left, top);
        }

        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor)
        {
            Record(nameof(Draw2dRectangle), rectangle, strokeColor, thickness, fillColor);
        }

        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height)
        {
            Record(nameof(Draw2dText), text, color, screenCoordinate, middleJustified, height);
        }

        public void Draw2dLine(PointF from, PointF to, Color color, float thickness)
        {
            Record(nameof(Draw2dLine), from, to, color, thickness);
        }
    }

    /// <summary>Kinds of viewports.</summary>
    public enum ViewportType
    {
        Standard,
        DetailViewport,
        PageViewMainViewport
    }

    /// <summary>A display mode, known by its English name.</summary>
    public class DisplayModeDescription
    {
        internal DisplayModeDescription(string englishName)
        {
            EnglishName = englishName;
        }

        public string EnglishName { get; }
    }

    /// <summary>The one viewport of a view: standard, shaded, 1200 by 800 pixels.</summary>
    public class RhinoViewport
    {
        internal RhinoViewport(RhinoView parent)
        {
            ParentView = parent;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public RhinoView ParentView { get; }
        public ViewportType ViewportType => ViewportType.Standard;
        public DisplayModeDescription DisplayMode { get; } = new DisplayModeDescription("Shaded");
        public Rectangle Bounds => new Rectangle(0, 0, ParentView.Size.Width, ParentView.Size.Height);

        /// <summary>The viewport's pixel rectangle (top 0, bottom the height) and depth range.</summary>
        public bool GetScreenPort(out int left, out int bottom, out int right, out int top, out int near, out int far)
        {
            left = 0;
            right = ParentView.Size.Width;
            top = 0;
            bottom = ParentView.Size.Height;
            near = 0;
            far = 1;
            return true;
        }
    }

    /// <summary>A view of the document; it keeps the recording pipeline of its last frame.</summary>
    public class RhinoView
    {
        internal RhinoView()
        {
            ActiveViewport = new RhinoViewport(this);
            DisplayPipeline = new DisplayPipeline(ActiveViewport);
        }

        public RhinoViewport ActiveViewport { get; }
        public Guid ActiveViewportID => ActiveViewport.Id;
        public Size Size => new Size(1200, 800);

        /// <summary>The pipeline of the last frame drawn (empty before the first redraw).</summary>
        public DisplayPipeline DisplayPipeline { get; internal set; }
    }

    /// <summary>Shading colours for a previewed mesh.</summary>
    public class DisplayMaterial
    {
        public DisplayMaterial()
        {
        }

        public DisplayMaterial(Color diffuse)
        {
            Diffuse = diffuse;
        }

        public Color Diffuse { get; set; }
    }

    /// <summary>A bitmap to be drawn in screen space; it holds its own copy of the image, as Rhino's does.</summary>
    public class DisplayBitmap : IDisposable
    {
        private readonly Bitmap bitmap;

        public DisplayBitmap(Bitmap bitmap)
        {
            this.bitmap = new Bitmap(bitmap);
        }

        /// <summary>The copy of the image (not in RhinoCommon: kept so that a recorded frame can be looked at).</summary>
        public Bitmap Bitmap => bitmap;

        /// <summary>Releases the copy.</summary>
        public void Dispose()
        {
            bitmap.Dispose();
        }

        public override string ToString()
        {
            return "DisplayBitmap " + bitmap.Width + "x" + bitmap.Height;
        }
    }

    /// <summary>Text placed in a plane in world space.</summary>
    public class Text3d
    {
        public Text3d(string text, Plane plane, double height)
        {
            Text = text;
            TextPlane = plane;
            Height = height;
        }

        public string Text { get; }
        public Plane TextPlane { get; }
        public double Height { get; }
        public TextHorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>The box around the text, each character taken as 0.6 of the height wide.</summary>
        public BoundingBox BoundingBox
        {
            get
            {
                double width = 0.6 * Height * (Text ?? "").Length;
                double left = HorizontalAlignment == TextHorizontalAlignment.Center ? -width / 2 : HorizontalAlignment == TextHorizontalAlignment.Right ? -width : 0;
                Plane p = TextPlane;
                return BoundingBox.FromPoints(new[] { p.PointAt(left, 0), p.PointAt(left + width, 0), p.PointAt(left, Height), p.PointAt(left + width, Height) });
            }
        }

        public override string ToString()
        {
            return "Text3d \"" + Text + "\"";
        }
    }
}
