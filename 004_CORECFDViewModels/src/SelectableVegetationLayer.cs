/*
 * A selectable layer that adds tree parameters: tree type, height, leaf area index and drag
 * coefficient. Every setter added here marks the inherited IsChanged flag and raises a
 * notification when the value differs. TreeType controls IsTypePreset, which is false for Custom
 * and true for any other type. Constructors chain from the three-argument form up to the full
 * form, and a copy constructor duplicates all of these values.
 */
namespace CORE.CFD.ViewModels;

public class SelectableVegetationLayer : SelectableLayer
{
    /// <summary>
    /// Field defaults are what a layer keeps when built with the three- or four-argument
    /// constructor.
    /// </summary>
    private double treeHeight = 20;

    private double LAI = 5.28;

    private double drag = 0.2;

    private TreeType type;

    private bool isPreset = true;

    /// <summary>
    /// Filled once with every TreeType value in enum declaration order, giving a list to choose
    /// from.
    /// </summary>
    private ObservableCollection<TreeType> treeTypes = new(Enum.GetValues(typeof(TreeType)).Cast<TreeType>());

    public TreeType TreeType
    {
        get => this.type;
        set
        {
            if (this.type == value)
            {
                return;
            }

            this.type = value;
            this.IsChanged = true;
            this.RaisePropertyChanged(nameof(this.TreeType));

            // Custom means the parameters are user-defined, so the preset flag is cleared; any
            // other type sets it again.
            if (this.type == TreeType.Custom)
            {
                this.IsTypePreset = false;
            }
            else
            {
                this.IsTypePreset = true;
            }
        }
    }

    public double TreeHeight
    {
        get => this.treeHeight;
        set
        {
            // Exact double comparison: assigning 20.0 over the default 20 changes nothing and
            // leaves IsChanged untouched.
            if (this.treeHeight == value)
            {
                return;
            }

            this.treeHeight = value;
            this.IsChanged = true;
            this.RaisePropertyChanged();
        }
    }

    public double LeafAreaIndex
    {
        get => this.LAI;
        set
        {
            if (this.LAI == value)
            {
                return;
            }

            this.LAI = value;
            this.IsChanged = true;
            this.RaisePropertyChanged();
        }
    }

    public double DragCoefficient
    {
        get => this.drag;
        set
        {
            if (this.drag == value)
            {
                return;
            }

            this.drag = value;
            this.IsChanged = true;
            this.RaisePropertyChanged();
        }
    }

    public bool IsTypePreset
    {
        get => this.isPreset;
        set
        {
            if (this.isPreset == value)
            {
                return;
            }

            this.isPreset = value;
            this.IsChanged = true;
            this.RaisePropertyChanged();
        }
    }

    public ObservableCollection<TreeType> TreeTypes
    {
        get => this.treeTypes;
        set
        {
            if (Equals(this.treeTypes, value))
            {
                return;
            }

            this.treeTypes = value;
            this.IsChanged = true;
            this.RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Group is forced to Vegetation here; the four-argument constructor overwrites it afterwards.
    /// </summary>
    public SelectableVegetationLayer(string name, Guid id, bool select)
    {
        this.Name = name;
        this.Id = id;
        this.IsSelected = select;
        this.Group = LayerGroup.Vegetation;
    }

    public SelectableVegetationLayer(
        string name,
        Guid id,
        bool select,
        LayerGroup group,
        TreeType type,
        double treeHeight,
        double LAI,
        double drag)
        : this(name, id, select, group)
    {
        // Setters run against the field defaults, so IsChanged becomes true as soon as any
        // argument differs from them, e.g. a height of 25 over the default 20.
        this.TreeType = type;
        this.TreeHeight = treeHeight;
        this.LeafAreaIndex = LAI;
        this.DragCoefficient = drag;

        // If the incoming type equals the field's default value, the TreeType setter returns early
        // and never updates IsTypePreset, so this block derives it explicitly for that case.
        if (this.type == TreeType.Custom)
        {
            this.IsTypePreset = false;
        }
        else
        {
            this.IsTypePreset = true;
        }
    }
    public SelectableVegetationLayer(
        string name,
        Guid id,
        bool select,
        LayerGroup group)
        : this(name, id, select)
    {
        // Runs after the three-argument constructor has set Vegetation, so the passed group wins.
        this.Group = group;
    }

    /// <summary>
    /// Copies name, id, selection and group with the tree type, height, LAI and drag.
    /// </summary>
    public SelectableVegetationLayer(SelectableVegetationLayer layer)
        : this(layer.Name, layer.Id, layer.IsSelected, layer.Group, layer.TreeType, layer.TreeHeight, layer.LeafAreaIndex, layer.DragCoefficient)
    {
    }
}
