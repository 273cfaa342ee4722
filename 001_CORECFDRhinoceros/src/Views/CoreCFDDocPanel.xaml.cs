using Rhino.UI;
using System.Windows.Controls;
using CORE.CFD.ViewModels.Panels;

namespace CORE.CFD.Rhinoceros.Views
{
    /// <summary>
    /// Class containing the panel graphic controls.
    /// </summary>
    public partial class CoreCFDDocPanel : UserControl
    {
        /// <summary>
        /// Creates instance of the <see cref="CoreCFDDocPanel" /> class.
        /// </summary>
        /// <param name="documentSerialNumber">Rhino document serial number.</param>
        public CoreCFDDocPanel(uint documentSerialNumber)
        {
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already resolve against this panel's view model and are never evaluated
            // against an inherited or null context.
            DataContext = new CoreCFDDocPanelViewModel(documentSerialNumber);
            InitializeComponent();
        }

        /// <summary>
        /// Reference to <see cref="CoreCFDDocPanelViewModel"/> instance.
        /// </summary>
        private CoreCFDDocPanelViewModel ViewModel
        {
            // Returns null if DataContext is later replaced by an object of another type.
            get { return DataContext as CoreCFDDocPanelViewModel; }
        }
    }
}
