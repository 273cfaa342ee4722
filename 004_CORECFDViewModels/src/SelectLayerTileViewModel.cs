/*
 * A layer-group tile with the same shape as the scenario tile: name, description, LayerGroup, an
 * empty selectable-layer collection, a load command and a remove command. Loading publishes Name
 * and LayerGroup to IoC.Application's selected-group properties and only then opens the
 * NewProjectSelectLayersViewModel page. Removal hands Name to IoC.Application.DeleteScenario.
 * Setters skip unchanged values, so bindings are notified only when something actually changes.
 */
using CORE.CFD.Kernel;

using System.Windows.Input;

namespace CORE.CFD.ViewModels;

public class SelectLayerTileViewModel : BaseViewModel
{
    private ICommand loadLayersCommand;
    private ICommand removeScenarioCommand;
    /// <summary>
    /// No initializer, so Name stays null until a value is assigned; with the pipeline-only
    /// constructor, LoadLayers would publish null as the selected group name.
    /// </summary>
    private string name;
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
            // Compared ordinally, so a change in letter case alone is treated as a new name.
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

    public SelectLayerTileViewModel(
        ICFDContextPipeline pipeline)
    {
        this._pipeline = pipeline;

        // Commands are wired in the base constructor so the overload that also sets name,
        // description and group inherits them through the this(pipeline) chain.
        this.LoadLayersCommand = new RelayCommand(this.LoadLayers);
        this.RemoveScenarioCommand = new RelayCommand(this.DeleteScenario);
    }

    public SelectLayerTileViewModel(
        ICFDContextPipeline pipeline,
        string name,
        string description,
        LayerGroup layerGroup)
        : this(pipeline)
    {
        this.Name = name;
        this.Description = description;
        this.LayerGroup = layerGroup;
        // A fresh empty collection per tile, so tiles never share a layer list.
        this.Layers = new ObservableCollection<SelectableLayer>();
    }

    public void LoadLayers()
    {
        // The selection must be set before GoToPage so the target page finds this tile's group
        // when it opens.
        IoC.Application.SelectedLayerGroupName = this.Name;
        IoC.Application.SelectedLayerGroup = this.LayerGroup;
        IoC.Application.GoToPage<NewProjectSelectLayersViewModel>();
    }

    public void DeleteScenario()
    {
        // The tile's Name is the only key passed to the deletion call.
        IoC.Application.DeleteScenario(this.Name);
    }
}
