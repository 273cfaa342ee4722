/*
 * Lays out a given number of selectable direction arrows evenly on a circle inside a fixed 360 by
 * 360 design area. Each arrow gets a label angle in degrees starting at 0 and a position computed
 * from a second angle that starts at the top. The width and height are set in the constructor
 * before the layout runs, because the layout reads them to find the centre and radius.
 */
namespace CORE.CFD.ViewModels;

public class WindDirectionArrowsArrangedViewModel : BaseViewModel
{
    private ObservableCollection<SelectableDirection> directions;
    private int designWidth;
    private int designHeight;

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

    public int DesignWidth
    {
        get => this.designWidth;

        set
        {
            if (this.designWidth == value)
            {
                return;
            }

            this.designWidth = value;
            this.RaisePropertyChanged();
        }
    }

    public int DesignHeight
    {
        get => this.designHeight;

        set
        {
            if (this.designHeight == value)
            {
                return;
            }

            this.designHeight = value;
            this.RaisePropertyChanged();
        }
    }

    public WindDirectionArrowsArrangedViewModel(
        int nrDirections)
    {
        // Must be set before PopulateDirectionArrows, which reads both to place the arrows.
        this.DesignWidth = 360;
        this.DesignHeight = 360;
        this.PopulateDirectionArrows(nrDirections);
    }

    private void PopulateDirectionArrows(
        int nrDirections)
    {
        // Each call builds a new collection, replacing any earlier one through the notifying
        // setter.
        this.Directions = new ObservableCollection<SelectableDirection>();

        // With zero or negative nrDirections the loop below never runs and the collection stays
        // empty.
        double dAngStep = 2 * Math.PI / nrDirections;
        double dAngStepDeg = 360.0 / nrDirections;

        // Starts at -π/2 so the first arrow sits straight above the centre; where y grows
        // downward, increasing angles move clockwise.
        double dVAngle = -Math.PI / 2;
        double dAngleDeg = 0;

        double dX = 0;
        double dY = 0;

        // Integer division, exact for 360 (gives 180) but it would truncate an odd width.
        double centerX = this.DesignWidth / 2;
        double centerY = this.DesignHeight / 2;
        double r = Math.Min(this.DesignWidth, this.DesignHeight) / 2.0;
        // Radius is 90% of half the smaller side: 180 × 0.9 = 162, keeping arrows inside the area.
        r *= 0.9;

        for (int i = 0; i < nrDirections; i++)
        {
            // For 4 directions this gives (180,18) at 0°, (342,180) at 90°, (180,342) at 180° and
            // (18,180) at 270°.
            dX = (r * Math.Cos(dVAngle)) + centerX;
            dY = (r * Math.Sin(dVAngle)) + centerY;

            this.Directions.Add(
                new SelectableDirection(dAngleDeg, false, dX, dY, this.DesignWidth, this.DesignHeight));

            dVAngle += dAngStep;
            dAngleDeg += dAngStepDeg;
        }
    }
}
