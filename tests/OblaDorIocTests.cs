/*
 * Checks that types marked with the IoC attribute are registered in a Unity container with the
 * right lifetime, and that interface-marked types map to their implementation. It also covers how
 * reinitializing singletons spares protected ones, how registrations are removed and how
 * ViewModelFactory builds shared and named instances. Tests that use the static IoC container rely
 * on Dispose resetting it between tests.
 */
using System;
using OblaDor;
using OblaDor.Attributes;
using OblaDor.Base;
using OblaDor.Helpers;
using Unity;
using Xunit;

namespace Tests
{
    [PelteLioIoc]
    public class SingletonService { }

    [PelteLioIoc(Lifetime = PelteLioIocLifetime.Transient)]
    public class TransientService { }

    [PelteLioIoc(PelteLioIocBehavior.Ignored)]
    public class IgnoredService { }

    /// <summary>
    /// ProtectedService is the type expected to keep its instance when the singletons are
    /// reinitialized.
    /// </summary>
    [PelteLioIoc(PelteLioIocBehavior.AutoRegisterProtected)]
    public class ProtectedService { }

    [PelteLioIoc(Type = PelteLioIocType.Interface)]
    public interface IGreeter { }

    public class Greeter : IGreeter { }

    public class PlainViewModel : MvvmViewModelBase { }

    public class OblaDorIocTests : IDisposable
    {
        /// <summary>
        /// Types are given as a fixed list; the test expects the library's
        /// IDispatcherHelper/DispatcherHelper pair to register the same way as IGreeter/Greeter.
        /// </summary>
        private static readonly Type[] Scanned =
        {
            typeof(SingletonService), typeof(TransientService), typeof(IgnoredService), typeof(ProtectedService),
            typeof(IGreeter), typeof(Greeter), typeof(IDispatcherHelper), typeof(DispatcherHelper)
        };

        public OblaDorIocTests()
        {
            // The dispatcher is read only for its side effect; the value is discarded.
            var _ = UiThread.Dispatcher;
        }

        public void Dispose()
        {
            // The container is static, so it is reset after each test to keep registrations from
            // leaking into the next one.
            IoC.Reset();
        }

        [Fact]
        public void RegistersMarkedTypesWithTheirLifetimes()
        {
            var container = new UnityContainer();
            PelteLioCore.RegisterPelteLioIocTypes(container, Scanned);

            Assert.Same(container.Resolve<SingletonService>(), container.Resolve<SingletonService>());
            Assert.NotSame(container.Resolve<TransientService>(), container.Resolve<TransientService>());
            Assert.IsType<Greeter>(container.Resolve<IGreeter>());
            Assert.IsType<DispatcherHelper>(container.Resolve<IDispatcherHelper>());
            // Ignored types are skipped, and an implementation of a marked interface is registered
            // only under that interface.
            Assert.False(container.IsRegistered(typeof(IgnoredService)));
            Assert.False(container.IsRegistered(typeof(Greeter)));
        }

        [Fact]
        public void ReinitializesSingletonsButKeepsProtectedOnes()
        {
            PelteLioCore.RegisterPelteLioIocTypes(IoC.UnityContainer, Scanned);
            IoC.Preload<SingletonService>();
            var single = IoC.UnityContainer.Resolve<SingletonService>();
            var kept = IoC.UnityContainer.Resolve<ProtectedService>();

            // The test expects a fresh singleton after reinitialization but the same protected
            // instance.
            PelteLioCore.ReinitializeRegisteredSingletons(IoC.UnityContainer);
            Assert.NotSame(single, IoC.UnityContainer.Resolve<SingletonService>());
            Assert.Same(kept, IoC.UnityContainer.Resolve<ProtectedService>());

            // With the flag set to true, the protected registration is expected to go, so the next
            // resolve builds a new instance.
            PelteLioCore.RemoveRegistration(IoC.UnityContainer, true, typeof(ProtectedService));
            Assert.NotSame(kept, IoC.UnityContainer.Resolve<ProtectedService>());
            // Removing a type that was never registered is expected to succeed without throwing.
            PelteLioCore.RemoveRegistration(IoC.UnityContainer, true, typeof(OblaDorIocTests));

            IoC.Reset();
            Assert.False(IoC.UnityContainer.IsRegistered(typeof(SingletonService)));
        }

        [Fact]
        public void FactoryBuildsViewModelsAndNamedSharedInstances()
        {
            PelteLioCore.RegisterPelteLioIocTypes(IoC.UnityContainer, Scanned);
            Assert.Same(ViewModelFactory.ConstructViewModel<SingletonService>(), ViewModelFactory.ConstructViewModel<SingletonService>());
            // The test expects a SingletonService back even though TransientService is passed as
            // the type.
            Assert.IsType<SingletonService>(ViewModelFactory.ConstructViewModel<SingletonService>(typeof(TransientService)));

            // Instances requested with a name are shared per name, while an unnamed request gets a
            // separate instance.
            var shared = ViewModelFactory.ConstructViewModel(typeof(PlainViewModel), "main");
            Assert.Same(shared, ViewModelFactory.ConstructViewModel(typeof(PlainViewModel), "main"));
            Assert.NotSame(shared, ViewModelFactory.ConstructViewModel(typeof(PlainViewModel), "other"));
            Assert.NotSame(shared, ViewModelFactory.ConstructViewModel(typeof(PlainViewModel)));

            // An interface with no registration cannot be built, so the failure is expected to
            // surface as a plain Exception with a fixed message and the cause kept as its inner
            // exception.
            var error = Assert.Throws<Exception>(() => ViewModelFactory.ConstructViewModel<IDisposable>());
            Assert.Equal("Error Attaching ViewModel", error.Message);
            Assert.NotNull(error.InnerException);
            Assert.Throws<Exception>(() => ViewModelFactory.ConstructViewModel(typeof(IDisposable), "x"));
        }
    }
}
