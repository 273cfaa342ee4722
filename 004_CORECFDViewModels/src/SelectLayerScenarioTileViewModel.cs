/*
 * A tile for one named layer-group scenario, holding a name, a description, a LayerGroup and an
 * empty collection of selectable layers, with a command to open it and a command to remove it.
 * Opening copies the tile's Name and LayerGroup into the shared IoC.Application selection and then
 * navigates to the NewProjectSelectLayersViewModel page, so the selection is already in place when
 * that page is shown. Removal passes only Name to IoC.Application.DeleteScenario, so the scenario
 * is identified by its name. Every setter returns early on an unchanged value, so notifications
 * fire only on real changes.
 */
using CORE.CFD.Kernel;

using System.Windows.Input;

namespace CORE.CFD.ViewModels;

public class SelectLayerScenarioTileViewModel : BaseViewModel
{
    private ICommand loadLayersCommand;
    private ICommand removeScenarioCommand;
    /// <summary>
    /// Starts as an empty string rather than null, so a tile built with the pipeline-only
    /// constructor still has a non-null Name to publish or delete by.
    /// </summary>
    private string name = string.Empty;
    private string description;
    private LayerGroup layerGroup;
    private ObservableCollection<SelectableLayer> layers;
    private ICFDContextPipeline _pipeline;

    public ICommand LoadLayersCommand
    {
        get => this.loadLayersCommand;

        set
        {
            if (Equals(this.loadLayersCommand, value))
            {
                return;
            }

            this.loadLayersCommand = value;
            this.RaisePropertyChanged();
        }
    }

    public ICommand RemoveScenarioCommand
    {
        get => this.removeScenarioCommand;

        set
        {
            if (Equals(this.removeScenarioCommand, value))
            {
                return;
            }

            this.removeScenarioCommand = value;
            this.RaisePropertyChanged();
        }
    }

    public string Name
    {
        get => this.name;
        set
        {
            // Ordinal comparison is case-sensitive, so renaming "Base" to "base" counts as a
            // change and raises a notification.
            if (String.Equals(this.name, value, StringComparison.Ordinal))
            {
                return;
            }

            this.name = value;
            this.RaisePropertyChanged();
        }
    }

    public string Description
    {
        get => this.description;
        set
        {
            if (String.Equals(this.description, value, StringComparison.Ordinal))
            {
                return;
            }

            this.description = value;
            this.RaisePropertyChanged();
        }
    }

    public LayerGroup LayerGroup
    {
        get => this.layerGroup;
        set
        {
            if (this.layerGroup == value)
            {
                return;
            }

            this.layerGroup = value;
            this.RaisePropertyChanged();
        }
    }

    public ObservableCollection<SelectableLayer> Layers
    {
        get => this.layers;
        set
        {
            if (Equals(this.layers, value))
            {
                return;
            }

            this.layers = value;
            this.RaisePropertyChanged();
        }
    }

    public SelectLayerScenarioTileViewModel(
        ICFDContextPipeline pipeline)
    {
        this._pipeline = pipeline;

        // Both commands are created here, and the four-argument constructor chains to this one, so
        // every instance has them before any other property is set.
        this.LoadLayersCommand = new RelayCommand(this.LoadLayers);
        this.RemoveScenarioCommand = new RelayCommand(this.DeleteScenario);
    }

    public SelectLayerScenarioTileViewModel(
        ICFDContextPipeline pipeline,
        string name,
        string description,
        LayerGroup layerGroup)
        : this(pipeline)
    {
        this.Name = name;
        this.Description = description;
        this.LayerGroup = layerGroup;
        // Each tile starts with its own empty layer collection; nothing in this class fills it.
        this.Layers = new ObservableCollection<SelectableLayer>();
    }

    public void LoadLayers()
    {
        // Name and group are written before navigation, so the shared selection already holds this
        // tile's values when the page change runs.
        IoC.Application.SelectedLayerGroupName = this.Name;
        IoC.Application.SelectedLayerGroup = this.LayerGroup;
        IoC.Application.GoToPage<NewProjectSelectLayersViewModel>();
    }

    public void DeleteScenario()
    {
        // Deletion goes by name only, so two tiles with the same Name address the same scenario.
        IoC.Application.DeleteScenario(this.Name);
    }
}
