/*
 * Wraps the arranged-arrows model and exposes its direction collection directly for binding.
 * Directions is the same collection instance as ArrowsArranged.Directions, so a selection made
 * through either property is seen by both.
 */
namespace CORE.CFD.ViewModels;

public class WindDirectionPickerViewModel : BaseViewModel
{
    private WindDirectionArrowsArrangedViewModel arrowsArranged;
    private ObservableCollection<SelectableDirection> directions;

    public WindDirectionArrowsArrangedViewModel ArrowsArranged
    {
        get => this.arrowsArranged;

        set
        {
            if (Equals(this.arrowsArranged, value))
            {
                return;
            }

            this.arrowsArranged = value;
            this.RaisePropertyChanged();
        }
    }

    public ObservableCollection<SelectableDirection> Directions
    {
        get => this.directions;

        set
        {
            if (Equals(this.directions, value))
            {
                return;
            }

            this.directions = value;
            this.RaisePropertyChanged();
        }
    }

    public WindDirectionPickerViewModel(
        int nrDirections)
    {
        // Must be built first, since the next line reads its collection.
        this.ArrowsArranged = new WindDirectionArrowsArrangedViewModel(nrDirections);
        // Copies the reference only once; if ArrowsArranged later replaces its collection, this
        // property keeps pointing at the old one.
        this.Directions = this.ArrowsArranged.Directions;
    }
}
