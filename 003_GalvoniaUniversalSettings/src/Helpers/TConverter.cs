using System;
using System.ComponentModel;

namespace Galvonia.UniversalSettings.Helpers
{
    /// <summary>
    /// Converts between types through the TypeDescriptor converter registered for the target type.
    /// </summary>
    public static class TConverter
    {
        /// <summary>
        /// Convert from one type to another
        /// </summary>
        /// <typeparam name="T">Type to convert to.</typeparam>
        /// <param name="i_Value">Value to be converted.</param>
        /// <returns>Converted value</returns>
        public static T ChangeType<T>(object i_Value)
        {
            return (T)ChangeType(typeof(T), i_Value);
        }

        /// <summary>
        /// Convert from one type to another
        /// </summary>
        /// <param name="t">Type to convert to.</param>
        /// <param name="i_Value">Value to be converted.</param>
        /// <returns>Converted value</returns>
        public static object ChangeType(Type t, object i_Value)
        {
            // ConvertFrom throws NotSupportedException when the converter cannot handle the source
            // value.
            return TypeDescriptor.GetConverter(t).ConvertFrom(i_Value);
        }

        /// <summary>
        /// Register new type converter
        /// </summary>
        /// <typeparam name="T">Type.</typeparam>
        /// <typeparam name="TC">TypeConverter of the type.</typeparam>
        public static void RegisterTypeConverter<T, TC>()
            where TC : TypeConverter
        {
            // Lets types without a built-in converter be read back from the text the providers
            // store.
            TypeDescriptor.AddAttributes(typeof(T), new TypeConverterAttribute(typeof(TC)));
        }

    }
}
