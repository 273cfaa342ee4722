// Stand-in for SimScale's cloud service behind the SDK's API classes, written from the plug-in's
// callers: the in-memory store (projects, storage, geometries, tables, primitives, simulations,
// runs), the HTTP listener for uploads and result downloads, geometry and table imports, setup
// checks and estimates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;

namespace SimScale.Sdk.Api
{
    /// <summary>A project and everything created in it.</summary>
    internal class ProjectRecord
    {
        public Project Project;
        public readonly List<GeometryRecord> Geometries = new List<GeometryRecord>();
        public readonly Dictionary<Guid, GeometryImportResponse> Imports = new Dictionary<Guid, GeometryImportResponse>();
        public readonly Dictionary<Guid, TableRecord> Tables = new Dictionary<Guid, TableRecord>();
        public readonly Dictionary<Guid, GeometryPrimitive> Primitives = new Dictionary<Guid, GeometryPrimitive>();
        public readonly List<SimulationRecord> Simulations = new List<SimulationRecord>();
    }

    /// <summary>An imported geometry: one face per STL file, its body named after the file.</summary>
    internal class GeometryRecord
    {
        public Geometry Geometry;
        public List<FaceRecord> Faces;
    }

    /// <summary>A face entity and its triangles (nine coordinates each).</summary>
    internal class FaceRecord
    {
        public string Name;
        public string Body;
        public List<double[]> Triangles;
    }

    /// <summary>An imported CSV: header names and numeric rows.</summary>
    internal class TableRecord
    {
        public string[] Header;
        public List<double[]> Rows;
    }

    internal class SimulationRecord
    {
        public Guid Id;
        public SimulationSpec Spec;
        public readonly List<RunRecord> Runs = new List<RunRecord>();
    }

    internal class RunRecord
    {
        public Guid Id;
        public string Name;
        public Status Status = Status.READY;
        public bool Started;
        public SimulationSpec Spec;
        public DateTimeOffset? FinishedAt;
        public List<ResultRecord> Results = new List<ResultRecord>();
    }

    /// <summary>A result item and the bytes its download URL serves.</summary>
    internal class ResultRecord
    {
        public Guid Id = Guid.NewGuid();
        public string Type;
        public string Name;
        public string Category;
        public string Quantity;
        public decimal? Direction;
        public string ContentType;
        public byte[] Bytes;
    }

    /// <summary>The service's state, shared by every API instance; every access holds Gate.</summary>
    internal static class Store
    {
        public static readonly object Gate = new object();
        public static readonly List<ProjectRecord> Projects = new List<ProjectRecord>();
        /// <summary>Storage id to uploaded bytes (null until the PUT arrives).</summary>
        public static readonly Dictionary<string, byte[]> Storage = new Dictionary<string, byte[]>();
        public static readonly Dictionary<Guid, ResultRecord> Results = new Dictionary<Guid, ResultRecord>();

        /// <summary>Requires a non-empty API key and makes sure the listener serves BasePath's host and port.</summary>
        public static void Authorize(Configuration configuration, string method)
        {
            // Any non-empty key is accepted, and it is never checked against an account, whereas
            // the SimScale API rejects a key it does not know.
            string key = configuration == null ? null : configuration.ApiKey.Values.FirstOrDefault();
            if (string.IsNullOrEmpty(key))
            {
                throw new ApiException(401, method, "not-authorized", "The request carries no API key");
            }
            Listener.Serve(configuration.BasePath, method);
        }

        public static ApiException Fail(int status, string method, string code, string text)
        {
            return new ApiException(status, method, code, text);
        }

        /// <summary>Page <paramref name="page"/> (from 1) of <paramref name="limit"/> items, 100 by default.</summary>
        public static List<T> Page<T>(IEnumerable<T> items, int? limit, int? page, string method)
        {
            int size = limit ?? 100;
            int number = page ?? 1;
            if (size < 1 || number < 1)
            {
                throw Fail(400, method, "invalid-paging", "limit and page must be at least 1");
            }
            return items.Skip((int)Math.Min(int.MaxValue, (long)(number - 1) * size)).Take(size).ToList();
        }

