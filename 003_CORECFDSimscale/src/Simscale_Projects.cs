/*
 * Lists projects, geometries, simulation setups, runs and results from the SimScale API through
 * the SimScale.Sdk client, and turns them into the program's own SimScaleProject, setup, geometry,
 * run and result objects. It then downloads chosen result files and parses solution-field
 * archives. Each of the four methods that call the API first gets a configuration from
 * Utilities.CheckAuthAndGetConfig, and returns null or false when none comes back. The methods
 * form a chain: ListProjects gives projects, DeconstructProject expands a project, DeconstructRun
 * lists a run's results, DownloadResults stores one result's file and records it in
 * Result.DownloadPath, and DeconstructSolutionField unpacks that zip and reads the case inside.
 * Listings are fetched first with a small page to learn the total, then fetched again with the
 * page size raised to that total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CORE.CFD.Simscale;
using CORE.CFD.Simscale.SimScale_Project;
using CORE.CFD.Kernel.VTK;
using CORE.CFD.Kernel.EnsightGold;
using CORE.CFD.Simscale.Utilities;
using CORE.CFD.Kernel;
using SimScale.Sdk;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;
using NLog;
using System.IO;
using RestSharp;

namespace CORE.CFD.Simscale
{
    /// <summary>
    /// Has only static methods and keeps no state between calls. Each API method builds its own API
    /// objects from a freshly obtained configuration, so the methods can be called in any order as
    /// long as the inputs of a later step come from an earlier one.
    /// </summary>
    public class Simscale_Projects
    {
        /// <summary>
        /// List all the projects in the database
        /// </summary>
        /// <param name="centralLogger"></param>
        /// <returns></returns>
        public static List<SimScaleProject> ListProjects(Logger centralLogger, string filterName = null, bool quickTest = false)
        {
            // Filled only when every step succeeds; the method returns null rather than a partial
            // list when a request fails.
            List<SimScaleProject> newList = new List<SimScaleProject>();
            bool operationSuccess = true;
            string message = "";

            // CheckAuthAndGetConfig returns null when no usable configuration exists. message is
            // local here, so callers learn about failure only through the null return.
            var config = Utilities.Utilities.CheckAuthAndGetConfig (out message, centralLogger);
            if(config != null)
            {
                var projectsApi = new ProjectsApi(config);
                Projects projectsPage = null;
                // Page size of the first request. If the reported total is larger, it becomes that
                // total so the second request returns every project on page 1.
                int count = 10;
                // First request: page 1 with a page size of 10. With quickTest this is the only
                // request, so at most ten projects come back and nothing is logged.
                try { projectsPage = projectsApi.GetProjects(count, 1); } catch (ApiException ex) { message = ex.Message; centralLogger.Error(ex); operationSuccess = false; }

                if (!quickTest)
                {
                    // Example: a Meta.Total of 37 raises count from 10 to 37, while a total of 10
                    // or less keeps 10. The nested checks skip this step when the first request
                    // failed or returned nothing.
                    if (operationSuccess)
                        if (projectsPage != null)
                            if (projectsPage.Meta.Total > count)
                                count = Convert.ToInt32(projectsPage.Meta.Total);

                    // This runs whether or not the first request succeeded. Because
                    // operationSuccess is never set back to true, an ApiException in either
                    // request makes the method return null.
                    try { projectsPage = projectsApi.GetProjects(count, 1);}catch (ApiException ex) { message = ex.Message; centralLogger.Error(ex); operationSuccess = false; }

                    if (projectsPage != null)
                    {
                        // Logs the page size that was requested, which is the total when it
                        // exceeded 10 and is 10 otherwise, not the number of items on the page.
                        message = string.Format("Succesfully read {0} projects", count);
                        centralLogger.Info(message);
                    }
                    else
                        operationSuccess = false;
                }

                if (operationSuccess)
                {
                    // Embedded holds the items of the single page fetched above.
                    foreach (Project project in projectsPage.Embedded)
                    {
                        SimScaleProject newProject = null;
                        // With a filter, only projects whose name contains filterName are kept,
                        // using the case-sensitive ordinal match of string.Contains. A null filter
                        // keeps every project.
                        if (filterName != null)
                        {
                            if (project.Name.Contains(filterName))
                            {
                                // The measurement system is stored as the string form of the SDK
                                // value; name, id, description, creation time and tags are passed
                                // through unchanged.
                                newProject = new SimScaleProject(project.Name, project.ProjectId, project.Description, project.CreatedAt, project.MeasurementSystem.ToString(), project.Tags);
                                newList.Add(newProject);
                            }
                        }
                        else
                        {
                            newProject = new SimScaleProject(project.Name, project.ProjectId, project.Description, project.CreatedAt, project.MeasurementSystem.ToString(), project.Tags);
                            newList.Add(newProject);
                        }
                    }
                }
            }
            else
                operationSuccess = false;

            if (operationSuccess) {
                // OrderBy sorts oldest first and Reverse then puts the newest project first.
                // Because OrderBy is stable, projects with equal CreatedAt end up in the reverse
                // of their API order.
                return newList.OrderBy (p => p.CreatedAt).Reverse().ToList ();
            }
            else
                return null;
        }

        /// <summary>
        /// Expands one project into its geometries, its simulation setups and the runs of every
        /// setup, fetching each with the two-request paging scheme. The three out lists are always
        /// assigned and are empty when no configuration is available; Name and Description stay
        /// null in that case. After any request throws, operationSuccess stays false, so the later
        /// collections are not filled even though some requests still run. message holds whatever
        /// the last step wrote: either an error text or a success count.
        /// </summary>
        public static bool DeconstructProject(SimScaleProject project, Logger centralLogger, out string Name, out string Description, out List<SimScaleSimulationSetup> SimulationSetups, out List<SimScaleSimulationGeometry> SimulationGeometries, out List<SimScaleSimulationRun> SimulationRuns, out string message)
        {
            bool operationSuccess = true;

            Name = null;
            Description = null;
            List<SimScaleSimulationSetup> newSimulationSetups = new List<SimScaleSimulationSetup>();
            List<SimScaleSimulationRun> newSimulationRuns = new List<SimScaleSimulationRun>();
            List<SimScaleSimulationGeometry> newSimulationGeometries = new List<SimScaleSimulationGeometry>();

            var config = Utilities.Utilities.CheckAuthAndGetConfig(out message, centralLogger);

            if(config != null)
            {
                var projectsApi = new ProjectsApi(config);

                GeometriesApi geometryApi = new GeometriesApi(config);
                SimulationsApi simulationsApi = new SimulationsApi(config);
                SimulationRunsApi simulationRunsApi = new SimulationRunsApi(config);
                Simulations simulations = null;
                Geometries geometries = null;
                // Page size of the first request. It is raised to the reported total before the
                // second request.
                int totalSims = 10;

                // The project's Id is passed as the project identifier in every request below.
                string projectGuid = project.Id;
                Name = project.Name;
                Description = project.Description;

                // The first request only learns Meta.Total. If it throws, the total check is
                // skipped, so the null geometries is not read.
                try { geometries = geometryApi.GetGeometries(projectGuid, totalSims, 1); } catch (ApiException ex) { message = ex.Message; operationSuccess = false; }
                if (operationSuccess)
                    if (geometries.Meta.Total > totalSims) totalSims = Convert.ToInt32(geometries.Meta.Total);

                // The second request uses the raised page size, so page 1 holds every geometry.
                // For example, a total of 23 gives one page of 23.
                try { geometries = geometryApi.GetGeometries(projectGuid, totalSims, 1); } catch (ApiException ex) { message = ex.Message; operationSuccess = false; }

                // Reports the count actually returned, not the page size. A later success message
                // overwrites it.
                if(geometries != null)
                    message = string.Format("Succesfully read {0} simulation Geometries", geometries.Embedded.Count);

                if (operationSuccess)
                {
                    foreach (SimScale.Sdk.Model.Geometry geometry in geometries.Embedded)
                    {
                        // Each geometry wrapper keeps a reference to the project object that was
                        // passed in.
                        SimScaleSimulationGeometry newSimulationGeometry = new SimScaleSimulationGeometry(geometry.Name, geometry.GeometryId, project);
                        newSimulationGeometries.Add(newSimulationGeometry);
                    }
                }

                // Reset so that the geometry total does not become the first page size of the
                // simulations request.
                totalSims = 10;

                try { simulations = simulationsApi.GetSimulations(projectGuid, totalSims, 1); } catch (ApiException ex) { message = ex.Message; operationSuccess = false; }
                if (operationSuccess)
                    if (simulations.Meta.Total > totalSims) totalSims = Convert.ToInt32(simulations.Meta.Total);

                try { simulations = simulationsApi.GetSimulations(projectGuid, totalSims, 1); } catch (ApiException ex) { message = ex.Message; operationSuccess = false; }

                if (simulations != null)
                    message = string.Format("Succesfully read {0} simulation setups", simulations.Embedded.Count);

                if (operationSuccess)
                {
                    // Each setup's runs are fetched inside this loop, so one project needs two run
                    // requests for every setup.
                    foreach (Simulation sim in simulations.Embedded)
                    {
                        // The setup is added before its runs are fetched, so it appears in
                        // SimulationSetups even when loading its runs fails.
                        SimScaleSimulationSetup newSimulationSetup = new SimScaleSimulationSetup(sim.Name, sim.SimulationId, project);
                        newSimulationSetups.Add(newSimulationSetup);

                        SimScale.Sdk.Model.SimulationRuns simulationRuns = null;
                        // The page size starts again at 10 for each simulation, so one setup's run
                        // total never sets the next setup's first page.
                        int totalRuns = 10;
                        try { simulationRuns = simulationRunsApi.GetSimulationRuns(projectGuid, sim.SimulationId, totalRuns, 1);} catch (ApiException ex) { message = ex.Message; operationSuccess = false; }
                        if (operationSuccess)
                            if (simulationRuns.Meta.Total > totalRuns) totalRuns = Convert.ToInt32(simulationRuns.Meta.Total);

                        try { simulationRuns = simulationRunsApi.GetSimulationRuns(projectGuid, sim.SimulationId, totalRuns, 1); } catch (ApiException ex) { message = ex.Message; operationSuccess = false; }

                        // If any setup's runs load, this message replaces the setup count written
                        // above.
                        if(simulationRuns != null)
                            message = string.Format("Succesfully read {0} simulation jobs", simulationRuns.Embedded.Count);

                        if (operationSuccess)
                        {
                            foreach (SimScale.Sdk.Model.SimulationRun run in simulationRuns.Embedded)
                            {
                                // Each run is built with the setup object just created. Runs of
                                // all setups share one flat list but stay tied to their own setup.
                                SimScaleSimulationRun newRun = new SimScaleSimulationRun(run.Name, run.RunId, newSimulationSetup);
                                newSimulationRuns.Add(newRun);
                            }
                        }
                    }
                }

            }
            SimulationSetups = newSimulationSetups;
            SimulationRuns = newSimulationRuns;
            SimulationGeometries = newSimulationGeometries;
            // Covers the case with no configuration, where the block that could clear
            // operationSuccess never ran.
            if (config == null) operationSuccess = false;
            return operationSuccess;
        }

        /// <summary>
        /// Fetches a run's simulation spec as JSON and its result listing, and maps each listed
        /// result to a SimScaleResult. Name is copied from Run before any request, so it is set
        /// even without a configuration. The flag is reset between the spec step and the results
        /// step, so only the results step decides the return value. A failed spec request still
        /// leaves Spec null, with its error in message unless a results failure overwrites it.
        /// </summary>
        public static bool DeconstructRun(SimScaleSimulationRun Run, Logger centralLogger, out string Name, out List<SimScaleResult> SimScaleResults, out string Spec, out string message)
        {
            bool operationSuccess = true;
            message = null;
            Name = Run.Name;
            List<SimScaleResult> newSimScaleResults = new List<SimScaleResult>();
            string newSpec = null;

            var config = Utilities.Utilities.CheckAuthAndGetConfig(out message, centralLogger);
            if(config != null)
            {
                var projectsApi = new ProjectsApi(config);
                var simulationsApi = new SimulationsApi(config);

                SimulationRunsApi simulationRunsApi = new SimulationRunsApi(config);

                // These three identifiers of the run form the path of each request below.
                var project = Run.ProjectId;
                var setup = Run.SetupId;
                var run = Run.Id;
                // The first page size for results is 100, larger than the 10 used for listings. It
                // is raised to Meta.Total when there are more, so 250 results give a second
                // request with a page size of 250.
                int totalObjects = 100;
                SimulationSpec simSpec = null;

                // Get the SPEC file first
                try { simSpec = simulationRunsApi.GetSimulationRunSpec(project, setup, run, "34.0");} catch (ApiException ex) { message = ex.Message; operationSuccess = false; }
                // The spec object is serialised with ToJson only when its request succeeded.
                // Otherwise Spec stays null.
                if (operationSuccess)
                    newSpec = simSpec.ToJson();


                SimulationRunResults results = null;

                // Resetting here keeps a failed spec request from blocking the results step.
                operationSuccess = true;
                try { results = simulationRunsApi.GetSimulationRunResults(project, setup, run, totalObjects, 1); } catch (ApiException ex) { message = ex.Message; operationSuccess = false; }
                if (operationSuccess)
                    if (results.Meta.Total > totalObjects) totalObjects = Convert.ToInt32(results.Meta.Total);

                // As with the other listings, this second request runs even when the first one
                // threw.
                try { results = simulationRunsApi.GetSimulationRunResults(project, setup, run, totalObjects, 1); } catch (ApiException ex) { message = ex.Message; operationSuccess = false; }

                if (operationSuccess)
                {
                    foreach (OneOfSimulationRunResult result in results.Embedded)
                    {
                        string newName = null;
                        Guid? newResultID = null;
                        string newType = null;
                        string newCategory = null;
                        string newQuantity = null;
                        // -1 marks a result without a direction. DownloadResults uses the same -1
                        // convention for its Direction argument.
                        double newDirection = -1;
                        // Kinds are compared exactly with GetType, so an instance of a subclass of
                        // these SDK types matches no branch. Its name stays null and the check
                        // below drops it.
                        if (result.GetType() == typeof(SimulationRunResultPlot))
                        {
                            var newResult = (SimulationRunResultPlot)result;
                            newName = newResult.Name;
                            newResultID = newResult.ResultId;
                            newType = newResult.Type;
                            newCategory = newResult.Category;
                            // Only plot results carry a quantity. The other kinds leave
                            // newQuantity null.
                            newQuantity = newResult.Quantity;
                            if (newResult.Direction.HasValue)
                                newDirection = Convert.ToDouble(newResult.Direction);
                        }
                        else if (result.GetType() == typeof(SimulationRunResultConvergencePlot))
                        {
                            var newResult = (SimulationRunResultConvergencePlot)result;
                            // Convergence plots and solution fields get fixed names instead of a
                            // server name. DownloadResults assigns the same strings, and its name
                            // == Name comparison depends on the two agreeing.
                            newName = "Convergence Plot";
                            newResultID = newResult.ResultId;
                            newType = newResult.Type;
                            newCategory = newResult.Category;
                            if (newResult.Direction.HasValue)
                                newDirection = Convert.ToDouble(newResult.Direction);
                        }
                        else if (result.GetType() == typeof(SimulationRunResultSolution))
                        {
                            var newResult = (SimulationRunResultSolution)result;
                            newName = "Solution Field";
                            newResultID = newResult.ResultId;
                            newType = newResult.Type;
                            newCategory = newResult.Category;
                            if (newResult.Direction.HasValue)
                                newDirection = Convert.ToDouble(newResult.Direction);
                        }
                        else if (result.GetType() == typeof(SimulationRunResultTable))
                        {
                            var newResult = (SimulationRunResultTable)result;
                            newName = newResult.Name;
                            newResultID = newResult.ResultId;
                            newType = newResult.Type;
                            newCategory = newResult.Category;
                            if (newResult.Direction.HasValue)
                                newDirection = Convert.ToDouble(newResult.Direction);
                        }

                        // Skips results that lack a name, type or category. The same check drops
                        // any result kind not handled above.
                        if (newName != null && newType != null && newCategory != null)
                        {
                            // The result keeps a reference to Run, from which DownloadResults
                            // later reads the project, setup and run identifiers and names.
                            SimScaleResult newSimScaleResult = new SimScaleResult(Run, newName, newResultID, newType, newCategory, newQuantity, newDirection);
                            newSimScaleResults.Add(newSimScaleResult);
                        }

                    }
                }
            }
            SimScaleResults = newSimScaleResults;
            Spec = newSpec;
            if (config == null) operationSuccess = false;
            return operationSuccess;
        }




        /// <summary>
        /// Finds the listed result that matches Type, Name, Category, Quantity and Direction. When
        /// DownloadResult is true, it downloads that result's file into a folder named after the
        /// project, setup and run, and stores the path in Result.DownloadPath. With DownloadResult
        /// false it only reports whether a current file already exists. operationSuccess is
        /// overwritten by each matching result, so the return value reflects the last match
        /// handled. If nothing matches, it stays true and DownloadPath is left as it was.
        /// </summary>
        public static bool DownloadResults(ref SimScaleResult Result, Logger centralLogger, bool DownloadResult, string Type, string Name, string Category, string Quantity, double Direction, out string message, List<string> nameFilter, List<string> categoryFilter = null)
        {
            bool operationSuccess = true;
            message = null;

            var config = Utilities.Utilities.CheckAuthAndGetConfig(out message, centralLogger);
            if(config != null)
            {
                // One client serves every download in this call. Each request is given the
                // result's download URL taken from the listing.
                RestSharp.RestClient simScaleClient = new RestClient();

                var projectsApi = new ProjectsApi(config);
                var simulationsApi = new SimulationsApi(config);

                SimulationRunsApi simulationRunsApi = new SimulationRunsApi(config);

                var project = Result.ProjectId;
                var setup = Result.SetupId;
                var run = Result.RunId;

                // Page size of the first listing request, raised to the total when more results
                // exist.
                int totalObjects = 100;
                int numResults = 0;

                decimal? requestDirection = null;

                // -1 means no direction. Any other value switches to the filtered listing query
                // below.
                if(Direction != -1)
                    requestDirection = (decimal)Direction;

                SimulationRunResults results;

                try
                {
                    if (requestDirection != null)
                    {
                        // With a direction, the listing is filtered on the server by Type,
                        // Category, Quantity and that direction.
                        results = simulationRunsApi.GetSimulationRunResults(project, setup, run, totalObjects, 1, Type, Category, Quantity, null, requestDirection);
                        numResults = (int)results.Meta.Total;

                        // Update total objects to get all results
                        if (totalObjects < numResults)
                        {
                            totalObjects = numResults;
                            results = simulationRunsApi.GetSimulationRunResults(project, setup, run, totalObjects, 1, Type, Category, Quantity, null, requestDirection);
                        }
                    }
                    else
                    {
                        // Without a direction, the whole unfiltered listing is fetched and
                        // matching happens only in the loop below.
                        results = simulationRunsApi.GetSimulationRunResults(project, setup, run, totalObjects, 1);
                        numResults = (int)results.Meta.Total;

                        // Update total objects to get all results
                        if (totalObjects < numResults)
                        {
                            totalObjects = numResults;
                            results = simulationRunsApi.GetSimulationRunResults(project, setup, run, totalObjects, 1);
                        }
                    }
                }
                catch (ApiException ex) { message = ex.Message; return false; }

                // A listing with no results skips the loop, and the method returns true.
                if (results.Meta.Total >= 1)
                {
                    string downloadURL = "";
                    string name = "";
                    string type = "";
                    string category = "";
                    string quantity = "";
                    double direction = -1;
                    // This stays null when a result has no modification time. The freshness checks
                    // then compare against DateTimeOffset's default value, so any existing file
                    // counts as current.
                    DateTimeOffset? modifiedAt = null;

                    // Client-side filter on the type string. Because of it, the switch below on
                    // type sees only the requested Type.
                    var filteredResult = results.Embedded.Where(r => r.Type == Type).ToList();

                    foreach (var simResult in filteredResult)
                    {
                        // Uses the same exact-type mapping and the same fixed names as
                        // DeconstructRun, and also reads the download URL and modification time.
                        if (simResult.GetType() == typeof(SimulationRunResultPlot))
                        {
                            var result = (SimulationRunResultPlot)simResult;
                            downloadURL = result.Download.Url;
                            name = result.Name;
                            type = result.Type;
                            category = result.Category;
                            quantity = result.Quantity;
                            modifiedAt = result.ModifiedAt;

                            // requestDirection is reused to hold this result's direction, since
                            // the listing query no longer needs it.
                            requestDirection = result.Direction;

                            if (requestDirection != null)
                                direction = Convert.ToDouble(result.Direction);
                            else
                                direction = -1;
                        }
                        else if (simResult.GetType() == typeof(SimulationRunResultConvergencePlot))
                        {
                            var result = (SimulationRunResultConvergencePlot)simResult;
                            name = "Convergence Plot";
                            downloadURL = result.Download.Url;
                            type = result.Type;
                            category = result.Category;
                            modifiedAt = result.ModifiedAt;

                            requestDirection = result.Direction;

                            if (requestDirection != null)
                                direction = Convert.ToDouble(result.Direction);
                            else
                                direction = -1;
                        }
                        else if (simResult.GetType() == typeof(SimulationRunResultSolution))
                        {
                            var result = (SimulationRunResultSolution)simResult;
                            name = "Solution Field";
                            downloadURL = result.Download.Url;
                            type = result.Type;
                            category = result.Category;
                            modifiedAt = result.ModifiedAt;

                            requestDirection = result.Direction;

                            if (requestDirection != null)
                                direction = Convert.ToDouble(result.Direction);
                            else
                                direction = -1;
                        }
                        else if (simResult.GetType() == typeof(SimulationRunResultTable))
                        {
                            var result = (SimulationRunResultTable)simResult;
                            name = result.Name;
                            downloadURL = result.Download.Url;
                            type = result.Type;
                            category = result.Category;
                            modifiedAt = result.ModifiedAt;

                            requestDirection = result.Direction;

                            if (requestDirection != null)
                                direction = Convert.ToDouble(result.Direction);
                            else
                                direction = -1;
                        }

                        bool foundFile = false;

                        // Name filter: a result is accepted when its name contains any entry.
                        // nameFilter must be a list, and an empty list accepts every name.
                        foreach(string filter in nameFilter)
                            if (name.Contains(filter))
                                foundFile = true;

                        if(nameFilter.Count == 0)
                            foundFile = true;

                        // A non-empty category filter replaces the outcome of the name filter
                        // instead of adding to it. For example, a categoryFilter containing "X"
                        // accepts any result in category X and rejects every other category,
                        // whatever nameFilter says.
                        if(categoryFilter != null && categoryFilter.Count > 0)
                        {
                            foundFile = false;

                            foreach (string filter in categoryFilter) {
                                if (category == filter)
                                {
                                    foundFile = true;
                                }
                            }
                        }

                        if (foundFile)
                        {
                            // After the filters, the result must equal the requested Name and
                            // Category exactly. An empty Quantity or a Direction of -1 accepts any
                            // value, and directions are compared as doubles with ==.
                            if (name == Name)
                            {
                                if (category == Category)
                                {
                                    if (string.IsNullOrEmpty(Quantity) || quantity == Quantity)
                                    {
                                        if (Direction == -1 || direction == Direction)
                                        {
                                            // Builds a GET request to this result's download URL.
                                            // Each branch of the switch below sends it at most
                                            // once.
                                            RestRequest request = new RestRequest(downloadURL, Method.GET);

                                            // Sends the first key name and value from
                                            // config.ApiKey as a request header.
                                            request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());


                                            // Downloads go under a fixed folder in the user's
                                            // Personal directory, with one nested subfolder each
                                            // for the project, setup and run names.
                                            string baseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "GarvelioCFD");
                                            string directory = Path.Combine(baseDirectory, Result.ProjectName, Result.SetupName, Result.RunName);

                                            // Path.Combine keeps only the last rooted part, and
                                            // GetFullPath resolves "..", so an absolute name or
                                            // one containing ".." can move directory out of
                                            // baseDirectory. Such a result is skipped with a
                                            // message. If all three names are empty, directory
                                            // equals baseDirectory and is also rejected.
                                            if (!IsWithinFolder(baseDirectory, directory))
                                            {
                                                message = string.Format("Result folder lies outside the download folder - {0}", directory);
                                                operationSuccess = false;
                                                continue;
                                            }

                                            // CreateDirectory also creates any missing parent
                                            // folders.
                                            if (!Directory.Exists(directory)) { Directory.CreateDirectory(directory); }

                                            string filePath = "";

                                            switch (type)
                                            {
                                                case "SOLUTION_FIELD":
                                                    string subDirectory = directory;
                                                    // A directional result goes into a subfolder named
                                                    // by direction.ToString(), which follows the current
                                                    // culture's number format.
                                                    if (direction != -1) {
                                                        subDirectory = Path.Combine(directory, direction.ToString());
                                                        if (!Directory.Exists(subDirectory)) { Directory.CreateDirectory(subDirectory); }
                                                    }
                                                    // Path.Combine with a single element returns it
                                                    // unchanged, so the path comes from the backslash
                                                    // concatenation. The zip is named after the
                                                    // category.
                                                    filePath = Path.Combine(new string[] { subDirectory + "\\" + category + ".zip" });
                                                    // category comes from the listing and becomes part
                                                    // of the file name, so the full path is checked
                                                    // against directory before anything is created.
                                                    if (!IsWithinFolder(directory, filePath))
                                                    {
                                                        message = string.Format("Result file lies outside the download folder - {0}", filePath);
                                                        operationSuccess = false;
                                                        continue;
                                                    }
                                                    if (File.Exists(filePath))
                                                    {
                                                        // The file counts as current when it was created
                                                        // after the result's last modification. For example,
                                                        // a file created at 12:05 UTC against a result
                                                        // modified at 12:00 is reused without a download.
                                                        if (File.GetCreationTimeUtc(filePath) > modifiedAt.GetValueOrDefault().UtcDateTime)
                                                        {
                                                            message = string.Format("Downloaded file already exists - No updates - {0}", filePath);
                                                            Result.DownloadPath = filePath;
                                                            operationSuccess = true;
                                                            continue;
                                                        }
                                                    }
                                                    // From here the result counts as failed unless the
                                                    // download below succeeds. With DownloadResult false
                                                    // it stays false.
                                                    operationSuccess = false;
                                                    if (DownloadResult)
                                                    {
                                                        IRestResponse nestedResponse;
                                                        // File.Create truncates an outdated copy, so no
                                                        // bytes of a longer old archive remain.
                                                        using (FileStream writer = File.Create(filePath))
                                                        {
                                                            // The response body is streamed straight into the
                                                            // open file instead of being buffered. Execute is
                                                            // called only to send the request.
                                                            request.ResponseWriter = (responseStream) =>
                                                            {
                                                                using (responseStream)
                                                                {
                                                                    responseStream.CopyTo(writer);
                                                                }
                                                            };

                                                            nestedResponse = simScaleClient.Execute(request);
                                                        }
                                                        // A failed download leaves no file that a later call
                                                        // would take for a current copy.
                                                        if (!nestedResponse.IsSuccessful)
                                                        {
                                                            // The file is deleted only after the using block has
                                                            // closed it.
                                                            File.Delete(filePath);
                                                            // Falls back to the HTTP status description when the
                                                            // response has no error message.
                                                            message = string.Format("Result download failed - {0}", nestedResponse.ErrorMessage ?? nestedResponse.StatusDescription);
                                                            continue;
                                                        }
                                                        Result.DownloadPath = filePath;
                                                        operationSuccess = true;
                                                    }
                                                    break;

                                                case "CONVERGENCE_PLOT":
                                                    // The CSV is named name-category, with -quantity
                                                    // added when a quantity is present. For example,
                                                    // category X gives Convergence Plot-X.csv.
                                                    filePath = name + "-" + category;
                                                    if (!String.IsNullOrEmpty(quantity)) { filePath += "-" + quantity; }
                                                    filePath += ".csv";
                                                    string subDirectory2 = directory;
                                                    if (direction != -1) {
                                                        subDirectory2 = Path.Combine(directory, direction.ToString());
                                                        if (!Directory.Exists(subDirectory2)) { Directory.CreateDirectory(subDirectory2); }
                                                    }

                                                    filePath = Path.Combine(subDirectory2, filePath);
                                                    // Category and quantity come from the listing and
                                                    // become part of the file name, so the combined path
                                                    // is checked before use.
                                                    if (!IsWithinFolder(directory, filePath))
                                                    {
                                                        message = string.Format("Result file lies outside the download folder - {0}", filePath);
                                                        operationSuccess = false;
                                                        continue;
                                                    }
                                                    if (File.Exists(filePath))
                                                    {
                                                        if (File.GetCreationTimeUtc(filePath) > modifiedAt.GetValueOrDefault().UtcDateTime)
                                                        {
                                                            message = string.Format("Downloaded file already exists - No updates - {0}", filePath);
                                                            Result.DownloadPath = filePath;
                                                            operationSuccess = true;
                                                            continue;
                                                        }
                                                    }
                                                    operationSuccess = false;
                                                    if (DownloadResult)
                                                    {
                                                        // Unlike the zip case, the whole body is buffered in
                                                        // memory and nothing is written until the request
                                                        // has succeeded, so a failed request leaves no file
                                                        // behind.
                                                        var nestedResponse = simScaleClient.Execute(request);
                                                        if (!nestedResponse.IsSuccessful)
                                                        {
                                                            message = string.Format("Result download failed - {0}", nestedResponse.ErrorMessage ?? nestedResponse.StatusDescription);
                                                            continue;
                                                        }
                                                        // The bytes are decoded as UTF-8 and written back as
                                                        // text. message receives the whole CSV content.
                                                        string fileString = System.Text.Encoding.UTF8.GetString(nestedResponse.RawBytes);
                                                        message = string.Format("Data fetched as CSV: {0}", fileString);

                                                        // WriteAllText replaces any outdated copy in full.
                                                        System.IO.File.WriteAllText(filePath, fileString);

                                                        Result.DownloadPath = filePath;
                                                        operationSuccess = true;
                                                    }
                                                    break;

                                                case "PLOT":
                                                    // Uses the same naming, folder and freshness rules
                                                    // as the convergence plot branch; only the type
                                                    // string differs.
                                                    filePath = name + "-" + category;
                                                    if (!String.IsNullOrEmpty(quantity)) { filePath += "-" + quantity; }
                                                    filePath += ".csv";
                                                    string subDirectory3 = directory;
                                                    if (direction != -1) {
                                                        subDirectory3 = Path.Combine(directory, direction.ToString());
                                                        if (!Directory.Exists(subDirectory3)) { Directory.CreateDirectory(subDirectory3); }
                                                    }

                                                    filePath = Path.Combine(subDirectory3, filePath);
                                                    if (!IsWithinFolder(directory, filePath))
                                                    {
                                                        message = string.Format("Result file lies outside the download folder - {0}", filePath);
                                                        operationSuccess = false;
                                                        continue;
                                                    }
                                                    if (File.Exists(filePath))
                                                    {
                                                        if (File.GetCreationTimeUtc(filePath) > modifiedAt.GetValueOrDefault().UtcDateTime)
                                                        {
                                                            message = string.Format("Downloaded file already exists - No updates - {0}", filePath);
                                                            Result.DownloadPath = filePath;
                                                            operationSuccess = true;
                                                            continue;
                                                        }
                                                    }
                                                    operationSuccess = false;
                                                    if (DownloadResult)
                                                    {
                                                        var nestedResponse = simScaleClient.Execute(request);
                                                        if (!nestedResponse.IsSuccessful)
                                                        {
                                                            message = string.Format("Result download failed - {0}", nestedResponse.ErrorMessage ?? nestedResponse.StatusDescription);
                                                            continue;
                                                        }
                                                        string fileString = System.Text.Encoding.UTF8.GetString(nestedResponse.RawBytes);
                                                        message = string.Format("Data fetched as CSV: {0}", fileString);

                                                        System.IO.File.WriteAllText(filePath, fileString);

                                                        Result.DownloadPath = filePath;
                                                        operationSuccess = true;
                                                    }
                                                    break;

                                                case "TABLE":
                                                    // Tables use the same CSV naming, folder and
                                                    // freshness rules as the plot branches.
                                                    filePath = name + "-" + category;
                                                    if (!String.IsNullOrEmpty(quantity)) { filePath += "-" + quantity; }
                                                    filePath += ".csv";
                                                    string subDirectory4 = directory;
                                                    if (direction != -1) {
                                                        subDirectory4 = Path.Combine(directory, direction.ToString());
                                                        if (!Directory.Exists(subDirectory4)) { Directory.CreateDirectory(subDirectory4); }
                                                    }

                                                    filePath = Path.Combine(subDirectory4, filePath);
                                                    if (!IsWithinFolder(directory, filePath))
                                                    {
                                                        message = string.Format("Result file lies outside the download folder - {0}", filePath);
                                                        operationSuccess = false;
                                                        continue;
                                                    }
                                                    if (File.Exists(filePath))
                                                    {
                                                        if (File.GetCreationTimeUtc(filePath) > modifiedAt.GetValueOrDefault().UtcDateTime)
                                                        {
                                                            message = string.Format("Downloaded file already exists - No updates - {0}", filePath);
                                                            Result.DownloadPath = filePath;
                                                            operationSuccess = true;
                                                            continue;
                                                        }
                                                    }

                                                    operationSuccess = false;
                                                    if (DownloadResult)
                                                    {
                                                        var nestedResponse = simScaleClient.Execute(request);
                                                        if (!nestedResponse.IsSuccessful)
                                                        {
                                                            message = string.Format("Result download failed - {0}", nestedResponse.ErrorMessage ?? nestedResponse.StatusDescription);
                                                            continue;
                                                        }
                                                        string fileString = System.Text.Encoding.UTF8.GetString(nestedResponse.RawBytes);
                                                        message = string.Format("Data fetched as CSV: {0}", fileString);

                                                        System.IO.File.WriteAllText(filePath, fileString);

                                                        Result.DownloadPath = filePath;
                                                        operationSuccess = true;
                                                    }
                                                    break;

                                                default:
                                                    // A type other than the four handled ones counts as
                                                    // a failure for this result.
                                                    operationSuccess = false;
                                                    break;
                                            }

                                            

                                       }

                                    }
                                }

                            }
                        }

                    }
                }
            }
            // Without a configuration nothing above ran, so the initial true is replaced here.
            if (config == null) operationSuccess = false;
            return operationSuccess;
        }


        /// <summary>
        /// Unpacks the zip named in Result.DownloadPath into a folder of the same name without
        /// .zip, then loads every EnSight Gold .case and VTK .vtm file found in it. For each format
        /// the calls run in the order ReadCase, ReadGeometry, ReadVariables, each only after the
        /// previous step returned true, and message holds the text of the last call made. An empty
        /// DownloadPath returns false with message null.
        /// </summary>
        public static bool DeconstructSolutionField(SimScaleResult Result, out EnsightGoldCase ensightCase, out VTKCase vtkCase, out string message)
        {
            bool operationSuccess = false;
            message = null;
            ensightCase = null;
            vtkCase = null;

            // extract the ZIP and set the target directory to the folder of the zip!
            if (!string.IsNullOrEmpty(Result.DownloadPath))
            {
                // Replace removes every occurrence of ".zip", case-sensitively. For example, a
                // download path ending in Pressure.zip gives a folder ending in Pressure.
                string extractionDirectory = Result.DownloadPath.Replace(".zip", "");

                List<string> extractedFiles = new List<string>();

                // Starts as the extraction folder. Each case file found later uses its own folder
                // instead.
                string caseDirectory = extractionDirectory;

                //This will extract everything to the an extraction directory, overwriting
                //if necessary.
                if (!Directory.Exists(extractionDirectory)) { Directory.CreateDirectory(extractionDirectory); }

                // The archive is read with Ionic.Zip, and the using block disposes it once
                // extraction ends.
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(Result.DownloadPath))
                {
                    message = "ZIP file contents:";
                    foreach (Ionic.Zip.ZipEntry entry in zip)
                    {
                        string entryPath = Path.Combine(extractionDirectory, entry.FileName);
                        // Entries whose combined path leaves the extraction folder, such as names
                        // beginning with "../", are neither extracted nor listed.
                        if (!IsWithinFolder(extractionDirectory, entryPath))
                            continue;

                        extractedFiles.Add(entryPath);
                        // Existing files are overwritten silently, so extracting a newer download
                        // replaces older content.
                        entry.Extract(extractionDirectory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);

                        // Overwritten for each entry, so after the loop message names only the
                        // last entry extracted.
                        message = string.Format("Extracting file: {0}", entry);
                    }
                }

                // Only the paths of extracted entries are scanned, matched by extension regardless
                // of case. With several .case files, each replaces the previous ensightCase, and
                // the last read decides operationSuccess.
                foreach (string path in extractedFiles)
                {
                    if (path.EndsWith(".case", StringComparison.OrdinalIgnoreCase))
                    {
                        caseDirectory = Path.GetDirectoryName(path);
                        ensightCase = new EnsightGoldCase(path, caseDirectory);
                        operationSuccess = ensightCase.ReadCase(out message);
                    }
                    else if (path.EndsWith(".vtm", StringComparison.OrdinalIgnoreCase) ) {
                        caseDirectory = Path.GetDirectoryName(path);
                        vtkCase = new VTKCase(path, caseDirectory);
                        operationSuccess = vtkCase.ReadCase(out message);
                    }
                }

                // Geometry is read only after the case file read succeeded, and variables only
                // after the geometry.
                if (operationSuccess && ensightCase != null)
                    operationSuccess = ensightCase.ReadGeometry(out message);
                

                if (operationSuccess && ensightCase != null) { 
                    operationSuccess = ensightCase.ReadVariables(out message);
                }


                // The VTK chain shares its flag with the EnSight chain. If an EnSight step failed,
                // the VTK geometry and variables are not read.
                if (operationSuccess && vtkCase != null)
                    operationSuccess = vtkCase.ReadGeometry(out message);

                if (operationSuccess && vtkCase != null)
                {
                    operationSuccess = vtkCase.ReadVariables(out message);
                }
            }
            return operationSuccess;
        }

        /// <summary>
        /// Tells whether path resolves to a location strictly below baseFolder. The base is
        /// normalised to end in exactly one separator, so C:\data does not match C:\data2\x, and a
        /// path equal to the base itself is rejected. The comparison ignores case, and GetFullPath
        /// resolves relative paths against the current directory.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
