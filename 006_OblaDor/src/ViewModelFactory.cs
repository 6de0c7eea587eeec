/*
 * Builds view models from the shared IoC container at run time and behaves differently in the
 * designer, as reported by MvvmViewModelBase.IsInDesignModeStatic. A resolve failure is logged as
 * fatal and rethrown wrapped in a plain Exception, with the original as the inner exception. In
 * design mode the generic overload returns default(T), the Type overload builds the design type by
 * reflection, and the named overload returns null.
 */
namespace OblaDor
{
    using System;

    using Unity;
    using Unity.Lifetime;

    using NLog;

    using OblaDor.Base;

    /// <summary>
    /// Constructs ViewModels using our Dependency Injection (IoC) framework.
    /// </summary>
    public static class ViewModelFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// For a reference type T, the designer gets null.
        /// </summary>
        public static T ConstructViewModel<T>()
        {
            if (!MvvmViewModelBase.IsInDesignModeStatic)
            {
                try
                {
                    T viewModel = IoC.UnityContainer.Resolve<T>();
                    Logger.Trace("Attached ViewModel({0})", viewModel);
                    return viewModel;
                }
                catch (Exception e)
                {
                    Logger.FatalException("Error Attaching ViewModel", e);
                    throw new Exception("Error Attaching ViewModel", e);
                }
            }

            return default(T);
        }

        /// <summary>
        /// Constructs a ViewModel for either design time or runtime
        /// </summary>
        /// <typeparam name="T">Fallback Runtime Type</typeparam>
        /// <param name="i_DesignViewModelType">Design Type to Attempt to Construct (via Reflection)</param>
        public static object ConstructViewModel<T>(Type i_DesignViewModelType)
        {
            // At run time i_DesignViewModelType appears only in the error message; T alone decides
            // what is resolved.
            if (!MvvmViewModelBase.IsInDesignModeStatic)
            {
                try
                {
                    T viewModel = IoC.UnityContainer.Resolve<T>();
                    Logger.Trace("Attached ViewModel({0})", viewModel);
                    return viewModel;
                }
                catch (Exception e)
                {
                    string m = "Error Attaching ViewModel: " + i_DesignViewModelType;
                    Logger.FatalException(m, e);
                    throw new Exception(m, e);
                }
            }
            
            try
            {
                // Activator.CreateInstance needs a public parameterless constructor; without one,
                // or for an abstract type, it throws, and the error is logged and wrapped.
                object viewModel = Activator.CreateInstance(i_DesignViewModelType);
                Logger.Trace("Attached Design ViewModel({0})", viewModel);
                return viewModel;
            }
            catch (Exception e)
            {
                string m = "Error Constructing DesignViewModel: " + i_DesignViewModelType;
                Logger.FatalException(m, e);
                throw new Exception(m, e);
            }
        }

        public static object ConstructViewModel(
            Type i_ViewModelType, string i_SharedInstanceViewModelName = null)
        {
            if (!MvvmViewModelBase.IsInDesignModeStatic)
            {
                try
                {
                    object viewModel;
                    // The first request with a given name registers the type under that name with
                    // a container-controlled lifetime, so later calls with the same name share one
                    // instance. Example: two calls with typeof(MainVm) and Shell return the same
                    // object, while the name Other gives a second one. An existing registration
                    // under that name keeps its own lifetime.
                    if (!string.IsNullOrEmpty(i_SharedInstanceViewModelName))
                    {
                        if (
                            !((IUnityContainer)IoC.UnityContainer).IsRegistered(
                                i_ViewModelType, i_SharedInstanceViewModelName))
                        {
                            IoC.UnityContainer.RegisterType(
                                i_ViewModelType, i_SharedInstanceViewModelName,
                                new ContainerControlledLifetimeManager());
                        }

                        viewModel = ((IUnityContainer)IoC.UnityContainer).Resolve(i_ViewModelType, i_SharedInstanceViewModelName);
                        Logger.Trace("Attached Named({0}) ViewModel({1})", i_SharedInstanceViewModelName, viewModel);
                    }
                    else
                    {
                        // Without a name, Unity uses whatever unnamed registration exists, or
                        // builds a concrete type directly, with the lifetime that registration
                        // carries.
                        viewModel = IoC.UnityContainer.Resolve(i_ViewModelType);
                        Logger.Trace("Attached ViewModel({0})", viewModel);
                    }

                    return viewModel;
                }
                catch (Exception e)
                {
                    string m = "Error Attaching ViewModel: " + i_ViewModelType;
                    Logger.FatalException(m, e);
                    throw new Exception(m, e);
                }
            }

            return null;
        }
    }
}
