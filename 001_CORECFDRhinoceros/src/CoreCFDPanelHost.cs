/*
 * Adds a Rhino command that shows a dockable panel hosting a WPF view for a document. The plug-in
 * and the command each keep their constructed object in a static Instance. The command constructor
 * registers the panel type under the plug-in's Instance, so the plug-in must exist first. Running
 * the command sets the panel's icon from an embedded resource and opens the panel only if it is
 * hidden.
 */
using CORE.CFD.Rhinoceros.Views;
using Rhino.UI;
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CORE.CFD.Rhinoceros
{
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'HwndHost' is unsupported on: 'ios', 'maccatalyst', 'tvos'

  /// <summary>
  /// The fixed GUID is the panel's identity: LaunchCoreCFD reads it back through typeof(...).GUID
  /// to query and open the panel.
  /// </summary>
  [Guid("1AFEC794-B005-4E09-B07A-7EFD65F7E960")]
  public class CoreCFDPanelHost : RhinoWindows.Controls.WpfElementHost
  {
    /// <summary>
    /// The document serial number is handed to the WPF view, binding the panel content to that
    /// document.
    /// </summary>
    public CoreCFDPanelHost(uint docSn) : base(new CoreCFDDocPanel(docSn), null)
    {      
    }
  }

  public class CoreCFDCommand : Rhino.Commands.Command
  {
    public CoreCFDCommand()
    {

      Instance = this;
            // Uses the plug-in's static Instance, which stays null unless CoreCFDRhinoPlugin was
            // constructed earlier.
            Panels.RegisterPanel(
                    CoreCFDRhinoPlugin.Instance,
                    typeof(CoreCFDPanelHost),
                    "Nuada CFD",
                    null
                );

    }

    ///<summary>The only instance of the CoreCFDCommand command.</summary>
    public static CoreCFDCommand Instance
    {
      get; private set;
    }

    public override string EnglishName => "NuadaCFD";
    public void LaunchCoreCFD()
    {
      var panelGuid = typeof(CoreCFDPanelHost).GUID;
      // Visibility is read first; the icon is replaced on every run, but a panel that is already
      // visible is not reopened.
      var visible = Panels.IsPanelVisible(panelGuid);
      System.IO.Stream iconstream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CORE.CFD.Rhinoceros.EmbeddedResources.NuadaCFD_logo128px.ico");
      var icon = new Icon(iconstream);
      // The icon has read the whole stream.
      iconstream.Dispose();
      Rhino.UI.Panels.ChangePanelIcon(typeof(CoreCFDPanelHost), icon);

      if (!visible)
      {
        Panels.OpenPanel(panelGuid);
      }
    }

    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      Rhino.RhinoApp.WriteLine("Launching Nuada CFD - by Example Studio | Example Engineering...");

      LaunchCoreCFD();
      // Success is returned whether or not the panel was already open.
      return Rhino.Commands.Result.Success;
    }
  }

  public class CoreCFDRhinoPlugin : Rhino.PlugIns.PlugIn
  {
    public CoreCFDRhinoPlugin()
    {
      Instance = this;
    }
        ///<summary>Gets the only instance of the CoreCFDRhinoPlugin plug-in.</summary>
        public static CoreCFDRhinoPlugin Instance { get; private set; }

    public override Rhino.PlugIns.PlugInLoadTime LoadTime
    {
      get
      {
        // WhenNeeded defers loading the plug-in until one of its features is first used.
        return Rhino.PlugIns.PlugInLoadTime.WhenNeeded;
      }
    }
    protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
    {
      return base.OnLoad(ref errorMessage);
    }
  }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'HwndHost' is unsupported on: 'ios', 'maccatalyst', 'tvos'

}
