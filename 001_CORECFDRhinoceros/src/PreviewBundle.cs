/*
 * Holds a group of meshes, curves and 3D texts, keeps a bounding box that grows as items are
 * added, and draws or bakes them when asked. Each Add stores its item under a new Guid, and a
 * text's colour goes under the same key in a second dictionary. Draw renders the geometry and then
 * the texts in one pass. Bake pushes meshes, and optionally curves, into a document. Purge empties
 * every dictionary and resets the box, so the same bundle can be filled again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System.Drawing;
using CORE.CFD.ViewModels;

namespace CORE.CFD.Rhinoceros
{
    /// <summary>
    /// This class allows a group of Rhino geometry or text to be added to a Display Conduit.
    /// </summary>
    public class PreviewBundle
    {
        /// <summary>
        /// Keys are made fresh on every Add, so adding the same object twice gives two separate
        /// entries.
        /// </summary>
        Dictionary<Guid, GeometryBase> BaseObjects;
        Dictionary<Guid, Text3d> TextObjects;
        /// <summary>
        /// Shares its keys with TextObjects; a text finds its colour only through the key that Add
        /// wrote into both.
        /// </summary>
        Dictionary<Guid,Color> TextColours;
        /// <summary>
        /// The union of the boxes of everything added since construction or the last Purge; the
        /// conduit feeds it into zoom extents.
        /// </summary>
        public BoundingBox BoundingBox { get; private set; }

        public PreviewBundle()
        {
            BaseObjects = new Dictionary<Guid, GeometryBase>();
            TextObjects = new Dictionary<Guid, Text3d>();
            TextColours = new Dictionary<Guid, Color>();

            // White is used both for mesh wires and as the diffuse colour of the shaded material,
            // so the two stay the same colour.
            m_color = Color.White;
            m_material = new DisplayMaterial();
            m_material.Diffuse = m_color;
            BoundingBox = new BoundingBox();
            // Every curve is drawn dark gray at a thickness of 2, whatever its kind.
            e_color = Color.DarkGray;
            e_thickness = 2;

        }

        public void Draw(DrawEventArgs e)
        {


            // Texts are drawn after the geometry in the same call, so the per-frame order is fixed
            // here.
            DrawBaseObjects(e);
            DrawTextObjects(e);
            
        }


        /// <summary>
        /// This allows a geometry bae to be added to the bundle.
        /// </summary>
        /// <param name="obj"></param>
        public void Add(GeometryBase obj)
        {
            // A null object is ignored before any key or box change, so it leaves the bounding box
            // as it was.
            Guid newkey = Guid.NewGuid();

            if (obj != null)
            {
                if (!BaseObjects.ContainsKey(newkey))
                {
                    BaseObjects.Add(newkey, obj);
                }
                else
                {
                    BaseObjects[newkey]  = obj;
                }

                // update bounding box
                BoundingBox = BoundingBox.Union(BoundingBox, obj.GetBoundingBox(false));
            }
        }
        /// <summary>
        /// This allows Text to be added to the bundle.
        /// </summary>
        /// <param name="text"></param>
        public void Add(Text3d text, Color colour)
        {
            // The same key is used for the text and its colour, which is how DrawTextObjects pairs
            // them later; a null text stores neither.
            Guid newkey = Guid.NewGuid();

            if (text != null)
            {
                if (!TextObjects.ContainsKey(newkey))
                {
                    TextObjects.Add(newkey, text);
                }
                else
                {
                    TextObjects[newkey] = text;
                }

                if(!TextColours.ContainsKey(newkey))
                {
                    TextColours.Add(newkey, colour);
                }
                else
                {
                    TextColours[newkey] = colour;
                }


                // update bounding box
                BoundingBox = BoundingBox.Union(BoundingBox, text.BoundingBox);
            }
        }


        // reset bundle and bounding box
        public void Purge()
        {
            // All three dictionaries are cleared together so that no colour is left without its
            // text.
            BaseObjects.Clear();
            TextObjects.Clear();
            TextColours.Clear();
            // Resetting the box here means zoom extents no longer reaches geometry that has been
            // purged.
            BoundingBox = new BoundingBox();
        }

        private readonly Color m_color;
        private readonly DisplayMaterial m_material;

        private readonly Color e_color;
        private readonly int e_thickness;


        private void DrawBaseObjects(DrawEventArgs e)
        {
            // Dispatch uses the runtime type name, with every curve (NurbsCurve, PolylineCurve,
            // ArcCurve, LineCurve, PolyCurve) read as Curve; Breps or surfaces fall through and are
            // not drawn.
            foreach (KeyValuePair<Guid, GeometryBase> keyValue in BaseObjects)
            {
                string s_type = keyValue.Value is Curve ? "Rhino.Geometry.Curve" : keyValue.Value.GetType().FullName;
                GeometryBase geometry = keyValue.Value;

                RhinoViewport vp = e.Display.Viewport;

                switch (s_type)
                {
                    case "Rhino.Geometry.Mesh":

                        Mesh mesh = (Mesh)geometry;
                        // The display mode name is compared in lower case, so a mode named
                        // "Wireframe" in any casing shows only mesh edges.
                        if (vp.DisplayMode != null && vp.DisplayMode.EnglishName.ToLower() == "wireframe")
                        {
                            e.Display.DrawMeshWires(mesh, m_color);
                        }
                        else
                        {
                            // Meshes that carry vertex colours are drawn with those colours;
                            // meshes without them fall back to the plain white material.
                            if(mesh.VertexColors != null && mesh.VertexColors.Count>0)
                            {
                                e.Display.DrawMeshFalseColors(mesh);
                            }
                            else
                            {
                                e.Display.DrawMeshShaded(mesh, m_material);
                            }
                            
                        }
                        break;

                    case "Rhino.Geometry.NurbsCurve":
                    case "Rhino.Geometry.Curve":
                        Curve c = (Curve)geometry;

                        e.Display.DrawCurve(c, e_color, e_thickness);
                        break;
                }
            }


        }

        private void DrawTextObjects(DrawEventArgs e)
        {
            foreach (KeyValuePair<Guid, Text3d> keyValue in TextObjects)
            {
                Guid guid = keyValue.Key;
             
                Text3d text = keyValue.Value;

                // Black is used if no colour was stored under this key.
                Color colour = System.Drawing.Color.Black;
                if (TextColours.ContainsKey(guid))
                {
                    colour = TextColours[guid];
                }

                RhinoViewport vp = e.Display.Viewport;

                e.Display.Draw3dText(text, colour);
            }

        }

        /// <summary>
        /// Type matching mirrors DrawBaseObjects, so only meshes and curves of any kind are baked;
        /// drawMeshesOnly skips the curves.
        /// </summary>
        public void Bake(RhinoDoc doc, bool drawMeshesOnly)
        {
            foreach (KeyValuePair<Guid, GeometryBase> keyValue in BaseObjects)
            {
                string s_type = keyValue.Value is Curve ? "Rhino.Geometry.Curve" : keyValue.Value.GetType().FullName;
                GeometryBase geometry = keyValue.Value;
                switch (s_type)
                {
                    case "Rhino.Geometry.Mesh":
                        Mesh mesh = (Mesh)geometry;
                        // AddMesh and AddCurve return Guid.Empty when the add fails; views are
                        // redrawn only after a successful add, once for each baked object.
                        Guid meshID = doc.Objects.AddMesh(mesh);
                        if (meshID != Guid.Empty)
                        {
                            doc.Views.Redraw();
                        }
                        break;

                    case "Rhino.Geometry.NurbsCurve":
                    case "Rhino.Geometry.Curve":
                        // With drawMeshesOnly set, curves are skipped here, but the loop still
                        // goes on baking the meshes.
                        if (!drawMeshesOnly)
                        {
                            Curve c = (Curve)geometry;

                            Guid curveID = doc.Objects.AddCurve(c);
                            if (curveID != Guid.Empty)
                            {
                                doc.Views.Redraw();
                            }
                        }
                        break;
                }
            }
        }
    }
}
