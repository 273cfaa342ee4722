/*
 * Backs the wizard page for plane results: which plane result kinds are switched on, the heights
 * of the horizontal planes, transient and averaged output, and the origin points of the planes.
 * Every value is stored on IoC.Application.CFDMainCase, with setters writing there and notifying
 * only on a change. Heights are edited as one comma-separated text through PlaneHeights. That text
 * is parsed into HorizontalPlaneHeights and formatted back with the invariant culture. Unlike the
 * other pages, the constructor builds no layer list; it only creates the header, the footer and
 * the command that runs SelectPlanesOrigin.
 */
using CORE.CFD.Kernel;
using CORE.Library.Geometries;
using CORE.MVVM.Template.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class NewProjectSettings09ViewModel : BaseViewModel
    {
        private ICommand selectPlanesOriginCommand;

        #region Public data members


        private ProjectHeaderViewModel projectHeaderControl;
        public ICommand SelectPlanesOriginCommand
        {
            get
            {
                return selectPlanesOriginCommand;
            }

            set
            {
                if (Equals(selectPlanesOriginCommand, value))
                {
                    return;
                }
                selectPlanesOriginCommand = value;
                RaisePropertyChanged("SelectPlanesOriginCommand");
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
        /// This is one of three independent flags, alongside AlongPlaneResults and
        /// HorizontalPlaneResults; nothing in this class ties them together.
        /// </summary>
        public bool AcrossPlaneResults
        {
            get
            {
                return IoC.Application.CFDMainCase.AcrossPlaneResults;
            }

            set
            {
                if (this.AcrossPlaneResults == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.AcrossPlaneResults = value;
                RaisePropertyChanged("AcrossPlaneResults");
            }
        }

        public bool AlongPlaneResults
        {
            get
            {
                return IoC.Application.CFDMainCase.AlongPlaneResults;
            }

            set
            {
                if (this.AlongPlaneResults == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.AlongPlaneResults = value;
                RaisePropertyChanged("AlongPlaneResults");
            }
        }

        public bool HorizontalPlaneResults
        {
            get
            {
                return IoC.Application.CFDMainCase.HorizontalPlaneResults;
            }

            set
            {
                if (this.HorizontalPlaneResults == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.HorizontalPlaneResults = value;
                RaisePropertyChanged("HorizontalPlaneResults");
            }
        }

        public List<double> HorizontalPlaneHeights
        {
            get
            {
                return IoC.Application.CFDMainCase.HorizontalPlaneHeights;
            }

            set
            {
                // Reference equality for the list, so a new list always notifies, while values
                // added to the current list raise nothing here.
                if (Equals(this.HorizontalPlaneHeights, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.HorizontalPlaneHeights = value;
                RaisePropertyChanged("HorizontalPlaneHeights");
                // PlaneHeights is the text form of this list, so it is notified too, which keeps
                // the text in step when the list is replaced.
                RaisePropertyChanged("PlaneHeights");
            }
        }
        /// <summary>
        /// Formatting with the invariant culture keeps "." as the decimal mark, so it never clashes
        /// with the "," that separates values; for example, [1.5, 3] gives "1.5,3".
        /// </summary>
        public string PlaneHeights
        {
            get
            {
                List<string> vals = new List<string>();
                foreach (double height in HorizontalPlaneHeights)
                {
                    vals.Add(height.ToString(CultureInfo.InvariantCulture));
                }
                return string.Join(",", vals);
            }
            set
            {

                // Compares against the current formatted text, so re-entering the same text does
                // nothing, while "1.50" differs from "1.5" and is parsed again.
                if (string.Equals(PlaneHeights, value, StringComparison.Ordinal)) return;

                // Goes through the HorizontalPlaneHeights setter, which stores the new empty list
                // on the main case and notifies both properties; the values parsed below are added
                // to that same list.
                HorizontalPlaneHeights = new List<double>();
                foreach (string v in value.Split(','))
                {
                    double d;
                    // Each piece is trimmed and parsed with the invariant culture, and pieces that
                    // fail are dropped without notice. For example, " 1.5, abc ,3" gives [1.5, 3],
                    // and an empty string gives an empty list.
                    if (double.TryParse(v.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        HorizontalPlaneHeights.Add(d);
                    }
                }
                // Needed because the Add calls above change the list in place without a
                // notification, so the last notification raised described the list while it was
                // still empty.
                RaisePropertyChanged("PlaneHeights");
            }
        }


        public bool TransientResults
        {
            get
            {
                // Stored as PlaneResultsTransient, which is separate from the flag behind the
                // surface results page's property of the same name.
                return IoC.Application.CFDMainCase.PlaneResultsTransient;
            }

            set
            {
                if (this.TransientResults == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.PlaneResultsTransient = value;
                RaisePropertyChanged("TransientResults");
            }
        }

        public bool AveragedResults
        {
            get
            {
                return IoC.Application.CFDMainCase.PlaneResultsAveraged;
            }

            set
            {
                if (this.AveragedResults == value)
                {
                    return;
                }
                IoC.Application.CFDMainCase.PlaneResultsAveraged = value;
                RaisePropertyChanged("AveragedResults");
            }
        }

        public List<Vertex> PlanesOrigin
        {
            get
            {
                return IoC.Application.CFDMainCase.PlanesOrigin;
            }

            set
            {
                if (Equals(this.PlanesOrigin, value))
                {
                    return;
                }
                IoC.Application.CFDMainCase.PlanesOrigin = value;
                RaisePropertyChanged("PlanesOrigin");
                // The origin count label is derived from this list, so it is notified together
                // with it.
                RaisePropertyChanged("SelectedOriginString");
            }
        }

        /// <summary>
        /// For example, 4 points give "4 Origin points selected", and a null or empty list gives an
        /// empty string.
        /// </summary>
        public string SelectedOriginString
        {
            get
            {
                if (PlanesOrigin != null && PlanesOrigin.Count > 0)
                {
                    return string.Format("{0} Origin points selected", PlanesOrigin.Count);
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
        /// Creates the plane results settings page of the new project wizard.
        /// </summary>
        public NewProjectSettings09ViewModel(ICFDContextPipeline pipeline)
        {
            // No layer list is rebuilt here, so the plane settings already on the main case are
            // kept as they are when the page is created.
            this._pipeline = pipeline;
            ProjectHeaderControl = new ProjectHeaderViewModel();
            ProjectFooterControl = new ProjectFooterViewModel(true, 9, warningMessage);
            SelectPlanesOriginCommand = new RelayCommand(SelectPlanesOrigin);
        }

        /// <summary>
        /// Lets the user select the origin points of the result planes.
        /// </summary>
        public void SelectPlanesOrigin()
        {
            // Uses the setter, so the points are stored on the main case and the count label
            // refreshes; getting back the very list already stored raises nothing.
            PlanesOrigin = _pipeline.SelectPlanesOrigin();
        }
    }
}
