/*
 * The dispatcher is bound to the calling thread first, and PersonViewModel is registered with the
 * container before the factory is asked for it. The PropertyChanged handler prints each change
 * with the current Greeting. The mediator callback gets the new name synchronously through
 * TriggerColleagues. The wait lets work queued on the dispatcher run before the factory is asked a
 * second time, and the example prints whether both calls gave the same object.
 */
using System;
using System.Windows.Threading;
using OblaDor;
using OblaDor.Attributes;
using OblaDor.Base;
using OblaDor.Helpers;
using Unity;

namespace Examples
{
    [PelteLioIoc]
    public class PersonViewModel : MvvmViewModelBase
    {
        public string Name
        {
            get { return Get(() => Name); }
            set { Set(() => Name, value); }
        }

        [DependsUpon("Name")]
        public string Greeting => "Hello, " + Name;
    }

    /// <summary>
    /// A view model with a DependsUpon property made through ViewModelFactory after
    /// RegisterPelteLioIocTypes, and a mediator message.
    /// </summary>
    public static class MvvmExample
    {
        public static int Run()
        {
            DispatcherHelper.Initialize();
            PelteLioCore.RegisterPelteLioIocTypes(IoC.UnityContainer, new[] { typeof(PersonViewModel) });

            var person = ViewModelFactory.ConstructViewModel<PersonViewModel>();
            person.PropertyChanged += (s, e) => Console.WriteLine("changed: {0} (Greeting is now \"{1}\")", e.PropertyName, person.Greeting);
            OblaDor.Mediator.Mediator.Instance.Register("PersonRenamed", args => Console.WriteLine("mediator: PersonRenamed -> " + args));

            person.Name = "Ada";
            OblaDor.Mediator.Mediator.Instance.TriggerColleagues("PersonRenamed", person.Name);
            // On this thread the dispatcher queue is pumped until everything queued above
            // ContextIdle has run, so that work prints before the final line.
            DispatcherHelper.WaitForPriority(DispatcherPriority.ContextIdle);
            Console.WriteLine("same shared view model: " + ReferenceEquals(person, ViewModelFactory.ConstructViewModel<PersonViewModel>()));
            return 0;
        }
    }
}
