// Stand-in for the SimScale SDK's response models (projects, geometries, storage, imports, checks,
// estimates, runs and their results), written from the plug-in's callers; the API classes hold a
// plain in-memory stand-in for SimScale's service.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SimScale.Sdk.Model
{
    /// <summary>State of an import or a run.</summary>
    public enum Status
    {
        READY,
        FINISHED,
        CANCELED,
        FAILED
    }

    /// <summary>Severity of a setup check entry.</summary>
    public enum LogSeverity
    {
        WARNING,
        ERROR
    }

    /// <summary>Length unit of an imported geometry.</summary>
    public enum GeometryUnit
    {
        M
    }

    /// <summary>Paging information of a list.</summary>
    public class CollectionMeta
    {
        /// <summary>Number of items in the whole list, not only this page.</summary>
        public int? Total { get; }

        public CollectionMeta(int? total)
        {
            Total = total;
        }
    }

    /// <summary>A project; the service fills id, creation time, measurement system and tags.</summary>
    public class Project
    {
        public string ProjectId { get; }
        public DateTimeOffset? CreatedAt { get; }
        public string Name { get; }
        public string Description { get; }
        public string MeasurementSystem { get; }
        public List<string> Tags { get; }

        public Project(string projectId, DateTimeOffset? createdAt, string name, string description, string measurementSystem = null, List<string> tags = null)
        {
            ProjectId = projectId;
            CreatedAt = createdAt;
            Name = name;
            Description = description;
            MeasurementSystem = measurementSystem;
            Tags = tags;
        }
    }

    /// <summary>One page of projects.</summary>
    public class Projects
    {
        public CollectionMeta Meta { get; }
        public List<Project> Embedded { get; }

        public Projects(CollectionMeta meta, List<Project> embedded)
        {
            Meta = meta;
            Embedded = embedded;
        }
    }

    /// <summary>An imported geometry.</summary>
    public class Geometry
    {
        public string Name { get; }
        public Guid? GeometryId { get; }

        public Geometry(string name, Guid? geometryId)
        {
            Name = name;
            GeometryId = geometryId;
        }
    }

    /// <summary>One page of geometries.</summary>
    public class Geometries
    {
        public CollectionMeta Meta { get; }
        public List<Geometry> Embedded { get; }

        public Geometries(CollectionMeta meta, List<Geometry> embedded)
        {
            Meta = meta;
            Embedded = embedded;
        }
    }

    /// <summary>A named entity of a geometry (a face).</summary>
    public class GeometryMapping
    {
        public string Name { get; }

        public GeometryMapping(string name)
        {
            Name = name;
        }
    }

    /// <summary>One page of geometry entities.</summary>
    public class GeometryMappings
    {
        public List<GeometryMapping> Embedded { get; }

        public GeometryMappings(List<GeometryMapping> embedded)
        {
            Embedded = embedded;
        }
    }

    /// <summary>State of a geometry import; GeometryId is set once it is FINISHED.</summary>
    public class GeometryImportResponse
    {
        public Guid? GeometryImportId { get; }
        public Status Status { get; }
        public Guid? GeometryId { get; }

        public GeometryImportResponse(Guid? geometryImportId, Status status, Guid? geometryId)
        {
            GeometryImportId = geometryImportId;
            Status = status;
            GeometryId = geometryId;
        }
    }

    /// <summary>An upload slot: its id and the URL that takes the bytes by PUT.</summary>
    public class Storage
    {
        public string StorageId { get; }
        public string Url { get; }

        public Storage(string storageId, string url)
        {
            StorageId = storageId;
            Url = url;
        }
    }

    /// <summary>An imported table.</summary>
    public class TableImportResponse
    {
        public Guid? TableId { get; }

        public TableImportResponse(Guid? tableId)
        {
            TableId = tableId;
        }
    }

    /// <summary>A created geometry primitive (box, half space).</summary>
    public class GeometryPrimitiveResponse
    {
        public Guid? GeometryPrimitiveId { get; }

        public GeometryPrimitiveResponse(Guid? geometryPrimitiveId)
        {
            GeometryPrimitiveId = geometryPrimitiveId;
        }
    }

    /// <summary>A simulation of a project.</summary>
    public class Simulation
    {
        public string Name { get; }
        public Guid? SimulationId { get; }

        public Simulation(string name, Guid? simulationId)
        {
            Name = name;
            SimulationId = simulationId;
        }
    }

    /// <summary>One page of simulations.</summary>
    public class Simulations
    {
        public CollectionMeta Meta { get; }
        public List<Simulation> Embedded { get; }

        public Simulations(CollectionMeta meta, List<Simulation> embedded)
        {
            Meta = meta;
            Embedded = embedded;
        }
    }

    /// <summary>One finding of a setup check.</summary>
    public class LogEntry
    {
        public LogSeverity? Severity { get; }
        public string Message { get; }

        public LogEntry(LogSeverity? severity, string message)
        {
            Severity = severity;
            Message = message;
        }

        public override string ToString()
        {
            return Severity + ": " + Message;
        }
    }

    /// <summary>Result of a setup check.</summary>
    public class CheckResponse
    {
        public List<LogEntry> Entries { get; }

        public CheckResponse(List<LogEntry> entries)
        {
            Entries = entries;
        }
    }

    /// <summary>Estimated run time as ISO-8601 durations.</summary>
    public class EstimationDuration
    {
        public string Value { get; }
        public string IntervalMin { get; }
        public string IntervalMax { get; }

        public EstimationDuration(string value, string intervalMin, string intervalMax)
        {
            Value = value;
            IntervalMin = intervalMin;
            IntervalMax = intervalMax;
        }
    }

    /// <summary>Estimated compute resource in core hours.</summary>
    public class EstimationComputeResource
    {
        public decimal? Value { get; }
        public decimal? IntervalMin { get; }
        public decimal? IntervalMax { get; }

        public EstimationComputeResource(decimal? value, decimal? intervalMin, decimal? intervalMax)
        {
            Value = value;
            IntervalMin = intervalMin;
            IntervalMax = intervalMax;
        }
    }

    /// <summary>Estimate of a simulation setup.</summary>
    public class Estimation
    {
        public EstimationDuration Duration { get; }
        public EstimationComputeResource ComputeResource { get; }

        public Estimation(EstimationDuration duration, EstimationComputeResource computeResource)
        {
            Duration = duration;
            ComputeResource = computeResource;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "duration {0} ({1} - {2}), compute resource {3} ({4} - {5}) core hours",
                Duration.Value, Duration.IntervalMin, Duration.IntervalMax, ComputeResource.Value, ComputeResource.IntervalMin, ComputeResource.IntervalMax);
        }
    }

    /// <summary>A run of a simulation.</summary>
    public class SimulationRun
    {
        public string Name { get; }
        public Guid? RunId { get; }
        public Status? Status { get; }
        /// <summary>Fraction done, 0 to 1.</summary>
        public decimal? Progress { get; }

        public SimulationRun(string name, Guid? runId = null, Status? status = null, decimal? progress = null)
        {
            Name = name;
            RunId = runId;
            Status = status;
            Progress = progress;
        }
    }

    /// <summary>One page of runs.</summary>
    public class SimulationRuns
    {
        public CollectionMeta Meta { get; }
        public List<SimulationRun> Embedded { get; }

        public SimulationRuns(CollectionMeta meta, List<SimulationRun> embedded)
        {
            Meta = meta;
            Embedded = embedded;
        }
    }

    /// <summary>Where a result's bytes are fetched (GET with the API-key header).</summary>
    public class DownloadInfo
    {
        public string Url { get; }

        public DownloadInfo(string url)
        {
            Url = url;
        }
    }

    /// <summary>Any result item of a run: PLOT, CONVERGENCE_PLOT, SOLUTION_FIELD or TABLE.</summary>
    public interface OneOfSimulationRunResult
    {
        string Type { get; }
    }

    /// <summary>A CSV time series (probe points, forces and moments).</summary>
    public class SimulationRunResultPlot : OneOfSimulationRunResult
    {
        public string Type { get; }
        public string Name { get; }
        public Guid? ResultId { get; }
        public string Category { get; }
        public string Quantity { get; }
        public decimal? Direction { get; }
        public DateTimeOffset? ModifiedAt { get; }
        public DownloadInfo Download { get; }

        public SimulationRunResultPlot(string type, string name, Guid? resultId, string category, string quantity, decimal? direction, DateTimeOffset? modifiedAt, DownloadInfo download)
        {
            Type = type;
            Name = name;
            ResultId = resultId;
            Category = category;
            Quantity = quantity;
            Direction = direction;
            ModifiedAt = modifiedAt;
            Download = download;
        }
    }

    /// <summary>A CSV convergence history.</summary>
    public class SimulationRunResultConvergencePlot : OneOfSimulationRunResult
    {
        public string Type { get; }
        public Guid? ResultId { get; }
        public string Category { get; }
        public decimal? Direction { get; }
        public DateTimeOffset? ModifiedAt { get; }
        public DownloadInfo Download { get; }

        public SimulationRunResultConvergencePlot(string type, Guid? resultId, string category, decimal? direction, DateTimeOffset? modifiedAt, DownloadInfo download)
        {
            Type = type;
            ResultId = resultId;
            Category = category;
            Direction = direction;
            ModifiedAt = modifiedAt;
            Download = download;
        }
    }

    /// <summary>A solution field: a ZIP with a VTK multiblock file and its pieces.</summary>
    public class SimulationRunResultSolution : OneOfSimulationRunResult
    {
        public string Type { get; }
        public Guid? ResultId { get; }
        public string Category { get; }
        public decimal? Direction { get; }
        public DateTimeOffset? ModifiedAt { get; }
        public DownloadInfo Download { get; }

        public SimulationRunResultSolution(string type, Guid? resultId, string category, decimal? direction, DateTimeOffset? modifiedAt, DownloadInfo download)
        {
            Type = type;
            ResultId = resultId;
            Category = category;
            Direction = direction;
            ModifiedAt = modifiedAt;
            Download = download;
        }
    }

    /// <summary>A CSV table (probe point statistics).</summary>
    public class SimulationRunResultTable : OneOfSimulationRunResult
    {
        public string Type { get; }
        public string Name { get; }
        public Guid? ResultId { get; }
        public string Category { get; }
        public decimal? Direction { get; }
        public DateTimeOffset? ModifiedAt { get; }
        public DownloadInfo Download { get; }

        public SimulationRunResultTable(string type, string name, Guid? resultId, string category, decimal? direction, DateTimeOffset? modifiedAt, DownloadInfo download)
        {
            Type = type;
            Name = name;
            ResultId = resultId;
            Category = category;
            Direction = direction;
            ModifiedAt = modifiedAt;
            Download = download;
        }
    }

    /// <summary>One page of run results.</summary>
    public class SimulationRunResults
    {
        public CollectionMeta Meta { get; }
        public List<OneOfSimulationRunResult> Embedded { get; }

        public SimulationRunResults(CollectionMeta meta, List<OneOfSimulationRunResult> embedded)
        {
            Meta = meta;
            Embedded = embedded;
        }
    }
}
