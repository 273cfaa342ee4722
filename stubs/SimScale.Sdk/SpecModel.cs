// Stand-in for the SimScale SDK's request and simulation-spec models (imports, geometry primitives,
// the incompressible LBM and wind comfort analyses and their parts), written from the plug-in's
// callers; the API classes hold a plain in-memory stand-in for SimScale's service.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace SimScale.Sdk.Model
{
    /// <summary>An analysis a spec runs: IncompressiblePacefish or WindComfort.</summary>
    public interface Analysis { }

    /// <summary>A shape CreateGeometryPrimitive takes: boxes and half spaces.</summary>
    public interface GeometryPrimitive { }

    /// <summary>A boundary condition of one side of the flow domain.</summary>
    public interface OneOfFlowDomainBoundary { }

    /// <summary>The velocity condition of a wall.</summary>
    public interface OneOfWallBCVelocity { }

    /// <summary>The function behind a dimensional function: constant or table.</summary>
    public interface OneOfDimensionalFunctionValue { }

    /// <summary>How a comfort surface's height is measured.</summary>
    public interface OneOfPedestrianComfortSurfaceGround { }

    public interface OneOfProbePointsResultControlWriteControl { }
    public interface OneOfForcesMomentsResultControlWriteControl { }
    public interface OneOfTransientResultControlWriteControl { }
    public interface OneOfStatisticalAveragingResultControlV2SamplingInterval { }
    public interface OneOfFluidResultControlsForcesMoments { }
    public interface OneOfFluidResultControlsFieldCalculations { }
    public interface OneOfNoSlipVBCNoSlipWallRoughnessType { }
    public interface OneOfPacefishAutomeshNewFineness { }
    public interface OneOfWindComfortMeshWindComfortFineness { }
    public interface OneOfAdvancedModellingPorousObjects { }
    public interface OneOfPorousTreeTreeType { }
    public interface OneOfIncompressibleMaterialViscosityModel { }

    /// <summary>A simulation setup: name, schema version, geometry and analysis.</summary>
    public class SimulationSpec
    {
        public string Name { get; }
        public string Version { get; }
        public Guid? GeometryId { get; }
        public Analysis Model { get; }

        /// <summary>
        /// Unlike the SDK's generated model, which keeps each constructor argument as a settable
        /// property, this stub drops meshId, so no mesh id ever reaches ToJson, and every property
        /// here is get-only, so a spec cannot be changed after it is built.
        /// </summary>
        public SimulationSpec(string name, string version, Guid? geometryId, Guid? meshId, Analysis model)
        {
            Name = name;
            Version = version;
            GeometryId = geometryId;
            Model = model;
        }

        /// <summary>The spec as indented JSON with camel-case names, nulls left out.</summary>
        public string ToJson()
        {
            // JSON names here come from the camel-case resolver, not from the SDK's DataMember
            // names. The enums in this stub carry no EnumMember values, so StringEnumConverter
            // writes each member name exactly as spelled, and null properties are left out
            // entirely.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = { new StringEnumConverter() }
            });
        }
    }

    // ---------------------------------------------------------------- imports

    /// <summary>Request to import an uploaded archive of STL files.</summary>
    public class GeometryImportRequest
    {
        /// <summary>File formats of an import.</summary>
        public enum FormatEnum
        {
            STL
        }

        public string Name { get; }
        public GeometryImportRequestLocation Location { get; }
        public FormatEnum Format { get; }
        public GeometryUnit InputUnit { get; }

        /// <summary>
        /// The options argument is dropped here, while the SDK's request keeps it as a property.
        /// Split, sew, repair and LBM-preparation flags therefore never appear in this stub's
        /// request.
        /// </summary>
        public GeometryImportRequest(string name, GeometryImportRequestLocation location, FormatEnum format, GeometryUnit inputUnit, GeometryImportRequestOptions options)
        {
            Name = name;
            Location = location;
            Format = format;
            InputUnit = inputUnit;
        }
    }

    /// <summary>The storage that holds the archive to import.</summary>
    public class GeometryImportRequestLocation
    {
        public string StorageId { get; }

        public GeometryImportRequestLocation(string storageId)
        {
            StorageId = storageId;
        }
    }

    /// <summary>Import options (the stand-in imports the triangles as they are).</summary>
    public class GeometryImportRequestOptions
    {
        /// <summary>
        /// All four flags are ignored, and the class has no properties, so an instance carries no
        /// settings. The SDK's model keeps each flag it is given.
        /// </summary>
        public GeometryImportRequestOptions(bool splitFacets, bool sewFaces, bool repair, bool prepareForLbm)
        {
        }
    }

    /// <summary>Request to import an uploaded CSV as a table.</summary>
    public class TableImportRequest
    {
        public TableImportRequestLocation Location { get; }

        public TableImportRequest(TableImportRequestLocation location)
        {
            Location = location;
        }
    }

    /// <summary>The storage that holds the CSV to import.</summary>
    public class TableImportRequestLocation
    {
        public string StorageId { get; }

        public TableImportRequestLocation(string storageId)
        {
            StorageId = storageId;
        }
    }

    // ---------------------------------------------------------------- vectors and quantities

    public class DecimalVector
    {
        public decimal X { get; }
        public decimal Y { get; }
        public decimal Z { get; }

        public DecimalVector(decimal x, decimal y, decimal z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public class DecimalVector2d
    {
        public decimal X { get; }
        public decimal Y { get; }

        public DecimalVector2d(decimal x, decimal y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>Length in metres.</summary>
    public class DimensionalLength
    {
        public decimal Value { get; }

        public DimensionalLength(decimal value)
        {
            Value = value;
        }
    }

    /// <summary>Time in seconds.</summary>
    public class DimensionalTime
    {
        public decimal Value { get; }

        public DimensionalTime(decimal value)
        {
            Value = value;
        }
    }

    /// <summary>Kinematic viscosity in m²/s.</summary>
    public class DimensionalKinematicViscosity
    {
        public decimal Value { get; }

        public DimensionalKinematicViscosity(decimal value)
        {
            Value = value;
        }
    }

    /// <summary>Density in kg/m³.</summary>
    public class DimensionalDensity
    {
        public decimal Value { get; }

        public DimensionalDensity(decimal value)
        {
            Value = value;
        }
    }

    /// <summary>Molar mass in kg/kmol.</summary>
    public class DimensionalMolarMass
    {
        public decimal Value { get; }

        public DimensionalMolarMass(decimal value)
        {
            Value = value;
        }
    }

    public class DimensionalTemperature
    {
        public enum UnitEnum
        {
            K
        }

        public decimal Value { get; }
        public UnitEnum Unit { get; }

        public DimensionalTemperature(decimal value, UnitEnum unit)
        {
            Value = value;
            Unit = unit;
        }
    }

    public class DimensionalAngle
    {
        public enum UnitEnum
        {
            DEGREE
        }

        public decimal Value { get; }
        public UnitEnum Unit { get; }

        public DimensionalAngle(decimal value, UnitEnum unit)
        {
            Value = value;
            Unit = unit;
        }
    }

    /// <summary>A point or size in metres.</summary>
    public class DimensionalVectorLength
    {
        public DecimalVector Value { get; }

        public DimensionalVectorLength(DecimalVector value)
        {
            Value = value;
        }
    }

    /// <summary>Rotation angles about X, Y and Z in degrees.</summary>
    public class DimensionalVectorAngle
    {
        public DecimalVector Value { get; }

        public DimensionalVectorAngle(DecimalVector value)
        {
            Value = value;
        }
    }

    public class DimensionalVector2dLength
    {
        public enum UnitEnum
        {
            M
        }

        public DecimalVector2d Value { get; }
        public UnitEnum Unit { get; }

        public DimensionalVector2dLength(DecimalVector2d value, UnitEnum unit)
        {
            Value = value;
            Unit = unit;
        }
    }

    /// <summary>A speed given by a constant or a table.</summary>
    public class DimensionalFunctionSpeed
    {
        public OneOfDimensionalFunctionValue Value { get; }

        public DimensionalFunctionSpeed(OneOfDimensionalFunctionValue value)
        {
            Value = value;
        }
    }

    /// <summary>A dimensionless value given by a constant or a table.</summary>
    public class DimensionalFunctionDimensionless
    {
        public OneOfDimensionalFunctionValue Value { get; }

        public DimensionalFunctionDimensionless(OneOfDimensionalFunctionValue value)
        {
            Value = value;
        }
    }

    public class ConstantFunction : OneOfDimensionalFunctionValue
    {
        public string Type { get; }
        public decimal Value { get; }

        public ConstantFunction(string type, decimal value)
        {
            Type = type;
            Value = value;
        }
    }

    /// <summary>
    /// A value read from an imported table: column ResultIndex[0] as a function of the column named
    /// by IndependentVariables[0].Reference (1-based columns).
    /// </summary>
    public class TableDefinedFunction : OneOfDimensionalFunctionValue
    {
        /// <summary>What happens outside the table's range.</summary>
        public enum OutOfBoundsEnum
        {
            FORCEPLATEAU
        }

        public string Type { get; }
        public string Label { get; }
        public Guid? TableId { get; }
        public List<int?> ResultIndex { get; }
        public List<TableFunctionParameter> IndependentVariables { get; }
        public string Separator { get; }
        public OutOfBoundsEnum? OutOfBounds { get; }

        public TableDefinedFunction(string type, string label, Guid? tableId, List<int?> resultIndex, List<TableFunctionParameter> independentVariables, string separator,
            OutOfBoundsEnum? outOfBounds)
        {
            Type = type;
            Label = label;
            TableId = tableId;
            ResultIndex = resultIndex;
            IndependentVariables = independentVariables;
            Separator = separator;
            OutOfBounds = outOfBounds;
        }
    }

    public class TableFunctionParameter
    {
        public int? Reference { get; }
        public string Parameter { get; }
        public string Unit { get; }

        public TableFunctionParameter(int? reference, string parameter, string unit)
        {
            Reference = reference;
            Parameter = parameter;
            Unit = unit;
        }
    }

    /// <summary>Named geometry entities (faces) a setting applies to.</summary>
    public class TopologicalReference
    {
        public List<string> Entities { get; }

        public TopologicalReference(List<string> entities)
        {
            Entities = entities;
        }
    }

    // ---------------------------------------------------------------- geometry primitives

    /// <summary>The flow domain: a box turned about Z by Angles.Z degrees around Center.</summary>
    public class RotatableCartesianBox : GeometryPrimitive
    {
        public string Type { get; }
        public string Name { get; }
        public DimensionalVectorLength Min { get; }
        public DimensionalVectorLength Max { get; }
        public DimensionalVectorLength Center { get; }
        public DimensionalVectorAngle Angles { get; }

        public RotatableCartesianBox(string type, string name, DimensionalVectorLength min, DimensionalVectorLength max, DimensionalVectorLength center, DimensionalVectorAngle angles)
        {
            Type = type;
            Name = name;
            Min = min;
            Max = max;
            Center = center;
            Angles = angles;
        }
    }

    /// <summary>An axis-aligned box in the geometry's or the flow domain's frame.</summary>
    public class LocalCartesianBox : GeometryPrimitive
    {
        public enum OrientationReferenceEnum
        {
            GEOMETRY,
            FLOWDOMAIN
        }

        public string Type { get; }
        public string Name { get; }
        public OrientationReferenceEnum OrientationReference { get; }
        public DimensionalVectorLength Min { get; }
        public DimensionalVectorLength Max { get; }

        public LocalCartesianBox(string type, string name, OrientationReferenceEnum orientationReference, DimensionalVectorLength min, DimensionalVectorLength max)
        {
            Type = type;
            Name = name;
            OrientationReference = orientationReference;
            Min = min;
            Max = max;
        }
    }

    /// <summary>A cutting plane: a point and a normal in the flow domain's frame.</summary>
    public class LocalHalfSpace : GeometryPrimitive
    {
        public enum OrientationReferenceEnum
        {
            FLOWDOMAIN
        }

        public string Type { get; }
        public string Name { get; }
        public OrientationReferenceEnum OrientationReference { get; }
        public DimensionalVectorLength Normal { get; }
        public DimensionalVectorLength Point { get; }

        public LocalHalfSpace(string type, string name, OrientationReferenceEnum orientationReference, DimensionalVectorLength normal, DimensionalVectorLength point)
        {
            Type = type;
            Name = name;
            OrientationReference = orientationReference;
            Normal = normal;
            Point = point;
        }
    }

    // ---------------------------------------------------------------- incompressible LBM analysis

    /// <summary>Incompressible LBM flow in the box BoundingBoxUuid.</summary>
    public class IncompressiblePacefish : Analysis
    {
        public enum TurbulenceModelEnum
        {
            KEPSILONORIGINAL
        }

        public string Type { get; }
        public Guid? BoundingBoxUuid { get; }
        public TurbulenceModelEnum? TurbulenceModel { get; }
        public IncompressibleMaterial Material { get; }
        public FlowDomainBoundaries FlowDomainBoundaries { get; }
        public FluidSimulationControl SimulationControl { get; }
        public AdvancedModelling AdvancedModelling { get; }
        public FluidResultControls ResultControl { get; }
        public PacefishAutomesh MeshSettings { get; }

        public IncompressiblePacefish(string type, Guid? boundingBoxUuid, TurbulenceModelEnum? turbulenceModel, IncompressibleMaterial material, FlowDomainBoundaries flowDomainBoundaries,
            FluidSimulationControl simulationControl, AdvancedModelling advancedModelling, FluidResultControls resultControl, PacefishAutomesh meshSettings)
        {
            Type = type;
            BoundingBoxUuid = boundingBoxUuid;
            TurbulenceModel = turbulenceModel;
            Material = material;
            FlowDomainBoundaries = flowDomainBoundaries;
            SimulationControl = simulationControl;
            AdvancedModelling = advancedModelling;
            ResultControl = resultControl;
            MeshSettings = meshSettings;
        }
    }

    public class IncompressibleMaterial
    {
        public string Type { get; }
        public string Name { get; }
        public OneOfIncompressibleMaterialViscosityModel ViscosityModel { get; }
        public DimensionalDensity Density { get; }
        public DimensionalTemperature Temperature { get; }
        public DimensionalMolarMass MolarMass { get; }

        public IncompressibleMaterial(string type, string name, OneOfIncompressibleMaterialViscosityModel viscosityModel, DimensionalDensity density,
            DimensionalTemperature temperature, DimensionalMolarMass molarMass)
        {
            Type = type;
            Name = name;
            ViscosityModel = viscosityModel;
            Density = density;
            Temperature = temperature;
            MolarMass = molarMass;
        }
    }

    public class NewtonianViscosityModel : OneOfIncompressibleMaterialViscosityModel
    {
        public string Type { get; }
        public DimensionalKinematicViscosity KinematicViscosity { get; }

        public NewtonianViscosityModel(string type, DimensionalKinematicViscosity kinematicViscosity)
        {
            Type = type;
            KinematicViscosity = kinematicViscosity;
        }
    }

    /// <summary>The six sides of the flow domain; the flow enters at XMin and leaves at XMax.</summary>
    public class FlowDomainBoundaries
    {
        public OneOfFlowDomainBoundary XMin { get; }
        public OneOfFlowDomainBoundary XMax { get; }
        public OneOfFlowDomainBoundary YMin { get; }
        public OneOfFlowDomainBoundary YMax { get; }
        public OneOfFlowDomainBoundary ZMin { get; }
        public OneOfFlowDomainBoundary ZMax { get; }

        public FlowDomainBoundaries(OneOfFlowDomainBoundary xMin, OneOfFlowDomainBoundary xMax, OneOfFlowDomainBoundary yMin, OneOfFlowDomainBoundary yMax,
            OneOfFlowDomainBoundary zMin, OneOfFlowDomainBoundary zMax)
        {
            XMin = xMin;
            XMax = xMax;
            YMin = yMin;
            YMax = yMax;
            ZMin = zMin;
            ZMax = zMax;
        }
    }

    public class VelocityInletBC : OneOfFlowDomainBoundary
    {
        public string Type { get; }
        public string Name { get; }
        public FixedMagnitudeVBC Velocity { get; }
        public TurbulenceIntensityTIBC TurbulenceIntensity { get; }
        public AutomaticOmegaDissipation DissipationType { get; }

        public VelocityInletBC(string type, string name, FixedMagnitudeVBC velocity, TurbulenceIntensityTIBC turbulenceIntensity, AutomaticOmegaDissipation dissipationType)
        {
            Type = type;
            Name = name;
            Velocity = velocity;
            TurbulenceIntensity = turbulenceIntensity;
            DissipationType = dissipationType;
        }
    }

    public class PressureOutletBC : OneOfFlowDomainBoundary
    {
        public string Type { get; }
        public string Name { get; }

        public PressureOutletBC(string type, string name)
        {
            Type = type;
            Name = name;
        }
    }

    public class WallBC : OneOfFlowDomainBoundary
    {
        public string Type { get; }
        public string Name { get; }
        public OneOfWallBCVelocity Velocity { get; }

        public WallBC(string type, string name, OneOfWallBCVelocity velocity)
        {
            Type = type;
            Name = name;
            Velocity = velocity;
        }
    }

    public class SlipVBC : OneOfWallBCVelocity
    {
        public string Type { get; }

        public SlipVBC(string type)
        {
            Type = type;
        }
    }

    /// <summary>A no-slip wall; only its roughness is used.</summary>
    public class NoSlipVBC : OneOfWallBCVelocity
    {
        public string Type { get; }
        public OneOfNoSlipVBCNoSlipWallRoughnessType NoSlipWallRoughnessType { get; }

        /// <summary>
        /// relativeMotion, wallModel and surfaceFinish are ignored here, whereas the SDK's model
        /// keeps them as properties. Only the type and the roughness reach ToJson.
        /// </summary>
        public NoSlipVBC(string type, object relativeMotion, object wallModel, object surfaceFinish, OneOfNoSlipVBCNoSlipWallRoughnessType noSlipWallRoughnessType)
        {
            Type = type;
            NoSlipWallRoughnessType = noSlipWallRoughnessType;
        }
    }

    /// <summary>Wall roughness as an aerodynamic roughness length z0.</summary>
    public class NoSlipWallAerodynamicRoughness : OneOfNoSlipVBCNoSlipWallRoughnessType
    {
        public string Type { get; }
        public DimensionalLength SurfaceRoughness { get; }

        public NoSlipWallAerodynamicRoughness(string type, DimensionalLength surfaceRoughness)
        {
            Type = type;
            SurfaceRoughness = surfaceRoughness;
        }
    }

    public class FixedMagnitudeVBC
    {
        public string Type { get; }
        public DimensionalFunctionSpeed Value { get; }

        public FixedMagnitudeVBC(string type, DimensionalFunctionSpeed value)
        {
            Type = type;
            Value = value;
        }
    }

    public class TurbulenceIntensityTIBC
    {
        public string Type { get; }
        public DimensionalFunctionDimensionless Value { get; }

        public TurbulenceIntensityTIBC(string type, DimensionalFunctionDimensionless value)
        {
            Type = type;
            Value = value;
        }
    }

    public class AutomaticOmegaDissipation
    {
        public string Type { get; }

        public AutomaticOmegaDissipation(string type)
        {
            Type = type;
        }
    }

    /// <summary>
    /// Time control: EndTime is the simulated time (a few flow-throughs of the domain), MaxRunTime
    /// the limit on the run's wall-clock time. The middle settings are left to the service.
    /// </summary>
    public class FluidSimulationControl
    {
        public DimensionalTime EndTime { get; }
        public DimensionalTime MaxRunTime { get; }

        /// <summary>
        /// Only endTime and maxRunTime are stored. The other eight arguments, from deltaT through
        /// maxIterations, are dropped, so ToJson can never write them; the SDK's model keeps each
        /// one.
        /// </summary>
        public FluidSimulationControl(DimensionalTime endTime, object deltaT, object writeControl, object numProcessors, object startTime, object courantNumber,
            object decomposition, object monitorFrequency, object maxIterations, DimensionalTime maxRunTime)
        {
            EndTime = endTime;
            MaxRunTime = maxRunTime;
        }
    }

    public class AdvancedModelling
    {
        public List<OneOfAdvancedModellingPorousObjects> PorousObjects { get; }

        public AdvancedModelling(List<OneOfAdvancedModellingPorousObjects> porousObjects)
        {
            PorousObjects = porousObjects;
        }
    }

    public class PorousTree : OneOfAdvancedModellingPorousObjects
    {
        public string Type { get; }
        public string Name { get; }
        public OneOfPorousTreeTreeType TreeType { get; }
        public TopologicalReference TopologicalReference { get; }
        public List<Guid?> GeometryPrimitiveUuids { get; }

        public PorousTree(string type, string name, OneOfPorousTreeTreeType treeType, TopologicalReference topologicalReference, List<Guid?> geometryPrimitiveUuids)
        {
            Type = type;
            Name = name;
            TreeType = treeType;
            TopologicalReference = topologicalReference;
            GeometryPrimitiveUuids = geometryPrimitiveUuids;
        }
    }

    /// <summary>A tree species with its height; the six species share this shape.</summary>
    public abstract class TreeSpecies : OneOfPorousTreeTreeType
    {
        public string Type { get; }
        public DimensionalLength Height { get; }

        protected TreeSpecies(string type, DimensionalLength height)
        {
            Type = type;
            Height = height;
        }
    }

    public class PlaneTree : TreeSpecies
    {
        public PlaneTree(string type, DimensionalLength height) : base(type, height)
        {
        }
    }

    public class Oak : TreeSpecies
    {
        public Oak(string type, DimensionalLength height) : base(type, height)
        {
        }
    }

    public class Sycamore : TreeSpecies
    {
        public Sycamore(string type, DimensionalLength height) : base(type, height)
        {
        }
    }

    public class SilverBirch : TreeSpecies
    {
        public SilverBirch(string type, DimensionalLength height) : base(type, height)
        {
        }
    }

    public class Chestnut : TreeSpecies
    {
        public Chestnut(string type, DimensionalLength height) : base(type, height)
        {
        }
    }

    public class CustomTree : OneOfPorousTreeTreeType
    {
        public string Type { get; }
        public decimal LeafAreaDensity { get; }
        public DimensionalLength Height { get; }
        public decimal DragCoefficient { get; }

        public CustomTree(string type, decimal leafAreaDensity, DimensionalLength height, decimal dragCoefficient)
        {
            Type = type;
            LeafAreaDensity = leafAreaDensity;
            Height = height;
            DragCoefficient = dragCoefficient;
        }
    }

    /// <summary>Automatic LBM mesh: fineness and the refinement region(s).</summary>
    public class PacefishAutomesh
    {
        public string Type { get; }
        public OneOfPacefishAutomeshNewFineness NewFineness { get; }
        public AutomaticReferenceLength ReferenceLengthComputation { get; }
        public Region Refinement { get; }

        /// <summary>
        /// primaryTopology, minimumCellSize and the refinements list are ignored here, while the
        /// SDK's model keeps them. Only the single refinement Region survives, so at most one
        /// refinement reaches ToJson.
        /// </summary>
        public PacefishAutomesh(string type, OneOfPacefishAutomeshNewFineness newFineness, object primaryTopology, object minimumCellSize, AutomaticReferenceLength referenceLengthComputation,
            object refinements, Region refinement)
        {
            Type = type;
            NewFineness = newFineness;
            ReferenceLengthComputation = referenceLengthComputation;
            Refinement = refinement;
        }
    }

    /// <summary>A mesh fineness; the four levels share this shape.</summary>
    public abstract class PacefishFineness : OneOfPacefishAutomeshNewFineness, OneOfWindComfortMeshWindComfortFineness
    {
        public string Type { get; }

        protected PacefishFineness(string type)
        {
            Type = type;
        }
    }

    public class PacefishFinenessVeryCoarse : PacefishFineness
    {
        public PacefishFinenessVeryCoarse(string type) : base(type)
        {
        }
    }

    public class PacefishFinenessCoarse : PacefishFineness
    {
        public PacefishFinenessCoarse(string type) : base(type)
        {
        }
    }

    public class PacefishFinenessModerate : PacefishFineness
    {
        public PacefishFinenessModerate(string type) : base(type)
        {
        }
    }

    public class PacefishFinenessFine : PacefishFineness
    {
        public PacefishFinenessFine(string type) : base(type)
        {
        }
    }

    public class AutomaticReferenceLength
    {
        public string Type { get; }

        public AutomaticReferenceLength(string type)
        {
            Type = type;
        }
    }

    /// <summary>The geometry primitives (boxes) a mesh refinement covers.</summary>
    public class Region
    {
        public string Type { get; }
        public List<Guid?> GeometryPrimitiveUuids { get; }

        public Region(string type, List<Guid?> geometryPrimitiveUuids)
        {
            Type = type;
            GeometryPrimitiveUuids = geometryPrimitiveUuids;
        }
    }

    // ---------------------------------------------------------------- result controls

    /// <summary>A write or sampling resolution; the three levels share this shape.</summary>
    public abstract class WriteResolution : OneOfProbePointsResultControlWriteControl, OneOfForcesMomentsResultControlWriteControl,
        OneOfTransientResultControlWriteControl, OneOfStatisticalAveragingResultControlV2SamplingInterval
    {
        public string Type { get; }

        protected WriteResolution(string type)
        {
            Type = type;
        }
    }

    public class CoarseResolution : WriteResolution
    {
        public CoarseResolution(string type) : base(type)
        {
        }
    }

    public class ModerateResolution : WriteResolution
    {
        public ModerateResolution(string type) : base(type)
        {
        }
    }

    public class HighResolution : WriteResolution
    {
        public HighResolution(string type) : base(type)
        {
        }
    }

    /// <summary>Which results a fluid analysis writes.</summary>
    public class FluidResultControls
    {
        public List<OneOfFluidResultControlsForcesMoments> ForcesMoments { get; }
        public List<ProbePointsResultControl> ProbePoints { get; }
        public List<OneOfFluidResultControlsFieldCalculations> FieldCalculations { get; }
        public TransientResultControl TransientResult { get; }
        public StatisticalAveragingResultControlV2 StatisticalAveragingResultV2 { get; }
        public SnapshotResultControl SnapshotResult { get; }

        /// <summary>
        /// surfaceData, forceCoefficients and areaIntegrals are dropped here, whereas the SDK's
        /// model keeps them. Those three result kinds are therefore never written by ToJson.
        /// </summary>
        public FluidResultControls(object surfaceData, List<OneOfFluidResultControlsForcesMoments> forcesMoments, object forceCoefficients, object areaIntegrals,
            List<ProbePointsResultControl> probePoints, List<OneOfFluidResultControlsFieldCalculations> fieldCalculations, TransientResultControl transientResult,
            StatisticalAveragingResultControlV2 statisticalAveragingResultV2, SnapshotResultControl snapshotResult)
        {
            ForcesMoments = forcesMoments;
            ProbePoints = probePoints;
            FieldCalculations = fieldCalculations;
            TransientResult = transientResult;
            StatisticalAveragingResultV2 = statisticalAveragingResultV2;
            SnapshotResult = snapshotResult;
        }
    }

    /// <summary>Velocities at the points of an imported table (columns label, X, Y, Z).</summary>
    public class ProbePointsResultControl
    {
        public string Type { get; }
        public string Name { get; }
        public OneOfProbePointsResultControlWriteControl WriteControl { get; }
        public decimal FractionFromEnd { get; }
        public bool ExportStatistics { get; }
        public TableDefinedProbeLocations ProbeLocations { get; }

        /// <summary>
        /// spatialReference is ignored here, while the SDK's model keeps it as a property.
        /// </summary>
        public ProbePointsResultControl(string type, string name, OneOfProbePointsResultControlWriteControl writeControl, decimal fractionFromEnd, bool exportStatistics,
            object spatialReference, TableDefinedProbeLocations probeLocations)
        {
            Type = type;
            Name = name;
            WriteControl = writeControl;
            FractionFromEnd = fractionFromEnd;
            ExportStatistics = exportStatistics;
            ProbeLocations = probeLocations;
        }
    }

    public class TableDefinedProbeLocations
    {
        public string Type { get; }
        public Guid? TableId { get; }

        public TableDefinedProbeLocations(string type, Guid? tableId)
        {
            Type = type;
            TableId = tableId;
        }
    }

    /// <summary>Forces and moments on the referenced faces, moments about CenterOfRotation.</summary>
    public class ForcesMomentsResultControl : OneOfFluidResultControlsForcesMoments
    {
        public string Type { get; }
        public string Name { get; }
        public DimensionalVectorLength CenterOfRotation { get; }
        public OneOfForcesMomentsResultControlWriteControl WriteControl { get; }
        public decimal FractionFromEnd { get; }
        public bool ExportStatistics { get; }
        public bool GroupAssignments { get; }
        public TopologicalReference TopologicalReference { get; }

        public ForcesMomentsResultControl(string type, string name, DimensionalVectorLength centerOfRotation, OneOfForcesMomentsResultControlWriteControl writeControl,
            decimal fractionFromEnd, bool exportStatistics, bool groupAssignments, TopologicalReference topologicalReference)
        {
            Type = type;
            Name = name;
            CenterOfRotation = centerOfRotation;
            WriteControl = writeControl;
            FractionFromEnd = fractionFromEnd;
            ExportStatistics = exportStatistics;
            GroupAssignments = groupAssignments;
            TopologicalReference = topologicalReference;
        }
    }

    /// <summary>The instantaneous field at the end of the run (TRANSIENT_SOLUTION).</summary>
    public class TransientResultControl
    {
        public string Type { get; }
        public OneOfTransientResultControlWriteControl WriteControl { get; }
        public decimal FractionFromEnd { get; }
        public bool ExportFluid { get; }
        public bool ExportSurface { get; }
        public TopologicalReference TopologicalReference { get; }
        public List<Guid?> GeometryPrimitiveUuids { get; }

        public TransientResultControl(string type, OneOfTransientResultControlWriteControl writeControl, decimal fractionFromEnd, bool exportFluid, bool exportSurface,
            TopologicalReference topologicalReference, List<Guid?> geometryPrimitiveUuids)
        {
            Type = type;
            WriteControl = writeControl;
            FractionFromEnd = fractionFromEnd;
            ExportFluid = exportFluid;
            ExportSurface = exportSurface;
            TopologicalReference = topologicalReference;
            GeometryPrimitiveUuids = geometryPrimitiveUuids;
        }
    }

    /// <summary>The time-averaged field (AVERAGED_SOLUTION).</summary>
    public class StatisticalAveragingResultControlV2
    {
        public string Type { get; }
        public decimal FractionFromEnd { get; }
        public OneOfStatisticalAveragingResultControlV2SamplingInterval SamplingInterval { get; }
        public bool ExportFluid { get; }
        public bool ExportSurface { get; }
        public TopologicalReference TopologicalReference { get; }
        public List<Guid?> GeometryPrimitiveUuids { get; }

        public StatisticalAveragingResultControlV2(string type, decimal fractionFromEnd, OneOfStatisticalAveragingResultControlV2SamplingInterval samplingInterval, bool exportFluid,
            bool exportSurface, TopologicalReference topologicalReference, List<Guid?> geometryPrimitiveUuids)
        {
            Type = type;
            FractionFromEnd = fractionFromEnd;
            SamplingInterval = samplingInterval;
            ExportFluid = exportFluid;
            ExportSurface = exportSurface;
            TopologicalReference = topologicalReference;
            GeometryPrimitiveUuids = geometryPrimitiveUuids;
        }
    }

    /// <summary>A snapshot of the final field (SNAPSHOT_SOLUTION).</summary>
    public class SnapshotResultControl
    {
        public string Type { get; }
        public bool ExportFluid { get; }
        public bool ExportSurface { get; }
        public TopologicalReference TopologicalReference { get; }
        public List<Guid?> GeometryPrimitiveUuids { get; }

        public SnapshotResultControl(string type, bool exportFluid, bool exportSurface, TopologicalReference topologicalReference, List<Guid?> geometryPrimitiveUuids)
        {
            Type = type;
            ExportFluid = exportFluid;
            ExportSurface = exportSurface;
            TopologicalReference = topologicalReference;
            GeometryPrimitiveUuids = geometryPrimitiveUuids;
        }
    }

    // ---------------------------------------------------------------- wind comfort analysis

    /// <summary>Pedestrian wind comfort over a region of interest for every wind rose direction.</summary>
    public class WindComfort : Analysis
    {
        public string Type { get; }
        public RegionOfInterest RegionOfInterest { get; }
        public WindConditions WindConditions { get; }
        public List<PedestrianComfortSurface> PedestrianComfortMap { get; }
        public WindComfortSimulationControl SimulationControl { get; }
        public AdvancedModelling AdvancedModelling { get; }
        public FluidResultControls AdditionalResultExport { get; }
        public WindComfortMesh MeshSettings { get; }

        public WindComfort(string type, RegionOfInterest regionOfInterest, WindConditions windConditions, List<PedestrianComfortSurface> pedestrianComfortMap,
            WindComfortSimulationControl simulationControl, AdvancedModelling advancedModelling, FluidResultControls additionalResultExport, WindComfortMesh meshSettings)
        {
            Type = type;
            RegionOfInterest = regionOfInterest;
            WindConditions = windConditions;
            PedestrianComfortMap = pedestrianComfortMap;
            SimulationControl = simulationControl;
            AdvancedModelling = advancedModelling;
            AdditionalResultExport = additionalResultExport;
            MeshSettings = meshSettings;
        }
    }

    /// <summary>A disc of DiscRadius around CenterPoint at GroundHeight, with the tunnel around it.</summary>
    public class RegionOfInterest
    {
        public DimensionalLength DiscRadius { get; }
        public DimensionalVector2dLength CenterPoint { get; }
        public DimensionalLength GroundHeight { get; }
        public DimensionalAngle NorthAngle { get; }
        public AdvancedROISettings AdvancedSettings { get; }

        public RegionOfInterest(DimensionalLength discRadius, DimensionalVector2dLength centerPoint, DimensionalLength groundHeight, DimensionalAngle northAngle, AdvancedROISettings advancedSettings)
        {
            DiscRadius = discRadius;
            CenterPoint = centerPoint;
            GroundHeight = groundHeight;
            NorthAngle = northAngle;
            AdvancedSettings = advancedSettings;
        }
    }

    public class AdvancedROISettings
    {
        public WindTunnelSizeCustom WindTunnelSize { get; }

        public AdvancedROISettings(WindTunnelSizeCustom windTunnelSize)
        {
            WindTunnelSize = windTunnelSize;
        }
    }

    /// <summary>The virtual wind tunnel: height, half-width, inflow and outflow lengths.</summary>
    public class WindTunnelSizeCustom
    {
        public string Type { get; }
        public DimensionalLength Height { get; }
        public DimensionalLength Width { get; }
        public DimensionalLength InflowLength { get; }
        public DimensionalLength OutflowLength { get; }

        public WindTunnelSizeCustom(string type, DimensionalLength height, DimensionalLength width, DimensionalLength inflowLength, DimensionalLength outflowLength)
        {
            Type = type;
            Height = height;
            Width = width;
            InflowLength = inflowLength;
            OutflowLength = outflowLength;
        }
    }

    public class WindConditions
    {
        public GeographicalLocation GeographicalLocation { get; }
        public WindRose WindRose { get; }

        public WindConditions(GeographicalLocation geographicalLocation, WindRose windRose)
        {
            GeographicalLocation = geographicalLocation;
            WindRose = windRose;
        }
    }

    public class GeographicalLocation
    {
        public DimensionalAngle Latitude { get; }
        public DimensionalAngle Longitude { get; }

        public GeographicalLocation(DimensionalAngle latitude, DimensionalAngle longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
    }

    /// <summary>
    /// Wind statistics: NumDirections sectors clockwise from north, speed buckets with one frequency
    /// per sector, and the terrain category upstream of each sector.
    /// </summary>
    public class WindRose
    {
        public enum ExposureCategoriesEnum
        {
            EC1,
            EC2,
            EC3,
            EC4,
            EC5,
            EC6
        }

        public enum WindEngineeringStandardEnum
        {
            EU,
            NEN8100,
            LONDON,
            ASNZS
        }

        public enum WindDataSourceEnum
        {
            USERUPLOAD
        }

        public int NumDirections { get; }
        public List<WindRoseVelocityBucket> VelocityBuckets { get; }
        public string VelocityUnit { get; }
        public List<ExposureCategoriesEnum> ExposureCategories { get; }
        public WindEngineeringStandardEnum WindEngineeringStandard { get; }
        public WindDataSourceEnum WindDataSource { get; }
        public bool AddSurfaceRoughness { get; }

        public WindRose(int numDirections, List<WindRoseVelocityBucket> velocityBuckets, string velocityUnit, List<ExposureCategoriesEnum> exposureCategories,
            WindEngineeringStandardEnum windEngineeringStandard, WindDataSourceEnum windDataSource, bool addSurfaceRoughness)
        {
            NumDirections = numDirections;
            VelocityBuckets = velocityBuckets;
            VelocityUnit = velocityUnit;
            ExposureCategories = exposureCategories;
            WindEngineeringStandard = windEngineeringStandard;
            WindDataSource = windDataSource;
            AddSurfaceRoughness = addSurfaceRoughness;
        }
    }

    /// <summary>Speeds from From to To, with the frequency of each direction sector.</summary>
    public class WindRoseVelocityBucket
    {
        public decimal? From { get; }
        public decimal? To { get; }
        public List<decimal?> Fractions { get; }

        public WindRoseVelocityBucket(decimal? from, decimal? to, List<decimal?> fractions)
        {
            From = from;
            To = to;
            Fractions = fractions;
        }
    }

    /// <summary>A surface Height above the ground where comfort is evaluated.</summary>
    public class PedestrianComfortSurface
    {
        public string Name { get; }
        public DimensionalLength Height { get; }
        public OneOfPedestrianComfortSurfaceGround Ground { get; }

        public PedestrianComfortSurface(string name, DimensionalLength height, OneOfPedestrianComfortSurfaceGround ground)
        {
            Name = name;
            Height = height;
            Ground = ground;
        }
    }

    /// <summary>Height measured from the referenced ground faces.</summary>
    public class GroundRelative : OneOfPedestrianComfortSurfaceGround
    {
        public string Type { get; }
        public TopologicalReference TopologicalReference { get; }

        public GroundRelative(string type, TopologicalReference topologicalReference)
        {
            Type = type;
            TopologicalReference = topologicalReference;
        }
    }

    /// <summary>Height measured from the region of interest's ground height.</summary>
    public class GroundAbsolute : OneOfPedestrianComfortSurfaceGround
    {
        public string Type { get; }

        public GroundAbsolute(string type)
        {
            Type = type;
        }
    }

    /// <summary>Wall-clock limit and the number of flow passes through the tunnel per direction.</summary>
    public class WindComfortSimulationControl
    {
        public DimensionalTime MaxRunTime { get; }
        public decimal NumberOfFluidPasses { get; }

        public WindComfortSimulationControl(DimensionalTime maxRunTime, decimal numberOfFluidPasses)
        {
            MaxRunTime = maxRunTime;
            NumberOfFluidPasses = numberOfFluidPasses;
        }
    }

    public class WindComfortMesh
    {
        public OneOfWindComfortMeshWindComfortFineness WindComfortFineness { get; }

        public WindComfortMesh(OneOfWindComfortMeshWindComfortFineness windComfortFineness)
        {
            WindComfortFineness = windComfortFineness;
        }
    }
}
