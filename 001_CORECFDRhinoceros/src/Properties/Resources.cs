using System.Drawing;

namespace CORE.CFD.Rhinoceros.Properties
{
    /// <summary>
    /// Images bundled with the plug-in, read from the assembly's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The host platform's icon. A new copy on each read.
        /// </summary>
        internal static Bitmap Rhino
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CORE.CFD.Rhinoceros.Properties.Rhino.png")); }
        }
    }
}
