/*
 * Backs the first project-settings page: height choices, the default and vegetation layer tiles,
 * and the list of additional scenarios, with a command that adds a scenario. Almost every property
 * reads and writes IoC.Application.CFDMainCase directly, so edits land in the shared main case
 * rather than in this object. The constructor works out a warning from the current layers and unit
 * system before it builds the footer, because the footer receives the warning string once as an
 * argument. It expects DefaultLayers to hold a Proposed tile, as
 * NewProjectViewModel.PopulateLayerGroups creates; with none, indexing the filtered list throws
 * ArgumentOutOfRangeException.
 */
using CORE.MVVM.Template.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings01ViewModel : BaseViewModel
    {
        private ProjectHeaderViewModel projectHeaderControl;

        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get => projectHeaderControl;
            set
            {
                // The equality check skips the notification when the same instance is set again.
                if (Equals(projectHeaderControl, value)) return;
                projectHeaderControl = value;
                RaisePropertyChanged("ProjectHeaderControl");
            }
        }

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

        // SELECT HEIGHT

        public ObservableCollection<ModelType> ExiProp
        {
            get => IoC.Application.CFDMainCase.ExiProp;
            set
            {
                // ObservableCollection does not override Equals, so this compares references: only
                // a different collection instance is stored and announced.
                if (Equals(ExiProp, value)) return;
                IoC.Application.CFDMainCase.ExiProp = value;
                RaisePropertyChanged("ExiProp");
            }
        }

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

        // ADD SCENARIOS 

        private ICommand addScenarioCommand;
        public ICommand AddScenarioCommand
        {
            get => addScenarioCommand;
            set
            {
                if (Equals(addScenarioCommand, value)) return;
                addScenarioCommand = value;
                RaisePropertyChanged("AddScenarioCommand");
            }
        }

        // SELECT LAYERS

        public ObservableCollection<SelectLayerTileViewModel> DefaultLayers
        {
            get => IoC.Application.CFDMainCase.DefaultLayers;
            set
            {
                if (Equals(DefaultLayers, value)) return;
                IoC.Application.CFDMainCase.DefaultLayers = value;
                RaisePropertyChanged("DefaultLayers");
            } 
        }

        public ObservableCollection<SelectLayerVegetationTileViewModel> DefaultVegetationLayers
        {
            get => IoC.Application.CFDMainCase.DefaultVegetationLayers;
            set
            {
                if (Equals(DefaultVegetationLayers, value)) return;
                IoC.Application.CFDMainCase.DefaultVegetationLayers = value;
                RaisePropertyChanged("DefaultVegetationLayers");
            }
        }

        public ObservableCollection<SelectLayerTileViewModel> AdditionalScenarios
        {
            get => IoC.Application.CFDMainCase.AdditionalScenarios;
            set
            {
                if (Equals(AdditionalScenarios, value)) return;
                IoC.Application.CFDMainCase.AdditionalScenarios = value;
                RaisePropertyChanged("AdditionalScenarios");
            }
        }

        // Pipeline variable
        private Kernel.ICFDContextPipeline _pipeline;
        /// <summary>
        /// Empty means no warning; only CheckLayerValidity changes it.
        /// </summary>
        private string warningMessage = string.Empty;

        public NewProjectSettings01ViewModel(Kernel.ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
            ProjectHeaderControl = new ProjectHeaderViewModel();
            AddScenarioCommand = new RelayCommand(AddScenario);
            // Must run before the footer is created so the footer gets the computed warning.
            CheckLayerValidity();
            // The current string is handed over; because strings are immutable, later changes to
            // warningMessage do not reach the footer.
            ProjectFooterControl = new ProjectFooterViewModel(false, 1, warningMessage);
        }

        private void CheckLayerValidity()
        {
            // Reset first so a warning from an earlier check cannot linger.
            warningMessage = string.Empty;
            // Looks at the first Proposed tile; Layers being null or empty both count as no
            // building chosen.
            if (DefaultLayers.Where(a => a.LayerGroup == LayerGroup.Proposed).ToList()[0].Layers == null ||
                DefaultLayers.Where(a => a.LayerGroup == LayerGroup.Proposed).ToList()[0].Layers.Count == 0)
            {
                warningMessage = "Make sure to at least select a Building of Interest before proceeding!";
            }
            // Runs second and overwrites, so the units warning wins when both apply; string.Equals
            // is ordinal, so "mm" or "M" warn while "m" does not, and an empty UnitSystem gives no
            // warning.
            if (!string.IsNullOrEmpty(IoC.Application.CFDMainCase.UnitSystem) && !IoC.Application.CFDMainCase.UnitSystem.Equals("m"))
            {
                warningMessage = "Make sure your model units are set to Meters!";
            }
        }

        public void AddScenario()
        {
            // The name counts from the current collection size, e.g. with two scenarios the new
            // one is "Additional Scenario 3", skipping a number still in use after a removal. The
            // same string is used as both the key and the display name.
            int number = AdditionalScenarios.Count + 1;
            while (AdditionalScenarios.Any(a => a.Name == $"Additional Scenario {number}")) number++;
            string layerName = $"Additional Scenario {number}";
            // The new tile is placed in the AdditionalScenario group, and the same text serves as
            // both name arguments.
            var newAdditionalScenario = new SelectLayerTileViewModel(_pipeline, layerName, layerName, LayerGroup.AdditionalScenario);
            // Adding to the shared ObservableCollection updates bound views without replacing the
            // collection.
            AdditionalScenarios.Add(newAdditionalScenario);
        }
    }
}
