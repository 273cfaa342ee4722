/*
 * Static holder for a Castle Windsor container created once in the static constructor; Application
 * resolves ICFDMainViewModel from it on every read, so which instance comes back depends on how it
 * was registered.
 */
using Castle.DynamicProxy;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

namespace CORE.CFD.ViewModels
{
    public static class IoC
    {
        public static WindsorContainer Container { get; set; }

        static IoC()
        {
            Container = new WindsorContainer();
        }

        /// <summary>
        /// Will return the ICFDMainViewModel
        /// </summary>
        public static ICFDMainViewModel Application
        {
            get { return Container.Resolve<ICFDMainViewModel>(); }
        }
    }
}
