/*
 * Drives the bottom bar of each page in the new-project flow. The constructor turns a page number,
 * a Back flag and a warning text into button visibility, a button caption and a page counter.
 * ContinuePage uses the same page number to log that page's choices, run any processing step on
 * CFDMainCase and navigate to the next page. Project state lives in IoC.Application.CFDMainCase:
 * this class reads it, writes collected layer lists back into it and shows the warnings its
 * processing calls return. Continue does nothing while WarningMessage holds text, and a warning
 * passed to the constructor also hides the Continue button.
 */
using System;
using System.Windows.Input;
using CORE.CFD;
using CORE.MVVM.Template.ViewModels;
using NLog;

namespace CORE.CFD.ViewModels
{
  /// <summary>
  /// View model for the footer.
  /// This view will show the "back" and the "continue" buttons and the page number
  /// as well as a warning message if necessary.
  /// </summary>
  public class ProjectFooterViewModel : BaseViewModel
  {
    #region Properties

    /// <summary>
    /// Taken from CFDMainCase when the footer is created; used for every log line and passed into
    /// the CFDMainCase processing calls.
    /// </summary>
    private Logger logger = IoC.Application.CFDMainCase.Logs.Logger;

    private ICommand goBackCommand;

    private ICommand continueCommand;

    private bool showBackButton;

    private bool showSimulationButton;

    private bool showContinueButton;

    private bool showPageNumberString = true;

    private bool showWarning;

    /// <summary>
    /// Tied to the Continue button: each change of this value is also copied into
    /// ShowContinueButton.
    /// </summary>
    private bool buttonEnabled;

    /// <summary>
    /// Command to execute when the user clicks the "Back" button.
    /// </summary>
    public ICommand GoBackCommand
    {
      get => this.goBackCommand;

      set
      {
        if (Equals(this.goBackCommand, value))
        {
          return;
        }

        this.goBackCommand = value;
        this.RaisePropertyChanged("GoBackCommand");
      }
    }

    /// <summary>
    /// Command to execute when the user clicks the "Continue" button.
    /// </summary>
    public ICommand ContinueCommand
    {
      get => this.continueCommand;

      set
      {
        if (Equals(this.continueCommand, value))
        {
          return;
        }

        this.continueCommand = value;
        this.RaisePropertyChanged("ContinueCommand");
      }
    }

    /// <summary>
    /// Flag indicating whether to show the "Back" button (true) or not (false)
    /// </summary>
    public bool ShowBackButton
    {
      get => this.showBackButton;

      set
      {
        if (this.showBackButton == value)
        {
          return;
        }

        this.showBackButton = value;
        this.RaisePropertyChanged("ShowBackButton");
      }
    }

    /// <summary>
    /// Flag indicating whether to show "Start Simulation!" button (true) or not (false)
    /// </summary>
    public bool ShowSimulationButton
    {
      get => this.showSimulationButton;

      set
      {
        if (this.showSimulationButton == value)
        {
          return;
        }

        this.showSimulationButton = value;
        this.RaisePropertyChanged("ShowSimulationButton");
      }
    }

    /// <summary>
    /// Flag indicating whether to show the "Continue" button (true) or not (false)
    /// </summary>
    public bool ShowContinueButton
    {
      get => this.showContinueButton;

      set
      {
        if (this.showContinueButton == value)
        {
          return;
        }

        this.showContinueButton = value;
        this.RaisePropertyChanged("ShowContinueButton");
      }
    }

    /// <summary>
    /// Flag indicating whether to show the page number (true) or not (false)
    /// </summary>
    public bool ShowPageNumberString
    {
      get => this.showPageNumberString;

      set
      {
        if (this.showPageNumberString == value)
        {
          return;
        }

        this.showPageNumberString = value;
        this.RaisePropertyChanged("ShowPageNumberString");
      }
    }

    /// <summary>
    /// Flag indicating whether to show a warning (true) or not (false)
    /// </summary>
    public bool ShowWarning
    {
      get => this.showWarning;

      set
      {
        if (this.showWarning == value)
        {
          return;
        }

        this.showWarning = value;
        this.RaisePropertyChanged("ShowWarning");
      }
    }

