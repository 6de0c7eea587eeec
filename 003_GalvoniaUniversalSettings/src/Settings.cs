using System;
using System.Linq.Expressions;
using Galvonia.UniversalSettings.Interfaces;

namespace Galvonia.UniversalSettings
{
    /// <summary>
    /// Holds an ISettingsProviderImplementation and gets values from it.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Get the active settings provider.
        /// </summary>
        /// <returns>Underlying provider. e.g. Xml, Sql etc.</returns>
        public static ISettingsProvider Provider
        {
            // Null until Intialize is called; every member below throws NullReferenceException
            // before then.
            get; private set;
        }

        /// <summary>
        /// Sets the active settings provider.
        /// </summary>
        /// <param name="i_SettingsProviderImplementation">Underlying provider. e.g. Xml, Sql etc.</param>
        public static void Intialize(ISettingsProvider i_SettingsProviderImplementation)
        {
            Provider = i_SettingsProviderImplementation;
        }

        /// <summary>
        /// Load Stettings.
        /// </summary>
        public static void Load()
        {
            Provider.Load();
        }

        /// <summary>
        /// Saves All Settings.
        /// </summary>
        public static void Save()
        {
            Provider.Save();
        }

        /// <summary>
        /// Gets a setting from configured save location.
        /// </summary>
        /// <typeparam name="T">Type of setting.</typeparam>
        /// <param name="i_ElementName">Element name.</param>
        public static T Get<T>(string i_ElementName, T i_Default = default(T))
        {
            // Names are lowercased here, so "Width" and "width" are the same setting.
            return Provider.Get<T>(i_ElementName.ToLowerInvariant(), i_Default);
        }

        /// <summary>
        /// Gets a setting from configured save location using a Linq style passed in. Very good to work with Code Refactoring.
        /// </summary>
        /// <typeparam name="T">Type of setting.</typeparam>
        /// <param name="i_Expression">Actual Expression.</param>
        /// <param name="i_DefaultValue">Default Value.</param>
        public static T Get<T>(Expression<Func<T>> i_Expression = null, T i_DefaultValue = default(T))
        {
            // Expression names are passed without lowercasing, so they can differ from the string
            // overload for the same name; the XML provider lowercases again.
            return Provider.Get<T>(PropertyName(i_Expression), i_DefaultValue);
        }

        /// <summary>
        /// Sets a setting to configured save location.
        /// </summary>
        /// <typeparam name="T">Type of setting.</typeparam>
        /// <param name="i_ElementName">Element Name.</param>
        /// <param name="i_Value">Element Value.</param>
        public static void Set<T>(string i_ElementName, T i_Value)
        {
            // A null name throws here before the provider is reached.
            Provider.Set(i_ElementName.ToLowerInvariant(), i_Value);
        }

        /// <summary>
        /// Sets a setting to configured save location using a Linq style passed in. Very good to work with Code Refactoring.
        /// </summary>
        /// <typeparam name="T">Type of setting.</typeparam>
        /// <param name="i_Expression">Actual Expression.</param>
        /// <param name="i_Value">Element Value.</param>
        public static void Set<T>(Expression<Func<T>> i_Expression, T i_Value)
        {
            Provider.Set(PropertyName(i_Expression), i_Value);
        }

        /// <summary>
        /// Sets a setting to configured save location using a Linq style passed in. Very good to work with Code Refactoring.
        /// </summary>
        /// <typeparam name="T">Type of setting.</typeparam>
        /// <param name="i_Expression">Actual Expression.</param>
        public static void Set<T>(Expression<Func<T>> i_Expression)
        {
            // The expression is both the key and the value source, so the property's current value
            // is stored under its own name.
            Provider.Set(PropertyName(i_Expression), PropertyValue(i_Expression));
        }

        #region Private Methods

        /// <summary>
        /// Extract a property name if it is a LINQ expression.
        /// </summary>
        /// <typeparam name="T">Type of expression.</typeparam>
        /// <param name="i_Expression">Linq expression.</param>
        private static string PropertyName<T>(Expression<Func<T>> i_Expression)
        {
            // A null expression yields a null key, which the providers then receive as the element
            // name.
            if (i_Expression == null)
                return null;

            // Only member access is accepted, for example ()=>MyProperty; a method call or
            // constant throws.
            var expression = i_Expression.Body as MemberExpression;
            if (expression == null)
                throw new ArgumentException("Expression must be a property expression. I.e ()=>MyProperty");
            return expression.Member.Name;
        }

        /// <summary>
        /// Extract a property value if it is a LINQ expression.
        /// </summary>
        /// <typeparam name="T">Type of expression.</typeparam>
        /// <param name="i_Expression">Linq expression.</param>
        private static T PropertyValue<T>(Expression<Func<T>> i_Expression)
        {
            if (i_Expression == null)
                return default(T);

            // Compiles the expression on every call to read the current value.
            return i_Expression.Compile().Invoke();
        }
        #endregion
    }
}
