// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System.Windows;

namespace RhinoWindows.Controls
{
    /// <summary>
    /// Hosts a WPF element in a Rhino panel; here it only keeps the element and its data context
    /// (held as objects, so that the type loads under Mono, which has no WPF).
    /// </summary>
    public class WpfElementHost
    {
        public WpfElementHost(FrameworkElement element, object dataContext)
        {
            Element = element;
            DataContext = dataContext;
        }

        public object Element { get; }
        public object DataContext { get; }
    }
}