    /// <summary>
    /// Flag indicating whether the button on the page is enabled (true) or not (false)
    /// </summary>
    public bool ButtonEnabled
    {
      get => this.buttonEnabled;
      set
      {
        if (this.buttonEnabled == value)
          return;

        this.buttonEnabled = value;
        this.RaisePropertyChanged("ButtonEnabled");

        // Enabling or disabling the button shows or hides Continue, so a later ButtonEnabled =
        // false overrides any visibility worked out before it.
        this.ShowContinueButton = value;
        this.RaisePropertyChanged("ShowContinueButton");
      }
    }
    
    /// <summary>
    /// Page Number od the current page (i.e. 1)
    /// </summary>
    private int PageNumber { get; } = 1;

    /// <summary>
    /// Total number of pages in the New Project Flow (i.e. 10)
    /// </summary>
    private int TotalPages { get; } = 10;

    /// <summary>
    /// Formatted Page Number string along the lines of "{PageNumber}/{TotalPages}" (i.e. "1/10")
    /// </summary>
    public string PageNumberString { get; }

    /// <summary>
    /// Warning Message
    /// </summary>
    public string WarningMessage
    {
      // Backed by WarningMessageString; the ordinal comparison means only a real text change
      // raises a notification.
      get => this.WarningMessageString;
      set
      {
        if (string.Equals (this.WarningMessageString, value, StringComparison.Ordinal))
          return;

        this.WarningMessageString = value;
        this.RaisePropertyChanged("WarningMessage");
      }
    }

    private string WarningMessageString = string.Empty;

    /// <summary>
    /// Button Text
    /// </summary>
    public string ButtonText
    {
      get => this.buttonText;
      set
      {
        if (string.Equals(this.buttonText, value, StringComparison.Ordinal))
          return;

        this.buttonText = value;
        this.RaisePropertyChanged("ButtonText");
      }
    }

    /// <summary>
    /// Default caption, kept on pages that get no caption of their own in the constructor, such as
    /// pages 3 to 8.
    /// </summary>
    private string buttonText = "Continue";

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectFooterViewModel" /> class.
    /// </summary>
    /// <param name="showBack">Flag indicating whether to show the "Back" button (true) or not (false).</param>
    /// <param name="pageNr">The Page Number</param>
    /// <param name="warning">Whether to show warning on the page</param>
    public ProjectFooterViewModel(bool showBack, int pageNr, string warning)
    {
      // Back is always wired to GoBack; showBack only decides whether the button is visible.
      this.GoBackCommand = new RelayCommand(this.GoBack);
      // Setting this to true also makes ShowContinueButton true, which the next lines then narrow.
      this.ButtonEnabled = true;

      this.ShowBackButton = showBack;
      // ButtonEnabled is true at this point, so this yields showBack: Continue starts visible only
      // on pages that also show Back.
      this.ShowContinueButton = this.ButtonEnabled ? showBack : false;

      this.PageNumber = pageNr;

      // Page 1 shows Continue even when showBack is false.
      if (this.PageNumber == 1)
        this.ShowContinueButton = true;

      // Pages 10 and 11 hide Continue and show the simulation button instead.
      if (this.PageNumber == 10 || this.PageNumber == 11)
        this.ShowContinueButton = false;


      // For example, page 4 gives "4/10".
      this.PageNumberString = this.PageNumber.ToString() + "/" + this.TotalPages.ToString();

      // For pedestrian wind comfort the total drops by 2 and any page after 7 also drops by 2:
      // page 9 becomes "7/8", while page 5 stays "5/8".
      if (IoC.Application.CFDMainCase.SelectedSimulationType == SimulationType.PedestrianWindComfort)
      {
        // Leave out the pages not used for Pedestrian Comfort
        int totalPageSP = this.TotalPages - 2;
        int pageNrSP = this.PageNumber;
        if (this.PageNumber > 7)
          pageNrSP = this.PageNumber - 2;

        this.PageNumberString = pageNrSP.ToString() + "/" + totalPageSP.ToString();
      }

      // Pages 1, 2, 9, 10 and 11 get their own caption; the others keep "Continue".
      if (this.PageNumber == 1)
        this.ButtonText = "Import Geometry";

      if (this.PageNumber == 2)
        this.ButtonText = "Select Layers";

      if (this.PageNumber == 9)
        this.ButtonText = "Finish and review";

      if (this.PageNumber == 10)
        this.ButtonText = "Start Simulation!";

      if (this.PageNumber == 11)
        this.ButtonText = "Ok! Proceed Simulation";

      // The simulation button shows only on the last two pages, and the counter is hidden only on
      // page 11.
      this.ShowSimulationButton = this.PageNumber == 10 || this.PageNumber == 11;
      this.ShowPageNumberString = this.PageNumber == 11 ? false : true;

      // One command serves every page; ContinuePage branches on PageNumber.
      this.ContinueCommand = new RelayCommand(this.ContinuePage);

      this.WarningMessage = warning;
      // A warning is displayed and the button disabled, which also hides Continue whatever the
      // page rules above decided.
      if (!string.IsNullOrEmpty(this.WarningMessage) && this.WarningMessage != "")
      {
        this.ShowWarning = true;
        this.ButtonEnabled = false;
      }
    }

