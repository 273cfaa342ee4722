/*
 * One simulation run with its name, id and result list; BackgroundTaskModel fills Results from
 * DeconstructRun and then adds the run to each setup whose name and id both match the run's setup.
 */
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;

namespace CORE.CFD.ViewModels
{
    public class SimulationRunViewModel : BaseViewModel
    {
        #region Declarations

        public SimulationRunViewModel()
        {
            // Results starts as an empty list so results can be added without a null check; the
            // setter notifies only when a different list is assigned, not on Add.
            Results = new List<RunResultViewModel>();
        }

        private string _name;
        public string RunName
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged("RunName");
            }
        }

        private Guid? _id;
        public Guid? RunId
        {
            get { return _id; }
            set
            {
                if (Nullable.Equals(_id, value))
                    return;
                _id = value;
                RaisePropertyChanged("RunId");
            }
        }

        private List<RunResultViewModel> _results;
        public List<RunResultViewModel> Results
        {
            get { return _results; }
            set
            {
                if (Object.Equals(_results, value))
                    return;
                _results = value;
                RaisePropertyChanged("Results");
            }
        }
        #endregion Declarations
    }
}
