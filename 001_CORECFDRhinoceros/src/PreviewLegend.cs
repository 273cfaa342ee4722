/*
 * Draws a flat colour legend in the viewport foreground, picking either a horizontal continuous
 * scale or a vertical category legend by looking for substrings in the variable name. Both paths
 * do nothing in a wireframe display mode. Both sample the gradient into a new bitmap pixel by
 * pixel on every call, swap it into the single DisplayBitmap field, then draw a border, ticks,
 * labels and a title, all sized from the viewport bounds. The continuous path labels evenly spaced
 * values between min and max. The category path takes its text from one of the fixed label lists,
 * one line per integer step up to maxValue.
 */
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Colour = CORE.CFD.Kernel.Colour;
namespace CORE.CFD.Rhinoceros
{
    class PreviewLegend
    {
        /// <summary>
        /// Holds only the latest frame's bitmap; each draw path disposes it before creating the
        /// next one.
        /// </summary>
        private DisplayBitmap m_legend;

        /// <summary>
        /// Label lists for the category legend, drawn as written; index 0 sits at the top edge of
        /// the bar, next to the start of the gradient.
        /// </summary>
        List<string> labelLawsonLDDC = new List<string>(new string[] {
             "A -  2m/s <5% - Outdoor Dining",
              "B -  4m/s <5% - Pedestrian Sitting",
              "C -  6m/s <5% - Pedestrian Standing",
              "D -  8m/s <5% - Pedestrian Walking",
              "E - 10m/s <5% - Business Walking",
              "U - 10m/s >5% - Uncomfortable"
      });
        List<string> labelLawson2001 = new List<string>(new string[] {
              "A -  4m/s <5% - Sitting",
              "B -  6m/s <5% - Standing",
              "C -  8m/s <5% - Strolling",
              "D - 10m/s <5% - Business Walking",
              "E - 10m/s >5% - Uncomfortable",
              "S - 15m/s >0.023% - Unsafe Frail",
              "S - 20m/s >0.023% - Unsafe All"
      });
        List<string> labelLawson = new List<string>(new string[] {
              "A - 1.8m/s <2%  - Sitting Long",
              "B - 3.6m/s <2%  - Sitting Short",
              "C - 5.3m/s <2%  - Walking Leisurely",
              "D - 7.6m/s <2%  - Walking Fast",
              "E - 7.6m/s >=2% - Uncomfortable"
      });
        List<string> labelLondonLDDC = new List<string>(new string[] {
              "A - 2.5m/s <5% - Frequent Sitting",
              "B -   4m/s <5% - Occasional Sitting",
              "C -   6m/s <5% - Standing",
              "D -   8m/s <5% - Walking",
              "E -   8m/s >5% - Uncomfortable",
              "S -  15m/s >0.022% - Unsafe"
      });
        List<string> labelNEN8100Comfort = new List<string>(new string[] {
              "A - 5m/s <2.5%  - Sitting Long",
              "B - 5m/s <5%    - Sitting Short",
              "C - 5m/s <10%   - Walking Leisurely",
              "D - 5m/s <20%   - Walking Fast",
              "E - 5m/s >=20%  - Uncomfortable"
      });
        List<string> labelNEN8100Danger = new List<string>(new string[] {
              "A - 15m/s <0.05%  - No Risk",
              "B - 15m/s <0.30%  - Limited Risk",
              "C - 15m/s >=0.30% - Dangerous"
      });
        List<string> labelDavenport = new List<string>(new string[] {
              "A - 3.6m/s <1.5%  - Sitting Long",
              "B - 5.3m/s <1.5%  - Sitting Short",
              "C - 7.6m/s <1.5%  - Walking Leisurely",
              "D - 9.8m/s <1.5%  - Walking Fast",
              "E - 9.8m/s >=1.5% - Uncomfortable",
              "S - 15.1m/s >0.022% - Dangerous"
      });


