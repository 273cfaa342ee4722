using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CORE.CFD.Kernel;
using static CORE.CFD.Simscale.Utilities.Simscale_Project;
using static CORE.CFD.Simscale.Utilities.Simscale_Geometry;
using static CORE.CFD.Simscale.Utilities.Simscale_csvIO;
using static CORE.CFD.Simscale.Utilities.Simscale_SimulationSpec;
using static CORE.CFD.Simscale.Utilities.Simscale_Simulation;
using static CORE.CFD.Simscale.Utilities.Simscale_Results;
using static CORE.CFD.Simscale.Utilities.Utilities;

using NLog;
using SimScale.Sdk.Client;
using SimScale.Sdk.Api;
using RestSharp;

using SimScale.Sdk.Model;
using static CORE.CFD.Kernel.Utilities;

namespace CORE.CFD.Simscale
{
    /// <summary>
    /// Entry points for the three stages of a wind study on the cloud service: set up and estimate,
    /// start the runs, download the results. Launch does all three in one call. Every method
    /// reports success as a bool and leaves a readable status in its message out-parameter.
    /// </summary>
    public static class Simscale_Launch
    {
        // Define a set of statuses that are considered final
        public static readonly HashSet<Status> terminalStatuses = new HashSet<Status>
        {
                Status.FINISHED,
                Status.CANCELED,
                Status.FAILED
        };
        /// <summary>
        /// Creates the project, uploads and imports the geometry, probe points and inlet profiles,
        /// and defines one spec per simulation. It then creates, checks and estimates each
        /// simulation but starts none. The out dictionaries are keyed by spec name, and
        /// RunSimulation and DownloadResults look them up by the same keys. All outs stay null or
        /// empty unless the whole method succeeds.
        /// </summary>
        public static bool LaunchEstimate(CaseCompiled caseCompiled, bool isPedestrianComfort, Log logs, Log centralLogs,
            out Dictionary<string, SimulationSpec> simulationSpecs,
            out string projectIdOUT,
            out Dictionary<string, Guid?> simIDsOUT,
            out Dictionary<string, ValueTuple<double, double[]>> maxRunTimeOUT,
            out string message)
        {
            // Init output
            var ret = false;
            // Set every out-parameter first so that each early return leaves them in a defined
            // state.
            simulationSpecs = null;
            projectIdOUT = "";
            simIDsOUT = null;
            maxRunTimeOUT = null;

            Logger logger = logs.Logger;
            var manager = logs.Manager;
            Logger localLogger = centralLogs.Logger;

            message = "Simulation Launch in progress...";

            logger.Info(message);
            localLogger.Info(message);

            // Validity is checked before any export path is read, because an invalid case may
            // carry no usable path.
            if (!caseCompiled.IsValid)
            {
                message = $"Ensure the compiled case is valid!";
                ArgumentException ex = new ArgumentException(message);
                logger.Error(ex);
                return false;
            }

            string baseUploadFolder = caseCompiled.ExportPath;
            // The export folder's name doubles as the case name for the log configuration.
            string caseName = (new DirectoryInfo(baseUploadFolder)).Name;

            if (!Directory.Exists(baseUploadFolder))
            {
                message = $"Base Folder doesn't exist - Make sure to export the case first!";
                DirectoryNotFoundException ex = new DirectoryNotFoundException(message);
                logger.Error(ex);
                return false;
            }

            // check API token validity from .settings file and config RestSharp client
            Log.UpdateLogConfig(logger, manager, baseUploadFolder, caseName, out message);

            // Each call adds another handler to the manager. Calling this method repeatedly on one
            // Log makes every configuration change rerun the update once per earlier call.
            manager.ConfigurationChanged += (sender, e) =>
            {
                string dummy = "";
                // Shutdown() clears the configuration; there is no file target left to point.
                if (e.ActivatedConfiguration != null)
                    Log.UpdateLogConfig(logger, manager, baseUploadFolder, caseName, out dummy);
            };

            // A null config means authentication failed. The method then returns false, and the
            // message comes from the auth check.
            var config = CheckAuthAndGetConfig(out message, localLogger);
            if (config != null)
            {
                // Important - Here we are taking the compiled case and translating it to the equivalent commands for the SimScale.net API Endpoints
                // The end result class is "Simulation" but we need to upload info to project first, upload geometry and create the simulation that fully defines the CFD problem
                // Then it's ready to Launch the simulation 

                // Setup and input correct tokens  and libraries for dll calls and REST client
                RestClient client = new RestClient();
                ProjectsApi projectsApi = new ProjectsApi(config);
                StorageApi storageApi = new StorageApi(config);
                GeometryImportsApi geometryImportsApi = new GeometryImportsApi(config);
                GeometriesApi geometriesApi = new GeometriesApi(config);
                SimulationsApi simulationApi = new SimulationsApi(config);
                SimulationRunsApi simulationRunApi = new SimulationRunsApi(config);
                TableImportsApi tableImportsApi = new TableImportsApi(config);

                // Project
                ret = CreateProject(caseCompiled, projectsApi, logger, out message, out Project project);
                // The steps up to the entity lookup are strict. Each needs IDs produced by the
                // step before, so the first failure ends the method.
                if (!ret) { return false; }
                string projectId = project.ProjectId;

                // Read the project back so a failure to see the new project stops everything
                // before any upload.
                ret = ReadProject(projectsApi, projectId, logger, out message, out project);
                if (!ret) { return false; }

                //Geometry
                ret = UploadGeometry(caseCompiled, storageApi, client, logger, out string uploadId, out message, out Dictionary<string, string> entitiesUUIDs);
                if (!ret) { return false; }

                ret = ImportGeometry(caseCompiled, geometryImportsApi, uploadId, entitiesUUIDs, projectId, logger, out Guid? importID, out Dictionary<string, Guid?> geoIDs, out message);
                if (!ret) { return false; }

                // The API object is passed in and then replaced through the out argument. Later
                // calls use whatever ReadGeometry hands back.
                ret = ReadGeometry(geometriesApi, out geometriesApi, projectId, importID, geoIDs, logger, out message);
                if (!ret) { return false; }

                // Get all the geometries and their entities' UUIDs
                ret = GetGeometryEntities(caseCompiled, geometriesApi, projectId, importID, geoIDs, logger, out Dictionary<string, string> entityIDs, out Dictionary<string, Dictionary<string, string>> geoEntityIDs, out message);
                if (!ret) { return false; }

                // Probe Points
                ret = UploadProbePoints(caseCompiled, storageApi, client, logger, out Dictionary<string, string> uploadIDs, out message);

                Dictionary<string, Guid?> importableIDs = new Dictionary<string, Guid?>();
                if (ret)
                {
                    ret = ImportProbePoints(tableImportsApi, projectId, uploadIDs, logger, out importableIDs, out message);
                }

                // ABL data

                List<string> uploadIDsABL = new List<string>();
                // This overwrites a probe-point failure in ret. Only the inlet result, and then
                // the spec definitions, decide whether the parallel stage runs.
                ret = UploadABLinlet(caseCompiled, storageApi, client, logger, out uploadIDsABL, out message);

                List<Guid?> importableIDsABL = new List<Guid?>();
                if (ret)
                {
                    ret = ImportABLinlet(caseCompiled, tableImportsApi, projectId, uploadIDsABL, logger, out importableIDsABL, out message);
                }

                // --------------------- Define simulation spec per current wind direction ----------------------

                // Running a simulation - Simulations are defined by Simulatio Specs and Simulation Runs - this allows us to create only ONE simulation and launch it at any time, many times
                Dictionary<string, SimulationSpec> simSpecs = new Dictionary<string, SimulationSpec>();
                SimulationSpec simSpec = null;

                string nameSpec = "";

                // --------------------- Define simulation specs ----------------------
                if (isPedestrianComfort)
                {
                    // Define it ONCE per Canopy - MAIN simulation
                    nameSpec = $"PedestrianComfort";
                    ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, false, nameSpec, 0, simulationApi, projectId, importID, importableIDs, entityIDs, importableIDsABL, logger, out simSpec, out message);
                    simSpecs[nameSpec] = simSpec;

                    // Each scenario key must exist in both geoIDs and geoEntityIDs, or the indexer
                    // throws KeyNotFoundException. That exception is not caught here.
                    foreach (var additionalScenario in caseCompiled.AdditionalScenarios)
                    {
                        string key = additionalScenario.Key;
                        Guid? additionalGeoID = geoIDs[key];
                        Dictionary<string, string> additionalEntities = geoEntityIDs[key];
                        nameSpec = $"{key}-PedestrianComfort";
                        ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, true, nameSpec, 0, simulationApi, projectId, additionalGeoID, importableIDs, additionalEntities, importableIDsABL, logger, out simSpec, out message);
                        simSpecs[nameSpec] = simSpec;
                    }
                }
                else
                {
                    // Define one FOR EACH WIND DIRECTION - SENSITIVITY simulations, and also for additional geometry
                    for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
                    {
                        nameSpec = $"{caseCompiled.Domain.Settings.WindDirections[i].Name}";
                        ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, false, nameSpec, i, simulationApi, projectId, importID, importableIDs, entityIDs, importableIDsABL, logger, out simSpec, out message);
                        simSpecs[nameSpec] = simSpec;
                    }

