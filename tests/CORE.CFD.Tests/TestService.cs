using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using CORE.CFD.Kernel;
using CORE.CFD.Simscale;
using CORE.Library.Geometries;
using SimScale.Sdk.Model;
using static CORE.CFD.Kernel.Utilities;

namespace CORE.CFD.Tests
{
    /// <summary>
    /// The SimScale stand-in on this machine for the tests, and the test model launched on it once
    /// (estimated per direction, then run) for the tests that open or download a launched project.
    /// </summary>
    internal static class TestService
    {
        public const string Key = "test-key";
        public static readonly string Url = "http://127.0.0.1:" + FreePort();
        public static readonly Lazy<Launched> Launch = new Lazy<Launched>(LaunchCase);

        /// <summary>
        /// An address whose calls the stand-in answers in memory (it listens on local http
        /// addresses only) while its uploads and downloads reach no one.
        /// </summary>
        public static readonly string Unreachable = "https://127.0.0.1:" + FreePort();

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Sets the variables the app reads: the key given and this machine's URL (or the one given), or none.</summary>
        public static void SignIn(string key = Key, bool withUrl = true, string url = null)
        {
            Environment.SetEnvironmentVariable("SIMSCALE_API_KEY", key);
            Environment.SetEnvironmentVariable("SIMSCALE_API_URL", withUrl ? url ?? Url : null);
        }

        /// <summary>A Log as 004 makes its central one: default path set (which logs a line).</summary>
        public static Log NewLog()
        {
            Log log = new Log();
            Log.SetDefaultLogPath(log.Logger, log.Manager, out string _);
            return log;
        }

        /// <summary>The outputs of LaunchEstimate and RunSimulation, called as 004 calls them.</summary>
        public class Launched
        {
            public CaseCompiled Case;
            public Log Logs = new Log(), CentralLogs = NewLog();
            public bool Estimated, Ran;
            public string ProjectId, EstimateMessage, RunMessage;
            public Dictionary<string, SimulationSpec> Specs;
            public Dictionary<string, Guid?> SimIds, RunIds;
            public Dictionary<string, (double, double[])> MaxRunTimes;
        }

        /// <summary>The test model plus forces on the scenario's tower, estimated per direction, then run.</summary>
        private static Launched LaunchCase()
        {
            SignIn();
            var l = new Launched { Case = TestModel.Case() };
            l.Case.PostProcessors.Add(new PostProcessingGeometry("extractForcesMoments_Tower", PostProcessingType.ForcesMoments, "Tower", 0.2, new Vertex(65, 45, 0)));
            TestModel.Export(l.Case);
            l.Estimated = Simscale_Launch.LaunchEstimate(l.Case, false, l.Logs, l.CentralLogs, out l.Specs, out l.ProjectId, out l.SimIds,
                out l.MaxRunTimes, out l.EstimateMessage);
            l.Ran = l.Estimated && Simscale_Launch.RunSimulation(l.Case, l.Specs, l.ProjectId, l.SimIds, l.MaxRunTimes, l.Logs, l.CentralLogs,
                out l.RunIds, out l.RunMessage);
            return l;
        }
    }
}
