/*
 * Holds the settings of a wind CFD case and turns them into a compiled case that can be exported,
 * or estimated and then run. Bound properties carry the user's choices: layers, scenarios,
 * quality, season, directions, terrain and result options. The build methods are meant to run in
 * order. CollectGeometryVegetation fetches geometry, vegetation and scenario geometry through the
 * pipeline. GenerateABLDomain builds the domain from that geometry. CollectPostProcessors and
 * GenerateCaseCompiled both need a valid domain, and LaunchEstimateCase stores the simulation
 * specs and IDs that RunCase later reads. Each step reads the private fields the step before it
 * wrote, so skipping a step leaves empty lists or an unset domain behind.
 */
using CORE.CFD.Kernel;
using CORE.CFD.Simscale;
using static CORE.CFD.Kernel.Utilities;
using CORE.Library.Geometries;
using CORE.MVVM.Template.ViewModels;
using SimScale.Sdk.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using System.Windows.Media.Media3D;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Every setter first compares the old and new value and returns without notifying when they
    /// are equal. Strings compare ordinally and collections compare by reference. So assigning a
    /// new list with the same contents still raises a change, while editing the current list in
    /// place raises none.
    /// </summary>
    public class CFDMainCaseViewModel : BaseViewModel
    {
        #region Variables

        /// <summary>
        /// Main geometry layers. CollectGeometryAttributes reads every entry outside the Vegetation
        /// group, whether or not it is selected, while CollectGeometry passes on only the names
        /// with IsSelected. This collection is not created by the constructor, so it has to be
        /// assigned before CollectGeometryVegetation runs.
        /// </summary>
        private ObservableCollection<SelectableLayer> selectedLayers;
        /// <summary>
        /// Vegetation layers. This may stay null: CollectVegetationAttributes then returns an empty
        /// list, and CollectVegetation, which only iterates when attributes exist, never touches
        /// it.
        /// </summary>
        private ObservableCollection<SelectableVegetationLayer> selectedLayersVegetation;
        private ObservableCollection<SelectableLayer> allLayers;
        private ObservableCollection<SelectableVegetationLayer> allVegetationLayers;
        private ObservableCollection<CFDQualityResolution> qualities;
        private ObservableCollection<ModelType> exiProp;
        private ObservableCollection<SeasonType> seasons;
        private ObservableCollection<SimulationType> simTypes;
        /// <summary>
        /// Direction entries, each with an angle, a selection flag and its own terrain condition.
        /// SetDomainABLSettings reads them, and so does SetBoundaryConditions when directional
        /// terrain is on. The constructor does not fill this collection.
        /// </summary>
        private ObservableCollection<SelectableDirection> directions;
        /// <summary>
        /// The direction counts offered to the user. The selected count is attached to every
        /// WindDirection built in SetDomainABLSettings.
        /// </summary>
        private ObservableCollection<Int32> nrDirections;
        private ObservableCollection<TerrainCondition> terrainConditions;
        private ObservableCollection<SelectableLayer> comfortLayers;
        private ObservableCollection<WindEngineeringStandard> windEngineeringStandards;
        private ObservableCollection<SelectableLayer> forcesMomentsLayers;
        private ObservableCollection<SelectableLayer> surfaceResultLayers;
        private ObservableCollection<SelectLayerTileViewModel> defaultLayers;
        private ObservableCollection<SelectLayerVegetationTileViewModel> defaultVegetationLayers;
        private ObservableCollection<SelectLayerTileViewModel> additionalScenarios;
        private CFDQualityResolution selectedQuality;
        private ModelType selectedExiProp;
        private SeasonType selectedSeason;
        private SimulationType selectedSimType;
        /// <summary>
        /// Derived from the selected simulation type by SetDirectionControl. It is true only for
        /// StructuralLoading.
        /// </summary>
        private bool showDirectionControl;
        private int selectedNrDirections;
        private bool directionalTerrainConditions;
        private TerrainCondition selectedTerrainCondition;
        private WindEngineeringStandard selectedWindEngineeringStandard;
        private bool surfaceResultsTransient;
        private bool planeResultsTransient;
        private bool planeAcrossWind;
        private bool planeHorizontal;
        /// <summary>
        /// A single origin that CollectPostProcessing gives to the forces-and-moments
        /// post-processor of each selected layer.
        /// </summary>
        private Vertex forcesMomentsOrigin;
        /// <summary>
        /// The only route to input geometry, vegetation, roof comfort surfaces and every
        /// visualisation call in this class.
        /// </summary>
        private ICFDContextPipeline _pipeline;

        private string unitSystem;
        private string message;
        /// <summary>
        /// Heights of horizontal cutting planes, starting as a single 1.5. They are used only while
        /// HorizontalPlaneResults is true.
        /// </summary>
        private List<Double> planeHorizontalHeights;
        private double regionOfInterest;
        private double relativeHeight;
        private bool surfaceResultsAveraged;
        private bool planeResultsAveraged;
        private bool planeAlongWind;
        /// <summary>
        /// Maps a scenario name to its layers. Both CollectScenarioAttributes and
        /// CollectScenarioGeometry walk it, keyed by the same names.
        /// </summary>
        private Dictionary<String, ObservableCollection<SelectableLayer>> selectedScenarios;

        private List<String> probeLocations;
        private List<Vertex> planesOrigin;
        /// <summary>
        /// When not empty, these buckets replace the WindSpeedBuckets in the compiled case's domain
        /// settings. An empty dictionary leaves the domain's own value in place.
        /// </summary>
        private Dictionary<Tuple<double, double>, List<double>> windspeedBuckets;

        // saved for rerunning parts of launch
        private Dictionary<String, SimulationSpec> simulationSpecs;

        /// <summary>
        /// projectId, simulationIDs and maxRuntimes are written together, and only when
        /// LaunchEstimateCase succeeds. RunCase then passes them on unchanged.
        /// </summary>
        private String projectId;
        private Dictionary<String, Guid?> simulationIDs;
        /// <summary>
        /// Run identifiers, written only after RunCase succeeds.
        /// </summary>
        private Dictionary<string, Guid?> runIDs;
        /// <summary>
        /// Per simulation key, a pair of a number and an array. LaunchEstimateCase reads the array
        /// positions 0 to 5 as runtime, minimum runtime, maximum runtime, cost, minimum cost and
        /// maximum cost, and ignores the first item of the pair.
        /// </summary>
        private Dictionary<string, (double, double[])> maxRuntimes;
        /// <summary>
        /// These six figures are set only by a successful LaunchEstimateCase. Otherwise they keep
        /// their last values, or zero if no estimate has succeeded.
        /// </summary>
        private double estimateRuntime;
        private double estimateMinRuntime;
        private double estimateMaxRuntime;
        private double estimateRunCost;
        private double estimateMinRunCost;
        private double estimateMaxRunCost;
        /// <summary>
        /// Reset to false at the start of every LaunchEstimateCase, so a failed relaunch clears an
        /// earlier success.
        /// </summary>
        private bool launchSuccess;

        /// <summary>
        /// Working sets that CollectGeometryVegetation rebuilds in full on each call. geometryList
        /// also decides whether GenerateABLDomain, CollectPostProcessors and GenerateCaseCompiled
        /// do any work.
        /// </summary>
        private List<CFD.Kernel.GeometryAttributes> geometryAttributes;

        private List<CFD.Kernel.Geometry> geometryList;
        private List<CFD.Kernel.VegetationAttributes> vegetationAttributes;
        private List<CFD.Kernel.Vegetation> vegetationList;

        /// <summary>
        /// Scenario attributes and scenario geometry share the same scenario-name keys as
        /// selectedScenarios.
        /// </summary>
        private Dictionary<String, List<CFD.Kernel.GeometryAttributes>> scenarioAttributes;
        private Dictionary<String, List<CFD.Kernel.Geometry>> scenarioGeometryLists;
        /// <summary>
        /// Settings built from quality, season, directions, region of interest and relative height
        /// each time GenerateABLDomain runs.
        /// </summary>
        private DomainABLSettings domainABLSettings;

        /// <summary>
        /// Null until GenerateABLDomain has built it. GenerateCaseCompiled and
        /// CollectPostProcessors read IsValid on it once geometry exists.
        /// </summary>
        private DomainABL domainABL;
        private List<RefinementGeometry> refinementGeometries;

        private List<BoundaryCondition> boundaryConditions;

        /// <summary>
        /// Replaced only when CollectPostProcessors finds geometry and a valid domain. Otherwise
        /// the previous list, or the empty one from the constructor, is kept and passed on.
        /// </summary>
        private List<PostProcessingGeometry> postProcessing;
        /// <summary>
        /// Created by GenerateCaseCompiled only when the domain is valid. A later failed attempt
        /// leaves the earlier case in place.
        /// </summary>
        private CaseCompiled caseCompiled;
        /// <summary>
        /// logs goes to the launch and run calls. centralLogs also goes there, after the
        /// constructor has given it the default log path.
        /// </summary>
        private Log logs;
        private Log centralLogs;

        public Log Logs => logs;
        public Log CentralLogs => centralLogs;

        private string projectName;
        private string projectNr;
        private string description;
        private string location;

        public string ProjectName
        {
            get => projectName;
            set
            {
                if (string.Equals(projectName, value, StringComparison.Ordinal))
                {
                    return;
                }

                projectName = value;
                RaisePropertyChanged(nameof(ProjectName));
            }
        }
        public string ProjectNr
        {
            get => projectNr;
            set
            {
                if (string.Equals(projectNr, value, StringComparison.Ordinal))
                {
                    return;
                }

                projectNr = value;
                RaisePropertyChanged(nameof(ProjectNr));
            }
        }
        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }
        public string Location
        {
            get => location;
            set
            {
                if (string.Equals(location, value, StringComparison.Ordinal))
                {
                    return;
                }

                location = value;
                RaisePropertyChanged(nameof(Location));
            }
        }

        /// <summary>
        /// Set twice in the constructor, first to a placeholder and then to the current user and
        /// domain. It cannot change after construction.
        /// </summary>
        public string User { get; }

        public CaseCompiled CaseCompiled => caseCompiled;

        private Dictionary<Guid, string> layers;

        /// <summary>
        /// Layer names by ID. SetLayers assigns through this setter, so every change raises a
        /// notification.
        /// </summary>
        public Dictionary<Guid, string> Layers
        {
            get => layers;
            set
            {
                if (System.Object.Equals(layers, value))
                {
                    return;
                }

                layers = value;
                RaisePropertyChanged(nameof(Layers));
            }
        }


        public string UnitSystem
        {
            get => unitSystem;
            set
            {
                if (string.Equals(unitSystem, value, StringComparison.Ordinal))
                {
                    return;
                }

                unitSystem = value;
                RaisePropertyChanged(nameof(UnitSystem));
            }
        }

        private List<string> windDataPaths;

        public List<string> WindDataPaths
        {
            get => windDataPaths;
            set
            {
                if (System.Object.Equals(windDataPaths, value))
                {
                    return;
                }

                windDataPaths = value;
                RaisePropertyChanged(nameof(WindDataPaths));
            }
        }

        /// <summary>
        /// Backed by the message field. The constructor writes that field directly through
        /// SetDefaultLogPath, which bypasses this setter and raises no notification.
        /// </summary>
        public string WarningMessage
        {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                {
                    return;
                }

                message = value;
                RaisePropertyChanged(nameof(WarningMessage));
            }
        }

        public ObservableCollection<SelectableLayer> SelectedLayers
        {
            get => selectedLayers;
            set
            {
                if (Equals(selectedLayers, value))
                {
                    return;
                }

                selectedLayers = value;
                RaisePropertyChanged(nameof(SelectedLayers));
            }
        }

        public ObservableCollection<SelectableVegetationLayer> SelectedLayersVegetation
        {
            get => selectedLayersVegetation;
            set
            {
                if (Equals(selectedLayersVegetation, value))
                {
                    return;
                }

                selectedLayersVegetation = value;
                RaisePropertyChanged(nameof(SelectedLayersVegetation));
            }
        }

        public Dictionary<String, ObservableCollection<SelectableLayer>> SelectedScenarios
        {
            get => selectedScenarios;
            set
            {
                if (Equals(selectedScenarios, value))
                {
                    return;
                }

                selectedScenarios = value;
                RaisePropertyChanged(nameof(SelectedScenarios));
            }
        }

        public ObservableCollection<SelectableLayer> AllLayers
        {
            get => allLayers;
            set
            {
                if (Equals(allLayers, value))
                {
                    return;
                }

                allLayers = value;
                RaisePropertyChanged(nameof(AllLayers));
            }
        }

        public ObservableCollection<SelectableVegetationLayer> AllVegetationLayers
        {
            get => allVegetationLayers;
            set
            {
                if (Equals(allVegetationLayers, value))
                {
                    return;
                }

                allVegetationLayers = value;
                RaisePropertyChanged(nameof(AllVegetationLayers));
            }
        }

        public ObservableCollection<SelectLayerTileViewModel> DefaultLayers
        {
            get => defaultLayers;
            set
            {
                if (Equals(defaultLayers, value))
                {
                    return;
                }

                defaultLayers = value;
                RaisePropertyChanged(nameof(DefaultLayers));
            }
        }

        public ObservableCollection<SelectLayerVegetationTileViewModel> DefaultVegetationLayers
        {
            get => defaultVegetationLayers;
            set
            {
                if (Equals(defaultVegetationLayers, value))
                {
                    return;
                }

                defaultVegetationLayers = value;
                RaisePropertyChanged(nameof(DefaultVegetationLayers));
            }
        }

        public ObservableCollection<SelectLayerTileViewModel> AdditionalScenarios
        {
            get => additionalScenarios;
            set
            {
                if (Equals(additionalScenarios, value))
                {
                    return;
                }

                additionalScenarios = value;
                RaisePropertyChanged(nameof(AdditionalScenarios));
            }
        }

        public ObservableCollection<SelectableLayer> ComfortLayers
        {
            get => comfortLayers;
            set
            {
                if (Equals(comfortLayers, value))
                {
                    return;
                }

                comfortLayers = value;
                RaisePropertyChanged(nameof(ComfortLayers));
            }
        }

        /// <summary>
        /// Defaults to 300 and goes unchanged into DomainABLSettings.RegionOfInterest.
        /// </summary>
        public double RegionOfInterest
        {
            get => regionOfInterest;
            set
            {
                if (this.regionOfInterest == value)
                {
                    return;
                }
                regionOfInterest = value;
                RaisePropertyChanged(nameof(RegionOfInterest));
            }
        }

        /// <summary>
        /// Defaults to 1.5. It sets DomainABLSettings.RelativeHeight and also the cutting height
        /// and normal length of every comfort post-processor.
        /// </summary>
        public double RelativeHeight
        {
            get => relativeHeight;
            set
            {
                if (this.relativeHeight == value)
                {
                    return;
                }
                relativeHeight = value;
                RaisePropertyChanged(nameof(RelativeHeight));
            }
        }

        public ObservableCollection<WindEngineeringStandard> WindEngineeringStandards
        {
            get => windEngineeringStandards;
            set
            {
                if (Equals(windEngineeringStandards, value))
                {
                    return;
                }

                windEngineeringStandards = value;
                RaisePropertyChanged(nameof(WindEngineeringStandards));
            }
        }

        public WindEngineeringStandard SelectedWindEngineeringStandard
        {
            get => selectedWindEngineeringStandard;
            set
            {
                if (selectedWindEngineeringStandard == value)
                {
                    return;
                }

                selectedWindEngineeringStandard = value;
                RaisePropertyChanged(nameof(SelectedWindEngineeringStandard));
            }
        }

        public ObservableCollection<CFDQualityResolution> CFDQualities
        {
            get => qualities;
            set
            {
                if (Equals(CFDQualities, value))
                {
                    return;
                }

                qualities = value;
                RaisePropertyChanged(nameof(CFDQualities));
            }
        }

        public CFDQualityResolution SelectedCFDQuality
        {
            get => selectedQuality;
            set
            {
                if (selectedQuality == value)
                {
                    return;
                }

                selectedQuality = value;
                RaisePropertyChanged(nameof(SelectedCFDQuality));
            }
        }

        /// <summary>
        /// ExiPropToExclude depends on this list, so its change is raised as well.
        /// </summary>
        public ObservableCollection<ModelType> ExiProp
        {
            get => exiProp;
            set
            {
                if (Equals(exiProp, value))
                {
                    return;
                }

                exiProp = value;
                RaisePropertyChanged(nameof(ExiPropToExclude));
                RaisePropertyChanged(nameof(ExiProp));
            }
        }

        public ModelType SelectedExiProp
        {
            get => selectedExiProp;
            set
            {
                if (selectedExiProp == value)
                {
                    return;
                }

                selectedExiProp = value;
                RaisePropertyChanged(nameof(ExiPropToExclude));
                RaisePropertyChanged(nameof(SelectedExiProp));
            }
        }

        /// <summary>
        /// The first model type in the list that differs from the selection. With a list of A and B
        /// and A selected, this gives B; with only one value it gives the enum default. It reads
        /// exiProp directly, so it needs PopulateCollections to have run.
        /// </summary>
        public ModelType ExiPropToExclude
        {
            get
            {
                return exiProp.Where(a => !a.Equals(selectedExiProp)).FirstOrDefault();
            }
        }

        public ObservableCollection<SeasonType> Seasons
        {
            get => seasons;
            set
            {
                if (Equals(seasons, value))
                {
                    return;
                }

                seasons = value;
                RaisePropertyChanged(nameof(Seasons));
            }
        }

        public SeasonType SelectedSeason
        {
            get => selectedSeason;
            set
            {
                if (selectedSeason == value)
                {
                    return;
                }

                selectedSeason = value;
                RaisePropertyChanged(nameof(SelectedSeason));
            }
        }

        public ObservableCollection<SimulationType> SimulationTypes
        {
            get => simTypes;
            set
            {
                if (Equals(SimulationTypes, value))
                {
                    return;
                }

                simTypes = value;
                RaisePropertyChanged(nameof(SimulationTypes));
            }
        }

        public SimulationType SelectedSimulationType
        {
            get => selectedSimType;
            set
            {
                if (selectedSimType == value)
                {
                    return;
                }

                selectedSimType = value;
                RaisePropertyChanged(nameof(SelectedSimulationType));
                // Called after the notification; SetDirectionControl goes through
                // ShowDirectionControl, which raises its own change.
                SetDirectionControl();
            }
        }

        public bool ShowDirectionControl
        {
            get => showDirectionControl;
            set
            {
                if (showDirectionControl == value)
                {
                    return;
                }

                showDirectionControl = value;
                RaisePropertyChanged(nameof(ShowDirectionControl));
            }
        }

        public ObservableCollection<SelectableDirection> Directions
        {
            get => directions;
            set
            {
                if (Equals(directions, value))
                {
                    return;
                }

                directions = value;
                RaisePropertyChanged(nameof(Directions));
            }
        }

        public ObservableCollection<Int32> NumberOfDirections
        {
            get => nrDirections;
            set
            {
                if (Equals(NumberOfDirections, value))
                {
                    return;
                }

                nrDirections = value;
                RaisePropertyChanged(nameof(NumberOfDirections));
            }
        }

        /// <summary>
        /// The count passed to every WindDirection. PopulateCollections sets it to 16.
        /// </summary>
        public int SelectedNumberOfDirections
        {
            get => selectedNrDirections;
            set
            {
                if (selectedNrDirections == value)
                {
                    return;
                }

                selectedNrDirections = value;
                RaisePropertyChanged(nameof(SelectedNumberOfDirections));
            }
        }

        /// <summary>
        /// When true, SetBoundaryConditions takes one terrain condition from each selected
        /// direction instead of the single SelectedTerrainCondition.
        /// </summary>
        public bool DirectionalTerrainConditions
        {
            get => directionalTerrainConditions;
            set
            {
                if (directionalTerrainConditions == value)
                {
                    return;
                }
                directionalTerrainConditions = value;
                RaisePropertyChanged(nameof(DirectionalTerrainConditions));
            }
        }

        public ObservableCollection<TerrainCondition> TerrainConditions
        {
            get => terrainConditions;
            set
            {
                if (Equals(terrainConditions, value))
                {
                    return;
                }

                terrainConditions = value;
                RaisePropertyChanged(nameof(TerrainConditions));
            }
        }

        /// <summary>
        /// Used by SetBoundaryConditions only while DirectionalTerrainConditions is false.
        /// </summary>
        public TerrainCondition SelectedTerrainCondition
        {
            get => selectedTerrainCondition;
            set
            {
                if (selectedTerrainCondition == value)
                {
                    return;
                }

                selectedTerrainCondition = value;
                RaisePropertyChanged(nameof(SelectedTerrainCondition));
            }
        }

        public ObservableCollection<SelectableLayer> ForcesMomentsLayers
        {
            get => forcesMomentsLayers;
            set
            {
                if (Equals(forcesMomentsLayers, value))
                {
                    return;
                }

                forcesMomentsLayers = value;
                RaisePropertyChanged(nameof(ForcesMomentsLayers));
            }
        }

        /// <summary>
        /// Equals here goes through object.Equals, so whether two vertices count as equal depends
        /// on Vertex's own Equals.
        /// </summary>
        public Vertex ForcesMomentsOrigin
        {
            get => forcesMomentsOrigin;
            set
            {
                if (Equals(forcesMomentsOrigin, value))
                {
                    return;
                }

                forcesMomentsOrigin = value;
                RaisePropertyChanged(nameof(ForcesMomentsOrigin));
            }
        }

        public ObservableCollection<SelectableLayer> SurfaceResultLayers
        {
            get => surfaceResultLayers;
            set
            {
                if (Equals(surfaceResultLayers, value))
                {
                    return;
                }

                surfaceResultLayers = value;
                RaisePropertyChanged(nameof(SurfaceResultLayers));
            }
        }

        /// <summary>
        /// Surface results can be averaged, transient, both or neither. Each flag adds one
        /// post-processor per selected surface layer, and with both off, selected layers add
        /// nothing.
        /// </summary>
        public bool SurfaceResultsTransient
        {
            get => surfaceResultsTransient;
            set
            {
                if (surfaceResultsTransient == value)
                {
                    return;
                }
                surfaceResultsTransient = value;
                RaisePropertyChanged(nameof(SurfaceResultsTransient));
            }
        }

        public bool SurfaceResultsAveraged
        {
            get => surfaceResultsAveraged;
            set
            {
                if (surfaceResultsAveraged == value)
                {
                    return;
                }
                surfaceResultsAveraged = value;
                RaisePropertyChanged(nameof(SurfaceResultsAveraged));
            }
        }

        /// <summary>
        /// Across and along flags become the 1 or 0 values passed to the cutting-plane
        /// post-processor.
        /// </summary>
        public bool AcrossPlaneResults
        {
            get => planeAcrossWind;
            set
            {
                if (planeAcrossWind == value)
                {
                    return;
                }
                planeAcrossWind = value;
                RaisePropertyChanged(nameof(AcrossPlaneResults));
            }
        }

        public bool AlongPlaneResults
        {
            get => planeAlongWind;
            set
            {
                if (planeAlongWind == value)
                {
                    return;
                }
                planeAlongWind = value;
                RaisePropertyChanged(nameof(AlongPlaneResults));
            }
        }

        public bool HorizontalPlaneResults
        {
            get => planeHorizontal;
            set
            {
                if (planeHorizontal == value)
                {
                    return;
                }
                planeHorizontal = value;
                RaisePropertyChanged(nameof(HorizontalPlaneResults));
            }
        }

        /// <summary>
        /// Read only when HorizontalPlaneResults is true, and then only for the first plane origin.
        /// </summary>
        public List<double> HorizontalPlaneHeights
        {
            get => planeHorizontalHeights;
            set
            {
                if (Equals(HorizontalPlaneHeights, value))
                {
                    return;
                }

                planeHorizontalHeights = value;
                RaisePropertyChanged(nameof(HorizontalPlaneHeights));
            }
        }

        /// <summary>
        /// Like the surface flags, averaged and transient each add one cutting-plane post-processor
        /// per origin.
        /// </summary>
        public bool PlaneResultsTransient
        {
            get => planeResultsTransient;
            set
            {
                if (planeResultsTransient == value)
                {
                    return;
                }
                planeResultsTransient = value;
                RaisePropertyChanged(nameof(PlaneResultsTransient));
            }
        }

        public bool PlaneResultsAveraged
        {
            get => planeResultsAveraged;
            set
            {
                if (planeResultsAveraged == value)
                {
                    return;
                }
                planeResultsAveraged = value;
                RaisePropertyChanged(nameof(PlaneResultsAveraged));
            }
        }

        /// <summary>
        /// Runtimes are the mean over all estimated simulations and costs are their sum, all
        /// rounded to two decimals.
        /// </summary>
        public double EstimatedRuntime => estimateRuntime;

        public double EstimatedMinRuntime => estimateMinRuntime;

        public double EstimatedMaxRuntime => estimateMaxRuntime;

        public double EstimatedRunCost => estimateRunCost;

        public double EstimatedMinRunCost => estimateMinRunCost;

        public double EstimatedMaxRunCost => estimateMaxRunCost;

        public bool IsLaunchSuccessful => launchSuccess;

        private List<Guid> selectedRoofComfortIDs;

        /// <summary>
        /// Roof comfort surface IDs. When the list is not empty, the pipeline turns them into extra
        /// post-processors.
        /// </summary>
        public List<Guid> SelectedRoofComfortIDs
        {
            get => selectedRoofComfortIDs;
            set
            {
                if (Equals(selectedRoofComfortIDs, value))
                {
                    return;
                }

                selectedRoofComfortIDs = value;
                RaisePropertyChanged(nameof(SelectedRoofComfortIDs));
            }
        }

        /// <summary>
        /// Entries are comma-separated, with at least four fields. CollectPostProcessing reads the
        /// first three as invariant-culture numbers and the fourth as the probe set name.
        /// </summary>
        public List<String> ProbeLocations
        {
            get => probeLocations;
            set
            {
                if (Equals(probeLocations, value))
                {
                    return;
                }

                probeLocations = value;
                RaisePropertyChanged(nameof(ProbeLocations));
            }
        }

        /// <summary>
        /// Origins for the vertical cutting planes. An empty list, or no vertical plane selected,
        /// makes the planes use a null center point instead.
        /// </summary>
        public List<Vertex> PlanesOrigin
        {
            get => planesOrigin;
            set
            {
                if (Equals(planesOrigin, value))
                {
                    return;
                }

                planesOrigin = value;
                RaisePropertyChanged(nameof(PlanesOrigin));
            }
        }

        public Dictionary<Tuple<double, double>, List<double>> WindspeedBuckets
        {
            get => windspeedBuckets;
            set
            {
                if (Equals(windspeedBuckets, value))
                {
                    return;
                }

                windspeedBuckets = value;
                RaisePropertyChanged(nameof(WindspeedBuckets));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Fields that need to exist before PopulateCollections are created first, because the
        /// setters it calls compare against them. The logs are created last.
        /// </summary>
        public CFDMainCaseViewModel(ICFDContextPipeline pipeline)
        {
            selectedScenarios = new Dictionary<String, ObservableCollection<SelectableLayer>>();
            regionOfInterest = 300;
            relativeHeight = 1.5;
            surfaceResultsAveraged = true;
            planeResultsAveraged = true;
            planeAlongWind = true;
            planeHorizontalHeights = new List<double>
            {
                1.5,
            };
            selectedRoofComfortIDs = new List<Guid>();
            probeLocations = new List<String>();
            windDataPaths = new List<String>();
            planesOrigin = new List<Vertex>();
            windspeedBuckets = new Dictionary<Tuple<double, double>, List<double>>();
            message = String.Empty;
            unitSystem = String.Empty;
            geometryAttributes = new List<CFD.Kernel.GeometryAttributes>();
            geometryList = new List<CFD.Kernel.Geometry>();
            vegetationAttributes = new List<CFD.Kernel.VegetationAttributes>();
            vegetationList = new List<CFD.Kernel.Vegetation>();
            scenarioAttributes = new Dictionary<String, List<CFD.Kernel.GeometryAttributes>>();
            scenarioGeometryLists = new Dictionary<String, List<CFD.Kernel.Geometry>>();
            refinementGeometries = new List<RefinementGeometry>();
            boundaryConditions = new List<CFD.Kernel.BoundaryCondition>();
            postProcessing = new List<CFD.Kernel.PostProcessingGeometry>();
            // The project text fields start as the placeholder texts. PopulateCollections assigns
            // the same strings through the setters, which then return early without notifying.
            projectName = originalTextValues["ProjectName"];
            projectNr = originalTextValues["ProjectNr"];
            description = originalTextValues["Description"];
            location = originalTextValues["Location"];
            User = originalTextValues["User"];
            _pipeline = pipeline;
            // Fills the choice lists and picks the default selection in each one before the logs
            // exist.
            PopulateCollections();
            // Overwrites the placeholder user from the dictionary, so User always ends up as the
            // current user name and domain joined by "@".
            User = Environment.UserName + "@" + Environment.UserDomainName;
            logs = new Log();
            centralLogs = new Log();
            // Whatever SetDefaultLogPath returns through its out parameter replaces the empty
            // message set above.
            Log.SetDefaultLogPath(centralLogs.Logger, centralLogs.Manager, out message);
        }

        #endregion

        /// <summary>
        /// Placeholder texts keyed by field name. The constructor and PopulateCollections read five
        /// of the keys. The dictionary is static and mutable, so a change made anywhere affects
        /// every later instance.
        /// </summary>
        public static Dictionary<String, String> originalTextValues = new Dictionary<string, string>()
        {
            {"ProjectName", "Your Project Name goes here..."},
            {"ProjectNr", "Your Project Nr goes here..."},
            {"Description", "Provide a brief description..."},
            {"Location", "The project location goes here..."},
            {"User", "userUnknown"},
            {"No Input", "Please provide your input..." }
        };


        #region Methods

        /// <summary>
        /// Raises two Layers notifications when the argument is a different object: one for a fresh
        /// empty dictionary, then one for the argument, which is stored as given.
        /// </summary>
        public void SetLayers(Dictionary<Guid, String> layers)
        {
            Layers = new Dictionary<Guid, string>();
            Layers = layers;
        }

        /// <summary>
        /// Each enum-based list holds every value of its enum in declaration order, and the first
        /// value becomes the selection. The exceptions are the direction count and the terrain
        /// condition, which take the third entry.
        /// </summary>
        private void PopulateCollections()
        {
            ProjectName = originalTextValues["ProjectName"];
            ProjectNr = originalTextValues["ProjectNr"];
            Description = originalTextValues["Description"];
            Location = originalTextValues["Location"];

            // Written to the field, so no Layers notification is raised here.
            layers = new Dictionary<Guid, string>();

            ExiProp = new ObservableCollection<ModelType>(
                        Enum.GetValues(typeof(ModelType))
                            .Cast<ModelType>()
                    );
            // Selecting through the setter raises ExiPropToExclude as well, unless the first value
            // already equals the field's default, in which case the setter returns early.
            SelectedExiProp = exiProp.FirstOrDefault();
            Seasons = new ObservableCollection<SeasonType>(
                        Enum.GetValues(typeof(SeasonType))
                            .Cast<SeasonType>()
                    );
            SelectedSeason = seasons.FirstOrDefault();

            CFDQualities = new ObservableCollection<CFDQualityResolution>
            (
                Enum.GetValues(typeof(CFDQualityResolution))
                    .Cast<CFDQualityResolution>()
            );
            SelectedCFDQuality = qualities.FirstOrDefault();

            SimulationTypes = new ObservableCollection<SimulationType>
            (
                Enum.GetValues(typeof(SimulationType))
                    .Cast<SimulationType>()
            );
            SelectedSimulationType = simTypes.FirstOrDefault();

            // The counts offered for directions. ElementAtOrDefault(2) below selects the third.
            NumberOfDirections = new ObservableCollection<Int32>
            {
                8,
                12,
                16,
                36
            };
            SelectedNumberOfDirections = NumberOfDirections.ElementAtOrDefault(2); //16
            // Called directly because, when the first simulation type equals the field's default
            // value, the SelectedSimulationType setter returns early and never updates
            // ShowDirectionControl.
            SetDirectionControl();

            TerrainConditions = new ObservableCollection<TerrainCondition>
            (
                Enum.GetValues(typeof(TerrainCondition))
                    .Cast<TerrainCondition>()
            );
            // Takes the third terrain condition in enum declaration order, or the enum default if
            // there are fewer than three.
            SelectedTerrainCondition = TerrainConditions.ElementAtOrDefault(2);
            DirectionalTerrainConditions = false;

            WindEngineeringStandards = new ObservableCollection<WindEngineeringStandard>
            (
                Enum.GetValues(typeof(WindEngineeringStandard))
                    .Cast<WindEngineeringStandard>()
            );
            SelectedWindEngineeringStandard = windEngineeringStandards.FirstOrDefault();
        }

        /// <summary>
        /// Runs on every simulation type change. Only StructuralLoading shows the direction
        /// control.
        /// </summary>
        private void SetDirectionControl()
        {
            ShowDirectionControl = selectedSimType.Equals(SimulationType.StructuralLoading);
        }

        /// <summary>
        /// Needs a non-empty geometry list from CollectGeometryVegetation and a domain from
        /// GenerateABLDomain; if the domain is null once geometry exists, reading IsValid fails.
        /// With no geometry it only warns and returns false.
        /// </summary>
        public Boolean GenerateCaseCompiled(Logger logger, out String message)
        {
            message = "";
            Boolean generated = false;

            if (geometryList.Count > 0)
            {
                if (domainABL.IsValid)
                {
                    SolverSettings solverSettings = CreateSolverSettings();
                    // The case name joins project number and name with a dash; for example "P12"
                    // and "Tower" give "P12-Tower".
                    String subname = ProjectNr + "-" + ProjectName;
                    caseCompiled = new CaseCompiled
                        (geometryList, domainABL, solverSettings, subname, vegetationList,
                            postProcessing, scenarioGeometryLists);
                    if (windspeedBuckets.Count > 0)
                    {
                        caseCompiled.Domain.Settings.WindSpeedBuckets = windspeedBuckets;
                    }
                }
                // CHECK FOR IS VALID
                generated = domainABL.IsValid && caseCompiled != null && caseCompiled.IsValid;
            }
            else
            {
                message = "No geometry available! Make sure you have geometry in the layers you selected.";
                logger.Warn(message);
            }

            return generated;
        }

        /// <summary>
        /// Exports only an existing, valid compiled case. A missing or invalid case gives the same
        /// warning as a failed write.
        /// </summary>
        public Boolean ExportCase(Logger logger, out String message)
        {
            message = "";
            Boolean exported = false;
            CaseCompiled c = this.caseCompiled;
            List<String> exportedFiles = new List<String>();
            if (c != null && c.IsValid)
            {
                exported = c.ExportToDisk(ref exportedFiles);
            }
            if (!exported)
            {
                message = "Export not succesful!";
                logger.Warn(message);
            }
            return exported;
        }

        /// <summary>
        /// On success, keeps the specs, project ID, simulation IDs and runtimes for RunCase, and
        /// derives the six estimates. With no compiled case it returns false with an empty message.
        /// </summary>
        public Boolean LaunchEstimateCase(Logger logger, Boolean isPedestrianComfort, out String message)
        {
            Boolean successful = false;
            launchSuccess = false;
            message = "";
            if (this.caseCompiled != null)
            {
                // Only the Incompressible_LBM solver can be launched. CreateSolverSettings always
                // chooses that one, so the default branch is reached only by a case built with
                // other settings.
                switch (caseCompiled.SolverSettings.Application)
                {
                    case Solver.Incompressible_LBM:
                        Dictionary<String, SimulationSpec> simulationSpecs = new Dictionary<String, SimulationSpec>();
                        String projectId = "";
                        Dictionary<String, Guid?> simulationIDs = new Dictionary<String, Guid?>();
                        Dictionary<String, (double, double[])> maxRuntimes = new Dictionary<String, (double, double[])>();
                        successful = Simscale_Launch.LaunchEstimate(
                            this.caseCompiled, isPedestrianComfort, this.Logs, this.centralLogs,
                            out simulationSpecs, out projectId, out simulationIDs, out maxRuntimes, out message);
                        if (successful)
                        {
                            this.simulationSpecs = simulationSpecs;
                            this.projectId = projectId;
                            this.simulationIDs = simulationIDs;
                            this.maxRuntimes = maxRuntimes;
                            double totalRuntime = 0;
                            double totalMinRuntime = 0;
                            double totalMaxRuntime = 0;
                            double totalRunCost = 0;
                            double totalMinRunCost = 0;
                            double totalMaxRunCost = 0;
                            // For example, two simulations with runtimes 2.0 and 3.0 and costs 10
                            // and 12 give a runtime of 2.5 and a cost of 22 after the division
                            // below.
                            foreach (KeyValuePair<String, (double, double[])> entry in maxRuntimes)
                            {
                                totalRuntime += entry.Value.Item2[0];
                                totalMinRuntime += entry.Value.Item2[1];
                                totalMaxRuntime += entry.Value.Item2[2];
                                totalRunCost += entry.Value.Item2[3];
                                totalMinRunCost += entry.Value.Item2[4];
                                totalMaxRunCost += entry.Value.Item2[5];
                            }
                            this.estimateRunCost = Math.Round(totalRunCost, 2);
                            this.estimateMinRunCost = Math.Round(totalMinRunCost, 2);
                            this.estimateMaxRunCost = Math.Round(totalMaxRunCost, 2);
                            // Runtimes are divided by the number of simulations, while costs above
                            // are left as sums. An empty runtime dictionary makes this 0 divided
                            // by 0, which gives NaN.
                            this.estimateRuntime = Math.Round((totalRuntime / maxRuntimes.Count), 2);
                            this.estimateMinRuntime = Math.Round((totalMinRuntime / maxRuntimes.Count), 2);
                            this.estimateMaxRuntime = Math.Round((totalMaxRuntime / maxRuntimes.Count), 2);
                        }
                        break;

                    default:
                        message = String.Format(
                            "Make sure you select the correct Solver and Version! " +
                            "You currently selected: {0} with version: {1}", caseCompiled.SolverSettings.Application.ToString(),
                            caseCompiled.SolverSettings.OFversion.ToString());
                        logger.Warn(message);
                        break;
                }
            }
            // Stored so IsLaunchSuccessful reflects this latest attempt.
            launchSuccess = successful;
            return successful;
        }

        /// <summary>
        /// Reads SolverSettings from caseCompiled without a null check, so GenerateCaseCompiled
        /// must have produced a case first. It also needs the specs from a successful
        /// LaunchEstimateCase. Messages are only logged and never returned.
        /// </summary>
        public Boolean RunCase(Logger logger)
        {
            Boolean successful = false;
            String message = "";
            switch (caseCompiled.SolverSettings.Application)
            {
                case Solver.Incompressible_LBM:
                    Dictionary<String, Guid?> runIDs = new Dictionary<String, Guid?>();
                    // A launch that never succeeded leaves simulationSpecs null, and an empty spec
                    // dictionary is treated the same way.
                    if (simulationSpecs == null || simulationSpecs.Count < 1)
                    {
                        message = "No simulation Spec to Run! Ensure you created the setup correctly...";
                        logger.Warn(message);
                    }
                    else
                    {
                        successful = Simscale_Launch.RunSimulation(
                                    this.CaseCompiled, simulationSpecs, projectId, simulationIDs, maxRuntimes,
                                    this.Logs, this.centralLogs, out runIDs, out message);
                        if (successful)
                        {
                            // Kept only on success. A failed run leaves the earlier run IDs.
                            this.runIDs = runIDs;
                        }
                    }
                    break;

                default:
                    message = String.Format(
                        "Make sure you select the correct Solver and Version! " +
                        "You currently selected: {0} with version: {1}", caseCompiled.SolverSettings.Application.ToString(),
                        caseCompiled.SolverSettings.OFversion.ToString());
                    logger.Warn(message);
                    break;
            }
            return successful;
        }

        /// <summary>
        /// Builds one attribute set per non-vegetation layer in selectedLayers, selected or not.
        /// Layers whose group matches none of the branches below keep the starting values:
        /// roughness 0.05, refinement level 2, tessellation 1, red colours and alpha 15.
        /// </summary>
        private List<GeometryAttributes> CollectGeometryAttributes()
        {
            List<GeometryAttributes> list = new List<CFD.Kernel.GeometryAttributes>();
            GeometryAttributes geometryAttributes;
            foreach (SelectableLayer item in this.selectedLayers)
            {
                String name = item.Name;
                LayerGroup layerGroup = item.Group;
                String grp = layerGroup.ToString();
                if (layerGroup != LayerGroup.Vegetation)
                {
                    Double wallRoughness = 0.05;
                    Int32 refinementLevel = 2;
                    Int32 tessellation = 1;
                    Color col1 = Color.Red;
                    Color col2 = Color.Red;
                    Double alpha = 15;

                    // Proposed and Existing get the lowest roughness and the highest refinement
                    // and tessellation here.
                    if (layerGroup == LayerGroup.Proposed || layerGroup == LayerGroup.Existing)
                    {
                        wallRoughness = 0.001;
                        refinementLevel = 4;
                        tessellation = 2;
                        col2 = Color.FromArgb(50, 50, 50);
                        col1 = Color.White;
                    }
                    else if (layerGroup == LayerGroup.Context)
                    {
                        wallRoughness = 0.005;
                        refinementLevel = 3;
                        col2 = Color.FromArgb(180, 180, 180);
                        col1 = Color.FromArgb(235, 235, 235);
                        alpha = 25;
                    }
                    else if (layerGroup == LayerGroup.Ground)
                    {
                        // A ground layer whose name matches neither check below keeps roughness -1
                        // and refinement level 2.
                        wallRoughness = -1;
                        col2 = Color.FromArgb(150, 150, 150);
                        col1 = Color.FromArgb(220, 220, 220);
                        alpha = 50;
                        // The name checks are case-sensitive and match only a capitalised or
                        // all-lowercase word. The water check runs second, so "Explicit_Lake" ends
                        // with roughness 0.05 and water colours, but keeps level 3 from the
                        // explicit branch.
                        if (name.Contains("Explicit") || name.Contains("explicit"))
                        {
                            wallRoughness = 0.1;
                            refinementLevel = 3;
                            col2 = Color.FromArgb(140, 140, 140);
                            col1 = Color.FromArgb(210, 210, 210);
                        }
                        if (name.Contains("Water") || name.Contains("water") ||
                            name.Contains("Sea") || name.Contains("sea") || name.Contains("Lake") || name.Contains("lake"))
                        {
                            wallRoughness = 0.05;
                            col2 = Color.FromArgb(150, 150, 255);
                            col1 = Color.FromArgb(200, 200, 255);
                        }
                    }
                    geometryAttributes = new CFD.Kernel.GeometryAttributes(name, grp, wallRoughness, refinementLevel, tessellation, col1, col2, alpha);
                    list.Add(geometryAttributes);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns an empty list without calling the pipeline when there are no attributes.
        /// Otherwise it sends all attributes together with the names of the selected non-vegetation
        /// layers.
        /// </summary>
        private List<CFD.Kernel.Geometry> CollectGeometry(List<GeometryAttributes> geometryAttributes)
        {
            List<CFD.Kernel.Geometry> geometryList = new List<CFD.Kernel.Geometry>();
            List<String> layerNameList = new List<string>();
            if (geometryAttributes.Count > 0)
            {
                String name;
                LayerGroup layerGroup;
                foreach (SelectableLayer item in this.selectedLayers)
                {
                    name = item.Name;
                    layerGroup = item.Group;
                    if (item.IsSelected && layerGroup != LayerGroup.Vegetation)
                    {
                        layerNameList.Add(name);
                    }
                }
                geometryList = _pipeline.GetInputGeometry(geometryAttributes, layerNameList);
            }
            return geometryList;
        }

        /// <summary>
        /// Gives AdditionalScenario layers the fine settings and every other non-vegetation layer
        /// the starting values.
        /// </summary>
        private Dictionary<String, List<CFD.Kernel.GeometryAttributes>> CollectScenarioAttributes()
        {
            Dictionary<String, List<CFD.Kernel.GeometryAttributes>> scenarioAtts = new Dictionary<String, List<CFD.Kernel.GeometryAttributes>>();
            foreach (KeyValuePair<String, ObservableCollection<SelectableLayer>> entry in this.selectedScenarios)
            {
                String scenarioName = entry.Key;
                List<CFD.Kernel.GeometryAttributes> geometryAttributes = new List<CFD.Kernel.GeometryAttributes>();

                foreach (SelectableLayer item in entry.Value)
                {
                    String name = item.Name;
                    LayerGroup layerGroup = item.Group;
                    String grp = layerGroup.ToString();
                    if (layerGroup != LayerGroup.Vegetation)
                    {
                        Double wallRoughness = 0.05;
                        Int32 refinementLevel = 2;
                        Int32 tessellation = 1;
                        Color col1 = Color.Red;
                        Color col2 = Color.Red;
                        Double alpha = 15;

                        if (layerGroup == LayerGroup.AdditionalScenario)
                        {
                            wallRoughness = 0.001;
                            refinementLevel = 4;
                            tessellation = 2;
                            col2 = Color.FromArgb(50, 50, 50);
                            col1 = Color.White;
                        }
                        GeometryAttributes geomAtt = new CFD.Kernel.GeometryAttributes(name, grp, wallRoughness, refinementLevel, tessellation, col1, col2, alpha);
                        geometryAttributes.Add(geomAtt);
                    }
                    // This runs inside the layer loop, so a scenario whose collection is empty
                    // gets no entry. A scenario whose layers are all vegetation gets an entry with
                    // an empty list.
                    scenarioAtts[scenarioName] = geometryAttributes;
                }
            }
            return scenarioAtts;
        }

        /// <summary>
        /// Maps each scenario key to the geometry the pipeline returns for its selected
        /// non-vegetation layers. A key with no attributes, or one no longer present in
        /// selectedScenarios, maps to an empty list.
        /// </summary>
        private Dictionary<String, List<CFD.Kernel.Geometry>> CollectScenarioGeometry(Dictionary<String, List<CFD.Kernel.GeometryAttributes>> scenarioAttributes)
        {
            Dictionary<String, List<CFD.Kernel.Geometry>> scenarioGeometry = new Dictionary<String, List<CFD.Kernel.Geometry>>();

            List<CFD.Kernel.Geometry> geometryList = new List<CFD.Kernel.Geometry>();
            List<String> layerNameList = new List<string>();

            foreach (KeyValuePair<String, List<CFD.Kernel.GeometryAttributes>> entry in scenarioAttributes)
            {
                String key = entry.Key;
                List<CFD.Kernel.GeometryAttributes> atts = entry.Value;
                geometryList = new List<CFD.Kernel.Geometry>();
                layerNameList = new List<string>();
                if (atts.Count > 0 && selectedScenarios.ContainsKey(key))
                {
                    String name;
                    LayerGroup layerGroup;
                    foreach (SelectableLayer item in SelectedScenarios[key])
                    {
                        name = item.Name;
                        layerGroup = item.Group;
                        if (item.IsSelected && layerGroup != LayerGroup.Vegetation)
                        {
                            layerNameList.Add(name);
                        }
                    }
                    geometryList = _pipeline.GetInputGeometry(atts, layerNameList);
                }

                scenarioGeometry[key] = geometryList;
            }
            return scenarioGeometry;
        }

        /// <summary>
        /// The prefix is "EXI" for the Existing model and "PROP" otherwise. Low quality, and any
        /// quality not checked below, keeps resolution Low with box refinement 3.0 and offset 0.15,
        /// while roughness is always 300.
        /// </summary>
        private DomainABLSettings SetDomainABLSettings()
        {
            String preText = "PROP";
            if (selectedExiProp.Equals(ModelType.Existing))
            {
                preText = "EXI";
            }
            CFDQualityResolution quality = this.SelectedCFDQuality;
            double boxRefinement = 3.0;
            double roughness = 300;
            double bboxOffset = 0.15;
            Resolution res = Resolution.Low;
            // Higher quality gives more box refinement and a smaller bounding-box offset: Medium
            // 4.0 and 0.1, High 5.0 and 0.06, VeryHigh 5.0 and 0.04.
            if (quality.Equals(CFDQualityResolution.Medium))
            {
                res = Resolution.Medium;
                boxRefinement = 4.0;
                bboxOffset = 0.1;
            }
            if (quality.Equals(CFDQualityResolution.High))
            {
                res = Resolution.High;
                boxRefinement = 5.0;
                bboxOffset = 0.06;
            }
            if (quality.Equals(CFDQualityResolution.VeryHigh))
            {
                res = Resolution.VeryHigh;
                boxRefinement = 5.0;
                bboxOffset = 0.04;
            }

            // Only Summer turns leaves on; every other season leaves them off.
            Boolean leafOn = false;
            if (this.SelectedSeason.Equals(SeasonType.Summer))
            {
                leafOn = true;
            }

            List<WindDirection> directions = new List<WindDirection>();
            int numberOfDirections = SelectedNumberOfDirections;

            // This iterates the directions field, not the local list of the same name, so
            // Directions must be assigned first. Each selected entry becomes a WindDirection with
            // its angle and the chosen direction count.
            foreach (SelectableDirection wd in this.directions)
            {
                if (wd.IsSelected)
                {
                    directions.Add(new WindDirection(wd.Angle, numberOfDirections));
                }
            }
            DomainABLSettings domainABLSettings = new
            DomainABLSettings(preText, res, leafOn, boxRefinement, bboxOffset, roughness, directions)
            { RegionOfInterest = regionOfInterest, RelativeHeight = relativeHeight };

            return domainABLSettings;
        }

        /// <summary>
        /// Returns four fixed refinement regions, independent of any user choice: two region
        /// refinements at different offsets and levels, then two surface refinements, the second
        /// adding Context to the layer names.
        /// </summary>
        private List<RefinementGeometry> CreateRefinementGeometries()
        {
            List<RefinementGeometry> refinementGeometries = new List<RefinementGeometry>();

            //region around the whole project
            double bboxOffset = 5.0;
            RefinementMode refinementMode = RefinementMode.inside;
            int level = 3;
            int minLevel = 4;
            double distanceMin = 3.0;
            double distanceMax = 1.0;
            // The first two regions are built with the distance values 3.0 and 1.0. The surface
            // refinements below use the three-argument RefinementInfo constructor, which takes no
            // distances.
            RefinementInfo refinementInfo = new RefinementInfo(refinementMode, level, minLevel, distanceMin, distanceMax);
            RefinementGeometryType regionRefinementGeomType = RefinementGeometryType.LevelAboveGround;
            RefinementGeometry refinementGeometry =
                new RefinementGeometry(regionRefinementGeomType, refinementInfo, bboxOffset, 0, 0, 0, null, null, null);
            refinementGeometries.Add(refinementGeometry);

            //region around the precise project
            bboxOffset = 25.0;
            level = 2;
            minLevel = 3;
            refinementInfo = new RefinementInfo(refinementMode, level, minLevel, distanceMin, distanceMax);
            refinementGeometry =
                new RefinementGeometry(regionRefinementGeomType, refinementInfo, bboxOffset, 0, 0, 0, null, null, null);
            refinementGeometries.Add(refinementGeometry);

            //region around the fourth and fifth layer
            List<String> layerNames = new List<string>()
            {
                "Existing",
                "Proposed"
            };
            bboxOffset = 5.0;
            Double surfacethickness = 5.0;
            Double borderlayerthickness = 5.0;
            level = 3;
            minLevel = 4;
            // bboxOffset stays at 5.0 and both thickness values stay at 5.0 for the last region as
            // well.
            refinementInfo = new RefinementInfo(refinementMode, level, minLevel);
            RefinementGeometryType surfaceRefinementGeomType = RefinementGeometryType.GeometryBoundingBox;
            refinementGeometry =
                new RefinementGeometry(surfaceRefinementGeomType, refinementInfo, bboxOffset, surfacethickness,
                borderlayerthickness, 0, null, null, layerNames);
            refinementGeometries.Add(refinementGeometry);

            //region around the third layer
            layerNames.Add("Context");
            level = 2;
            minLevel = 3;
            refinementInfo = new RefinementInfo(refinementMode, level, minLevel);
            refinementGeometry =
                new RefinementGeometry(surfaceRefinementGeomType, refinementInfo, bboxOffset, surfacethickness, borderlayerthickness, 0, null, null, layerNames);
            refinementGeometries.Add(refinementGeometry);

            return refinementGeometries;
        }

        /// <summary>
        /// Builds one inlet condition carrying one roughness value per terrain condition in use. It
        /// is a single value unless directional terrain is on.
        /// </summary>
        private List<BoundaryCondition> SetBoundaryConditions()
        {
            List<BoundaryCondition> boundaryConditions = new List<CFD.Kernel.BoundaryCondition>();

            List<Double> roughnessValues = new List<double>();
            List<TerrainCondition> selectedTerrainConditions = new List<TerrainCondition>();

            TerrainCondition terrainCondition = this.selectedTerrainCondition;
            // With three selected directions set to UrbanArea, CoastalArea and UrbanArea, the
            // roughness list becomes 1.0, 0.003 and 1.0.
            if (directionalTerrainConditions)
            {
                foreach (SelectableDirection WD in this.directions)
                {

                    if (WD.IsSelected)
                    {
                        selectedTerrainConditions.Add(WD.SelectedTerrainCondition);
                    }
                }
            }
            else
            {
                selectedTerrainConditions.Add(terrainCondition);
            }

            // roughnessI is declared outside the loop, so a condition without a case here repeats
            // the previous entry's value, or 0.03 if it comes first.
            double roughnessI = 0.03;
            foreach (TerrainCondition tc in selectedTerrainConditions)
            {
                switch (tc)
                {
                    case TerrainCondition.CoastalArea:
                        roughnessI = 0.003;
                        break;

                    case TerrainCondition.FlatTerrain:
                        roughnessI = 0.01;
                        break;

                    case TerrainCondition.OpenTerrain:
                        roughnessI = 0.05;
                        break;

                    case TerrainCondition.SuburbanArea:
                        roughnessI = 0.3;
                        break;

                    case TerrainCondition.UrbanArea:
                        roughnessI = 1.0;
                        break;

                    case TerrainCondition.CityCentre:
                        roughnessI = 2.0;
                        break;

                    default:
                        break;
                }
                roughnessValues.Add(roughnessI);
            }
            // k, omega and the nut ratio are fixed values passed on to the inlet condition.
            double kValue = 10;
            double omegaValue = 10;
            double nutRatio = 0.03;

            BoundaryCondition bc = new CFD.Kernel.BoundaryCondition
                    ("Inlet", BoundaryType.atmBoundaryLayerInlet, 0, roughnessValues, kValue, omegaValue, nutRatio, 0);

            boundaryConditions.Add(bc);
            return boundaryConditions;
        }

        /// <summary>
        /// Produces fixed time settings; only the wind engineering standard comes from the user,
        /// passed as its enum name.
        /// </summary>
        private SolverSettings CreateSolverSettings()
        {
            String solverTypeName = "Incompressible_LBM";
            // Parsing the fixed name always gives Solver.Incompressible_LBM, the only solver the
            // launch and run switches accept.
            Solver solver = (Solver)Enum.Parse(typeof(Solver), solverTypeName);
            Int32 timeSteps = 2000;
            double deltaT = 0.02;
            double startTime = 1;
            double endTime = 100;
            int averagingTimeInferface = 3;
            int resultCaptureSubdivisions = 36;

            SolverSettings sol = new SolverSettings(solver, this.SelectedWindEngineeringStandard.ToString(), deltaT, timeSteps, startTime, endTime, averagingTimeInferface, resultCaptureSubdivisions);

            return sol;
        }

        /// <summary>
        /// Leaf area index, tree type, height and drag come from each layer, while leaf diameter,
        /// tessellation, colours and alpha are fixed. Selection is not checked here, only the
        /// Vegetation group.
        /// </summary>
        private List<VegetationAttributes> CollectVegetationAttributes()
        {
            List<VegetationAttributes> list = new List<CFD.Kernel.VegetationAttributes>();
            VegetationAttributes vegetationAttributes;
            String name = "";
            LayerGroup layerGroup;
            Double leafAreaIndex = 1.6;
            Double maximumLeafDiameter = 0.4;
            String treeType = "PlaneTree";
            Double treeHeight = 20;
            Double dragCoefficient = 0.2;
            Int32 tesselation = 1;
            Color trunkColor = Color.FromArgb(138, 191, 109);
            Color crownColor = Color.FromArgb(125, 125, 125);
            Double alpha = 15;
            if (this.selectedLayersVegetation != null)
            {
                foreach (SelectableVegetationLayer item in this.selectedLayersVegetation)
                {
                    name = item.Name;
                    layerGroup = item.Group;
                    treeType = item.TreeType.ToString();
                    leafAreaIndex = item.LeafAreaIndex;
                    treeHeight = item.TreeHeight;
                    dragCoefficient = item.DragCoefficient;
                    // Every vegetation attribute set is labelled "Proposed", whatever the model
                    // type.
                    if (layerGroup == LayerGroup.Vegetation)
                    {
                        vegetationAttributes =
                            new CFD.Kernel.VegetationAttributes
                            (name, "Proposed", leafAreaIndex, maximumLeafDiameter, treeType, treeHeight, dragCoefficient,
                            tesselation, trunkColor, crownColor, alpha);
                        list.Add(vegetationAttributes);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Only iterates selectedLayersVegetation when attributes exist, which requires that
        /// collection to be non-null. It sends the names of the selected vegetation layers.
        /// </summary>
        private List<CFD.Kernel.Vegetation> CollectVegetation(List<VegetationAttributes> vegetationAttributes)
        {
            List<CFD.Kernel.Vegetation> vegetationList = new List<CFD.Kernel.Vegetation>();
            List<String> layerNameList = new List<string>();

            if (vegetationAttributes.Count > 0)
            {
                String name;
                LayerGroup layerGroup;
                foreach (SelectableVegetationLayer item in this.selectedLayersVegetation)
                {
                    name = item.Name;
                    layerGroup = item.Group;
                    if (item.IsSelected && layerGroup == LayerGroup.Vegetation)
                    {
                        layerNameList.Add(name);
                    }
                }
                vegetationList = _pipeline.GetInputVegetation(vegetationAttributes, layerNameList);
            }
            return vegetationList;
        }

        /// <summary>
        /// Adds post-processors in a fixed order: comfort layers, roof comfort surfaces, surface
        /// extracts, cutting planes, probe sets, then forces and moments. Any of these can be
        /// empty.
        /// </summary>
        private List<PostProcessingGeometry> CollectPostProcessing()
        {
            List<CFD.Kernel.PostProcessingGeometry> postProcessing =
                new List<CFD.Kernel.PostProcessingGeometry>();

            //Comfort Layers
            String prefix;
            PostProcessingType type;
            String layerName;
            Double cuttingHeight;
            Vector normalDirection = new Vector(0, 0, 1);
            String fieldName;
            ResultType resultType;
            Double resultRes = 0.2;
            CFD.Kernel.PostProcessingGeometry postProcessingGeometry;

            if (ComfortLayers != null)
            {
                foreach (SelectableLayer item in ComfortLayers)
                {
                    if (item.IsSelected)
                    {
                        prefix = "comfortProjected";
                        type = PostProcessingType.ComfortProjected;
                        layerName = item.Name;
                        cuttingHeight = relativeHeight;
                        // The normal's length equals the cutting height, so a relative height of
                        // 1.5 gives (0, 0, 1.5). The prefix becomes "comfortProjected_" followed
                        // by the layer name.
                        normalDirection = new Vector(0, 0, cuttingHeight);

                        prefix = prefix + "_" + layerName;
                        resultType = ResultType.Averaged;
                        postProcessingGeometry =
                            new PostProcessingGeometry(prefix, type, layerName, null, cuttingHeight, normalDirection, resultType, resultRes);

                        postProcessing.Add(postProcessingGeometry);
                    }
                }
            }

            // Roof surfaces picked on the comfort page become roof comfort post-processors.
            if (selectedRoofComfortIDs != null && selectedRoofComfortIDs.Count > 0)
            {
                postProcessing.AddRange(_pipeline.GetComfortRoofSurfaces(selectedRoofComfortIDs));
            }

            if (SurfaceResultLayers != null)
            {
                foreach (SelectableLayer item in SurfaceResultLayers)
                {
                    if (item.IsSelected)
                    {
                        prefix = "extractSurface";
                        type = PostProcessingType.SurfaceExtractResults;
                        layerName = item.Name;
                        fieldName = "U";
                        cuttingHeight = 0;
                        resultType = ResultType.Averaged;
                        normalDirection = new Vector(0, 0, 1);

                        // For a layer named Tower this gives "extractSurface_Tower_U", shared by
                        // its averaged and transient post-processors.
                        prefix = prefix + "_" + layerName + "_" + fieldName;
                        if (surfaceResultsAveraged)
                        {
                            postProcessingGeometry =
                                new PostProcessingGeometry
                                (prefix, type, layerName, fieldName, cuttingHeight, normalDirection, resultType, resultRes);
                            postProcessing.Add(postProcessingGeometry);
                        }
                        if (surfaceResultsTransient)
                        {
                            resultType = ResultType.Transient;
                            postProcessingGeometry =
                                new PostProcessingGeometry
                                (prefix, type, layerName, fieldName, cuttingHeight, normalDirection, resultType, resultRes);
                            postProcessing.Add(postProcessingGeometry);
                        }
                    }
                }
            }

            // The horizontal heights list is the bound list itself, not a copy.
            int acrossPlane = 0;
            int alongPlane = 0;
            List<Double> horizontalHeights = new List<Double>();

            prefix = "cuttingPlane";
            type = PostProcessingType.CuttingPlane;
            fieldName = "U";
            resultType = ResultType.Averaged;

            if (planeHorizontal)
            {
                horizontalHeights = this.planeHorizontalHeights;
            }
            if (planeAcrossWind)
            {
                acrossPlane = 1;
            }
            if (planeAlongWind)
            {
                alongPlane = 1;
            }
            if (!planeHorizontal)
            {
                horizontalHeights = new List<double>();
            }

            // The vertical planes pass through each origin picked on page 9, one post-processor
            // per origin, or through the geometry's origin when none was picked; the horizontal
            // planes go with the first only.
            List<Vertex> origins = (planeAcrossWind || planeAlongWind) && planesOrigin != null && planesOrigin.Count > 0
                ? planesOrigin : new List<Vertex> { null };

            // With two origins, along-wind on, heights [1.5] and averaged only, this adds two
            // post-processors: the first carries [1.5] and the second an empty list. With only
            // horizontal planes chosen, there is one post-processor with a null center.
            if (planeHorizontal || planeAcrossWind || planeAlongWind)
            {
                foreach (Vertex origin in origins)
                {
                    if (planeResultsAveraged)
                    {
                        postProcessingGeometry =
                            new PostProcessingGeometry
                            (prefix, type, acrossPlane, alongPlane, horizontalHeights, fieldName, ResultType.Averaged, resultRes)
                            { CenterPoint = origin };
                        postProcessing.Add(postProcessingGeometry);
                    }
                    if (planeResultsTransient)
                    {
                        resultType = ResultType.Transient;
                        postProcessingGeometry =
                            new PostProcessingGeometry
                            (prefix, type, acrossPlane, alongPlane, horizontalHeights, fieldName, resultType, resultRes)
                            { CenterPoint = origin };
                        postProcessing.Add(postProcessingGeometry);
                    }
                    // Clears the heights after the first origin, so later origins produce vertical
                    // planes only.
                    horizontalHeights = new List<double>();
                }
            }

            // Each probe location is "x,y,z,description", the description naming the picked mesh,
            // so each mesh becomes one probe set.
            if (probeLocations != null)
            {
                // Probe entries with the same fourth field form one set. For example,
                // "1,2,0.5,MeshA" and "3,4,0.5,MeshA" give one set with two points and the name
                // list "MeshA", "MeshA".
                foreach (var probeSet in probeLocations.Select(location => location.Split(',')).GroupBy(location => location[3]))
                {
                    List<Vertex> probePoints = probeSet.Select(location => new Vertex(
                        Double.Parse(location[0], System.Globalization.CultureInfo.InvariantCulture),
                        Double.Parse(location[1], System.Globalization.CultureInfo.InvariantCulture),
                        Double.Parse(location[2], System.Globalization.CultureInfo.InvariantCulture))).ToList();
                    postProcessing.Add(new PostProcessingGeometry("probePoints", PostProcessingType.ProbePoints, "U",
                        probePoints, probeSet.Select(location => location[3]).ToList(), resultRes));
                }
            }

            if (ForcesMomentsLayers != null)
            {
                foreach (SelectableLayer item in ForcesMomentsLayers)
                {
                    if (item.IsSelected)
                    {
                        // Each selected layer gets the prefix "extractForcesMoments_" plus its
                        // name, and every one of them shares the same origin.
                        prefix = "extractForcesMoments";
                        type = PostProcessingType.ForcesMoments;
                        layerName = item.Name;
                        resultRes = 0.2;
                        Vertex forcesMomentsOrigin = this.forcesMomentsOrigin;
                        prefix = prefix + "_" + layerName;

                        postProcessingGeometry =
                           new PostProcessingGeometry
                           (prefix, type, layerName, resultRes, forcesMomentsOrigin);
                        postProcessing.Add(postProcessingGeometry);
                    }
                }
            }
            return postProcessing;
        }

        /// <summary>
        /// Rebuilds main, vegetation and scenario data in that order, each attribute list before
        /// the geometry that depends on it, then shows the main geometry and vegetation. The
        /// message is always empty and the result is always true.
        /// </summary>
        public Boolean CollectGeometryVegetation(Logger logger, out String message)
        {
            message = "";

            geometryAttributes = CollectGeometryAttributes();
            geometryList = CollectGeometry(geometryAttributes);

            vegetationAttributes = CollectVegetationAttributes();
            vegetationList = CollectVegetation(vegetationAttributes);

            scenarioAttributes = CollectScenarioAttributes();
            scenarioGeometryLists = CollectScenarioGeometry(scenarioAttributes);

            // create visualisation
            _pipeline.VisualiseGeometry(geometryList, vegetationList);
            return true;
        }

        /// <summary>
        /// Builds settings, refinements and boundary conditions before creating the domain from the
        /// current geometry. Without geometry nothing is rebuilt, but visualisation still receives
        /// whatever domain is currently stored, possibly null.
        /// </summary>
        public Boolean GenerateABLDomain(Logger logger, out String message)
        {
            message = "";
            Boolean generated = false;

            if (geometryList.Count > 0)
            {
                domainABLSettings = SetDomainABLSettings();
                refinementGeometries = CreateRefinementGeometries();
                boundaryConditions = SetBoundaryConditions();
                domainABL = DomainABL.CreateFromGeometry
                            (geometryList, domainABLSettings, boundaryConditions,
                            null, refinementGeometries);
                if (domainABL.IsValid)
                {
                    generated = true;
                }
            }

            // Runs whatever the outcome, so the view shows the domain as it now stands.
            _pipeline.VisualiseDomain(domainABL);

            return generated;
        }

        /// <summary>
        /// Needs a domain once geometry exists, because IsValid is read on it. Without both, the
        /// older post-processing list is kept and visualised again.
        /// </summary>
        public Boolean CollectPostProcessors(Logger logger, out String message)
        {
            message = "";
            Boolean generated = false;

            if (geometryList.Count > 0 && domainABL.IsValid)
            {
                postProcessing = CollectPostProcessing();
                generated = true;
            }

            _pipeline.VisualisePostProcessing(postProcessing);

            return generated;
        }

        #endregion
    }
}
