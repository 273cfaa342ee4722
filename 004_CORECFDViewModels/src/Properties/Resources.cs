using System.Drawing;

namespace CORE.CFD.ViewModels.Properties
{
    /// <summary>
    /// Images bundled with the view models, read from the assembly's embedded resources.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The app's 32 px icon, shown when the host gives none. A new copy on each read.
        /// </summary>
        internal static Bitmap Icon32px
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("CORE.CFD.ViewModels.Properties.Icon32px.png")); }
        }
    }
}
