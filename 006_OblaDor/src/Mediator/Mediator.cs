/*
 * Callbacks and held notifications are kept per message value in dictionaries guarded by the one
 * _locker. Register adds a callback and can replay held notifications. NotifyColleagues (on a
 * worker thread) and TriggerColleagues (on the caller's thread) both go through Hold, which
 * records the args and copies the callback list under the lock; the callbacks then run on that
 * copy outside it. The lock is therefore never held while a callback runs, and a callback that
 * changes registrations does not alter the list being walked. _children links objects so that
 * UnRegisterInstance on a parent also removes its children's callbacks.
 */
namespace OblaDor.Mediator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    using NLog;

    using OblaDor.Interfaces;

    /// <summary>
    /// Delivers messages to the callbacks registered for the message value. Every notification is
    /// also kept in a holding pen per message, so a callback registered later with
    /// RecieveMissedNotifies gets the ones it missed.
    /// </summary>
    public class Mediator : IMediator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static Mediator _instance;

        private readonly object _locker = new object();
        /// <summary>
        /// Message keys are compared with the default equality of object, so an equal string or
        /// boxed value from another place finds the same entry. Each list keeps its callbacks in
        /// registration order.
        /// </summary>
        private readonly Dictionary<object, List<Action<object>>> _callbacks = new Dictionary<object, List<Action<object>>>();
        /// <summary>
        /// Holds the args of every notification sent for a message since the last EmptyHoldingPen
        /// or UnRegister. After a send with i_onlyLast, only that send's args are held.
        /// </summary>
        private readonly Dictionary<object, List<object>> _holdingPen = new Dictionary<object, List<object>>();
        /// <summary>
        /// Maps a parent to the objects whose callbacks UnRegisterInstance removes along with the
        /// parent's.
        /// </summary>
        private readonly Dictionary<object, List<object>> _children = new Dictionary<object, List<object>>();

        public static Mediator Instance
        {
            get { return _instance ?? (_instance = new Mediator()); }
        }

        /// <summary>
        /// A callback registered twice is stored twice, so each notification then calls it twice.
        /// </summary>
        public void Register<TMessage>(TMessage i_message, Action<object> i_callback, Options i_option = Options.Default)
        {
            List<object> missed;
            lock (_locker)
            {
                List<Action<object>> callbacks;
                if (!_callbacks.TryGetValue(i_message, out callbacks))
                {
                    _callbacks[i_message] = callbacks = new List<Action<object>>();
                }
                callbacks.Add(i_callback);

                // Missed args are copied under the lock and replayed after it is released, on the
                // caller's thread, in the order they were sent. For example, after sends with "a"
                // then "b", the callback gets "a" and then "b" before Register returns. Without
                // RecieveMissedNotifies nothing is replayed.
                missed = i_option == Options.RecieveMissedNotifies && _holdingPen.ContainsKey(i_message)
                             ? _holdingPen[i_message].ToList()
                             : new List<object>();
            }

            missed.ForEach(i_callback);
        }

        /// <summary>
        /// The callbacks run on a worker thread; the task ends when all of them have run. With
        /// i_onlyLast the holding pen keeps only this notification for the message.
        /// </summary>
        public Task NotifyColleagues<TMessage>(
            TMessage i_message, object i_args = null, bool i_onlyLast = false,
            [CallerMemberName] string i_caller = null, [CallerFilePath] string i_filePath = null,
            [CallerLineNumber] int i_line = 0)
        {
            // The args are held even when no callback is registered, which is what later
            // registrants with RecieveMissedNotifies receive.
            List<Action<object>> callbacks = Hold(i_message, i_args, i_onlyLast);
            Logger.Trace("NotifyColleagues {0} from {1} ({2}:{3})", i_message, i_caller, i_filePath, i_line);
            // The callbacks run on a snapshot taken in Hold, so a callback registered after this
            // call misses this notification even if the task starts later. An exception in one
            // callback skips the rest and faults the returned task.
            return Task.Factory.StartNew(() => callbacks.ForEach(i_callback => i_callback(i_args)));
        }

        /// <summary>
        /// The callbacks run at once on the calling thread.
        /// </summary>
        public void TriggerColleagues<TMessage>(
            TMessage i_message, object i_args = null, bool i_onlyLast = false, [CallerMemberName] string i_caller = null,
            [CallerFilePath] string i_filePath = null, [CallerLineNumber] int i_line = 0)
        {
            List<Action<object>> callbacks = Hold(i_message, i_args, i_onlyLast);
            Logger.Trace("TriggerColleagues {0} from {1} ({2}:{3})", i_message, i_caller, i_filePath, i_line);
            // An exception from a callback reaches the caller, and the callbacks after it in the
            // list are not called.
            callbacks.ForEach(i_callback => i_callback(i_args));
        }

        private List<Action<object>> Hold(object i_message, object i_args, bool i_onlyLast)
        {
            lock (_locker)
            {
                List<object> held;
                // With i_onlyLast, a new list replaces the held ones, so the pen holds only this
                // args until a later send without the flag appends to it.
                if (!_holdingPen.TryGetValue(i_message, out held) || i_onlyLast)
                {
                    _holdingPen[i_message] = held = new List<object>();
                }
                held.Add(i_args);

                List<Action<object>> callbacks;
                return _callbacks.TryGetValue(i_message, out callbacks) ? callbacks.ToList() : new List<Action<object>>();
            }
        }

        /// <summary>
        /// Drops every callback, relationship and held notification.
        /// </summary>
        public void UnRegister()
        {
            lock (_locker)
            {
                _callbacks.Clear();
                _children.Clear();
                _holdingPen.Clear();
            }
        }

        public bool IsRegistered<TParent, TMessage>(TParent i_parent, TMessage i_message) where TParent : class
        {
            lock (_locker)
            {
                List<Action<object>> callbacks;
                // Matching uses the delegate's Target, so only callbacks bound to i_parent count,
                // and only under this message.
                return _callbacks.TryGetValue(i_message, out callbacks) && callbacks.Any(i_callback => i_callback.Target == i_parent);
            }
        }

        /// <summary>
        /// Removes the object's callbacks, and those of its children with them.
        /// </summary>
        public void UnRegisterInstance<TInstance>(TInstance i_obj) where TInstance : class
        {
            List<object> children;
            lock (_locker)
            {
                foreach (List<Action<object>> callbacks in _callbacks.Values)
                {
                    // Emptied lists stay in _callbacks, which is why IsKeyRegistered also checks
                    // Count.
                    callbacks.RemoveAll(i_callback => i_callback.Target == i_obj);
                }

                if (_children.TryGetValue(i_obj, out children))
                {
                    _children.Remove(i_obj);
                }
            }

            // Children are removed recursively after the lock is released. Because each entry
            // leaves _children before its children are visited, a parent-child cycle stops after
            // one pass.
            children?.ForEach(UnRegisterInstance);
        }

        public void CreateChildRelationship<TParent, TChild>(TParent i_parentObject, TChild i_vm)
            where TParent : class where TChild : class
        {
            lock (_locker)
            {
                List<object> children;
                if (!_children.TryGetValue(i_parentObject, out children))
                {
                    _children[i_parentObject] = children = new List<object>();
                }
                // Linking the same child twice leaves a single entry.
                if (!children.Contains(i_vm))
                {
                    children.Add(i_vm);
                }
            }
        }

        public void DestroyChildRelationship<TParent, TChild>(TParent i_parent, TChild i_child)
            where TParent : class where TChild : class
        {
            lock (_locker)
            {
                List<object> children;
                if (_children.TryGetValue(i_parent, out children))
                {
                    // The parent's entry stays in _children even when its list becomes empty.
                    children.Remove(i_child);
                }
            }
        }

        public void UnRegister(Action<object> i_callback)
        {
            lock (_locker)
            {
                foreach (List<Action<object>> callbacks in _callbacks.Values)
                {
                    // Delegate equality matches the same method on the same target, so this
                    // removes every registration of that callback under every message.
                    callbacks.RemoveAll(i_registered => i_registered == i_callback);
                }
            }
        }

        public bool IsRegistered<TInstance>(TInstance i_obj) where TInstance : class
        {
            lock (_locker)
            {
                return _callbacks.Values.Any(i_callbacks => i_callbacks.Any(i_callback => i_callback.Target == i_obj));
            }
        }

        public bool IsKeyRegistered<TMessage>(TMessage i_message)
        {
            lock (_locker)
            {
                List<Action<object>> callbacks;
                // A message whose callbacks were all removed counts as not registered.
                return _callbacks.TryGetValue(i_message, out callbacks) && callbacks.Count > 0;
            }
        }

        public void EmptyHoldingPen<TMessage>(TMessage i_message)
        {
            lock (_locker)
            {
                // Only held notifications for this message are dropped; its callbacks stay
                // registered.
                _holdingPen.Remove(i_message);
            }
        }
    }
}
