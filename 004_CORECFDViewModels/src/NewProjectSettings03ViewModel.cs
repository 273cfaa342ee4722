/*
 * Builds the third page of the new-project flow, where the user picks the CFD fineness and the
 * simulation type. Its list and selection properties keep no state of their own: they read and
 * write the shared CFDMainCase behind IoC.Application, so the footer logs whatever is chosen here
 * when it leaves page 3. The constructor checks the layer selection made on earlier pages and
 * turns any problem into warning text. It hands that text to a page-3 footer with a Back button,
 * which then hides Continue.
 */
using System;
using System.Collections.ObjectModel;
using CORE.CFD;
using CORE.MVVM.Template.ViewModels;

namespace CORE.CFD.ViewModels
{
  /// <summary>
  /// Collect General Simulation Settings.
  /// CFD Fineness and simulation type
  /// </summary>
  public class NewProjectSettings03ViewModel : BaseViewModel
  {
    #region Properties

    /// <summary>
    /// Stays empty unless a constructor check fails; an empty string tells the footer there is
    /// nothing to warn about.
    /// </summary>
    private string warningMessage = string.Empty;

    private ProjectHeaderViewModel projectHeaderControl;

    /// <summary>
    /// Gets or sets the view model for the SimulationSetup's header control.
    /// </summary>
    public ProjectHeaderViewModel ProjectHeaderControl
    {
      get => this.projectHeaderControl;

      set
      {
        if (Equals(this.projectHeaderControl, value))
        {
          return;
        }

        this.projectHeaderControl = value;
        this.RaisePropertyChanged("ProjectHeaderControl");
      }
    }

    private ProjectFooterViewModel projectFooterControl;

    /// <summary>
    /// Gets or sets the view model for the SimulationSetup's footer control.
    /// </summary>
    public ProjectFooterViewModel ProjectFooterControl
    {
      get => this.projectFooterControl;

      set
      {
        if (Equals(this.projectFooterControl, value))
        {
          return;
        }

        this.projectFooterControl = value;
        this.RaisePropertyChanged("ProjectFooterControl");
      }
    }

    /// <summary>
    /// Reads and writes CFDMainCase directly, so every page bound to the same case sees the same
    /// list; a notification is raised only when a different collection is assigned.
    /// </summary>
    public ObservableCollection<CFDQualityResolution> CFDQualities
    {
      get => IoC.Application.CFDMainCase.CFDQualities;

      set
      {
        if (Equals(IoC.Application.CFDMainCase.CFDQualities, value))
        {
          return;
        }

        IoC.Application.CFDMainCase.CFDQualities = value;
        this.RaisePropertyChanged("CFDQualities");
      }
    }

    public CFDQualityResolution SelectedCFDQuality
    {
      get => IoC.Application.CFDMainCase.SelectedCFDQuality;

      set
      {
        // The comparison reads through the getter, so assigning the value CFDMainCase already
        // holds raises no notification.
        if (this.SelectedCFDQuality == value)
        {
          return;
        }

        IoC.Application.CFDMainCase.SelectedCFDQuality = value;
        this.RaisePropertyChanged("SelectedCFDQuality");
      }
    }

    public ObservableCollection<SimulationType> SimulationTypes
    {
      get => IoC.Application.CFDMainCase.SimulationTypes;

      set
      {
        if (Equals(IoC.Application.CFDMainCase.SimulationTypes, value))
        {
          return;
        }

        IoC.Application.CFDMainCase.SimulationTypes = value;
        this.RaisePropertyChanged("SimulationTypes");
      }
    }

    public SimulationType SelectedSimulationType
    {
      get => IoC.Application.CFDMainCase.SelectedSimulationType;

      set
      {
        if (this.SelectedSimulationType == value)
        {
          return;
        }

        IoC.Application.CFDMainCase.SelectedSimulationType = value;
        this.RaisePropertyChanged("SelectedSimulationType");
      }
    }

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Initiate a new instance of the <see cref="NewProjectSettings03ViewModel" /> class.
    /// Instantiates all children views and their respective view models.
    /// </summary>
    public NewProjectSettings03ViewModel()
    {
      {
        // SelectedExiProp's member name is parsed as a LayerGroup, so both enums must share member
        // names; a name with no match makes Enum.Parse throw an ArgumentException.
        var selectedGroup = (LayerGroup)Enum.Parse(typeof(LayerGroup), IoC.Application.CFDMainCase.SelectedExiProp.ToString());

        // Warns when none of the ticked layers is in the scenario's group, e.g. the scenario group
        // is Proposed but every selected layer is Existing.
        if (IoC.Application.CFDMainCase.SelectedLayers.Where(l => l.IsSelected).Where(l => l.Group == selectedGroup).ToList().Count == 0)
        {
          this.warningMessage = string.Format(
            "Please go back and make sure the layer for the {0} is selected.",
            IoC.Application.CFDMainCase.SelectedExiProp.GetEnumDescription());
        }

        // Order matters: with no layer selected at all the check above also fires, and this
        // broader message replaces it.
        if (IoC.Application.CFDMainCase.SelectedLayers.Where(l => l.IsSelected).ToList().Count == 0)
        {
          this.warningMessage = "Please go back and make sure to select at least one layer.";
        }
      }

      this.ProjectHeaderControl = new ProjectHeaderViewModel();
      // True shows Back and 3 is this page's number; a non-empty warning makes the footer display
      // it and disable Continue.
      this.ProjectFooterControl = new ProjectFooterViewModel(true, 3, this.warningMessage);
    }

    #endregion Constructor
  }
}
