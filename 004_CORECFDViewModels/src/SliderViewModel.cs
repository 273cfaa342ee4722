/*
 * A bindable slider model holding a minimum, a maximum, a current value and a name, each raising a
 * notification only when it changes. Value is not checked against Min or Max, so any double is
 * stored as given.
 */
namespace CORE.CFD.ViewModels;

public class SliderViewModel : BaseViewModel
{
    private double min;
    private double max;
    private double value;
    private string name;

    public double Min
    {
        get => this.min;
        set
        {
            // Plain == on doubles: NaN never equals itself, so assigning NaN always raises a
            // notification.
            if (this.min == value)
            {
                return;
            }

            this.min = value;
            this.RaisePropertyChanged();
        }
    }

    public double Max
    {
        get => this.max;
        set
        {
            if (this.max == value)
            {
                return;
            }

            this.max = value;
            this.RaisePropertyChanged();
        }
    }

    public double Value
    {
        get => this.value;
        set
        {
            if (this.value == value)
            {
                return;
            }

            this.value = value;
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

    /// <summary>
    /// Value is left at its default of 0 whatever range is given.
    /// </summary>
    public SliderViewModel(double min, double max, string name)
    {
        this.Min = min;
        this.Max = max;
        this.Name = name;
    }

    /// <summary>
    /// Leaves Min, Max and Value at 0 and Name null until they are set.
    /// </summary>
    public SliderViewModel()
    {
    }
}
