using CORE.CFD.Rhinoceros;
using CORE.CFD.ViewModels;
using CORE.CFD.ViewModels.Panels;
using Rhino;
using Rhino.PlugIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CORE.CFD.Tests
{
    public class StartTests
    {
        [Fact]
        public void CommandOpensThePanelWhoseViewModelShowsTheLoginPage()
        {
            RhinoDoc.ActiveDoc = RhinoDoc.Create(null);
            PlugIn.LoadPlugIn(typeof(CoreCFDRhinoPlugin).Assembly);

            Assert.True(RhinoApp.RunScript("NuadaCFD", false));
            Assert.Contains(RhinoApp.Calls, call => call.StartsWith("Panels.OpenPanel"));

            var panel = new CoreCFDDocPanelViewModel(RhinoDoc.ActiveDoc.RuntimeSerialNumber);
            Assert.IsType<LoginPageViewModel>(panel.MainViewModel.CurrentPage);
            Assert.IsType<RhinoCFDContextPipeline>(IoC.Container.Resolve<Kernel.ICFDContextPipeline>());
            Assert.Same(panel.MainViewModel, IoC.Application);
            Assert.False(panel.MainViewModel.ShowHeader);
        }
    }
}
