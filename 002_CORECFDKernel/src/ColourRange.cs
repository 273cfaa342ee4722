using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// This class allows the user to create different gradients. There's only one required constructor.
    /// The CORE.CFD.Utilities functions use this class for exporting discrete or gradient colored ColorLUTs (post processed!)
    /// </summary>
    [Serializable]
    public class ColourRange
    {
        private Color[] _colours;
        private double[] _vals;
        private double _min;
        private double _max;
        private double _subDiv;
        private bool _isDiscrete;

        /// <summary>
        /// Is the ColourRange discrete or a gradient - does effect the export method
        /// </summary>
        public bool IsDiscrete
        {
            get { return _isDiscrete; }
        }
        /// <summary>
        /// Gets and Sets the Colors for the ColourRange. The number of colors must be one more than the number of values
        /// in the ColourRange. I.e. for 2 range sizes you'll have 3 colors, explained in the default constructor.
        /// If InBetween is four, there's 5 colors required. There's two central ones.
        /// </summary>
        public Color[] Colours
        {
            get { return _colours; }
            set { _colours = value; }
        }

        /// <summary>
        /// Gets and Sets the Values for the ColourRange. The number of colors must be one less than the number of values list.
        /// I.e. for 2 range sizes you'll have 3 colors, explained in the default constructor
        /// </summary>
        public double[] Values
        {
            get { return _vals; }
            set { _vals = value; }
        }

        /// <summary>
        /// The minimum value of the ColourRange, i.e. the value(s) list should never have a value below this range number!
        /// </summary>
        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        /// <summary>
        /// The max value of the ColourRange, i.e. the value(s) list should never have a value above this range number!
        /// </summary>
        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        /// <summary>
        /// The argb subdivision, how many colors are held in between the minimum and maximum, only used for discrete ranges
        /// </summary>
        public double SubDivision
        {
            get { return _subDiv; }
            set { _subDiv = value; }
        }

        /// <summary>
        /// Basic constructor - should be filled in manually
        /// </summary>
        public ColourRange()
        {
        }

        /// <summary>
        /// The complete constructor
        /// </summary>
        /// <param name="colors">The colours - ensure that if it's not a discrete range - that they are the same size, else if it is
        /// that there's one more Color than there is the List<double> values length!</param>
        /// <param name="values">The list of double values - must be the same length or one short of the List<Color> colors list</param>
        /// <param name="min">The minimum value - should be lower than the smallest value in values - and all !isDiscrete examples will
        /// sort this value out. If it's discrete, ensure that the minimum value is the start of the list, else the back end will
        /// sort the minimum and maximum values out</param>
        /// <param name="max">The maximum value - should be higher than the largest value in values - and all !isDiscrete examples will
        /// sort this value out. If it's discrete, ensure that the maximum value is the start of the list, else the back end will
        /// sort the minimum and maximum values out</param>
        /// <param name="subDiv">The subdivision, the number of colors between the minimum and maximum - only used for discrete ranges</param>
        /// <param name="isDiscrete">Whether the gradient should be discretized</param>
        public ColourRange(List<Color> colors, List<double> values, double min, double max, double subDiv, bool isDiscrete)
        {
            // Discrete ranges need one more colour than values, and gradients need equal counts.
            // For example, values 1 and 2 take three discrete colours.
            if(isDiscrete && colors.Count != values.Count + 1)
            {
                throw new Exception("Ensure the number of values are one less than the number of colours for a discrete colour range!");
            }
            else if(!isDiscrete && colors.Count != values.Count)
            {
                throw new Exception("Ensure the number of values and colours are the same for a gradient colour range!");
            }

            _isDiscrete = isDiscrete;
            _colours = colors.ToArray();
            _vals = values.ToArray();
            _min = min;
            _max = max;
            _subDiv = subDiv;
        }

        /// <summary>
        /// Used when exporting to disk, this function will convert a value to a colour blended between the colours of the range
        /// </summary>
        /// <param name="t"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public Color DblToColour(double t, ColourRange range)
        {
            Color finalColor = Color.Red;
            Color start = range.Colours[0];
            Color end = range.Colours[0];

            Double between_lo = 0;
            //example with lo = .47 and hi = .53
            Double between_hi = 1;

            // Values must be in ascending order. Anything below the first value takes the first
            // colour, and anything above the last value takes the last colour of the array.
            if (t < range.Values[0])
            {

                finalColor = range.Colours[0];
            }
            else if (t <= range.Values[range.Values.Length - 1])
            {

                int it = 1;
                while (it < range.Values.Length)
                {
                    // Finds the first pair of values that brackets t; a value equal to a boundary
                    // matches the lower pair.
                    if ((t < range.Values[it - 1]) || (t > range.Values[it]))
                    {
                        it++;
                    }
                    else
                    {
                        between_lo = range.Values[it - 1];
                        between_hi = range.Values[it];
                        start = range.Colours[it - 1];
                        end = range.Colours[it];
                        break;
                    }
                }
                // The value is mapped to 0 to 1 within the pair. For example, t = 5 between 4 and
                // 6 gives 0.5. Two equal neighbouring values give the lower colour.
                t = between_hi == between_lo ? 0 : (t - between_lo) / (between_hi - between_lo);
                finalColor = Color.FromArgb(255,
                (int)(((end.R - start.R) * t) + start.R),
                (int)(((end.G - start.G) * t) + start.G),
                (int)(((end.B - start.B) * t) + start.B));
            }
            else
            {
                finalColor = range.Colours[range.Colours.Length - 1];
            }
            return finalColor;
        }
    }
}
