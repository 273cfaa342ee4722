/*
 * Acts as the application's top-level view model, holding the current page, two history stacks for
 * back and forward navigation, the project list, the selected project's data, the loading state
 * and the commands that open external links. GoToPage resolves each page from IoC.Container and
 * records the page being left, and the back and forward methods move pages between the two stacks.
 * Background work goes through a BackgroundTaskModel: its progress callbacks bump Progress, and
 * its completion callbacks clear IsLoading and open the next page. Authenticate starts a project
 * fetch, waits on IsLoading, and opens the setup page if the fetch, licence acceptance or either
 * environment setting is missing.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CORE.CFD.Kernel;
using CORE.CFD.Kernel.EnsightGold;
using CORE.CFD.Kernel.VTK;
using CORE.CFD.Simscale.SimScale_Project;
using CORE.MVVM.Template.ViewModels;

#endregion

namespace CORE.CFD.ViewModels;

public class CFDMainViewModel : BaseViewModel, ICFDMainViewModel
{
    private CFDMainCaseViewModel cfdMainCase;
    private ObservableCollection<ProjectTileViewModel> projects;
    private SimScaleProject selectedProject;
    private List<SimScaleSimulationSetup> selectedProjectSetups;
    private List<SimScaleSimulationRun> selectedProjectRuns;
    private Dictionary<Guid?, List<SimScaleResult>> selectedProjectResults;
    private ProjectTreeViewModel selectedProjectTree;

    private string message = "";
    private BaseViewModel currentPage;
    private readonly string LicensePath = "https://www.vendor.example/nuada-cfd-eula";

    private readonly string EULA_TT_Path =
        "https://www.vendor.example/nuada-cfd-eula";

    private readonly string EULA_SimScale_Path = "https://www.simscale.com/terms-and-conditions/";

    private readonly string EPWMap_Path = "https://www.ladybug.tools/epwmap/";

    private readonly string DocumentationPath = "https://docs.vendor.example/nuada-cfd/";
    /// <summary>
    /// Readonly, so it can only be given its value in the constructor, where templateEmail builds
    /// it.
    /// </summary>
    private readonly string mailTo_Link;
    private readonly string feedback_Link = "https://www.simscale.com/forum/c/nuada-cfd-rhino-plugin-support";
    private EnsightGoldCase ensightCase;
    private VTKCase vtkCase;
    private HeaderViewModel headerControl;
    private ICommand goToProjectsCentralCommand;
    private FooterViewModel footerControl;
    private ICommand goToNewProjectCommand;
    /// <summary>
    /// Back history: GoToPage and GoForwardOnePage push the page being left here, and GoBackOnePage
    /// pops from it.
    /// </summary>
    private Stack<BaseViewModel> visitedPages;
    /// <summary>
    /// Forward history: only GoBackOnePage fills it, and GoForwardOnePage empties it one page at a
    /// time.
    /// </summary>
    private Stack<BaseViewModel> backedPages;

    public CFDMainViewModel(ICFDContextPipeline pipeline)
    {
        // Must be assigned first, because HeaderViewModel and CFDMainCaseViewModel below are built
        // with it.
        _pipeline = pipeline;
        mailTo_Link = templateEmail();

        GoToProjectsCentralCommand = new RelayCommand(GoToProjectsPage);
        GoToNewProjectCommand = new RelayCommand(NewProject);
        // Both stacks are created before any navigation, since GoToPage and the back and forward
        // methods use them without null checks.
        VisitedPages = new Stack<BaseViewModel>();
        BackedPages = new Stack<BaseViewModel>();
        HeaderControl = new HeaderViewModel(_pipeline);
        FooterControl = new FooterViewModel();
        OpenLicenseLinkCommand = new RelayCommand(GoToLicenseLink);

        CFDMainCase = new CFDMainCaseViewModel(_pipeline);
        IsUserLoggedIn = false;
        EULA_TT_RequestNavigate = new RelayCommand(GoToEULA_TT);
        EULA_SimScale_RequestNavigate = new RelayCommand(GoToEULA_SimScale);
        Projects = new ObservableCollection<ProjectTileViewModel>();
        _taskModel = new BackgroundTaskModel();
        _loadingText = string.Empty;
        // Must exist before the next call, which reads its Logger and Manager.
        centralLogs = new Log();
        // Passes the shared message field as out so the logger setup writes into the same text
        // later used for warnings.
        Log.SetDefaultLogPath(centralLogs.Logger, centralLogs.Manager, out message);
    }

    public CFDMainCaseViewModel CFDMainCase
    {
        get => cfdMainCase;
        set
        {
            if (Equals(cfdMainCase, value))
            {
                return;
            }

            cfdMainCase = value;
            RaisePropertyChanged(nameof(CFDMainCase));
        }
    }

    public ObservableCollection<ProjectTileViewModel> Projects
    {
        get => projects;
        set
        {
            if (Equals(projects, value))
            {
                return;
            }

            projects = value;
            RaisePropertyChanged(nameof(Projects));
        }
    }

    public SimScaleProject SelectedProject
    {
        get => selectedProject;
        set
        {
            if (Equals(selectedProject, value))
            {
                return;
            }

            selectedProject = value;
            RaisePropertyChanged(nameof(SelectedProject));
        }
    }

    public List<SimScaleSimulationSetup> SelectedProjectSetups
    {
        get => selectedProjectSetups;
        set
        {
            if (Equals(selectedProjectSetups, value))
            {
                return;
            }

            selectedProjectSetups = value;
            RaisePropertyChanged(nameof(SelectedProjectSetups));
        }
    }

    public List<SimScaleSimulationRun> SelectedProjectRuns
    {
        get => selectedProjectRuns;
        set
        {
            if (Equals(selectedProjectRuns, value))
            {
                return;
            }

            selectedProjectRuns = value;
            RaisePropertyChanged(nameof(SelectedProjectRuns));
        }
    }

    public Dictionary<Guid?, List<SimScaleResult>> SelectedProjectResults
    {
        get => selectedProjectResults;
        set
        {
            if (Equals(selectedProjectResults, value))
            {
                return;
            }

            selectedProjectResults = value;
            RaisePropertyChanged(nameof(SelectedProjectResults));
        }
    }

    public ProjectTreeViewModel SelectedProjectTree
    {
        get => selectedProjectTree;
        set
        {
            if (Equals(selectedProjectTree, value))
            {
                return;
            }

            selectedProjectTree = value;
            RaisePropertyChanged(nameof(SelectedProjectTree));
        }
    }

    /// <summary>
    /// Starts true from its field initializer, and FetchComplete sets it to true for an empty
    /// project list and false otherwise.
    /// </summary>
    public bool ShowWelcomeText
    {
        get => showWelcomeText;
        set
        {
            if (showWelcomeText == value)
            {
                return;
            }

            showWelcomeText = value;
            RaisePropertyChanged(nameof(ShowWelcomeText));
        }
    }

    public BaseViewModel CurrentPage
    {
        get => currentPage;
        set
        {
            if (Equals(currentPage, value))
            {
                return;
            }

            // ShowHeader and ShowFooter are computed from CurrentPage and have no setters, so they
            // are raised here to make bindings re-read them.
            currentPage = value;
            RaisePropertyChanged(nameof(ShowHeader));
            RaisePropertyChanged(nameof(ShowFooter));
            RaisePropertyChanged(nameof(CurrentPage));
        }
    }

    public ICommand OpenLicenseLinkCommand { get; }

    public EnsightGoldCase EnsightCase
    {
        get => ensightCase;
        set
        {
            if (Equals(ensightCase, value))
            {
                return;
            }

            ensightCase = value;
            RaisePropertyChanged(nameof(EnsightCase));
        }
    }

    public VTKCase VTKCase
    {
        get => vtkCase;
        set
        {
            if (Equals(vtkCase, value))
            {
                return;
            }

            vtkCase = value;
            RaisePropertyChanged(nameof(VTKCase));
        }
    }

    public HeaderViewModel HeaderControl
    {
        get => headerControl;
        set
        {
            if (Equals(headerControl, value))
            {
                return;
            }

            headerControl = value;
            RaisePropertyChanged(nameof(HeaderControl));
        }
    }

    public ICommand GoToProjectsCentralCommand
    {
        get => goToProjectsCentralCommand;
        set
        {
            if (Equals(goToProjectsCentralCommand, value))
            {
                return;
            }

            goToProjectsCentralCommand = value;
            RaisePropertyChanged(nameof(GoToProjectsCentralCommand));
        }
    }

    public FooterViewModel FooterControl
    {
        get => footerControl;
        set
        {
            if (Equals(footerControl, value))
            {
                return;
            }

            footerControl = value;
            RaisePropertyChanged(nameof(FooterControl));
        }
    }

    public ICommand GoToNewProjectCommand
    {
        get => goToNewProjectCommand;
        set
        {
            if (Equals(goToNewProjectCommand, value))
            {
                return;
            }

            goToNewProjectCommand = value;
            RaisePropertyChanged(nameof(GoToNewProjectCommand));
        }
    }

    private Stack<BaseViewModel> VisitedPages
    {
        get => visitedPages;
        set
        {
            if (Equals(visitedPages, value))
            {
                return;
            }

            visitedPages = value;
            RaisePropertyChanged(nameof(VisitedPages));
        }
    }

    private Stack<BaseViewModel> BackedPages
    {
        get => backedPages;
        set
        {
            if (Equals(backedPages, value))
            {
                return;
            }

            backedPages = value;
            RaisePropertyChanged(nameof(BackedPages));
        }
    }

    private bool isUserLoggedIn;

    public bool IsUserLoggedIn
    {
        get => isUserLoggedIn;
        set
        {
            if (isUserLoggedIn == value)
            {
                return;
            }

            isUserLoggedIn = value;
            RaisePropertyChanged(nameof(IsUserLoggedIn));
        }
    }

    /// <summary>
    /// Authenticate polls this flag. It goes true when a background task starts and false in that
    /// task's completion callback.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }
    }

    /// <summary>
    /// Counts progress callbacks up from 0 instead of holding a percentage, then is forced to 100
    /// on completion. For example, 37 callbacks show 37 and then 100. Authenticate treats any value
    /// of 100 or more as finished.
    /// </summary>
    public int Progress
    {
        get => _progress;
        set
        {
            if (_progress != value)
            {
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }
    }

    public string LoadingText
    {
        get => _loadingText;
        set
        {
            if (string.Equals(_loadingText, value, StringComparison.Ordinal))
            {
                return;
            }

            _loadingText = value;
            RaisePropertyChanged(nameof(LoadingText));
        }
    }

    public ICommand EULA_TT_RequestNavigate { get; }
    public ICommand EULA_SimScale_RequestNavigate { get; }

    public string EULA_TT_URL => EULA_TT_Path;

    public string EULA_SimScale_URL => EULA_SimScale_Path;

    public bool AuthSuccess
    {
        get => authSuccess;
        set
        {
            if (authSuccess == value)
            {
                return;
            }

            authSuccess = value;
            RaisePropertyChanged(nameof(AuthSuccess));
        }
    }

    public Log CentralAppLogs => centralLogs;

    public bool HasUserAcceptedEULA
    {
        get => dq;
        set
        {
            if (dq == value)
            {
                return;
            }

            dq = value;
            RaisePropertyChanged(nameof(HasUserAcceptedEULA));
        }
    }

    LayerGroup selectedLayerGroup;


    public LayerGroup SelectedLayerGroup
    {
        get => selectedLayerGroup;
        set
        {
            if (selectedLayerGroup == value)
            {
                return;
            }

            selectedLayerGroup = value;
            RaisePropertyChanged(nameof(SelectedLayerGroup));
        }
    }

    string selectedLayerGroupName = string.Empty;

    public string SelectedLayerGroupName
    {
        get => selectedLayerGroupName;
        set
        {
            if (string.Equals(selectedLayerGroupName, value, StringComparison.Ordinal))
            {
                return;
            }

            selectedLayerGroupName = value;
            RaisePropertyChanged(nameof(SelectedLayerGroupName));
        }
    }

    /// <summary>
    /// Hidden only on the login and setup pages. The test compares exact runtime types, so a
    /// subclass of either page would still show the header.
    /// </summary>
    public bool ShowHeader => CurrentPage.GetType() != typeof(LoginPageViewModel) &&
                              CurrentPage.GetType() != typeof(AppSetupViewModel);

    public bool ShowFooter => CurrentPage.GetType() != typeof(LoginPageViewModel) &&
                              CurrentPage.GetType() != typeof(AppSetupViewModel);

    /// <summary>
    /// Example: after visiting A, B and C, VisitedPages holds A and B. Going back pushes C onto
    /// BackedPages, makes B current and leaves A. With an empty history the call does nothing.
    /// </summary>
    public void GoBackOnePage()
    {
        if (VisitedPages.Count > 0)
        {
            BackedPages.Push(CurrentPage);
            CurrentPage = VisitedPages.Pop();
        }
    }

    /// <summary>
    /// The page being left goes onto VisitedPages so GoBackOnePage can return to it.
    /// </summary>
    public void GoForwardOnePage()
    {
        if (BackedPages.Count > 0)
        {
            VisitedPages.Push(CurrentPage);
            CurrentPage = BackedPages.Pop();
        }
    }

    private void AddToStack(BaseViewModel vm)
    {
        VisitedPages.Push(vm);
    }

    /// <summary>
    /// Every forward navigation records the current page first; the first call has none to record.
    /// The forward stack is not cleared here, so old forward entries survive a new navigation.
    /// </summary>
    public void GoToPage<T>() where T : BaseViewModel
    {
        if (CurrentPage != null)
            VisitedPages.Push(CurrentPage);
        // Assigning through the CurrentPage setter also raises the ShowHeader and ShowFooter
        // changes.
        CurrentPage = IoC.Container.Resolve<T>();
    }

    public void GoToProjectsPage()
    {
        GoToPage<ProjectsCentralViewModel>();
    }

    public void NewProject()
    {
        // Gives the application a fresh case object before the new-project page is resolved, so
        // later reads of IoC.Application.CFDMainCase see the new case, not the previous one.
        IoC.Application.CFDMainCase = new CFDMainCaseViewModel(_pipeline);
        GoToPage<NewProjectViewModel>();
    }

    public void GoToLicenseLink()
    {
        VisitHttpLink(LicensePath);
    }

    /// <summary>
    /// Every link command goes through this method, and the string is passed to Process.Start
    /// unchanged.
    /// </summary>
    private void VisitHttpLink(string path)
    {
        Process.Start(path);
    }

    public void GoToEULA_TT()
    {
        VisitHttpLink(EULA_TT_Path);
    }

    public void GoToEULA_SimScale()
    {
        VisitHttpLink(EULA_SimScale_Path);
    }

    public void GoToEPWMap()
    {
        VisitHttpLink(EPWMap_Path);
    }

    public void GetAPIKey()
    {
        // Opens the mailto link built by templateEmail, not a web page.
        VisitHttpLink(mailTo_Link);
    }

    public void SendFeedback()
    {
        VisitHttpLink(feedback_Link);
    }

    public void GoToDocumentation()
    {
        VisitHttpLink(DocumentationPath);
    }

    public void Authenticate()
    {
        // Starts true, so if the loop below never runs, the Progress check after it decides the
        // value.
        var AuthState = true;
        var environVar = Environment.GetEnvironmentVariable("SIMSCALE_API_KEY");
        var environVar1 = Environment.GetEnvironmentVariable("SIMSCALE_API_URL");
        // Sets IsLoading before it returns, so the loop below waits for this fetch.
        RefreshAndFetchProjectsBackground();
        // Blocks the calling thread, checking every 50 ms and copying AuthSuccess on each pass
        // until the completion callback clears IsLoading.
        while (IsLoading)
        {
            AuthState = AuthSuccess;
            Thread.Sleep(50);
        }

        // Covers a fetch that finished before the loop was reached: the loop body never ran, so
        // AuthSuccess is read here instead.
        if (Progress >= 100)
        {
            AuthState = AuthSuccess;
        }

        // Any one of these conditions (no project list, no licence acceptance, a missing key or URL)
        // sends the user to the setup page; AuthSuccess is still written afterwards either way.
        if (AuthState == false || HasUserAcceptedEULA == false || string.IsNullOrEmpty(environVar)
            || string.IsNullOrEmpty(environVar1))
        {
            message = "No API Key or URL available - Ensure you have access to run simulations on Simscale!";
            centralLogs.Logger.Warn(message);
            GoToPage<AppSetupViewModel>();
        }

        AuthSuccess = AuthState;
    }

    public void RefreshAndFetchProjectsBackground(bool quickTest = false, bool gotoPage = false)
    {
        // Kept in a field as well as passed on, although the shown code reads it only in the call
        // below.
        this.quickTest = quickTest;
        // IsLoading and Progress are reset before the task starts, so anything polling them does
        // not see the previous run's final values.
        IsLoading = true;
        Progress = 0;
        _taskModel.FetchProjectsRunningTask(
            onProgressChanged: () => { Progress++; },
            onComplete: () => { FetchComplete(gotoPage); },
            centralLogs,
            this.quickTest,
            _pipeline);
    }

    /// <summary>
    /// AuthSuccess comes from the fetch (a listing that came back, even an empty one). An empty
    /// project list shows the welcome text, on the projects page once signed in.
    /// </summary>
    private void FetchComplete(bool gotoPage)
    {
        IsLoading = false;
        Progress = 100;
        if (Projects.Count > 0)
        {
            AuthSuccess = true;
            // The Projects reference has not changed, so its setter raised nothing; this tells
            // bindings to re-read the collection.
            RaisePropertyChanged(nameof(Projects));

            ShowWelcomeText = false;
            if (gotoPage)
            {
                GoToPage<ProjectsCentralViewModel>();
            }
        }
        else
        {
            ShowWelcomeText = true;
            // With no projects, the projects page opens only if AuthSuccess is already true;
            // otherwise the current page stays.
            if (gotoPage && AuthSuccess)
            {
                GoToPage<ProjectsCentralViewModel>();
            }
        }
    }

    public void LoadingContent(LoadingID loadingID)
    {
        // Opening the loading page pushes the previous page onto VisitedPages, and the completion
        // callback's GoToPage later pushes the loading page as well. A LoadingID with no case
        // below only shows the loading page.
        IoC.Application.GoToPage<LoadingPageViewModel>();
        switch (loadingID)
        {
            case LoadingID.ProjectsCentral:
            {
                LoadingText = "Loading your Projects...";
                RefreshAndFetchProjectsBackground(false, true);
                break;
            }
            case LoadingID.ProjectView:
            {
                LoadingText = "Retrieving your Project...";

                // Depends on SelectedProject being set beforehand; the completion callback then
                // opens the project page.
                RefreshAndDeconstructProjectBackground(SelectedProject);

                break;
            }
        }
    }

    public void RefreshAndDeconstructProjectBackground(SimScaleProject project)
    {
        IsLoading = true;
        Progress = 0;
        _taskModel.DeconstructProjectRunningTask(
            onProgressChanged: () => { Progress++; },
            onComplete: () => { FetchProjectComplete(); },
            project, centralLogs);
    }

    private void FetchProjectComplete()
    {
        IsLoading = false;
        Progress = 100;
        GoToPage<ProjectViewModel>();
    }

    public string CalculateTimeSinceCreated(SimScaleProject project)
    {
        var timeLabel = "";


        if (project != null)
        {
            DateTimeOffset createdDate = project.CreatedAt.Value;
            TimeSpan t = DateTimeOffset.Now - createdDate;
            // Whole days are shown only after more than 24 hours. For example, 1.6 days gives "2
            // days ago", exactly 1 day gives "24 hours ago", and 0.4 days (9.6 hours) gives "10
            // hours ago". A null project returns an empty string.
            if (t.TotalDays > 1)
            {
                timeLabel = (int)Math.Round(t.TotalDays) + " days ago";
            }
            else
            {
                timeLabel = (int)Math.Round(t.TotalHours) + " hours ago";
            }
        }

        return timeLabel;
    }

    public void ResetViewAndProjects()
    {
        // Clears the pipeline's preview and puts in an empty tree, so the next project starts
        // blank. The header's new-project and projects commands call this before leaving a
        // project.
        _pipeline.PurgePreview();
        SelectedProjectTree = new ProjectTreeViewModel();
        SelectedProject = null;
    }

    private string templateEmail()
    {
        // Joins the subject, a body split into lines with Environment.NewLine, and a cc parameter
        // added after the body text.
        var mailtoLink = "mailto:sales@simscale.com?subject=Nuada.CFD API Key&body=" +
                   "Hi there! " + Environment.NewLine +
                   "I would like to receive an API Key for access to the Nuada.CFD app. Please get in touch." +
                   Environment.NewLine +
                   "Thanks!" +
                   "&cc=team@vendor.example";

        return mailtoLink;
    }

    /// <summary>
    /// Removes every scenario with that exact, case-sensitive name, with its collected layers. The
    /// matches are copied to a list first so the collection is not changed while it is being
    /// enumerated; no match does nothing.
    /// </summary>
    public void DeleteScenario(string name)
    {
        // The name is removed from the selected set first, whether or not a matching scenario
        // exists.
        IoC.Application.CFDMainCase.SelectedScenarios.Remove(name);
        var toDelete = IoC.Application.CFDMainCase.AdditionalScenarios.Where(a => a.Name == name).ToList();
        if (toDelete.Count > 0)
        {
            foreach (var item in toDelete)
            {
                IoC.Application.CFDMainCase.AdditionalScenarios.Remove(item);
            }
        }
    }

    #region Private Fields

    /// <summary>
    /// Runs both the project fetch and the project deconstruction, and the callbacks passed to it
    /// update this view model.
    /// </summary>
    private BackgroundTaskModel _taskModel;
    private bool _isLoading;
    private int _progress;

    private string _loadingText;

    #endregion

    private bool dq;

    private readonly Log centralLogs;
    private bool authSuccess;
    private bool success;
    private bool quickTest;

    private bool showWelcomeText = true;

    private ICFDContextPipeline _pipeline;
}
