using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WpfWebUpdaterMVVM.Model
{
	/// <summary>
	///   Represents the base class for a view model.
	/// </summary>
	public class ModelBase : INotifyPropertyChanged
	{
		/// <summary>
		/// Created on first use through Container.
		/// </summary>
		private ConcurrentDictionary<string, object> _container;

		/// <summary> The dispatcher of the thread that made the model; notifications are raised there, whichever thread sets a value. </summary>
		[NonSerialized]
		private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

		private ConcurrentDictionary<string, object> Container
		{
			get
			{
				if (_container == null)
				{
					_container = new ConcurrentDictionary<string, object>();
				}
				return _container;
			}
		}

		/// <summary>
		///   Initializes a new instance of the <see cref = "ModelBase" /> class.
		/// </summary>
		protected ModelBase()
		{
			BlockNotifyOnChange = false;
		}

		/// <summary>
		/// Gets the container value.  Can be used to hold containers of values and objects inside this vessel.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		protected T Get<T>([CallerMemberName] string i_paramName = null)
		{
			// A null name or an absent key gives default(T); a stored value of another type makes
			// the cast throw InvalidCastException.
			if ((i_paramName != null) && (Container.ContainsKey(i_paramName)))
			{
				return (T)Container[i_paramName];
			}
			return default(T);
		}

		/// <summary>
		///   Gets the container value.  Can be used to hold containers of values and objects inside this vessel.
		/// </summary>
		/// <param name = "i_expression"></param>
		/// <returns></returns>
		protected T Get<T>(Expression<Func<T>> i_expression)
		{
			// A null expression gives a null name, and therefore default(T).
			return Get<T>(PropertyName(i_expression));
		}

		/// <summary>
		/// Sets the value of the underlying container and calls OnPropertyChanged whenever differs from the previously set value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="i_value">The i_value.</param>
		/// <param name="i_propName">Name of the i_prop.</param>
		/// <returns></returns>
		protected bool Set<T>(T i_value, [CallerMemberName] string i_propName = null)
		{
			return Set(i_propName, i_value);
		}


		/// <summary>
		/// Sets the value of the underlying container and calls OnPropertyChanged whenever differs from the previously set value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="i_paramName">Name of the i_param.</param>
		/// <param name="i_value">The i_value.</param>
		/// <returns></returns>
		protected bool Set<T>(string i_paramName, T i_value)
		{
			if (Container.ContainsKey(i_paramName))
			{
				var oldValue = Container[i_paramName];
				// Equality uses the stored object's Equals, so setting the same value again
				// returns false and raises nothing.
				if ((oldValue == null && i_value == null) || (oldValue != null && oldValue.Equals(i_value)))
				{
					return false;
				}
				Container[i_paramName] = i_value;
			}
			else
			{
				// The first Set of a name always raises a notification, even when the value is
				// null or default.
				Container.TryAdd(i_paramName, i_value);
			}
			RaisePropertyChanged(i_paramName);
			return true;
		}

		/// <summary>
		/// Sets the value of the underlying container and calls OnPropertyChanged whenever differs from the previously set value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="i_expression">The i_expression.</param>
		/// <param name="i_value">The i_value.</param>
		/// <returns></returns>
		protected bool Set<T>(Expression<Func<T>> i_expression, T i_value)
		{
			return Set(PropertyName(i_expression), i_value);
		}

		/// <summary>
		/// Gets or sets the block notify on change.
		/// </summary>
		/// <value>The block notify on change.</value>
		public bool BlockNotifyOnChange { private get; set; }

		/// <summary>
		/// Only member-access bodies such as () =&gt; Name are accepted; a body wrapped in a
		/// conversion, e.g. () =&gt; (object)Count, is a UnaryExpression and throws.
		/// </summary>
		private static string PropertyName<T>(Expression<Func<T>> i_expression)
		{
			if (i_expression == null)
			{
				return null;
			}

			var body = i_expression.Body as MemberExpression;

			if (body == null)
			{
				throw new ArgumentException("expression must be a property expression");
			}
			return body.Member.Name;
		}

		/// <summary>
		///   Event to raise when a property is changed on a child object.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		/// <summary>
		/// Raises a property changed event.
		/// </summary>
		/// <param name="i_propertyName">Name of the i_property.</param>
		public void RaisePropertyChanged(string i_propertyName)
		{
			// When blocked, the value is still stored, but no notification is queued, not even
			// later.
			if (BlockNotifyOnChange == false)
			{
				// Posted asynchronously at Loaded priority to the dispatcher of the creating
				// thread, so handlers run after Set returns and only while that dispatcher is
				// pumping; PropertyChanged starts as an empty delegate, so it is never null.
				_dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => PropertyChanged(this, new PropertyChangedEventArgs(i_propertyName))));
			}
		}
	}
}