    #endregion Constructor

    #region Methods

    /// <summary>
    /// Go back to the previous page.
    /// </summary>
    public void GoBack()
    {
      // Navigation history is held by IoC.Application; this only asks it to step back one page.
      IoC.Application.GoBackOnePage();
    }

    /// <summary>
    /// Continue to the next page.
    /// </summary>
    public void ContinuePage()
    {
      // Nothing happens while any warning is set, so a warning shown on this footer blocks every
      // later Continue click.
      if (string.IsNullOrEmpty(this.WarningMessage) || this.WarningMessage == "")
      {
        this.ButtonEnabled = true;

        // Filled by the CFDMainCase processing calls below through their out parameters.
        string warningMessage = "";

        if (this.PageNumber == 1)
        {
          // Runs before CollectGeometryVegetation, so SelectedLayers and SelectedLayersVegetation
          // already hold the current choice when geometry is collected.
          this.CollectLayers();

          this.logger.Info(string.Format(
          "Selected Simulation Scenario: {0}", IoC.Application.CFDMainCase.SelectedExiProp));

          // Collect Geometry and Vegetation
          IoC.Application.CFDMainCase.CollectGeometryVegetation(logger, out warningMessage);

          // A processing warning is shown on this footer, but the move to page 3 still follows.
          if (!string.IsNullOrEmpty(warningMessage) && warningMessage != "")
            this.WarningMessage = warningMessage;

          IoC.Application.GoToPage<NewProjectSettings03ViewModel>();
        }
        else if (this.PageNumber == 2)
        {
          // Page 2 writes the layer choice back into its tile and then returns to the first
          // settings page rather than moving forward.
          this.ConfirmLayers();

          IoC.Application.GoToPage<NewProjectSettings01ViewModel>();
        }
        else if (this.PageNumber == 3)
        {
          this.logger.Info(string.Format(
            "Selected CFD Fineness: {0}", IoC.Application.CFDMainCase.SelectedCFDQuality.GetEnumDescription()));

          this.logger.Info(string.Format(
            "Selected Simulation Type: {0}", IoC.Application.CFDMainCase.SelectedSimulationType.GetEnumDescription()));

          IoC.Application.GoToPage<NewProjectSettings04ViewModel>();
        }
        else if (this.PageNumber == 4)
        {
          // With explicit direction selection the chosen angles are logged; otherwise the number
          // of directions, the standard and the wind data file are logged.
          if(IoC.Application.CFDMainCase.ShowDirectionControl)
          {
            string directionList = "Selected Directions to simulate: ";
            // Counts the angles already appended, so a separator goes before every angle but the
            // first, e.g. "0, 45, 90".
            int order = 0;
            foreach(var direction in IoC.Application.CFDMainCase.Directions.Where(a => a.IsSelected).ToList())
            {
              if (order > 0)
                directionList += ", ";
              directionList += direction.AngleString;

              order += 1;
            }

            this.logger.Info(directionList);
          }
          else
          {
            this.logger.Info(string.Format(
            "Selected Number of Directions: {0}",
            IoC.Application.CFDMainCase.SelectedNumberOfDirections.ToString()));

            this.logger.Info(string.Format(
              "Selected Engineering Standard: {0}",
              IoC.Application.CFDMainCase.SelectedWindEngineeringStandard.GetEnumDescription()));

            // Logs only the first wind data path in the list.
            this.logger.Info(string.Format(
              "Successfully Read Wind Data File: {0}",
              IoC.Application.CFDMainCase.WindDataPaths.FirstOrDefault()));
          }

          IoC.Application.GoToPage<NewProjectSettings05ViewModel>();
        }
        else if (this.PageNumber == 5)
        {
          // Terrain is logged either for each selected direction or once for the whole case.
          if (IoC.Application.CFDMainCase.DirectionalTerrainConditions)
          {
            foreach (var selectedDirection in IoC.Application.CFDMainCase.Directions.Where(d => d.IsSelected).ToList())
            {
              this.logger.Info(string.Format(
                "Terrain Condition for Direction {0}: {1}",
                selectedDirection.AngleString,
                selectedDirection.SelectedTerrainCondition.GetEnumDescription()));
            }
          }
          else
          {
            this.logger.Info(string.Format(
              "Terrain Conditions: {0}",
              IoC.Application.CFDMainCase.SelectedTerrainCondition.GetEnumDescription()));
          }

          // Generate ABL Domain
          IoC.Application.CFDMainCase.GenerateABLDomain(logger, out warningMessage);

          // As on page 1, a domain warning is displayed but navigation still happens.
          if (!string.IsNullOrEmpty(warningMessage) && warningMessage != "")
            this.WarningMessage = warningMessage;

          // With explicit directions page 6 is skipped and the flow jumps straight to page 7.
          if (IoC.Application.CFDMainCase.ShowDirectionControl)
            IoC.Application.GoToPage<NewProjectSettings07ViewModel>();
          else
            IoC.Application.GoToPage<NewProjectSettings06ViewModel>();
        }
        else if (this.PageNumber == 6)
        {
          this.logger.Info("Selected Layers for visualising Pedestrian Wind Comfort Results:");
          foreach (var comfortLayer in IoC.Application.CFDMainCase.ComfortLayers.Where(l => l.IsSelected).ToList())
          {
            this.logger.Info(string.Format(
              " - Selected Layer name: {0}", comfortLayer.Name));
          }

          this.logger.Info(string.Format(
            "Radius of interest: {0} m.", IoC.Application.CFDMainCase.RegionOfInterest));
          this.logger.Info(string.Format(
            "Relative Height above ground: {0} m.", IoC.Application.CFDMainCase.RelativeHeight));

          // Pedestrian wind comfort skips pages 7 and 8, which matches the shifted counter built
          // in the constructor.
          if (IoC.Application.CFDMainCase.SelectedSimulationType == SimulationType.PedestrianWindComfort)
            IoC.Application.GoToPage<NewProjectSettings09ViewModel>();
          else
            IoC.Application.GoToPage<NewProjectSettings07ViewModel>();
        }
        else if (this.PageNumber == 7)
        {
          this.logger.Info("Selected Layers for Calculating Forces and Moments:");
          foreach (var selectedLayer in IoC.Application.CFDMainCase.ForcesMomentsLayers.Where(l => l.IsSelected).ToList())
          {
            this.logger.Info(string.Format(
              " - Selected Layer name: {0}", selectedLayer.Name));
          }

          // The origin point is logged only when one is set.
          if(IoC.Application.CFDMainCase.ForcesMomentsOrigin != null)
          {
            this.logger.Info(string.Format(
              "Origin point for Forces and Moments: {0}", IoC.Application.CFDMainCase.ForcesMomentsOrigin));
          }

          IoC.Application.GoToPage<NewProjectSettings08ViewModel>();
        }
        else if (this.PageNumber == 8)
        {
          this.logger.Info("Selected Layers for visualising Surface Results:");
          foreach (var surfaceLayer in IoC.Application.CFDMainCase.SurfaceResultLayers.Where(l => l.IsSelected).ToList())
          {
            this.logger.Info(string.Format(
              " - Selected Layer name: {0}", surfaceLayer.Name));
          }

          if (IoC.Application.CFDMainCase.SurfaceResultsAveraged)
            this.logger.Info("Extract Surface Values for Time-averaged Results");
          if (IoC.Application.CFDMainCase.SurfaceResultsTransient)
            this.logger.Info("Extract Surface Values for Transient Time Steps Results");

          IoC.Application.GoToPage<NewProjectSettings09ViewModel>();
        }
        else if (this.PageNumber == 9)
        {
          this.logger.Info("Selected Slice Planes for visualising Results:");
          if (IoC.Application.CFDMainCase.AlongPlaneResults)
            this.logger.Info("Extract Vertical Planes along the wind directions");
          if (IoC.Application.CFDMainCase.AcrossPlaneResults)
            this.logger.Info("Extract Vertical Planes across the wind directions");
          if (IoC.Application.CFDMainCase.HorizontalPlaneResults)
          {
            this.logger.Info("Extract Horizontal Planes at heights:");
            foreach (var height in IoC.Application.CFDMainCase.HorizontalPlaneHeights)
            {
              this.logger.Info(string.Format(" - {0} m.", height));
            }
          }
          // Origin points are logged only when at least one exists.
          if (IoC.Application.CFDMainCase.PlanesOrigin.Count > 0)
          {
            this.logger.Info("Extract Planes at Origin points:");
            foreach (var origin in IoC.Application.CFDMainCase.PlanesOrigin)
            {
              this.logger.Info(string.Format(" - Location: {0}", origin));
            }
          }

          if (IoC.Application.CFDMainCase.PlaneResultsAveraged)
            this.logger.Info("Extract Slice Plane Values for Time-averaged Results");
          if (IoC.Application.CFDMainCase.PlaneResultsTransient)
            this.logger.Info("Extract Slice Plane Values for Transient Time Steps Results");

          // Collect Post Processors
          IoC.Application.CFDMainCase.CollectPostProcessors(logger, out warningMessage);

          if (!string.IsNullOrEmpty(warningMessage) && warningMessage != "")
            this.WarningMessage = warningMessage;

          // Post-processor warnings do not stop the move to the review page.
          IoC.Application.GoToPage<NewProjectSettings10ViewModel>();
        }
        else if (this.PageNumber == 10)
        {
          // Page 10 only navigates; the start page takes over from here.
          IoC.Application.GoToPage<NewProjectSimulationStartViewModel>();
        }
        else if (this.PageNumber == 11)
        {
          // Moves on only after a successful launch; otherwise the user stays on page 11.
          if (IoC.Application.CFDMainCase.IsLaunchSuccessful)
          {
            IoC.Application.GoToPage<NewProjectRunningViewModel>();
          }
        }
      }
    }

