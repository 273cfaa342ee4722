/*
 * Supplies the commands and display values for the header bar. Each command is a RelayCommand
 * wired in the constructor to a method that forwards to IoC.Application, which handles the page
 * stacks, the loading flow and opening links, so the header keeps no navigation state of its own.
 * PlatformIcon and AppVersion are computed on every read: the icon comes from the pipeline, with a
 * bundled resource as fallback, and the version comes from the executing assembly.
 */
#region

using System.Windows;
using System.Windows.Input;
using CORE.CFD.Kernel;
using CORE.CFD.ViewModels.Properties;
using CORE.MVVM.Template.ViewModels;

#endregion

namespace CORE.CFD.ViewModels;

public class HeaderViewModel : BaseViewModel
{
    private ICommand goBackCommand;
    private ICommand goForwardCommand;
    private ICommand newProjectCommand;
    private ICommand goToProjectsCommand;
    private ICommand logoutCommand;
    private ICommand feedbackCommand;
    private ICommand documentationCommand;

    private ICFDContextPipeline _pipeline;

    public HeaderViewModel(ICFDContextPipeline pipeline)
    {
        // Kept only for PlatformIcon. All commands are created here, and the shown code never sets
        // them again.
        _pipeline = pipeline;
        GoForwardCommand = new RelayCommand(GoForward);
        GoBackCommand = new RelayCommand(GoBack);
        NewProjectCommand = new RelayCommand(NewProject);
        GoToProjectsCommand = new RelayCommand(GoToProjectsPage);
        LogoutCommand = new RelayCommand(LogOut);
        FeedbackCommand = new RelayCommand(SendFeedback);
        DocumentationCommand = new RelayCommand(GoToDocumentation);
    }

    public ICommand GoBackCommand
    {
        get => goBackCommand;
        set
        {
            if (Equals(goBackCommand, value))
            {
                return;
            }

            goBackCommand = value;
            RaisePropertyChanged(nameof(GoBackCommand));
        }
    }

    public ICommand GoForwardCommand
    {
        get => goForwardCommand;
        set
        {
            if (Equals(goForwardCommand, value))
            {
                return;
            }

            goForwardCommand = value;
            RaisePropertyChanged(nameof(GoForwardCommand));
        }
    }

    public ICommand NewProjectCommand
    {
        get => newProjectCommand;
        set
        {
            if (Equals(newProjectCommand, value))
            {
                return;
            }

            newProjectCommand = value;
            RaisePropertyChanged(nameof(NewProjectCommand));
        }
    }

    public ICommand GoToProjectsCommand
    {
        get => goToProjectsCommand;
        set
        {
            if (Equals(goToProjectsCommand, value))
            {
                return;
            }

            goToProjectsCommand = value;
            RaisePropertyChanged(nameof(GoToProjectsCommand));
        }
    }

    public ICommand LogoutCommand
    {
        get => logoutCommand;
        set
        {
            if (Equals(logoutCommand, value))
            {
                return;
            }

            logoutCommand = value;
            RaisePropertyChanged(nameof(LogoutCommand));
        }
    }

    public ICommand FeedbackCommand
    {
        get => feedbackCommand;
        set
        {
            if (Equals(feedbackCommand, value))
            {
                return;
            }

            feedbackCommand = value;
            RaisePropertyChanged(nameof(FeedbackCommand));
        }
    }

    public ICommand DocumentationCommand
    {
        get => documentationCommand;
        set
        {
            if (Equals(documentationCommand, value))
            {
                return;
            }

            documentationCommand = value;
            RaisePropertyChanged(nameof(DocumentationCommand));
        }
    }
    
    public System.Drawing.Bitmap PlatformIcon
    {
        get
        {
            var platformIcon = _pipeline.GetPlatformIcon();
            // When the pipeline returns null, the bundled Icon32px resource is used instead.
            if (platformIcon != null) return platformIcon;
            return Resources.Icon32px;
        }
    }

    public string AppVersion
    {
        get
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return $"v{version.Major}.{version.Minor}.{version.Build}";
        }
    }

    public void GoForward()
    {
        IoC.Application.GoForwardOnePage();
    }

    public void GoBack()
    {
        IoC.Application.GoBackOnePage();
    }

    public void NewProject()
    {
        // The reset runs first so the pipeline preview, project tree and selected project are
        // cleared before the new case is created.
        IoC.Application.ResetViewAndProjects();
        IoC.Application.NewProject();
    }

    public void GoToProjectsPage()
    {
        IoC.Application.ResetViewAndProjects();
        // Shows the loading page and starts a project fetch, which opens the projects page when it
        // completes.
        IoC.Application.LoadingContent(LoadingID.ProjectsCentral);
    }

    public void LogOut()
    {
        // Only the flag and the page change here; no stored project data or history stacks are
        // cleared.
        IoC.Application.IsUserLoggedIn = false;
        IoC.Application.GoToPage<LoginPageViewModel>();
    }

    public void SendFeedback()
    {
        IoC.Application.SendFeedback();
    }

    public void GoToDocumentation()
    {
        IoC.Application.GoToDocumentation();
    }
}
