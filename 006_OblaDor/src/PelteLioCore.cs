/*
 * Sets up the shared IoC container and fills it from attributed types. Construction runs
 * Initialize, which registers the mediator and settings and then gathers types: either from every
 * DLL in DefaultViewModelPath plus the application EXE, or, when there is no path, from the
 * assembly holding MvvmViewModelBase. RegisterPelteLioIocTypes reads each type's PelteLioIoc
 * attribute, registers classes as themselves and maps interfaces to types assignable to them.
 * Later, ReinitializeRegisteredSingletons and RemoveRegistration re-register entries with fresh
 * lifetime managers, so cached instances are rebuilt.
 */
namespace OblaDor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;

    using Unity;
    using Unity.Lifetime;

    using NLog;

    using OblaDor.Attributes;
    using OblaDor.Base;
    using OblaDor.Helpers;
    using OblaDor.Interfaces;

    /// <summary>
    /// Core to OblaDor
    /// </summary>
    public sealed class PelteLioCore
    {
        /// <summary>
        /// Read by Initialize and also registered in the container, so resolved components see the
        /// same settings object.
        /// </summary>
        private readonly IPelteLioCoreSettings mSettings;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public PelteLioCore(IPelteLioCoreSettings i_Settings)
        {
            mSettings = i_Settings;
            Initialize();
        }

        /// <summary>
        /// Uses PelteLioCoreSettings, whose constructor points DefaultViewModelPath at the folder
        /// of the application's resource assembly when one is available.
        /// </summary>
        public PelteLioCore()
        {
            mSettings = new PelteLioCoreSettings();
            Initialize();
        }

        /// <summary>
        /// Exposes the static IoC.UnityContainer, so every PelteLioCore instance works on the same
        /// container and each construction reruns Initialize against it.
        /// </summary>
        public IUnityContainer UnityContainer
        {
            get { return IoC.UnityContainer; }
        }

        private void Initialize()
        {
            DispatcherHelper.Initialize();

            // RegisterInstance infers the settings key from the field's declared type, so the
            // settings are registered as IPelteLioCoreSettings.
            IoC.UnityContainer.RegisterInstance<IMediator>(Mediator.Mediator.Instance);
            IoC.UnityContainer.RegisterInstance(mSettings);

            if (!string.IsNullOrEmpty(mSettings.DefaultViewModelPath))
            {
                Logger.Trace("MvvmIocInitialize Scanning Directory: {0}", mSettings.DefaultViewModelPath);

                var types = new List<Type>();
                // Only the top folder is searched. A DLL whose load or GetTypes call throws is
                // skipped whole, including any types that did load; for a
                // ReflectionTypeLoadException each loader exception is also logged.
                foreach (string dll in Directory.GetFiles(mSettings.DefaultViewModelPath, "*.dll"))
                {
                    string filename = Path.GetFileName(dll);

                    try
                    {
                        Assembly assembly = Assembly.LoadFile(dll);
                        Logger.Trace("MvvmIocInitialize Scanning DLL: {0}", filename);
                        types.AddRange(assembly.GetTypes());
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        Logger.WarnException(string.Format("Skipped DLL: {0} ({1})", filename, ex.Message), ex);
                        foreach (Exception loaderException in ex.LoaderExceptions)
                        {
                            Logger.WarnException("Inner exception:", loaderException);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WarnException(string.Format("Skipped DLL: {0} ({1})", filename, ex.Message), ex);
                    }
                }

                // All DLL types go in one call because interface mapping searches this same list,
                // so an interface in one DLL can map to an implementation in another.
                RegisterPelteLioIocTypes(IoC.UnityContainer, types);

                // Scan the EXE
                string exe = Application.ResourceAssembly.Location;
                {
                    try
                    {
                        Assembly assembly = Assembly.LoadFile(exe);
                        Logger.Trace("MvvmIocInitialize Scanning EXE: {0}", exe);
                        // The EXE gets its own call, so its interfaces map only to EXE types and
                        // DLL interfaces never map to implementations in the EXE; if loading the
                        // EXE fails, the error is logged and Initialize returns normally.
                        RegisterPelteLioIocTypes(IoC.UnityContainer, assembly.GetTypes());
                    }
                    catch (Exception ex)
                    {
                        Logger.WarnException(
                            string.Format("MvvmIocInitialize Skipped EXE: {0} ({1})", exe, ex.Message), ex);
                    }
                }
            }
            else
            {
                // With no scan path, only the assembly containing MvvmViewModelBase is registered;
                // no DLLs or EXE are examined.
                RegisterPelteLioIocTypes(IoC.UnityContainer, typeof(MvvmViewModelBase).Assembly.GetTypes());
            }
        }

        /// <summary>
        /// Only the first PelteLioIoc attribute on a type counts, and types marked Ignored are
        /// skipped. An error on one type is logged and the loop moves on to the next.
        /// </summary>
        public static void RegisterPelteLioIocTypes(UnityContainer i_UnityContainer, IEnumerable<Type> i_Types)
        {
            foreach (Type type in i_Types)
            {
                try
                {
                    // Passing inherit: true lets a class take the attribute declared on a base
                    // class, so derived classes are registered with the base's settings.
                    object[] attributes = type.GetCustomAttributes(typeof(PelteLioIoc), true);
                    if (attributes.Length <= 0)
                    {
                        continue;
                    }

                    var iocAttribute = attributes[0] as PelteLioIoc;
                    if (iocAttribute == null)
                    {
                        continue;
                    }

                    if (iocAttribute.Behavior == PelteLioIocBehavior.Ignored)
                    {
                        continue;
                    }

                    switch (iocAttribute.Type)
                    {
                        case PelteLioIocType.Class:
                            try
                            {
                                // Registers the type as itself, so resolving it by its own type
                                // uses the attribute's lifetime.
                                i_UnityContainer.RegisterType(type, iocAttribute.GetLifetimeManager());
                                Logger.Trace("Registered MvvmIocClass: {0}", type.Name);
                            }
                            catch (Exception ex)
                            {
                                Logger.WarnException(
                                    string.Format("FAILED to register MvvmIocClass: {0}", type.Name), ex);
                            }
                            break;
                        case PelteLioIocType.Interface:
                            // Matching is by assignability alone, so derived interfaces and
                            // abstract classes in the list are mapped too. Each mapping is unnamed
                            // and replaces the previous one, so the last matching type in list
                            // order wins: with Foo then FooEx both implementing IFoo, IFoo
                            // resolves to FooEx. The list is enumerated again for each such
                            // interface.
                            foreach (Type mappedType in i_Types.Where(i_type => type.IsAssignableFrom(i_type) && i_type != type))
                            {
                                try
                                {
                                    i_UnityContainer.RegisterType(
                                        type, mappedType, iocAttribute.GetLifetimeManager());
                                    Logger.Trace("Registered MvvmIocInterface: {0} => {1}", type.Name, mappedType.Name);
                                }
                                catch (Exception ex)
                                {
                                    Logger.WarnException(
                                        string.Format(
                                            "FAILED to register MvvmIocInterface: {0} => {1}",
                                            type.Name, mappedType.Name), ex);
                                }
                            }
                            break;
                    }
                }
                catch (ReflectionTypeLoadException ex)
                {
                    Logger.Warn(string.Format("Unable to register type '{0}'", type.Name));
                    foreach (Exception loaderException in ex.LoaderExceptions)
                    {
                        Logger.WarnException("Inner exception:", loaderException);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WarnException(string.Format("Skipped loading type '{0}' ", type.Name), ex);
                }
            }
        }

        /// <summary>
        /// Drops the cached instances of registrations whose type carries PelteLioIoc. Protected
        /// ones are kept unless i_ClearProtected is true.
        /// </summary>
        public static void ReinitializeRegisteredSingletons(UnityContainer i_UnityContainer, bool i_ClearProtected = false)
        {
            // ToList takes a snapshot because RemoveRegistration re-registers entries, which
            // changes Registrations while they are being walked.
            foreach (IContainerRegistration registration in i_UnityContainer.Registrations.ToList())
            {
                RemoveRegistration(i_UnityContainer, registration, i_ClearProtected);
            }
        }

        public static void RemoveRegistration(UnityContainer i_UnityContainer, bool i_ClearProtected, Type i_Registration)
        {
            // Matches on RegisteredType alone, ignoring names, and takes the first such entry;
            // when there is none, null is passed on and nothing happens.
            IContainerRegistration regToRemove = i_UnityContainer.Registrations.FirstOrDefault(x => x.RegisteredType == i_Registration);
            RemoveRegistration(i_UnityContainer, regToRemove, i_ClearProtected);
        }

        private static void RemoveRegistration(UnityContainer i_UnityContainer, IContainerRegistration i_Registration, bool i_ClearProtected)
        {
            if (i_Registration != null)
            {
                try
                {
                    Type type = i_Registration.RegisteredType;
                    // The attribute is read from the registered type, not the mapped one, so for
                    // an interface mapping the interface's attribute decides; entries without the
                    // attribute are left untouched.
                    object[] attributes = type.GetCustomAttributes(typeof(PelteLioIoc), true);
                    if (attributes.Length <= 0)
                    {
                        return;
                    }

                    var iocAttribute = attributes[0] as PelteLioIoc;
                    if (iocAttribute == null)
                    {
                        return;
                    }

                    // Example: a type marked AutoRegisterProtected keeps its instance on
                    // ReinitializeRegisteredSingletons(container) but loses it on
                    // ReinitializeRegisteredSingletons(container, true).
                    if (!i_ClearProtected && iocAttribute.Behavior == PelteLioIocBehavior.AutoRegisterProtected)
                    {
                        return;
                    }

                    // A Unity lifetime manager takes its value only once, so the registration is
                    // made again with a fresh manager of the same kind; the next Resolve builds a
                    // fresh instance.
                    ((IUnityContainer)i_UnityContainer).RegisterType(i_Registration.RegisteredType, i_Registration.MappedToType, i_Registration.Name, (ITypeLifetimeManager)i_Registration.LifetimeManager.CreateLifetimePolicy());
                    Logger.Trace(
                        "PelteLioIoc Removed Value: {0} - {1} => {2}",
                        i_Registration.Name, i_Registration.RegisteredType, i_Registration.MappedToType);
                }
                catch (Exception e)
                {
                    // Writes the same trace line as on success before logging the error. In the
                    // logs, a Removed Value line followed by FAILED means the re-registration
                    // threw, for example when the cast to ITypeLifetimeManager fails.
                    Logger.Trace(
                        "PelteLioIoc Removed Value: {0} - {1} => {2}", i_Registration.Name,
                        i_Registration.RegisteredType, i_Registration.MappedToType);
                    Logger.ErrorException("FAILED!!!", e);
                }
            }
        }
    }
}
