/*
 * Tree of a project's simulation setups, each holding its runs and their results, plus the user's
 * current simulation and result picks. BackgroundTaskModel builds it with the project constructor,
 * fills SimulationSetups, and only then stores it in the main view model.
 */
using CORE.CFD.Kernel;
using CORE.CFD.Simscale.SimScale_Project;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;

namespace CORE.CFD.ViewModels
{
    public class ProjectTreeViewModel : BaseViewModel
    {
        #region Declarations
        /// <summary>
        /// A plain List, so adding setups to it raises no notification; bindings see the contents
        /// only when they read the list, which is why BackgroundTaskModel fills the tree before
        /// assigning it.
        /// </summary>
        private List<SimulationSetupViewModel> _setups;
        public List<SimulationSetupViewModel> SimulationSetups
        {
            get { return _setups; }
            set {
                if (Object.Equals(_setups, value))
                    return;
                _setups = value;
                RaisePropertyChanged("SimulationSetups");
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private SimScaleProject _project;
        public SimScaleProject Project
        {
            get { return _project; }
            set
            {
                if (Object.Equals(_project, value))
                    return;
                _project = value;
                RaisePropertyChanged("Project");
            }
        }

        ComboboxSimulationViewModel _selectedSimulation;
        public ComboboxSimulationViewModel SelectedSimulation {
            get 
            { 
                return _selectedSimulation;
            }
            set
            {
                if (Object.Equals(_selectedSimulation, value))
                    return;
                _selectedSimulation = value;
                RaisePropertyChanged("SelectedSimulation");
            }
        }
        ComboboxSimulationViewModel _selectedResult;
        public ComboboxSimulationViewModel SelectedResult
        {
            get
            {
                return _selectedResult;
            }
            set
            {
                if (Object.Equals(_selectedResult, value))
                    return;
                _selectedResult= value;
                RaisePropertyChanged("SelectedResult");
            }
        }
        #endregion Declarations

        #region Contructor
        public ProjectTreeViewModel(SimScaleProject project)
        {
            // Name is copied from project.Name once; later changes to the project's name do not
            // update it.
            Project = project;
            Name = project.Name;
            // Starts empty so callers can add setups right away.
            SimulationSetups = new List<SimulationSetupViewModel>();
        }

        /// <summary>
        /// Leaves Project, Name and SimulationSetups null, so code reading SimulationSetups on such
        /// an instance has to check for null first.
        /// </summary>
        public ProjectTreeViewModel()
        {
            
        }
        #endregion Contructor
    }
}
