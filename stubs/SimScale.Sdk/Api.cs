// Stand-in for the SimScale SDK's API classes, written from the plug-in's callers; the API classes
// hold a plain in-memory stand-in for SimScale's service (state shared by every instance, a
// non-empty API key required, ids as Guid with the project id as a string).
using System;
using System.Collections.Generic;
using System.Linq;
using SimScale.Sdk.Client;
using SimScale.Sdk.Model;

namespace SimScale.Sdk.Api
{
    /// <summary>Projects: list, create, read, update.</summary>
    public class ProjectsApi
    {
        readonly Configuration configuration;

        public ProjectsApi(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public Projects GetProjects(int? limit, int? page)
        {
            // Each call here only locks and reads or changes shared in-memory state and sends no
            // HTTP request, whereas the SimScale SDK's API classes send every call as an HTTP
            // request to BasePath with the API-key header.
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetProjects");
                return new Projects(new CollectionMeta(Store.Projects.Count), Store.Page(Store.Projects.Select(p => p.Project), limit, page, "GetProjects"));
            }
        }

        public Project CreateProject(Project project)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "CreateProject");
                if (string.IsNullOrEmpty(project?.Name))
                {
                    throw Store.Fail(400, "CreateProject", "invalid-input", "A project needs a name");
                }
                // The measurement system is always "SI" here, whatever the given project holds;
                // the SDK sends the caller's project, including its measurement system.
                var created = new Project(Guid.NewGuid().ToString(), DateTimeOffset.UtcNow, project.Name, project.Description, "SI", project.Tags ?? new List<string>());
                Store.Projects.Add(new ProjectRecord { Project = created });
                return created;
            }
        }

        public Project GetProject(string projectId)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetProject");
                return Store.Project(projectId, "GetProject").Project;
            }
        }

        /// <summary>Takes the name, description and tags of the given project.</summary>
        public void UpdateProject(string projectId, Project project)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "UpdateProject");
                ProjectRecord record = Store.Project(projectId, "UpdateProject");
                if (string.IsNullOrEmpty(project?.Name))
                {
                    throw Store.Fail(400, "UpdateProject", "invalid-input", "A project needs a name");
                }
                Project old = record.Project;
                // The old measurement system is kept and the given one is ignored; the SDK sends
                // the whole given project in the update request.
                record.Project = new Project(old.ProjectId, old.CreatedAt, project.Name, project.Description, old.MeasurementSystem, project.Tags ?? old.Tags);
            }
        }
    }

    /// <summary>Upload slots whose URL takes the bytes by PUT.</summary>
    public class StorageApi
    {
        readonly Configuration configuration;

        public StorageApi(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public Storage CreateStorage()
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "CreateStorage");
                string id = Guid.NewGuid().ToString();
                Store.Storage[id] = null;
                return new Storage(id, configuration.BasePath.TrimEnd('/') + "/storage/" + id);
            }
        }
    }

    /// <summary>Imports of uploaded STL archives.</summary>
    public class GeometryImportsApi
    {
        readonly Configuration configuration;

        public GeometryImportsApi(Configuration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Imports at once: FINISHED with the new geometry's id, or FAILED if nothing was uploaded
        /// or the archive holds no readable STL.
        /// </summary>
        public GeometryImportResponse ImportGeometry(string projectId, GeometryImportRequest geometryImportRequest)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "ImportGeometry");
                ProjectRecord project = Store.Project(projectId, "ImportGeometry");
                if (geometryImportRequest?.Location == null)
                {
                    throw Store.Fail(400, "ImportGeometry", "invalid-input", "The import names no storage");
                }
                byte[] bytes = Store.Upload(geometryImportRequest.Location.StorageId, "ImportGeometry");
                List<FaceRecord> faces = bytes == null ? null : Store.ReadArchive(bytes);
                Guid importId = Guid.NewGuid();
                Guid? geometryId = null;
                if (faces != null)
                {
                    geometryId = Guid.NewGuid();
                    project.Geometries.Add(new GeometryRecord { Geometry = new Geometry(geometryImportRequest.Name, geometryId), Faces = faces });
                }
                // The import is FINISHED or FAILED as soon as it is created; with the SDK the
                // service runs imports asynchronously, and callers poll GetGeometryImport until
                // the status is final.
                var response = new GeometryImportResponse(importId, faces == null ? Status.FAILED : Status.FINISHED, geometryId);
                project.Imports[importId] = response;
                return response;
            }
        }

        public GeometryImportResponse GetGeometryImport(string projectId, Guid? geometryImportId)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetGeometryImport");
                ProjectRecord project = Store.Project(projectId, "GetGeometryImport");
                if (!geometryImportId.HasValue || !project.Imports.TryGetValue(geometryImportId.Value, out GeometryImportResponse response))
                {
                    throw Store.Fail(404, "GetGeometryImport", "not-found", "Geometry import " + geometryImportId + " was not found");
                }
                return response;
            }
        }
    }

    /// <summary>Imported geometries and their face entities.</summary>
    public class GeometriesApi
    {
        readonly Configuration configuration;

        public GeometriesApi(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public Geometries GetGeometries(string projectId, int? limit, int? page)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetGeometries");
                ProjectRecord project = Store.Project(projectId, "GetGeometries");
                return new Geometries(new CollectionMeta(project.Geometries.Count), Store.Page(project.Geometries.Select(g => g.Geometry), limit, page, "GetGeometries"));
            }
        }

        public Geometry GetGeometry(string projectId, Guid? geometryId)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetGeometry");
                return Store.Geometry(Store.Project(projectId, "GetGeometry"), geometryId, "GetGeometry").Geometry;
            }
        }

        /// <summary>Takes the name of the given geometry.</summary>
        public void UpdateGeometry(string projectId, Guid? geometryId, Geometry geometry)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "UpdateGeometry");
                GeometryRecord record = Store.Geometry(Store.Project(projectId, "UpdateGeometry"), geometryId, "UpdateGeometry");
                record.Geometry = new Geometry(geometry?.Name ?? record.Geometry.Name, record.Geometry.GeometryId);
            }
        }

        /// <summary>
        /// The geometry's entities of class "face" (or any class if null), only those of the given
        /// bodies if any are named; one face per STL solid, bodies named after the STL files.
        /// </summary>
        public GeometryMappings GetGeometryMappings(string projectId, Guid? geometryId, int? limit, int? page, string _class, List<string> bodies)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetGeometryMappings");
                GeometryRecord geometry = Store.Geometry(Store.Project(projectId, "GetGeometryMappings"), geometryId, "GetGeometryMappings");
                IEnumerable<FaceRecord> faces = _class == null || _class == "face" ? geometry.Faces : new List<FaceRecord>();
                if (bodies != null && bodies.Count > 0)
                {
                    faces = faces.Where(f => bodies.Contains(f.Body));
                }
                return new GeometryMappings(Store.Page(faces.Select(f => new GeometryMapping(f.Name)), limit, page, "GetGeometryMappings"));
            }
        }
    }

    /// <summary>Imports of uploaded CSV tables.</summary>
    public class TableImportsApi
    {
        readonly Configuration configuration;

        public TableImportsApi(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public TableImportResponse ImportTable(string projectId, TableImportRequest tableImportRequest)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "ImportTable");
                ProjectRecord project = Store.Project(projectId, "ImportTable");
                byte[] bytes = Store.Upload(tableImportRequest?.Location?.StorageId, "ImportTable");
                TableRecord table = bytes == null ? null : Store.ReadTable(bytes);
                if (table == null)
                {
                    throw Store.Fail(400, "ImportTable", "invalid-table", "The upload is not a CSV table with a header and numeric rows");
                }
                Guid id = Guid.NewGuid();
                project.Tables[id] = table;
                return new TableImportResponse(id);
            }
        }
    }

    /// <summary>Simulations, their geometry primitives, checks and estimates.</summary>
    public class SimulationsApi
    {
        readonly Configuration configuration;

        public SimulationsApi(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public Simulations GetSimulations(string projectId, int? limit, int? page)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetSimulations");
                ProjectRecord project = Store.Project(projectId, "GetSimulations");
                return new Simulations(new CollectionMeta(project.Simulations.Count), Store.Page(project.Simulations.Select(s => new Simulation(s.Spec.Name, s.Id)), limit, page, "GetSimulations"));
            }
        }

        public GeometryPrimitiveResponse CreateGeometryPrimitive(string projectId, GeometryPrimitive geometryPrimitive)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "CreateGeometryPrimitive");
                ProjectRecord project = Store.Project(projectId, "CreateGeometryPrimitive");
                if (geometryPrimitive == null)
                {
                    throw Store.Fail(400, "CreateGeometryPrimitive", "invalid-input", "No geometry primitive given");
                }
                Guid id = Guid.NewGuid();
                project.Primitives[id] = geometryPrimitive;
                return new GeometryPrimitiveResponse(id);
            }
        }

        public Simulation CreateSimulation(string projectId, SimulationSpec simulationSpec)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "CreateSimulation");
                ProjectRecord project = Store.Project(projectId, "CreateSimulation");
                Require(simulationSpec, "CreateSimulation");
                var record = new SimulationRecord { Id = Guid.NewGuid(), Spec = simulationSpec };
                project.Simulations.Add(record);
                return new Simulation(simulationSpec.Name, record.Id);
            }
        }

        /// <summary>The simulation's spec; the schema version asked for must be the spec's.</summary>
        public SimulationSpec GetSimulation(string projectId, Guid? simulationId, string simulationSpecSchemaVersion)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetSimulation");
                SimulationSpec spec = Store.Simulation(Store.Project(projectId, "GetSimulation"), simulationId, "GetSimulation").Spec;
                if (simulationSpecSchemaVersion != null && spec.Version != null && simulationSpecSchemaVersion != spec.Version)
                {
                    throw Store.Fail(400, "GetSimulation", "unsupported-version", "The spec is held in schema version " + spec.Version);
                }
                return spec;
            }
        }

        public void UpdateSimulation(string projectId, Guid? simulationId, SimulationSpec simulationSpec)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "UpdateSimulation");
                SimulationRecord record = Store.Simulation(Store.Project(projectId, "UpdateSimulation"), simulationId, "UpdateSimulation");
                Require(simulationSpec, "UpdateSimulation");
                record.Spec = simulationSpec;
            }
        }

        /// <summary>Errors and warnings of the setup (unknown geometry, faces, tables, primitives).</summary>
        public CheckResponse CheckSimulationSetup(string projectId, Guid? simulationId)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "CheckSimulationSetup");
                ProjectRecord project = Store.Project(projectId, "CheckSimulationSetup");
                return new CheckResponse(Store.Check(project, Store.Simulation(project, simulationId, "CheckSimulationSetup").Spec));
            }
        }

        /// <summary>Run time and compute resource computed from the spec; 422 if it cannot be sized.</summary>
        public Estimation EstimateSimulationSetup(string projectId, Guid? simulationId)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "EstimateSimulationSetup");
                ProjectRecord project = Store.Project(projectId, "EstimateSimulationSetup");
                Estimation estimation = Store.Estimate(project, Store.Simulation(project, simulationId, "EstimateSimulationSetup").Spec);
                if (estimation == null)
                {
                    throw Store.Fail(422, "EstimateSimulationSetup", "estimation-unavailable", "The spec gives no flow domain and inflow to size an estimate");
                }
                return estimation;
            }
        }

        static void Require(SimulationSpec spec, string method)
        {
            if (spec == null || string.IsNullOrEmpty(spec.Name))
            {
                throw Store.Fail(400, method, "invalid-input", "A simulation spec with a name is required");
            }
        }
    }

    /// <summary>Runs of a simulation and their results.</summary>
    public class SimulationRunsApi
    {
        readonly Configuration configuration;

        public SimulationRunsApi(Configuration configuration)
        {
            this.configuration = configuration;
        }

        public SimulationRuns GetSimulationRuns(string projectId, Guid? simulationId, int? limit, int? page)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetSimulationRuns");
                ProjectRecord project = Store.Project(projectId, "GetSimulationRuns");
                SimulationRecord simulation = Store.Simulation(project, simulationId, "GetSimulationRuns");
                simulation.Runs.ForEach(r => Store.Advance(project, r));
                return new SimulationRuns(new CollectionMeta(simulation.Runs.Count), Store.Page(simulation.Runs.Select(Model), limit, page, "GetSimulationRuns"));
            }
        }

        public SimulationRun CreateSimulationRun(string projectId, Guid? simulationId, SimulationRun simulationRun)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "CreateSimulationRun");
                SimulationRecord simulation = Store.Simulation(Store.Project(projectId, "CreateSimulationRun"), simulationId, "CreateSimulationRun");
                var run = new RunRecord { Id = Guid.NewGuid(), Name = simulationRun?.Name ?? "Run " + (simulation.Runs.Count + 1) };
                simulation.Runs.Add(run);
                return Model(run);
            }
        }

        /// <summary>The run; a started run is FINISHED (or FAILED) when first read, its results computed then.</summary>
        public SimulationRun GetSimulationRun(string projectId, Guid? simulationId, Guid? runId)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetSimulationRun");
                ProjectRecord project = Store.Project(projectId, "GetSimulationRun");
                RunRecord run = Store.Run(Store.Simulation(project, simulationId, "GetSimulationRun"), runId, "GetSimulationRun");
                // A started run becomes FINISHED or FAILED here on its first read, with its
                // results computed then; on the service a run proceeds asynchronously over time
                // and is polled until it ends.
                Store.Advance(project, run);
                return Model(run);
            }
        }

        /// <summary>Takes the name of the given run.</summary>
        public void UpdateSimulationRun(string projectId, Guid? simulationId, Guid? runId, SimulationRun simulationRun)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "UpdateSimulationRun");
                RunRecord run = Store.Run(Store.Simulation(Store.Project(projectId, "UpdateSimulationRun"), simulationId, "UpdateSimulationRun"), runId, "UpdateSimulationRun");
                run.Name = simulationRun?.Name ?? run.Name;
            }
        }

        /// <summary>Starts a READY run on the simulation's current spec.</summary>
        public void StartSimulationRun(string projectId, Guid? simulationId, Guid? runId)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "StartSimulationRun");
                SimulationRecord simulation = Store.Simulation(Store.Project(projectId, "StartSimulationRun"), simulationId, "StartSimulationRun");
                RunRecord run = Store.Run(simulation, runId, "StartSimulationRun");
                if (run.Started)
                {
                    throw Store.Fail(400, "StartSimulationRun", "invalid-state", "The run has already been started");
                }
                run.Started = true;
                run.Spec = simulation.Spec;
            }
        }

        /// <summary>The spec the run was started with (the simulation's current spec before that).</summary>
        public SimulationSpec GetSimulationRunSpec(string projectId, Guid? simulationId, Guid? runId, string simulationSpecSchemaVersion)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetSimulationRunSpec");
                SimulationRecord simulation = Store.Simulation(Store.Project(projectId, "GetSimulationRunSpec"), simulationId, "GetSimulationRunSpec");
                SimulationSpec spec = Store.Run(simulation, runId, "GetSimulationRunSpec").Spec ?? simulation.Spec;
                if (simulationSpecSchemaVersion != null && spec.Version != null && simulationSpecSchemaVersion != spec.Version)
                {
                    throw Store.Fail(400, "GetSimulationRunSpec", "unsupported-version", "The spec is held in schema version " + spec.Version);
                }
                return spec;
            }
        }

        /// <summary>
        /// The results of a finished run (none before), filtered by the given type, category,
        /// quantity, name and direction; each Download.Url is served under this BasePath.
        /// </summary>
        public SimulationRunResults GetSimulationRunResults(string projectId, Guid? simulationId, Guid? runId, int? limit, int? page,
            string type = null, string category = null, string quantity = null, string name = null, decimal? direction = null)
        {
            lock (Store.Gate)
            {
                Store.Authorize(configuration, "GetSimulationRunResults");
                ProjectRecord project = Store.Project(projectId, "GetSimulationRunResults");
                RunRecord run = Store.Run(Store.Simulation(project, simulationId, "GetSimulationRunResults"), runId, "GetSimulationRunResults");
                Store.Advance(project, run);
                List<ResultRecord> matching = run.Results.Where(r => (type == null || r.Type == type) && (category == null || r.Category == category)
                    && (string.IsNullOrEmpty(quantity) || r.Quantity == quantity) && (name == null || r.Name == name) && (direction == null || r.Direction == direction)).ToList();
                string root = configuration.BasePath.TrimEnd('/') + "/results/";
                return new SimulationRunResults(new CollectionMeta(matching.Count), Store.Page(matching.Select(r => Item(r, root + r.Id, run.FinishedAt)), limit, page, "GetSimulationRunResults"));
            }
        }

        static SimulationRun Model(RunRecord run)
        {
            // Progress is only 0 before a start and 1 after it here, while the service reports the
            // run's progress as it goes.
            return new SimulationRun(run.Name, run.Id, run.Status, run.Status == Status.READY ? 0m : 1m);
        }

        static OneOfSimulationRunResult Item(ResultRecord r, string url, DateTimeOffset? modifiedAt)
        {
            var download = new DownloadInfo(url);
            switch (r.Type)
            {
                case "PLOT":
                    return new SimulationRunResultPlot(r.Type, r.Name, r.Id, r.Category, r.Quantity, r.Direction, modifiedAt, download);
                case "TABLE":
                    return new SimulationRunResultTable(r.Type, r.Name, r.Id, r.Category, r.Direction, modifiedAt, download);
                case "CONVERGENCE_PLOT":
                    return new SimulationRunResultConvergencePlot(r.Type, r.Id, r.Category, r.Direction, modifiedAt, download);
                default:
                    return new SimulationRunResultSolution(r.Type, r.Id, r.Category, r.Direction, modifiedAt, download);
            }
        }
    }
}
