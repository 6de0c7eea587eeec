/*
 * Exercises an MVVM library through xUnit. It covers view models whose properties, methods and
 * command guards are linked by DependsUpon attributes, a mediator that routes keyed messages and
 * holds missed ones, a shared event aggregator, relay commands, a collection mirrored onto
 * another, the dispatcher helper and a few extensions. Most tests rely on UiThread, whose static
 * dispatcher thread starts when UiThread.Dispatcher is first touched. Notifications queued from
 * the test thread run there, and the tests wait for them with UiThread.Flush or UiThread.WaitFor
 * before asserting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using OblaDor;
using OblaDor.Base;
using OblaDor.Commands;
using OblaDor.Helpers;
using OblaDor.Interfaces;
using OblaDor.Models;
using Microsoft.Practices.Prism.PubSubEvents;
using Xunit;
using Mediator = OblaDor.Mediator.Mediator;

namespace Tests
{
    /// <summary>
    /// Chains dependencies two deep: setting Username is expected to raise Greeting and then
    /// Banner, call CheckUsername once and refresh the Save command, whose guard is
    /// CanExecute_Save.
    /// </summary>
    public class LoginViewModel : MvvmViewModelBase
    {
        /// <summary>
        /// Counts calls of CheckUsername, so the test can tell that a method marked DependsUpon
        /// runs once per real change of Username.
        /// </summary>
        public int Checks;

        public LoginViewModel()
        {
            // The action does nothing; only the guard matters here, and it returns false while
            // Username is null or empty.
            Save = new RelayCommand(() => { }, CanExecute_Save);
        }

        public string Username
        {
            // Get and Set take a lambda naming the property; the test shows the resulting change
            // notices arrive on the dispatcher thread, not the thread that set the value.
            get { return Get(() => Username); }
            set { Set(() => Username, value); }
        }

        /// <summary>
        /// Has no setter, so its notice comes only through the DependsUpon link to Username, and
        /// Banner's notice in turn hangs on this one.
        /// </summary>
        [DependsUpon("Username")]
        public string Greeting => "Hello " + Username;

        [DependsUpon("Greeting")]
        public string Banner => "[" + Greeting + "]";

        public RelayCommand Save { get; }

        [DependsUpon("Username")]
        public void CheckUsername() { Checks++; }

        /// <summary>
        /// Marked DependsUpon so that a Username change raises CanExecuteChanged on Save; the test
        /// counts exactly one such raise after the first assignment.
        /// </summary>
        [DependsUpon("Username")]
        public bool CanExecute_Save() { return !string.IsNullOrEmpty(Username); }
    }

    /// <summary>
    /// Names a property that does not exist; the test expects the base constructor to throw
    /// ArgumentException when it checks the attribute.
    /// </summary>
    public class BrokenViewModel : MvvmViewModelBase
    {
        [DependsUpon("Missing")]
        public string Value => "";
    }

    /// <summary>
    /// Empty event type used only as the key for GetEvent.
    /// </summary>
    public class Ping : EventBase { }

    public class OblaDorModelTests
    {
        public OblaDorModelTests()
        {
            // Reading the field runs UiThread's static initializer, which starts the dispatcher
            // thread and calls DispatcherHelper.Initialize on it before any model is created.
            var _ = UiThread.Dispatcher;
        }

        private static List<string> Listen(INotifyPropertyChanged i_Model, List<int> i_Threads)
        {
            var changes = new List<string>();
            // The handler runs on the dispatcher thread while the test reads the names, so names
            // are added under a lock; each entry is paired with the id of the raising thread.
            i_Model.PropertyChanged += (s, e) => { lock (changes) changes.Add(e.PropertyName); i_Threads.Add(Thread.CurrentThread.ManagedThreadId); };
            return changes;
        }

        [Fact]
        public void NotifiesDependentsOnTheDispatcher()
        {
            var uiThread = UiThread.Dispatcher.Thread.ManagedThreadId;
            var model = new LoginViewModel();
            var threads = new List<int>();
            var changes = Listen(model, threads);
            var refreshed = 0;
            model.Save.CanExecuteChanged += (s, e) => refreshed++;

            model.Username = "ada";
            // Waits for the last link of the chain, up to 200 tries 25 ms apart, then Flush drains
            // anything still queued before the exact order is compared.
            Assert.True(UiThread.WaitFor(() => { lock (changes) return changes.Contains("Banner"); }));
            UiThread.Flush();
            Assert.Equal(new[] { "Username", "Greeting", "Banner" }, changes);
            Assert.All(threads, t => Assert.Equal(uiThread, t));
            Assert.Equal(1, model.Checks);
            Assert.Equal(1, refreshed);
            Assert.True(model.Save.CanExecute(null));

            changes.Clear();
            // Assigning the same value again must raise nothing, and with BlockNotifyOnChange set
            // the new value is stored but no notice is sent; Greeting still reads the new value
            // because it is computed on each get.
            model.Username = "ada";
            model.BlockNotifyOnChange = true;
            model.Username = "bob";
            UiThread.Flush();
            Assert.Empty(changes);
            Assert.Equal("Hello bob", model.Greeting);

            Assert.Throws<ArgumentException>(() => new BrokenViewModel());
        }

        [Fact]
        public void MediatorDeliversRegisteredAndMissedMessages()
        {
            // A fresh Mediator rather than the shared Instance keeps registrations made elsewhere
            // out of this test.
            var mediator = new Mediator();
            var parent = new Receiver();
            var child = new Receiver();
            mediator.Register(BaseMediatorMessages.OnVisualStateChange, parent.Take);
            mediator.Register(BaseMediatorMessages.OnVisualStateChange, child.Take);
            // Links child to parent; later, unregistering the parent is expected to unregister the
            // child as well.
            mediator.CreateChildRelationship(parent, child);

            // NotifyColleagues returns a task that is waited on, and TriggerColleagues has
            // delivered by the time it returns, so both payloads are in Received, in order, when
            // checked.
            mediator.NotifyColleagues(BaseMediatorMessages.OnVisualStateChange, "loaded").Wait();
            mediator.TriggerColleagues(BaseMediatorMessages.OnVisualStateChange, "shown");
            Assert.Equal(new object[] { "loaded", "shown" }, parent.Received);
            Assert.True(mediator.IsRegistered(parent, BaseMediatorMessages.OnVisualStateChange));
            Assert.False(mediator.IsRegistered(parent, "other"));

            var late = new Receiver();
            // With RecieveMissedNotifies a late receiver is handed, at registration, the messages
            // already sent under the key, here both earlier payloads.
            mediator.Register(BaseMediatorMessages.OnVisualStateChange, late.Take, Options.RecieveMissedNotifies);
            Assert.Equal(new object[] { "loaded", "shown" }, late.Received);
            // After these two sends a late receiver of the key is expected to get only the payload
            // 2; EmptyHoldingPen then drops what is held, so the next late receiver gets nothing.
            mediator.NotifyColleagues("news", 1);
            mediator.NotifyColleagues("news", 2, true).Wait();
            var lastOnly = new Receiver();
            mediator.Register("news", lastOnly.Take, Options.RecieveMissedNotifies);
            Assert.Equal(new object[] { 2 }, lastOnly.Received);
            mediator.EmptyHoldingPen("news");
            var none = new Receiver();
            mediator.Register("news", none.Take, Options.RecieveMissedNotifies);
            Assert.Empty(none.Received);

            // Removing the parent also removes its child but leaves the late receiver; UnRegister
            // with a delegate drops that one, the key counts as unregistered once no handler is
            // left, and UnRegister with no argument clears every key.
            mediator.UnRegisterInstance(parent);
            Assert.False(mediator.IsRegistered(parent));
            Assert.False(mediator.IsRegistered(child));
            Assert.True(mediator.IsRegistered(late));
            mediator.UnRegister(late.Take);
            Assert.False(mediator.IsKeyRegistered(BaseMediatorMessages.OnVisualStateChange));
            Assert.True(mediator.IsKeyRegistered("news"));
            mediator.UnRegister();
            Assert.False(mediator.IsKeyRegistered("news"));
            Assert.Same(Mediator.Instance, Mediator.Instance);
        }

        [Fact]
        public void SharesEventsAndGuardsCommands()
        {
            // A new EventAggregator and the shared Instance are expected to return the same event
            // object for one event type.
            Assert.Same(new OblaDor.Mediator.EventAggregator().GetEvent<Ping>(), OblaDor.Mediator.EventAggregator.Instance.GetEvent<Ping>());

            var ran = new List<int>();
            // Execute checks the guard first: 0 fails i > 0 and is skipped, 3 runs; a null
            // parameter for an int command makes CanExecute false and Execute do nothing, so the
            // list holds just 3.
            var command = new RelayCommand<int>(ran.Add, i => i > 0);
            command.Execute(0);
            command.Execute(3);
            Assert.False(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(new[] { 3 }, ran);
            // A null action is refused at construction.
            Assert.Throws<ArgumentNullException>(() => new RelayCommand<int>(null));
            // Without a guard, CanExecute is true for any parameter.
            var plain = new RelayCommand(() => ran.Add(9));
            Assert.True(plain.CanExecute(null));
            plain.Execute(null);
            Assert.Equal(9, ran.Last());
        }

        [Fact]
        public void MirrorsCollectionChangesOnTheDispatcher()
        {
            var mirror = new ObservableCollection<string>();
            // Setting SynchronizedCollection makes each change of source be replayed on mirror
            // through the dispatcher, so Flush is needed before mirror is read.
            var source = new ObservableCollectionEx<string>();
            source.SynchronizedCollection = mirror;
            source.Add("a");
            source.Add("b");
            source.Add("c");
            // Trace: a,b,c; Move(0,2) gives b,c,a; removing b gives c,a; replacing index 0 gives
            // z,a, the expected mirror.
            source.Move(0, 2);
            source.Remove("b");
            source[0] = "z";
            UiThread.Flush();
            Assert.Equal(new[] { "z", "a" }, mirror);
            source.Clear();
            UiThread.Flush();
            Assert.Empty(mirror);
        }

        [Fact]
        public void DispatcherHelperRunsWorkOnTheUiThread()
        {
            var uiThread = UiThread.Dispatcher.Thread.ManagedThreadId;
            var seen = new List<int>();
            // BeginInvoke returns a task that is waited on, Invoke blocks until its action has
            // run, and Wait drains the rest; both actions must see the dispatcher thread's id.
            DispatcherHelper.Instance.BeginInvoke(() => seen.Add(Thread.CurrentThread.ManagedThreadId)).Wait();
            DispatcherHelper.Instance.Invoke(() => seen.Add(Thread.CurrentThread.ManagedThreadId));
            DispatcherHelper.Instance.Wait();
            Assert.Equal(new[] { uiThread, uiThread }, seen);
            // An exception thrown inside BeginInvoke's action surfaces only when its task is
            // waited on, wrapped in AggregateException.
            var failed = DispatcherHelper.Instance.BeginInvoke(() => throw new InvalidOperationException());
            Assert.Throws<AggregateException>(() => failed.Wait());

            // Called from the dispatcher thread itself, InvokeIfRequired has run the action by the
            // time Invoke returns, so 1 is the last entry.
            DispatcherHelper.Instance.Invoke(() => UiThread.Dispatcher.InvokeIfRequired(() => seen.Add(1), DispatcherPriority.Normal));
            Assert.Equal(1, seen.Last());
        }

        [Fact]
        public void ExtensionsRetryAndHelpersWork()
        {
            var _ = UiThread.Dispatcher;
            var calls = 0;
            // Raise is expected to retry a throwing handler once: this one fails only on its first
            // call, so it runs twice; the next always throws, adds two more calls for a total of
            // 4, and its failure does not escape Raise.
            PropertyChangedEventHandler flaky = (s, e) => { if (++calls == 1) throw new InvalidOperationException(); };
            flaky.Raise(this, "Name");
            Assert.Equal(2, calls);
            PropertyChangedEventHandler broken = (s, e) => { calls++; throw new InvalidOperationException(); };
            broken.Raise(this, "Name");
            Assert.Equal(4, calls);

            // StripLeft(2) drops the first two characters.
            Assert.Equal("cdef", "abcdef".StripLeft(2));
            var sum = 0;
            new[] { 1, 2, 3 }.Each(i => sum += i);
            Assert.Equal(6, sum);

            // ExpandoBag keeps members in a dictionary, so GetDynamicMember reads Color back
            // through the DynamicObject member lookup.
            dynamic bag = new ExpandoBag();
            bag.Color = "red";
            Assert.Equal("red", ((DynamicObject)bag).GetDynamicMember<string>("Color"));

            var timed = false;
            // With logging on, Time runs the action and lets an exception from it pass through
            // unchanged.
            TimeAudit.EnableLogging = true;
            TimeAudit.Time(() => timed = true, "timed");
            Assert.True(timed);
            Assert.Throws<InvalidOperationException>(() => TimeAudit.Time(() => throw new InvalidOperationException(), "fails"));
        }

        public class ExpandoBag : DynamicObject
        {
            /// <summary>
            /// Keys are member names as written, compared case-sensitively; reading an unset member
            /// makes TryGetMember return false and the dynamic read fail.
            /// </summary>
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            public override bool TryGetMember(GetMemberBinder binder, out object result) { return _values.TryGetValue(binder.Name, out result); }
            public override bool TrySetMember(SetMemberBinder binder, object value) { _values[binder.Name] = value; return true; }
        }

        public class Receiver
        {
            public readonly List<object> Received = new List<object>();
            /// <summary>
            /// The lock keeps concurrent calls from adding to the list at the same time.
            /// </summary>
            public void Take(object i_Args) { lock (Received) Received.Add(i_Args); }
        }
    }
}
