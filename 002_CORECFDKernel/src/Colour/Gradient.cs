using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CORE.CFD.Kernel.Colour
{
    [Serializable]
    public class Gradient
    {
        private System.Collections.Generic.List<Grip> m_grips;
        private bool m_locked;
        private bool m_linear;
        private DragMode m_dragMode;
        private int m_dragStartX;
        private int m_dragStartY;
        private Grip m_dragGrip;
        private Grip m_dragGripCache;

        /// <summary>
        /// Constructor. Initializes a new instance,
        /// by default, this gradient object has no grip points at all
        /// </summary>
        public Gradient()
        {
            m_grips = new System.Collections.Generic.List<Grip>(5);
            m_locked = false;
            m_linear = false;
            m_dragMode = DragMode.None;
        }

        /// <summary>
        /// Constructor. Initializes a new instance form another instance.
        /// </summary>
        public Gradient(Gradient other)
        {
            m_grips = new System.Collections.Generic.List<Grip>(5);
            m_locked = false;
            m_linear = false;
            m_dragMode = DragMode.None;

            m_locked = other.m_locked;
            m_linear = other.m_linear;
            foreach (var g1 in other.m_grips)
                AddGrip(new Grip(g1));
        }

        /// <summary>
        /// Constructor. Initializes a new instance from lists of equal length.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="colours"></param>
        public Gradient(System.Collections.Generic.IEnumerable<double> parameters, System.Collections.Generic.IEnumerable<Color> colours)
        {
            m_grips = new System.Collections.Generic.List<Grip>(5);
            m_locked = false;
            m_linear = false;
            m_dragMode = DragMode.None;

            if (parameters == null)
                throw new ArgumentNullException("parameters");

            if (colours == null)
                throw new ArgumentNullException("colours");

            // Both sequences are read once into lists, so their counts can be compared before any
            // grip is added.
            var p = new System.Collections.Generic.List<double>(parameters);
            var c = new System.Collections.Generic.List<Color>(colours);

            if (p.Count != c.Count)
                throw new InvalidOperationException("parameter and colour collections must be of equal size");

            for (var i = 0; i <= p.Count - 1; i++)
                AddGrip(p[i], c[i]);
        }

        private Grip FirstGrip { get { return m_grips[0]; } }

        private Grip LastGrip { get { return m_grips[GripCount - 1]; } }

        public Grip this[int index]
        {
            get
            {
                if (index < 0)
                    throw new IndexOutOfRangeException("Index must be larger than or equal to zero");
                if (index >= GripCount)
                    throw new IndexOutOfRangeException("index must be smaller than GripCount");
                return m_grips[index];
            }
            set
            {
                if (index < 0)
                    throw new IndexOutOfRangeException("Index must be larger than or equal to zero");
                if (index >= GripCount)
                    throw new IndexOutOfRangeException("index must be smaller than GripCount");
                // Assigning null removes the grip at that index, so GripCount shrinks. A non-null
                // value replaces the grip in place and the list is not re-sorted, so a grip with a
                // different parameter can break the ordering that ColourAt depends on.
                if (value == null)
                {
                    m_grips.RemoveAt(index);
                }
                else
                {
                    // Keeps the rule that only one grip is selected.
                    if (value.Selected)
                        foreach (Grip g in m_grips)
                            g.Selected = false;
                    m_grips[index] = value;
                }
            }
        }

        /// <summary>
        /// number of grip points
        /// </summary>
        public int GripCount { get { return m_grips.Count; } }

        /// <summary>
        /// Get/Set linear mode
        /// </summary>
        public bool Linear
        {
            get { return m_linear; }
            set
            {
                if (m_linear != value)
                {
                    m_linear = value;
                }
            }
        }

        /// <summary>
        /// Get/Set lcoking mode
        /// </summary>
        public bool Locked
        {
            get { return m_locked; }
            set
            {
                if (m_locked != value)
                {
                    m_locked = value;
                    // A locked gradient shows no markers and takes no mouse edits, so its
                    // selection is cleared.
                    if (m_locked)
                        SelectedGrip = null;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the selected grip
        /// </summary>
        public Grip SelectedGrip
        {
            get
            {
                foreach (Grip g in m_grips)
                    if (g.Selected)
                        return g;
                return null;
            }
            set
            {
                // A grip that is not in this gradient counts as null and clears all selections
                // instead of selecting a foreign grip.
                if (value == null || !m_grips.Contains(value))
                {
                    //  remove all selections
                    for (var i = 0; i <= GripCount - 1; i++)
                        if (m_grips[i].Selected)
                            m_grips[i].Selected = false;
                }
                else
                {
                    foreach (Grip g in m_grips)
                    {
                        if (g != value)
                        {
                            if (g.Selected)
                                g.Selected = false;
                        }
                        else if (!g.Selected)
                            g.Selected = true;
                    }
                }
            }
        }

        #region "editing"

        /// <summary>
        /// Creates a new grip and adds it to the gradient.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public Grip AddGrip(double t)
        {
            Grip g = new Grip { Parameter = t };

            // The new grip takes its colour from the stops on either side. Only the left colour of
            // a right neighbour and the right colour of a left neighbour are used, so the new grip
            // is always a single colour.
            var il = NearestGrip(t, GripSide.Left);
            var ir = NearestGrip(t, GripSide.Right);
            if (il < 0)
            {
                // there is no grip to the left of the new grip
                if (ir >= 0)
                {
                    // there is a grip to the right
                    g.ColourLeft = m_grips[ir].ColourLeft;
                    g.ColourRight = m_grips[ir].ColourLeft;
                }
                else
                {
                    // On an empty gradient the first grip is white, the same colour ColourAt
                    // returns for no grips.
                    g.ColourLeft = System.Drawing.Color.White;
                    g.ColourRight = System.Drawing.Color.White;
                }
            }
            else
            {
                if (ir >= 0)
                {
                    // there are grips on both sides
                    var size = m_grips[ir].Parameter - m_grips[il].Parameter;
                    // Both neighbours sit at the same parameter as t, so the midpoint blend is
                    // used to avoid dividing by zero.
                    if (size == 0)
                    {
                        g.ColourLeft = Grip.Blend(m_grips[il].ColourRight, m_grips[ir].ColourLeft, 0.5);
                        g.ColourRight = g.ColourLeft;
                    }
                    else
                    {
                        // This is a linear fraction, even when the gradient is in smooth mode. For
                        // example, with stops at 0.2 and 0.6 and t = 0.3, the fraction is 0.25.
                        var fraction = (t - m_grips[il].Parameter) / size;
                        g.ColourLeft = Grip.Blend(m_grips[il].ColourRight, m_grips[ir].ColourLeft, fraction);
                        g.ColourRight = g.ColourLeft;
                    }
                }
                else
                {
                    // there is no grip to the right
                    g.ColourLeft = m_grips[il].ColourRight;
                    g.ColourRight = m_grips[il].ColourRight;
                }
            }

            // add the grip and return it to caller
            AddGrip(g);
            return g;
        }

        /// <summary>
        /// Creates a new grip and adds it to the gradient.
        /// </summary>
        public Grip AddGrip(double t, Color c)
        {
            Grip g = new Grip(t, c);
            AddGrip(g);
            return g;
        }

        /// <summary>
        /// Creates a new grip and adds it to the gradient.
        /// </summary>
        public Grip AddGrip(double t, Color c0, Color c1)
        {
            Grip g = new Grip(t, c0, c1);
            AddGrip(g);
            return g;
        }

        /// <summary>
        /// Adds a grip to the gradient.
        /// </summary>
        /// <param name="grip">Grip to add.</param>
        public void AddGrip(Grip grip)
        {
            if (grip == null)
                throw new ArgumentNullException("grip");

            // determine if there is any point in sorting...
            var sort = false;
            // The list is kept sorted by parameter by appending and then sorting only when the new
            // grip belongs before the current last one. This relies on grips arriving mostly in
            // ascending order, as the presets add them.
            if (GripCount > 0)
                if (LastGrip.CompareTo(grip) > 0)
                    sort = true;

            // if the new grip is selected,
            // we need to deselect everything else...
            if (grip.Selected)
                for (int i = 0; i <= GripCount - 1; i++)
                    m_grips[i].Selected = false;

            // add it and sort the list if necessary.
            m_grips.Add(grip);
            if (sort)
                m_grips.Sort();
        }

        /// <summary>
        /// Removes a grip at the specified index.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveGrip(int index)
        {
            if (index < 0)
                throw new IndexOutOfRangeException("index");
            if (index >= GripCount)
                throw new IndexOutOfRangeException("index");
            m_grips.RemoveAt(index);
        }

        /// <summary>
        /// Removes a specified grip.
        /// </summary>
        /// <param name="grip"></param>
        public void RemoveGrip(Grip grip)
        {
            var index = m_grips.IndexOf(grip);
            if (index >= 0)
                RemoveGrip(index);
        }

        /// <summary>
        /// Normalizes all grips so that the
        /// position parameter range from 0-1.
        /// </summary>
        public void NormalizeGrips()
        {
            // With a single grip or all grips at one parameter there is no span to scale, so they
            // are centred at 0.5. Otherwise the range is mapped to 0..1; for example 2, 4 and 10
            // become 0, 0.25 and 1.
            if (GripCount != 0)
            {
                if (GripCount == 1)
                {
                    m_grips[0].Parameter = 0.5;
                }
                else
                {
                    var d0 = double.MaxValue;
                    var d1 = double.MinValue;
                    foreach (Grip g in m_grips)
                    {
                        d0 = Math.Min(d0, g.Parameter);
                        d1 = Math.Max(d1, g.Parameter);
                    }
                    // This treats values as coincident only when they are almost exactly equal, so
                    // a tiny non-zero span still gets scaled.
                    if (Math.Abs(d1 - d0) < 1e-256)
                    {
                        foreach (Grip g in m_grips)
                            g.Parameter = 0.5;
                    }
                    else
                    {
                        double d3 = d1 - d0;
                        foreach (Grip g in m_grips)
                            g.Parameter = (g.Parameter - d0) / d3;
                    }
                }
            }
        }

        #endregion

        #region "rendering"

        /// <summary>
        /// Get the colour at a specified parameter.
        /// </summary>
        public System.Drawing.Color ColourAt(double t)
        {
            int n = m_grips.Count - 1;
            if (n < 0)
            {
                return System.Drawing.Color.White;
            }
            else if (t <= m_grips[0].Parameter)
            {
                return m_grips[0].ColourLeft;
            }
            else if (t < m_grips[n].Parameter)
            {
                int i = n - 1;
                for (var j = 0; j <= i; j++)
                {
                    // Finds the first segment whose right stop is at or past t. The outer test
                    // already makes t lie strictly inside the first..last range, so the loop
                    // always returns for sorted grips.
                    if (!(m_grips[j + 1].Parameter < t))
                    {
                        var p0 = m_grips[j].Parameter;
                        var p1 = m_grips[j + 1].Parameter;
                        // p1 - p0 cannot be zero here. t is above p0 and at or below p1, so two
                        // stops at the same parameter are stepped over, which gives a hard colour
                        // edge.
                        var u = (t - p0) / (p1 - p0);
                        if (!m_linear)
                            u = -0.5 * Math.Cos(u * 3.14159265358979) + 0.5;
                        return Grip.Blend(m_grips[j].ColourRight, m_grips[j + 1].ColourLeft, u);
                    }
                }

                // Reached only if the list is not sorted by parameter.
                return Color.White;
            }
            else
            {
                return m_grips[n].ColourRight;
            }
        }

        /// <summary>
        /// Renders the gradient using the specified graphics object.
        /// Does NOT draw the background checkerboard pattern.
        /// </summary>
        public void Render_Gradient(Graphics g, RectangleF dest)
        {
            if (dest.Width > 0 && dest.Height > 0)
            {
                var n = m_grips.Count - 1;
                if (n >= 0)
                {
                    // you DON'T want LinearGradientBrush to smooth your gradient.
                    var sm = g.SmoothingMode;
                    g.SmoothingMode = SmoothingMode.None;

                    // The area before the first stop and the area after the last stop are filled
                    // with that stop's outer colour. This matches ColourAt when t is outside the
                    // stop range.
                    if (m_grips[0].Parameter > 0)
                    {
                        var r = GradientBlock(dest, 0, m_grips[0].Parameter);
                        g.FillRectangle(new SolidBrush(m_grips[0].ColourLeft), r);
                    }

                    for (var i = 0; i <= n - 1; i++)
                    {
                        var t0 = m_grips[i].Parameter;
                        var t1 = m_grips[i + 1].Parameter;
                        var width = t1 - t0;
                        // Stops at the same parameter give a zero-width block, and
                        // LinearGradientBrush cannot be built from an empty rectangle, so those
                        // blocks are skipped.
                        if (width > 0)
                        {
                            var r = GradientBlock(dest, t0, t1);
                            if (!m_linear)
                            {
                                // In smooth mode the brush spans twice the block and is mirrored
                                // by TileFlipXY. With a sigma bell at 0.5, the visible half runs
                                // from the left colour to the right colour with eased ends, which
                                // roughly matches the cosine curve in ColourAt.
                                var r1 = r;
                                r1.Width *= 2;
                                LinearGradientBrush brush = new LinearGradientBrush(r1, m_grips[i].ColourRight, m_grips[i + 1].ColourLeft, LinearGradientMode.Horizontal);
                                brush.WrapMode = WrapMode.TileFlipXY;
                                brush.SetSigmaBellShape(0.5f);
                                g.FillRectangle(brush, r);
                                brush.Dispose();
                            }
                            else
                            {
                                LinearGradientBrush brush = new LinearGradientBrush(r, m_grips[i].ColourRight, m_grips[i + 1].ColourLeft, LinearGradientMode.Horizontal);
                                brush.WrapMode = WrapMode.TileFlipXY;
                                g.FillRectangle(brush, r);
                                brush.Dispose();
                            }
                        }
                    }

                    if (m_grips[n].Parameter < 1)
                    {
                        var r = GradientBlock(dest, m_grips[n].Parameter, 1.0f);
                        g.FillRectangle(new SolidBrush(m_grips[n].ColourRight), r);
                    }

                    // Restores the caller's smoothing mode. The solid fills above create
                    // SolidBrush objects that are never disposed.
                    g.SmoothingMode = sm;
                }
            }
        }

        /// <summary>
        /// renders background of colour bar image - used for transparancy
        /// </summary>
        public void Render_Background(Graphics g, RectangleF dest)
        {
            if (dest.Width > 0 && dest.Height > 0)
            {
                HatchBrush bgbrush = new HatchBrush(HatchStyle.LargeCheckerBoard, Color.FromArgb(255, 255, 255), Color.FromArgb(240, 240, 240));
                g.FillRectangle(bgbrush, dest);
                bgbrush.Dispose();
            }
        }

        /// <summary>
        /// Renders the grip points on the gradient control.
        /// Only render the grip bar (this is just to the
        /// left/right of the actual gradient.)
        /// </summary>
        public void Render_Grips(Graphics g, RectangleF dest)
        {
            if (dest.Width > 0 && dest.Height > 0)
            {
                var cy = System.Convert.ToInt32(0.5 * (dest.Top + dest.Bottom));

                if (!m_locked)
                {
                    // Disposing the returned bitmap assumes the resource accessor hands out a new
                    // copy on each read.
                    var bmp = Properties.Resources.grip16x16;
                    var x = System.Convert.ToInt32(dest.X);
                    var y = System.Convert.ToInt32(dest.Y);
                    var dx = bmp.Width;
                    g.DrawImage(bmp, x, y, dx, bmp.Height);
                    bmp.Dispose();
                }

                g.SmoothingMode = SmoothingMode.None;

                // Elements[0] is the horizontal scale of the transform. The guide lines fade in as
                // the scale rises from 0.5 to 1.0, with alpha going from 0 to 100 (black) and from
                // 0 to 120 (white).
                if (g.Transform.Elements[0] > 0.5f)
                {
                    var d = GraphicsUtil.BlendInteger(0.5, 1.0, 0, 100, g.Transform.Elements[0]);
                    var d2 = GraphicsUtil.BlendInteger(0.5, 1.0, 0, 120, g.Transform.Elements[0]);
                    Pen p1 = new Pen(Color.FromArgb(d, Color.Black), 1.0f);
                    Pen p2 = new Pen(Color.FromArgb(d2, Color.White), 1.0f);
                    g.DrawLine(p1, dest.Left + 1, cy - 1, dest.Right - 1, cy - 1);
                    g.DrawLine(p2, dest.Left + 1, cy + 1, dest.Right - 1, cy + 1);
                    p1.Dispose();
                    p2.Dispose();
                }

                Pen p = new Pen(Color.FromArgb(25, Color.Black), 1.0f);
                g.DrawLine(p, dest.Left, cy, dest.Right, cy);
                p.Dispose();

                if (!m_locked)
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    // The black disks are drawn first for every grip and the white centres second,
                    // so overlapping markers keep their white centres on top.
                    foreach (Grip gr in m_grips)
                    {
                        // Markers use (Width - 1) so that a grip at 1.0 lands on the last pixel
                        // column, not one past it.
                        var X = System.Convert.ToInt32(dest.X + gr.Parameter * (dest.Width - 1));
                        if (!gr.Selected)
                            g.FillEllipse(Brushes.Black, X - 4, cy - 4, 8, 8);
                        else
                            g.FillEllipse(Brushes.Black, X - 6, cy - 6, 12, 12);
                    }
                    foreach (Grip gr in m_grips)
                    {
                        var X = System.Convert.ToInt32(dest.X + gr.Parameter * (dest.Width - 1));
                        if (!gr.Selected)
                            g.FillEllipse(Brushes.White, X - 2, cy - 2, 4, 4);
                        else
                            g.FillEllipse(Brushes.White, X - 4, cy - 4, 8, 8);
                    }
                    foreach (Grip gr in m_grips)
                    {
                        if (gr.Selected)
                        {
                            var X = System.Convert.ToInt32(dest.X + gr.Parameter * (dest.Width - 1));
                            string.Format("{0:0}%", gr.Parameter * 100);
                        }
                    }
                }
            }
        }

        #endregion

        #region "mouse interaction"

        private enum DragMode
        {
            None,
            Drag,
            Delete
        }

        /// <summary>
        /// Mouse should be passed to this method when
        /// The mouse button is depressed.
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public bool MouseDown(RectangleF dest, PointF pt)
        {
            // Drag state is reset on every press, so a drag left over from an aborted interaction
            // cannot carry into this one.
            m_dragMode = DragMode.None;
            m_dragStartX = Cursor.Position.X;
            m_dragStartY = Cursor.Position.Y;
            m_dragGripCache = null;
            m_dragGrip = null;

            if (Locked)
                return false;

            var r = NewGripRegion(dest);
            if (r.Contains(pt))
            {
                // create grip
                var randomColour = new Random();
                // A grip made from the new-grip corner starts at parameter 0 with a random colour
                // and is already selected. It has no cached copy, so aborting the drag deletes it
                // instead of restoring it.
                m_dragGrip = new Grip(0, System.Drawing.Color.FromArgb(randomColour.Next(255), randomColour.Next(255), randomColour.Next(255)))
                {
                    Selected = true
                };
                m_dragMode = DragMode.Drag;
                // This adds the grip directly rather than through AddGrip, so existing selections
                // are cleared by selecting it again. Calling Sort afterwards restores the ordering.
                m_grips.Add(m_dragGrip);
                m_grips.Sort();
                SelectedGrip = m_dragGrip;
                return true;
            }

            if (GripCount != 0)
            {
                //  see if we're clicking on a grip
                var nearestGrip = NearestGrip(dest, pt, 10.0);
                if (nearestGrip >= 0)
                {
                    // Keeps a copy of the grip as it was before the drag, so MouseDragAbort can
                    // put it back.
                    m_dragGripCache = new Grip(this[nearestGrip]);
                    m_dragGrip = this[nearestGrip];
                    m_dragMode = DragMode.Drag;
                    SelectedGrip = m_grips[nearestGrip];
                    return true;
                }
                else
                {
                    SelectedGrip = null;
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Can cause a gradient grip deletion during a drag operation,
        /// or deselect all grips.
        /// </summary>
        /// <returns></returns>
        public bool MouseDragAbort()
        {
            if (m_dragMode != DragMode.None)
            {
                if (m_dragGripCache != null)
                {
                    //  a grip has been moved, remove it, and accept the cached grip.
                    m_grips.Remove(m_dragGrip);
                    m_grips.Add(m_dragGripCache);
                    m_grips.Sort();
                }
                else
                {
                    // this grip has not been moved yet, it must be a new grip.
                    // remove it completely.
                    m_grips.Remove(m_dragGrip);
                }

                //  reset
                m_dragMode = DragMode.None;
                m_dragGripCache = null;
                m_dragGrip = null;
                m_dragStartX = 0;
                m_dragStartY = 0;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles a mouse move during a Drag/Deletion of a grip point.
        /// </summary>
        public bool MouseMove(RectangleF dest, PointF pt)
        {
            if (Locked)
                return false;

            if (m_dragMode == DragMode.None)
                return false;

            // determines how big the region is that
            // gives the user some space to move the cursor
            // over the colour bar.
            if (m_dragGrip != null)
            {
                // Until the cursor has moved 4 screen pixels horizontally, the drag is ignored so
                // that a click does not nudge the grip. int.MinValue marks that the threshold has
                // been passed.
                if (m_dragStartX != int.MinValue)
                {
                    if (Math.Abs(m_dragStartX - Cursor.Position.X) < 4)
                        // Make sure that we dont have false drag condition.
                        return false;
                    else
                        m_dragStartX = int.MinValue;
                }

                // A drag stays active within 200 units left and right and 50 units above and below
                // the bar. Leaving that area or entering the delete corner removes the grip.
                var actionBoundary = RectangleF.Inflate(dest, 200, 50);
                switch (m_dragMode)
                {
                    case DragMode.Drag:
                        {
                            var r = DeleteGripRegion(dest);
                            var outsideRange = !actionBoundary.Contains(pt);
                            if (r.Contains(pt) || outsideRange)
                            {
                                // The grip is removed but m_dragGrip is kept, so a later move
                                // back inside runs the Delete branch, which puts it back.
                                m_grips.Remove(m_dragGrip);
                                m_dragMode = DragMode.Delete;
                                return true;
                            }
                            else
                            {
                                //  move grip
                                double t = (pt.X - dest.X) / dest.Width;
                                t = Math.Max(t, 0.0);
                                t = Math.Min(t, 1.0);
                                if (m_dragGrip.Parameter != t)
                                {
                                    m_dragGrip.Parameter = t;
                                    // Moving past a neighbour changes the order, so the list is
                                    // sorted again.
                                    m_grips.Sort();
                                }

                                return true;
                            }
                        }

                    case DragMode.Delete:
                        {
                            var r = DeleteGripRegion(dest);
                            var outsideRange = !actionBoundary.Contains(pt);
                            if (r.Contains(pt) || outsideRange)
                            {
                                return false; //  don't wan't users accidentally deleting grips
                            }
                            else
                            {
                                //  move grip
                                double t = (pt.X - dest.X) / dest.Width;
                                t = Math.Max(t, 0.0);
                                t = Math.Min(t, 1.0);
                                foreach (Grip g in m_grips)
                                    g.Selected = false;
                                m_dragGrip.Parameter = t;
                                m_dragGrip.Selected = true;
                                m_grips.Add(m_dragGrip);
                                m_grips.Sort();
                                m_dragMode = DragMode.Drag;
                                return true;
                            }
                        }

                    default:
                        {
                            return false;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Mouse should be passed to this method to end a interaction
        /// that will bring change gradient drag mode back to nothing.
        /// </summary>
        public bool MouseUp(RectangleF dest, PointF pt, bool deselect)
        {
            if (Locked)
                return false;

            if (deselect)
                SelectedGrip = null;

            m_dragMode = DragMode.None;
            m_dragGripCache = null;
            m_dragGrip = null;
            m_dragStartX = 0;
            m_dragStartY = 0;
            return true;
        }

        /// <summary>
        /// Returns the index of the nearest grip, if the mouse (graphics unit coordinates)
        /// is close enough (graphics units) to any grip. Returns -1 if no grips are available.
        /// </summary>
        public int NearestGrip(RectangleF dest, PointF pt, double maxRadius)
        {
            if (GripCount == 0)
                return -1;
            // A bar 1 unit wide or less cannot tell grips apart, and this also avoids dividing by
            // zero.
            if (dest.Width <= 1)
                return -1;
            // The hit test projects the cursor onto the parameter axis, picks the closest grip,
            // and then checks the true 2D distance to that grip's centre on the bar's mid-line
            // against maxRadius.
            var t = (pt.X - dest.X) / dest.Width;
            var nearest = NearestGrip(t);
            if (nearest >= 0)
            {
                var X = dest.X + m_grips[nearest].Parameter * dest.Width;
                var Y = dest.Top + 0.5 * dest.Height;
                if (Math.Pow(X - pt.X, 2) + Math.Pow(Y - pt.Y, 2) <= Math.Pow(maxRadius, 2))
                    return nearest;
            }

            return -1;
        }

        /// <summary>
        /// Gets the nearest grip to a specific parameter on the gradient.
        /// Returns -1 if the gradient contains no grip points.
        /// </summary>
        /// <param name="t">Position on the gradient,
        /// specified as a parameter value.</param>
        /// <returns>Index of the nearest grip point.</returns>
        public int NearestGrip(double t)
        {
            if (GripCount == 0)
                return -1;
            if (GripCount == 1)
                return 0;
            var minDist = double.MaxValue;
            var ndx = -1;
            for (var i = 0; i <= GripCount - 1; i++)
            {
                var dist = Math.Abs(m_grips[i].Parameter - t);
                if (dist < minDist)
                {
                    minDist = dist;
                    ndx = i;
                }
            }

            return ndx;
        }

        /// <summary>
        /// Gets the nearest grip to a specific parameter on the gradient.
        /// Returns -1 if the gradient contains no grip points.
        /// </summary>
        /// <param name="t">Position on the gradient, specified as a parameter value.</param>
        /// <param name="side">Indicates whether or not to limit to a specific side of the current position.</param>
        /// <returns>Index of the nearest grip point.</returns>
        public int NearestGrip(double t, GripSide side)
        {
            var minDist = double.MaxValue;
            var ndx = -1;
            switch (side)
            {
                case GripSide.Both:
                    return NearestGrip(t);
                case GripSide.Left:
                    for (var i = 0; i <= GripCount - 1; i++)
                    {
                        // A grip exactly at t counts as a neighbour on both the left and the right
                        // side. When t matches an existing stop, AddGrip therefore blends between
                        // that stop and itself.
                        if (m_grips[i].Parameter <= t)
                        {
                            var dist = t - m_grips[i].Parameter;
                            if (dist < minDist)
                            {
                                minDist = dist;
                                ndx = i;
                            }
                        }
                    }

                    break;
                case GripSide.Right:
                    for (var i = 0; i <= GripCount - 1; i++)
                    {
                        if (m_grips[i].Parameter >= t)
                        {
                            var dist = m_grips[i].Parameter - t;
                            if (dist < minDist)
                            {
                                minDist = dist;
                                ndx = i;
                            }
                        }
                    }

                    break;
            }

            return ndx;
        }

        /// <summary>
        /// Returns the bounds of the region that within a "grip" control where
        /// users may drag off existing grip points.
        /// </summary>
        /// <param name="destination">the destination rectangle for the gradient as used in the .Render method.</param>
        /// <returns>Rectangle that encompasses the new grip region.</returns>
        public static RectangleF NewGripRegion(RectangleF destination)
        {
            // The new-grip corner is a 10-by-10 square inset 3 units from the bar's top-left
            // corner.
            var r = destination;
            r.Width = 10;
            r.Height = 10;
            r.X = r.X + 3;
            r.Y = r.Y + 3;
            return r;
        }

        /// <summary>
        /// Returns the bounds of the region that within a "grip" control where
        /// users may drag off existing grip points.
        /// </summary>
        /// <param name="destination">the destination rectangle for the gradient as used in the .Render method</param>
        /// <returns>Rectangle that encompasses the delete grip region</returns>
        public static RectangleF DeleteGripRegion(RectangleF destination)
        {
            var r = destination;
            r.Width = 10;
            r.Height = 10;
            // The delete corner mirrors the new-grip corner at the top-right: it ends 3 units
            // inside the right edge.
            r.X = destination.Right - 13;
            r.Y = r.Y + 3;
            return r;
        }

        #endregion

        public static Gradient EarthlyBrown()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.0, Color.FromArgb(80, 55, 25));
            t.AddGrip(0.5, Color.FromArgb(159, 65, 29));
            t.AddGrip(1.0, Color.FromArgb(174, 166, 129));
            return t;
        }

        public static Gradient Forest()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.0, Color.FromArgb(0, 98, 0));
            t.AddGrip(0.25, Color.FromArgb(81, 175, 17));
            t.AddGrip(0.5, Color.FromArgb(159, 198, 146));
            t.AddGrip(0.75, Color.FromArgb(170, 235, 41));
            t.AddGrip(1.0, Color.FromArgb(221, 255, 53));
            return t;
        }

        /// <summary>
        /// Turns a parameter range into a horizontal strip of dest. For example, t0 = 0.25 and t1 =
        /// 0.5 on a bar at X 0 that is 200 wide gives a strip from 50 to 100.
        /// </summary>
        private RectangleF GradientBlock(RectangleF dest, double t0, double t1)
        {
            if (dest.Width > 0)
            {
                var x0 = dest.X + Convert.ToSingle(t0) * dest.Width;
                var x1 = dest.X + Convert.ToSingle(t1) * dest.Width;
                return RectangleF.FromLTRB(x0, dest.Top, x1, dest.Bottom);
            }
            else
            {
                return dest;
            }
        }

        public static Gradient GreyScale()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.0, Color.White);
            t.AddGrip(1.0, Color.Black);
            return t;
        }

        /// <summary>
        /// Returns the point in the middle of a particular Grip,
        /// giving the size of the area (Dest), and the region where that
        /// grip is to be drawn.
        /// </summary>
        /// <param name="grip">The grip to locate.</param>
        /// <param name="dest">Rectangle that defines the area the gradient is to be drawn on.</param>
        /// <returns>Point on the screen where the Grip can be found</returns>
        private PointF GripPoint(Grip grip, RectangleF dest)
        {
            var x = Convert.ToSingle(dest.X + grip.Parameter * dest.Width);
            var y = 0.5f * (dest.Top + dest.Bottom);
            return new PointF(x, y);
        }

        public static Gradient Heat()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.0, Color.FromArgb(234, 38, 0));
            t.AddGrip(0.25, Color.FromArgb(234, 126, 0));
            t.AddGrip(0.5, Color.FromArgb(254, 244, 84));
            t.AddGrip(0.75, Color.FromArgb(173, 203, 249));
            t.AddGrip(1.0, Color.FromArgb(75, 107, 169));
            return t;
        }

        /// <summary>
        /// Returns distance of grip to a specific x/y
        /// </summary>
        /// <param name="grip">The grip to test.</param>
        /// <param name="dest">Rectangle that defines the area the gradient is to be drawn on.</param>
        /// <param name="pt">The point to test against.</param>
        /// <returns>Distance of grip from point.</returns>
        private double DistanceTo(Grip grip, RectangleF dest, PointF pt)
        {
            var p = GripPoint(grip, dest);
            var dx = p.X - pt.X;
            var dy = p.Y - pt.Y;
            return Convert.ToSingle(Math.Sqrt(dx * dx + dy * dy));
        }

        public static Gradient SoPink()
        {
            Gradient t = new Gradient();
            // There are no stops at the ends, so outside 0.15..0.85 the end colours stay flat.
            t.AddGrip(0.15, Color.FromArgb(255, 130, 160));
            t.AddGrip(0.85, Color.FromArgb(220, 0, 40));
            return t;
        }

        public static Gradient Spectrum()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.0, Color.FromArgb(243, 57, 0));
            t.AddGrip(0.100, Color.FromArgb(236, 27, 60));
            t.AddGrip(0.200, Color.FromArgb(210, 0, 118));
            t.AddGrip(0.300, Color.FromArgb(103, 0, 120));
            t.AddGrip(0.400, Color.FromArgb(39, 72, 161));
            t.AddGrip(0.500, Color.FromArgb(1, 192, 229));
            t.AddGrip(0.600, Color.FromArgb(18, 178, 90));
            t.AddGrip(0.700, Color.FromArgb(79, 186, 8));
            t.AddGrip(0.800, Color.FromArgb(220, 237, 32));
            t.AddGrip(0.900, Color.FromArgb(247, 159, 20));
            t.AddGrip(1.0, Color.FromArgb(243, 57, 0));
            return t;
        }

        public static Gradient Traffic()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.0, Color.Green);
            t.AddGrip(0.5, Color.Yellow);
            t.AddGrip(1.0, Color.Red);
            return t;
        }

        public static Gradient Zebra()
        {
            Gradient t = new Gradient();
            // Each stop has a different left and right colour, so the bar switches sharply between
            // black and white at every stop and blends across each gap.
            t.AddGrip(0.1, Color.White, Color.Black);
            t.AddGrip(0.2, Color.Black, Color.White);
            t.AddGrip(0.3, Color.White, Color.Black);
            t.AddGrip(0.4, Color.Black, Color.White);
            t.AddGrip(0.5, Color.White, Color.Black);
            t.AddGrip(0.6, Color.Black, Color.White);
            t.AddGrip(0.7, Color.White, Color.Black);
            t.AddGrip(0.8, Color.Black, Color.White);
            t.AddGrip(0.9, Color.White, Color.Black);
            return t;
        }

        public static Gradient Default()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.025, Color.FromArgb(0, 0, 255));
            t.AddGrip(0.075, Color.FromArgb(0, 47, 255));
            t.AddGrip(0.125, Color.FromArgb(0, 95, 255));
            t.AddGrip(0.175, Color.FromArgb(0, 125, 255));
            t.AddGrip(0.225, Color.FromArgb(0, 154, 255));
            t.AddGrip(0.275, Color.FromArgb(0, 178, 255));
            t.AddGrip(0.325, Color.FromArgb(0, 202, 255));
            t.AddGrip(0.375, Color.FromArgb(0, 224, 255));
            t.AddGrip(0.425, Color.FromArgb(0, 246, 255));
            t.AddGrip(0.475, Color.FromArgb(0, 255, 188));
            t.AddGrip(0.525, Color.FromArgb(0, 255, 67));
            t.AddGrip(0.575, Color.FromArgb(54, 255, 0));
            t.AddGrip(0.625, Color.FromArgb(174, 255, 0));
            t.AddGrip(0.675, Color.FromArgb(255, 246, 0));
            t.AddGrip(0.725, Color.FromArgb(255, 220, 0));
            t.AddGrip(0.775, Color.FromArgb(255, 192, 0));
            t.AddGrip(0.825, Color.FromArgb(255, 154, 0));
            t.AddGrip(0.875, Color.FromArgb(255, 114, 0));
            t.AddGrip(0.925, Color.FromArgb(255, 57, 0));
            t.AddGrip(0.975, Color.FromArgb(255, 0, 0));
            return t;
        }
        public static Gradient Distress()
        {
            Gradient t = new Gradient();
            t.AddGrip(0.025, Color.FromArgb(152, 251, 152));
            // Pairs of stops 0.001 apart give nearly hard steps between three flat bands.
            t.AddGrip(0.333, Color.FromArgb(152, 251, 152));
            t.AddGrip(0.334, Color.FromArgb(255, 160, 0));
            t.AddGrip(0.666, Color.FromArgb(255, 160, 0));
            t.AddGrip(0.667, Color.FromArgb(255, 80, 0));
            t.AddGrip(0.975, Color.FromArgb(255, 80, 0));
            return t;
        }

        #region "helper"
        private class GradientGripColourPicker
        {
            public GradientGripColourPicker(Gradient gradient, Grip grip)
            {
                m_gradient = gradient;
                m_grip = grip;
            }

            protected Gradient m_gradient;
            protected Grip m_grip;
        }

        #endregion

        /// <summary>
        /// Generate a legend colour bar
        /// </summary>
        /// <returns>Bitmap object cointaining a colour bar with coloutrs on gradient</returns>
        public Bitmap GenerateLegendBMP(int width, int height, bool horizontal = true)
        {
            Bitmap outputBMP = new Bitmap(width, height);
            int position_offset = 0;
            int max_size = 0;
            for (var i = 0; i < outputBMP.Width; i++)
            {
                for (var j = 0; j < outputBMP.Height; j++)
                {
                    position_offset = i;
                    max_size = outputBMP.Width;
                    if (!horizontal)
                    {
                        position_offset = j;
                        max_size = outputBMP.Height;
                    }
                    // Each pixel maps to i / width (or j / height when vertical), so the last
                    // pixel is just below 1.0. For example, width 100 gives 0.00 to 0.99. This
                    // uses SetPixel once per pixel.
                    var pos = position_offset / (double)max_size;
                    Color col = ColourAt(pos);
                    outputBMP.SetPixel(i, j, col);
                }
            }
            return outputBMP;
        }
    }
}
