/*
 * View model for one project tile built from a SimScaleProject; BackgroundTaskModel creates one
 * per listed project. The chained constructors fill the name, project number, description, owner
 * and creation time, and wire GoToProjectCommand. The tile keeps no selection of its own:
 * SelectedProject and the command both write to the shared main view model reached through IoC,
 * which then loads the project view.
 */
using CORE.CFD.Simscale.SimScale_Project;
using CORE.CFD.Simscale;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Windows.Input;
using CORE.CFD.Kernel;

namespace CORE.CFD.ViewModels
{
    public class ProjectTileViewModel : BaseViewModel
    {
        #region Declarations
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private string _projectNr;
        public string ProjectNr
        {
            get { return _projectNr; }
            set
            {
                if (string.Equals(_projectNr, value, StringComparison.Ordinal))
                    return;
                _projectNr = value;
                RaisePropertyChanged("ProjectNr");
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        private string location;
        public string Location
        {
            get { return location; }
            set
            {
                if (string.Equals(location, value, StringComparison.Ordinal))
                    return;
                location = value;
                RaisePropertyChanged("Location");
            }
        }

        private string owner;
        public string Owner
        {
            get { return owner; }
            set
            {
                if (string.Equals(owner, value, StringComparison.Ordinal))
                    return;
                owner = value;
                RaisePropertyChanged("Owner");
            }
        }

        private DateTimeOffset? createdAt;
        public DateTimeOffset? CreatedAt
        {
            get { return createdAt; }
            set
            {
                if (Nullable.Equals(createdAt, value))
                    return;
                createdAt = value;
                RaisePropertyChanged("CreatedAt");
            }
        }

        /// <summary>
        /// Computed on each read by the main view model from Project, with no backing field; the
        /// Project setter raises its notification so bindings refresh when the project changes.
        /// </summary>
        public string SinceCreated
        {
            get { return IoC.Application.CalculateTimeSinceCreated(Project);
            }
        }

        private SimScaleProject project;
        public SimScaleProject Project
        {
            get { return project; }
            set
            {
                if (Object.Equals(project, value))
                    return;
                project = value;
                // Raised before "Project" because SinceCreated derives from the project; both fire
                // only when Object.Equals reports a different project.
                RaisePropertyChanged("SinceCreated");
                RaisePropertyChanged("Project");
            } 
        }

        private ICommand goToProjectCommand;
        public ICommand GoToProjectCommand
        {
            get { return goToProjectCommand; }
            set
            {
                if (Object.Equals(goToProjectCommand, value))
                    return;
                goToProjectCommand = value;
                RaisePropertyChanged("GoToProjectCommand");
            }
        }

        private ICFDContextPipeline _pipeline;

        /// <summary>
        /// Reads and writes the single selection held by the main view model, so every tile sees
        /// the same value and setting it through one tile changes it for all; the notification is
        /// raised only on this tile.
        /// </summary>
        public SimScaleProject SelectedProject
        {
            get { return IoC.Application.SelectedProject; }
            set
            {
                if (Object.Equals(SelectedProject, value))
                    return;
                IoC.Application.SelectedProject = value;
                RaisePropertyChanged("SelectedProject");

            } 
        }
        #endregion Declarations


        #region Constructors
        public ProjectTileViewModel(ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
            GoToProjectCommand = new RelayCommand(GoToProject);

        }

        public ProjectTileViewModel(ICFDContextPipeline pipeline, string name, string description) : this(pipeline)
        {
            Name = name;
            // The project number is the text before the first hyphen, trimmed: "1234 - Office"
            // gives "1234", and a name without a hyphen gives the whole trimmed name. A null name
            // throws here.
            ProjectNr = name.Split('-')[0].Trim();
            Description = description;
        }


        /// <summary>
        /// project.Name and project.Description are read in the chained call before this body runs,
        /// so project must not be null.
        /// </summary>
        public ProjectTileViewModel(ICFDContextPipeline pipeline, SimScaleProject project) : this(pipeline, project.Name, project.Description)
        {
            Project = project;
            // Owner holds a display prefix, "by: " plus the project's owner, not the raw owner
            // value.
            Owner = "by: " + project.Owner;
            CreatedAt = project.CreatedAt;
        }

        #endregion Constructors


        #region Commands
        private void GoToProject()
        {
            // The selection is stored before LoadingContent is called, so the project view is
            // requested only once SelectedProject points at this tile's project.
            IoC.Application.SelectedProject = Project;
            IoC.Application.LoadingContent(LoadingID.ProjectView);
        }

        #endregion Commands

    }
}
