/*
 * Backs the wizard page where the user chooses comfort layers, roof surfaces, the region of
 * interest and the relative height. The settings live on IoC.Application.CFDMainCase rather than
 * in this class, so values set here are shared with anything else that reads the main case. Each
 * setter writes there and raises a change notification only when the value differs. The
 * constructor first rebuilds the comfort layer list from the layers already selected, then creates
 * the header, the footer and the command that runs SelectRoofSurfaces. SelectRoofSurfaces asks the
 * pipeline for surface IDs, which then drive the count label.
 */
using CORE.CFD.Kernel;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings06ViewModel : BaseViewModel
    {
        private ICommand selectRoofSurfacesCommand;


        #region Public data members


        private ProjectHeaderViewModel projectHeaderControl;
        public ICommand SelectRoofSurfacesCommand
        {
            get
            {
                return selectRoofSurfacesCommand;
            }

            set
            {
                if (Equals(selectRoofSurfacesCommand, value))
                {
                    return;
                }
                selectRoofSurfacesCommand = value;
                RaisePropertyChanged("SelectRoofSurfacesCommand");
            }
        }

        public ProjectHeaderViewModel ProjectHeaderControl
        {
            get
            {
                return projectHeaderControl;
            }

            set
            {
                if (Equals(projectHeaderControl, value))
                {
                    return;
                }
                projectHeaderControl = value;
                RaisePropertyChanged("ProjectHeaderControl");
            }
        }

        private ProjectFooterViewModel projectFooterControl;

        public ProjectFooterViewModel ProjectFooterControl
        {
            get
            {
                return projectFooterControl;
            }

            set
            {
                if (Equals(projectFooterControl, value))
                {
                    return;
                }
                projectFooterControl = value;
                RaisePropertyChanged("ProjectFooterControl");
            }
        }

        /// <summary>
        /// For a collection the Equals check is reference equality, so assigning a new collection
        /// always notifies, while changes made inside the current collection raise nothing here.
        /// </summary>
        public ObservableCollection<SelectableLayer> ComfortLayers
        {
            get
            {
                return IoC.Application.CFDMainCase.ComfortLayers;
            }

            set
            {
                if (Equals(this.ComfortLayers, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.ComfortLayers = value;
                RaisePropertyChanged("ComfortLayers");
            }
        }

        public double RegionOfInterest
        {
            get
            {
                return IoC.Application.CFDMainCase.RegionOfInterest;
            }

            set
            {
                // Doubles are compared exactly, so any different value, however small the change,
                // is stored and notified.
                if (this.RegionOfInterest == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.RegionOfInterest = value;
                RaisePropertyChanged("RegionOfInterest");
            }
        }

        public double RelativeHeight
        {
            get
            {
                return IoC.Application.CFDMainCase.RelativeHeight;
            }

            set
            {
                if (this.RelativeHeight == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.RelativeHeight = value;
                RaisePropertyChanged("RelativeHeight");
            }
        }

        public List<Guid> SelectedRoofComfortIDs
        {
            get
            {
                return IoC.Application.CFDMainCase.SelectedRoofComfortIDs;
            }

            set
            {
                if (Equals(this.SelectedRoofComfortIDs, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.SelectedRoofComfortIDs = value;
                // SelectedSurfacesString is derived from this list, so it is notified here as
                // well; without this the count label would keep its old text.
                RaisePropertyChanged("SelectedRoofComfortIDs");
                RaisePropertyChanged("SelectedSurfacesString");
            }
        }

        /// <summary>
        /// For example, 3 IDs give "3 Surfaces selected", and a null or empty list gives an empty
        /// string.
        /// </summary>
        public string SelectedSurfacesString
        {
            get
            {
                if (SelectedRoofComfortIDs != null && SelectedRoofComfortIDs.Count > 0)
                {
                    return string.Format("{0} Surfaces selected", SelectedRoofComfortIDs.Count);
                }
                return "";
            }
        }

        #endregion

        #region Private Data Members

        private string warningMessage = string.Empty;
        /// <summary>
        /// Supplies the roof surface selection and is set once, by the constructor.
        /// </summary>
        private ICFDContextPipeline _pipeline;
        #endregion

        /// <summary>
        /// Creates the comfort settings page of the new project wizard.
        /// </summary>
        public NewProjectSettings06ViewModel(ICFDContextPipeline pipeline)
        {
            this._pipeline = pipeline;
            // Runs on every construction and replaces the shared comfort list, so ticks made on
            // the main case's previous list are discarded.
            RetrieveComfortLayers();
            ProjectHeaderControl = new ProjectHeaderViewModel();
            ProjectFooterControl = new ProjectFooterViewModel(true, 6, warningMessage);
            SelectRoofSurfacesCommand = new RelayCommand(SelectRoofSurfaces);
        }

        /// <summary>
        /// Lets the user select the roof surfaces used for comfort results.
        /// </summary>
        public void SelectRoofSurfaces()
        {
            // Goes through the property setter, so the IDs are stored on the main case and both
            // the list and the count label are notified.
            SelectedRoofComfortIDs = _pipeline.SelectComfortRoofSurfaces();
        }

        /// <summary>
        /// Only layers marked selected in SelectedLayers are offered, each as a new SelectableLayer
        /// built from it, and a layer starts ticked only if its name contains "Ground_". For
        /// example, selected "Ground_A" and "Roof" plus an unselected "Tree" give Ground_A (ticked)
        /// and Roof (unticked).
        /// </summary>
        private void RetrieveComfortLayers()
        {
            // Assigned through the setter, so the empty collection becomes the main case's list
            // before it is filled; the items added below are visible through that same reference.
            ComfortLayers = new ObservableCollection<SelectableLayer>();
            for (int i = 0; i < IoC.Application.CFDMainCase.SelectedLayers.Count; i++)
            {
                SelectableLayer sl = IoC.Application.CFDMainCase.SelectedLayers[i];
                SelectableLayer usl = new SelectableLayer(sl);
                if (sl.IsSelected)
                {
                    usl.IsSelected = false;
                    if (usl.Name.Contains("Ground_"))
                    {
                        usl.IsSelected = true;
                    }
                    ComfortLayers.Add(usl);
                }
            }
        } 
    }
}
