/*
 * Exposes one command for the footer that forwards to the main application view model's
 * GoToLicenseLink, resolved through IoC each time the command runs.
 */
using CORE.MVVM.Template.ViewModels;
using System.Windows.Input;

namespace CORE.CFD.ViewModels
{
    public class FooterViewModel : BaseViewModel
    {
        #region Declarations

        public ICommand OpenLicenseLink
        { 
            get;
        }

        #endregion Declarations


        #region Constructors


        public FooterViewModel()
        {
            // The property is getter-only, so this constructor is the only place it can be
            // assigned.
            OpenLicenseLink = new RelayCommand(GoToLicenseLink);

        }

        #endregion Constructors


        #region Commands
        public void GoToLicenseLink()
        {
            IoC.Application.GoToLicenseLink();

        }

        #endregion Commands

    }
}
