/*
 * A tile for a vegetation layer group, holding a name, a description, a LayerGroup and its own
 * collection of SelectableVegetationLayer items. Unlike the other layer tiles it offers only a
 * load command and no remove command. Loading stores Name and LayerGroup in IoC.Application's
 * selected-group properties and then opens the same NewProjectSelectLayersViewModel page the other
 * tiles use. Setters ignore unchanged values and notify otherwise.
 */
using CORE.CFD.Kernel;

using System.Windows.Input;

namespace CORE.CFD.ViewModels;

public class SelectLayerVegetationTileViewModel : BaseViewModel
{
    private ICommand loadLayersCommand;
    private string name;
    private string description;
    private LayerGroup layerGroup;
    /// <summary>
    /// Typed to vegetation layers, so each item also carries tree type, height, leaf area index and
    /// drag.
    /// </summary>
    private ObservableCollection<SelectableVegetationLayer> vegetationLayers;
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

    public string Name
    {
        get => this.name;
        set
        {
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

    public ObservableCollection<SelectableVegetationLayer> VegetationLayers
    {
        get => this.vegetationLayers;
        set
        {
            if (Equals(this.vegetationLayers, value))
            {
                return;
            }

            this.vegetationLayers = value;
            this.RaisePropertyChanged();
        }
    }

    public SelectLayerVegetationTileViewModel(
        ICFDContextPipeline pipeline)
    {
        this._pipeline = pipeline;

        // Only the load command is wired, so RemoveScenarioCommand-style removal is not available
        // from this tile.
        this.LoadLayersCommand = new RelayCommand(this.LoadLayers);
    }

    public SelectLayerVegetationTileViewModel(
        ICFDContextPipeline pipeline,
        string name,
        string description,
        LayerGroup layerGroup)
        : this(pipeline)
    {
        this.Name = name;
        this.Description = description;
        this.LayerGroup = layerGroup;
        // Starts empty per tile; the collection is replaced through the setter, which notifies
        // only if a different instance is assigned.
        this.VegetationLayers = new ObservableCollection<SelectableVegetationLayer>();
    }

    public void LoadLayers()
    {
        // Same order as the other tiles: the shared selection is set first, then the page is
        // opened.
        IoC.Application.SelectedLayerGroupName = this.Name;
        IoC.Application.SelectedLayerGroup = this.LayerGroup;
        IoC.Application.GoToPage<NewProjectSelectLayersViewModel>();
    }
}
