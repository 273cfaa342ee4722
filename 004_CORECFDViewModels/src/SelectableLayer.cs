/*
 * Selectable layer with a name, id, group and selection state that tracks edits: each setter other
 * than IsChanged's own sets IsChanged to true on a real change, and nothing in the class sets it
 * back to false. The copy constructor rebuilds through the other constructors instead of copying
 * IsChanged.
 */
using CORE.MVVM.Template.ViewModels;
using System;

namespace CORE.CFD.ViewModels
{
    public class SelectableLayer : BaseViewModel
    {
        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                // IsChanged is set before this property's notification, so listeners see IsChanged
                // raised first.
                IsChanged = true;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool isChanged;
        public bool IsChanged
        {
            get { return isChanged; }
            set
            {
                if (isChanged != value)
                {
                    isChanged = value;
                    RaisePropertyChanged("IsChanged");
                }
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (String.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                IsChanged = true;
                RaisePropertyChanged("Name");
            }
        }

        private Guid id;
        public Guid Id
        {
            get { return id; }
            set
            {
                if (id == value)
                    return;
                id = value;
                IsChanged = true;
                RaisePropertyChanged("Id");
            }
        }

        private LayerGroup group;
        public LayerGroup Group
        {
            get { return group; }
            set
            {
                if (group == value)
                    return;
                group = value;
                IsChanged = true;
                RaisePropertyChanged("Group");
            }
        }

        public SelectableLayer()
        {

        }
        /// <summary>
        /// Assigning through the setters marks IsChanged whenever an argument differs from the
        /// field default, so a new layer usually starts out changed.
        /// </summary>
        public SelectableLayer(string name, Guid id, bool select) : this()
        {
            Name = name;
            Id = id;
            IsSelected = select;
            Group = LayerGroup.Proposed;
        }

        public SelectableLayer(string name, Guid id, bool select, LayerGroup group) : this(name, id, select)
        {
            // Group was already set to Proposed by the chained constructor and is overwritten
            // here, which raises a second notification when the two groups differ.
            Group = group;
        }

        /// <summary>
        /// layer must not be null; its IsChanged is not carried over but recomputed by the chained
        /// setters.
        /// </summary>
        public SelectableLayer(SelectableLayer layer) : this(layer.Name, layer.Id, layer.IsSelected, layer.Group)
        {

        }
    }
}
