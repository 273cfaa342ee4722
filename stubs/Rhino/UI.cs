// Plain stand-in for Rhino (RhinoCommon): only the members the plug-in calls, written from its callers; geometry that feeds the project's data is computed for real.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.PlugIns;

namespace Rhino.UI
{
    /// <summary>
    /// Dockable panels. Calls are recorded in <see cref="RhinoApp.Calls"/>; a panel opened here
    /// is only marked visible: no panel is created (WPF does not run under Mono).
    /// </summary>
    public static class Panels
    {
        private static readonly HashSet<Guid> visible = new HashSet<Guid>();

        public static void RegisterPanel(PlugIn plugin, Type panelType, string caption, Icon icon)
        {
            RhinoApp.Record("Panels.RegisterPanel " + panelType.FullName + " \"" + caption + "\"");
        }

        public static bool IsPanelVisible(Guid panelId)
        {
            bool isVisible = visible.Contains(panelId);
            RhinoApp.Record("Panels.IsPanelVisible " + panelId + " " + isVisible);
            return isVisible;
        }

        public static void ChangePanelIcon(Type panelType, Icon icon)
        {
            RhinoApp.Record("Panels.ChangePanelIcon " + panelType.FullName);
        }

        public static void OpenPanel(Guid panelId)
        {
            visible.Add(panelId);
            RhinoApp.Record("Panels.OpenPanel " + panelId);
        }
    }
}
