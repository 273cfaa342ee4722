/*
 * Tests start-up: the command opens the panel, the main view model starts on the login page, is
 * registered as IoC.Application and hides its header, and the Rhino context pipeline is
 * registered. Test parallelism is switched off for the whole assembly.
 */
using CORE.CFD.Rhinoceros;
using CORE.CFD.ViewModels;
using Rhino;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CORE.CFD.Tests
{
    public class StartTests
    {
        [Fact]
        public void CommandOpensThePanelWhoseViewModelShowsTheLoginPage()
        {
            // Cleared first so the panel check sees only calls made by this start.
            RhinoApp.Calls.Clear();
            ICFDMainViewModel main = ViewModelTests.Start();

            Assert.Contains(RhinoApp.Calls, call => call.StartsWith("Panels.OpenPanel") || call.StartsWith("Panels.IsPanelVisible"));
            Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            Assert.IsType<RhinoCFDContextPipeline>(IoC.Container.Resolve<Kernel.ICFDContextPipeline>());
            Assert.Same(main, IoC.Application);
            Assert.False(main.ShowHeader);
        }
    }
}
