using CORE.CFD.Kernel.Colour;
using CORE.Library.Geometries;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// Host platform pipeline for CFD projects: geometry input, selection and visualisation.
    /// </summary>
    public interface ICFDContextPipeline
    {
        /// <summary>
        /// Select and return the list of input geometry to be included in a CFD project.
        /// </summary>
        List<Geometry> GetInputGeometry(List<GeometryAttributes> attributes, List<string> layerNames);

        /// <summary>
        /// Counterpart of GetInputGeometry for vegetation, selected by attributes and layer names.
        /// </summary>
        List<Vegetation> GetInputVegetation(List<VegetationAttributes> attributes, List<string> layerNames);

        /// <summary>
        /// Select and return the list of roof surfaces to be included in an RWG comfort measure.
        /// </summary>
        List<Guid> SelectComfortRoofSurfaces();

        /// <summary>
        /// Converts the object ids returned by SelectComfortRoofSurfaces into post-processing
        /// geometry.
        /// </summary>
        List<PostProcessingGeometry> GetComfortRoofSurfaces(List<Guid> ObjectIds);

        /// <summary>
        /// Select and return a point representing the origin of forces or moment calculations.
        /// </summary>
        Vertex SelectForcesOrigin();

        /// <summary>
        /// Returns layers keyed by id with their names, and reports the document's units through
        /// the out parameter.
        /// </summary>
        Dictionary<Guid, string> GetRhinoLayers(out string units);

        /// <summary>
        /// Provides context-sensitive text for a button that should:
        /// 1. Load list of probe locations from a text file.
        /// 2. Allow user to pick probe locations from a point list.
        /// 3. Allow user to pick a single-probe location.
        /// </summary>
        string GetProbeButtonText();

        /// <summary>
        /// Load a list of probe locations, each probe in the format: "x,y,z,description".
        /// Return a list of strings.
        /// </summary>
        List<string> LoadProbeLocations();

        /// <summary>
        /// Select a list of origins for plane integration from a list of points.
        /// </summary>
        List<Vertex> SelectPlanesOrigin();

        /// <summary>
        /// Icon representing the host platform, shown in the user interface.
        /// </summary>
        Bitmap GetPlatformIcon();

        /// <summary>
        /// Visualise the results field of a stability-related solution.
        /// </summary>
        void VisualiseSolutionField(UIGeometry Geometry, List<Part> Parts, Gradient Gradient, ref double MinValue, ref double MaxValue, Variable Variable = null, bool ShowLegend=false);

        /// <summary>
        /// Visualise context geometry and vegetation attached to a CFD project.
        /// </summary>
        void VisualiseGeometry(List<Geometry> geometryList, List<Vegetation> vegetationList);

        /// <summary>
        /// Shows the computational domain described by the given atmospheric boundary layer
        /// settings.
        /// </summary>
        void VisualiseDomain(DomainABL domainABL);

        /// <summary>
        /// Visualises a given (typically a multiple-part) post-processing output geometry.
        /// </summary>
        void VisualisePostProcessing(List<PostProcessingGeometry> postProcessing);

        /// <summary>
        /// Bakes the geometry, optionally meshes only.
        /// </summary>
        void BakeGeometry(bool drawMeshesOnly);

        /// <summary>
        /// Clean up the Rhino environment of temporary entities, especially for an Undo operation.
        /// </summary>
        void PurgePreview();

        /// <summary>
        /// Select a list of weather station sites from a weather data list.
        /// </summary>
        List<string> GetWindDataFromFile();
    }
}