        public static ProjectRecord Project(string projectId, string method)
        {
            ProjectRecord project = Projects.FirstOrDefault(p => p.Project.ProjectId == projectId);
            if (project == null)
            {
                throw Fail(404, method, "not-found", "Project " + projectId + " was not found");
            }
            return project;
        }

        public static GeometryRecord Geometry(ProjectRecord project, Guid? geometryId, string method)
        {
            GeometryRecord geometry = project.Geometries.FirstOrDefault(g => g.Geometry.GeometryId == geometryId);
            if (geometry == null)
            {
                throw Fail(404, method, "not-found", "Geometry " + geometryId + " was not found in the project");
            }
            return geometry;
        }

        public static SimulationRecord Simulation(ProjectRecord project, Guid? simulationId, string method)
        {
            SimulationRecord simulation = project.Simulations.FirstOrDefault(s => s.Id == simulationId);
            if (simulation == null)
            {
                throw Fail(404, method, "not-found", "Simulation " + simulationId + " was not found in the project");
            }
            return simulation;
        }

        public static RunRecord Run(SimulationRecord simulation, Guid? runId, string method)
        {
            RunRecord run = simulation.Runs.FirstOrDefault(r => r.Id == runId);
            if (run == null)
            {
                throw Fail(404, method, "not-found", "Simulation run " + runId + " was not found");
            }
            return run;
        }

        /// <summary>The uploaded bytes of a storage; null if the upload has not arrived.</summary>
        public static byte[] Upload(string storageId, string method)
        {
            if (storageId == null || !Storage.ContainsKey(storageId))
            {
                throw Fail(404, method, "not-found", "Storage " + storageId + " was not found");
            }
            return Storage[storageId];
        }

        /// <summary>A run started and not yet read finishes now: its results are computed from its spec.</summary>
        public static void Advance(ProjectRecord project, RunRecord run)
        {
            // A started run finishes the first time it is read, with its results computed locally
            // from its spec in one step. On SimScale, a run is executed in the cloud and takes its
            // real duration before it finishes.
            if (!run.Started || run.Status != Status.READY)
            {
                return;
            }
            try
            {
                run.Results = ResultBuilder.Build(project, run.Spec);
                run.Status = Status.FINISHED;
            }
            catch (Exception)
            {
                run.Results = new List<ResultRecord>();
                run.Status = Status.FAILED;
            }
            run.FinishedAt = DateTimeOffset.UtcNow;
            run.Results.ForEach(r => Results[r.Id] = r);
        }

        // ------------------------------------------------------------ imports

