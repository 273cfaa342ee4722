/*
 * Backs the new-project form: four text fields start with the default texts in
 * CFDMainCaseViewModel.originalTextValues, and a command validates them and starts a project. A
 * field fails when its text still equals any of those default texts, and the names of failing
 * fields are joined into WarningMessage. On success it replaces the application's main case with a
 * new CFDMainCaseViewModel, copies the fields into it, logs them, creates the default layer tiles
 * and opens the first settings page. That page reads the Proposed tile as soon as it is
 * constructed, so PopulateLayerGroups has to run before the navigation.
 */
using System.Collections.Generic;
using System.Windows.Input;

using CORE.MVVM.Template.ViewModels;
using CORE.CFD.Kernel;

namespace CORE.CFD.ViewModels
{
    public class NewProjectViewModel : BaseViewModel
    {
        private string projectName;
        private string projectNr;
        private string description;
        private string location;
        
        private ICommand newProjectCommand;
        /// <summary>
        /// Rebuilt on every CheckInputs call and read by NewProject to build the message.
        /// </summary>
        private List<string> failedInputs = new List<string>();

        // Pipeline object
        private ICFDContextPipeline _pipeline;
        /// <summary>
        /// Empty means no warning is shown; the setter below raises the change notification.
        /// </summary>
        private string warningMessage = "";

        // Values for input text fields

        public string ProjectName
        {
            get => projectName;
            set
            {
                // Ordinal comparison, so a change in letter case counts as a change and is
                // announced.
                if (string.Equals(projectName, value, System.StringComparison.Ordinal)) return;
                projectName = value;
                RaisePropertyChanged("ProjectName");
            }
        }

        public string ProjectNr
        {
            get => projectNr;
            set
            {
                if (string.Equals(projectNr, value, System.StringComparison.Ordinal)) return;
                projectNr = value;
                RaisePropertyChanged("ProjectNr");
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, System.StringComparison.Ordinal)) return;
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        public string Location
        {
            get => location;
            set
            {
                if (string.Equals(location, value, System.StringComparison.Ordinal)) return;
                location = value;
                RaisePropertyChanged("Location");
            }
        }

        public string WarningMessage
        {
            get => warningMessage;
            set
            {
                if (string.Equals(warningMessage, value, System.StringComparison.Ordinal)) return;
                warningMessage = value;
                RaisePropertyChanged("WarningMessage");
            }
        }

        public ICommand NewProjectCommand
        {
            get => newProjectCommand;
            set
            {
                if (Equals(newProjectCommand, value)) return;
                newProjectCommand = value;
                RaisePropertyChanged("NewProjectCommand");
            }
        }

        // CONSTRUCTOR

        public NewProjectViewModel(Kernel.ICFDContextPipeline pipeline)
        {
            // Pipeline instance
            _pipeline = pipeline;
            // The command runs NewProject; no can-execute condition is passed.
            NewProjectCommand = new RelayCommand(NewProject);

            // Keys are the property names through nameof, so renaming a property changes which
            // default text is looked up.
            ProjectName = CFDMainCaseViewModel.originalTextValues[nameof(ProjectName)];
            ProjectNr = CFDMainCaseViewModel.originalTextValues[nameof(ProjectNr)];
            Description = CFDMainCaseViewModel.originalTextValues[nameof(Description)];
            Location = CFDMainCaseViewModel.originalTextValues[nameof(Location)];
        }

        // METHODS

        private void NewProject()
        {

            if (CheckInputs(ProjectName, ProjectNr, Description, Location))
            {
                // Clears any message from an earlier failed attempt.
                WarningMessage = "";
                // The new main case replaces the previous one, so any project state held there is
                // dropped.
                IoC.Application.CFDMainCase = new CFDMainCaseViewModel(_pipeline);
                IoC.Application.CFDMainCase.ProjectName = ProjectName;
                IoC.Application.CFDMainCase.ProjectNr = ProjectNr;
                IoC.Application.CFDMainCase.Description = Description;
                IoC.Application.CFDMainCase.Location = Location;

                // Uses the new case's own log, so these entries belong to the project being
                // created.
                var logger = IoC.Application.CFDMainCase.Logs.Logger;
                logger.Info("Creating new Project");
                logger.Info($"Project Name: {ProjectName}");
                logger.Info($"Project Nr: {ProjectNr}");
                logger.Info($"Description: {Description}");
                logger.Info($"Location: {Location}");

                // The tiles are added to the new case's collections before the first settings page
                // reads them.
                PopulateLayerGroups();
                IoC.Application.GoToPage<NewProjectSettings01ViewModel>();
            }
            else
            {
                // For example, with the name and location untouched this reads "Please provide a
                // valid input for: Project Name, Location."
                WarningMessage = string.Format("Please provide a valid input for: {0}.", string.Join(", ", failedInputs));
            }
        }

        private bool CheckInputs(string projectName, string projectNr, string description, string location)
        {
            // A field is checked against all default values, not only its own, so typing another
            // field's default text also fails; List.Contains on strings compares ordinally and
            // case-sensitively.
            var originalValues = new List<string>(CFDMainCaseViewModel.originalTextValues.Values);

            failedInputs = new List<string>();

            if (originalValues.Contains(projectName))
            {
                failedInputs.Add("Project Name");
            }
            if (originalValues.Contains(projectNr))
            {
                failedInputs.Add("Project Number");
            }
            if (originalValues.Contains(description))
            {
                failedInputs.Add("Description");
            }
            if (originalValues.Contains(location))
            {
                failedInputs.Add("Location");
            }

            // Valid only when no field was added to the failure list.
            if (failedInputs.Count > 0)
            {
                return false;
            }
            return true;
        }

        private void PopulateLayerGroups()
        {
            // Fresh collections, so nothing carries over from an earlier project.
            IoC.Application.CFDMainCase.DefaultLayers = new System.Collections.ObjectModel.ObservableCollection<SelectLayerTileViewModel>();
            IoC.Application.CFDMainCase.DefaultVegetationLayers = new System.Collections.ObjectModel.ObservableCollection<SelectLayerVegetationTileViewModel>();
            IoC.Application.CFDMainCase.AdditionalScenarios = new System.Collections.ObjectModel.ObservableCollection<SelectLayerTileViewModel>();

            // The three default tiles are added in the order Proposed, Context, Ground; only
            // Proposed is checked by the first settings page.
            var layer1 = new SelectLayerTileViewModel(_pipeline, "Proposed", "Building(s) of interest", LayerGroup.Proposed);
            var layer2 = new SelectLayerTileViewModel(_pipeline, "Context", "Surrounding Context", LayerGroup.Context);
            var layer3 = new SelectLayerTileViewModel(_pipeline, "Ground", "Ground Surfaces", LayerGroup.Ground);

            // Vegetation goes in its own collection with its own tile type.
            var layer4 = new SelectLayerVegetationTileViewModel(_pipeline, "Vegetation", "Vegetation (Optional)", LayerGroup.Vegetation);

            IoC.Application.CFDMainCase.DefaultLayers.Add(layer1);
            IoC.Application.CFDMainCase.DefaultLayers.Add(layer2);
            IoC.Application.CFDMainCase.DefaultLayers.Add(layer3);

            IoC.Application.CFDMainCase.DefaultVegetationLayers.Add(layer4);
        }
    }
}