                    foreach (var additionalScenario in caseCompiled.AdditionalScenarios)
                    {
                        string key = additionalScenario.Key;
                        Guid? additionalGeoID = geoIDs[key];
                        Dictionary<string, string> additionalEntities = geoEntityIDs[key];

                        // Scenario specs are named "key-direction". With 2 scenarios and 4
                        // directions this adds 8 specs to the 4 main ones, 12 in all.
                        for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
                        {
                            nameSpec = $"{key}-{caseCompiled.Domain.Settings.WindDirections[i].Name}";
                            // ret is overwritten on each call, so only the last spec definition
                            // decides whether the parallel stage runs at all.
                            ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, true, nameSpec, i, simulationApi, projectId, additionalGeoID, importableIDs, additionalEntities, importableIDsABL, logger, out simSpec, out message);
                            simSpecs[nameSpec] = simSpec;
                        }
                    }
                }

                string localMessage = "";
                Dictionary<string, Guid?> simulationIDs = new Dictionary<string, Guid?>();
                Dictionary<string, ValueTuple<double, double[]>> maxRuntimeSims = new Dictionary<string, ValueTuple<double, double[]>>();

                // ret from the last spec definition decides whether the workers run their steps.
                bool specsDefined = ret;
                try
                {
                    // Each spec is created, read back, checked and estimated on its own worker.
                    // ElementAt gives each index one entry, as long as simSpecs is not changed
                    // during the loop. Each worker keeps its own flag and message; a worker that
                    // fails sets the shared ret to false and leaves its message in localMessage,
                    // and no worker sets ret back to true.
                    Parallel.For(0, simSpecs.Count, index =>
                    {
                        string name = simSpecs.ElementAt(index).Key;
                        SimulationSpec spec = simSpecs.ElementAt(index).Value;

                        bool workerRet = specsDefined;
                        string workerMessage = "";
                        Guid? simulationID = null;
                        if (workerRet) { 
                            workerRet = CreateSimulation(simulationApi, projectId, spec, logger, out simulationID, out workerMessage); 
                        }

                        if (workerRet) {
                            workerRet = ReadSimulation(simulationApi, projectId, simulationID, logger, out spec, out workerMessage);
                        }
                        if (workerRet) {
                            workerRet = CheckSimulation(simulationApi, projectId, simulationID, logger, out workerMessage);
                        }
                        double maxRunTime = 0;
                        // Six slots for the cost figures. A skipped or failed estimate leaves
                        // zeros here and a max runtime of 0.
                        double[] simCosting = new double[6];
                        if (workerRet)
                        {
                            workerRet = EstimateSimulation(simulationApi, projectId, simulationID, logger, out simCosting, out maxRunTime, out workerMessage);
                        }

                        // An entry is written even when creation failed, so a name can map to a
                        // null ID. The workers write the shared dictionaries one at a time.
                        lock (simulationIDs)
                        {
                            simulationIDs[name] = simulationID;

                            maxRuntimeSims[name] = new ValueTuple<double, double[]>(maxRunTime, simCosting);
                            if (!workerRet) { localMessage = workerMessage; ret = false; }
                        }

                    });
                } catch (Exception ex)
                {
                    message = ex.Message;
                    logger.Error(message);
                    return false;
                }

                // On failure the message is that of the last worker that failed, which may not be
                // the first error.
                if (!ret)
                {
                    message = localMessage;
                    return false;
                }

                message = "Simulation Launched and Estimated Successfully...";

                logger.Info(message);
                localLogger.Info(message);
                // This shuts down every NLog logger in the process, not only this run's loggers.
                // Logging after this point needs NLog to be set up again.
                NLog.LogManager.Shutdown(); // flush and close down internal threads and timers

                ret = true;

                // Outputs are published only on full success, which matches the null defaults set
                // at the top.
                simulationSpecs = simSpecs;
                simIDsOUT = simulationIDs;
                projectIdOUT = projectId;
                maxRunTimeOUT = maxRuntimeSims;

                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Starts one run per spec, using the simulation IDs and runtime limits from
        /// LaunchEstimate. All three dictionaries must share the spec names as keys.
        /// </summary>
        public static bool RunSimulation(CaseCompiled caseCompiled, Dictionary<string, SimulationSpec> simSpecs, string projectId, Dictionary<string, Guid?> simIDs, Dictionary<string, ValueTuple<double, double[]>> maxRunTimeSims, Log logs, Log centralLogs,
            out Dictionary<string, Guid?> runIDsOUT,
            out string message)
        {
            // Init output
            var ret = false;
            message = "Simulation Run in progress...";

            Logger logger = logs.Logger;
            var manager = logs.Manager;
            Logger localLogger = centralLogs.Logger;

            logger.Info(message);
            localLogger.Info(message);

            // Stays null unless every run starts.
            runIDsOUT = null;

            string baseUploadFolder = caseCompiled.ExportPath;
            string caseName = (new DirectoryInfo(baseUploadFolder)).Name;

            if (!Directory.Exists(baseUploadFolder))
            {
                message = $"Base Folder doesn't exist - Make sure to export the case first!";
                DirectoryNotFoundException ex = new DirectoryNotFoundException(message);
                logger.Error(ex);
                return false;
            }

            // check API token validity from .settings file and config RestSharp client
            var config = CheckAuthAndGetConfig(out message, localLogger);
            if (config != null)
            {
                // Setup and input correct tokens  and libraries for dll calls and REST client
                RestClient client = new RestClient();
                ProjectsApi projectsApi = new ProjectsApi(config);
                SimulationsApi simulationApi = new SimulationsApi(config);
                SimulationRunsApi simulationRunApi = new SimulationRunsApi(config);

                // --------------------- Run the simulations ----------------------
                if (!caseCompiled.IsValid)
                {
                    message = $"Ensure the compiled case is valid!";
                    ArgumentException ex = new ArgumentException(message);
                    logger.Error(ex);
                    return false;
                }
                string localMessage = "";
                var runIDs = new Dictionary<string, Guid?>();

                // Each worker's own flag starts false and is set true only when both lookups
                // succeed. A worker that fails sets the shared ret to false and leaves its message
                // in localMessage; no worker sets ret back to true.
                ret = true;
                Parallel.For(0, simSpecs.Count, index =>
                {
                    string name = simSpecs.ElementAt(index).Key;
                    SimulationSpec spec = simSpecs.ElementAt(index).Value;

                    bool workerRet = false;
                    string workerMessage = string.Format("No simulation or estimate found for {0}", name);
                    Guid? simulationID = null;
                    // Fallback used when a name has no estimate. It gives a zero max runtime.
                    ValueTuple<double, double[]> maxRunTimeSim = new ValueTuple<double, double[]>(0.0, new double[6]);

                    if (simIDs.TryGetValue(name, out simulationID) && maxRunTimeSims.TryGetValue(name, out maxRunTimeSim)) 
                    {
                        workerRet = true;
                    }
                    double maxRunTime = 0.0;
                    if (workerRet) {
                        maxRunTime = maxRunTimeSim.Item1;
                    }
                    // Placeholder run object. The create call replaces it through its out
                    // argument.
                    var simulationRun = new SimulationRun("Run 1");
                    Guid? simulationRunID = null;

                    if (workerRet) {
                        workerRet = CreateSimulationRun(simulationRunApi, name, projectId, simulationID, logger, out simulationRun, out simulationRunID, out workerMessage);
                    }
                    if (workerRet) {
                        workerRet = ReadSimulationRun(simulationRunApi, projectId, simulationID, simulationRunID, logger, out simulationRun, out workerMessage);
                    }
                    if (workerRet)
                    {
                        // The estimated max runtime is passed to the start call as its runtime
                        // limit.
                        workerRet = StartSimulationRun(simulationRunApi, projectId, simulationID, simulationRunID, maxRunTime, logger, out simulationRun, out workerMessage);
                    }

                    // Recorded even when the run was not created, in which case the ID is null.
                    lock (runIDs)
                    {
                        runIDs[name] = simulationRunID;
                        if (!workerRet) { localMessage = workerMessage; ret = false; }
                    }
                });


                if (!ret)
                {
                    message = localMessage;
                    return false;
                }

                message = "Run Finished Successfully...";

                logger.Info(message);
                localLogger.Info(message);
                NLog.LogManager.Shutdown(); // flush and close down internal threads and timers

                ret = true;

                runIDsOUT = runIDs;

                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Fetches and saves the results of each run. It needs the run IDs from RunSimulation under
        /// the same spec names.
        /// </summary>
        public static bool DownloadResults(CaseCompiled caseCompiled, Dictionary<string, SimulationSpec> simSpecs, string projectId, Dictionary<string, Guid?> simIDs, Dictionary<string, Guid?> runIDs, Log logs, Log centralLogs,
            out string message)
        {
            // Init output
            var ret = false;
            message = "Simulation Download in progress...";

            Logger logger = logs.Logger;
            var manager = logs.Manager;
            Logger localLogger = centralLogs.Logger;

            logger.Info(message);
            localLogger.Info(message);

            string baseUploadFolder = caseCompiled.ExportPath;
            string caseName = (new DirectoryInfo(baseUploadFolder)).Name;

            if (!Directory.Exists(baseUploadFolder))
            {
                message = $"Base Folder doesn't exist - Make sure to export the case first!";
                DirectoryNotFoundException ex = new DirectoryNotFoundException(message);
                logger.Error(ex);
                return false;
            }

            // check API token validity from .settings file and config RestSharp client
            Log.UpdateLogConfig(logger, manager, baseUploadFolder, caseName, out message);

            manager.ConfigurationChanged += (sender, e) =>
            {
                string dummy = "";
                // Shutdown() clears the configuration; there is no file target left to point.
                if (e.ActivatedConfiguration != null)
                    Log.UpdateLogConfig(logger, manager, baseUploadFolder, caseName, out dummy);
            };

            var config = CheckAuthAndGetConfig(out message, localLogger);

            if (config != null)
            {
                // Setup and input correct tokens  and libraries for dll calls and REST client
                RestClient client = new RestClient();
                ProjectsApi projectsApi = new ProjectsApi(config);
                SimulationRunsApi simulationRunApi = new SimulationRunsApi(config);

                // --------------------- Download the results of the simulations ----------------------
                if (!caseCompiled.IsValid)
                {
                    message = $"Ensure the compiled case is valid!";
                    ArgumentException ex = new ArgumentException(message);
                    logger.Error(ex);
                    return false;
                }
                string localMessage = "";

                // Each worker first requires both IDs for its name, then fetches the run's result
                // list and downloads it into the case's export area under the spec name. A worker
                // that fails sets the shared ret to false and leaves its message in localMessage.
                ret = true;
                Parallel.For(0, simSpecs.Count, index =>
                {
                    string name = simSpecs.ElementAt(index).Key;
                    SimulationSpec spec = simSpecs.ElementAt(index).Value;

                    bool workerRet = false;
                    string workerMessage = string.Format("No simulation or run found for {0}", name);
                    Guid? simulationID = null;
                    Guid? simulationRunID = null;
                    if (simIDs.TryGetValue(name, out simulationID) && runIDs.TryGetValue(name, out simulationRunID))
                    {
                        workerRet = true;
                    }

                    SimulationRunResults results = null;

                    if (workerRet) {
                        workerRet = GetResults(simulationRunApi, projectId, simulationID, simulationRunID, logger, out results, out workerMessage);
                    }
                    if (workerRet) { 
                        // Fully qualified, because this class has its own method called
                        // DownloadResults.
                        workerRet = Utilities.Simscale_Results.DownloadResults(caseCompiled, name, results, client, config, logger, out workerMessage); 
                    }
                    if (!workerRet) { localMessage = workerMessage; ret = false; }
                });


                if (!ret)
                {
                    message = localMessage;
                    return false;
                }

                message = "Results downloaded Successfully...";

                logger.Info(message);
                localLogger.Info(message);
                // Unlike LaunchEstimate and RunSimulation, this shuts down only the given manager,
                // not NLog globally.
                manager.Shutdown(); // flush and close down internal threads and timers

                ret = true;

                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Runs the whole study in one call: setup, estimate, start and download. Comfort mode is
        /// chosen from the post-processors instead of being passed in. Results are fetched inside
        /// the same worker that started the run.
        /// </summary>
        public static bool Launch(CaseCompiled caseCompiled, Log logs, Log centralLogs, out string message)
        {
            // Init output
            var ret = false;
            message = "Simulation Launch in progress...";

            Logger logger = logs.Logger;
            var manager = logs.Manager;
            Logger localLogger = centralLogs.Logger;

            logger.Info(message);
            localLogger.Info(message);

            if (!caseCompiled.IsValid)
            {
                message = $"Ensure the compiled case is valid!";
                ArgumentException ex = new ArgumentException(message);
                logger.Error(ex);
                return false;
            }

            string baseUploadFolder = caseCompiled.ExportPath;
            string caseName = (new DirectoryInfo(baseUploadFolder)).Name;

            if (!Directory.Exists(baseUploadFolder))
            {
                message = $"Base Folder doesn't exist - Make sure to export the case first!";
                DirectoryNotFoundException ex = new DirectoryNotFoundException(message);
                logger.Error(ex);
                return false;
            }

            // check API token validity from .settings file and config RestSharp client
            Log.UpdateLogConfig(logger, manager, baseUploadFolder, caseName, out message);

            manager.ConfigurationChanged += (sender, e) =>
            {
                string dummy = "";
                // Shutdown() clears the configuration; there is no file target left to point.
                if (e.ActivatedConfiguration != null)
                    Log.UpdateLogConfig(logger, manager, baseUploadFolder, caseName, out dummy);
            };

            var config = CheckAuthAndGetConfig(out message, localLogger);
            if (config != null)
            {
                // Important - Here we are taking the compiled case and translating it to the equivalent commands for the SimScale.net API Endpoints
                // The end result class is "Simulation" but we need to upload info to project first, upload geometry and create the simulation that fully defines the CFD problem
                // Then it's ready to Launch the simulation 

                // Setup and input correct tokens  and libraries for dll calls and REST client
                RestClient client = new RestClient();
                ProjectsApi projectsApi = new ProjectsApi(config);
                StorageApi storageApi = new StorageApi(config);
                GeometryImportsApi geometryImportsApi = new GeometryImportsApi(config);
                GeometriesApi geometriesApi = new GeometriesApi(config);
                SimulationsApi simulationApi = new SimulationsApi(config);
                SimulationRunsApi simulationRunApi = new SimulationRunsApi(config);
                TableImportsApi tableImportsApi = new TableImportsApi(config);

                // Project
                ret = CreateProject(caseCompiled, projectsApi, logger, out message, out Project project);
                if (!ret) { return false; }
                string projectId = project.ProjectId;

                ret = ReadProject(projectsApi, projectId, logger, out message, out project);
                if (!ret) { return false; }

                //Geometry
                ret = UploadGeometry(caseCompiled, storageApi, client, logger, out string uploadId, out message, out Dictionary<string, string> entitiesUUIDs);
                if (!ret) { return false; }

                ret = ImportGeometry(caseCompiled, geometryImportsApi, uploadId, entitiesUUIDs, projectId, logger, out Guid? importID, out Dictionary<string, Guid?> geoIDs, out message);
                if (!ret) { return false; }

                ret = ReadGeometry(geometriesApi, out geometriesApi, projectId, importID, geoIDs, logger, out message);
                if (!ret) { return false; }

                // Get all the geometries and their entities' UUIDs
                ret = GetGeometryEntities(caseCompiled, geometriesApi, projectId, importID, geoIDs, logger, out Dictionary<string, string> entityIDs, out Dictionary<string, Dictionary<string, string>> geoEntityIDs, out message);
                if (!ret) { return false; }

                // Probe Points
                ret = UploadProbePoints(caseCompiled, storageApi, client, logger, out Dictionary<string, string> uploadIDs, out message);

                Dictionary<string, Guid?> importableIDs = new Dictionary<string, Guid?>();
                if (ret)
                {
                    ret = ImportProbePoints(tableImportsApi, projectId, uploadIDs, logger, out importableIDs, out message);
                }

                // ABL data

                List<string> uploadIDsABL = new List<string>();
                ret = UploadABLinlet(caseCompiled, storageApi, client, logger, out uploadIDsABL, out message);

                List<Guid?> importableIDsABL = new List<Guid?>();
                if (ret)
                {
                    ret = ImportABLinlet(caseCompiled, tableImportsApi, projectId, uploadIDsABL, logger, out importableIDsABL, out message);
                }

                // --------------------- Define simulation spec per current wind direction ----------------------

                // Running a simulation - Simulations are defined by Simulatio Specs and Simulation Runs - this allows us to create only ONE simulation and launch it at any time, many times
                Dictionary<string, SimulationSpec> simSpecs = new Dictionary<string, SimulationSpec>();
                SimulationSpec simSpec = null;

                string nameSpec = "";

                bool isPedestrianComfort = false;

                // A single pedestrian-level post-processor, with or without mesh, switches the
                // whole case to one comfort spec per geometry.
                foreach (PostProcessingGeometry pp in caseCompiled.PostProcessors)
                {
                    if (pp.Type == PostProcessingType.ComfortProjected || pp.Type == PostProcessingType.ComfortRoof)
                    {
                        isPedestrianComfort = true;
                    }
                }

                // --------------------- Define simulation specs ----------------------
                if (isPedestrianComfort)
                {
                    // Define it ONCE per Canopy - MAIN simulation
                    nameSpec = $"PedestrianComfort";
                    ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, false, nameSpec, 0, simulationApi, projectId, importID, importableIDs, entityIDs, importableIDsABL, logger, out simSpec, out message);
                    simSpecs[nameSpec] = simSpec;

                    foreach (var additionalScenario in caseCompiled.AdditionalScenarios)
                    {
                        string key = additionalScenario.Key;
                        Guid? additionalGeoID = geoIDs[key];
                        Dictionary<string, string> additionalEntities = geoEntityIDs[key];
                        nameSpec = $"{key}-PedestrianComfort";
                        ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, true, nameSpec, 0, simulationApi, projectId, additionalGeoID, importableIDs, additionalEntities, importableIDsABL, logger, out simSpec, out message);
                        simSpecs[nameSpec] = simSpec;
                    }
                }
                else
                {
                    // Define one FOR EACH WIND DIRECTION - SENSITIVITY simulations, and also for additional geometry
                    for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
                    {
                        nameSpec = $"{caseCompiled.Domain.Settings.WindDirections[i].Name}";
                        ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, false, nameSpec, i, simulationApi, projectId, importID, importableIDs, entityIDs, importableIDsABL, logger, out simSpec, out message);
                        simSpecs[nameSpec] = simSpec;
                    }

                    foreach (var additionalScenario in caseCompiled.AdditionalScenarios)
                    {
                        string key = additionalScenario.Key;
                        Guid? additionalGeoID = geoIDs[key];
                        Dictionary<string, string> additionalEntities = geoEntityIDs[key];

                        for (int i = 0; i < caseCompiled.Domain.Settings.WindDirections.Count; i++)
                        {
                            nameSpec = $"{key}-{caseCompiled.Domain.Settings.WindDirections[i].Name}";
                            ret = DefineSimulationSpec(caseCompiled, isPedestrianComfort, true, nameSpec, i, simulationApi, projectId, additionalGeoID, importableIDs, additionalEntities, importableIDsABL, logger, out simSpec, out message);
                            simSpecs[nameSpec] = simSpec;
                        }
                    }
                }

                // --------------------- Create, Start and Download the results of Simulations for each of the previously defined specs ----------------------
                string localMessage = "";

                // Each spec runs the full chain on its own worker, with its own flag and message as
                // in LaunchEstimate; a worker that fails sets the shared ret to false and leaves its
                // message in localMessage.
                bool specsDefined = ret;
                Parallel.For(0, simSpecs.Count, index =>
                {
                    string name = simSpecs.ElementAt(index).Key;
                    SimulationSpec spec = simSpecs.ElementAt(index).Value;

                    bool workerRet = specsDefined;
                    string workerMessage = "";
                    Guid? simulationID = null;
                    if (workerRet) { 
                        workerRet = CreateSimulation(simulationApi, projectId, spec, logger, out simulationID, out workerMessage); 
                    }

                    if (workerRet) { 
                        workerRet = ReadSimulation(simulationApi, projectId, simulationID, logger, out spec, out workerMessage); 
                    }
                    
                    if (workerRet) { 
                        workerRet = CheckSimulation(simulationApi, projectId, simulationID, logger, out workerMessage); 
                    }

                    double maxRunTime = 0;
                    double[] simCosting = new double[6];
                    if (workerRet) { 
                        workerRet = EstimateSimulation(simulationApi, projectId, simulationID, logger, out simCosting, out maxRunTime, out workerMessage); 
                    }

                    var simulationRun = new SimulationRun("Run 1");
                    Guid? simulationRunID = null;

                    if (workerRet) { 
                        workerRet = CreateSimulationRun(simulationRunApi, name, projectId, simulationID, logger, out simulationRun, out simulationRunID, out workerMessage); 
                    }
                    if (workerRet) { 
                        workerRet = ReadSimulationRun(simulationRunApi, projectId, simulationID, simulationRunID, logger, out simulationRun, out workerMessage); 
                    }

                    if (workerRet)
                    {
                        workerRet = StartSimulationRun(simulationRunApi, projectId, simulationID, simulationRunID, maxRunTime, logger, out simulationRun, out workerMessage);
                    }

                    SimulationRunResults results = null;

                    if (workerRet) { 
                        // Results are requested right after the start call in the same worker.
                        workerRet = GetResults(simulationRunApi, projectId, simulationID, simulationRunID, logger, out results, out workerMessage); 
                    }
                    if (workerRet) { 
                        workerRet = Utilities.Simscale_Results.DownloadResults(caseCompiled, name, results, client, config, logger, out workerMessage); 
                    }
                    if (!workerRet) { localMessage = workerMessage; ret = false; }
                });


                if (!ret)
                {
                    message = localMessage;
                    return false;
                }

                message = "Run Finished Successfully...";

                logger.Info(message);
                localLogger.Info(message);
                // Shuts down only this manager, not NLog as a whole.
                manager.Shutdown(); // flush and close down internal threads and timers

                ret = true;

                return ret;
            }

            return ret;
        }
    }
}
