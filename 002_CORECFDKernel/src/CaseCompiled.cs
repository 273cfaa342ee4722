using System;
using System.Collections.Generic;
using System.Linq;
using CORE.Library.Geometries;

namespace CORE.CFD.Kernel
{
    /// <summary>
    /// The CaseCompiled class. Contains a list of Geometries that exist in the Case (must be at least one Geometry Object), the
    /// Domain and Solver Settings, the CaseName, ResultsPath (optional), ExportPath, Vegetations, Post Processors and Additional Scenarios
    /// </summary>
    [Serializable]
    public class CaseCompiled
    {
        private bool _isValid; //Whether the case is valid or not for exporting
        private List<Geometry> _geometries = new List<Geometry>();
        private List<Vegetation> _vegetations = new List<Vegetation>();
        private List<PostProcessingGeometry> _postProcess = new List<PostProcessingGeometry>();
        private DomainABL _domain;
        private SolverSettings _solver;
        private Dictionary<string, List<Geometry>> _additionalScenarios = new Dictionary<string, List<Geometry>>();
        private string _caseName;
        private string _pathResults;
        private string _pathExport;
        /// <summary>
        /// Get if the CaseCompiled is valid or not. Includes correct geometries and all other attributes filled in.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public bool IsValid
        {
            get { return _isValid; }
            private set { _isValid = value; }
        }
     
        /// <summary>
        /// Get / Set the geometries (any Geometry basically). You can edit the geometries after adding it which edits the case.
        /// </summary>
        public List<Geometry> Geometries
        {
            get { return _geometries; }
            set {
                _geometries = new List<Geometry>();
                _geometries.AddRange(value);
            }
        }

        /// <summary>
        /// Get / Set the vegetation (any Geometry basically). This represents the trees / vegetation in the case for Park environments, etc.
        /// </summary>
        public List<Vegetation> Vegetations
        {
            get { return _vegetations; }
            set
            {
                _vegetations = new List<Vegetation>();
                _vegetations.AddRange(value);
            }
        }

        /// <summary>
        /// Gets and sets the additional scenarios. The key represents the name of the scenario. The List<Geometry> represents the
        /// geometry list in that scenario, i.e. for something slightly different (Refurbishment, Mitigation, other Arch Studios' designs, etc.)
        /// </summary>
        public Dictionary<string, List<Geometry>> AdditionalScenarios
        {
            get { return _additionalScenarios; }
            set { _additionalScenarios = value; }
        }
        /// <summary>
        /// Get / Set the domain and domain related boundary conditions for the case
        /// </summary>
        public DomainABL Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        /// <summary>
        /// Get / Set the solution solver settings of the case
        /// </summary>
        public SolverSettings SolverSettings
        {
            get { return _solver; }
            set { _solver = value; }
        }

        /// <summary>
        /// Get / Set the name of the directory that the case will be exported to. ps. This isn't used
        /// by this object in any way. For better organization set the PathCFDCases to the name of the City / version.
        /// i.e. PopenFOAM_Architecture_[Location] and then the city name location in the CaseName.. just my advice.
        /// The exact export name you want - if doing multiple scenarios from the same export you'd run it for scenario one - and make a new case file for scenario 2..
        /// </summary>
        public string CaseName
        {
            get { return _caseName; }
            set { _caseName = value; }
        }

        /// <summary>
        /// Get / Set the full path for where the Results will be saved to. This directory doesn't need to already exist.
        /// Results can be stored separately from analysis for organization
        /// </summary>
        public string ResultsPath
        {
            get { return _pathResults; }
            set { _pathResults = value; }
        }

        /// <summary>
        /// Get / Set the full path for where the analysis has been exported to / or will be exported to.
        /// </summary>
        public string ExportPath
        {
            get { return _pathExport; }
            set { _pathExport = value; }
        }

        /// <summary>
        /// Get / Set the different post processing functions and their settings. Each entry in this list indicates another
        /// post processing section
        /// </summary>
        public List<PostProcessingGeometry> PostProcessors
        {
            get { return _postProcess; }
            set {
                _postProcess = new List<PostProcessingGeometry>();
                for (int i =0; i < value.Count; i++)
                {
                    PostProcessingGeometry process = value[i];
                    // Each processor is calculated against this case with its position in the
                    // list, so the geometries and domain should be set before this is assigned.
                    // The objects passed in are added themselves, not copies.
                    process.Calculate(this,i);
                    _postProcess.Add(process);
                }
            }
        }

