using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CORE.CFD.Rhinoceros;
using CORE.CFD.ViewModels;
using CORE.CFD.ViewModels.Panels;
using Rhino;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;
using Xunit;

namespace CORE.CFD.Tests
{
    /// <summary>
    /// The panel's jobs, started where the view would start them: the commands and methods that
    /// the buttons bind, on the view models that the panel registers, with the real pipeline on a
    /// stand-in document and the SimScale stand-in on this machine.
    /// </summary>
    public class ViewModelTests
    {
        private static readonly string url = "http://127.0.0.1:" + FreePort();
        private const string key = "test-key";

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the panel on a new document with the service configured and the licence not yet
        /// accepted; the login page shows.
        /// </summary>
        private static ICFDMainViewModel Start(bool configured = true)
        {
            Environment.SetEnvironmentVariable("SIMSCALE_API_KEY", configured ? key : null);
            Environment.SetEnvironmentVariable("SIMSCALE_API_URL", configured ? url : null);
            string cookie = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuadalorZennovan", "Nuada.CFD");
            File.Delete(cookie);
            RhinoDoc.ActiveDoc = RhinoDoc.Create(null);
            ICFDMainViewModel main = new CoreCFDDocPanelViewModel(RhinoDoc.ActiveDoc.RuntimeSerialNumber).MainViewModel;
            main.HasUserAcceptedEULA = false;
            main.IsUserLoggedIn = false;
            main.AuthSuccess = false;
            return main;
        }

        private static Configuration Service()
        {
            return new Configuration { BasePath = url + "/v0", ApiKey = { { "X-API-KEY", key } } };
        }

        /// <summary>Waits for a page that background work navigates to.</summary>
        private static T WaitForPage<T>(ICFDMainViewModel main) where T : class
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!(main.CurrentPage is T) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
            }
            return Assert.IsType<T>(main.CurrentPage);
        }

        [Fact]
        public void SignInAcceptsTheLicenceListsProjectsAndLogOutReturnsToLogin()
        {
            ICFDMainViewModel main = Start();
            new ProjectsApi(Service()).CreateProject(new Project(null, null, "2001 - Harbour", "sign-in"));
            LoginPageViewModel login = Assert.IsType<LoginPageViewModel>(main.CurrentPage);

            login.LogInCommand.Execute(null);
            Assert.Same(login, main.CurrentPage);
            Assert.False(main.IsUserLoggedIn);

            login.EULA_Agreed = true;
            login.LogInCommand.Execute(null);
            WaitForPage<ProjectsCentralViewModel>(main);
            main.GoBackOnePage();
            Assert.IsType<LoadingPageViewModel>(main.CurrentPage);
            main.GoBackOnePage();
            Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            Assert.True(main.IsUserLoggedIn);
            Assert.Contains(main.Projects, tile => tile.Name == "2001 - Harbour");
            string cookie = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuadalorZennovan", "Nuada.CFD");
            Assert.Contains("\"EULA Accepted\":true", File.ReadAllText(cookie));

            ((CFDMainViewModel)main).HeaderControl.LogoutCommand.Execute(null);
            Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            Assert.False(main.IsUserLoggedIn);
        }
    
        [Fact]
        public void WithoutKeyTheSetupPageTakesTheKeyAndOpensProjects()
        {
            ICFDMainViewModel main = Start(configured: false);
            LoginPageViewModel login = Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            login.EULA_Agreed = true;
            login.LogInCommand.Execute(null);
            AppSetupViewModel setup = Assert.IsType<AppSetupViewModel>(main.CurrentPage);
            Assert.False(main.IsUserLoggedIn);

            setup.APIKey = key;
            setup.AppSetupCommand.Execute(null);
            WaitForPage<ProjectsCentralViewModel>(main);
            Assert.Equal(key, Environment.GetEnvironmentVariable("SIMSCALE_API_KEY"));
            Assert.Equal(setup.APIUrl, Environment.GetEnvironmentVariable("SIMSCALE_API_URL"));
            Assert.True(main.AuthSuccess);
        }
    }
}
