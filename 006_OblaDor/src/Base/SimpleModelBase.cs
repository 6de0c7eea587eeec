/*
 * Base for bindable models that keep property values in a per-instance dictionary keyed by name
 * instead of backing fields. Set stores a value only when it differs from the stored one, then
 * raises change notification. That notification is handed to the shared dispatcher helper and is
 * followed by DependsUponAttribute.RaisePropertyChanged, so dependent members can refresh. The
 * dependency map is built once per instance in the constructor. BlockNotifyOnChange silences
 * notification, but values are still stored while it is set.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Windows;
using OblaDor.Helpers;
using OblaDor.Interfaces;
using OblaDor.Mediator;

namespace OblaDor.Base
{
    /// <summary>
    ///     This class implement INotifyPropertyChanged and ISupportDependsUpon, all classes inheriting from this class also
    ///     automatically implements those interfaces.
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class SimpleModelBase : INotifyPropertyChanged, ISupportDependsUpon
    {
        #region Variables

        private static IMediator _mediator;
        /// <summary>
        /// The dictionary is created on first access through Container.
        /// </summary>
        private ConcurrentDictionary<string, object> _container;
        protected static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static IDispatcherHelper _dispatcher;
        protected DependencyObject _nestedDependencies;

        #endregion

        #region c'Tor / d'Tor

        /// <summary>
        ///     BaseClass init all available dependencies for mediator and messages.
        /// </summary>
        protected SimpleModelBase()
        {
            BlockNotifyOnChange = false;
            _nestedDependencies = DependsUponAttribute.MapDependencies(this);
        }

        #endregion

        #region Protected properties

        protected static IMediator CommonMediator
        {
            // The mediator is cached in a static field on first read, so all instances share one.
            get { return (_mediator = _mediator ?? Mediator.Mediator.Instance); }
        }

        protected static IDispatcherHelper Dispatcher
        {
            get { return (_dispatcher = _dispatcher ?? DispatcherHelper.Instance); }
        }

        #endregion

        #region Private Properties

        private ConcurrentDictionary<string, object> Container
        {
            get { return (_container = _container ?? new ConcurrentDictionary<string, object>()); }
        }

        #endregion

        #region Private Methods

        protected T Get<T>(string i_paramName)
        {
            // A name that was never set yields default(T), for example 0 for int or null for a
            // reference type. A stored value of another type makes the cast throw
            // InvalidCastException.
            return Container.ContainsKey(i_paramName) ? (T) Container[i_paramName] : default(T);
        }

        protected T Get<T>(Expression<Func<T>> expression)
        {
            return Get<T>(PropertyName(expression));
        }

        protected bool Set<T>(string i_paramName, T i_value)
        {
            if (Container.ContainsKey(i_paramName))
            {
                var currentValue = Container[i_paramName];

                // Equality uses the stored object's Equals. Setting 5 over a stored boxed 5
                // returns false and raises nothing, and null over null is also treated as no
                // change.
                if ((currentValue == null && i_value == null) ||
                    (currentValue != null && currentValue.Equals(i_value)))
                {
                    return false;
                }

                Container[i_paramName] = i_value;
            }
            else
            {
                // A name's first write always counts as a change, even when the value is
                // default(T), so it still raises notification and returns true.
                Container.TryAdd(i_paramName, i_value);
            }

            RaisePropertyChanged(i_paramName);
            return true;
        }

        protected bool Set<T>(Expression<Func<T>> i_expression, T i_value)
        {
            return Set(PropertyName(i_expression), i_value);
        }

        #endregion

        /// <summary>
        /// When this is true, Set still stores values, but RaisePropertyChanged sends nothing.
        /// </summary>
        public bool BlockNotifyOnChange { private get; set; }

        #region PropertyName<T>(Expression<Func<T>> expression)

        private static string PropertyName<T>(Expression<Func<T>> i_expression)
        {
            if (i_expression == null)
            {
                // A null expression gives a null name, which Container.ContainsKey then rejects
                // with ArgumentNullException.
                return null;
            }

            // Only a direct member access such as () => Name works. Any other body, for example a
            // method call, throws.
            var memberExpression = i_expression.Body as MemberExpression;

            if (memberExpression == null)
            {
                throw new ArgumentException("expression must be a property expression");
            }

            return memberExpression.Member.Name;
        }

        #endregion

        #region Public methods

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// The event starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (i_Sender, i_E) => { };

        public void RaisePropertyChanged(string i_propertyName)
        {
            if (BlockNotifyOnChange != true)
            {
                // Both notifications run inside the callback given to Dispatcher.BeginInvoke, so
                // their timing and thread follow that helper rather than the caller of Set.
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(i_propertyName));

                        DependsUponAttribute.RaisePropertyChanged(this, i_propertyName);
                    }
                    catch (Exception e)
                    {
                        // Exceptions from handlers are logged and swallowed. If PropertyChanged
                        // throws, the DependsUpon step for that name is skipped.
                        Logger.Error("Error in NotifyPropertyChanged", e);
                    }
                });
            }
        }

        #endregion

        #region INotifyCommandCanExecute implementation

        /// <summary>
        /// Refreshes the command property that the can-execute method is named after, so
        /// "CanExecute_Save" (or "Save") raises CanExecuteChanged on the command Save.
        /// </summary>
        public void RaiseCanExecuteChangedEvent(string i_canExecuteName)
        {
            // If no property matches the stripped name, or its value is null, the ?. chain ends
            // and nothing is raised.
            var command = GetType().GetProperty(i_canExecuteName.Replace(DependsUponAttribute.CAN_EXECUTE_PREFIX, ""))?.GetValue(this);
            // The method is found by reflection by name, so any command type with a public
            // parameterless RaiseCanExecuteChanged works.
            command?.GetType().GetMethod("RaiseCanExecuteChanged")?.Invoke(command, null);
        }

        #endregion

        #endregion
    }
}