        /// <summary>
        /// Reads a ZIP of binary STL files, as the export writes them: each file is a body named
        /// after the file, holding one solid, the face named after it. Null if the archive holds no
        /// readable STL.
        /// </summary>
        public static List<FaceRecord> ReadArchive(byte[] bytes)
        {
            var faces = new List<FaceRecord>();
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.EndsWith(".stl", StringComparison.OrdinalIgnoreCase)))
                    {
                        string body = Path.GetFileNameWithoutExtension(entry.Name);
                        var data = new MemoryStream();
                        using (Stream stream = entry.Open())
                        {
                            stream.CopyTo(data);
                        }
                        faces.Add(new FaceRecord { Name = body, Body = body, Triangles = ReadStl(data.ToArray()) });
                    }
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
            return faces.Count > 0 ? faces : null;
        }

        /// <summary>The triangles of a binary STL file.</summary>
        static List<double[]> ReadStl(byte[] data)
        {
            // Only binary STL is read here. An ASCII STL fails this length check, and ReadArchive
            // then treats the whole archive as unreadable, while SimScale's geometry import also
            // accepts ASCII STL and other CAD formats.
            if (data.Length < 84 || 84 + 50L * BitConverter.ToUInt32(data, 80) != data.Length)
            {
                throw new InvalidDataException("Not a binary STL");
            }
            var triangles = new List<double[]>();
            for (int offset = 84; offset < data.Length; offset += 50)
            {
                var t = new double[9];
                for (int k = 0; k < 9; k++)
                {
                    t[k] = BitConverter.ToSingle(data, offset + 12 + 4 * k);
                }
                triangles.Add(t);
            }
            return triangles;
        }

        /// <summary>Parses a CSV table: a header line, then rows of numbers; null if malformed.</summary>
        public static TableRecord ReadTable(byte[] bytes)
        {
            string[] lines = Encoding.UTF8.GetString(bytes).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            if (lines.Length < 2)
            {
                return null;
            }
            var table = new TableRecord { Header = Cells(lines[0]), Rows = new List<double[]>() };
            foreach (string line in lines.Skip(1))
            {
                string[] cells = Cells(line);
                var row = new double[cells.Length];
                for (int i = 0; i < cells.Length; i++)
                {
                    if (!double.TryParse(cells[i], NumberStyles.Float, CultureInfo.InvariantCulture, out row[i]))
                    {
                        return null;
                    }
                }
                if (row.Length != table.Header.Length)
                {
                    return null;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        static string[] Cells(string line)
        {
            return line.Split(',').Select(c => c.Trim().Trim('"')).ToArray();
        }

        // ------------------------------------------------------------ checks and estimates

        /// <summary>Every model object of a spec, depth first.</summary>
        public static IEnumerable<object> Walk(object node)
        {
            if (node == null || node is string || node.GetType().IsValueType)
            {
                yield break;
            }
            if (node is IEnumerable items)
            {
                foreach (object item in items)
                {
                    foreach (object inner in Walk(item))
                    {
                        yield return inner;
                    }
                }
                yield break;
            }
            if (node.GetType().Namespace != typeof(SimulationSpec).Namespace)
            {
                yield break;
            }
            yield return node;
            foreach (var property in node.GetType().GetProperties())
            {
                foreach (object inner in Walk(property.GetValue(node)))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>
        /// Checks a spec against the project: the geometry, the faces, tables and primitives it
        /// refers to, and the flow domain of an LBM analysis.
        /// </summary>
        public static List<LogEntry> Check(ProjectRecord project, SimulationSpec spec)
        {
            // Only the references to the geometry, faces, tables and primitives and the LBM flow
            // domain are checked. The physics settings that SimScale's own setup check validates,
            // such as boundary conditions, pass here unexamined.
            var entries = new List<LogEntry>();
            Action<string> error = text => entries.Add(new LogEntry(LogSeverity.ERROR, text));
            GeometryRecord geometry = project.Geometries.FirstOrDefault(g => g.Geometry.GeometryId == spec.GeometryId);
            if (geometry == null)
            {
                error("Geometry " + spec.GeometryId + " is not part of the project");
            }
            if (spec.Model == null)
            {
                error("The spec has no analysis");
            }
            if (spec.Model is IncompressiblePacefish lbm && !(Primitive(project, lbm.BoundingBoxUuid) is RotatableCartesianBox))
            {
                error("The flow domain box " + lbm.BoundingBoxUuid + " is not a geometry primitive of the project");
            }
            foreach (object node in Walk(spec))
            {
                if (node is TopologicalReference reference)
                {
                    foreach (string entity in reference.Entities ?? new List<string>())
                    {
                        if (geometry != null && !geometry.Faces.Any(f => f.Name == entity))
                        {
                            error("Entity " + entity + " is not a face of the geometry");
                        }
                    }
                    if (reference.Entities == null || reference.Entities.Count == 0)
                    {
                        entries.Add(new LogEntry(LogSeverity.WARNING, "A face reference of the setup is assigned to no faces"));
                    }
                }
                if (node.GetType().GetProperty("GeometryPrimitiveUuids")?.GetValue(node) is List<Guid?> primitives)
                {
                    foreach (Guid? id in primitives.Where(id => Primitive(project, id) == null))
                    {
                        error("Geometry primitive " + id + " is not part of the project");
                    }
                }
                if (node is TableDefinedFunction function)
                {
                    TableRecord table = Table(project, function.TableId);
                    int columns = table == null ? 0 : table.Header.Length;
                    if (table == null)
                    {
                        error("Table " + function.TableId + " of " + function.Label + " is not part of the project");
                    }
                    else if (function.ResultIndex.Concat(function.IndependentVariables.Select(v => v.Reference)).Any(c => c == null || c < 1 || c > columns))
                    {
                        error("Table " + function.TableId + " of " + function.Label + " has no such column");
                    }
                }
                if (node is TableDefinedProbeLocations locations)
                {
                    TableRecord table = Table(project, locations.TableId);
                    if (table == null || table.Header.Length < 4)
                    {
                        error("Probe point table " + locations.TableId + " is missing or lacks the label, X, Y and Z columns");
                    }
                }
            }
            return entries;
        }

        public static GeometryPrimitive Primitive(ProjectRecord project, Guid? id)
        {
            return id.HasValue && project.Primitives.TryGetValue(id.Value, out GeometryPrimitive primitive) ? primitive : null;
        }

        public static TableRecord Table(ProjectRecord project, Guid? id)
        {
            return id.HasValue && project.Tables.TryGetValue(id.Value, out TableRecord table) ? table : null;
        }

        /// <summary>
        /// Estimates run time from the cell count and the simulated time. Cells: the domain at a
        /// base size (its longest side over 48/64/96/128 cells for very coarse to fine) plus the
        /// refinement region at an eighth of that size. Steps: simulated time over the fine time
        /// step (cell size over ten times the reference speed). Work runs at 5e6 cell updates per
        /// second plus five minutes of setup; compute resource is that time on 16 cores. Null if
        /// the spec gives no domain to size.
        /// </summary>
        public static Estimation Estimate(ProjectRecord project, SimulationSpec spec)
        {
            double[] size;
            double refined;
            object fineness;
            GeometryRecord geometry = project.Geometries.FirstOrDefault(g => g.Geometry.GeometryId == spec.GeometryId);
            if (spec.Model is IncompressiblePacefish lbm && Primitive(project, lbm.BoundingBoxUuid) is RotatableCartesianBox box)
            {
                size = Enumerable.Range(0, 3).Select(k => Math.Abs(ResultBuilder.Vec(box.Max)[k] - ResultBuilder.Vec(box.Min)[k])).ToArray();
                refined = (lbm.MeshSettings?.Refinement?.GeometryPrimitiveUuids ?? new List<Guid?>()).Select(id => Primitive(project, id)).OfType<LocalCartesianBox>()
                    .Sum(b => Enumerable.Range(0, 3).Aggregate(1.0, (v, k) => v * Math.Abs(ResultBuilder.Vec(b.Max)[k] - ResultBuilder.Vec(b.Min)[k])));
                fineness = lbm.MeshSettings?.NewFineness;
            }
            else if (spec.Model is WindComfort comfort && comfort.RegionOfInterest?.AdvancedSettings?.WindTunnelSize != null)
            {
                WindTunnelSizeCustom tunnel = comfort.RegionOfInterest.AdvancedSettings.WindTunnelSize;
                double radius = (double)comfort.RegionOfInterest.DiscRadius.Value;
                size = new[] { (double)(tunnel.InflowLength.Value + tunnel.OutflowLength.Value) + 2 * radius, 2 * (double)tunnel.Width.Value, (double)tunnel.Height.Value };
                double top = geometry == null ? 0 : geometry.Faces.SelectMany(f => f.Triangles).Max(t => Math.Max(t[2], Math.Max(t[5], t[8])));
                double height = Math.Max(10, 1.5 * (top - (double)comfort.RegionOfInterest.GroundHeight.Value));
                refined = Math.PI * radius * radius * Math.Min(size[2], height);
                fineness = comfort.MeshSettings?.WindComfortFineness;
            }
            else
            {
                return null;
            }
            List<Flow> flows = Flow.Of(project, spec);
            if (size.Min() <= 0 || flows.Count == 0)
            {
                return null;
            }
            int cellsAlong = fineness is PacefishFinenessFine ? 128 : fineness is PacefishFinenessModerate ? 96 : fineness is PacefishFinenessCoarse ? 64 : 48;
            double coarseSize = size.Max() / cellsAlong;
            double fineSize = coarseSize / 8;
            double coarseCells = size[0] * size[1] * size[2] / Math.Pow(coarseSize, 3);
            double fineCells = refined / Math.Pow(fineSize, 3);
            double work = flows.Sum(f => f.EndTime / (fineSize / (10 * Math.Max(1, f.Reference))) * (fineCells + coarseCells / 8));
            double seconds = 300 + work / 5e6;
            Func<double, string> iso = s => XmlConvert.ToString(TimeSpan.FromSeconds(Math.Round(s)));
            Func<double, decimal?> coreHours = s => Math.Round((decimal)(s / 3600 * 16), 2);
            return new Estimation(new EstimationDuration(iso(seconds), iso(0.75 * seconds), iso(1.5 * seconds)),
                new EstimationComputeResource(coreHours(seconds), coreHours(0.75 * seconds), coreHours(1.5 * seconds)));
        }
    }

    /// <summary>
    /// The HTTP side of the service, opened once on the host and port of the first BasePath (more
    /// hosts and ports are added as they come): PUT .../storage/{id} stores an upload (no key
    /// needed); GET .../results/{id} serves a result's bytes and requires the X-API-KEY header.
    /// </summary>
    internal static class Listener
    {
        static HttpListener listener;
        static readonly HashSet<string> prefixes = new HashSet<string>();

        public static void Serve(string basePath, string method)
        {
            if (!Uri.TryCreate(basePath, UriKind.Absolute, out Uri uri))
            {
                throw Store.Fail(0, method, "invalid-base-path", "BasePath must be an absolute URL");
            }
            if (uri.Scheme != Uri.UriSchemeHttp)
            {
                // Calls are answered in memory; transfers are only served on a local http address.
                return;
            }
            string prefix = "http://" + uri.Authority + "/";
            if (prefixes.Contains(prefix))
            {
                return;
            }
            try
            {
                if (listener == null)
                {
                    var opened = new HttpListener();
                    opened.Prefixes.Add(prefix);
                    opened.Start();
                    listener = opened;
                    new Thread(Accept) { IsBackground = true, Name = "SimScale stand-in" }.Start();
                }
                else
                {
                    listener.Prefixes.Add(prefix);
                }
            }
            catch (Exception e) when (e is HttpListenerException || e is System.Net.Sockets.SocketException)
            {
                throw Store.Fail(0, method, "service-unavailable", "Cannot listen on " + uri.Host + " port " + uri.Port);
            }
            prefixes.Add(prefix);
        }

        static void Accept()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string route = path.Length >= 2 ? path[path.Length - 2] : "";
            string id = path.Length >= 2 ? Uri.UnescapeDataString(path[path.Length - 1]) : "";
            int status = 404;
            string code = "not-found";
            string text = "No such resource";
            string type = "application/json";
            byte[] body = null;
            try
            {
                if (route == "storage" && request.HttpMethod == "PUT")
                {
                    var data = new MemoryStream();
                    request.InputStream.CopyTo(data);
                    lock (Store.Gate)
                    {
                        if (Store.Storage.ContainsKey(id))
                        {
                            Store.Storage[id] = data.ToArray();
                            status = 200;
                            body = new byte[0];
                        }
                    }
                }
                else if (route == "results" && request.HttpMethod == "GET")
                {
                    // As in Authorize, any non-empty header value is accepted, unlike SimScale,
                    // which rejects a key it does not know.
                    if (string.IsNullOrEmpty(request.Headers["X-API-KEY"]))
                    {
                        status = 401;
                        code = "not-authorized";
                        text = "The request carries no API key";
                    }
                    else
                    {
                        lock (Store.Gate)
                        {
                            if (Guid.TryParse(id, out Guid resultId) && Store.Results.TryGetValue(resultId, out ResultRecord result))
                            {
                                status = 200;
                                type = result.ContentType;
                                body = result.Bytes;
                            }
                        }
                    }
                }
                HttpListenerResponse response = context.Response;
                response.StatusCode = status;
                response.ContentType = type;
                body = body ?? Encoding.UTF8.GetBytes(ApiException.Body(code, text));
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }
    }
}
