using CORE.CFD.Kernel;
using CORE.CFD.Kernel.Colour;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CORE.CFD.Rhinoceros
{
    /// <summary>
    /// This class allows any geometry or text to displayed in the active viewport.
    /// </summary>
    public class CoreCFDDisplayConduit : DisplayConduit
    {

        //properties
        private List<PreviewBundle> OutputBundles { get; set; }
        /// <summary>
        /// Keeps only the last frame's bitmap, which the next DrawForeground call that shows the
        /// legend releases and replaces.
        /// </summary>
        private PreviewLegend Legend { get; set; }

        /// <summary>
        /// Legend range only; geometry colours are not derived from these values, so they must be
        /// set to match the meshes already added.
        /// </summary>
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public string Variable { get; set; }
        public string Units { get; set; }
        /// <summary>
        /// Public field rather than property; the legend samples it on every foreground draw, so
        /// replacing it takes effect on the next redraw.
        /// </summary>
        public CORE.CFD.Kernel.Colour.Gradient m_Gradient = CORE.CFD.Kernel.Colour.Gradient.Default();
        /// <summary>
        /// Last writer wins: each Add call overwrites this with its own legend flag, and only Purge
        /// resets it to false.
        /// </summary>
        private bool showLegend;
       

        public CoreCFDDisplayConduit()
        {
            //Important to enable the conduit
            Enabled = true;

            // One bundle is created per added item, so this list grows with every Add and is never
            // shrunk, even by Purge.
            OutputBundles = new List<PreviewBundle>();
            Legend = new PreviewLegend();
        }
       


        /// <summary>
        /// This allows a geometry base object to be added to the conduit.
        /// </summary>
        /// <param name="Geometry"></param>
        public void Add(GeometryBase Geometry,bool legend)
        {

            // A failing add is silently dropped, leaving earlier bundles and the legend flag
            // unchanged.
            try
            {
                PreviewBundle bundle = new PreviewBundle();
                bundle.Add(Geometry);

                OutputBundles.Add(bundle);
                // Set only after the bundle is stored, so a thrown exception leaves the previous
                // flag in place.
                showLegend = legend;
            }
            catch (Exception e)
            {
                return;
            }

        }
        /// <summary>
        /// An empty list adds nothing and leaves the legend flag as it was, but still triggers a
        /// redraw.
        /// </summary>
        public void Add(List<GeometryBase> Geometries, bool legend)
        {
            foreach (GeometryBase geo in Geometries)
            {
                Add(geo, legend);
               
            }
            // Redraws once after the whole batch instead of once per geometry.
            Redraw();

        }

        /// <summary>
        /// This allows text to be added to the conduit.
        /// </summary>
        /// <param name="Text"></param>
        public void Add(Text3d Text, Color Colour, bool legend)
        {
            try
            {
                PreviewBundle bundle = new PreviewBundle();
                bundle.Add(Text, Colour);

                OutputBundles.Add(bundle);
                showLegend = legend;
            }
            catch (Exception e)
            {
                return;
            }
        }
        /// <summary>
        /// This allows text to be added to the conduit. Variable colours indicate whether the text is red (danger)
        /// </summary>
        /// <param name="Texts"></param>
        public void Add(List<Text3d> Texts, List<Color> Colour, bool legend)
        {
            // Iterates over the texts, so extra colours are ignored.
            for (int i = 0; i < Texts.Count; i++)
            {
                //extract first text
                Text3d curText = Texts[i];
                //extract first colour if big enough otherwise plum black
                Color curColor = Color.Black;
                // Colours are used only when both counts match exactly; any mismatch, shorter or
                // longer, makes every text black.
                if(Texts.Count == Colour.Count)
                {
                    curColor = Colour[i];
                }
                Add(curText, curColor,legend);
            }
            Redraw();
        }

        /// <summary>
        /// This bakes all the geometry in the conduit into the active document.
        /// </summary>
        /// <param name="doc"></param>
        public void Bake(RhinoDoc doc, bool drawMeshesOnly)
        {
            // Baking does not clear the preview, so the geometry stays drawn on top of the new
            // document objects until Purge.
            OutputBundles.ForEach(o => o.Bake(doc,drawMeshesOnly));
        }

        /// <summary>
        /// Remove all preview geometry from this instance of the display conduit.
        /// </summary>
        public void Purge()   
        {
            // Empties each bundle but keeps the empty bundles in the list, so their empty boxes
            // still reach the bounding-box union.
            OutputBundles.ForEach(o => o.Purge());
            Redraw();
            // Cleared after the redraw request, so a frame drawn in between can still show the
            // legend once.
            showLegend = false;
        }

        /// <summary>
        /// Redraw the screen.
        /// </summary>
        public void Redraw()
        {
            // No document open means no redraw; the conduit state still changes.
            RhinoDoc.ActiveDoc?.Views.Redraw();
        }


        /// <summary>
        /// This method is used to calculate the bounding box of all the preview objects.
        /// Add the display conduit bounding box to the bounding box to be used in situations such as zoom extents.
        /// </summary>
        /// <param name="e"></param>
        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            // Both overrides add every bundle box so that zoom extents includes the preview
            // geometry, which is not in the document.
            base.CalculateBoundingBox(e);
            foreach (PreviewBundle o in OutputBundles)
            {
                e.IncludeBoundingBox(o.BoundingBox);
            }
        }

        protected override void CalculateBoundingBoxZoomExtents(CalculateBoundingBoxEventArgs e)
        {
            base.CalculateBoundingBoxZoomExtents(e);
            foreach (PreviewBundle o in OutputBundles)
            {
                e.IncludeBoundingBox(o.BoundingBox);
            }
        }

        /// <summary>
        /// This method is used to draw all the preview objects.
        /// </summary>
        /// <param name="e"></param>
        protected override void PreDrawObjects(DrawEventArgs e)
        {
            // Drawn before document objects so real objects appear over the preview where they
            // overlap.
            base.PreDrawObjects(e);

            foreach (PreviewBundle o in OutputBundles)
            {
                o.Draw(e);
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            base.PostDrawObjects(e);
        }

        protected override void DrawForeground(DrawEventArgs e)
        {
            base.DrawForeground(e);

            int left, bottom, right, top, near, far;
            e.Viewport.GetScreenPort(out left, out bottom, out right, out top, out near, out far);
            int viewport_width = e.Viewport.ParentView.Size.Width;
            int viewport_height = e.Viewport.ParentView.Size.Height;
            
            // Only the active, standard viewport gets the legend; other viewports and non-standard
            // views (page layouts) draw geometry without it.
            if (showLegend && e.Viewport.Id == e.RhinoDoc.Views.ActiveView.ActiveViewportID&& e.Viewport.ViewportType ==  ViewportType.Standard)
            {
                // Comfort legends treat MaxValue as the highest label index, so it must stay
                // within the chosen label list.
                Legend.Draw(m_Gradient, MinValue, MaxValue, Variable, Units, e);
            }
            
        }


    }

   
   
}
