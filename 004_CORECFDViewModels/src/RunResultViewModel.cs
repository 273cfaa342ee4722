/*
 * Wraps one SimScaleResult with its name and id for display; ResultDescription is the result's
 * ToString, recomputed on each read.
 */
using CORE.CFD.Simscale.SimScale_Project;
using CORE.MVVM.Template.ViewModels;
using System;

namespace CORE.CFD.ViewModels
{
    public class RunResultViewModel : BaseViewModel
    {
        #region Declarations
        private string _name;
        public string ResultName
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged("ResultName");
            }
        }

        private Guid? _id;
        public Guid? ResultId
        {
            get { return _id; }
            set
            {
                if (Nullable.Equals(_id, value))
                    return;
                _id = value;
                RaisePropertyChanged("ResultId");
            }
        }

        public string ResultDescription
        {
            // Requires Result to be set; reading this while Result is null throws.
            get { return Result.ToString(); }
        }
        private SimScaleResult _result;
        public SimScaleResult Result
        {
            get { return _result; }
            set
            {
                if (Object.Equals(_result, value))
                    return;
                _result = value;
                // Raised first because ResultDescription derives from Result, so bindings to it
                // refresh whenever a different result is assigned.
                RaisePropertyChanged("ResultDescription");
                RaisePropertyChanged("Result");
            }
        }
        #endregion Declarations
    }
}
