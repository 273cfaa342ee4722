/*
 * Tests the SimScale side of the kernel: sign-in, listing and opening projects and runs,
 * downloading single results, estimating, running, downloading a whole case, and the error texts
 * the service returns. Most tests read the outcome of one shared launch through Launch.Value
 * instead of launching again. That launch carries the exported case, its specs, simulation and run
 * ids, run limits and logs. Tests that point the sign-in at an unreachable address restore the
 * normal sign-in in a finally block, so later tests still reach the service. RunResults opens a
 * run the way the program does: list projects, deconstruct the project, then deconstruct the named
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CORE.CFD.Kernel;
using CORE.CFD.Kernel.EnsightGold;
using CORE.CFD.Kernel.VTK;
using CORE.CFD.Simscale;
using CORE.CFD.Simscale.SimScale_Project;
using CORE.Library.Geometries;
using NLog;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;
using Xunit;
using static CORE.CFD.Kernel.Utilities;
using static CORE.CFD.Tests.TestService;
using SimscaleUtilities = CORE.CFD.Simscale.Utilities.Utilities;

namespace CORE.CFD.Tests
{
    /// <summary>
    /// The SimScale jobs of 003 against the SDK stand-in, on the test model exported by the kernel
    /// (two wind directions, probes, scenario "Scenario1" with a tower).
    /// </summary>
    public class SimscaleTests
    {
        /// <summary>
        /// One logger shared by every Simscale_Projects and SimscaleUtilities call in this class.
        /// </summary>
        static readonly Logger Central = NewLog().Logger;

        /// <summary>The launched project's run as 004 opens it: list, deconstruct project, deconstruct run.</summary>
        static List<SimScaleResult> RunResults(string runName, out string spec)
        {
            // Takes the project id from the shared launch, so this helper needs the launch to have
            // created its project first.
            string projectId = Launch.Value.ProjectId;
            // Single throws unless exactly one listed project has this id.
            SimScaleProject project = Simscale_Projects.ListProjects(Central).Single(p => p.Id == projectId);
            Assert.True(Simscale_Projects.DeconstructProject(project, Central, out _, out _, out _, out _, out List<SimScaleSimulationRun> runs, out string message), message);
            // Requires exactly one run with this name; the run's spec text is handed back through
            // spec so callers can check which geometry it uses.
            Assert.True(Simscale_Projects.DeconstructRun(runs.Single(r => r.Name == runName), Central, out _, out List<SimScaleResult> results, out spec, out message), message);
            return results;
        }

        [Fact]
        public void SignInNeedsTheKeyAndUrlAndReachesTheService()
        {
            SignIn();
            Configuration config = SimscaleUtilities.CheckAuthAndGetConfig(out string message, Central);
            // The configured base path is the sign-in URL with /v0 appended, and the key is sent
            // in the X-API-KEY header.
            Assert.Equal(Url + "/v0", config.BasePath);
            Assert.Equal("test-key", config.ApiKey["X-API-KEY"]);
            Assert.True(SimscaleUtilities.TestAuthentication(out message, true, Central));

            // A null key, the two placeholder texts and a sign-in without URL (the "no url" entry
            // passes false as the second argument) must all be rejected. CheckAuthAndGetConfig
            // returns null with the same message, and TestAuthentication returns false.
            foreach (string key in new[] { null, "Your API Key goes here...", "Please provide your input...", "no url" })
            {
                SignIn(key, key != "no url");
                Assert.Null(SimscaleUtilities.CheckAuthAndGetConfig(out message, Central));
                Assert.Equal("No API Key or URL available - Ensure you have access to run simulations on Simscale!", message);
                Assert.False(SimscaleUtilities.TestAuthentication(out message, true, Central));
            }
            // Restores a valid sign-in so tests that run after this one are not left without a
            // key.
            SignIn();
        }

        [Fact]
        public void ListProjectsNewestFirstFilteredAndQuick()
        {
            SignIn();
            var projectsApi = new ProjectsApi(SimscaleUtilities.CheckAuthAndGetConfig(out _, Central));
            // Twelve projects named List-0 to List-11, created in that order, so List-11 is the
            // newest.
            for (int i = 0; i < 12; i++)
            {
                projectsApi.CreateProject(new Project(null, null, "List-" + i, "listed"));
            }

            List<SimScaleProject> all = Simscale_Projects.ListProjects(Central);
            // GetProjects(1, 1) fetches a single item only to read Meta.Total, the service's
            // project count; ListProjects must gather every project, not just a first page.
            Assert.Equal(projectsApi.GetProjects(1, 1).Meta.Total, all.Count);
            Assert.Equal("List-11", all[0].Name);
            // The listing must already be in descending creation order, so sorting it again
            // changes nothing.
            Assert.Equal(all.OrderByDescending(p => p.CreatedAt).Select(p => p.CreatedAt), all.Select(p => p.CreatedAt));
            // The filter matches on name text: List-1, List-10 and List-11 contain "List-1",
            // List-2 to List-9 do not, and the newest-first order is kept.
            Assert.Equal(new[] { "List-11", "List-10", "List-1" }, Simscale_Projects.ListProjects(Central, "List-1").Select(p => p.Name));
            // Passing true as the third argument caps the listing at ten projects.
            Assert.Equal(10, Simscale_Projects.ListProjects(Central, null, true).Count);
        }

        [Fact]
        public void OpenALaunchedProjectAndOneOfItsRuns()
        {
            SignIn();
            SimScaleProject project = Simscale_Projects.ListProjects(Central).Single(p => p.Id == Launch.Value.ProjectId);
            Assert.True(Simscale_Projects.DeconstructProject(project, Central, out string name, out string description, out List<SimScaleSimulationSetup> setups,
                out List<SimScaleSimulationGeometry> geometries, out List<SimScaleSimulationRun> runs, out string message), message);
            // The project name is the case name given in TestModel.Case.
            Assert.Equal("1-Test", name);
            // The description is the export folder name followed by the solver text.
            Assert.Equal(Path.GetFileName(Launch.Value.Case.ExportPath) + " - Incompressible LBM via CSharp SDK", description);
            // One geometry for the base model and one for the scenario, named with the scenario
            // suffix.
            Assert.Equal(new[] { "mergedGeometry", "mergedGeometry-Scenario1" }, geometries.Select(g => g.Name).OrderBy(n => n));
            // Specs are named by wind direction as three digits, so 0 and 90 degrees give 000 and
            // 090; scenario specs carry the scenario name as a prefix.
            string[] specs = { "000", "090", "Scenario1-000", "Scenario1-090" };
            Assert.Equal(specs.Select(s => s + " - Incompressible LBM"), setups.Select(s => s.Name).OrderBy(n => n));
            Assert.Equal(specs.Select(s => "Run - " + s), runs.Select(r => r.Name).OrderBy(n => n));
            // Each run must point at the id of the setup whose name it carries.
            Assert.All(runs, r => Assert.Equal(setups.Single(s => s.Name == r.SetupName).Id, r.SetupId));

            List<SimScaleResult> results = RunResults("Run - Scenario1-000", out string spec);
            // The scenario run's spec must reference the scenario's own geometry id.
            Assert.Contains(geometries.Single(g => g.Name == "mergedGeometry-Scenario1").Id.ToString(), spec);
            // Ordinal sorting fixes the expected order regardless of culture, with uppercase
            // before lowercase. Trim removes the trailing space left when a result has no
            // quantity.
            Assert.Equal(new[]
            {
                "Convergence Plot CONVERGENCE_PLOT RESIDUALS", "Solution Field SOLUTION_FIELD AVERAGED_SOLUTION",
                "Solution Field SOLUTION_FIELD SNAPSHOT_SOLUTION", "Solution Field SOLUTION_FIELD TRANSIENT_SOLUTION",
                "extractForcesMoments_Buildings2 PLOT FORCE_PLOT Forces", "extractForcesMoments_Buildings2 PLOT FORCE_PLOT Moments",
                "extractForcesMoments_Tower-1 PLOT FORCE_PLOT Forces", "extractForcesMoments_Tower-1 PLOT FORCE_PLOT Moments",
                "probes3 PLOT PROBE_POINT_PLOT Umag", "probes3 PLOT PROBE_POINT_PLOT Ux", "probes3 PLOT PROBE_POINT_PLOT Uy",
                "probes3 PLOT PROBE_POINT_PLOT Uz", "probes3 TABLE PROBE_POINT_PLOT_STATISTICAL_DATA",
            }, results.Select(r => (r.Name + " " + r.Type + " " + r.Category + " " + r.Quantity).Trim()).OrderBy(n => n, StringComparer.Ordinal));
            // Every result in this run has Direction -1.
            Assert.All(results, r => Assert.Equal(-1, r.Direction));
        }

        [Fact]
        public void DownloadOneResultOrReuseItsCopyAndReadTheField()
        {
            SignIn();
            List<SimScaleResult> run = RunResults("Run - 000", out _);
            // One solution-field archive and the first plot result, so both kinds of download are
            // covered.
            SimScaleResult result = run.Single(r => r.Category == "AVERAGED_SOLUTION"), plot = run.First(r => r.Type == "PLOT");
            var noFilter = new List<string>();
            string message;

            // A download that reaches no one fails, and leaves no copy that counts as current.
            SignIn(Key, true, Unreachable);
            try
            {
                // The third argument true asks for a download, which must fail both for the
                // archive and for the plot.
                Assert.False(Simscale_Projects.DownloadResults(ref result, Central, true, result.Type, result.Name, result.Category, result.Quantity,
                    result.Direction, out message, noFilter, noFilter), message);
                Assert.False(Simscale_Projects.DownloadResults(ref plot, Central, true, plot.Type, plot.Name, plot.Category, plot.Quantity,
                    plot.Direction, out message, noFilter, noFilter), message);
            }
            finally
            {
                SignIn();
            }
            // With false nothing is downloaded, and the call can only succeed by reusing a local
            // copy.
            Assert.False(Simscale_Projects.DownloadResults(ref result, Central, false, result.Type, result.Name, result.Category, result.Quantity,
                result.Direction, out message, noFilter, noFilter), message);

            // An outdated archive longer than the new one is replaced whole (Mono takes the older of
            // the change and write times as the creation time).
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GarvelioCFD", "1-Test",
                "000 - Incompressible LBM", "Run - 000");
            // Creating the archive in Create mode replaces any file already at that path.
            using (ZipArchive old = ZipFile.Open(Path.Combine(folder, "AVERAGED_SOLUTION.zip"), ZipArchiveMode.Create))
            using (Stream entry = old.CreateEntry("old.vtu").Open())
            {
                // One megabyte of random bytes, seeded with 1 so the content is the same on every
                // run; random data barely compresses, so this archive is longer than the
                // downloaded one.
                byte[] noise = new byte[1 << 20];
                new Random(1).NextBytes(noise);
                entry.Write(noise, 0, noise.Length);
            }
            // Dating the write a day back makes the local copy older than the run's result.
            File.SetLastWriteTimeUtc(Path.Combine(folder, "AVERAGED_SOLUTION.zip"), DateTime.UtcNow.AddDays(-1));
            Assert.True(Simscale_Projects.DownloadResults(ref result, Central, true, result.Type, result.Name, result.Category, result.Quantity,
                result.Direction, out message, noFilter, noFilter), message);
            // Backslashes are turned into slashes so the comparison with Path.Combine holds on
            // Windows and Unix.
            Assert.Equal(Path.Combine(folder, "AVERAGED_SOLUTION.zip"), result.DownloadPath.Replace('\\', '/'));

            // Without downloading, the copy counts as current, also on a clock behind UTC.
            result.DownloadPath = null;
            // Keeps the current TZ so it can be put back; ClearCachedData makes TimeZoneInfo pick
            // up the changed variable.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.True(Simscale_Projects.DownloadResults(ref result, Central, false, result.Type, result.Name, result.Category, result.Quantity,
                    result.Direction, out message, noFilter, noFilter), message);
            }
            finally
            {
                // Puts TZ back, which deletes the variable if it was unset, because
                // SetEnvironmentVariable with null removes it.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
            // The message tells a reused copy apart from a fresh download.
            Assert.StartsWith("Downloaded file already exists - No updates", message);

            // The averaged archive holds VTK data, so only the VTK case is filled.
            Assert.True(Simscale_Projects.DeconstructSolutionField(result, out EnsightGoldCase ensight, out VTKCase vtk, out message), message);
            Assert.Null(ensight);
            Assert.Equal(new[] { "U", "Umag" }, vtk.Variables.Select(v => v.Name).OrderBy(n => n));
            // Block names are checked in the order the reader produces them, not sorted.
            Assert.Equal(new[] { "Slice at 5.75 m", "cuttingPlane1 - X 0", "cuttingPlane1 - Y 0", "cuttingPlane1 - Z 0" }, vtk.BlockData.Select(b => b.Name));
        }

        [Fact]
        public void EstimateDefinesOneSpecPerDirectionAndScenario()
        {
            Launched l = Launch.Value;
            // The estimate message is shown if the launch's estimate failed.
            Assert.True(l.Estimated, l.EstimateMessage);
            Assert.Equal(new[] { "000", "090", "Scenario1-000", "Scenario1-090" }, l.Specs.Keys.OrderBy(k => k));
            // Every spec has a simulation id, and no id with a value exists without a spec.
            Assert.Equal(l.Specs.Keys.OrderBy(k => k), l.SimIds.Where(s => s.Value.HasValue).Select(s => s.Key).OrderBy(k => k));

            // The scenario's specs are built on its own geometry, whose tower the forces refer to.
            Guid? geometry = l.Specs["000"].GeometryId, scenarioGeometry = l.Specs["Scenario1-000"].GeometryId;
            // Base specs share one geometry id and scenario specs another.
            Assert.NotEqual(geometry, scenarioGeometry);
            Assert.Equal(geometry, l.Specs["090"].GeometryId);
            Assert.Equal(scenarioGeometry, l.Specs["Scenario1-090"].GeometryId);
            // The quoted tower name appears only in the scenario spec's JSON, so forces refer to
            // the scenario geometry's tower.
            Assert.Contains("\"Scenario1-Tower\"", l.Specs["Scenario1-090"].ToJson());
            Assert.DoesNotContain("\"Scenario1-Tower\"", l.Specs["090"].ToJson());

            // Minutes and core hours (value, min, max) per spec; the run limit is the maximum plus three hours.
            Assert.Equal(l.Specs.Keys.OrderBy(k => k), l.MaxRunTimes.Keys.OrderBy(k => k));
            // Each entry pairs a limit with six estimates: indices 0 to 2 are minutes as value,
            // minimum and maximum, and 3 to 5 core hours in the same order.
            foreach ((double limit, double[] estimate) in l.MaxRunTimes.Values)
            {
                // The minimum must be positive and below the value, and the value below the
                // maximum.
                Assert.True(0 < estimate[1] && estimate[1] < estimate[0] && estimate[0] < estimate[2], string.Join(",", estimate));
                Assert.True(0 < estimate[4] && estimate[4] < estimate[3] && estimate[3] < estimate[5], string.Join(",", estimate));
                // The limit is the maximum minutes in seconds plus 10800 seconds. For example, a
                // 30-minute maximum gives 1800 + 10800 = 12600. Compared to six decimals.
                Assert.Equal(estimate[2] * 60 + 10800, limit, 6);
            }
        }

        [Fact]
        public void EstimateGrowsWithTheQualityUpToTheFinestMesh()
        {
            Launched l = Launch.Value;
            SignIn();
            var minutes = new List<double>();
            // Resolutions from coarsest to finest.
            foreach (Resolution resolution in new[] { Resolution.Low, Resolution.Medium, Resolution.High, Resolution.VeryHigh })
            {
                // This changes the shared case, so Medium is set back after the loop for the other
                // tests.
                l.Case.Domain.Settings.Resolution = resolution;
                Assert.True(Simscale_Launch.LaunchEstimate(l.Case, false, l.Logs, l.CentralLogs, out _, out _, out _, out var estimates, out string message), message);
                // Item2[0] is the estimated minutes value of spec 000.
                minutes.Add(estimates["000"].Item2[0]);
            }
            l.Case.Domain.Settings.Resolution = Resolution.Medium;
            Assert.True(minutes[0] < minutes[1] && minutes[1] < minutes[2], string.Join(", ", minutes));
            // High and VeryHigh give equal minutes, so the estimate stops growing at High.
            Assert.Equal(minutes[2], minutes[3]);
        }

        [Fact]
        public void RunStartsEverySpecAndWaitsForItsEnd()
        {
            Launched l = Launch.Value;
            Assert.True(l.Ran, l.RunMessage);
            Assert.Equal("Run Finished Successfully...", l.RunMessage);
            // Every spec has a run id, and no run id with a value exists without a spec.
            Assert.Equal(l.Specs.Keys.OrderBy(k => k), l.RunIds.Where(r => r.Value.HasValue).Select(r => r.Key).OrderBy(k => k));
        }

        [Fact]
        public void ASpecWithoutItsRunOrADownloadThatFailsFailsTheJob()
        {
            SignIn();
            // A case whose results are solution fields only: no probes, no forces.
            CaseCompiled fields = TestModel.Case();
            // RemoveAll filters by type, which leaves the comfort and cutting-plane
            // post-processors.
            fields.PostProcessors.RemoveAll(pp => pp.Type == PostProcessingType.ProbePoints || pp.Type == PostProcessingType.ForcesMoments);
            TestModel.Export(fields);
            // Fresh logs keep this job's messages apart from the shared launch's logs.
            Log logs = new Log(), central = NewLog();
            Assert.True(Simscale_Launch.LaunchEstimate(fields, false, logs, central, out var specs, out string projectId, out var simIds,
                out var maxRunTimes, out string message), message);

            // A spec without an estimate, or without a run, fails the job while the others go on.
            var withExtra = new Dictionary<string, SimulationSpec> { { "Extra", specs["000"] } };
            specs.ToList().ForEach(s => withExtra.Add(s.Key, s.Value));
            Assert.False(Simscale_Launch.RunSimulation(fields, withExtra, projectId, simIds, maxRunTimes, logs, central, out var runIds, out message));
            Assert.Equal("No simulation or estimate found for Extra", message);
            // Without Extra the same specs run through.
            Assert.True(Simscale_Launch.RunSimulation(fields, specs, projectId, simIds, maxRunTimes, logs, central, out runIds, out message), message);
            // DownloadResults checks both simIds and runIds for each spec and reports Extra with
            // its own message.
            Assert.False(Simscale_Launch.DownloadResults(fields, withExtra, projectId, simIds, runIds, logs, central, out message));
            Assert.Equal("No simulation or run found for Extra", message);

            // An archive download that reaches no one fails the job.
            SignIn(Key, true, Unreachable);
            try
            {
                Assert.False(Simscale_Launch.DownloadResults(fields, specs, projectId, simIds, runIds, logs, central, out message));
                // Without probes or forces, the averaged solution is the first download attempted
                // in this case.
                Assert.StartsWith("Averaged solution download failed: ", message);
            }
            finally
            {
                SignIn();
            }
        }

        [Fact]
        public void ServiceErrorsComeBackReadable()
        {
            Launched l = Launch.Value;
            SignIn();
            // An unknown project id makes run creation fail on the service.
            Assert.False(Simscale_Launch.RunSimulation(l.Case, l.Specs, "no-such-project", l.SimIds, l.MaxRunTimes, l.Logs, l.CentralLogs,
                out _, out string message));
            // The formatted text is "Simscale", the severity, " : ", the failing call and the
            // service's message.
            Assert.Equal("Simscale ERROR : Error calling CreateSimulationRun : Project no-such-project was not found", message);
            // An error text with a message but no severity or code line.
            Assert.Equal("Simscale  : Error calling GetProject : Forbidden",
                SimscaleUtilities.FormatSimscaleError("Error calling GetProject: {\n  \"message\": \"Forbidden\"\n}"));
        }

        /// <summary>
        /// Each row names the archive to corrupt and the expected message start; null instead makes
        /// the upload itself unreachable.
        /// </summary>
        [Theory]
        [InlineData("mergedGeometry.zip", "The geometry import failed!")]
        [InlineData("mergedGeometry-Scenario1.zip", "The geometry import for Scenario Scenario1 failed!")]
        [InlineData(null, "Geometry upload failed: ")]
        public void AnUploadOrImportThatFailsEndsTheEstimate(string unreadable, string failure)
        {
            CaseCompiled failing = TestModel.Case();
            TestModel.Export(failing);
            // A non-null name selects which exported geometry archive is overwritten; with null
            // the archives stay valid.
            if (unreadable != null)
            {
                // An archive that the service cannot read fails its import.
                File.WriteAllText(Path.Combine(failing.ExportPath, "Geometry", unreadable), "not a zip");
            }
            // Else the upload reaches no one.
            SignIn(Key, true, unreadable == null ? Unreachable : Url);
            try
            {
                // On any of these failures the estimate returns no specs.
                Assert.False(Simscale_Launch.LaunchEstimate(failing, false, new Log(), NewLog(), out var specs, out _, out _, out _, out string message));
                // StartsWith, because the upload message carries the error text after its prefix.
                Assert.StartsWith(failure, message);
                Assert.Null(specs);
            }
            finally
            {
                SignIn();
            }
        }

        [Fact]
        public void DownloadTheResultsOfALaunchedCaseAndLaunchAllInOne()
        {
            Launched l = Launch.Value;
            string message;
            // Downloads that reach no one fail the job instead of being saved as results.
            SignIn(Key, true, Unreachable);
            try
            {
                // Probe statistics are downloaded first, so their failure is the message returned.
                Assert.False(Simscale_Launch.DownloadResults(l.Case, l.Specs, l.ProjectId, l.SimIds, l.RunIds, l.Logs, l.CentralLogs, out message));
                Assert.StartsWith("Probe point plot statistical data download failed: ", message);
            }
            finally
            {
                SignIn();
            }
            Assert.True(Simscale_Launch.DownloadResults(l.Case, l.Specs, l.ProjectId, l.SimIds, l.RunIds, l.Logs, l.CentralLogs, out message), message);
            // Each spec gets its own folder, named after the spec, under the export path plus
            // _RAN. Scenario1-090 holds three solution archives and the plot CSVs of Buildings2,
            // Tower-1 and probes3.
            Assert.Equal(new[]
            {
                "averaged_solution.zip", "forcesMomentsPlot_extractForcesMoments_Buildings2_Forces.csv", "forcesMomentsPlot_extractForcesMoments_Buildings2_Moments.csv",
                "forcesMomentsPlot_extractForcesMoments_Tower-1_Forces.csv", "forcesMomentsPlot_extractForcesMoments_Tower-1_Moments.csv",
                "probePointsResults_probes3_StatisticalData.csv", "probePointsResults_probes3_Umag.csv", "probePointsResults_probes3_Ux.csv",
                "probePointsResults_probes3_Uy.csv", "probePointsResults_probes3_Uz.csv", "snapshotResult.zip", "transient_solution.zip",
            }, Directory.GetFiles(Path.Combine(l.Case.ExportPath + "_RAN", "Scenario1-090")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // Later, with a new Log as the program makes one: the case log is kept and written to.
            string caseLog = Path.Combine(l.Case.ExportPath, "GarvelioCFD_Simulation_" + Path.GetFileName(l.Case.ExportPath) + ".log");
            // The log is read before the call so that only the newly appended text is checked.
            string before = File.ReadAllText(caseLog);
            Assert.True(Simscale_Launch.DownloadResults(l.Case, l.Specs, l.ProjectId, l.SimIds, l.RunIds, new Log(), NewLog(), out message), message);
            // The old text must be a prefix of the new one: the log was appended to, not
            // overwritten.
            Assert.StartsWith(before, File.ReadAllText(caseLog));
            Assert.Contains("Results downloaded Successfully...", File.ReadAllText(caseLog).Substring(before.Length));

            // Launch picks the comfort study from the comfort post-processor: one spec per geometry,
            // with the wind data (speed bucket to frequency per direction) the program reads in.
            CaseCompiled comfortCase = TestModel.Case();
            // Three speed ranges, each with a list of two frequencies.
            comfortCase.Domain.Settings.WindSpeedBuckets = new Dictionary<Tuple<double, double>, List<double>>
            {
                { Tuple.Create(0.0, 5.0), new List<double> { 0.3, 0.2 } }, { Tuple.Create(5.0, 10.0), new List<double> { 0.2, 0.25 } },
                { Tuple.Create(10.0, 15.0), new List<double> { 0.02, 0.03 } },
            };
            TestModel.Export(comfortCase);
            // Launch runs the estimate, the run and the download in one call.
            Assert.True(Simscale_Launch.Launch(comfortCase, new Log(), NewLog(), out message), message);
            // The comfort study gives one folder per geometry, base and scenario, instead of one
            // per direction.
            Assert.Equal(new[] { "PedestrianComfort", "Scenario1-PedestrianComfort" },
                Directory.GetDirectories(comfortCase.ExportPath + "_RAN").Select(Path.GetFileName).OrderBy(n => n));
            // Names carry a direction suffix (_0, _180) or an index; there are three statistical
            // solution archives against two averaged and two transient ones.
            Assert.Equal(new[]
            {
                "averaged_solution_0.zip", "averaged_solution_1.zip", "forcesMomentsPlot_extractForcesMoments_Buildings2_Forces_0.csv",
                "forcesMomentsPlot_extractForcesMoments_Buildings2_Forces_180.csv", "forcesMomentsPlot_extractForcesMoments_Buildings2_Moments_0.csv",
                "forcesMomentsPlot_extractForcesMoments_Buildings2_Moments_180.csv", "probePointsResults_probes3_StatisticalData0.csv",
                "probePointsResults_probes3_StatisticalData1.csv", "probePointsResults_probes3_Umag_0.csv", "probePointsResults_probes3_Umag_180.csv",
                "probePointsResults_probes3_Ux_0.csv", "probePointsResults_probes3_Ux_180.csv", "probePointsResults_probes3_Uy_0.csv",
                "probePointsResults_probes3_Uy_180.csv", "probePointsResults_probes3_Uz_0.csv", "probePointsResults_probes3_Uz_180.csv",
                "statistical_solution_0.zip", "statistical_solution_1.zip", "statistical_solution_2.zip", "transient_solution_0.zip", "transient_solution_1.zip",
            }, Directory.GetFiles(Path.Combine(comfortCase.ExportPath + "_RAN", "PedestrianComfort")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }
    }
}