        /// <summary>
        /// Base constructor, no arguments. Ensure to set all the attributes manually.
        /// </summary>
        public CaseCompiled()
        {
        }

        /// <summary>
        /// The complete constructor that takes geometrical objects and solver/domain setting into account to create a complete case that can be exported whenever to disk.
        /// This doesn't need to be 100% complete on constructor - all attributes can be changed later on - i.e. the ResultsPath, ExportPath, etc.
        /// </summary>
        /// <param name="geoList">The list of geometries</param>
        /// <param name="domainABL">The ABL domain information and conditions</param>
        /// <param name="solver">The solution solver settings</param>
        /// <param name="caseName">The name of the case, corresponds to the folder that it is exported to</param>
        public CaseCompiled(List<Geometry> geoList, DomainABL domainABL, SolverSettings solver, string caseName, List<Vegetation> vegList = null, List<PostProcessingGeometry> postProcessing = null)
        {
            _geometries = new List<Geometry>();
            _geometries.AddRange(geoList);
            _domain = domainABL;
            _solver = solver;
            _caseName = caseName;
            // For LBM solver runs the domain's move vector is reset to zero. This reads solver and
            // the domain's geometry, so neither may be null.
            if(solver.Application == Utilities.Solver.Incompressible_LBM)
            {
                _domain.Geometry.UpdateMoveVector(new Library.Geometries.Vector(0, 0, 0));
            }
            if(vegList != null && vegList.Count > 0)
            {
                _vegetations = new List<Vegetation>();
                _vegetations.AddRange(vegList);
            }
            if (postProcessing != null && postProcessing.Count > 0)
            {
                _postProcess = new List<PostProcessingGeometry>();
                for (int i = 0; i < postProcessing.Count; i++)
                {
                    PostProcessingGeometry process = postProcessing[i];
                    // The processors are calculated while the case is still only partly built; the
                    // vegetation is set by now, but the additional scenarios are not set until the
                    // chained constructor body runs.
                    process.Calculate(this, i);
                    _postProcess.Add(process);
                }
            }
            // Valid is set only here, so cases made with the empty constructor can never be
            // exported.
            _isValid = true;
        }

        /// <summary>
        /// The complete constructor that takes geometrical objects and solver/domain setting into account to create a complete case that can be exported whenever to disk.
        /// This doesn't need to be 100% complete on constructor - all attributes can be changed later on - i.e. the ResultsPath, ExportPath, etc.
        /// This constructor now includes more than one scenario for analysis - small changes to one of the objects which then can just be exported too
        /// </summary>
        /// <param name="geoList">The list of geometries</param>
        /// <param name="domainABL">The ABL domain information and conditions</param>
        /// <param name="solver">The solution solver settings</param>
        /// <param name="caseName">The name of the case, corresponds to the folder that it is exported to</param>
        public CaseCompiled(List<Geometry> geoList, DomainABL domainABL, SolverSettings solver, string caseName, List<Vegetation> vegList = null, List<PostProcessingGeometry> postProcessing = null, Dictionary<string,List<Geometry>> additionalScenarios = null) : this(geoList,domainABL,solver,caseName,vegList,postProcessing)
        {
            if (additionalScenarios != null && additionalScenarios.Count > 0)
            {
                _additionalScenarios = new Dictionary<string, List<Geometry>>();
                // The caller's dictionary is kept by reference, so later edits to it change this
                // case.
                _additionalScenarios = additionalScenarios;
            }
        }

        /// <summary>
        /// Export the case to disk, ensure that the case is complete with all attributes and "isValid" before trying to export
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        public bool ExportToDisk(ref List<string> output)
        {
            bool result = false;
            if (_isValid)
            {
                // The export result decides the success message; an invalid case adds both the
                // validity message and the failure message.
                result = ExportCaseFiles.ExportCFD.Run(this);
            }
            else
            {
                output.Add("Ensure the Case you're inputting is Valid and has all required inputs...");
            }
            if (result)
            {
                output.Add("Export to Disk Succeeded...");
                output.Add("Name of case: " + _caseName);
            }
            else
            {
                output.Add("Export to Disk Failed...");
            }
            return result;
        }
    }
}