    /// <summary>
    /// Final Confirmation of State for the Selected Layers
    /// </summary>
    private void ConfirmLayers()
    {
      // Collect Layers in Selected Group
      this.logger.Info(string.Format(
        "Selecting Layers for {0}:", IoC.Application.SelectedLayerGroup.GetEnumDescription()));

      // Holds a new SelectableLayer built from each selected layer in AllLayers; this list then
      // replaces the tile's own list.
      var ExportLayers = new System.Collections.ObjectModel.ObservableCollection<SelectableLayer>();
      foreach (SelectableLayer layer in IoC.Application.CFDMainCase.AllLayers)
      {
        if (layer.IsSelected)
        {
          this.logger.Info(string.Format(
            " - Selected Layer name: {0}", layer.Name));

          ExportLayers.Add(new SelectableLayer(layer));
        }
      }

      // An empty selection sets a warning, which blocks the next Continue, yet the empty list is
      // still stored in the tile below.
      if (ExportLayers.Count == 0)
        this.WarningMessage = "No valid CFD layers found. Make sure you select a few.";

      // Vegetation layers are gathered the same way but used only when the selected group is
      // Vegetation.
      var ExportLayersVegetation = new System.Collections.ObjectModel.ObservableCollection<SelectableVegetationLayer>();
      foreach (SelectableVegetationLayer layer in IoC.Application.CFDMainCase.AllVegetationLayers)
      {
        if (layer.IsSelected)
        {
          this.logger.Info(string.Format(
            " - Selected Layer name: {0}", layer.Name));

          ExportLayersVegetation.Add(new SelectableVegetationLayer(layer));
        }
      }

      // The tile to update is the one in the selected group whose Name equals this name.
      string ExportLayerGroupString = IoC.Application.SelectedLayerGroupName;
      // Each case replaces the Layers or VegetationLayers list of that tile; a group not listed
      // here leaves every tile unchanged.
      switch (IoC.Application.SelectedLayerGroup)
      {
        case LayerGroup.Proposed:
          IoC.Application.CFDMainCase.DefaultLayers.Where(a => a.LayerGroup == LayerGroup.Proposed).ToList()
            .Find(b => b.Name == ExportLayerGroupString).Layers = ExportLayers;

          this.RaisePropertyChanged("DefaultLayers");
          break;
        case LayerGroup.Existing:
          IoC.Application.CFDMainCase.DefaultLayers.Where(a => a.LayerGroup == LayerGroup.Existing).ToList()
            .Find(b => b.Name == ExportLayerGroupString).Layers = ExportLayers;

          this.RaisePropertyChanged("DefaultLayers");
          break;
        case LayerGroup.Context:
          IoC.Application.CFDMainCase.DefaultLayers.Where(a => a.LayerGroup == LayerGroup.Context).ToList()
            .Find(b => b.Name == ExportLayerGroupString).Layers = ExportLayers;

          this.RaisePropertyChanged("DefaultLayers");
          break;
        case LayerGroup.Ground:
          IoC.Application.CFDMainCase.DefaultLayers.Where(a => a.LayerGroup == LayerGroup.Ground).ToList()
            .Find(b => b.Name == ExportLayerGroupString).Layers = ExportLayers;

          this.RaisePropertyChanged("DefaultLayers");
          break;
        case LayerGroup.Vegetation:
          IoC.Application.CFDMainCase.DefaultVegetationLayers.Where(a => a.LayerGroup == LayerGroup.Vegetation).ToList()
            .Find(b => b.Name == ExportLayerGroupString).VegetationLayers = ExportLayersVegetation;

          this.RaisePropertyChanged("DefaultVegetationLayers");
          break;
        case LayerGroup.AdditionalScenario:
          IoC.Application.CFDMainCase.AdditionalScenarios.Where(a => a.LayerGroup == LayerGroup.AdditionalScenario).ToList()
            .Find(b => b.Name == ExportLayerGroupString).Layers = ExportLayers;

          this.RaisePropertyChanged("AdditionalScenarios");
          break;
      }
    }

