using System;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.Resolvers;
using CORE.CFD.Kernel;
using CORE.CFD.Rhinoceros;
using CORE.MVVM.Template.ViewModels;

namespace CORE.CFD.ViewModels.Panels
{
    /// <summary>
    /// The panel's view model and the start of the app: on first use it registers the Rhino
    /// pipeline, the main view model (one instance) and the page view models (a new instance per
    /// resolve, as several pages do their work in their constructors) in IoC.Container, then shows
    /// the login page. Pages are registered when first resolved, so a page whose types cannot load
    /// on this platform (the results page holds a WPF image) fails only when it is opened.
    /// </summary>
    public class CoreCFDDocPanelViewModel : BaseViewModel
    {
        /// <summary>
        /// Creates the panel's view model for the Rhino document with the given serial number. The
        /// pipeline works on the active document.
        /// </summary>
        public CoreCFDDocPanelViewModel(uint documentSerialNumber)
        {
            if (!IoC.Container.Kernel.HasComponent(typeof(ICFDMainViewModel)))
            {
                IoC.Container.Register(
                    Component.For<ICFDContextPipeline>().Instance(new RhinoCFDContextPipeline()),
                    Component.For<ICFDMainViewModel>().ImplementedBy<CFDMainViewModel>().LifestyleSingleton(),
                    Component.For<ILazyComponentLoader>().Instance(new PageLoader()));
            }
            MainViewModel = IoC.Application;
            MainViewModel.GoToPage<LoginPageViewModel>();
        }

        /// <summary>
        /// The main view model that the panel shows: current page, header and footer.
        /// </summary>
        public ICFDMainViewModel MainViewModel { get; }

        /// <summary>
        /// Registers a page view model when it is first resolved, with a new instance per resolve.
        /// BaseViewModel itself is no page: served, it would fill the main view model's CurrentPage
        /// with a blank page before the first navigation, which going back would then reach.
        /// </summary>
        private class PageLoader : ILazyComponentLoader
        {
            public IRegistration Load(string name, Type service, Arguments arguments)
            {
                if (service == null || service.IsAbstract || service == typeof(BaseViewModel) || !typeof(BaseViewModel).IsAssignableFrom(service))
                {
                    return null;
                }
                return Component.For(service).LifestyleTransient();
            }
        }
    }
}
