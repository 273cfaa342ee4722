/*
 * Defines a colour stop on a parameter line. Each Grip holds a parameter, a left and a right
 * colour, a selection flag and a GUID identity. Equal left and right colours make the grip
 * continuous, while differing colours mark a hard colour step at that parameter. Grips sort by
 * parameter and then by GUID, so distinct grips at one position still get a fixed order. The
 * static Blend interpolates two colours and clamps the result through the private ARGB and Clip255
 * helpers.
 */
using System;
using System.Drawing;

namespace CORE.CFD.Kernel.Colour
{
    public enum GripType
    {
        Continuous,
        Discontinuous
    }

    public enum GripSide
    {
        Both,
        Left,
        Right
    }

    [Serializable]
    public class Grip : IComparable<Grip>
    {
        #region Fields

        /// <summary>
        /// Breaks ties in CompareTo. It is copied by the copy constructor and replaced only by
        /// construction or MutateId.
        /// </summary>
        private Guid m_gripId;
        private bool m_selected;
        private double m_parameter;
        private Color m_colour0;
        private Color m_colour1;

        #endregion Fields

        #region Constructors

        public Grip()
        {
            m_gripId = Guid.NewGuid();
        }

        public Grip(double parameter, Color colour) : this(parameter, colour, colour)
        {
        }

        /// <summary>
        /// Each new grip gets a fresh GUID, so grips built from identical arguments still compare
        /// as distinct.
        /// </summary>
        public Grip(double parameter, Color colourLeft, Color colourRight) : this()
        {
            m_gripId = Guid.NewGuid();
            m_parameter = parameter;
            m_colour0 = colourLeft;
            m_colour1 = colourRight;
        }

        /// <summary>
        /// Copies the GUID too, so the copy compares equal to its source. Call MutateId when the
        /// copy must sort separately.
        /// </summary>
        public Grip(Grip other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            m_gripId = other.m_gripId;
            m_selected = other.m_selected;
            m_parameter = other.m_parameter;
            m_colour0 = other.m_colour0;
            m_colour1 = other.m_colour1;
        }

        #endregion Constructors

        #region Properties

        public Color ColourLeft
        {
            get { return m_colour0; }
            set { m_colour0 = value; }
        }

        public Color ColourRight
        {
            get { return m_colour1; }
            set { m_colour1 = value; }
        }

        public Guid GripId
        {
            get { return m_gripId; }
        }

        /// <summary>
        /// A grip is invalid when its GUID is empty or its parameter is NaN; infinite parameters
        /// still count as valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (m_gripId == Guid.Empty)
                {
                    return false;
                }

                if (double.IsNaN(m_parameter))
                {
                    return false;
                }

                return true;
            }
        }

        public double Parameter
        {
            get { return m_parameter; }
            set { m_parameter = value; }
        }

        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }

        /// <summary>
        /// Derived on each read. Color equality also compares names, so a named colour paired with
        /// the same ARGB value built from numbers counts as discontinuous.
        /// </summary>
        public GripType Type
        {
            get
            {
                if (m_colour0 == m_colour1)
                {
                    return GripType.Continuous;
                }

                return GripType.Discontinuous;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Blends each channel linearly from A at t = 0 to B at t = 1 and clamps to 0..255.
        /// Example: alpha 0 to 255 at t = 0.25 gives 63.75, which rounds to 64, and t = 1.5 gives
        /// 382.5, which clamps to 255.
        /// </summary>
        public static Color Blend(Color A, Color B, double t)
        {
            double a = Convert.ToInt32(A.A) + t * (Convert.ToInt32(B.A) - A.A);
            double r = Convert.ToInt32(A.R) + t * (Convert.ToInt32(B.R) - A.R);
            double g = Convert.ToInt32(A.G) + t * (Convert.ToInt32(B.G) - A.G);
            double b = Convert.ToInt32(A.B) + t * (Convert.ToInt32(B.B) - A.B);

            return ARGB(a, r, g, b);
        }

        /// <summary>
        /// double.CompareTo orders NaN before every number, so grips with a NaN parameter sort
        /// first.
        /// </summary>
        public int CompareTo(Grip other)
        {
            // First checks for parameter equality, then checks GUIDs if parameters coincide:

            int parameter = m_parameter.CompareTo(other.m_parameter);

            if (parameter == 0)
            {
                parameter = this.GripId.CompareTo(other.GripId);
            }

            return parameter;
        }

        /// <summary>
        /// Gives the grip a new identity, which changes its tie-break order against grips at the
        /// same parameter.
        /// </summary>
        public void MutateId()
        {
            m_gripId = Guid.NewGuid();
        }

        /// <summary>
        /// Returns a Color object with alpha channel specified.
        /// </summary>
        /// <param name="A">Alpha (0 through 255).</param>
        /// <param name="R">Red (0 through 255).</param>
        /// <param name="G">Green (0 through 255).</param>
        /// <param name="B">Blue (0 through 255).</param>
        /// <returns>A Color object.</returns>
        private static Color ARGB(int A, int R, int G, int B)
        {
            return Color.FromArgb(Clip255(A), Clip255(R), Clip255(G), Clip255(B));
        }

        /// <summary>
        /// Returns a Color object with alpha channel specified.
        /// </summary>
        /// <param name="A">Alpha (0 through 255).</param>
        /// <param name="R">Red (0 through 255).</param>
        /// <param name="G">Green (0 through 255).</param>
        /// <param name="B">Blue (0 through 255).</param>
        /// <returns>A Color object.</returns>
        private static Color ARGB(double A, double R, double G, double B)
        {
            return Color.FromArgb(Clip255(A), Clip255(R), Clip255(G), Clip255(B));
        }

        /// <summary>
        /// Clips a specified value between 0 and 1.
        /// </summary>
        /// <param name="v">Value.</param>
        /// <returns>Clipped value.</returns>
        private static double Clip1(double v)
        {
            if (v < 0)
                return 0;

            return (v > 1) ? 1 : v;
        }

        /// <summary>
        /// Clips a specified value between 0 and 255.
        /// </summary>
        /// <param name="v">Value.</param>
        /// <returns>Clipped value.</returns>
        private static int Clip255(int v)
        {
            if (v < 0)
                return 0;

            return (v > 255) ? 255 : v;
        }

        private static int Clip255(double v)
        {
            // Written as !(v > 0) so NaN, which fails every comparison, also maps to 0.
            if (!(v > 0))
                return 0;

            // Convert.ToInt32 rounds halves to even, so 126.5 becomes 126 and 127.5 becomes 128.
            return (v < 255) ? Convert.ToInt32(v) : 255;
        }

        private static Color RGB(int R, int G, int B)
        {
            return Color.FromArgb(Clip255(R), Clip255(G), Clip255(B));
        }

        private static Color RGB(double R, double G, double B)
        {
            return Color.FromArgb(Clip255(R), Clip255(G), Clip255(B));
        }
        #endregion Methods
    }
}
