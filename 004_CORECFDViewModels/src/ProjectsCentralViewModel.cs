/*
 * Backs the projects overview page; its properties read and write application-wide state in
 * IoC.Application instead of local fields. The constructor shows the welcome text, then
 * authenticates when the EULA has already been accepted and otherwise navigates to the app setup
 * page. Assigning a non-empty project collection hides the welcome text.
 */
using CORE.MVVM.Template.ViewModels;
using System.Collections.ObjectModel;

namespace CORE.CFD.ViewModels
{
    public class ProjectsCentralViewModel : BaseViewModel
    {
        // OBSERVABLE PROPERTIES
        public bool ShowWelcomeText
        {
            get => IoC.Application.ShowWelcomeText;
            set
            {
                // Unchanged values raise no notification, and the value is stored
                // application-wide.
                if (ShowWelcomeText == value) return;
                IoC.Application.ShowWelcomeText = value;
                RaisePropertyChanged("ShowWelcomeText");
            }
        }

        private ProjectTileViewModel projectTile;
        public ProjectTileViewModel ProjectTile
        {
            get => projectTile;
            set
            {
                if (Equals(projectTile, value)) return;
                projectTile = value;
                RaisePropertyChanged("ProjectTile");
            }
        }

        public bool HasUserAcceptedEULA
        {
            get => IoC.Application.HasUserAcceptedEULA;
            set
            {
                if (HasUserAcceptedEULA == value) return;
                IoC.Application.HasUserAcceptedEULA = value;
                RaisePropertyChanged("HasUserAcceptedEULA");
            }
        }

        public bool IsLoading
        {
            get => IoC.Application.IsLoading;
            set
            {
                if (IsLoading == value) return;
                IoC.Application.IsLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        public ObservableCollection<ProjectTileViewModel> Projects
        {
            get => IoC.Application.Projects;
            set
            {
                if (Equals(Projects, value)) return;
                IoC.Application.Projects = value;
                // Runs only when a new collection is assigned, not when items are added to the
                // existing one; an empty collection leaves the welcome text as it was.
                if (Projects.Count > 0)
                {
                    ShowWelcomeText = false;
                }
                RaisePropertyChanged("Projects");
            }
        }

        // Pipeline variable
        private Kernel.ICFDContextPipeline _pipeline;

        // METHODS
        public ProjectsCentralViewModel(Kernel.ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
            // Reset each time the page is built, before any projects are assigned.
            ShowWelcomeText = true;
            if (HasUserAcceptedEULA)
            {
                // The returned success flag is not used here; the outcome stays in
                // IoC.Application.AuthSuccess.
                Authenticate();
            }
            else
            {
                // Navigation starts from inside the constructor, while this page is still being
                // built.
                IoC.Application.GoToPage<AppSetupViewModel>(); 
            }
        }

        private bool Authenticate()
        {
            // The call returns nothing; success is read afterwards from AuthSuccess.
            IoC.Application.Authenticate();
            return IoC.Application.AuthSuccess;
        }
    }
}
