/*
 * Static colour and drawing helpers for GDI+ painting. Channel blends and scaled values all go
 * through the ColourARGB builders, whose shared LimitInteger clamps turn out-of-range results into
 * 0 or 255 instead of letting Color.FromArgb throw. The dent methods draw shaded strips with
 * bell-shaped black gradients. RenderColourIcon draws a swatch over a checkerboard when the colour
 * is translucent, and CreateColourIcon renders that swatch into a new bitmap. No state is kept
 * between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace CORE.CFD.Kernel.Colour
{
    public class GraphicsUtil
    {
		/// <summary>
		/// Composites top over bottom using top's alpha as the mix factor, and sums both alphas
		/// with a cap at 255. Example: bottom is opaque black and top is (128, 255, 0, 0), so the
		/// factor is 128/255 ≈ 0.502, red is 0 + 0.502 × 255 ≈ 128 and alpha is min(383, 255) =
		/// 255.
		/// </summary>
		public static Color BlendColour(Color bottom, Color top)
        {
            double flt_factor = (double)(top.A) / 255;

            int alpha = Convert.ToInt32(Math.Min(bottom.A + top.A, 255));
            int red = Convert.ToInt32(bottom.R + flt_factor * (top.R - bottom.R));
            int green = Convert.ToInt32(bottom.G + flt_factor * (top.G - bottom.G));
            int blue = Convert.ToInt32(bottom.B + flt_factor * (top.B - bottom.B));

            return ColourARGB(alpha, red, green, blue);
        }

        /// <summary>
        /// Interpolates all four channels, alpha included: factor 0 gives bottom and 1 gives top.
        /// Values outside 0..1 extrapolate and are then clamped by ColourARGB.
        /// </summary>
        public static Color BlendColour(Color bottom, Color top, double factor)
        {
            int alpha = Convert.ToInt32(bottom.A + factor * (top.A - bottom.A));
            int red = Convert.ToInt32(bottom.R + factor * (top.R - bottom.R));
            int green = Convert.ToInt32(bottom.G + factor * (top.G - bottom.G));
            int blue = Convert.ToInt32(bottom.B + factor * (top.B - bottom.B));

            return ColourARGB(alpha, red, green, blue);
        }

        /// <summary>
        /// Maps t linearly from [t0, t1] onto [a0, a1], and takes the range in either order.
        /// Example: t0 = 0, t1 = 10, a0 = 0, a1 = 200 and t = 2.5 give 0.25 × 200 = 50. At or
        /// beyond either end the matching integer is returned as given, so the 0..255 clamp applies
        /// only to interpolated values.
        /// </summary>
        public static int BlendInteger(double t0, double t1, int a0, int a1, double t)
        {
            // Swaps each bound together with its value, so later comparisons can assume t0 <= t1.
            if (t0 > t1)
            {
                double dtmp = t0;
                t0 = t1;
                t1 = dtmp;

                int atmp = a0;
                a0 = a1;
                a1 = atmp;
            }

            int amount;

            if (t <= t0)
            {
                amount = a0;
            }
            else if (t >= t1)
            {
                amount = a1;
            }
            else
            {
                if (t0 == t1)
                {
                    amount = Convert.ToInt32(0.5 * (a0 + a1));
                }
                else
                {
                    t = (t - t0) / (t1 - t0);
                    amount = Convert.ToInt32(a0 + t * (a1 - a0));

                    if (amount < 0)
                        amount = 0;

                    if (amount > 255)
                        amount = 255;
                }
            }
            return amount;
        }

        public static Color ColourARGB(int r, int g, int b)
        {
            LimitIntegers(ref r, ref g, ref b);

            return Color.FromArgb(r, g, b);
        }

        public static Color ColourARGB(int a, int r, int g, int b)
        {
            LimitIntegers(ref r, ref g, ref b);
            LimitInteger(ref a);

            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Takes unit-range channels and scales each by 255. Convert.ToInt32 rounds halves to even,
        /// so 0.5 gives 127.5 and then 128, while 1.2 gives 306, which is clamped to 255.
        /// </summary>
        public static Color ColourARGB(double r, double g, double b)
        {
            int ir = Convert.ToInt32(r * 255);
            int ig = Convert.ToInt32(g * 255);
            int ib = Convert.ToInt32(b * 255);

            LimitIntegers(ref ir, ref ig, ref ib);

            return Color.FromArgb(ir, ig, ib);
        }

        /// <summary>
        /// Uses the 32-bit ARGB format so the swatch keeps its alpha and the checkerboard behind
        /// it. The Graphics is disposed before the method returns.
        /// </summary>
        public static Bitmap CreateColourIcon(int width, int height, Color colour)
        {
            // The caller owns the returned bitmap.
            Bitmap image = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            using (Graphics graphicsHandle = Graphics.FromImage(image))
            {
                GraphicsUtil.RenderColourIcon(graphicsHandle, new Rectangle(0, 0, width, height), colour, 1.0f);
            }

            return image;
        }

        public static void DentHorizontal(Graphics g, Rectangle box)
        {
            DentHorizontal(g, box, 100, 30);
        }

        /// <summary>
        /// Darkens a strip with a black gradient whose bell shape is darkest at the centre and
        /// transparent at the left and right ends. It fills the box at alphaFill and draws
        /// one-pixel lines along the top and bottom rows at alphaEdge. A layer whose alpha is zero
        /// or less is skipped, and boxes narrower than 2 pixels draw nothing.
        /// </summary>
        public static void DentHorizontal(Graphics g, Rectangle box, int alphaEdge, int alphaFill)
        {
            if (box.Width < 2 || box.Height < 1)
            {
                return;
            }

            if (alphaFill > 0)
            {
                LinearGradientBrush fill = new LinearGradientBrush(box, Color.FromArgb(0, Color.Black),
                    Color.FromArgb(alphaFill, Color.Black), LinearGradientMode.Horizontal);
                fill.SetSigmaBellShape(0.5f);
                fill.WrapMode = WrapMode.TileFlipXY;
                g.FillRectangle(fill, box);
                fill.Dispose();
            }

            if (alphaEdge > 0)
            {
                LinearGradientBrush edge = new LinearGradientBrush(box, Color.FromArgb(0, Color.Black),
                    Color.FromArgb(alphaEdge, Color.Black), LinearGradientMode.Horizontal);
                edge.SetSigmaBellShape(0.5f);
                edge.WrapMode = WrapMode.TileFlipXY;
                Pen edgePen = new Pen(edge, 1);
                g.DrawLine(edgePen, box.X, box.Y, box.Right, box.Y);
                g.DrawLine(edgePen, box.X, box.Bottom - 1, box.Right, box.Bottom - 1);
                edgePen.Dispose();
                edge.Dispose();
            }
        }

        public static void DentVertical(Graphics g, Rectangle box)
        {
            DentVertical(g, box, 100, 30);
        }

        /// <summary>
        /// Works like DentHorizontal turned a quarter: the gradient runs top to bottom and the edge
        /// lines are the left and right columns.
        /// </summary>
        public static void DentVertical(Graphics g, Rectangle box, int alphaEdge, int alphaFill)
        {
            if (box.Width < 2 || box.Height < 1)
            {
                return;
            }

            if (alphaFill > 0)
            {
                LinearGradientBrush fill = new LinearGradientBrush(box, Color.FromArgb(0, Color.Black),
                    Color.FromArgb(alphaFill, Color.Black), LinearGradientMode.Vertical);
                fill.SetSigmaBellShape(0.5f);
                fill.WrapMode = WrapMode.TileFlipXY;
                g.FillRectangle(fill, box);
                fill.Dispose();
            }

            if (alphaEdge > 0)
            {
                LinearGradientBrush edge = new LinearGradientBrush(box, Color.FromArgb(0, Color.Black),
                    Color.FromArgb(alphaEdge, Color.Black), LinearGradientMode.Vertical);
                edge.SetSigmaBellShape(0.5f);
                edge.WrapMode = WrapMode.TileFlipXY;
                Pen edgePen = new Pen(edge, 1);
                g.DrawLine(edgePen, box.X, box.Y, box.X, box.Bottom);
                g.DrawLine(edgePen, box.Right - 1, box.Y, box.Right - 1, box.Bottom);
                edgePen.Dispose();
                edge.Dispose();
            }
        }

        public static void LimitInteger(ref int channel)
        {
            if (channel < 0)
            {
                channel = 0;
                return;
            }

            if (channel > 255)
                channel = 255;
        }

        public static void LimitIntegers(ref int r, ref int g, ref int b)
        {
            LimitInteger(ref r);
            LimitInteger(ref g);
            LimitInteger(ref b);
        }

        [Obsolete("Use RenderColourIcon(Graphics, Rectangle, Color, Single) instead.")]
        public static void RenderColourIcon(Graphics g, Rectangle rec, Color colour)
        {
            RenderColourIcon(g, rec, colour, 1.0f);
        }

        /// <summary>
        /// The checkerboard is drawn only when the colour is not fully opaque, so translucency
        /// shows against it. The solid fill is skipped when the colour is fully transparent.
        /// </summary>
        public static void RenderColourIcon(Graphics g, Rectangle rec, Color colour, float scale)
        {
            if (colour.A < 255)
            {
                // Anchors the hatch pattern to the rectangle's corner, so the checkerboard looks
                // the same wherever the swatch is placed.
                g.RenderingOrigin = rec.Location;
                HatchBrush checkers = new HatchBrush(HatchStyle.LargeCheckerBoard,
                    Color.White, Color.LightGray);
                g.FillRectangle(checkers, rec);
                checkers.Dispose();
            }

            if (colour.A > 0)
            {
                SolidBrush swatch = new SolidBrush(colour);
                g.FillRectangle(swatch, rec);
                swatch.Dispose();
            }

            // This is set outside the Save/Restore pair, so it stays in effect on the caller's
            // Graphics afterwards.
            g.SmoothingMode = SmoothingMode.None;

            PointF[] shape = new PointF[]
            {
                new PointF(rec.Left,  rec.Top), new PointF(rec.Right, rec.Top),
                new PointF(rec.Right, rec.Bottom),
                new PointF(rec.Right, rec.Bottom), new PointF(rec.Left,  rec.Bottom),
                new PointF(rec.Left,  rec.Top),
            };

            Pen white = new Pen(Color.White);
            Pen black = new Pen(Color.Black);

            // Restoring the state after SetClip keeps the clip from reaching the caller's later
            // drawing.
            GraphicsState restore = g.Save();
            g.SetClip(rec);
            g.DrawPolygon(white, shape);
            g.FillPolygon(Brushes.Black, new PointF[] { shape[2], shape[3], new Point(rec.Right, rec.Bottom) });
            g.DrawPolygon(black, shape);
            g.Restore(restore);

            white.Dispose();
            black.Dispose();
        }
	}
}