        public PreviewLegend()
        {


        }
        /// <summary>
        /// The match is case-sensitive and only checks for these substrings, so "LAWSON", "Lawson",
        /// "NEN8100", "Davenport" or "London" anywhere in the name selects the category legend.
        /// </summary>
        public void Draw(CORE.CFD.Kernel.Colour.Gradient gradient, double minValue, double maxValue, string variable, string units, DrawEventArgs e)
        {
            ////draw colour bar on first active viewport

           
            if (variable.Contains("LAWSON") || variable.Contains("Lawson") || variable.Contains("NEN8100") || variable.Contains("Davenport") || variable.Contains("London"))
            {
                DrawLegendComfort(gradient, minValue, maxValue, variable, units, e);
            }
            else
            {
                DrawLegend(gradient, minValue, maxValue, variable, units, e);
            }


        }
        private void DrawLegend(CORE.CFD.Kernel.Colour.Gradient gradient, double minValue, double maxValue, string variable, string units, DrawEventArgs e)
        {
            RhinoViewport vp = e.Display.Viewport;
            // In wireframe no bitmap is built and nothing is drawn, so m_legend keeps the last
            // frame's bitmap.
            if (vp.DisplayMode != null && vp.DisplayMode.EnglishName.ToLower() != "wireframe")
            {

                int viewport_width = vp.Bounds.Width;
                int viewport_height = vp.Bounds.Height;

                int factor = 3;
                // Example for a 1200×900 viewport: the legend is 400×18, with lleft 600−200 = 400
                // and ltop 900−54 = 846, so the bar sits centred near the bottom.
                int legend_width = viewport_width / factor;
                int legend_height = viewport_height / 50;

                //draw legend
                Bitmap bmpLegend;
                bmpLegend = new Bitmap(legend_width, legend_height);
                int lleft = viewport_width / 2 - bmpLegend.Width / 2;
                int ltop = viewport_height - 3 * viewport_height / 50;

                for (int i = 0; i < bmpLegend.Width; i++)
                {

                    for (int j = 0; j < bmpLegend.Height; j++)
                    {
                        // The colour depends only on the column, so each column is one colour;
                        // positions run from 0 up to (width−1)/width, and 1 itself is never
                        // sampled.
                        double new_x = ((double)i) / ((double)bmpLegend.Width);
                        System.Drawing.Color curColor = gradient.ColourAt(new_x);

                        bmpLegend.SetPixel(i, j, curColor);

                    }

                }

                // A new bitmap is built pixel by pixel on every frame; the previous frame's is
                // released, and the display bitmap keeps its own copy of the new one.
                m_legend?.Dispose();
                m_legend = new DisplayBitmap(bmpLegend);
                bmpLegend.Dispose();
                e.Display.DrawBitmap(m_legend, lleft, ltop);

                var color = System.Drawing.Color.Black;
                var rect = new System.Drawing.Rectangle(lleft, ltop, legend_width, legend_height);
                // A 1-pixel black border is drawn over the bitmap's exact rectangle.
                e.Display.Draw2dRectangle(rect, color, 1, Color.Transparent);

                int iLegendValues;
                int steps_c = 20;
                int size = 5;
                string scaleValue;
                double scaleX;
                // For an 18-pixel bar, 0.75×18 = 13.5 is rounded by Convert.ToInt32 to the even
                // value 14.
                int textSize = Convert.ToInt32(0.75 * legend_height);
                // steps_c = 20 gives 21 ticks from lleft to lleft+legend_width. Every fifth tick
                // (0, 5, 10, 15, 20) is longer and labelled. For min 0 and max 10 the labels read
                // 0, 2.5, 5, 7.5 and 10, rounded to 2 decimals.
                for (iLegendValues = 0; iLegendValues < steps_c + 1; iLegendValues++)
                {
                    scaleValue = (Math.Round(minValue + (double)iLegendValues / (double)steps_c * (maxValue - minValue), 2)).ToString();


                    scaleX = (double)iLegendValues / ((double)steps_c) * (double)(legend_width) + lleft;


                    var pc1 = new System.Drawing.PointF((float)scaleX, (ltop + (float)legend_height));


                    var pc2 = new System.Drawing.PointF((float)scaleX, (float)ltop + (float)legend_height + 0.3f * textSize);

                    if (iLegendValues % size == 0)
                    {
                        // Labels are centred on their tick, 1.25 text sizes below the top of the
                        // bar's bottom edge.
                        var p = new Rhino.Geometry.Point2d(scaleX, (ltop + (double)legend_height + 1.25 * textSize));
                        e.Display.Draw2dText(scaleValue, color, p, true, textSize);
                        pc2 = new System.Drawing.PointF((float)scaleX, ltop + (float)legend_height + 0.6f * textSize);
                    }
                    e.Display.Draw2dLine(pc1, pc2, color, 1);
                }

                //units

                string newVariable = variable;
                // Checks run in order and the first match wins, so a name holding both "Velocity"
                // and "Pressure" becomes "Velocity Magnitude"; a name that matches none is shown
                // unchanged.
                if (variable.Contains("Velocity")) { newVariable = "Velocity Magnitude"; }
                else if (variable.Contains("Pressure")) { newVariable = "Pressure"; }
                else if (variable.Contains("k_e") || variable.Contains("k_n")) { newVariable = "Turbulent Kinetic Energy"; }
                else if (variable.Contains("y_")) { newVariable = "Y-Plus (y+)"; }
                else if (variable.Contains("Strain")) { newVariable = "Strain"; }


                // Units are appended with " - " only when non-empty, for example "Pressure - Pa".
                if (!String.IsNullOrEmpty(units) && units != "")
                {
                    newVariable += " - " + units;
                }


         
        //TITLE
        var centerLegend = new Rhino.Geometry.Point2d((double)(lleft + legend_width / 2), ltop - 1.25 * textSize);
        // The title is centred over the bar at 1.25 times the tick label size.
        e.Display.Draw2dText(newVariable, color, centerLegend, true, (int)(1.25 * textSize));

            }
        }
        private void DrawLegendComfort(CORE.CFD.Kernel.Colour.Gradient gradient, double minValue, double maxValue, string variable, string units, DrawEventArgs e)
        {
            RhinoViewport vp = e.Display.Viewport;
            if (vp.DisplayMode != null && vp.DisplayMode.EnglishName.ToLower() != "wireframe")
            {

                int viewport_width = vp.Bounds.Width;
                int viewport_height = vp.Bounds.Height;

                // Example for 1200×900: legend_width 20 and legend_height 30 act only as left and
                // bottom margins. The bar itself is 20×150 (pitch sizes) at left 20 and top
                // 900−30−150 = 720, and textSize is 18.
                int legend_width = viewport_width / 60;
                int legend_height = viewport_height / 30;

                int steps_c = 60;
                // num_buckets is fixed at 6, so the bar is always a sixth of the viewport high,
                // however many labels the chosen list has.
                int num_buckets = 6;
                int legend_pitch_width = viewport_width / steps_c;
                int legend_pitch_height = viewport_height / num_buckets;


                int textSize = viewport_height / 50;

                //draw legend
                Bitmap bmpLegend;
                bmpLegend = new Bitmap(legend_pitch_width, legend_pitch_height);


                int left_x = legend_width;
                int top_y = viewport_height - legend_height - legend_pitch_height;

                for (int i = 0; i < bmpLegend.Width; i++)
                {
                    for (int j = 0; j < bmpLegend.Height; j++)
                    {

                        // Here the colour depends only on the row, so the gradient runs from top
                        // (0) to bottom.
                        double new_y = ((double)j) / ((double)bmpLegend.Height);
                        System.Drawing.Color curColor = gradient.ColourAt(new_y);

                        bmpLegend.SetPixel(i, j, curColor);

                    }

                }

                m_legend?.Dispose();
                m_legend = new DisplayBitmap(bmpLegend);
                bmpLegend.Dispose();
                e.Display.DrawBitmap(m_legend, left_x, top_y);

                var color = System.Drawing.Color.Black;
                var rect = new System.Drawing.Rectangle(left_x, top_y, legend_pitch_width, legend_pitch_height);
                e.Display.Draw2dRectangle(rect, color, 1, Color.Transparent);

                int textHeight = Convert.ToInt32(0.75 * textSize);






                // The label list defaults to the Lawson LDDC set and the title to the raw variable
                // name; the checks below are tried in order and the first match replaces both.
                List<string> labels = labelLawsonLDDC;
                string newVariable = variable;
                if (variable.Contains("LAWSON_LDDC_comfort") == true)
                {
                    newVariable = "Lawson LDDC Comfort Criteria";
                    labels = labelLawsonLDDC;
                }
                else if (variable.Contains("LAWSON_2001_criterion") == true)
                {
                    newVariable = "Lawson 2001 Comfort Criteria";
                    labels = labelLawson2001;
                }
                else if (variable.Contains("Lawson_criterion") == true)
                {
                    newVariable = "Lawson Comfort Criteria";
                    labels = labelLawson;
                }
                else if (variable.Contains("LAWSON_LDDC_criterion") == true)
                {
                    newVariable = "London LDDC Comfort Criteria";
                    labels = labelLondonLDDC;
                }
                else if (variable.Contains("London_LDDC") == true)
                {
                    newVariable = "London LDDC Comfort Criteria";
                    labels = labelLondonLDDC;
                }
                else if (variable.Contains("Davenport_criterion") == true)
                {
                    newVariable = "Davenport Comfort Criteria";
                    labels = labelDavenport;
                }
                else if (variable.Contains("NEN8100_COMFORT_criterion") == true)
                {
                    newVariable = "NEN 8100 Comfort Criteria";
                    labels = labelNEN8100Comfort;
                }
                else if (variable.Contains("NEN8100_DANGER_criterion") == true)
                {
                    newVariable = "NEN 8100 Danger Criteria";
                    labels = labelNEN8100Danger;
                }

                // One tick and label for each integer from 0 up to maxValue, each reading
                // labels[i] in order. For maxValue 5, six labels sit at scaleY = 720, 750, … 870
                // in the example, spread from the top edge of the bar to its bottom edge.
                for (int iLegendValues = 0; iLegendValues < maxValue + 1; iLegendValues++)
                {
                    string scaleValue = labels[iLegendValues];

                    var scaleY = ((double)iLegendValues) / (maxValue) * (double)(legend_pitch_height) + top_y;


                    var pc1 = new System.Drawing.PointF((float)(left_x + legend_pitch_width), (float)scaleY);
                    // Each tick runs from the bar's right edge out a quarter of its width. Its
                    // label starts at 1.5 widths and is raised half a text height so it lines up
                    // with the tick.
                    var pc2 = new System.Drawing.PointF((float)(left_x + 1.25* legend_pitch_width), (float)scaleY);

                    Rhino.Geometry.Point2d TopScaleLabel = new Rhino.Geometry.Point2d((float)(left_x + 1.5 * legend_pitch_width), (float)scaleY - 0.5* textHeight);
                    e.Display.Draw2dText(scaleValue, color, TopScaleLabel, false, textHeight);


                    e.Display.Draw2dLine(pc1, pc2, color, 1);
                }

              






                // The velocity suffix is added only after the labels are drawn, so it changes just
                // the title, for example "NEN 8100 Comfort Criteria GEM Velocity".
                if (variable.Contains("U_gem") == true)
                {
                    newVariable += " GEM Velocity";
                }
                else if (variable.Contains("U_max") == true)
                {
                    newVariable += " Max Velocity";
                }

                // The title is left-aligned with the bar, three text heights above it, at 1.25
                // times the label size.
                var p = new Rhino.Geometry.Point2d((double)left_x, (double)(top_y - 3*textHeight));
                e.Display.Draw2dText(newVariable, color, p, false, (int)(1.25 * textHeight));
            }
        }
    }
    
}
