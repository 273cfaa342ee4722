/*
 * Wraps SimScale SDK calls for creating, reading, checking and estimating a simulation and for
 * creating, reading and running a simulation run. Each method returns a Boolean success flag plus
 * a message out parameter and logs the outcome through NLog. Each method catches ApiException,
 * formats it with Utilities.FormatSimscaleError and returns false rather than rethrowing. The
 * calls chain: CreateSimulation yields the simulationId that the other simulation methods take,
 * EstimateSimulation yields the maxRuntime that StartSimulationRun waits for, and
 * CreateSimulationRun yields the runId that ReadSimulationRun and StartSimulationRun need.
 */
using NLog;
using SimScale.Sdk.Api;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;

namespace CORE.CFD.Simscale.Utilities
{
    /// <summary>
    /// Holds no state; every method is static and receives its API client, ids and logger from the
    /// caller.
    /// </summary>
    class Simscale_Simulation
    {
        #region Simulation Methods
        public static Boolean CreateSimulation(SimulationsApi simulationApi, string projectId, SimulationSpec simulationSpec, Logger logger, out Guid? simulationId, out string message)
        {
            // Creation of a simulation
            try
            {
                // Only the id is kept from the server response; the caller must pass it to every
                // later simulation and run call.
                simulationId = simulationApi.CreateSimulation(projectId, simulationSpec).SimulationId;
            }
            catch (ApiException ex)
            {
                // C# requires every out parameter to be assigned before returning, so the failure
                // path clears the id explicitly.
                simulationId = null;
                message = Utilities.FormatSimscaleError(ex.Message);
                logger.Error(message);
                return false;
            }
            message = "Successfully created Simulation";
            logger.Info(message);
            logger.Info("simulationId: {id}", simulationId);
            return true;
        }
        /// <summary>
        /// Fetches the spec and then writes the same spec back unchanged, so this is both a read
        /// and a write. A failure in either call returns false with simulationSpec set to null.
        /// </summary>
        public static Boolean ReadSimulation(SimulationsApi simulationApi, string projectId, Guid? simulationId, Logger logger, out SimulationSpec simulationSpec, out string message)
        {
            try
            {
                //Get the updated simulation specification from the current simulation
                simulationSpec = simulationApi.GetSimulation(projectId, simulationId, "34.0");

                //Update the current simulation
                simulationApi.UpdateSimulation(projectId, simulationId, simulationSpec);
            }
            catch (ApiException ex)
            {
                simulationSpec = null;
                message = Utilities.FormatSimscaleError(ex.Message);
                logger.Error(message);
                return false;
            }
            message = "Successfully read Simulation Setup";
            logger.Info(message);
            return true;
        }
        public static Boolean CheckSimulation(SimulationsApi simulationApi, string projectId, Guid? simulationId, Logger logger, out String message)
        {
            try
            {
                // Check the simulation setup
                CheckResponse simulationCheck = simulationApi.CheckSimulationSetup(projectId, simulationId);
                // Entries with no severity are compared as the enum's default value.
                List<LogEntry> warningEntries = simulationCheck.Entries.Where(e => e.Severity.GetValueOrDefault() == LogSeverity.WARNING).ToList();

                logger.Info("Simulation check warnings:");
                warningEntries.ForEach(i => logger.Warn("{0}", i));
                List<LogEntry> errorEntries = simulationCheck.Entries.Where(e => e.Severity.GetValueOrDefault() == LogSeverity.ERROR).ToList();

                string entryErrorMessage = "";
                // Only error entries fail the check; warnings are logged above but still let the
                // method return true.
                if (errorEntries.Any())
                {
                    logger.Info("Simulation check errors:");
                    errorEntries.ForEach(i => logger.Error("{0}", i));
                    // Joins the errors into one newline-separated block, for example two entries A
                    // and B give "A\nB\n", which is appended to the message below.
                    errorEntries.ForEach(i => entryErrorMessage += $"{i}\n");

                    // The exception is never thrown; it only gives the error log entry and the
                    // message a fixed heading.
                    Exception simscaleCheckException = new Exception("Simulation check failed");
                    message = simscaleCheckException.Message + "\n" + entryErrorMessage;
                    logger.Error(simscaleCheckException);
                    return false;
                }
            }
            catch (ApiException ex)
            {
                message = Utilities.FormatSimscaleError(ex.Message);
                logger.Error(message);
                return false;
            }
            message = "Simulation check was successful";
            logger.Info(message);
            return true;
        }
        public static Boolean EstimateSimulation(SimulationsApi simulationApi, string projectId, Guid? simulationId, Logger logger, out double[] simCosting, out double maxRuntime, out String message)
        {
            // init output variables
            maxRuntime = 0;
            // Slots 0 to 2 hold the duration value, minimum and maximum in minutes; slots 3 to 5
            // hold the compute resource value, minimum and maximum. All stay zero if the estimate
            // call fails.
            simCosting = new double[6];

            try
            {
                Estimation simulationEstimation = simulationApi.EstimateSimulationSetup(projectId, simulationId);
                logger.Info("Simulation estimation: {est}", simulationEstimation);
                // XmlConvert.ToTimeSpan parses ISO 8601 durations, so an IntervalMax of "PT2H"
                // gives 7200 seconds here and 120 minutes in simCosting[2].
                maxRuntime = XmlConvert.ToTimeSpan(simulationEstimation.Duration.IntervalMax).TotalSeconds;

                // Estimated durations in minutes and compute resources
                simCosting[0] = XmlConvert.ToTimeSpan(simulationEstimation.Duration.Value).TotalSeconds / 60;
                simCosting[1] = XmlConvert.ToTimeSpan(simulationEstimation.Duration.IntervalMin).TotalSeconds / 60;
                // Uses maxRuntime before the margin below is added, so the costing reports the raw
                // upper estimate.
                simCosting[2] = maxRuntime / 60;

                simCosting[3] = (double)simulationEstimation.ComputeResource.Value;
                simCosting[4] = (double)simulationEstimation.ComputeResource.IntervalMin;
                simCosting[5] = (double)simulationEstimation.ComputeResource.IntervalMax;

                // Margin
                maxRuntime += 10800;
            }
            catch (ApiException ex)
            {
                // A 422 response means no estimate is available. The method still succeeds with a
                // fixed ten-hour timeout, and simCosting stays all zeros.
                if (ex.ErrorCode == 422)
                {
                    maxRuntime = 36000;
                    // This branch is logged at error level even though the method goes on to
                    // return true.
                    message = $"Simulation estimation not available, assuming max runtime of {maxRuntime} seconds"; 
                    logger.Error(message);
                }
                else
                {
                    message = Utilities.FormatSimscaleError(ex.Message);
                    logger.Error(message);
                    return false;
                }
            }
            message = "Simulation Estimation done";
            logger.Info(message);
            return true;
        }
        #endregion
        #region Simulation Run
        public static Boolean CreateSimulationRun(SimulationRunsApi simulationRunApi, string runName, string projectId, Guid? simulationId, Logger logger, out SimulationRun run, out Guid? runId, out string message)
        {
            // create a nonempty run
            String localRunName = "Run - " + runName;
            // Gives the out parameter a named local run, so the caller still receives one if
            // creation fails.
            run = new SimulationRun(localRunName, null, null);
            runId = null;

            try
            {
                // create the run
                run = simulationRunApi.CreateSimulationRun(projectId, simulationId, run);
                runId = run.RunId;
                logger.Info("runId: {id}", runId);
            }
            catch (ApiException ex)
            {
                message = Utilities.FormatSimscaleError(ex.Message);
                logger.Error(message);
                return false;
            }
            message = $"Successfully created Simulation Run: {localRunName}";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Same read-then-write-back pattern as ReadSimulation; on failure run stays null.
        /// </summary>
        public static Boolean ReadSimulationRun(SimulationRunsApi simulationRunApi, string projectId, Guid? simulationId, Guid? runId, Logger logger, out SimulationRun run, out String message)
        {
            run = null;
            try
            {
                //Read the current simulation run 
                run = simulationRunApi.GetSimulationRun(projectId, simulationId, runId);

                //Update the current simulation run
                simulationRunApi.UpdateSimulationRun(projectId, simulationId, runId, run);
            }
            catch (ApiException ex)
            {
                message = Utilities.FormatSimscaleError(ex.Message);
                logger.Error(message);
                return false;
            }
            message = $"Successfully read and updated Simulation Run: {run.Name}";
            logger.Info(message);
            return true;
        }
        /// <summary>
        /// Starts the run and blocks the calling thread, polling its status every 30 seconds until
        /// it reaches a terminal status or maxRuntime seconds pass.
        /// </summary>
        public static Boolean StartSimulationRun(SimulationRunsApi simulationRunApi, string projectId, Guid? simulationId, Guid? runId, double maxRuntime, Logger logger, out SimulationRun run, out String message)
        {
            // init output variable
            run = null;
            try
            {
                // start the simulation run
                simulationRunApi.StartSimulationRun(projectId, simulationId, runId);
                run = simulationRunApi.GetSimulationRun(projectId, simulationId, runId);

                // wait that it finished
                Stopwatch s = new Stopwatch();
                s.Restart();
                // A missing status counts as READY, so polling continues until the server reports
                // one of the terminal statuses listed in Simscale_Launch.
                while (!Simscale_Launch.terminalStatuses.Contains(run.Status.GetValueOrDefault(Status.READY)))
                {
                    // The limit is checked before each sleep, so the real wait can run up to one
                    // polling interval past maxRuntime. The TimeoutException is not caught by this
                    // method and reaches the caller.
                    if (s.Elapsed.TotalSeconds > maxRuntime)
                    {
                        throw new System.TimeoutException();
                    }
                    Thread.Sleep(30000);

                    run = simulationRunApi.GetSimulationRun(projectId, simulationId, runId);
                    logger.Info("Simulation run status: {0} - {1}", run.Status, run.Progress);
                }
            }
            catch (ApiException ex)
            {
                message = Utilities.FormatSimscaleError(ex.Message);
                logger.Error(message);
                return false;
            }
            // CANCELED and FAILED return false; any other terminal status counts as success.
            if (run.Status.GetValueOrDefault() == Status.CANCELED || run.Status.GetValueOrDefault() == Status.FAILED)
            {
                message = $"Simulation Run not finished: { run.Name }";
                logger.Info(message);
                return false;
            }
            message = $"Successfully executed Simulation Run: { run.Name }";
            logger.Info(message);
            return true;
        }
        #endregion
    }
}
