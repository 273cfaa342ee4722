/*
 * One simulation setup with its name, id and the runs grouped under it. BackgroundTaskModel
 * creates one per setup and attaches the runs whose SetupName and SetupId both equal this setup's.
 */
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;

namespace CORE.CFD.ViewModels
{
    public class SimulationSetupViewModel : BaseViewModel
    {
        #region Declarations

        public SimulationSetupViewModel()
        {
            // Starts empty so runs can be attached directly; because it is a List, those additions
            // raise no change notification.
            SimulationRuns = new List<SimulationRunViewModel>();
        }

        private string _name;
        public string SetupName
        {
            get { return _name; }
            set
            {
                // Ordinal match, the same case-sensitive comparison BackgroundTaskModel uses to
                // pair runs with a setup by name.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged("SetupName");
            }
        }

        private Guid? _id;
        public Guid? SetupId
        {
            get { return _id; }
            set
            {
                if (Nullable.Equals(_id, value))
                    return;
                _id = value;
                RaisePropertyChanged("SetupId");
            }
        }

        private List<SimulationRunViewModel> _runs;
        public List<SimulationRunViewModel> SimulationRuns
        {
            get { return _runs; }
            set
            {
                if (Object.Equals(_runs, value))
                    return;
                _runs = value;
                RaisePropertyChanged("SimulationRuns");
            }
        }
        #endregion Declarations
    }
}
