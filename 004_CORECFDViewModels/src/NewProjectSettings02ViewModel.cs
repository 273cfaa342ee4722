/*
 * Backs the second project-settings page: season and height choices bound to the shared main case,
 * plus a list of layers built from the main case's layer data. The constructor calls
 * RetrieveLayers first so warningMessage is set before the footer receives it. Refreshing asks the
 * pipeline for the current Rhino layers and units, stores them in the main case, and navigates to
 * this page again so a new instance rebuilds the list and warning. The Layers property maps to
 * CFDMainCase.SelectedLayers, while CFDMainCase.Layers holds the source entries the list is built
 * from.
 */
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using CORE.CFD.Kernel;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings02ViewModel : BaseViewModel
    {
        // Pipeline variable
        private ICFDContextPipeline _pipeline;

        // Properties
        private string units = string.Empty; // Valid units if returned in the layers method
        /// <summary>
        /// Set only while RetrieveLayers runs during construction; empty means no warning.
        /// </summary>
        private string warningMessage = string.Empty;


        // Refresh the Layers in the Control Panel
        private ICommand refreshLayersCommand;
        /// <summary>
        /// Bound to the refresh action wired in the constructor.
        /// </summary>
        public ICommand RefreshLayersCommand
        {
            get => refreshLayersCommand;
            set
            {
                if (Equals(refreshLayersCommand, value)) return;
                refreshLayersCommand = value;
                RaisePropertyChanged("RefreshLayersCommand");
            }
        }

        // ProjectHeaderControl
        private ProjectHeaderViewModel projectHeaderControl;

        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get => projectHeaderControl;
            set
            {
                if (Equals(projectHeaderControl, value)) return;
                projectHeaderControl = value;
                RaisePropertyChanged("ProjectHeaderControl");
            }
        }

        // Setting footer control
        private ProjectFooterViewModel projectFooterControl;
        public ProjectFooterViewModel ProjectFooterControl
        {
            get => projectFooterControl;
            set
            {
                if (Equals(projectFooterControl, value)) return;
                projectFooterControl = value;
                RaisePropertyChanged("ProjectFooterControl");
            }
        }

        // MODEL TYPE PROPERTIES (EXI TYPES)
        // Observable collection 
        public ObservableCollection<ModelType> ExiProp
        {
            get => IoC.Application.CFDMainCase.ExiProp;
            set
            {
                if (Equals(ExiProp, value)) return;
                IoC.Application.CFDMainCase.ExiProp = value;
                RaisePropertyChanged("ExiProp");
            }
        }

        /// <summary>
        /// Height
        /// </summary>
        public ModelType SelectedExiProp
        {
            get => IoC.Application.CFDMainCase.SelectedExiProp;
            set
            {
                if (SelectedExiProp == value) return;
                IoC.Application.CFDMainCase.SelectedExiProp = value;
                RaisePropertyChanged("SelectedExiProp");
            }
        }

        // SELECT SEASON
        public ObservableCollection<SeasonType> Seasons
        {
            get => IoC.Application.CFDMainCase.Seasons;
            set
            {
                if (Equals(Seasons, value)) return;
                IoC.Application.CFDMainCase.Seasons = value;
                RaisePropertyChanged("Seasons");
            }
        }


        /// <summary>
        /// SelectedSeason (Choose Season)
        /// </summary>
        public SeasonType SelectedSeason
        {
            get => IoC.Application.CFDMainCase.SelectedSeason;
            set
            {
                if (SelectedSeason == value) return;
                IoC.Application.CFDMainCase.SelectedSeason = value;
                RaisePropertyChanged("SelectedSeason");
            }
        }

        // SELECTABLE LAYERS
        public ObservableCollection<SelectableLayer> Layers
        {
            // Note the mapping: this view model's Layers is the main case's SelectedLayers, not
            // its Layers.
            get => IoC.Application.CFDMainCase.SelectedLayers;
            set
            {
                if (Equals(Layers, value)) return;
                IoC.Application.CFDMainCase.SelectedLayers = value;
                RaisePropertyChanged("Layers");
            }
        }

        // CONSTRUCTOR
        public NewProjectSettings02ViewModel(ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
            
            // Get Layers in constructor
            RetrieveLayers();

            // The project header control is set in the ctor
            ProjectHeaderControl = new ProjectHeaderViewModel();

            // Receives the warning as it stands after RetrieveLayers; later changes to the field
            // do not reach the footer.
            ProjectFooterControl = new ProjectFooterViewModel(true, 2, warningMessage);

            RefreshLayersCommand = new RelayCommand(RefreshLayersFromRhino);
        }

        // REFRESH LAYERS FROM RHINO
        public void RefreshLayersFromRhino()
        {
            // Fetch new layers from Rhino
            IoC.Application.CFDMainCase.Layers = _pipeline.GetRhinoLayers(out units);
            // units comes back through the out parameter; only a non-empty value that differs
            // replaces UnitSystem, so returning "mm" while UnitSystem is "m" stores "mm" and the
            // rebuilt page shows the meters warning.
            if (!string.IsNullOrEmpty(units) && !IoC.Application.CFDMainCase.UnitSystem.Equals(units))
            {
                IoC.Application.CFDMainCase.UnitSystem = units;
            }

            // Call the page again to consolidate the changes
            IoC.Application.GoToPage<NewProjectSettings02ViewModel>();
        }

        // Retrieve the layers
        private void RetrieveLayers()
        {
            // A new collection replaces the main case's selection each time the page is built, so
            // earlier choices in that list are discarded.
            Layers = new ObservableCollection<SelectableLayer>();
            foreach (var layer in IoC.Application.CFDMainCase.Layers)
            {
                // Each source entry becomes one SelectableLayer, built from its value, its key and
                // true.
                Layers.Add(new SelectableLayer(layer.Value, layer.Key, true));
            }

            // An empty source gives the no-layers warning, which the units check below may still
            // overwrite.
            if (Layers.Count == 0)
            {
                warningMessage = "No valid CFD layers found. Make sure you select the correct layers.";
            }

            // Checked after the empty-layer check, so the units warning takes priority. As on page
            // one, an empty UnitSystem is not yet known and gives no warning.
            if (!string.IsNullOrEmpty(IoC.Application.CFDMainCase.UnitSystem) && !IoC.Application.CFDMainCase.UnitSystem.Equals("m"))
            {
                warningMessage = "Make sure your model units are set to Meters!";
            }
        }
    }
}
