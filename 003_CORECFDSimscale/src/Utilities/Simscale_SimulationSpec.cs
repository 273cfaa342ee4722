/*
 * Builds one SimScale simulation spec for a single wind direction of a compiled case. The spec is
 * either an incompressible LBM external-flow analysis or a pedestrian wind-comfort analysis.
 * DefineSimulationSpec first creates a rotated flow-domain box and a mesh-region box as geometry
 * primitives through the SimulationsApi, and returns false if either call throws. It then builds
 * probe, force and three groups of transient, averaged and snapshot result controls; for each
 * group the private helpers upload volume boxes and cutting planes as primitives and look up
 * surface entity names. The entities dictionary maps case names to the names the spec refers to.
 * The index argument selects the wind direction, so every per-direction list in the case must have
 * an entry at that index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SimScale.Sdk.Client;
using SimScale.Sdk.Api;
using SimScale.Sdk.Model;
using CORE.Library.Geometries;
using CORE.Library.Units;
using CORE.CFD.Kernel;
using static CORE.CFD.Kernel.Utilities;
using NLog;

namespace CORE.CFD.Simscale.Utilities
{
    /// <summary>
    /// Holds only static methods. DefineSimulationSpec is the single public one; the four private
    /// helpers create geometry primitives or look up entity names and hand the resulting ids and
    /// names back through out parameters.
    /// </summary>
    class Simscale_SimulationSpec
    {
        /// <summary>
        /// Returns false with simulationSpec set to null only when creating the flow-domain box or
        /// the mesh-region box throws ApiException; message then holds the formatted API error.
        /// Later upload failures are logged inside the helpers and do not stop the build, so the
        /// returned spec can lack some cutting planes or boxes. Exceptions other than ApiException,
        /// such as an index outside a per-direction list, propagate to the caller. On success
        /// message holds the final success text.
        /// </summary>
        public static bool DefineSimulationSpec(CaseCompiled caseCompiled, bool isPedestrianComfort, bool isAdditionalScenario, string runName, int index, SimulationsApi simulationApi, string projectId,
            Guid? geometryId, Dictionary<string,Guid?> probeTableIds, Dictionary<string,string> entities, List<Guid?> inletVelocityTables, Logger logger,
            out SimulationSpec simulationSpec, out string message)
        {
            // Variable to indicate target duration of simulation in seconds.
            int iterMax = 20000;
            // Resolution is tested again for the duration multiplier, every write control and the
            // mesh fineness. Medium maps to moderate settings, High and VeryHigh both map to high
            // or fine settings, and any other value keeps the coarse default.
            Resolution resolution = caseCompiled.Domain.Settings.Resolution;
            // x0 takes the downstream length and x1 the upstream one. The domain box below reaches
            // x1 behind the origin and x0 ahead of it along X. The comfort wind tunnel receives
            // both as separate lengths.
            decimal x0 = (decimal)caseCompiled.Domain.Downstream;
            decimal x1 = (decimal)caseCompiled.Domain.Upstream;
            // Half of the domain width, so that the box spans it equally on both sides of the
            // origin; a width of 400 gives 200 on each side.
            decimal y0y1 = (decimal)(caseCompiled.Domain.Width / 2.0);
            decimal z1 = (decimal)caseCompiled.Domain.Height;
            // Angle of the selected wind direction. It sets the rotation of the flow-domain box
            // and of the cutting planes, so WindDirections must contain an entry at index.
            decimal angle = (decimal)caseCompiled.Domain.Settings.WindDirections[index].Angle;

            // The multiplier scales the flow-through time in the duration below and is also passed
            // to the wind-comfort simulation control. A finer resolution therefore gets a longer
            // run: 3.0 instead of 2.0.
            double tImultiplier = 2.0;
            // Higher resolution
            if (resolution == Resolution.Medium || resolution == Resolution.High || resolution == Resolution.VeryHigh)
            {
                tImultiplier = 3.0;
            }

            // Starting at 10 means the loop yields the smaller of 10 and every VrefTop value it
            // reads. If the only inlet has VrefTop 8 for this direction, vRefLowest becomes 8; if
            // it has 12, vRefLowest stays 10.
            double vRefLowest = 10.0;
            // zId selects which VrefTop entry is read. It starts as the direction index.
            int zId = index;
            double z0lowest = 0.1;
    
            // Getting lowest vRef and z0 values if not the same for all directions.
            foreach (BoundaryCondition bc in caseCompiled.Domain.BoundaryConditions)
            {
                // A VrefTop list with a single entry applies to all directions. Once such a
                // boundary condition is met, zId becomes 0 and stays 0 for the remaining boundary
                // conditions in the loop.
                if (bc.VrefTop.Count == 1)
                {
                    zId = 0;
                }
                // Every boundary condition must have a VrefTop entry at zId, including ones that
                // are not inlets, or the indexer throws.
                if (bc.VrefTop[zId] < vRefLowest)
                {
                    vRefLowest = bc.VrefTop[zId];
                }
                // Each boundary condition overwrites z0lowest, so the value that remains comes
                // from the last one in the list. A single-entry list is used for every direction;
                // otherwise the entry at index is taken. The value sets the ground wall roughness
                // further down.
                if (bc.z0.Count == 1)
                {
                    z0lowest = bc.z0[0];
                }
                else
                {
                    z0lowest = bc.z0[index];
                }
            }

            // The shifted origin is the centre for the flow-domain box, the mesh region, the
            // volume boxes, the force centre and the rotation of cutting planes. Cutting planes
            // are moved by MoveVector on their own before they are rotated about it.
            Vertex origin = caseCompiled.Domain.Geometry.Origin + caseCompiled.Domain.Geometry.MoveVector;

            // Min Z values for bounding boxes
            decimal rotatableMinZ = (decimal)Math.Min(caseCompiled.Domain.Geometry.Origin.Z, caseCompiled.Domain.Geometry.Min.Z);

            // Max Z-value for bounding boxes
            decimal cutoffMaxZ = (decimal)Math.Max(caseCompiled.Domain.Height, caseCompiled.Domain.Geometry.Origin.Z + caseCompiled.Domain.Height); 

            // Setup Time Parameters
            DimensionalTime duration = new DimensionalTime((decimal)Math.Round(tImultiplier * (caseCompiled.Domain.Length / vRefLowest)));
            // duration above is round(tImultiplier × Length / vRefLowest). For example, Length
            // 1000 and vRefLowest 10 give 200 with multiplier 2, or 300 with multiplier 3.
            // simTimestep only wraps the fixed iterMax value of 20000 and is passed as the last
            // argument of the fluid control and the first of the wind-comfort control.
            DimensionalTime simTimestep = new DimensionalTime((decimal)iterMax);
            
            // The flow-domain box spans origin.X − upstream to origin.X + downstream, origin.Y ±
            // half width, and rotatableMinZ to cutoffMaxZ. It is then turned about the shifted
            // origin by the angle built below.
            string rotatableCartesianBoxType = "ROTATABLE_CARTESIAN_BOX";
            DimensionalVectorLength rotDomainMin = new DimensionalVectorLength(new DecimalVector((decimal)origin.X - x1, (decimal)origin.Y - y0y1, rotatableMinZ));
            DimensionalVectorLength rotDomainMax = new DimensionalVectorLength(new DecimalVector((decimal)origin.X + x0, (decimal)origin.Y + y0y1, cutoffMaxZ));
            DimensionalVectorLength rotCenter = new DimensionalVectorLength(new DecimalVector((decimal)origin.X, (decimal)origin.Y, (decimal)origin.Z));
            // The box rotates about Z by −(angle) − 90 degrees. For example, a direction angle of
            // 0 gives −90 and an angle of 90 gives −180.
            DimensionalVectorAngle rotAngle = new DimensionalVectorAngle(new DecimalVector(0, 0, -(angle) - 90));
            RotatableCartesianBox frame = new RotatableCartesianBox(rotatableCartesianBoxType, name: "External Flow Domain", 
                min: rotDomainMin, max: rotDomainMax, center: rotCenter, angles: rotAngle);
            
            Guid? geometryPrimitiveId;
            // The primitive id returned here becomes the geometry of the external-flow analysis.
            // On failure both out parameters are set before returning, as C# requires.
            try
            {
                geometryPrimitiveId = simulationApi.CreateGeometryPrimitive(projectId, frame).GeometryPrimitiveId;
            }
            catch (ApiException e)
            {
                simulationSpec = null;
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                return false;
            }

            // message is overwritten by each later step, so only the last text survives to the
            // caller.
            message = string.Format("Successfully created External Flow Domain: {0}.", geometryPrimitiveId);
            logger.Info(message);

            // Parameters for Mesh Region with default settings.
            decimal meshBoxWidth = (decimal)50, meshBoxLength = (decimal)50, meshBoxMaxHeight = (decimal)100;

            // Uses the first GeometryBoundingBox or LevelAboveGround refinement geometry for this
            // direction. The 50 x 50 x 100 defaults stay when there is none, and also when the list
            // for this direction is empty.
            if (caseCompiled.Domain.Geometry.RefinementGeometries.Count > 0 && caseCompiled.Domain.Geometry.RefinementGeometries[index].Count > 0)
            {
                RefinementGeometry wtRefGeom = null;
                for (int i=0;i<caseCompiled.Domain.Geometry.RefinementGeometries[index].Count;i++)
                {
                    RefinementGeometry tmpGeom = caseCompiled.Domain.Geometry.RefinementGeometries[index][i];
                    if (tmpGeom.Type == RefinementGeometryType.GeometryBoundingBox || tmpGeom.Type == RefinementGeometryType.LevelAboveGround)
                    {
                        wtRefGeom = tmpGeom;
                        break;
                    }
                }
                if (wtRefGeom != null)
                {
                    // Width sets the X extent, Length the Y extent and Height the height above
                    // rotatableMinZ of the mesh region built below.
                    meshBoxWidth = (decimal)wtRefGeom.Width;
                    meshBoxLength = (decimal) wtRefGeom.Length;
                    meshBoxMaxHeight = (decimal)wtRefGeom.Height;
                }
            }
            
            string localCartesianBoxType = "LOCAL_CARTESIAN_BOX";
            LocalCartesianBox.OrientationReferenceEnum localCartesianBoxReference = LocalCartesianBox.OrientationReferenceEnum.GEOMETRY;
            
            // The mesh region is centred on the shifted origin. Z runs from min(rotatableMinZ, 0)
            // to max(rotatableMinZ + height, 5). With the defaults, origin (0, 0) and
            // rotatableMinZ −2, the box runs from (−25, −25, −2) to (25, 25, 98). Its orientation
            // references the geometry, unlike the post-processing boxes, which reference the flow
            // domain.
            DimensionalVectorLength localDomainMin = new DimensionalVectorLength(new DecimalVector((decimal)origin.X - meshBoxWidth / (decimal)2.0, (decimal)origin.Y - meshBoxLength / (decimal)2.0, Math.Min(rotatableMinZ, 0)));
            DimensionalVectorLength localDomainMax = new DimensionalVectorLength(new DecimalVector((decimal)origin.X + meshBoxWidth / (decimal)2.0, (decimal)origin.Y + meshBoxLength / (decimal)2.0, Math.Max(rotatableMinZ + meshBoxMaxHeight, 5)));
          
            LocalCartesianBox cartBoxLocal= new LocalCartesianBox(localCartesianBoxType, name: "Mesh Region",
                orientationReference: localCartesianBoxReference, min: localDomainMin, max: localDomainMax);
            

            Guid? boxId;
            try
            {
                // If this call fails, the flow-domain primitive created above is left in the
                // project. The method returns false without a spec.
                boxId = simulationApi.CreateGeometryPrimitive(projectId, cartBoxLocal).GeometryPrimitiveId;
            }
            catch (ApiException e)
            {
                simulationSpec = null;
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                return false;
            }

            message = string.Format("Successfully created Mesh Region: {0}.", boxId);
            logger.Info(message);

            // Setup Post-Processors, Probe Points and Force Regions here
            List<ProbePointsResultControl> probePointsResultControls = new List<ProbePointsResultControl>();
            // postProcessors is reused as a scratch list. Each section below replaces it with its
            // own filtered query.
            List<PostProcessingGeometry> postProcessors = new List<PostProcessingGeometry>();
            string probeName = "";

            // Post-processor for time-averaged is equal to 20% of the averaged time under normal 'mean speedup'
            double percentageOfTime = 0.2; 

            // One write control serves all probe controls. It is coarse by default, high for High
            // and VeryHigh, and moderate for Medium.
            OneOfProbePointsResultControlWriteControl probePointsResultControlWriteControl = new CoarseResolution("COARSE_RESOLUTION");
            if (resolution == Resolution.High || resolution == Resolution.VeryHigh)
            {
                probePointsResultControlWriteControl = new HighResolution("HIGH_RESOLUTION");
            }
            if (resolution == Resolution.Medium)
            {
                probePointsResultControlWriteControl = new ModerateResolution("MODERATE_RESOLUTION");
            }

            // Each probe table key is matched against the names of ProbePoints post-processors by
            // substring. One post-processor can therefore match several keys and be added once per
            // key.
            if (probeTableIds.Count > 0)
            {
                foreach (KeyValuePair<string, Guid?> pair in probeTableIds)
                {
                    probeName = pair.Key;
                    postProcessors = caseCompiled.PostProcessors.Where(pp => (pp.Type == PostProcessingType.ProbePoints) 
                        && (pp.Name.Contains(probeName))).ToList();
                    for (int i = 0; i < postProcessors.Count; i++)
                    {
                        PostProcessingGeometry postProcessor = postProcessors[i];

                        // Names get an index suffix only when a key matches more than one
                        // post-processor. Key "P" with two matches yields "P0" and "P1"; with one
                        // match the control is named "P".
                        if (postProcessors.Count > 1)
                        {
                            string iStr = i.ToString();
                            probeName = pair.Key + iStr;
                        }

                        // Each probe control averages over its own post-processor's
                        // FractionFromEnd, not the 0.2 default.
                        percentageOfTime = postProcessor.FractionFromEnd;
                        // Every control created for a key points at that key's table id, so all
                        // matching post-processors share the same tabulated probe locations.
                        probePointsResultControls.Add(new ProbePointsResultControl("PROBE_POINTS", probeName, 
                            probePointsResultControlWriteControl, (decimal)percentageOfTime,
                            true, null, new TableDefinedProbeLocations("TABULAR", pair.Value)));
                    }
                }
            }

            List<OneOfFluidResultControlsForcesMoments> forcesMomentsResultControls = new List<OneOfFluidResultControlsForcesMoments>();
            // One ForcesMoments control is made per post-processor. All of them share a write
            // control chosen by the same resolution rule as the probes.
            postProcessors = caseCompiled.PostProcessors.Where(t => t.Type == PostProcessingType.ForcesMoments).ToList();
            if (postProcessors.Count > 0)
            {
                string postProcessorName = "";
                string surface = "";
                DecimalVector centerOfLift = new DecimalVector(default(decimal), default(decimal), default(decimal));
                OneOfForcesMomentsResultControlWriteControl forcesMomentsWriteControl = new CoarseResolution("COARSE_RESOLUTION");
                if (resolution == Resolution.High || resolution == Resolution.VeryHigh)
                {
                    forcesMomentsWriteControl = new HighResolution("HIGH_RESOLUTION");
                }
                if (resolution == Resolution.Medium)
                {
                    forcesMomentsWriteControl = new ModerateResolution("MODERATE_RESOLUTION");
                }
                foreach (PostProcessingGeometry postProcessor in postProcessors)
                {                    
                    postProcessorName = postProcessor.Name;
                    surface = postProcessor.Surface;
                    
                    // Center of Lift for Force Region is set to z=0 if nothing else.
                    centerOfLift = new DecimalVector((decimal)origin.X, (decimal)origin.Y, 0);
                    // The centre of lift defaults to the shifted origin at z = 0. A given
                    // CenterPoint replaces it after being shifted by MoveVector only, because it
                    // is an absolute point.
                    percentageOfTime = postProcessor.FractionFromEnd;
                    Vertex postProcessorCenterPoint = postProcessor.CenterPoint;
                    if (postProcessorCenterPoint != null)
                    {
                        postProcessorCenterPoint = postProcessorCenterPoint + caseCompiled.Domain.Geometry.MoveVector;
                        centerOfLift = new DecimalVector((decimal)postProcessorCenterPoint.X, (decimal)postProcessorCenterPoint.Y, (decimal)postProcessorCenterPoint.Z);
                    }
                    List<string> surfaces = new List<string>();
                    // A surface name missing from entities leaves the list empty. The control is
                    // still added, with an empty topological reference.
                    if (entities.ContainsKey(surface))
                    {
                        surfaces.Add(entities[surface]);
                    }
                    forcesMomentsResultControls.Add(
                            new ForcesMomentsResultControl("FORCES_AND_MOMENTS", postProcessorName, 
                                new DimensionalVectorLength(centerOfLift), forcesMomentsWriteControl, (decimal)percentageOfTime,
                                true, false, new TopologicalReference(surfaces)));
                }
            }

            // These accumulators collect primitive ids and entity names for one result group. They
            // are reset before the averaged and snapshot groups so that groups do not share planes
            // or surfaces.
            List<Guid?> forceMomentGeometryUploads = new List<Guid?>();
            List<Guid?> cuttingPlaneUploads = new List<Guid?>();
            List<string> surfaceResultsEntityNames = new List<string>();
            List<string> entitiesFound = new List<string>();
            bool snapshotNameFilterCloud = false;
            bool snapshotNameFilterScreenshot = false;
            
            // Generate SurfaceResults
            postProcessors = caseCompiled.PostProcessors.Where(t => t.ResultType == ResultType.Transient).ToList();
            // The group's fraction starts at 0.2 and rises to the largest FractionFromEnd among
            // the transient post-processors. Fractions 0.1 and 0.35 give 0.35; 0.1 alone leaves
            // 0.2.
            percentageOfTime = 0.2;
            foreach (PostProcessingGeometry postProcessor in postProcessors)
            {
                // Generating Geometry: Post Processors like Zone or Volume.
                generateGeometryPrimitive(simulationApi, projectId, caseCompiled, origin, index, postProcessor,
                    isPedestrianComfort, logger,
                    out forceMomentGeometryUploads, out message);
                
                // The helper assigns its out list before any API call, so it is never null here
                // even when the helper returns false. Its return value is not checked; only the
                // collected ids matter.
                if (forceMomentGeometryUploads.Count > 0)
                {
                    cuttingPlaneUploads.AddRange(forceMomentGeometryUploads);
                }

                // generateSurfaceResults returns true on every path, so hasSurfaceResults never
                // blocks the fraction update below.
                bool hasSurfaceResults = generateSurfaceResults(postProcessor, entities, logger,
                    out entitiesFound, out message);

                if (entitiesFound.Count > 0)
                {
                    surfaceResultsEntityNames.AddRange(entitiesFound);
                }

                if (hasSurfaceResults && postProcessor.FractionFromEnd > percentageOfTime)
                {
                    percentageOfTime = postProcessor.FractionFromEnd;
                }
            }

            TopologicalReference snapShotResultSurfaceCloud = null;
            // The cloud filter is switched on only when at least one surface entity name was
            // found. The names are copied into a new list for the reference.
            if (surfaceResultsEntityNames != null && surfaceResultsEntityNames.Count > 0)
            {
                snapshotNameFilterCloud = true;
                snapShotResultSurfaceCloud = new TopologicalReference(new List<string>(surfaceResultsEntityNames));
            }

            // Default Cutting Plane in external domain.
            if (!isPedestrianComfort && cuttingPlaneUploads.Count == 0)
            {
                // This fallback runs only for external flow and only when no transient
                // post-processor produced a primitive. It uploads the middle Y plane of each
                // cutting-plane post-processor that has Y planes for this direction.
                postProcessors = caseCompiled.PostProcessors.Where(pp => pp.Type == PostProcessingType.CuttingPlane).ToList();
                foreach (PostProcessingGeometry postProcessor in postProcessors)
                {
                    // PlanesY must contain an entry at index for every cutting-plane
                    // post-processor, or the indexer throws.
                    if (postProcessor.PlanesY[index].Count > 0)
                    {
                        Guid? defaultCuttingPlane;
                        GenerateYPlaneWhenEmpty(postProcessor, index, simulationApi, projectId, origin, 
                            isPedestrianComfort, logger, out defaultCuttingPlane, out message);
                        if (defaultCuttingPlane.HasValue)
                        {
                            cuttingPlaneUploads.Add(defaultCuttingPlane);
                        }
                    }
                }
            }

            // An empty plane list is replaced by null, so the result control carries no plane
            // references. The screenshot flag stays false in that case.
            if (cuttingPlaneUploads.Count > 0)
            {
                snapshotNameFilterScreenshot = true;
            }
            else
            {
                cuttingPlaneUploads = null;
            }

            // The write control follows the same resolution mapping as the probe and force
            // controls.
            OneOfTransientResultControlWriteControl transientResultControlWriteControl = new CoarseResolution("COARSE_RESOLUTION");
            if (resolution == Resolution.High || resolution == Resolution.VeryHigh)
            {
                transientResultControlWriteControl = new HighResolution("HIGH_RESOLUTION");
            }
            if (resolution == Resolution.Medium)
            {
                transientResultControlWriteControl = new ModerateResolution("MODERATE_RESOLUTION");
            }
            // The transient control combines the group's fraction, both snapshot flags, the
            // surface reference and the plane ids gathered above.
            TransientResultControl transientResultControl = new TransientResultControl("TRANSIENT",
                    transientResultControlWriteControl, 
                    (decimal)percentageOfTime, snapshotNameFilterScreenshot, snapshotNameFilterCloud,
                    snapShotResultSurfaceCloud, cuttingPlaneUploads);

            // Generate Surface Results for Ensemble
            forceMomentGeometryUploads = new List<Guid?>();
            // The averaged group repeats the transient steps: primitives, surface names, the
            // fraction rising from 0.2, and the default middle plane. It uses its own fresh
            // accumulators.
            cuttingPlaneUploads = new List<Guid?>();
            surfaceResultsEntityNames = new List<string>();
            entitiesFound = new List<string>();
            snapshotNameFilterCloud = false;
            snapshotNameFilterScreenshot = false;

            postProcessors = caseCompiled.PostProcessors.Where(t => t.ResultType == ResultType.Averaged).ToList();
            percentageOfTime = 0.2;
            foreach (PostProcessingGeometry postProcessor in postProcessors)
            {
                // Generating Geometry: Post Processors like Zone or Volume.
                generateGeometryPrimitive(simulationApi, projectId, caseCompiled, origin, index, postProcessor,
                    isPedestrianComfort, logger,
                    out forceMomentGeometryUploads, out message);
                
                if (forceMomentGeometryUploads.Count > 0)
                {
                    cuttingPlaneUploads.AddRange(forceMomentGeometryUploads);
                }

                bool hasSurfaceResults = generateSurfaceResults(postProcessor, entities, logger,
                    out entitiesFound, out message);

                if (entitiesFound.Count > 0)
                {
                    surfaceResultsEntityNames.AddRange(entitiesFound);
                }

                if (hasSurfaceResults && postProcessor.FractionFromEnd > percentageOfTime)
                {
                    percentageOfTime = postProcessor.FractionFromEnd;
                }
            }

            TopologicalReference snapShotEnsembleResultSurfaceCloud = null;
            if (surfaceResultsEntityNames != null && surfaceResultsEntityNames.Count > 0)
            {
                snapshotNameFilterCloud = true;
                snapShotEnsembleResultSurfaceCloud = new TopologicalReference(new List<string>(surfaceResultsEntityNames));
            }

            // Default Cutting Plane in external domain.
            if (!isPedestrianComfort && cuttingPlaneUploads.Count == 0)
            {
                postProcessors = caseCompiled.PostProcessors.Where(pp => pp.Type == PostProcessingType.CuttingPlane).ToList();
                foreach (PostProcessingGeometry postProcessor in postProcessors)
                {
                    if (postProcessor.PlanesY[index].Count > 0)
                    {
                        Guid? defaultCuttingPlane;
                        GenerateYPlaneWhenEmpty(postProcessor, index, simulationApi, projectId, origin, 
                            isPedestrianComfort, logger, out defaultCuttingPlane, out message);
                        if (defaultCuttingPlane.HasValue)
                        {
                            cuttingPlaneUploads.Add(defaultCuttingPlane);
                        }
                    }
                }
            }

            if (cuttingPlaneUploads.Count > 0)
            {
                snapshotNameFilterScreenshot = true;
            }
            else
            {
                cuttingPlaneUploads = null;
            }

            // The averaging sampling interval follows the same resolution mapping as the other
            // write controls.
            OneOfStatisticalAveragingResultControlV2SamplingInterval statisticalAveragingV2WriteControl = new CoarseResolution("COARSE_RESOLUTION");
            if (resolution == Resolution.High || resolution == Resolution.VeryHigh)
            {
                statisticalAveragingV2WriteControl = new HighResolution("HIGH_RESOLUTION");
            }
            if (resolution == Resolution.Medium)
            {
                statisticalAveragingV2WriteControl = new ModerateResolution("MODERATE_RESOLUTION");
            }

            // The averaging control takes the averaged group's fraction, flags, surface reference
            // and plane ids. Its argument order differs from the transient control: the fraction
            // comes before the write control.
            StatisticalAveragingResultControlV2 statisticalAveragingResultControlV2 = new StatisticalAveragingResultControlV2("STATISTICAL_AVERAGING_V2", 
                (decimal)percentageOfTime, statisticalAveragingV2WriteControl,
                snapshotNameFilterScreenshot, snapshotNameFilterCloud,
                snapShotEnsembleResultSurfaceCloud, cuttingPlaneUploads);


            // Generate Surface Results for Ensemble - FULL
            forceMomentGeometryUploads = new List<Guid?>();
            // The snapshot group again starts from fresh accumulators. percentageOfTime is not
            // reset here because the snapshot control below takes no fraction.
            cuttingPlaneUploads = new List<Guid?>();
            surfaceResultsEntityNames = new List<string>();
            entitiesFound = new List<string>();
            snapshotNameFilterCloud = false;
            snapshotNameFilterScreenshot = false;
            
            postProcessors = caseCompiled.PostProcessors.Where(t => t.ResultType == ResultType.Snapshot).ToList();
            foreach (PostProcessingGeometry postProcessor in postProcessors)
            {
                // Generating Geometry: Post Processors like Zone or Volume.
                generateGeometryPrimitive(simulationApi, projectId, caseCompiled, origin, index, postProcessor,
                    isPedestrianComfort, logger,
                    out forceMomentGeometryUploads, out message);
                
                if (forceMomentGeometryUploads.Count > 0)
                {
                    cuttingPlaneUploads.AddRange(forceMomentGeometryUploads);
                }

                // Only the out list is used here. The return value and message of the surface
                // lookup are discarded.
                generateSurfaceResults(postProcessor, entities, logger,
                    out entitiesFound, out message);

                if (entitiesFound.Count > 0)
                {
                    surfaceResultsEntityNames.AddRange(entitiesFound);
                }
            }

            TopologicalReference snapShotEnsembleFullResultSurfaceCloud = null;
            if (surfaceResultsEntityNames != null && surfaceResultsEntityNames.Count > 0)
            {
                snapshotNameFilterCloud = true;
                snapShotEnsembleFullResultSurfaceCloud = new TopologicalReference(new List<string>(surfaceResultsEntityNames));
            }

            // Default Cutting Plane in external domain.
            if (!isPedestrianComfort && cuttingPlaneUploads.Count == 0)
            {
                postProcessors = caseCompiled.PostProcessors.Where(pp => pp.Type == PostProcessingType.CuttingPlane).ToList();
                foreach (PostProcessingGeometry postProcessor in postProcessors)
                {
                    if (postProcessor.PlanesY[index].Count > 0)
                    {
                        Guid? defaultCuttingPlane;
                        GenerateYPlaneWhenEmpty(postProcessor, index, simulationApi, projectId, origin, 
                            isPedestrianComfort, logger, out defaultCuttingPlane, out message);
                        if (defaultCuttingPlane.HasValue)
                        {
                            cuttingPlaneUploads.Add(defaultCuttingPlane);
                        }
                    }
                }
            }

            if (cuttingPlaneUploads.Count > 0)
            {
                snapshotNameFilterScreenshot = true;
            }
            else
            {
                cuttingPlaneUploads = null;
            }

            // The snapshot control takes only the flags, the surface reference and the plane ids,
            // which may be null.
            SnapshotResultControl snapshotResultControl = new SnapshotResultControl("SNAPSHOT", 
                snapshotNameFilterScreenshot, snapshotNameFilterCloud, snapShotEnsembleFullResultSurfaceCloud, cuttingPlaneUploads);
   

            // The ground uses aerodynamic roughness equal to z0lowest, the z0 of the last boundary
            // condition read in the opening loop.
            OneOfNoSlipVBCNoSlipWallRoughnessType noSlipType = new NoSlipWallAerodynamicRoughness("NO_SLIP_WALL_AERODYNAMIC_ROUGHNESS", new DimensionalLength((decimal)z0lowest));

            // Velocity BC 
            FixedMagnitudeVBC velocityMagnitudeBC = null;
            TurbulenceIntensityTIBC turbulenceIntensityTIBC = null;

            // If noe velocityinlettable is found use lowest vRef from domain settings.
            if (inletVelocityTables.Count == 0)
            {
                // Without inlet tables the inlet speed is a constant. It starts at 10 and is
                // replaced by the Vref of each atmBoundaryLayerInlet in turn, so the last such
                // inlet in the list decides.
                decimal vRef = (decimal)10.0;
                foreach (BoundaryCondition bc in caseCompiled.Domain.BoundaryConditions)
                {
                    if (bc.Type == BoundaryType.atmBoundaryLayerInlet)
                    {
                        vRef = (decimal)bc.Vref;
                    }
                }

                velocityMagnitudeBC = new FixedMagnitudeVBC("FIXED_VALUE_NO_EXPRESSION",
                    new DimensionalFunctionSpeed(new ConstantFunction("CONSTANT", vRef)));
                // In the constant case, turbulence intensity is a fixed 0.01.
                turbulenceIntensityTIBC = new TurbulenceIntensityTIBC("FIXED_VALUE",
                    new DimensionalFunctionDimensionless(new ConstantFunction("CONSTANT", (decimal)0.01)));
            }
            // Otherwise, tabulated value velocity and turbulenceintensity for inlet is used.
            else
            {
                // With tables, the entry at index must exist. Both functions read the same table
                // with column 1 as height in metres; velocity comes from column 2 and turbulence
                // intensity from column 3. Heights outside the table use the nearest end value,
                // given the FORCEPLATEAU option.
                velocityMagnitudeBC = new FixedMagnitudeVBC("FIXED_VALUE_NO_EXPRESSION",
                    new DimensionalFunctionSpeed(new TableDefinedFunction("TABLE_DEFINED", "Velocity Inlet", inletVelocityTables[index],
                                    new List<int?>() { 2 },new List<TableFunctionParameter>() { new TableFunctionParameter(1, "HEIGHT", "m") },","
                                    , TableDefinedFunction.OutOfBoundsEnum.FORCEPLATEAU)));
                turbulenceIntensityTIBC = new TurbulenceIntensityTIBC("FIXED_VALUE",
                    new DimensionalFunctionDimensionless(new TableDefinedFunction("TABLE_DEFINED", "Turbulence Intensity Inlet",
                                        inletVelocityTables[index],new List<int?>() { 3 }, new List<TableFunctionParameter>() { new TableFunctionParameter(1, "HEIGHT", "m") },","
                                        , TableDefinedFunction.OutOfBoundsEnum.FORCEPLATEAU)));
            }

            // Automesh fineness is coarse by default, moderate for Medium, and fine for High and
            // VeryHigh. It is used only by the external-flow branch; the comfort branch picks its
            // own fineness.
            OneOfPacefishAutomeshNewFineness automeshFineness = new PacefishFinenessCoarse("COARSE"); 
            if (resolution == Resolution.Medium)
            {
                automeshFineness =
                    new PacefishFinenessModerate("MODERATE"); 
            }
            if (resolution == Resolution.High || resolution == Resolution.VeryHigh)
            {
                automeshFineness =
                    new PacefishFinenessFine("FINE");
            }

            List<OneOfAdvancedModellingPorousObjects> porousTrees = new List<OneOfAdvancedModellingPorousObjects>();
            string porousTreeNameLong;
            string porousTreeName;
            string porousTreeType;
            double porousTreeHeight;
            double porousTreeDragCoefficient;
            double porousTreeLAD;
            List<string> porousTreeEntities;
            OneOfPorousTreeTreeType oneOfPorousTreeTreeType;
            PorousTree porousTree;
            foreach (Vegetation vegetation in caseCompiled.Vegetations)
            {
                porousTreeNameLong = vegetation.Attributes.Name;
                // The short tree name is the part after the last underscore, cut to 12 characters.
                // For example, "Veg_Zone_ParkTreesNorth" becomes "ParkTreesNor". A name without an
                // underscore is used whole before the cut.
                string[] porousTreeNameSplit = porousTreeNameLong.Split('_');
                porousTreeName = porousTreeNameSplit[porousTreeNameSplit.Length - 1];
                porousTreeName = porousTreeName.Substring(0, (Math.Min(porousTreeName.Length, 12))); // SimScale allows for max. 12 char-long user defined name for porous trees
                porousTreeType = vegetation.Attributes.TreeType;
                porousTreeHeight = vegetation.Attributes.TreeHeight;
                porousTreeDragCoefficient = vegetation.Attributes.DragCoefficient;
                porousTreeLAD = vegetation.Attributes.SummerLAD;
                porousTreeEntities = new List<string>();
                // Only vegetation whose full name is a key in entities becomes a porous tree; any
                // other vegetation is skipped without a message.
                if (entities.ContainsKey(porousTreeNameLong))
                {
                    porousTreeEntities.Add(entities[porousTreeNameLong]);
                    oneOfPorousTreeTreeType = null;
                    // Tree types are matched as exact, case-sensitive strings. Any other type
                    // leaves the tree type null, and the porous tree is still added.
                    if (porousTreeType == "PlaneTree")
                    {
                        oneOfPorousTreeTreeType = new PlaneTree("PLANE_TREE", new DimensionalLength((decimal)porousTreeHeight));
                    }
                    else if (porousTreeType == "Oak")
                    {
                        oneOfPorousTreeTreeType = new Oak("OAK", new DimensionalLength((decimal)porousTreeHeight));
                    }
                    else if (porousTreeType == "Sycamore")
                    {
                        oneOfPorousTreeTreeType = new Sycamore("SYCAMORE", new DimensionalLength((decimal)porousTreeHeight));
                    }
                    else if (porousTreeType == "SilverBirch")
                    {
                        oneOfPorousTreeTreeType = new SilverBirch("SILVER_BIRCH", new DimensionalLength((decimal)porousTreeHeight));
                    }
                    else if (porousTreeType == "Chestnut")
                    {
                        oneOfPorousTreeTreeType = new Chestnut("CHESTNUT", new DimensionalLength((decimal)porousTreeHeight));
                    }
                    else if (porousTreeType == "Custom")
                    {
                        oneOfPorousTreeTreeType = new CustomTree("CUSTOM_TREE", (decimal)porousTreeLAD, 
                            new DimensionalLength((decimal)porousTreeHeight), (decimal)porousTreeDragCoefficient);
                    }
                    // The porous tree gets an empty id list as its last argument. The same porous
                    // list feeds both analysis branches.
                    porousTree = new PorousTree("POROUS_TREE", porousTreeName, oneOfPorousTreeTreeType, 
                        new TopologicalReference(porousTreeEntities), new List<Guid?>());
                    porousTrees.Add(porousTree);
                }
            }

            OneOfIncompressibleMaterialViscosityModel viscosityModel;
            DimensionalDensity densityIncompMaterial;
            DimensionalTemperature temperatureIncompMaterial;
            DimensionalMolarMass molarMass;

            // Conditional between External Flow or Pedestrian Comfort SimulationSpec has to start here.
            if (!isPedestrianComfort )
            {
                // External flow uses the flow-domain primitive as its geometry, the original
                // k-epsilon turbulence model, and air as an incompressible material with fixed
                // properties.
                string incomprPacefishSimType = "INCOMPRESSIBLE_PACEFISH";
                Guid? incomprPacefishGeometry = geometryPrimitiveId;
                IncompressiblePacefish.TurbulenceModelEnum? incomprTurbulenceModel = IncompressiblePacefish.TurbulenceModelEnum.KEPSILONORIGINAL;
                string fluidMaterialType = "INCOMPRESSIBLE";
                string nameIncompMaterial = "Air";

                viscosityModel = new NewtonianViscosityModel("NEWTONIAN", new DimensionalKinematicViscosity((decimal)0.00001529));
                densityIncompMaterial = new DimensionalDensity((decimal)1.1965);
                temperatureIncompMaterial = new DimensionalTemperature((decimal)293.15,
                        DimensionalTemperature.UnitEnum.K);
                molarMass = new DimensionalMolarMass((decimal)28.97);
                    
                IncompressibleMaterial fluidMaterialIncomp = new IncompressibleMaterial(fluidMaterialType, name: nameIncompMaterial, viscosityModel: viscosityModel,
                    density: densityIncompMaterial, temperature: temperatureIncompMaterial, molarMass: molarMass);

                // The six boundaries are passed in the order inlet, outlet, two sides, ground and
                // top. Only the ground is no-slip with roughness; the sides and top are slip
                // walls.
                VelocityInletBC velocityInletBC = new VelocityInletBC("VELOCITY_INLET_V3", "Velocity inlet (A)", 
                    velocity: velocityMagnitudeBC, turbulenceIntensity: turbulenceIntensityTIBC, 
                    dissipationType: new AutomaticOmegaDissipation("AUTOMATIC_DISSIPATION"));
                PressureOutletBC pressureOutletBC = new PressureOutletBC("PRESSURE_OUTLET_V30", "Pressure outlet (B)");

                WallBC west = new WallBC("WALL_V34", "Side (C)",
                                velocity: new SlipVBC("SLIP"));
                WallBC east = new WallBC("WALL_V34", "Side (D)",
                    velocity: new SlipVBC("SLIP"));
                WallBC bottom = new WallBC("WALL_V34", "Ground (E)",
                velocity: new NoSlipVBC("NO_SLIP", null, null, null, noSlipType));
                WallBC top = new WallBC("WALL_V34", "Top (F)",
                    velocity: new SlipVBC("SLIP"));

                FlowDomainBoundaries flowDomainBoundaries = new FlowDomainBoundaries(velocityInletBC, pressureOutletBC, west, east, bottom, top);

                // The computed duration is passed as the first argument of the fluid control, and
                // simTimestep as the last. All arguments in between are null.
                DimensionalTime timeStep = duration;

                FluidSimulationControl fluidSimulationControl = new FluidSimulationControl(timeStep, null, null, null, null, null, null, null, null, simTimestep);

                AdvancedModelling advancedModelling = new AdvancedModelling(porousObjects: porousTrees);
                   
                // The external-flow result set includes forces, probes and all three result
                // groups, with an empty field-calculation list.
                FluidResultControls fluidResultControls = new FluidResultControls(null, forcesMomentsResultControls, null, null,
                    probePointsResultControls, new List<OneOfFluidResultControlsFieldCalculations>(),
                    transientResultControl, statisticalAveragingResultControlV2, 
                        snapshotResultControl);

                // The automesh refines inside the mesh-region primitive, through the Region
                // holding boxId, and uses an automatic reference length.
                IncompressiblePacefish incompressiblePacefishSpec = new IncompressiblePacefish(incomprPacefishSimType,
                    incomprPacefishGeometry, 
                    incomprTurbulenceModel, 
                    fluidMaterialIncomp,
                    flowDomainBoundaries, 
                    fluidSimulationControl, 
                    advancedModelling, 
                    fluidResultControls, 
                    new PacefishAutomesh("PACEFISH_AUTOMESH",
                        automeshFineness,
                        null,
                        null,
                        new AutomaticReferenceLength("AUTOMATIC_REFERENCE_LENGTH"),
                        null,
                        new Region("REGION", new List<Guid?> { boxId })
                    ));

                simulationSpec = null;
                // The spec name appends " - Incompressible LBM" to runName. It is created with
                // version string "34.0" and the uploaded CAD geometryId.
                simulationSpec = new SimulationSpec(runName + " - Incompressible LBM", "34.0", geometryId, null, incompressiblePacefishSpec);

                message = string.Format("Successfully created Simulation Spec for: {0}.", runName);
                logger.Info(message);

                
            }
            else
            {
                // The comfort branch takes the region-of-interest size from the case settings.
                // Instead of the flow-domain primitive, it uses a custom wind-tunnel size.
                decimal regionOfInterest = (decimal)caseCompiled.Domain.Settings.RegionOfInterest;
                // The tunnel height adds rotatableMinZ to the domain height, so a lowered geometry
                // base enlarges it. The half width, upstream length and downstream length are
                // passed unchanged.
                WindTunnelSizeCustom windTunnelSize = new WindTunnelSizeCustom("WIND_TUNNEL_SIZE_CUSTOM",
                    new DimensionalLength(z1 + rotatableMinZ), 
                    new DimensionalLength(y0y1),
                    new DimensionalLength(x1), 
                    new DimensionalLength(x0));

                int numberOfDirections = caseCompiled.Domain.Settings.WindDirections.Count;
                Dictionary<Tuple<double,double>,List<double>> windSpeedBuckets = caseCompiled.Domain.Settings.WindSpeedBuckets;
                List<WindRoseVelocityBucket> velocityBucket = new List<WindRoseVelocityBucket>();
                // Each bucket key becomes the bucket's lower and upper values, and the list
                // becomes its per-direction values. Doubles are converted to nullable decimals as
                // the SDK requires.
                foreach(KeyValuePair<Tuple<double, double>, List<double>> pair in windSpeedBuckets)
                {
                    Tuple<double, double> key = pair.Key;
                    List<decimal?> values = pair.Value.ConvertAll(x => (decimal?)x);
                    velocityBucket.Add(new WindRoseVelocityBucket((decimal?)key.Item1, (decimal?)key.Item2, values));
                }

                List<WindRose.ExposureCategoriesEnum> localTerrainPerDirection = new List<WindRose.ExposureCategoriesEnum>();
                // i is reused as the z0 index inside the switch and again as the loop counter for
                // comfort surfaces. exposureCategoryEnum starts as EC5 and carries over between
                // directions.
                int i = index;
                WindRose.ExposureCategoriesEnum exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC5;

                // Only the first atmBoundaryLayerInlet is read. The case must have at least one,
                // or inletBC[0] throws.
                List<BoundaryCondition> inletBC = caseCompiled.Domain.BoundaryConditions.Where(bc => bc.Type == BoundaryType.atmBoundaryLayerInlet).ToList();

                WindRose.WindEngineeringStandardEnum windEngineeringStandardEnum = WindRose.WindEngineeringStandardEnum.EU;

                // Each standard gets its own mapping from z0 to an exposure category, and one
                // category is produced per wind direction. Any unrecognised standard name falls to
                // the EU mapping.
                switch (caseCompiled.SolverSettings.WindEngineeringStandard)
                {
                    case "Dutch_NEN8100":
                        windEngineeringStandardEnum = WindRose.WindEngineeringStandardEnum.NEN8100;
                        for (int j = 0; j < numberOfDirections; j++)
                        {
                            // A direction beyond the z0 list reuses the last z0. With three z0
                            // values and eight directions, directions 3 to 7 all read z0[2].
                            if (j > inletBC[0].z0.Count - 1)
                            {
                                i = inletBC[0].z0.Count - 1;
                            }
                            else
                            {
                                i = j;
                            }

                            double z0 = inletBC[0].z0[i];
                            // The z0 values are compared for exact equality. A value not in the
                            // table keeps the previous direction's category, or EC5 for the first
                            // direction.
                            if (z0 == 0.003)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC6;
                            }
                            else if (z0 == 0.050)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC4;
                            }
                            else if (z0 == 0.300)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC3;
                            }
                            else if (z0 == 1.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC2;
                            }
                            else if (z0 == 2.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC1;
                            }   
                            localTerrainPerDirection.Add(exposureCategoryEnum);
                        }
                        break;
                    // The London mapping differs from the Dutch one only for z0 = 0.003, which
                    // gives EC5 instead of EC6.
                    case "CityOfLondon":
                        windEngineeringStandardEnum = WindRose.WindEngineeringStandardEnum.LONDON;
                        for (int j = 0; j < numberOfDirections; j++)
                        {
                            if (j > inletBC[0].z0.Count - 1)
                            {
                                i = inletBC[0].z0.Count - 1;
                            }
                            else
                            {
                                i = j;
                            }

                            double z0 = inletBC[0].z0[i];
                            if (z0 == 0.003)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC5;
                            }
                            else if (z0 == 0.050)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC4;
                            }
                            else if (z0 == 0.300)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC3;
                            }
                            else if (z0 == 1.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC2;
                            }
                            else if (z0 == 2.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC1;
                            }
                            localTerrainPerDirection.Add(exposureCategoryEnum);
                        }
                        break;
                    // In the AS/NZS mapping both z0 = 1.00 and z0 = 2.00 give EC1.
                    case "Australian_NewZealand_AS_NZS1170_2":
                        windEngineeringStandardEnum = WindRose.WindEngineeringStandardEnum.ASNZS;
                        for (int j = 0; j < numberOfDirections; j++)
                        {
                            if (j > inletBC[0].z0.Count - 1)
                            {
                                i = inletBC[0].z0.Count - 1;
                            }
                            else
                            {
                                i = j;
                            }

                            double z0 = inletBC[0].z0[i];
                            if (z0 == 0.003)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC6;
                            }
                            else if (z0 == 0.050)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC4;
                            }
                            else if (z0 == 0.300)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC3;
                            }
                            else if (z0 == 1.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC1;
                            }
                            else if (z0 == 2.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC1;
                            }
                            localTerrainPerDirection.Add(exposureCategoryEnum);
                        }
                        break;
                    // The EU mapping matches the Dutch one: 0.003 gives EC6, 0.05 EC4, 0.30 EC3,
                    // 1.00 EC2 and 2.00 EC1.
                    default:
                        windEngineeringStandardEnum = WindRose.WindEngineeringStandardEnum.EU;
                        for (int j = 0; j < numberOfDirections; j++)
                        {
                            if (j > inletBC[0].z0.Count - 1)
                            {
                                i = inletBC[0].z0.Count - 1;
                            }
                            else
                            {
                                i = j;
                            }

                            double z0 = inletBC[0].z0[i];
                            if (z0 == 0.003)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC6;
                            }
                            else if(z0 == 0.05)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC4;
                            }
                            else if(z0 == 0.30)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC3;
                            }
                            else if(z0 == 1.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC2;
                            }
                            else if(z0 == 2.00)
                            {
                                exposureCategoryEnum = WindRose.ExposureCategoriesEnum.EC1;
                            }
                            localTerrainPerDirection.Add(exposureCategoryEnum);
                        }
                        break;
                }

                List<PedestrianComfortSurface> comfortSurfaces = new List<PedestrianComfortSurface>();
                postProcessors = caseCompiled.PostProcessors.Where(pp => pp.Type == PostProcessingType.ComfortProjected).ToList();
                // Each ComfortProjected post-processor yields a surface at its Offset height above
                // the ground entity its Surface names. An unknown surface name gives an empty
                // ground reference.
                for (i = 0; i < postProcessors.Count; i++)
                {
                    PostProcessingGeometry postProcessor = postProcessors[i];
                    string surface = postProcessor.Surface;
                    List<string> entityName = new List<string>();
                    if (entities.ContainsKey(surface))
                    {
                        entityName.Add(entities[surface]);
                    }
                    comfortSurfaces.Add(new PedestrianComfortSurface(name: postProcessor.Name, height: new DimensionalLength((decimal)postProcessor.Offset),
                        ground: new GroundRelative("GROUND_RELATIVE", new TopologicalReference(entityName))));
                }
                // Without ComfortProjected post-processors, a single surface is evaluated at an
                // absolute height of 1.5 m.
                if (comfortSurfaces.Count == 0)
                {
                    comfortSurfaces.Add(new PedestrianComfortSurface(name: "Ground Absolute", height: new DimensionalLength((decimal)1.5),
                        ground: new GroundAbsolute("GROUND_ABSOLUTE")));
                }

                // Comfort fineness starts at very coarse rather than coarse. Medium gives
                // moderate, and High or VeryHigh gives fine.
                OneOfWindComfortMeshWindComfortFineness windComfortFineness = new PacefishFinenessVeryCoarse("VERY_COARSE"); 
                if (resolution == Resolution.Medium)
                {
                   windComfortFineness = new PacefishFinenessModerate("MODERATE"); 
                }
                if (resolution == Resolution.High || resolution == Resolution.VeryHigh)
                {
                    windComfortFineness = new PacefishFinenessFine("FINE");
                }   
                
                string windComfortSimType = "WIND_COMFORT";
                // The region of interest is centred on the shifted origin's X and Y, with its base
                // at rotatableMinZ and a fixed 0-degree angle. The advanced settings carry the
                // custom tunnel size.
                RegionOfInterest windComfortRegionOfInterest = new RegionOfInterest(
                    new DimensionalLength(regionOfInterest),
                    new DimensionalVector2dLength(new DecimalVector2d((decimal)origin.X, (decimal)origin.Y), DimensionalVector2dLength.UnitEnum.M),
                    new DimensionalLength(rotatableMinZ), 
                    new DimensionalAngle(0, DimensionalAngle.UnitEnum.DEGREE),
                    new AdvancedROISettings(windTunnelSize));
                // The location angles are fixed numbers, not taken from the case. The wind rose
                // takes the direction count, the buckets in m/s, the per-direction categories, the
                // standard and a user-upload data source.
                WindConditions windComfortWindConditions = new WindConditions(
                    new GeographicalLocation(
                        new DimensionalAngle((decimal)48.13512, DimensionalAngle.UnitEnum.DEGREE),
                        new DimensionalAngle((decimal)11.581981, DimensionalAngle.UnitEnum.DEGREE)),
                    new WindRose(numberOfDirections, velocityBucket, "m/s",
                        localTerrainPerDirection, windEngineeringStandardEnum, WindRose.WindDataSourceEnum.USERUPLOAD, 
                        true));
                List<PedestrianComfortSurface> windComfortSurfaces = comfortSurfaces;
                // Wind comfort receives simTimestep and the same multiplier used for the
                // external-flow duration.
                WindComfortSimulationControl windComfortSimulationControl = new WindComfortSimulationControl(
                    simTimestep, (decimal)tImultiplier);
                AdvancedModelling windComfortAdvancedModelling = new AdvancedModelling(porousObjects: porousTrees);

                // The comfort result controls include forces, probes, transient and averaging. The
                // snapshot control and the field calculations are left null.
                Analysis analysis = new WindComfort(windComfortSimType, windComfortRegionOfInterest, windComfortWindConditions,
                        windComfortSurfaces, windComfortSimulationControl, windComfortAdvancedModelling,
                        new FluidResultControls(null, forcesMomentsResultControls, null, null, probePointsResultControls, null,
                            transientResultControl, statisticalAveragingResultControlV2, null), new WindComfortMesh(windComfortFineness));

                string simSpecName = runName + " - Incompressible LBM";

                simulationSpec = null;
                // The comfort spec keeps the "Incompressible LBM" name suffix and version "34.0",
                // and it uses the same uploaded geometryId.
                simulationSpec = new SimulationSpec(simSpecName, "34.0", geometryId, null, analysis);

                message = string.Format("Successfully created Simulation Spec for: {0}.", runName);
                logger.Info(message);

               
            }


            


            // Reaching this line means both required primitives were created; helper failures
            // further up are not reflected in the result.
            return true;


        }

        // Generating X, Y or Z Cutting planes and Volumes as Geometry Primitives.
        // Primitives are moved to center of geometry, then rotated about origin, then moved back.
        static bool generateGeometryPrimitive(SimulationsApi simulationApi, string projectId, CaseCompiled caseCompiled, 
            Vertex origin, int directionIndex, PostProcessingGeometry postProcessor,
            bool isPedestrianComfort, Logger logger,
            out List<Guid?> geometryUuids, out string message)
        {
            // The id list is assigned first, so callers always get a list. It collects every
            // primitive this post-processor creates, and its count is what callers act on.
            geometryUuids = new List<Guid?>();
            Guid? geometryUuid = null;
            // Cartesian Bounding Box
            if (postProcessor.Type == PostProcessingType.VolumeBox)
            {
                // A VolumeBox becomes a box centred on the shifted origin in X and Y. Its width
                // runs along X, its depth along Y, and it rises from z = 0 to its height.
                decimal boxWidth = (decimal)postProcessor.VolumeWidth;
                decimal boxDepth = (decimal)postProcessor.VolumeDepth;
                decimal boxHeight = (decimal)postProcessor.VolumeHeight;

                string localCartesianBoxType = "LOCAL_CARTESIAN_BOX";
                string name = postProcessor.Name;
                LocalCartesianBox.OrientationReferenceEnum orientationReference = LocalCartesianBox.OrientationReferenceEnum.FLOWDOMAIN;
                // The box references the flow domain. The Z range starts at 0, not at
                // rotatableMinZ as the mesh region does.
                DimensionalVectorLength boundingBoxMin = new DimensionalVectorLength(new DecimalVector((decimal)origin.X - boxWidth / (decimal)2.0, (decimal)origin.Y - boxDepth / (decimal)2.0, 0));
                DimensionalVectorLength boundingBoxMax = new DimensionalVectorLength(new DecimalVector((decimal)origin.X + boxWidth / (decimal)2.0, (decimal)origin.Y + boxDepth / (decimal)2.0, (decimal)boxHeight));

                LocalCartesianBox postprocessingBox = new LocalCartesianBox(localCartesianBoxType, name: name,
                    orientationReference: orientationReference, min: boundingBoxMin, max: boundingBoxMax);

                try
                {
                    geometryUuid = simulationApi.CreateGeometryPrimitive(projectId, postprocessingBox).GeometryPrimitiveId;
                    if (geometryUuid.HasValue)
                    {
                        geometryUuids.Add(geometryUuid);
                    }
                }
                catch (ApiException e)
                {
                    // Returns false at once, so any cutting planes of the same post-processor are
                    // not tried. The list is then still empty.
                    message = Utilities.FormatSimscaleError(e.Message);
                    logger.Error(message);
                    return false;
                }
            }

            string planeName = "";

            Vector normal = new Vector(0, 0, 1);
            
            // These two vectors bracket the rotation: a plane is shifted so that the origin sits
            // at zero, rotated about the Z axis given by normal, then shifted back.
            Vector originToZero = new Vector(-origin.X, -origin.Y, -origin.Z);
            Vector zeroToOrigin = new Vector(origin.X, origin.Y, origin.Z);

            // The plane rotation uses angle + 90, while the domain box used −(angle) − 90. For
            // angle 30 these are 120 and −120.
            AngularUnit rotate = new AngularUnit("rotate", caseCompiled.Domain.Settings.WindDirections[directionIndex].Angle + 90);
            
            // Cutting planes
            if (postProcessor.Type == PostProcessingType.CuttingPlane)
            {
                // X and Y planes are taken from the lists for this direction. They are moved by
                // MoveVector, then rotated about the shifted origin.
                for (int i=0; i<postProcessor.PlanesX[directionIndex].Count; i++)
                {
                    Plane plane = new Plane(postProcessor.PlanesX[directionIndex][i].Normal, postProcessor.PlanesX[directionIndex][i].Origin);
                    plane.Move(caseCompiled.Domain.Geometry.MoveVector);
                    plane.Move(originToZero);
                    // Only the plane's origin point is rotated. uploadCuttingPlane ignores the
                    // plane normal and derives the normal from the axis letter in the name.
                    plane.Origin.Rotate(normal, rotate);
                    plane.Move(zeroToOrigin);
                    // The name ends in " - X i", and uploadCuttingPlane reads the second-to-last
                    // space-separated word of it as the axis letter.
                    planeName = postProcessor.Name + " - X " + i.ToString();
                    uploadCuttingPlane(simulationApi, projectId, planeName, plane, isPedestrianComfort, logger, 
                        out geometryUuid, out message);
                    if (geometryUuid.HasValue)
                    {
                        geometryUuids.Add(geometryUuid);
                    }
                }
                for (int i=0; i<postProcessor.PlanesY[directionIndex].Count; i++)
                {
                    Plane plane = new Plane(postProcessor.PlanesY[directionIndex][i].Normal, postProcessor.PlanesY[directionIndex][i].Origin);
                    plane.Move(caseCompiled.Domain.Geometry.MoveVector);
                    plane.Move(originToZero);
                    plane.Origin.Rotate(normal, rotate);
                    plane.Move(zeroToOrigin);
                    planeName = postProcessor.Name + " - Y " + i.ToString();
                    // A failed upload leaves geometryUuid null, so that plane is left out of the
                    // list and the loop continues.
                    uploadCuttingPlane(simulationApi, projectId, planeName, plane, isPedestrianComfort, logger,
                        out geometryUuid, out message);
                    if (geometryUuid.HasValue)
                    {
                        geometryUuids.Add(geometryUuid);
                    }
                }
                // Z planes are shared by all directions and are only moved by MoveVector, never
                // rotated. A horizontal plane keeps its height whatever the wind angle.
                for (int i=0; i<postProcessor.PlanesZ.Count; i++)
                {
                    Plane plane = new Plane(postProcessor.PlanesZ[i].Normal, postProcessor.PlanesZ[i].Origin);
                    plane.Move(caseCompiled.Domain.Geometry.MoveVector);
                    planeName = postProcessor.Name + " - Z " + i.ToString();
                    uploadCuttingPlane(simulationApi, projectId, planeName, plane, isPedestrianComfort, logger,
                        out geometryUuid, out message);
                    if (geometryUuid.HasValue)
                    {
                        geometryUuids.Add(geometryUuid);
                    }
                }
            }

            // A post-processor that is neither a VolumeBox nor a cutting plane, or whose uploads
            // all failed, ends here with an empty list and false.
            if (geometryUuids.Count == 0)
            {
                message = "No geometry created";
                logger.Info(message);
                return false;
            }

            message = string.Format("Succesfully created geometry: {0}.", postProcessor.Name);
            logger.Info(message);

            return true;
        }

        // Generates a surfaceresults entity name which is used by SimScale to retrieve surface results for ensembles and snapshots
        // SimScale has default names, stored in a dictionary with the name-uuid pairs
        static bool generateSurfaceResults(PostProcessingGeometry postProcessor, Dictionary<string, string> entities,
            Logger logger,
            out List<string> entitiesFound, out string message)
        {
            // Only SurfaceExtractResults post-processors contribute; any other type returns an
            // empty list. At most one name is added, the entity mapped to the post-processor's
            // Surface.
            entitiesFound = new List<String>();
            string surface = string.Empty;
            message = "No Surface Results Entities present.";
            if (postProcessor.Type == PostProcessingType.SurfaceExtractResults)
            {
                surface = postProcessor.Surface;
                if (entities.ContainsKey(surface))
                    entitiesFound.Add(entities[surface]);
            }

            if (entitiesFound.Count > 0)
            {
                message = string.Format("Succesfully read entities for Surface Results: {0}.", postProcessor.Name);
            }
            logger.Info(message);

            // The result is true on every path. Callers must use the count of entitiesFound to
            // learn whether anything matched.
            return true;
        }

        // Upload Cutting Planes in X, Y, Z directions. Makes a LocalHalfSpace from Vector normal and point origin.
        static bool uploadCuttingPlane(SimulationsApi simulationApi, string projectId, string name, Plane plane,
            bool isPedestrianComfort, Logger logger, 
            out Guid? geometryUuid, out string message)
        {   
            geometryUuid = null;

            // The normal defaults to +Z and is replaced by +X or +Y according to the axis letter.
            // A plane named "Section - Y 2" reads "Y" and gets (0, 1, 0).
            Vector nVector = new Vector(0, 0, 1);
            Vertex origin = new Vertex(plane.Origin.X, plane.Origin.Y, plane.Origin.Z);
            Vector normal = new Vector(0, 0, 1);
            string[] nameSplit = name.Split(' ');
            string axisLetter = nameSplit[nameSplit.Length - 2];
            if (axisLetter == "X")
            {
                nVector = new Vector(1, 0, 0);
            }
            if (axisLetter == "Y")
            {
                nVector = new Vector(0, 1, 0);
            }

            AngularUnit rotate = new AngularUnit("comfortRotate", -90);

            // For comfort runs the axis normal is passed to Rotate with a −90 angle about Z, so X
            // and Y planes get a turned normal. A Z normal lies on the rotation axis.
            if (isPedestrianComfort)
            {
                nVector.Rotate(normal, rotate);
            }

            string halfSpaceType = "LOCAL_HALF_SPACE";
            string halfSpaceName = name;
            // The half-space references the flow domain. It passes through the plane's origin
            // point with the normal chosen above; the plane's own normal is not used.
            LocalHalfSpace.OrientationReferenceEnum halfSpaceReference = LocalHalfSpace.OrientationReferenceEnum.FLOWDOMAIN;
            DimensionalVectorLength nPoint = new DimensionalVectorLength(new DecimalVector((decimal)origin.X, (decimal)origin.Y, (decimal)origin.Z));
            DimensionalVectorLength normalVector = new DimensionalVectorLength(new DecimalVector((decimal)nVector.X, (decimal)nVector.Y, (decimal)nVector.Z));

            LocalHalfSpace postProcessingCuttingPlane = new LocalHalfSpace(halfSpaceType, name: halfSpaceName, orientationReference: halfSpaceReference, normal: normalVector, point: nPoint);

            try
            {
                // A failed call leaves geometryUuid null and returns false. Callers check HasValue
                // rather than the return value.
                geometryUuid = simulationApi.CreateGeometryPrimitive(projectId, postProcessingCuttingPlane).GeometryPrimitiveId;
            }
            catch (ApiException e)
            {
                geometryUuid = null;
                message = Utilities.FormatSimscaleError(e.Message);
                logger.Error(message);
                return false;
            }

            message = string.Format("Successfully uploaded: {0}.", name);
            logger.Info(message);
            // After logging, message is set to the fixed word "success", so callers do not receive
            // the plane name.
            message = "success";
            return true;
        }

        // If CuttingPlanes are empty, generate a central plane for default cuttingplanes.
        static void GenerateYPlaneWhenEmpty(PostProcessingGeometry postProcessor, int index, SimulationsApi simulationApi, string projectId, 
            Vertex origin, bool isPedestrianComfort, Logger logger, 
            out Guid? geometryUuid, out string message)
            {
                // Callers run this only when the Y list for the direction is non-empty, so
                // planeCount is at least 1 here.
                int planeCount = postProcessor.PlanesY[index].Count;
                // The middle index is floor(count / 2): a count of 1 gives 0, 3 gives 1 and 4
                // gives 2. The check after it keeps the index inside the list.
                int centerPlaneID = Convert.ToInt32(Math.Floor(planeCount / 2.0));
                if (centerPlaneID > planeCount - 1)
                {
                    centerPlaneID = planeCount - 1;
                }
                // The plane takes the chosen plane's normal but is placed at the passed origin,
                // and it is not rotated. Upload then uses only that origin, with a normal taken
                // from the "Y" in the name.
                Plane plane = new Plane(postProcessor.PlanesY[index][centerPlaneID].Normal, origin);
                string planeName = postProcessor.Name + " - Y " + centerPlaneID.ToString();
                // The id and message come straight from the upload. A failed upload leaves
                // geometryUuid null, which callers skip through HasValue.
                uploadCuttingPlane(simulationApi, projectId, planeName, plane, isPedestrianComfort, logger, out geometryUuid, out message);
            }
    }
}
