/*
 * Selectable direction entry described by an angle, a position and a design size, with each change
 * raised to bindings. The full constructor sets Name from the angle, fills TerrainConditions with
 * every TerrainCondition value and preselects one; the parameterless constructor leaves the list
 * null and the condition at its default. AngleString mirrors Angle and is notified together with
 * it.
 */
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CORE.CFD.ViewModels
{
    public class SelectableDirection : BaseViewModel
    {
        /// <summary>
        /// Starts at the enum's default value until a constructor or the setter replaces it.
        /// </summary>
        private TerrainCondition selectedTerrainCondition;

        public SelectableDirection()
        {

        }
        public SelectableDirection(double angle,
                                   bool select,
                                   double xPosition,
                                   double yPosition,
                                   double designWidth,
                                   double designHeight)
        {
            // Uses the current culture's number format, so 22.5 may become "22.5" or "22,5"
            // depending on the thread culture.
            Name = angle.ToString();
            Angle = angle;
            IsSelected = select;
            PositionX = xPosition;
            PositionY = yPosition;
            DesignWidth = designWidth;
            DesignHeight = designHeight;
            // Lists every value in the order Enum.GetValues returns them, ascending by underlying
            // value, in a fresh collection for each instance.
            TerrainConditions = new ObservableCollection<TerrainCondition>(Enum.GetValues(typeof(TerrainCondition)).Cast<TerrainCondition>());
            // Preselects the second listed value; if the enum has fewer than two members,
            // ElementAtOrDefault yields default(TerrainCondition) instead of throwing.
            SelectedTerrainCondition = TerrainConditions.ElementAtOrDefault(1);
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        private double angle;
        public double Angle
        {
            get { return angle; }
            set
            {
                // Exact double comparison: 0.1 + 0.2 and 0.3 differ and notify, and NaN never
                // equals itself, so assigning NaN always notifies.
                if (angle == value)
                    return;

                angle = value;
                // AngleString has no field of its own, so it is raised alongside Angle to refresh
                // bindings to the text form.
                RaisePropertyChanged("AngleString");
                RaisePropertyChanged("Angle");
            }
        }

        public string AngleString
        {
            get { return Angle.ToString(); }
        }

        private double positionX;
        public double PositionX
        {
            get { return positionX; }
            set
            {
                if (positionX == value)
                    return;

                positionX = value;
                RaisePropertyChanged("PositionX");
            }
        }

        private double positionY;
        public double PositionY
        {
            get { return positionY; }
            set
            {
                if (positionY == value)
                    return;

                positionY = value;
                RaisePropertyChanged("PositionY");
            }
        }

        private double designWidth;
        public double DesignWidth
        {
            get { return designWidth; }
            set
            {
                if (designWidth == value)
                    return;

                designWidth = value;
                RaisePropertyChanged("DesignWidth");
            }
        }

        private double designHeight;
        public double DesignHeight
        {
            get { return designHeight; }
            set
            {
                if (designHeight == value)
                    return;

                designHeight = value;
                RaisePropertyChanged("DesignHeight");
            }
        }

        private ObservableCollection<TerrainCondition> terrainConditions;
        public ObservableCollection<TerrainCondition> TerrainConditions
        {
            get { return terrainConditions; }
            set
            {
                // Object.Equals compares the collections by reference here, so a new collection
                // holding the same items still notifies.
                if (Object.Equals(terrainConditions, value))
                    return;
                terrainConditions = value;
                RaisePropertyChanged("TerrainConditions");
            }
        }

        public TerrainCondition SelectedTerrainCondition
        {
            get { return selectedTerrainCondition; }
            set
            {
                // Enum values compare by underlying value; assigning the current value raises
                // nothing.
                if (selectedTerrainCondition == value)
                    return;

                selectedTerrainCondition = value;
                RaisePropertyChanged("SelectedTerrainCondition");
            }
        }

    }
}
