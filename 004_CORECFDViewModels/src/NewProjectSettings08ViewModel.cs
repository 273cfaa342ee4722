/*
 * Backs the wizard page for surface results: which layers get results, whether transient and
 * averaged results are wanted, and which probe locations are loaded. All values live on
 * IoC.Application.CFDMainCase, and setters write there and notify only on a change. The
 * constructor rebuilds the result layer list from the layers already selected. It also wires
 * LoadProbesCommand to LoadProbes, which asks the pipeline for location strings. The fourth
 * comma-separated field of those strings drives the mesh count label.
 */
using CORE.CFD.Kernel;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings08ViewModel : BaseViewModel
    {
        private ICommand loadProbesCommand;

        #region Public data members


        private ProjectHeaderViewModel projectHeaderControl;
        public ICommand LoadProbesCommand
        {
            get
            {
                return loadProbesCommand;
            }

            set
            {
                if (Equals(loadProbesCommand, value))
                {
                    return;
                }
                loadProbesCommand = value;
                RaisePropertyChanged("LoadProbesCommand");
            }
        }

        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get
            {
                return projectHeaderControl;
            }

            set
            {
                if (Equals(projectHeaderControl, value))
                {
                    return;
                }
                projectHeaderControl = value;
                RaisePropertyChanged("ProjectHeaderControl");
            }
        }

        private ProjectFooterViewModel projectFooterControl;

        public ProjectFooterViewModel ProjectFooterControl
        {
            get
            {
                return projectFooterControl;
            }

            set
            {
                if (Equals(projectFooterControl, value))
                {
                    return;
                }
                projectFooterControl = value;
                RaisePropertyChanged("ProjectFooterControl");
            }
        }

        public ObservableCollection<SelectableLayer> SurfaceResultLayers
        {
            get
            {
                return IoC.Application.CFDMainCase.SurfaceResultLayers;
            }

            set
            {
                // Reference equality for the collection: a new collection always notifies, while
                // edits inside the current one raise nothing here.
                if (Equals(this.SurfaceResultLayers, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.SurfaceResultLayers = value;
                RaisePropertyChanged("SurfaceResultLayers");
            }
        }

        /// <summary>
        /// Stored on the main case as SurfaceResultsTransient, which is a separate flag from the
        /// one behind the plane results page's property of the same name.
        /// </summary>
        public bool TransientResults
        {
            get
            {
                return IoC.Application.CFDMainCase.SurfaceResultsTransient;
            }

            set
            {
                if (this.TransientResults == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.SurfaceResultsTransient = value;
                RaisePropertyChanged("TransientResults");
            }
        }

        public bool AveragedResults
        {
            get
            {
                return IoC.Application.CFDMainCase.SurfaceResultsAveraged;
            }

            set
            {
                if (this.AveragedResults == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.SurfaceResultsAveraged = value;
                RaisePropertyChanged("AveragedResults");
            }
        }

        /// <summary>
        /// Asked of the pipeline on every read; nothing in this class raises a change notification
        /// for it.
        /// </summary>
        public string ProbeButtonText
        {
            get
            {
                return _pipeline.GetProbeButtonText();
            }
        }

        public List<string> ProbeLocations
        {
            get
            {
                return IoC.Application.CFDMainCase.ProbeLocations;
            }

            set
            {
                if (Equals(this.ProbeLocations, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.ProbeLocations = value;
                RaisePropertyChanged("ProbeLocations");
                // The mesh count label depends on this list, so it is notified with it.
                RaisePropertyChanged("SelectedProbesString");
            }
        }

        /// <summary>
        /// For example, the locations of 2 meshes give "2 Additional Meshes selected"; a null or
        /// empty list gives an empty string.
        /// </summary>
        public string SelectedProbesString
        {
            get
            {
                if (ProbeLocations != null && ProbeLocations.Count > 0)
                {
                    // Each location is split on commas and its fourth field (index 3) is taken,
                    // with duplicates counted once. For example, "1,2,3,MeshA", "4,5,6,MeshA" and
                    // "7,8,9,MeshB" count as 2.
                    return string.Format("{0} Additional Meshes selected", ProbeLocations.Select(location => location.Split(',')[3]).Distinct().Count());
                }
                return "";
            }
        }

        #endregion

        #region Private Data Members

        private string warningMessage = string.Empty;
        private ICFDContextPipeline _pipeline;
        #endregion

        /// <summary>
        /// Creates the surface results settings page of the new project wizard.
        /// </summary>
        public NewProjectSettings08ViewModel(ICFDContextPipeline pipeline)
        {
            this._pipeline = pipeline;
            // Replaces the shared SurfaceResultLayers on each construction, so ticks from an
            // earlier instance of the page are discarded.
            RetrieveSurfaceResultsLayers();
            ProjectHeaderControl = new ProjectHeaderViewModel();
            ProjectFooterControl = new ProjectFooterViewModel(true, 8, warningMessage);
            LoadProbesCommand = new RelayCommand(LoadProbes);
        }

        /// <summary>
        /// Loads the probe locations through the pipeline.
        /// </summary>
        public void LoadProbes()
        {
            // Uses the setter, so the loaded list becomes the main case's list and the count label
            // refreshes; getting back the very list already stored raises nothing.
            ProbeLocations = _pipeline.LoadProbeLocations();
        }

        /// <summary>
        /// Applies the same filter as the forces page: selected layers whose name does not contain
        /// "Ground" are offered as new SelectableLayer objects, all unticked. For example, selected
        /// "Ground_A" and "Facade" plus an unselected "Tree" give only Facade.
        /// </summary>
        private void RetrieveSurfaceResultsLayers()
        {
            SurfaceResultLayers = new ObservableCollection<SelectableLayer>();
            for (int i = 0; i < IoC.Application.CFDMainCase.SelectedLayers.Count; i++)
            {
                SelectableLayer sl = IoC.Application.CFDMainCase.SelectedLayers[i];
                SelectableLayer usl = new SelectableLayer(sl);
                if (sl.IsSelected && !usl.Name.Contains("Ground"))
                {
                    usl.IsSelected = false;
                    SurfaceResultLayers.Add(usl);
                }
            }
        }
    }
}
