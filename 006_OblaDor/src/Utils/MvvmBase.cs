using System.Windows;
using OblaDor.Base;
using OblaDor.Interfaces;
using Unity;

namespace OblaDor.Utils
{
    /// <summary>
    /// Attaches a view's view model and follows the view's State for lazy loading and for view
    /// models that are IViewStatusAware.
    /// </summary>
    public static class MvvmBase
    {
        /// <summary>
        /// Builds the view model of the view's GetViewModelType through ViewModelFactory into its
        /// DataContext.
        /// </summary>
        public static void LoadViewModel(MvvmWindowViewBase i_View)
        {
            i_View.DataContext = ViewModelFactory.ConstructViewModel(i_View.GetViewModelType());
        }

        /// <summary>
        /// Without lazy loading the view model is loaded at once; with it, loading waits for the
        /// State to become Loaded. Settings not handed in are taken from the container.
        /// </summary>
        public static void ResolveLazyLoading(IPelteLioCoreSettings i_Settings, MvvmWindowViewBase i_View)
        {
            var settings = i_Settings ?? (IoC.UnityContainer.IsRegistered<IPelteLioCoreSettings>()
                                              ? IoC.UnityContainer.Resolve<IPelteLioCoreSettings>()
                                              : null);
            if (settings == null || !settings.IsLazyViewModelLoading)
            {
                LoadViewModel(i_View);
            }
        }

        /// <summary>
        /// A State change is sent as OnVisualStateChange with the view (only the last one is held
        /// for late registrants); on Loaded a lazy view model is built, and an IViewStatusAware
        /// view model gets Load or UnLoad.
        /// </summary>
        public static void ResolvePropertyChanged(DependencyPropertyChangedEventArgs i_E, MvvmWindowViewBase i_View)
        {
            if (i_E.Property != MvvmWindowViewBase.StateProperty)
            {
                return;
            }

            Mediator.Mediator.Instance.NotifyColleagues(BaseMediatorMessages.OnVisualStateChange, i_View, i_onlyLast: true);

            if ((States)i_E.NewValue == States.Loaded)
            {
                if (i_View.DataContext == null)
                {
                    LoadViewModel(i_View);
                }
                (i_View.DataContext as IViewStatusAware)?.Load();
            }
            else
            {
                (i_View.DataContext as IViewStatusAware)?.UnLoad();
            }
        }
    }
}
