/*
 * Backs the wizard page for forces and moments: which layers to evaluate and the origin point used
 * for them. The layers and the origin are read from and written to IoC.Application.CFDMainCase.
 * Each setter writes there and notifies only on a change. The constructor rebuilds the layer list
 * from the layers already selected, then creates the header, the footer and the command that runs
 * SelectForcesOrigin. SelectForcesOrigin asks the pipeline for a point and refreshes the origin
 * label.
 */
using CORE.CFD.Kernel;
using CORE.Library;
using CORE.Library.Geometries;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings07ViewModel : BaseViewModel
    {
        private ICommand selectForcesOriginCommand;

        #region Public data members


        private ProjectHeaderViewModel projectHeaderControl;
        public ICommand SelectForcesOriginCommand
        {
            get
            {
                return selectForcesOriginCommand;
            }

            set
            {
                if (Equals(selectForcesOriginCommand, value))
                {
                    return;
                }
                selectForcesOriginCommand = value;
                RaisePropertyChanged("SelectForcesOriginCommand");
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

        public ObservableCollection<SelectableLayer> ForcesMomentsLayers
        {
            get
            {
                return IoC.Application.CFDMainCase.ForcesMomentsLayers;
            }

            set
            {
                // Reference equality for the collection: a new collection always notifies, and
                // edits inside the current one raise nothing here.
                if (Equals(this.ForcesMomentsLayers, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.ForcesMomentsLayers = value;
                RaisePropertyChanged("ForcesMomentsLayers");
            }
        }

        public Vertex ForcesMomentsOrigin
        {
            get
            {
                return IoC.Application.CFDMainCase.ForcesMomentsOrigin;
            }

            set
            {
                if (Equals(this.ForcesMomentsOrigin, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.ForcesMomentsOrigin = value;
                RaisePropertyChanged("ForcesMomentsOrigin");
                // The origin label is derived from this point, so it is notified together with it.
                RaisePropertyChanged("SelectedOriginString");
            }
        }

        /// <summary>
        /// Returns an empty string when no origin is set or when it lies exactly at (0, 0, 0).
        /// Otherwise each coordinate is rounded to three decimals, so (1.23456, 0, -2) gives
        /// "Origin: 1.235, 0, -2".
        /// </summary>
        public string SelectedOriginString
        {
            get
            {
                if (this.ForcesMomentsOrigin != null)
                {
                    // A point exactly at zero on all three axes is shown the same way as a missing
                    // origin.
                    if (this.ForcesMomentsOrigin.X != 0 || this.ForcesMomentsOrigin.Y != 0 || this.ForcesMomentsOrigin.Z != 0)
                    {
                        return string.Format("Origin: {0}, {1}, {2}", Math.Round(this.ForcesMomentsOrigin.X, 3).ToString(), Math.Round(this.ForcesMomentsOrigin.Y, 3).ToString(), Math.Round(this.ForcesMomentsOrigin.Z, 3).ToString());
                    }
                }
                return "";
            }
        }
        #endregion

        #region Private Data Members

        private string warningMessage = string.Empty;
        private ICFDContextPipeline _pipeline;
        #endregion

        /// <summary>
        /// Creates the forces and moments settings page of the new project wizard.
        /// </summary>
        public NewProjectSettings07ViewModel(ICFDContextPipeline pipeline)
        {
            this._pipeline = pipeline;
            // Replaces the shared layer list on every construction, so earlier ticks on the main
            // case's list are discarded.
            RetrieveForcesMomentsLayers();
            ProjectHeaderControl = new ProjectHeaderViewModel();
            ProjectFooterControl = new ProjectFooterViewModel(true, 7, warningMessage);
            SelectForcesOriginCommand = new RelayCommand(SelectForcesOrigin);
        }

        /// <summary>
        /// Lets the user select the origin for forces and moments.
        /// </summary>
        public void SelectForcesOrigin()
        {
            // Uses the setter, so the point is stored on the main case and the label is refreshed;
            // if the returned value equals the current origin, nothing is notified.
            ForcesMomentsOrigin = _pipeline.SelectForcesOrigin();
        }

        /// <summary>
        /// Unlike the comfort page, any layer whose name contains "Ground" anywhere
        /// (case-sensitive) is left out, and every offered layer starts unticked. For example,
        /// selected "Ground_A" and "Tower" give only Tower, unticked; unselected layers never
        /// appear.
        /// </summary>
        private void RetrieveForcesMomentsLayers()
        {
            ForcesMomentsLayers = new ObservableCollection<SelectableLayer>();
            for (int i = 0; i < IoC.Application.CFDMainCase.SelectedLayers.Count; i++)
            {
                SelectableLayer sl = IoC.Application.CFDMainCase.SelectedLayers[i];
                SelectableLayer usl = new SelectableLayer(sl);
                if (sl.IsSelected && !usl.Name.Contains("Ground"))
                {
                    usl.IsSelected = false;
                    ForcesMomentsLayers.Add(usl);
                }
            }
        }
    }
}
