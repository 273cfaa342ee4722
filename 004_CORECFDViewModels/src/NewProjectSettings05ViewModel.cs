/*
 * Backs the terrain step of the new-project wizard, reading and writing the terrain conditions and
 * the directional-terrain flag on the shared CFDMainCase. For pedestrian wind comfort, the
 * constructor replaces the case's directions with a fresh set from WindDirectionPickerViewModel,
 * all of them selected. For other simulation types, the directions chosen earlier are kept. If no
 * direction ends up selected, the footer for step 5 is built with a warning asking the user to go
 * back.
 */
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings05ViewModel : BaseViewModel
    {
        private ProjectHeaderViewModel projectHeaderControl;
        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get
            {
                return projectHeaderControl;
            }
            set
            {
                if (Equals(projectHeaderControl, value)) return;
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
                if (Equals(projectFooterControl, value)) return;
                projectFooterControl = value;
                RaisePropertyChanged("ProjectFooterControl");
            }
        }
        public bool DirectionalTerrainConditions
        {
            get
            {
                return IoC.Application.CFDMainCase.DirectionalTerrainConditions;
            }
            set
            {
                if (DirectionalTerrainConditions == value) return;
                IoC.Application.CFDMainCase.DirectionalTerrainConditions = value;
                RaisePropertyChanged("DirectionalTerrainConditions");
            }
        }

        public ObservableCollection<TerrainCondition> GlobalTerrainConditions
        {
            get
            {
                return IoC.Application.CFDMainCase.TerrainConditions;
            }
            set
            {
                if (Equals(GlobalTerrainConditions, value)) return;
                IoC.Application.CFDMainCase.TerrainConditions = value;
                RaisePropertyChanged("GlobalTerrainConditions");
            }
        }

        public TerrainCondition SelectedGlobalTerrainCondition
        {
            get
            {
                return IoC.Application.CFDMainCase.SelectedTerrainCondition;
            }
            set
            {
                if (SelectedGlobalTerrainCondition == value) return;
                IoC.Application.CFDMainCase.SelectedTerrainCondition = value;
                RaisePropertyChanged("SelectedGlobalTerrainCondition");
            }
        }

        public ObservableCollection<SelectableDirection> DirectionsChosen
        {
            get
            {
                // Builds a new collection of the selected directions on every read. Adding or
                // removing items in it does not change the case's list, though the direction
                // objects themselves are shared.
                return new ObservableCollection<SelectableDirection>(IoC.Application.CFDMainCase.Directions.Where(d => d.IsSelected).ToList());
            }
        }

        #region Setup and Constructors

        private string warningMessage = string.Empty;

        public NewProjectSettings05ViewModel()
        {
            // we'll preset fully for PWC and allow the user to leave it blank for wind loads
            if (IoC.Application.CFDMainCase.SelectedSimulationType.Equals(SimulationType.PedestrianWindComfort))
            {
                // The count comes from the earlier direction-count choice, so every direction for
                // that count is preselected and any earlier picks are replaced.
                IoC.Application.CFDMainCase.Directions = new WindDirectionPickerViewModel(
                    IoC.Application.CFDMainCase.SelectedNumberOfDirections).Directions;

                foreach (var direction in IoC.Application.CFDMainCase.Directions)
                {
                    direction.IsSelected = true;
                }
            }

            // Checked for every simulation type; for pedestrian wind comfort it only fails when
            // the new picker yields no directions.
            if (IoC.Application.CFDMainCase.Directions.Where(d => d.IsSelected).ToList().Count == 0)
            {
                warningMessage = "Please go back and make sure at least one direction is selected.";
            }

            ProjectHeaderControl = new ProjectHeaderViewModel();
            // The footer receives warningMessage only here, so the check above has to come first.
            ProjectFooterControl = new ProjectFooterViewModel(true, 5, warningMessage);
        }

        #endregion Setup and Constructors
    }
}
