/*
 * Holds one selectable entry for a combo box: a display name, a nullable id, a parent id, an
 * optional grandparent id and an enabled flag. Each setter compares the new value with the stored
 * one (ordinal for strings, Nullable.Equals for ids) and returns early, so bindings are only
 * notified on a real change.
 */
using CORE.MVVM.Template.ViewModels;
using System;

namespace CORE.CFD.ViewModels
{
    public class ComboboxSimulationViewModel : BaseViewModel
    {
        #region Declarations

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                // Ordinal comparison treats "Run" and "run" as different, so a case-only change
                // still notifies; null to null counts as equal and stays silent.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        private Guid? _id;
        public Guid? Id
        {
            get { return _id; }
            set
            {
                if (Nullable.Equals(_id, value))
                    return;
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        private Guid? _parentId;
        public Guid? ParentId
        {
            get { return _parentId; }
            set
            {
                if (Nullable.Equals(_parentId, value))
                    return;
                _parentId = value;
                RaisePropertyChanged("ParentId");
            }
        }

        private Guid? _grandParentId;
        public Guid? GrandParentId
        {
            get { return _grandParentId; }
            set
            {
                if (Nullable.Equals(_grandParentId, value))
                    return;
                _grandParentId = value;
                RaisePropertyChanged("GrandParentId");
            }
        }

        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }


        #endregion Declarations



        #region Constructors
        /// <summary>
        /// The parameters share the property names, so this. is needed to reach the properties
        /// rather than assign each parameter to itself; GrandParentId stays null with this
        /// constructor.
        /// </summary>
        public ComboboxSimulationViewModel(string Name, Guid? Id, Guid? ParentId, bool IsEnabled)
        {
            this.Name = Name;
            this.Id = Id;
            this.ParentId = ParentId;
            this.IsEnabled = IsEnabled;
        }

        /// <summary>
        /// Chains to the four-argument constructor first, so GrandParentId is set last, after the
        /// other properties.
        /// </summary>
        public ComboboxSimulationViewModel(string Name, Guid? Id, Guid? ParentId, Guid? GrandParentId, bool IsEnabled) : this(Name, Id, ParentId, IsEnabled)
        {
            this.GrandParentId = GrandParentId;
        }

        #endregion Constructors

    }
}
