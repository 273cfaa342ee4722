/*
 * Looks up the result listing of a SimScale simulation run and saves its downloadable parts under
 * a local folder derived from the case's export path. GetResults is called first to obtain the
 * SimulationRunResults listing. DownloadResults then hands that listing to six private download
 * methods in a fixed order. Each method picks entries by Type and Category, requests each entry's
 * download URL through the shared RestClient with the API key header, and writes CSV text or ZIP
 * archives into one run folder. Every step reports through a bool return plus an out message that
 * is also logged, and DownloadResults stops at the first step that returns false.
 */
using CORE.CFD.Kernel;
using NLog;
using RestSharp;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CORE.CFD.Simscale.Utilities
{
    /// <summary>
    /// Every download method follows the same contract: it returns false and sets message only on
    /// directory, API or download errors, and the message on success always replaces any "not
    /// found" note.
    /// </summary>
    class Simscale_Results
    {
        /// <summary>
        /// Fills results with the run's result listing and returns true only when the call succeeds
        /// and the listing has at least one embedded entry, so callers should test the return value
        /// before passing results to DownloadResults.
        /// </summary>
        public static bool GetResults(SimulationRunsApi simulationRunApi, string projectId, Guid? simulationId, Guid? runId, Logger logger, out SimulationRunResults results, out string message)
        {
            // The out parameter must be assigned before the try block, because the ApiException
            // path returns without ever reaching the assignment inside it.
            results = null;
            try
            {
                // This single call with the fixed arguments 100 and 1 supplies every entry that
                // the download methods later filter; no further request for entries is made
                // anywhere below.
                results = simulationRunApi.GetSimulationRunResults(projectId, simulationId, runId, 100, 1);
            }
            catch (ApiException x)
            {
                // The raw exception text is passed through Utilities.FormatSimscaleError, so both
                // the logged text and the returned message use that formatted form.
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }
            // Check if we have any results
            if (results.Embedded.Count == 0)
            {
                // An empty listing counts as a failure even though results now holds a non-null
                // object, so the return value, not a null check, tells the caller whether there is
                // anything to download.
                message = "No results found!";
                logger.Info(message);
                return false;
            }
            message = "Successfully found results";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Runs the six download steps against one folder and returns the first failing step's
        /// message, or a summary message once all six succeed.
        /// </summary>
        public static bool DownloadResults(CaseCompiled caseCompiled, string runName, SimulationRunResults results, RestClient restClient, Configuration config, Logger logger, out string message)
        {
            // Create subdirectory for downloaded results
            string downloadFolder = Path.Combine(caseCompiled.ExportPath + "_RAN", runName);
            // The steps run in order: probes, forces and moments, averaged, transient, statistical
            // surface, snapshot. A failure ends the chain at once, so later categories are not
            // attempted, while files written by earlier steps stay on disk.
            if (!DownloadProbeResults(caseCompiled, downloadFolder, results, restClient, config, logger, out message))
            {
                return false;
            }
            if (!DownloadForcesMomentsResults(caseCompiled, downloadFolder, results, restClient, config, logger, out message))
            {
                return false;
            }
            if (!DownloadAveragedSolution(caseCompiled, downloadFolder, results, restClient, config, logger, out message))
            {
                return false;
            }
            if (!DownloadTransientSolution(caseCompiled, downloadFolder, results, restClient, config, logger, out message))
            {
                return false;
            }
            if (!DownloadStatisticalSolution(caseCompiled, downloadFolder, results, restClient, config, logger, out message))
            {
                return false;
            }
            if (!DownloadSnapshotResult(caseCompiled, downloadFolder, results, restClient, config, logger, out message))
            {
                return false;
            }
            // This message replaces whatever the last step left in message, including any "not
            // found" text from a category with no entries.
            message = "Successfully downloaded all results...";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Saves probe point results as CSV files in two passes: the statistical data tables first,
        /// then the probe point plots. The method returns true even when neither category has
        /// entries.
        /// </summary>
        private static bool DownloadProbeResults(CaseCompiled caseCompiled, string downloadFolder, SimulationRunResults results, RestClient restClient, Configuration config, Logger logger, out string message)
        {
            // One counter is shared by both passes, so the final message reports tables plus plots
            // together.
            int downloadCount = 0;
            string resultString;

            // Create download directory (if it doesn't already exist)
            try
            {
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists. Only DirectoryNotFoundException is turned into a false
                // return here; any other IO or access exception propagates to the caller. This
                // method creates the folder whether or not there are probe results.
                Directory.CreateDirectory(downloadFolder);
            }
            catch (DirectoryNotFoundException dx)
            {
                message = "DownloadFolder doesn't exist!";
                logger.Error(message);
                logger.Error(dx);
                return false;
            }

            // Path.Combine with a single element returns it unchanged, so the base name is built
            // by the string concatenation with a backslash. The base name is never written itself;
            // it only serves as a template for the Replace calls below.
            string pathDownloadResults = Path.Combine(new string[] { downloadFolder + "\\probePointsResults.csv" });

            // Get "statistical data for probe point plots"
            try
            {
                // The cast to SimulationRunResultTable relies on the Type filter before it, since
                // entries are cast only after their Type has been matched to "TABLE".
                List<SimulationRunResultTable> probeTables = results.Embedded.Where(r => r.Type == "TABLE").Select(r => (SimulationRunResultTable)r).Where(r => r.Category == "PROBE_POINT_PLOT_STATISTICAL_DATA").ToList();
                if (probeTables.Count > 0)
                {
                    for (int i = 0; i < probeTables.Count; i++)
                    {
                        SimulationRunResultTable table = probeTables[i];
                        // Each entry carries its own download URL, so one request is built per
                        // table and sent through the shared client.
                        var request = new RestRequest(table.Download.Url, Method.GET);
                        // Only the first key and the first value of config.ApiKey become the
                        // header; First throws if the dictionary is empty.
                        request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());
                        // The whole body comes back as a byte array, so each table is held in
                        // memory before being decoded as UTF-8 text. A response that is not a
                        // success (an HTTP error or no answer) fails the download.
                        var restResponse = restClient.Execute(request);
                        if (!restResponse.IsSuccessful)
                        {
                            message = $"Probe point plot statistical data download failed: {restResponse.ErrorMessage ?? restResponse.StatusDescription}";
                            logger.Error(message);
                            return false;
                        }
                        // Decoding assumes the body is UTF-8 text; the decoded string is written
                        // back out as the file's content.
                        resultString = System.Text.Encoding.UTF8.GetString(restResponse.RawBytes);
                        // When there are several tables, the loop index is appended directly with
                        // no separator. For example, a second table named "Probe1" gives
                        // "Probe1_StatisticalData1", while a lone table gives
                        // "Probe1_StatisticalData".
                        string probeFile = table.Name + "_StatisticalData";
                        if (probeTables.Count > 1)
                        {
                            probeFile += i.ToString();
                        }
                        message = $"Probe point plot statistical data downloading: {probeFile}";
                        logger.Info(message);
                        // Replace swaps the ".csv" ending for the suffix, so with the folder
                        // "D:\out\run1" the file becomes
                        // "D:\out\run1\probePointsResults_Probe1_StatisticalData.csv".
                        // File.WriteAllText overwrites a file of the same name from an earlier
                        // run.
                        File.WriteAllText(pathDownloadResults.Replace(".csv", "_" + probeFile + ".csv"), resultString);
                        downloadCount++;
                    }
                }
                else
                {
                    // This note is later overwritten by the plot pass or its success message, so
                    // it only reaches the caller indirectly through nothing; it is not logged
                    // either.
                    message = "No Probe Statistical Table Results Found...";
                }
            }
            catch (ApiException x)
            {
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }

            // Get probe point plot
            try
            {
                // Same Type-then-cast pattern as the tables, this time for "PLOT" entries in the
                // PROBE_POINT_PLOT category.
                var probePlots = results.Embedded.Where(r => r.Type == "PLOT").Select(r => (SimulationRunResultPlot)r).Where(r => r.Category == "PROBE_POINT_PLOT").ToList();
                if (probePlots.Count > 0)
                {
                    for (int i = 0; i < probePlots.Count; i++)
                    {
                        SimulationRunResultPlot probePlot = probePlots[i];
                        var request = new RestRequest(probePlot.Download.Url, Method.GET);
                        request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());
                        var restResponse = restClient.Execute(request);
                        if (!restResponse.IsSuccessful)
                        {
                            message = $"Probe point plots download failed: {restResponse.ErrorMessage ?? restResponse.StatusDescription}";
                            logger.Error(message);
                            return false;
                        }
                        resultString = System.Text.Encoding.UTF8.GetString(restResponse.RawBytes);
                        // Plots are told apart by name, quantity and, where the result gives one,
                        // direction (one plot per direction in a comfort run).
                        string plotName = probePlot.Name + "_" + probePlot.Quantity;
                        if (probePlot.Direction.HasValue) { plotName += "_" + probePlot.Direction.ToString(); }
                        message = $"Probe point plots downloading: {plotName}";
                        logger.Info(message);
                        // For example, a plot named "P1" with quantity "Q" and no direction is
                        // written to "probePointsResults_P1_Q.csv". Two plots sharing name and
                        // quantity without a direction would map to the same file, and the later
                        // one would overwrite the earlier.
                        File.WriteAllText(pathDownloadResults.Replace(".csv", "_" + plotName + ".csv"), resultString);
                        downloadCount++;
                    }
                }
                else
                {
                    message = "No Probe Plots Results Found...";
                }
            }
            catch (ApiException x)
            {
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }

            // Reached when both passes finish without an early return; with no tables and no plots
            // it reports 0 results and still returns true.
            message = $"Succesfully downloaded {downloadCount.ToString()} Probe Point Results";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Saves every FORCE_PLOT entry as a CSV file in the run folder. As with the probes, the
        /// folder is created up front, and no entries still means success.
        /// </summary>
        private static bool DownloadForcesMomentsResults(CaseCompiled caseCompiled, string downloadFolder, SimulationRunResults results, RestClient restClient, Configuration config, Logger logger, out string message)
        {
            int downloadCount = 0;
            string resultString;
            // The quantity variable is reassigned from each plot at the start of its naming, so no
            // direction suffix carries over from one plot to the next.
            string quantity = "";

            // Create download directory (if it doesn't already exist)
            try
            {
                // Only a DirectoryNotFoundException is converted into a false return here, the
                // same as in the probe step.
                Directory.CreateDirectory(downloadFolder);
            }
            catch (DirectoryNotFoundException dx)
            {
                message = "DownloadFolder doesn't exist!";
                logger.Error(message);
                logger.Error(dx);
                return false;
            }

            string pathDownloadResults = Path.Combine(new string[] { downloadFolder + "\\forcesMomentsPlot.csv" });

            // Get forces and moments plot
            try
            {
                // The Type filter to "PLOT" comes before the cast, and the Category filter after
                // it keeps only force plots.
                List<SimulationRunResultPlot> fmPlots = results.Embedded.Where(r => r.Type == "PLOT").Select(r => (SimulationRunResultPlot)r).Where(r => r.Category == "FORCE_PLOT").ToList();
                if (fmPlots.Count > 0)
                {
                    for (int i = 0; i < fmPlots.Count; i++)
                    {
                        SimulationRunResultPlot fmPlot = fmPlots[i];
                        var request = new RestRequest(fmPlot.Download.Url, Method.GET);
                        request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());
                        var restResponse = restClient.Execute(request);
                        if (!restResponse.IsSuccessful)
                        {
                            message = $"Forces and moments plot download failed: {restResponse.ErrorMessage ?? restResponse.StatusDescription}";
                            logger.Error(message);
                            return false;
                        }
                        resultString = System.Text.Encoding.UTF8.GetString(restResponse.RawBytes);
                        // The whole CSV body is written to the Info log for each plot, so large
                        // plots produce equally large log entries.
                        message = $"Forces and moments plot data as CSV: {resultString}";
                        logger.Info(message);
                        quantity = fmPlot.Quantity;
                        // As with the probe plots, the file name holds the plot's name, its quantity
                        // and any direction, so each force result control keeps its own files.
                        if (fmPlot.Direction.HasValue) { quantity += "_" + fmPlot.Direction.ToString(); }
                        // For example, a plot named "F1" with quantity "Q" and a direction of X
                        // becomes "forcesMomentsPlot_F1_Q_X.csv" in the run folder.
                        File.WriteAllText(pathDownloadResults.Replace(".csv", "_" + fmPlot.Name + "_" + quantity + ".csv"), resultString);
                        downloadCount++;
                    }
                }
                else
                {
                    message = "No Forces and Moments Plot Found...";
                }
            }
            catch (ApiException x)
            {
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }
            // This message replaces the "not found" note when there were no plots, so the caller
            // sees a success message that reports 0.
            message = $"Succesfully downloaded {downloadCount.ToString()} Forces and Moments";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Downloads each AVERAGED_SOLUTION entry as a ZIP archive and logs the names of the files
        /// inside it. The folder is created only when there is at least one entry, so a run without
        /// averaged results leaves no trace from this step.
        /// </summary>
        private static bool DownloadAveragedSolution(CaseCompiled caseCompiled, string downloadFolder, SimulationRunResults results, RestClient restClient, Configuration config, Logger logger, out string message)
        {
            try
            {
                // Solution fields are recognised by Type "SOLUTION_FIELD" before the cast, and the
                // Category then separates averaged results from the transient, statistical and
                // snapshot results handled by the methods below.
                List<SimulationRunResultSolution> averagedSolution = results.Embedded.Where(r => r.Type == "SOLUTION_FIELD").Select(r => (SimulationRunResultSolution)r).Where(r => r.Category == "AVERAGED_SOLUTION").ToList();
                if (averagedSolution.Count > 0)
                {
                    // Create download directory (if it doesn't already exist)
                    try
                    {
                        // Creating the folder here, in addition to the probe and force steps,
                        // keeps this method usable on its own, because CreateDirectory on an
                        // existing folder has no effect.
                        Directory.CreateDirectory(downloadFolder);
                    }
                    catch (DirectoryNotFoundException dx)
                    {
                        message = "DownloadFolder doesn't exist!";
                        logger.Error(message);
                        logger.Error(dx);
                        return false;
                    }
                    for (int i = 0; i < averagedSolution.Count; i++)
                    {
                        // download result files
                        var request = new RestRequest(averagedSolution[i].Download.Url, Method.GET);
                        request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());

                        // The file needs to be downloyed as a stream.
                        string pathDownloadResults = Path.Combine(new string[] { downloadFolder + "\\averaged_solution.zip" });
                        // A single archive keeps the plain name "averaged_solution.zip". With
                        // several archives every one gets its index, for example
                        // "averaged_solution_0.zip" and "averaged_solution_1.zip", so none
                        // overwrites another.
                        if (averagedSolution.Count > 1)
                        {
                            pathDownloadResults = pathDownloadResults.Replace(".zip","_" + i.ToString() + ".zip");
                        }
                        // File.Create truncates any existing archive of the same name, so a rerun
                        // replaces the earlier download rather than appending to it.
                        using (var writer = File.Create(pathDownloadResults))
                        {
                            // ResponseWriter makes RestRequest hand the raw response stream to
                            // this callback, so the archive is copied straight into the open file
                            // instead of being buffered as a byte array; the file handle must stay
                            // open until Execute returns, which is why the call sits inside
                            // the using block.
                            request.ResponseWriter = (responseStream) =>
                            {
                                using (responseStream)
                                {
                                    responseStream.CopyTo(writer);
                                }
                            };

                            // The body has already been written by ResponseWriter, so only the
                            // status is read: an error body or a broken transfer is no archive.
                            var restResponse = restClient.Execute(request);
                            // A failed response returns from inside the using block; the file is
                            // still closed on the way out, but whatever bytes were written stay on
                            // disk under the archive name.
                            if (!restResponse.IsSuccessful)
                            {
                                message = $"Averaged solution download failed: {restResponse.ErrorMessage ?? restResponse.StatusDescription}";
                                logger.Error(message);
                                return false;
                            }
                        }
                        // List the archive contents
                        using (var archive = System.IO.Compression.ZipFile.OpenRead(pathDownloadResults))
                        {
                            logger.Info("Averaged solution ZIP file content:");
                            foreach (var entry in archive.Entries)
                            {
                                // Logging a ZipArchiveEntry writes its full path inside the
                                // archive, one log line per entry.
                                logger.Info(entry);
                            }
                        }
                    }
                }
                else
                {
                    // Returning true with this note lets DownloadResults continue on to the
                    // transient step.
                    message = "No Averaged Solution Results Found...";
                }
            }
            catch (ApiException x)
            {
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }
            // On success the message does not say how many archives were saved; their names appear
            // only in the log.
            message = "Successfully downloaded Averaged Solution";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Handles TRANSIENT_SOLUTION entries the same way the averaged step does, writing
        /// "transient_solution.zip", or one indexed archive per entry when there are several.
        /// </summary>
        private static bool DownloadTransientSolution(CaseCompiled caseCompiled, string downloadFolder, SimulationRunResults results, RestClient restClient, Configuration config, Logger logger, out string message)
        {
            // Get transient solution
            try
            {
                // Only the Category differs from the averaged step, so an entry is downloaded by
                // exactly one of the solution methods.
                List<SimulationRunResultSolution> transientSolution = results.Embedded.Where(r => r.Type == "SOLUTION_FIELD").Select(r => (SimulationRunResultSolution)r).Where(r => r.Category == "TRANSIENT_SOLUTION").ToList();
                if (transientSolution.Count > 0)
                {
                    // Create download directory (if it doesn't already exist)
                    try
                    {
                        // The folder is created only when transient entries exist.
                        Directory.CreateDirectory(downloadFolder);
                    }
                    catch (DirectoryNotFoundException dx)
                    {
                        message = "DownloadFolder doesn't exist!";
                        logger.Error(message);
                        logger.Error(dx);
                        return false;
                    }
                    for (int i = 0; i < transientSolution.Count; i++)
                    {
                        // download result files
                        var request = new RestRequest(transientSolution[i].Download.Url, Method.GET);
                        request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());

                        // The file needs to be downloyed as a stream.
                        string pathDownloadResults = Path.Combine(new string[] { downloadFolder + "\\transient_solution.zip" });
                        if (transientSolution.Count > 1)
                        {
                            // For example, with three entries the files become
                            // "transient_solution_0.zip" through "transient_solution_2.zip".
                            pathDownloadResults = pathDownloadResults.Replace(".zip", "_" + i.ToString() + ".zip");
                        }
                        using (var writer = File.Create(pathDownloadResults))
                        {
                            // The callback copies the response straight into the open file, so the
                            // archive is never held in memory as a whole, and it disposes the
                            // response stream once the copy ends.
                            request.ResponseWriter = (responseStream) =>
                            {
                                using (responseStream)
                                {
                                    responseStream.CopyTo(writer);
                                }
                            };

                            var restResponse = restClient.Execute(request);
                            // Only the status is checked because the body has already gone to the
                            // file. A failure stops this step and, through DownloadResults, also
                            // skips the statistical and snapshot steps.
                            if (!restResponse.IsSuccessful)
                            {
                                message = $"Transient solution download failed: {restResponse.ErrorMessage ?? restResponse.StatusDescription}";
                                logger.Error(message);
                                return false;
                            }
                        }
                        // List the archive contents
                        using (var archive = System.IO.Compression.ZipFile.OpenRead(pathDownloadResults))
                        {
                            logger.Info("Transient solution ZIP file content:");
                            foreach (var entry in archive.Entries)
                            {
                                logger.Info(entry);
                            }
                        }
                    }
                }
                else
                {
                    // No transient entries is not an error; the method still returns true.
                    message = "No Transient Solution Results Found...";
                }
            }
            catch (ApiException x)
            {
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }
            // Reaching this line means every transient archive was downloaded with a successful
            // status and then opened as a ZIP.
            message = "Successfully downloaded Transient Solution";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Handles STATISTICAL_SURFACE_SOLUTION entries, saving each as "statistical_solution.zip",
        /// or with an index suffix when there is more than one entry.
        /// </summary>
        private static bool DownloadStatisticalSolution(CaseCompiled caseCompiled, string downloadFolder, SimulationRunResults results, RestClient restClient, Configuration config, Logger logger, out string message)
        {
            // Get statistical surface solution
            try
            {
                // As in the other solution steps, the cast only follows the Type filter, and the
                // Category picks the statistical surface entries.
                List<SimulationRunResultSolution> statisticalSolution = results.Embedded.Where(r => r.Type == "SOLUTION_FIELD").Select(r => (SimulationRunResultSolution)r).Where(r => r.Category == "STATISTICAL_SURFACE_SOLUTION").ToList();
                if (statisticalSolution.Count > 0)
                {
                    // Create download directory (if it doesn't already exist)
                    try
                    {
                        // The folder is created only when there is at least one statistical entry.
                        Directory.CreateDirectory(downloadFolder);
                    }
                    catch (DirectoryNotFoundException dx)
                    {
                        message = "DownloadFolder doesn't exist!";
                        logger.Error(message);
                        logger.Error(dx);
                        return false;
                    }
                    for (int i = 0; i < statisticalSolution.Count; i++)
                    {
                        // download result files
                        var request = new RestRequest(statisticalSolution[i].Download.Url, Method.GET);
                        request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());

                        // The file needs to be downloyed as a stream.
                        string pathDownloadResults = Path.Combine(new string[] { downloadFolder + "\\statistical_solution.zip" });
                        if (statisticalSolution.Count > 1)
                        {
                            // The index comes from the loop counter, so the suffix follows the
                            // order of entries in the listing.
                            pathDownloadResults = pathDownloadResults.Replace(".zip", "_" + i.ToString() + ".zip");
                        }
                        using (var writer = File.Create(pathDownloadResults))
                        {
                            // The file handle is held open across Execute so the callback can
                            // write into it; moving the call outside the using block would leave
                            // the callback writing to a disposed stream.
                            request.ResponseWriter = (responseStream) =>
                            {
                                using (responseStream)
                                {
                                    responseStream.CopyTo(writer);
                                }
                            };

                            var restResponse = restClient.Execute(request);
                            // A failed status ends the method before the snapshot step runs.
                            if (!restResponse.IsSuccessful)
                            {
                                message = $"Statistical surface solution download failed: {restResponse.ErrorMessage ?? restResponse.StatusDescription}";
                                logger.Error(message);
                                return false;
                            }
                        }
                        // List the archive contents
                        using (var archive = System.IO.Compression.ZipFile.OpenRead(pathDownloadResults))
                        {
                            // Each entry's path inside the archive goes to the log under this
                            // heading.
                            logger.Info("Statisitcal surface solution ZIP file content:");
                            foreach (var entry in archive.Entries)
                            {
                                logger.Info(entry);
                            }
                        }
                    }
                }
                else
                {
                    // Like the other solution steps, a run without this category passes through as
                    // a success.
                    message = "No Statistical Solution Results Found...";
                }
            }
            catch (ApiException x)
            {
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }

            // This message replaces the "not found" note when there were no statistical entries.
            message = "Successfully downloaded Statistical Surface Solution";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Handles SNAPSHOT_SOLUTION entries as the last step of DownloadResults, saving each as
        /// "snapshotResult.zip", or as indexed archives when there are several.
        /// </summary>
        private static bool DownloadSnapshotResult(CaseCompiled caseCompiled, string downloadFolder, SimulationRunResults results, RestClient restClient, Configuration config, Logger logger, out string message)
        {
            // Get snapshot solution
            try
            {
                // Snapshot entries are selected the same way as the other solution fields, using
                // the SNAPSHOT_SOLUTION category.
                List<SimulationRunResultSolution> snapshotSolution = results.Embedded.Where(r => r.Type == "SOLUTION_FIELD").Select(r => (SimulationRunResultSolution)r).Where(r => r.Category == "SNAPSHOT_SOLUTION").ToList();
                if (snapshotSolution.Count > 0)
                {
                    // Create download directory (if it doesn't already exist)
                    try
                    {
                        // The folder is created only when at least one snapshot entry exists.
                        Directory.CreateDirectory(downloadFolder);
                    }
                    catch (DirectoryNotFoundException dx)
                    {
                        message = "DownloadFolder doesn't exist!";
                        logger.Error(message);
                        logger.Error(dx);
                        return false;
                    }
                    for (int i = 0; i < snapshotSolution.Count; i++)
                    {
                        // download result files
                        var request = new RestRequest(snapshotSolution[i].Download.Url, Method.GET);
                        request.AddHeader(config.ApiKey.Keys.First(), config.ApiKey.Values.First());

                        // The file needs to be downloyed as a stream.
                        string pathDownloadResults = Path.Combine(new string[] { downloadFolder + "\\snapshotResult.zip" });
                        if (snapshotSolution.Count > 1)
                        {
                            // For example, two snapshot entries give "snapshotResult_0.zip" and
                            // "snapshotResult_1.zip"; one entry gives "snapshotResult.zip".
                            pathDownloadResults = pathDownloadResults.Replace(".zip", "_" + i.ToString() + ".zip");
                        }
                        using (var writer = File.Create(pathDownloadResults))
                        {
                            // The archive streams directly into the file through this callback, as
                            // in the other solution downloads.
                            request.ResponseWriter = (responseStream) =>
                            {
                                using (responseStream)
                                {
                                    responseStream.CopyTo(writer);
                                }
                            };

                            var restResponse = restClient.Execute(request);
                            // Because this is the last step, a failure here leaves all earlier
                            // categories downloaded while DownloadResults still returns false with
                            // this message.
                            if (!restResponse.IsSuccessful)
                            {
                                message = $"Snapshot result download failed: {restResponse.ErrorMessage ?? restResponse.StatusDescription}";
                                logger.Error(message);
                                return false;
                            }
                        }
                        // List the archive contents
                        using (var archive = System.IO.Compression.ZipFile.OpenRead(pathDownloadResults))
                        {
                            logger.Info("Snapshot result ZIP file content:");
                            foreach (var entry in archive.Entries)
                            {
                                logger.Info(entry);
                            }
                        }
                    }
                }
                else
                {
                    // With no snapshot entries, DownloadResults still goes on to report that all
                    // results were downloaded.
                    message = "No Snapshot Solution Results Found...";
                }
            }
            catch (ApiException x)
            {
                message = Utilities.FormatSimscaleError(x.Message);
                logger.Error(message);
                return false;
            }
            // DownloadResults replaces this message with its own summary as soon as this step
            // returns true.
            message = "Successfully downloaded Snapshot Results";
            logger.Info(message);
            return true;
        }
    }
}
