/*
 * Exposes the loading text shown while the app is busy; the text lives on IoC.Application, so
 * whatever other code sets there is what this view model reads back.
 */
using CORE.CFD.Kernel;
using CORE.MVVM.Template.ViewModels;
using System;

namespace CORE.CFD.ViewModels
{
    public class LoadingPageViewModel : BaseViewModel
    {
        public string LoadingText
        {
            get
            {
                return IoC.Application.LoadingText;
            }
            set
            {
                // Comparing with the stored text avoids a change notice when nothing changed.
                if (string.Equals(LoadingText, value, StringComparison.Ordinal)) return;
                IoC.Application.LoadingText = value;
                RaisePropertyChanged("LoadingText");
            }
        }

        #region Setup and Constructors

        private ICFDContextPipeline _pipeline;

        public LoadingPageViewModel(ICFDContextPipeline pipeline)
        {
            _pipeline = pipeline;
        }

        #endregion Setup and Constructors
    }
}
