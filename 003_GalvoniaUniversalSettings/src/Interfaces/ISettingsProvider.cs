using System;

namespace Galvonia.UniversalSettings.Interfaces
{
    /// <summary>
    /// Interface for classes that saves the data for indivisual application.
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// Only the XML provider reads this property; the SQL providers use the SqlRepository given
        /// to their constructor.
        /// </summary>
        ISettingsRepository Repository { get; set; }

        /// <summary>
        /// Load the store with previously saved data.
        /// </summary>
        void Load();

        /// <summary>
        ///  Save the store.
        /// </summary>
        void Save();

        /// <summary>
        /// Get the value of element from Store.
        /// </summary>
        /// <param name="i_ElementName">Element Name.</param>
        T Get<T>(string i_ElementName, T i_Default = default(T));

        /// <summary>
        /// Set the value of element to Store.
        /// </summary>
        /// <typeparam name="T">Data Type.</typeparam>
        /// <param name="i_ElementName">Element Name.</param>
        /// <param name="i_Value">Element Value.</param>
        void Set<T>(string i_ElementName, T i_Value);
    }
}
