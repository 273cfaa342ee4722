using System;
using System.Drawing;
using CORE.CFD.Rhinoceros;
using CORE.CFD.ViewModels.Panels;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace RhinoHost
{
    /// <summary>
    /// Does Rhino's part and no more: puts a small model on layers into the (stand-in) document,
    /// loads the plug-in, runs the NuadaCFD command and, because WPF does not run here, creates
    /// the panel's view model as the panel would, then prints what the panel would show.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            var buildings = new ObjectAttributes { LayerIndex = doc.Layers.Add("Buildings", Color.Gray) };
            var context = new ObjectAttributes { LayerIndex = doc.Layers.Add("Context", Color.DarkGray) };
            var ground = new ObjectAttributes { LayerIndex = doc.Layers.Add("Ground", Color.Green) };
            var trees = new ObjectAttributes { LayerIndex = doc.Layers.Add("Trees", Color.ForestGreen) };
            doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new Point3d(0, 0, 0), new Point3d(20, 20, 30))), buildings);
            doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new Point3d(40, 0, 0), new Point3d(55, 25, 18))), buildings);
            doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new Point3d(-60, -40, 0), new Point3d(-40, -10, 12))), context);
            doc.Objects.AddBrep(Brep.CreateFromCornerPoints(new Point3d(-150, -150, 0), new Point3d(200, -150, 0),
                new Point3d(200, 200, 0), new Point3d(-150, 200, 0), 0.001), ground);
            doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new Point3d(25, 30, 3), new Point3d(31, 36, 9))), trees);

            PlugIn.LoadPlugIn(typeof(CoreCFDRhinoPlugin).Assembly);
            if (!RhinoApp.RunScript("NuadaCFD", false))
            {
                Console.WriteLine("The NuadaCFD command failed.");
                return 1;
            }

            var panel = new CoreCFDDocPanelViewModel(doc.RuntimeSerialNumber);
            Console.WriteLine("Panel page: " + panel.MainViewModel.CurrentPage.GetType().Name);
            Console.WriteLine("Header shown: " + panel.MainViewModel.ShowHeader);
            Console.WriteLine("Footer shown: " + panel.MainViewModel.ShowFooter);
            Console.WriteLine("Licence accepted: " + panel.MainViewModel.HasUserAcceptedEULA);
            Console.WriteLine("Signed in: " + panel.MainViewModel.IsUserLoggedIn);
            return 0;
        }
    }
}