    /// <summary>
    /// Final Collection of Selected Layers
    /// </summary>
    private void CollectLayers()
    {
      // Collect Layers in Selected Group
      var ExportLayers = new System.Collections.ObjectModel.ObservableCollection<SelectableLayer>();
      // Unlike ConfirmLayers, this gathers the selected layer objects themselves, across every
      // default tile regardless of group.
      foreach (SelectLayerTileViewModel selectableTile in IoC.Application.CFDMainCase.DefaultLayers)
      {
        foreach (var layer in selectableTile.Layers)
        {
          if (layer.IsSelected)
          {
            ExportLayers.Add(layer);
          }
        }
      }

      // Sets the warning, but the empty list is still stored in SelectedLayers.
      if (ExportLayers.Count == 0)
        this.WarningMessage = "No valid CFD layers found. Make sure you select a few.";

      // Replaces the whole SelectedLayers collection, which the page-3 constructor then checks.
      IoC.Application.CFDMainCase.SelectedLayers = ExportLayers;

      // Collect Selected Vegetation Layers
      var ExportLayersVegetation = new System.Collections.ObjectModel.ObservableCollection<SelectableVegetationLayer>();
      foreach (var vegetationTile in IoC.Application.CFDMainCase.DefaultVegetationLayers)
      {
        foreach (var layer in vegetationTile.VegetationLayers)
        {
          if (layer.IsSelected)
          {
            ExportLayersVegetation.Add(layer);
          }
        }
      }
      IoC.Application.CFDMainCase.SelectedLayersVegetation = ExportLayersVegetation;

      // Collect Selected Layers of each Additional Scenario
      foreach (SelectLayerTileViewModel selectableTile in IoC.Application.CFDMainCase.AdditionalScenarios)
      {
        // A fresh collection for each scenario keeps the lists stored per scenario separate from
        // each other and from SelectedLayers.
        ExportLayers = new System.Collections.ObjectModel.ObservableCollection<SelectableLayer>();
        foreach (var layer in selectableTile.Layers)
        {
          if (layer.IsSelected)
          {
            ExportLayers.Add(layer);
          }
        }
        // Each scenario's selection is stored under its tile name.
        IoC.Application.CFDMainCase.SelectedScenarios[selectableTile.Name] = ExportLayers;
      }
    }

    #endregion Methods
  }
}
