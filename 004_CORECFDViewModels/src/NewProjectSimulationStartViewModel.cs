using CORE.CFD.Simscale;
using CORE.MVVM.Template.ViewModels;
using System;
using System.ComponentModel;
using System.Threading;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Wizard page that builds, exports and launches the case on a background worker and shows its
    /// progress.
    /// </summary>
    public class NewProjectSimulationStartViewModel : BaseViewModel
    {
        #region Variables

        private ProjectHeaderViewModel projectHeaderControl;
        private int status;
        private NLog.Logger logger;
        private string message = string.Empty;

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
        /// Integer value for progress bar on page.
        /// </summary>
        public int Status
        {
            get { return status; }
            set
            {
                if (status == value)
                    return;

                status = value;
                RaisePropertyChanged("Status");
            }
        }
        /// <summary>
        /// A string warning message for the top of each page.
        /// </summary>
        public string WarningMessage
        {
            // The message is kept on the shared main case, so the next pages can read it as well.
            get { return IoC.Application.CFDMainCase.WarningMessage; }
            set
            {
                if (string.Equals(WarningMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                IoC.Application.CFDMainCase.WarningMessage = value;
                RaisePropertyChanged("WarningMessage");
                // A non-empty message turns the flag on, but clearing the message never turns it
                // off.
                if (!string.IsNullOrEmpty(IoC.Application.CFDMainCase.WarningMessage))
                {
                    ShowMessage = true;
                }
            }
        }
        /// <summary>
        /// A flag on whether to show the WarningMessage.
        /// </summary>
        private bool showMessage;
        public bool ShowMessage
        {
            get { return showMessage; }
            set
            {
                if (showMessage == value)
                {
                    return;
                }

                showMessage = value;
                RaisePropertyChanged("ShowMessage");
            }
        }

        #endregion

        private bool inProgress = false;
        /// <summary>
        /// Initializes a new instance of the <see cref="NewProjectSimulationStartViewModel"/> class.
        /// </summary>
        public NewProjectSimulationStartViewModel()
        {
            this.logger = IoC.Application.CFDMainCase.Logs.Logger;
            this.ProjectHeaderControl = new ProjectHeaderViewModel();
            // Progress has to start at 0 before the worker starts, because the completion handler
            // moves on only once Status reaches 100.
            this.Status = 0;

            BuildCaseCompiledBackGround();
        }

        /// <summary>
        /// Starts building the wind compliant components of the Project.
        /// </summary>
        /// <returns>A boolean whether or not the creation was a success.</returns>
        private bool GenerateCaseCompiled()
        {
            // The steps run strictly in order, and each one runs only if the previous one
            // succeeded; message carries each step's text into WarningMessage.
            var success = false;

            logger.Info("Start building compiled case...");
            success = IoC.Application.CFDMainCase.GenerateCaseCompiled(logger, out message);
            WarningMessage = message;
            // Each step that completes adds 5, so after building and exporting the bar stands at
            // 10.
            Status = Status + 5;

            if (success)
            {
                logger.Info("Exporting case to disc...");
                success = IoC.Application.CFDMainCase.ExportCase(logger, out message);
                WarningMessage = message;
                Status = Status + 5;

                if (success)
                {
                    logger.Info("Launch the case to SimScale and provide an estimated cost...");
                    bool isComfortCase = IoC.Application.CFDMainCase.SelectedSimulationType.Equals(SimulationType.PedestrianWindComfort);
                    success = IoC.Application.CFDMainCase.LaunchEstimateCase(logger, isComfortCase, out message);
                    WarningMessage = message;

                    if (success)
                    {
                        // After a successful launch the warning is cleared and the bar climbs one
                        // step every 50 ms to 100; from 10 that is 90 steps, about 4.5 seconds.
                        WarningMessage = "";

                        for (int i = Status; i < 100; i++)
                        {
                            Status = Status + 1;
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                }

            }

            return success;
        }

        /// <summary>
        /// Starts the background creation and export of the Project components.
        /// Can take minutes to run.
        /// </summary>
        private void BuildCaseCompiledBackGround()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunCompleted);
            worker.RunWorkerAsync();

        }

        /// <summary>
        /// Progress bar and message updater helper for the BuildCaseCompiledBackGround()
        /// </summary>
        void DoWork(object sender, DoWorkEventArgs e)
        {
            // This guard stops a second run while one is active; inProgress is only reset after a
            // run reaches 100.
            if (this.inProgress) return;

            this.Status = 0;
            this.inProgress = true;

            GenerateCaseCompiled();
        }

        /// <summary>
        /// Hand off the BuildCaseCompiledBackGround() once it is completed.
        /// </summary>
        void RunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A step that threw is shown and logged like a step that failed.
            if (e.Error != null)
            {
                WarningMessage = e.Error.Message;
                logger.Error(e.Error.Message);
            }

            // Any failure leaves Status below 100, so the page stays put and shows the warning
            // instead of moving on.
            if (Status == 100)
            {
                inProgress = false;

                // The short pause lets the full bar stay visible before the summary page replaces
                // this one.
                System.Threading.Thread.Sleep(500);
                IoC.Application.GoToPage<NewProjectSummaryViewModel>();
            }
        }
    }
}
