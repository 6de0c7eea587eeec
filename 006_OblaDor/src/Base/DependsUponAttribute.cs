using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System;
using OblaDor.Helpers;

namespace  OblaDor.Base
    {
	/// <summary>
	/// Use this atribute to mark a method that depends upon
	/// the value of another property being "Get"'ed. Works with 
	/// regular properties (no parameter), Methods that execute 
	/// (no parameters), or registered ICommands as well. Supports
	/// indexers.
	/// </summary>
	/// <example>[DependsUpon("Username")]</example>
	/// <example>[DependsUpon("Username"), DependsUpon("Password")]</example>
	/// <example>[DependsUpon("StoredCredential.Username")]</example>
	/// <example>[DependsUpon("Model.Items[Header]")]</example>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
	public class DependsUponAttribute : Attribute
	    {
		/// <summary>
		/// Keyed by runtime type, each entry maps a dependency name to the members that depend on
		/// it. Built once per type from simple attributes only. _methodMap leaves out CanExecute_
		/// methods and _commandMap holds only them.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, IDictionary<string, List<string>>> _propertyMap = new ConcurrentDictionary<Type, IDictionary<string, List<string>>>();
			
		private static readonly ConcurrentDictionary<Type, IDictionary<string, List<string>>> _methodMap = new ConcurrentDictionary<Type, IDictionary<string, List<string>>>();

		private static readonly ConcurrentDictionary<Type, IDictionary<string, List<string>>> _commandMap = new ConcurrentDictionary<Type, IDictionary<string, List<string>>>();

		private static readonly object _mapLocker = new object();

        private static int _depPropMoniker = 0;

        /// <summary>
        /// A method with this prefix is a command's can-execute check, so "CanExecute_Save"
        /// refreshes the command "Save".
        /// </summary>
        public const string CAN_EXECUTE_PREFIX = "CanExecute_";

        /// <summary>
        /// Get the name of the property the method is dependant upon
        /// </summary>
        public string DependencyName { get; private set; }

        /// <summary>
        /// Used for internal purposes but set up the idea
        /// that this property is an indexer like Items[1] or
        /// some complex object like Model.Items
        /// </summary>
        public bool HasComplexDependencies { get; private set; }

        /// <summary>
        /// Simple property:methods relationships are
        /// verified by default
        /// </summary>
        public bool VerifyStaticExistence { get; set; }

		/// <summary>
		/// Constructor forces dependants to know on what property their
		/// method is dependant upon.
		/// </summary>
		/// <param name="propertyName">Name of the property the decorated-method depends upon.</param>
		public DependsUponAttribute(string propertyName)
			{
			// Whitespace-only names are rejected as well, still as ArgumentNullException.
			if (string.IsNullOrWhiteSpace(propertyName))
				{
				throw new ArgumentNullException("propertyName");
				}

			DependencyName = propertyName;

			// Splitting on '.' and '[' decides whether a path is complex: "Username" gives one
			// part, "Items[1]" gives two and "Model.Items[Header]" gives three. Complex paths skip
			// static verification unless it is set explicitly.
			var parts = propertyName.Split(new[] {'.', '['}).ToList();
			HasComplexDependencies = parts.Count >= 2;
			VerifyStaticExistence = !HasComplexDependencies;
			}

		/// <summary>
		/// Simple dependencies are mapped once per type. Complex ones are bound again on every call
		/// through a new DependencyObject whose change callbacks raise the dependents of their
		/// binding's source, so the registered properties do not hold the instance. Verification
		/// runs last and throws ArgumentException for a missing property.
		/// </summary>
		public static DependencyObject MapDependencies<T>(T i_Instance) where T : class, ISupportDependsUpon
            {
			lock (_mapLocker)
				{
				var type = i_Instance.GetType();

				// The check and the adds both happen under _mapLocker, so only one thread builds a
				// type's three maps.
				if (!_propertyMap.ContainsKey(type))
					{
					_propertyMap.TryAdd(
						type,
						MapDependencies(() =>
                               type.
                               GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public)));

					_methodMap.TryAdd(
						type,
						MapDependencies(() => type.
						                      GetMethods(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public).
						                      Where(method => !method.Name.StartsWith(CAN_EXECUTE_PREFIX))));

					_commandMap.TryAdd(
						type,
						MapDependencies(() =>
						                type.
							                GetMethods(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public).
							                Where(method => method.Name.StartsWith(CAN_EXECUTE_PREFIX))));
					}

				var treeMap = MapDependencies(() => type.GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public), true);

				DependencyObject dependencyObject = null;

				DispatcherHelper.Instance.Invoke(new Action(() =>
					{
                    dependencyObject = new DependencyObject();

                    Action<KeyValuePair<string, List<string>>> bindDependency = pair =>
						{
							// All properties share the DependencyObject owner type, and WPF
							// rejects repeated names. The type name plus a running counter keeps
							// names unique, for example "Ns.Outer.Inner.7_OnDependsUponNotify" for
							// Outer+Inner.
							string name = i_Instance.GetType().ToString().Replace("+", ".") + "." + _depPropMoniker++ +
							              "_OnDependsUponNotify";

							var depProperty =
								DependencyProperty.Register(name,
															typeof(object),
															dependencyObject.GetType(),
															new PropertyMetadata(
																(i_D, i_E) => RaiseDependencyProperties((T)BindingOperations.GetBinding(i_D, i_E.Property).Source, pair.Value)));

							var binding =
								new Binding
									{
										Source = i_Instance,
										Path = new PropertyPath(pair.Key)
									};

							BindingOperations.SetBinding(dependencyObject, depProperty, binding);
						};

                    foreach (var dependency in treeMap.Where(p => p.Value != null && p.Value.Count > 0))
						{
						bindDependency(dependency);
						}

                    var methodTreeMap = MapDependencies(() => type.GetMethods(BindingFlags.Instance | BindingFlags.Public), true);

                    foreach (var dependency in methodTreeMap.Where(p => p.Value != null && p.Value.Count > 0))
						{
						bindDependency(dependency);
						}
					}));

				VerifyDependencies(type);

                return dependencyObject;
				}
			}

		private static void RaiseDependencyProperties<T>(T instance, List<string> depProps)
			where T : class, ISupportDependsUpon
			{
			var instanceType = instance.GetType();

            // The first match wins: a property raises PropertyChanged, a CanExecute_ method raises
            // its command's change, and a parameterless method is invoked. Methods with parameters
            // are ignored.
            depProps.Each(p =>
			              {
                           var method = instanceType.GetMethod(p);
                           if (instanceType.GetProperty(p) != null)
	                           {
	                           instance.RaisePropertyChanged(p);
	                           return;
	                           }

                           if (method != null)
	                           {
	                           if (method.Name.Contains(CAN_EXECUTE_PREFIX))
		                           {
		                           instance.RaiseCanExecuteChangedEvent(method.Name.Replace(CAN_EXECUTE_PREFIX, ""));
		                           return;
		                           }

	                           if (!method.GetParameters().Any())
		                           {
		                           method.Invoke(instance, null);
		                           }
	                           }
			              });
			}

        /// <summary>
        /// Only the first member of each name is kept, and inherited attributes count. The map is
        /// inverted: if Login depends on Username and Password, and Status on Username, the result
        /// is {Username: [Login, Status], Password: [Login]}.
        /// </summary>
        public static IDictionary<string, List<string>> MapDependencies(Func<IEnumerable<MemberInfo>> getInfo, bool complex = false)
			{
			var map =
				getInfo().GroupBy(i_X => i_X.Name).Select(x => x.First()).
					ToDictionary(
						p => p.Name,
						p =>
						p.GetCustomAttributes(typeof(DependsUponAttribute), true).
							Cast<DependsUponAttribute>().
							Where(a => (complex && a.HasComplexDependencies) || (!complex && !a.HasComplexDependencies)).
							Select(a => a.DependencyName).
							ToList()
						);
            return Invert(map);
			}

        private static IDictionary<string, List<string>> Invert(IDictionary<string, List<string>> map)
		    {
		    var flattened =
				(from key in map.Keys
				 from value in map[key]
				 where value != null
				 select new { Key = key, Value = value });

			IEnumerable<string> distinct = flattened.Select(x => x.Value).Distinct();

			return
				distinct.ToDictionary(
					x => x,
					x => flattened.Where(item => item.Value == x).Select(item => item.Key).ToList());
		    }

		/// <exception cref="ArgumentException">A property named in a DependsUpon attribute does not exist</exception>
        private static void VerifyDependencies(Type type)
            {
		    var methods = type.
                GetMethods(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public).
                Cast<MemberInfo>();

		    var properties = type.
                GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public);

		    var names =
				methods.
                    Union(properties).
					SelectMany(i_method => i_method.GetCustomAttributes(typeof (DependsUponAttribute), true).Cast<DependsUponAttribute>()).
                    Where(i_attribute => i_attribute.VerifyStaticExistence).
                    Select(i_attribute => i_attribute.DependencyName);

		    names.Each(name => VerifyDependency(type, name));
		    }

		private static void VerifyDependency(Type type, string i_propertyName)
            {
            // Only an indexer suffix is stripped, so "Items[1]" checks "Items", while a dotted
            // path is looked up whole.
            var index = i_propertyName.IndexOf('[');

            if (index > 0)
                i_propertyName = i_propertyName.Substring(0, index);

            var property = type.GetProperty(i_propertyName);

            if (property == null)
                {
                throw new ArgumentException("DependsUpon Property Does Not Exist: " + i_propertyName);
                }
            }

		/// <summary>
		/// Passes a change of i_name on to the simple dependents of the instance's type: dependent
		/// properties are raised, dependent methods run and dependent commands are refreshed.
		/// </summary>
		public static void RaisePropertyChanged<T>(T instance, string i_name) where T : class, ISupportDependsUpon
			{
			var type = instance.GetType();
			IDictionary<string, List<string>> properties;

			if (_propertyMap.TryGetValue(type, out properties) && properties.ContainsKey(i_name))
				{
				properties[i_name].Each(instance.RaisePropertyChanged);
				}

			ExecuteDependentMethods(instance, i_name);
			FireChangesOnDependentCommands(type, i_name, instance.RaiseCanExecuteChangedEvent);
			}

		private static void ExecuteDependentMethods<T>(T instance, string name)
			{
			var type = instance.GetType();

			if (_methodMap != null && _methodMap.ContainsKey(type) && _methodMap[type].ContainsKey(name))
				{
				// Dependents are invoked with no arguments, and names that no longer resolve are
				// skipped.
				_methodMap[type][name].Each(method => ExecuteMethod(instance, method));
				}
			}

		private static void FireChangesOnDependentCommands(Type type, string i_name, Action<string> raiseCanExeChanged)
			{
			if (_commandMap != null && _commandMap.ContainsKey(type))
				{
				if (_commandMap[type].ContainsKey(i_name))
					{
					// Names are passed on with the CanExecute_ prefix still attached.
					_commandMap[type][i_name].Each(raiseCanExeChanged);
					}
				}
			}

		private static void ExecuteMethod<T>(T instance, string i_name)
			{
			var method = instance.GetType().GetMethod(i_name);
			if (method == null)
                {
                return;
				}
			method.Invoke(instance, null);
			}
        }
    }
