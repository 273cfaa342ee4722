/*
 * Drives the CFD panel's view models through xUnit the way the view's buttons would, against one
 * shared Rhino document and the SimScale service at TestService.Url. Each test calls Start, which
 * loads the plug-in, runs the NuadaCFD command and returns a fresh main view model on the login
 * page. The test then executes commands and checks CurrentPage, the case and the service's own
 * records. SignIn, NameNewProject, PickLayers and Wizard build on each other to reach later pages,
 * and WaitForPage polls for pages that background work opens. The document, the environment
 * variables and the service's stored projects are shared, so projects created by one test stay
 * visible to the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CORE.CFD.Rhinoceros;
using CORE.CFD.ViewModels;
using CORE.CFD.ViewModels.Panels;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;
using Xunit;
using CoreGeo = CORE.Library.Geometries;
using Kernel = CORE.CFD.Kernel;

namespace CORE.CFD.Tests
{
    /// <summary>
    /// The panel's jobs, started where the view would start them: the commands and methods that
    /// the buttons bind, on the view models that the panel registers, with the real pipeline on a
    /// stand-in document and the SimScale stand-in on this machine.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// The document the panel works on: the pipeline that the first panel registers draws its
        /// previews there, so every panel test uses it, with the model put in once.
        /// </summary>
        private static Guid roof, probes, planeOrigin;
        /// <summary>
        /// Built once, on first use of the class. Model also sets the roof, probes and planeOrigin
        /// ids, which tests queue as picks so the selection commands return them without user
        /// input.
        /// </summary>
        private static readonly RhinoDoc document = Model();

        /// <summary>
        /// Starts the panel as Rhino does (plug-in loaded, NuadaCFD command run, panel view model
        /// created) with the service configured or not and the licence not yet accepted; the login
        /// page shows.
        /// </summary>
        internal static ICFDMainViewModel Start(bool configured = true)
        {
            // Unconfigured means both the key and the URL are cleared, so the app finds no service
            // settings. Configured means the test key and TestService.Url.
            TestService.SignIn(configured ? TestService.Key : null, configured);
            // Removes the file under application data that records the licence acceptance, which
            // the sign-in test reads back, so each start begins with no stored acceptance.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuadalorZennovan", "Nuada.CFD"));
            // Set before the command runs so that the plug-in and the panel both work on the
            // shared document.
            RhinoDoc.ActiveDoc = document;
            PlugIn.LoadPlugIn(typeof(CoreCFDRhinoPlugin).Assembly);
            // RunScript returns false if the command did not run, and the test stops here in that
            // case.
            Assert.True(RhinoApp.RunScript("NuadaCFD", false));
            // The panel view model is looked up by the document's runtime serial number, the same
            // way the panel finds its document.
            ICFDMainViewModel main = new CoreCFDDocPanelViewModel(document.RuntimeSerialNumber).MainViewModel;
            // These three flags are forced to the signed-out state with the licence unaccepted,
            // whatever the view model loaded, so callers can rely on starting from the login page.
            main.HasUserAcceptedEULA = false;
            main.IsUserLoggedIn = false;
            main.AuthSuccess = false;
            return main;
        }

        private static Configuration Service()
        {
            // Gives the tests direct SDK access to the service the app talks to: the /v0 path
            // under TestService.Url, with the test key sent as the X-API-KEY header. Tests use it
            // to seed projects and to inspect simulations without going through the panel.
            return new Configuration { BasePath = TestService.Url + "/v0", ApiKey = { { "X-API-KEY", TestService.Key } } };
        }

        /// <summary>Waits for a page that background work navigates to.</summary>
        private static T WaitForPage<T>(ICFDMainViewModel main) where T : class
        {
            // Checks every 50 ms for up to 30 seconds and returns as soon as CurrentPage has the
            // requested type.
            Stopwatch watch = Stopwatch.StartNew();
            while (!(main.CurrentPage is T) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
            }
            // On timeout, the failure message is the start page's WarningMessage if the panel is
            // still on that page, which shows why the launch stopped. Otherwise the message is
            // null.
            Assert.True(main.CurrentPage is T, (main.CurrentPage as NewProjectSimulationStartViewModel)?.WarningMessage);
            // Checks the type and casts in one step.
            return Assert.IsType<T>(main.CurrentPage);
        }

        [Fact]
        public void SignInAcceptsTheLicenceListsProjectsAndLogOutReturnsToLogin()
        {
            ICFDMainViewModel main = Start();
            // Created directly on the service before signing in, so the project list loaded after
            // login should contain it.
            new ProjectsApi(Service()).CreateProject(new Project(null, null, "2001 - Harbour", "sign-in"));
            LoginPageViewModel login = Assert.IsType<LoginPageViewModel>(main.CurrentPage);

            // A first login attempt without the licence agreed leaves the same page showing and
            // the user signed out.
            login.LogInCommand.Execute(null);
            Assert.Same(login, main.CurrentPage);
            Assert.False(main.IsUserLoggedIn);

            login.EULA_Agreed = true;
            login.LogInCommand.Execute(null);
            // The agreed login then reaches the projects page through background work, so the test
            // has to wait for it.
            WaitForPage<ProjectsCentralViewModel>(main);
            // History runs login, then loading, then projects. Stepping back and forward moves
            // along it: two steps back from projects reach login, and forward from login returns
            // to loading.
            main.GoBackOnePage();
            Assert.IsType<LoadingPageViewModel>(main.CurrentPage);
            main.GoBackOnePage();
            Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            main.GoForwardOnePage();
            Assert.IsType<LoadingPageViewModel>(main.CurrentPage);
            main.GoBackOnePage();
            Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            // Moving back through the history does not sign the user out or drop the loaded
            // projects.
            Assert.True(main.IsUserLoggedIn);
            Assert.Contains(main.Projects, tile => tile.Name == "2001 - Harbour");
            string cookie = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuadalorZennovan", "Nuada.CFD");
            // The acceptance is persisted as the JSON text "EULA Accepted":true in the file that
            // Start deletes.
            Assert.Contains("\"EULA Accepted\":true", File.ReadAllText(cookie));
            // Going back past the first page the panel ever showed stays there.
            Enumerable.Range(0, 1000).ToList().ForEach(i => main.GoBackOnePage());
            Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            // The header is hidden on the login page.
            Assert.False(main.ShowHeader);

            ((CFDMainViewModel)main).HeaderControl.LogoutCommand.Execute(null);
            // Logging out from the header returns to the login page and clears the signed-in flag.
            Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            Assert.False(main.IsUserLoggedIn);
        }
    
        [Fact]
        public void WithoutKeyTheSetupPageTakesTheKeyAndOpensProjects()
        {
            // Starts with neither the key nor the URL set in the environment.
            ICFDMainViewModel main = Start(configured: false);
            LoginPageViewModel login = Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            login.EULA_Agreed = true;
            login.LogInCommand.Execute(null);
            // With no key, the login goes to the setup page at once, with no wait, and the user
            // stays signed out.
            AppSetupViewModel setup = Assert.IsType<AppSetupViewModel>(main.CurrentPage);
            Assert.False(main.IsUserLoggedIn);

            // The key is typed on the setup page. APIUrl keeps the page's own value and is checked
            // against the environment below.
            setup.APIKey = TestService.Key;
            setup.AppSetupCommand.Execute(null);
            WaitForPage<ProjectsCentralViewModel>(main);
            // Setup writes both values into the same environment variables that TestService.SignIn
            // sets.
            Assert.Equal(TestService.Key, Environment.GetEnvironmentVariable("SIMSCALE_API_KEY"));
            Assert.Equal(setup.APIUrl, Environment.GetEnvironmentVariable("SIMSCALE_API_URL"));
            Assert.True(main.AuthSuccess);
        }
    
        /// <summary>A document with the model on layers, as the user would have it.</summary>
        private static RhinoDoc Model()
        {
            // The document is created with no template.
            RhinoDoc doc = RhinoDoc.Create(null);
            // Caches each layer name's index, so boxes on the same layer share one gray layer; the
            // first box for a name adds that layer.
            Dictionary<string, int> indices = new Dictionary<string, int>();
            void Box(string layer, double x0, double y0, double z0, double x1, double y1, double z1)
            {
                if (!indices.TryGetValue(layer, out int index)) indices[layer] = index = doc.Layers.Add(layer, Color.Gray);
                doc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1))),
                    new ObjectAttributes { LayerIndex = index });
            }
            // Footprints and heights in model units. The first building spans 0..20 by 0..20 and
            // is 30 high, the height of the roof added below. The tower spans 60..70 by 40..50,
            // centred on (65, 45).
            Box("Buildings", 0, 0, 0, 20, 20, 30);
            Box("Buildings", 40, 0, 0, 55, 25, 18);
            Box("Context", -60, -40, 0, -40, -10, 12);
            Box("Trees", 25, 30, 3, 31, 36, 9);
            Box("Tower", 60, 40, 0, 70, 50, 45);
            // The ground is a flat square from -150 to 200 in x and y at z 0, with tolerance
            // 0.001, on its own green layer.
            doc.Objects.AddBrep(Brep.CreateFromCornerPoints(new Point3d(-150, -150, 0), new Point3d(200, -150, 0),
                new Point3d(200, 200, 0), new Point3d(-150, 200, 0), 0.001), new ObjectAttributes { LayerIndex = doc.Layers.Add("Ground", Color.Green) });
            // One triangle with three vertices at height 1.5. The structural test expects exactly
            // these vertices as its probe list.
            Mesh probeMesh = new Mesh();
            probeMesh.Vertices.Add(30, 10, 1.5);
            probeMesh.Vertices.Add(32, 10, 1.5);
            probeMesh.Vertices.Add(32, 12, 1.5);
            probeMesh.Faces.AddFace(0, 1, 2);
            probes = doc.Objects.AddMesh(probeMesh, new ObjectAttributes { LayerIndex = doc.Layers.Add("Probes", Color.Blue) });
            // The single plane origin (5, 5, 0). The structural test expects every vertical
            // cutting plane to use it as its origin.
            planeOrigin = doc.Objects.AddPoint(new Point3d(5, 5, 0), new ObjectAttributes { LayerIndex = doc.Layers.Add("Origins", Color.Black) });
            // A flat square at z 30 over the first building, queued as the roof pick on the
            // comfort page.
            roof = doc.Objects.AddBrep(Brep.CreateFromCornerPoints(new Point3d(0, 0, 30), new Point3d(20, 0, 30),
                new Point3d(20, 20, 30), new Point3d(0, 20, 30), 0.001), new ObjectAttributes { LayerIndex = doc.Layers.Add("Roofs", Color.Red) });
            return doc;
        }

        /// <summary>Starts a new project from the header; the form first refuses its placeholders.</summary>
        private static NewProjectSettings01ViewModel NameNewProject(ICFDMainViewModel main, string number = "2003")
        {
            ((CFDMainViewModel)main).HeaderControl.NewProjectCommand.Execute(null);
            // Executing the command with empty fields stays on the page and lists all four
            // required fields. The assertion pins that exact text.
            NewProjectViewModel names = Assert.IsType<NewProjectViewModel>(main.CurrentPage);
            names.NewProjectCommand.Execute(null);
            Assert.Equal("Please provide a valid input for: Project Name, Project Number, Description, Location.", names.WarningMessage);
            // With the default number, the project appears on the service as "2003-Harbour":
            // number and name joined by a hyphen, with no spaces.
            names.ProjectName = "Harbour";
            names.ProjectNr = number;
            names.Description = "wizard";
            names.Location = "Rotterdam";
            names.NewProjectCommand.Execute(null);
            return Assert.IsType<NewProjectSettings01ViewModel>(main.CurrentPage);
        }

        /// <summary>Picks the named layers on a layer tile's selection page and confirms them.</summary>
        private static void PickLayers(ICFDMainViewModel main, System.Windows.Input.ICommand loadLayers, params string[] names)
        {
            // Opens the selection page for that tile.
            loadLayers.Execute(null);
            NewProjectSelectLayersViewModel page = Assert.IsType<NewProjectSelectLayersViewModel>(main.CurrentPage);
            // Both lists are filtered by name, so a name that matches nothing selects nothing, and
            // no assertion reports it.
            foreach (SelectableLayer layer in page.Layers.Where(l => names.Contains(l.Name)))
            {
                layer.IsSelected = true;
            }
            foreach (SelectableVegetationLayer layer in page.VegetationLayers.Where(l => names.Contains(l.Name)))
            {
                layer.IsSelected = true;
                // Each selected vegetation layer gets a tree height of 12, which the wizard test
                // reads back from the case.
                layer.TreeHeight = 12;
            }
            // Continue closes the selection page; callers then expect the layers page to be
            // current again.
            page.ProjectFooterControl.ContinueCommand.Execute(null);
        }

        /// <summary>
        /// Walks the new-project wizard as the user does, from the header's New Project to the
        /// summary (page 10): names, layers with a scenario, quality, wind data from a file, terrain,
        /// comfort layer and result planes.
        /// </summary>
        private static NewProjectSettings10ViewModel Wizard(ICFDMainViewModel main)
        {
            // The first three default tiles get Buildings, Context and Ground in that order, which
            // is the order the wizard test expects in SelectedLayers.
            NewProjectSettings01ViewModel layers = NameNewProject(main);
            PickLayers(main, layers.DefaultLayers[0].LoadLayersCommand, "Buildings");
            PickLayers(main, layers.DefaultLayers[1].LoadLayersCommand, "Context");
            PickLayers(main, layers.DefaultLayers[2].LoadLayersCommand, "Ground");
            PickLayers(main, layers.DefaultVegetationLayers[0].LoadLayersCommand, "Trees");
            // Adds the tile that the case stores under "Additional Scenario 1".
            layers.AddScenarioCommand.Execute(null);
            PickLayers(main, layers.AdditionalScenarios[0].LoadLayersCommand, "Tower");
            // The page is fetched again after the selection pages close, before continuing from
            // it.
            layers = Assert.IsType<NewProjectSettings01ViewModel>(main.CurrentPage);
            layers.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings03ViewModel quality = Assert.IsType<NewProjectSettings03ViewModel>(main.CurrentPage);
            // The quality page opens with no warning.
            Assert.Equal(string.Empty, quality.ProjectFooterControl.WarningMessage);
            // An empty wind file is tried first. Continue still reaches page 04, but with a
            // warning about the number of directions, and the test steps back.
            string empty = Path.Combine(Path.GetTempPath(), "wind-empty.csv");
            File.WriteAllText(empty, "");
            main.CFDMainCase.WindDataPaths = new List<string> { empty };
            quality.ProjectFooterControl.ContinueCommand.Execute(null);
            Assert.Equal("Make sure the wind data file matches the number of wind directions selected!",
                Assert.IsType<NewProjectSettings04ViewModel>(main.CurrentPage).ProjectFooterControl.WarningMessage);
            main.GoBackOnePage();
            // A title line, a header with four speed buckets, then 16 rows D0..D15 with values 2,
            // 3, 1 and (d % 4) * 0.25. D3, for example, ends in 0.75. The assertions expect each
            // value divided by 100: 2 gives 0.02, and D3's 0.75 gives 0.0075. The 16 rows become
            // "16 directions".
            string wind = Path.Combine(Path.GetTempPath(), "wind16.csv");
            File.WriteAllLines(wind, new[] { " - Wind Frequency (m/s)", "<=2,<=4,<=6,>6" }
                .Concat(Enumerable.Range(0, 16).Select(d => "D" + d + ",2,3,1," + (d % 4) * 0.25)));
            main.CFDMainCase.WindDataPaths = new List<string> { wind };
            quality.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings04ViewModel windPage = Assert.IsType<NewProjectSettings04ViewModel>(main.CurrentPage);
            // WindUpload is true only if the file was accepted; otherwise the footer warning is
            // shown as the failure message.
            Assert.True(windPage.WindUpload, windPage.ProjectFooterControl.WarningMessage);
            windPage.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings05ViewModel terrain = Assert.IsType<NewProjectSettings05ViewModel>(main.CurrentPage);
            terrain.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings06ViewModel comfort = Assert.IsType<NewProjectSettings06ViewModel>(main.CurrentPage);
            // Ground is chosen as the comfort layer.
            comfort.ComfortLayers.First(l => l.Name == "Ground").IsSelected = true;
            // The queued roof is what the roof selection command receives.
            RhinoGet.QueueObjects(roof);
            comfort.SelectRoofSurfacesCommand.Execute(null);
            comfort.ProjectFooterControl.ContinueCommand.Execute(null);

            // In this route the comfort page leads straight to the planes page. The force and
            // probe pages appear only in the structural route.
            NewProjectSettings09ViewModel planes = Assert.IsType<NewProjectSettings09ViewModel>(main.CurrentPage);
            planes.ProjectFooterControl.ContinueCommand.Execute(null);
            return Assert.IsType<NewProjectSettings10ViewModel>(main.CurrentPage);
        }

        [Fact]
        public void NewProjectWizardCollectsTheChoicesAndPreviewsThem()
        {
            ICFDMainViewModel main = Start();
            NewProjectSettings10ViewModel summary = Wizard(main);

            // Checks what the case collected from the wizard: the three default layers in order,
            // one vegetation layer at height 12, the Tower scenario, and the wind buckets from the
            // file.
            Assert.Equal(new[] { "Buildings", "Context", "Ground" }, main.CFDMainCase.SelectedLayers.Select(l => l.Name));
            Assert.Equal(12, Assert.Single(main.CFDMainCase.SelectedLayersVegetation).TreeHeight);
            Assert.Equal("Tower", Assert.Single(main.CFDMainCase.SelectedScenarios["Additional Scenario 1"]).Name);
            Assert.Equal(4, main.CFDMainCase.WindspeedBuckets.Count);
            Assert.Equal(0.02, main.CFDMainCase.WindspeedBuckets[Tuple.Create(0.0, 2.0)][5], 10);
            Assert.Equal(0.0075, main.CFDMainCase.WindspeedBuckets[Tuple.Create(6.001, 21.0)][3], 10);
            Assert.Equal(new[] { "16 directions" }, summary.SummaryText.Single(item => item.Name == "Directions to run:").Content);
            // The summary hides its continue button, yet the launch test still executes the
            // command directly.
            Assert.False(summary.ProjectFooterControl.ShowContinueButton);

            // After a redraw, the active view's display pipeline keeps its calls with method names
            // and arguments. The test looks for shaded meshes, a false-colour mesh whose first
            // vertex colour is DeepPink, and curves.
            document.Views.Redraw();
            List<string> drawn = document.Views.ActiveView.DisplayPipeline.Calls.Select(call => call.Method).ToList();
            Assert.Contains("DrawMeshShaded", drawn);
            Assert.Contains(document.Views.ActiveView.DisplayPipeline.Calls, call => call.Method == "DrawMeshFalseColors"
                && ((Mesh)call.Arguments[0]).VertexColors.Count > 0 && ((Mesh)call.Arguments[0]).VertexColors[0].ToArgb() == Color.DeepPink.ToArgb());
            Assert.Contains("DrawCurve", drawn);
        }
    
        [Fact]
        public void NewProjectIsExportedEstimatedAndRun()
        {
            ICFDMainViewModel main = Start();
            Wizard(main).ProjectFooterControl.ContinueCommand.Execute(null);
            // The start page shows at once; estimation runs in the background and ends on the
            // estimate summary.
            Assert.IsType<NewProjectSimulationStartViewModel>(main.CurrentPage);

            NewProjectSummaryViewModel estimate = WaitForPage<NewProjectSummaryViewModel>(main);
            Assert.True(estimate.IsLaunchSuccessfull);
            // The expected formats are a value followed by a low - high range, in GPU hours and in
            // minutes.
            Assert.Matches(@"^[0-9.]+ GPU Hours \([0-9.]+ - [0-9.]+\)$", estimate.EstimatedCost);
            Assert.Matches(@"^[0-9.]+ Min\. \([0-9.]+ - [0-9.]+\)$", estimate.EstimatedRuntime);
            // The service is queried with a page size of 100, page 1, and the project is matched
            // by the name that NameNewProject's defaults produce.
            Project project = new ProjectsApi(Service()).GetProjects(100, 1).Embedded.Single(p => p.Name == "2003-Harbour");
            // Two simulations are expected in the project.
            Assert.Equal(2, new SimulationsApi(Service()).GetSimulations(project.ProjectId, 100, 1).Embedded.Count);

            // Continue starts the runs.
            estimate.ProjectFooterControl.ContinueCommand.Execute(null);
            Assert.IsType<NewProjectRunningViewModel>(main.CurrentPage);
            Stopwatch watch = Stopwatch.StartNew();
            List<SimScale.Sdk.Model.SimulationRun> runs;
            // Every 100 ms for up to 60 seconds, collects the runs of every simulation, and stops
            // once there are at least two and every run is FINISHED.
            do
            {
                Thread.Sleep(100);
                runs = new SimulationsApi(Service()).GetSimulations(project.ProjectId, 100, 1).Embedded
                    .SelectMany(simulation => new SimulationRunsApi(Service()).GetSimulationRuns(project.ProjectId, simulation.SimulationId, 100, 1).Embedded)
                    .ToList();
            }
            while ((runs.Count < 2 || runs.Any(run => run.Status != Status.FINISHED)) && watch.Elapsed < TimeSpan.FromSeconds(60));
            // Exactly two runs are required, both finished, so a timeout fails here.
            Assert.Equal(new Status?[] { Status.FINISHED, Status.FINISHED }, runs.Select(run => run.Status));
        }
    
        /// <summary>Signs in with the licence accepted; the projects page shows.</summary>
        private static ICFDMainViewModel SignIn()
        {
            // Same as the login part of the sign-in test, and returns on the projects page.
            ICFDMainViewModel main = Start();
            LoginPageViewModel login = Assert.IsType<LoginPageViewModel>(main.CurrentPage);
            login.EULA_Agreed = true;
            login.LogInCommand.Execute(null);
            WaitForPage<ProjectsCentralViewModel>(main);
            return main;
        }

        [Fact]
        public void SignedInUserWithoutProjectsReachesTheProjectsPage()
        {
            // A service that holds no projects: the stand-in's store is emptied here and refilled after.
            var store = (System.Collections.IList)typeof(ProjectsApi).Assembly.GetType("SimScale.Sdk.Api.Store").GetField("Projects").GetValue(null);
            // The store is copied before clearing, so the finally block can restore it in the same
            // order even if sign-in fails.
            object[] kept = store.Cast<object>().ToArray();
            store.Clear();
            try
            {
                ICFDMainViewModel main = SignIn();
                Assert.True(main.AuthSuccess);
                // With an empty store, sign-in still succeeds and lists no projects.
                Assert.Empty(main.Projects);
            }
            finally
            {
                kept.ToList().ForEach(project => store.Add(project));
            }
        }

        [Fact]
        public void ProjectsPageListsTheServicesProjectsNewestFirst()
        {
            // One project exists before sign-in and one is created after it, so the second one
            // shows only once the projects page is loaded again from the header.
            new ProjectsApi(Service()).CreateProject(new Project(null, null, "2004 - Older", "older"));
            ICFDMainViewModel main = SignIn();
            new ProjectsApi(Service()).CreateProject(new Project(null, null, "2005 - Newer", "newer"));

            ((CFDMainViewModel)main).HeaderControl.GoToProjectsCommand.Execute(null);
            WaitForPage<ProjectsCentralViewModel>(main);
            List<string> names = main.Projects.Select(tile => tile.Name).ToList();
            // The newer project is listed before the older one.
            Assert.True(names.IndexOf("2005 - Newer") < names.IndexOf("2004 - Older"));
            ProjectTileViewModel newer = main.Projects.Single(tile => tile.Name == "2005 - Newer");
            // The tile's number is "2005", taken from the project name "2005 - Newer".
            Assert.Equal("2005", newer.ProjectNr);
            // A project created moments ago reads as "0 hours ago".
            Assert.Equal("0 hours ago", main.CalculateTimeSinceCreated(newer.Project));
        }

        /// <summary>
        /// Stands in for the panel's UI thread: runs what background work posts back and keeps
        /// what it throws.
        /// </summary>
        private class UiContext : SynchronizationContext
        {
            /// <summary>
            /// Written on whichever thread posts and read by the test thread while it polls. A
            /// later exception replaces an earlier one.
            /// </summary>
            public Exception Error { get; private set; }

            /// <summary>
            /// Runs the callback at once on the posting thread instead of queueing it, so work that
            /// is posted back finishes inside the background task.
            /// </summary>
            public override void Post(SendOrPostCallback callback, object state)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Error = e;
                }
            }
        }

        [Fact]
        public void OpeningAProjectStoresItsSetupsRunsAndResults()
        {
            // The launch runs once per test run, on the first access, and its outcome is shared.
            // If it failed, the estimate and run messages together become the failure text.
            TestService.Launched launched = TestService.Launch.Value;
            Assert.True(launched.Ran, launched.EstimateMessage + launched.RunMessage);
            string projectId = launched.ProjectId;
            ICFDMainViewModel main = SignIn();

            UiContext ui = new UiContext();
            // The context is current only while the command starts, and is cleared afterwards so
            // that no other code on this thread sees it.
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                main.Projects.Single(tile => tile.Project.Id == projectId).GoToProjectCommand.Execute(null);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }
            Stopwatch watch = Stopwatch.StartNew();
            // IsLoading drops before the results page is made, so wait for that page's error too.
            while ((main.IsLoading || ui.Error == null) && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(50);
            }

            // The results page itself holds a WPF image, which does not load under Mono.
            Assert.Contains("PresentationCore", ui.Error?.ToString() ?? "");
            // Setup names, taken up to the first space and sorted: two directions, 000 and 090,
            // for the base case and for Scenario1, which makes four.
            Assert.Equal(new[] { "000", "090", "Scenario1-000", "Scenario1-090" },
                main.SelectedProjectTree.SimulationSetups.Select(setup => setup.SetupName.Split(' ')[0]).OrderBy(name => name));
            // The first run's results must be stored under its run id, with the same count. Four
            // runs are expected, one for each setup.
            SimulationRunViewModel run = main.SelectedProjectTree.SimulationSetups.SelectMany(setup => setup.SimulationRuns).First();
            Assert.NotEmpty(run.Results);
            Assert.Equal(4, main.SelectedProjectRuns.Count);
            Assert.Equal(run.Results.Count, main.SelectedProjectResults[run.RunId].Count);
        }
    
        [Fact]
        public void BuildAndRunFailuresOnTheWorkersShowAsWarnings()
        {
            // Only Buildings is chosen, so the case has geometry but no domain yet.
            ICFDMainViewModel main = Start();
            NewProjectSettings01ViewModel layers = NameNewProject(main, "2007");
            PickLayers(main, layers.DefaultLayers[0].LoadLayersCommand, "Buildings");
            Assert.IsType<NewProjectSettings01ViewModel>(main.CurrentPage).ProjectFooterControl.ContinueCommand.Execute(null);
            // Waits up to 30 seconds for the case to report a warning, and fails if none appears.
            void WaitForWarning()
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (string.IsNullOrEmpty(main.CFDMainCase.WarningMessage) && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(50);
                }
                Assert.NotEmpty(main.CFDMainCase.WarningMessage ?? "");
            }

            // Geometry but no domain yet: building the case throws; with no case built, running throws.
            main.CFDMainCase.WarningMessage = "";
            // Jumps straight to the start page, outside the wizard's order. The warning is cleared
            // first, so only a new one ends the wait.
            main.GoToPage<NewProjectSimulationStartViewModel>();
            WaitForWarning();
            // The start page flags that it has a message to show.
            Assert.True(Assert.IsType<NewProjectSimulationStartViewModel>(main.CurrentPage).ShowMessage);
            main.CFDMainCase.WarningMessage = "";
            // Going to the running page with no case built must also produce a warning.
            main.GoToPage<NewProjectRunningViewModel>();
            WaitForWarning();
        }

        [Fact]
        public void RemovedScenarioLeavesTheCaseAndNewScenariosKeepDistinctNames()
        {
            // Two scenario tiles are added, but only the first gets the Tower layer.
            ICFDMainViewModel main = Start();
            NewProjectSettings01ViewModel layers = NameNewProject(main);
            PickLayers(main, layers.DefaultLayers[0].LoadLayersCommand, "Buildings");
            layers.AddScenarioCommand.Execute(null);
            layers.AddScenarioCommand.Execute(null);
            PickLayers(main, layers.AdditionalScenarios[0].LoadLayersCommand, "Tower");
            layers = Assert.IsType<NewProjectSettings01ViewModel>(main.CurrentPage);
            layers.ProjectFooterControl.ContinueCommand.Execute(null);
            Assert.IsType<NewProjectSettings03ViewModel>(main.CurrentPage);
            // After continuing, the case holds the first scenario under its tile name.
            Assert.True(main.CFDMainCase.SelectedScenarios.ContainsKey("Additional Scenario 1"));

            // Back on the layers page, removing scenario 1 also removes its entry from the case. A
            // newly added tile continues the numbering, so the tiles read 2 and 3 and the name 1
            // is not used again.
            main.GoBackOnePage();
            layers.AdditionalScenarios[0].RemoveScenarioCommand.Execute(null);
            layers.AddScenarioCommand.Execute(null);
            Assert.False(main.CFDMainCase.SelectedScenarios.ContainsKey("Additional Scenario 1"));
            Assert.Equal(new[] { "Additional Scenario 2", "Additional Scenario 3" }, layers.AdditionalScenarios.Select(tile => tile.Name));
        }
    
        [Fact]
        public void StructuralStudyTakesChosenDirectionsForcesOriginProbesAndPlaneOrigins()
        {
            ICFDMainViewModel main = Start();
            NewProjectSettings01ViewModel layers = NameNewProject(main, "2006");
            PickLayers(main, layers.DefaultLayers[0].LoadLayersCommand, "Buildings");
            PickLayers(main, layers.DefaultLayers[2].LoadLayersCommand, "Ground");
            layers = Assert.IsType<NewProjectSettings01ViewModel>(main.CurrentPage);
            // Buildings and Ground alone are enough for the continue button to show.
            Assert.True(layers.ProjectFooterControl.ShowContinueButton);
            layers.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings03ViewModel quality = Assert.IsType<NewProjectSettings03ViewModel>(main.CurrentPage);
            // Records every property change on the case while the simulation type is switched.
            List<string> raised = new List<string>();
            main.CFDMainCase.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            // Switching to structural loading raises ShowDirectionControl, so the direction page
            // shows its direction controls.
            quality.SelectedSimulationType = SimulationType.StructuralLoading;
            Assert.Contains(nameof(main.CFDMainCase.ShowDirectionControl), raised);
            // High quality appears in the summary as "High Resolution".
            quality.SelectedCFDQuality = CFDQualityResolution.High;
            quality.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings04ViewModel directions = Assert.IsType<NewProjectSettings04ViewModel>(main.CurrentPage);
            Assert.True(directions.ShowDirectionControl);
            // Selects the first and third directions. The summary lists their names with a degree
            // sign, joined by "|".
            directions.Directions[0].IsSelected = true;
            directions.Directions[2].IsSelected = true;
            directions.ProjectFooterControl.ContinueCommand.Execute(null);
            Assert.IsType<NewProjectSettings05ViewModel>(main.CurrentPage).ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings07ViewModel forces = Assert.IsType<NewProjectSettings07ViewModel>(main.CurrentPage);
            forces.ForcesMomentsLayers.Single(l => l.Name == "Buildings").IsSelected = true;
            // The queued point is rounded to three decimals in the text: 10.12345 shows as 10.123,
            // and 10 shows as 10 with no trailing zeros.
            RhinoGet.QueuePoint(new Point3d(10, 10.12345, 0));
            forces.SelectForcesOriginCommand.Execute(null);
            Assert.Equal("Origin: 10, 10.123, 0", forces.SelectedOriginString);
            forces.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings08ViewModel results = Assert.IsType<NewProjectSettings08ViewModel>(main.CurrentPage);
            // The queued probe mesh counts as one additional mesh and one probe set.
            RhinoGet.QueueObjects(probes);
            results.LoadProbesCommand.Execute(null);
            Assert.Equal("1 Additional Meshes selected", results.SelectedProbesString);
            results.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings09ViewModel planes = Assert.IsType<NewProjectSettings09ViewModel>(main.CurrentPage);
            // The queued point becomes the origin for the result planes.
            RhinoGet.QueueObjects(planeOrigin);
            planes.SelectPlanesOriginCommand.Execute(null);
            Assert.Equal("1 Origin points selected", planes.SelectedOriginString);
            planes.ProjectFooterControl.ContinueCommand.Execute(null);

            NewProjectSettings10ViewModel summary = Assert.IsType<NewProjectSettings10ViewModel>(main.CurrentPage);
            // Joins one summary entry's content lines with "|" for comparison.
            string Summary(string heading) => string.Join("|", summary.SummaryText.Single(item => item.Name == heading).Content);
            Assert.Equal("High Resolution", Summary("Simulation Fineness:"));
            Assert.Equal(directions.Directions[0].Name + "°|" + directions.Directions[2].Name + "°", Summary("Directions to run:"));
            Assert.Equal("1 Probe sets selected", Summary("Probe sets:"));

            summary.ProjectFooterControl.ContinueCommand.Execute(null);
            // The launch must reach the estimate summary and report success.
            Assert.True(WaitForPage<NewProjectSummaryViewModel>(main).IsLaunchSuccessfull);
            Kernel.CaseCompiled built = main.CFDMainCase.CaseCompiled;
            // The built case has exactly one probe post-processor, holding the three mesh
            // vertices. Its probe table CSV under ExportPath/Geometry has four lines.
            Kernel.PostProcessingGeometry probeSet = Assert.Single(built.PostProcessors, pp => pp.Type == Kernel.Utilities.PostProcessingType.ProbePoints);
            Assert.Equal(new[] { new CoreGeo.Vertex(30, 10, 1.5), new CoreGeo.Vertex(32, 10, 1.5), new CoreGeo.Vertex(32, 12, 1.5) }, probeSet.ProbeList);
            Assert.Equal(4, File.ReadAllLines(Path.Combine(built.ExportPath, "Geometry", "probeTable_" + probeSet.Name + ".csv")).Length);
            // All X and Y plane lists of every cutting-plane processor are flattened, and each
            // plane must use the picked origin (5, 5, 0).
            List<CoreGeo.Plane> vertical = built.PostProcessors.Where(pp => pp.Type == Kernel.Utilities.PostProcessingType.CuttingPlane)
                .SelectMany(pp => pp.PlanesX.Concat(pp.PlanesY).SelectMany(planes => planes)).ToList();
            Assert.NotEmpty(vertical);
            Assert.All(vertical, plane => Assert.Equal(new CoreGeo.Vertex(5, 5, 0), plane.Origin));
            // On the service, each simulation's model must carry exactly one probe-points entry in
            // its result control.
            Project project = new ProjectsApi(Service()).GetProjects(100, 1).Embedded.Single(p => p.Name == "2006-Harbour");
            Assert.All(new SimulationsApi(Service()).GetSimulations(project.ProjectId, 100, 1).Embedded, simulation => Assert.Single(((IncompressiblePacefish)
                new SimulationsApi(Service()).GetSimulation(project.ProjectId, simulation.SimulationId, null).Model).ResultControl.ProbePoints));
        }
    }
}
