using CORE.CFD.Kernel;
using CORE.CFD.Kernel.EnsightGold;
using CORE.CFD.Kernel.VTK;
using CORE.CFD.Simscale.SimScale_Project;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    /// <summary>
    /// Contract for the main window's view model, covering projects, login, licence acceptance,
    /// navigation and loading progress.
    /// </summary>
    public interface ICFDMainViewModel
    {
        #region Properties

        CFDMainCaseViewModel CFDMainCase { get; set; }

        /// <summary>
        /// Gets the CurrentPage of the MainViewModel
        /// </summary>
        BaseViewModel CurrentPage { get; set; }

        ObservableCollection<ProjectTileViewModel> Projects { get; set; }
        SimScaleProject SelectedProject { get; set; }
        List<SimScaleSimulationSetup> SelectedProjectSetups { get; set; }
        List<SimScaleSimulationRun> SelectedProjectRuns { get; set; }
        /// <summary>
        /// Keys are nullable, so results may be grouped under a null key.
        /// </summary>
        Dictionary<Guid?, List<SimScaleResult>> SelectedProjectResults { get; set; }

        ProjectTreeViewModel SelectedProjectTree { get; set; }
        EnsightGoldCase EnsightCase { get; set; }
        VTKCase VTKCase { get; set; }

        bool ShowWelcomeText { get; set; }

        bool IsUserLoggedIn { get; set; }
        bool HasUserAcceptedEULA { get; set; }
        bool AuthSuccess { get; set; }

        bool IsLoading { get; set; }
        int Progress { get; set; }

        /// <summary>
        /// Read-only links shown for licence acceptance, paired with the navigate commands below.
        /// </summary>
        string EULA_TT_URL { get; }
        string EULA_SimScale_URL { get; }

        string LoadingText { get; set; }


        #endregion

        #region Methods

        /// <summary>
        /// The type argument must derive from BaseViewModel, which also bounds CurrentPage.
        /// </summary>
        void GoToPage<T>() where T : BaseViewModel;

        /// <summary>
        /// Gets the GoToProjectsCentralCommand
        /// </summary>
        ICommand GoToProjectsCentralCommand { get; set; }
        ICommand GoToNewProjectCommand { get; set; }
        ICommand OpenLicenseLinkCommand { get; }
        ICommand EULA_TT_RequestNavigate { get; }
        ICommand EULA_SimScale_RequestNavigate { get; }

        LayerGroup SelectedLayerGroup { get; set; }
        string SelectedLayerGroupName { get; set; }

        Log CentralAppLogs { get; }

        #endregion
        /// <summary>
        /// Navigates to the previous page.
        /// </summary>
        void GoBackOnePage();

        /// <summary>
        /// Proceeds to the next page.
        /// </summary>
        void GoForwardOnePage();

        /// <summary>
        /// Whether or not to show the header
        /// </summary>
        bool ShowHeader { get; }

        /// <summary>
        /// Whether or not to show the footer
        /// </summary>
        bool ShowFooter { get; }

        /// <summary>
        /// Creates a new project.
        /// </summary>
        void NewProject();

        /// <summary>
        /// Returns to the projects page view.
        /// </summary>
        void GoToProjectsPage();

        /// <summary>
        /// Opens the license link.
        /// </summary>
        void GoToLicenseLink();
        void GoToEULA_TT();
        void GoToEULA_SimScale();
        void GoToEPWMap();
        void GetAPIKey();
        void SendFeedback();
        void GoToDocumentation();

        void Authenticate();

        /// <summary>
        /// Both flags default to false, so callers passing nothing get a plain refresh without
        /// navigation.
        /// </summary>
        void RefreshAndFetchProjectsBackground(bool quickTest = false, bool gotoPage = false);
        void RefreshAndDeconstructProjectBackground(SimScaleProject project);
        string CalculateTimeSinceCreated(SimScaleProject project);
        
        void ResetViewAndProjects();

        void DeleteScenario(string name);

        /// <summary>
        /// Takes a LoadingID to say which screen the loading state belongs to.
        /// </summary>
        void LoadingContent(LoadingID loadingID);
    }
}
