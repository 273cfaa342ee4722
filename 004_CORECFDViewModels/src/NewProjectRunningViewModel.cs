using System.ComponentModel;
using System.Linq;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Page shown while the case runs; the run starts from the constructor, so creating this view
    /// model starts a simulation.
    /// </summary>
    public class NewProjectRunningViewModel : MVVM.Template.ViewModels.BaseViewModel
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

        private int status;
        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                if (status == value) return;
                status = value;
                RaisePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Only guards against a second run of DoWork on this instance; each new instance has its
        /// own flag.
        /// </summary>
        private bool inProgress = false; // bool to keep track of if this is running already or not, since it could be called more than once
        NLog.Logger logger;

        public NewProjectRunningViewModel()
        {
            logger = IoC.Application.CFDMainCase.Logs.Logger;
            ProjectHeaderControl = new ProjectHeaderViewModel();
            RunCaseBackGround();
        }

        private void RunCase()
        {
            // grab logs from CFD main case
            IoC.Application.CFDMainCase.RunCase(logger);
        }

        private void RunCaseBackGround()
        {
            // run project in the background, using a background worker
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += RunCompleted;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread, so Status and RunCase are touched off the UI thread.
        /// </summary>
        void DoWork(object sender, DoWorkEventArgs e)
        {
            if (inProgress) return;
            Status = 0;
            inProgress = true;
            RunCase();
        }

        /// <summary>
        /// Raised back on the thread that started the worker when that thread has a synchronization
        /// context, whether RunCase succeeded or threw.
        /// </summary>
        void RunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            inProgress = false;
            // A run that threw is kept as the case's warning and logged.
            if (e.Error != null)
            {
                IoC.Application.CFDMainCase.WarningMessage = e.Error.Message;
                logger.Error(e.Error.Message);
            }
        }
    }
}
