using CORE.MVVM.Template.ViewModels;
using System;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Last wizard page, showing the estimated cost and run time, or the stored warning if the
    /// launch did not succeed.
    /// </summary>
    public class NewProjectSummaryViewModel : BaseViewModel
    {
        #region Variables

        private ProjectHeaderViewModel projectHeaderControl;

        private ProjectFooterViewModel projectFooterControl;
        private string estimatedCost;
        private string estimatedRuntime;

        #endregion

        #region Properties

        /// <summary>
        /// Project overview project header text under breadcrumbs.
        /// </summary>
        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get { return projectHeaderControl; }
            set
            {
                if (Equals(projectHeaderControl, value))
                    return;
                projectHeaderControl = value;
                RaisePropertyChanged("ProjectHeaderControl");
            }
        }

        /// <summary>
        /// Overview of last page - content header text at left.
        /// </summary>
        public ProjectFooterViewModel ProjectFooterControl
        {
            get { return projectFooterControl; }
            set
            {
                if (Equals(projectFooterControl, value))
                    return;
                projectFooterControl = value;
                RaisePropertyChanged("ProjectFooterControl");
            }
        }
        /// <summary>
        /// The estimated run cost if the case was succesfully launched.
        /// </summary>
        public string EstimatedCost
        {
            get { return estimatedCost; }
            set
            {
                if (string.Equals(estimatedCost, value, StringComparison.Ordinal))
                {
                    return;
                }

                estimatedCost = value;
                RaisePropertyChanged("EstimatedCost");
            }
        }
        /// <summary>
        /// The estimated run time if the case was succesfully launched.
        /// </summary>
        public string EstimatedRuntime
        {
            get { return estimatedRuntime; }
            set
            {
                if (string.Equals(estimatedRuntime, value, StringComparison.Ordinal))
                {
                    return;
                }

                estimatedRuntime = value;
                RaisePropertyChanged("EstimatedRuntime");
            }
        }
        /// <summary>
        /// A boolean value to see if the case was succesfully launched to SimScale.
        /// </summary>
        public bool IsLaunchSuccessfull
        {
            // This is read from the shared main case and raises no change notification, so the
            // view sees its value at construction only.
            get { return IoC.Application.CFDMainCase.IsLaunchSuccessful; }
            
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="NewProjectSummaryViewModel"/> class.
        /// </summary>
        public NewProjectSummaryViewModel()
        {
            // On failure the warning set during submission is passed on to the footer as it
            // stands.
            var warnMessage = IoC.Application.CFDMainCase.WarningMessage;
            if(IsLaunchSuccessfull)
            {
                // Shown as the estimate followed by its range, for example "12 GPU Hours (10 -
                // 15)"; the minutes for run time use the same layout.
                this.EstimatedCost = IoC.Application.CFDMainCase.EstimatedRunCost.ToString() + " GPU Hours (" + IoC.Application.CFDMainCase.EstimatedMinRunCost.ToString() + " - " + IoC.Application.CFDMainCase.EstimatedMaxRunCost.ToString() + ")";
                this.EstimatedRuntime = IoC.Application.CFDMainCase.EstimatedRuntime.ToString() + " Min. (" + IoC.Application.CFDMainCase.EstimatedMinRuntime.ToString() + " - " + IoC.Application.CFDMainCase.EstimatedMaxRuntime.ToString() + ")";
                // A successful launch clears any leftover warning for this page.
                warnMessage = string.Empty;
            }

            ProjectHeaderControl = new ProjectHeaderViewModel();
            // The footer gets page number 11 and false, where the settings page passes 10 and
            // true.
            ProjectFooterControl = new ProjectFooterViewModel(false, 11, warnMessage);
        }
    }
}
