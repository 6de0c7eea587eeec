/*
 * Reads and writes settings directly in a Settings table over one SqlConnection, with rows keyed
 * by setting key and the repository's user token. The constructor creates the connection, Load
 * opens it and Dispose releases it, so Load must run before any Get or Set. Set writes at once, so
 * Save has nothing to do. Values are stored as their ToString text and converted back to the
 * requested type on read.
 */
using System;
using System.Data.SqlClient;
using Galvonia.UniversalSettings.Helpers;
using Galvonia.UniversalSettings.Interfaces;

namespace Galvonia.UniversalSettings
{
    public class SqlSettingsProvider : ISettingsProvider, IDisposable
    {
        private readonly SqlRepository _sqlRepository;

        public ISettingsRepository Repository { get; set; }

        private readonly SqlConnection _db;

        /// <summary>
        /// Default ctor.
        /// </summary>
        public SqlSettingsProvider(SqlRepository i_SqlRepository)
        {
            _sqlRepository = i_SqlRepository;
            _db = new SqlConnection(i_SqlRepository.ConnectionString);
        }

        /// <summary>
        /// Open the database connection.
        /// </summary>
        public void Load()
        {
            _db.Open();
        }

        /// <summary>
        /// Nothing to do; every set operation is written to the database immediately.
        /// </summary>
        public void Save()
        {            
        }

        public void Dispose()
        {
            _db.Dispose();
        }
        /// <summary>
        /// Get the value of element from Store.
        /// </summary>
        /// <param name="i_ElementName">Element Name.</param>
        public T Get<T>(string i_ElementName, T i_Default = default(T))
        {
            // Keys are matched exactly as given: Settings lowercases string keys, but keys taken
            // from a property expression keep their case.
            var cmd = new SqlCommand("SELECT settingValue from Settings WHERE settingKey = @key AND userIdentifier = @id", _db);
            cmd.Parameters.AddWithValue("@key",i_ElementName);
            cmd.Parameters.AddWithValue("@id", _sqlRepository.UserToken);
            var value =  cmd.ExecuteScalar();
            // ExecuteScalar gives null when no row matches, which returns the default; otherwise
            // the stored text goes through T's TypeDescriptor converter, so "42" read as int gives
            // 42.
            return value == null ? i_Default : (T)TConverter.ChangeType(typeof(T), value);
        }

        /// <summary>
        /// Set the value of element to Store.
        /// </summary>
        /// <typeparam name="T">Data Type.</typeparam>
        /// <param name="i_ElementName">Element Name.</param>
        /// <param name="i_Value">Element Value.</param>
        public void Set<T>(string i_ElementName, T i_Value)
        {
            var cmd = new SqlCommand("SELECT count(*) from Settings WHERE settingKey = @key AND userIdentifier = @id", _db);
            cmd.Parameters.AddWithValue("@key", i_ElementName);
            cmd.Parameters.AddWithValue("@id", _sqlRepository.UserToken);
            // Whether a row already exists for this key and user decides between updating it and
            // inserting a new one.
            var existing = (int)cmd.ExecuteScalar();

            SqlCommand createCommand;

            if (existing > 0)
            {
                createCommand = new SqlCommand(
                    @"UPDATE Settings SET settingValue = @value WHERE settingKey = @key AND userIdentifier = @id", _db);
            }
            else
            {
                createCommand = new SqlCommand(
                                "INSERT into Settings (settingKey, settingValue, userIdentifier) VALUES (@key, @value, @id)",
                                _db);
            }
            createCommand.Parameters.AddWithValue("@key", i_ElementName);
            // The stored text is whatever ToString gives, and Get later hands that text to T's
            // converter.
            createCommand.Parameters.AddWithValue("@value", i_Value.ToString());
            createCommand.Parameters.AddWithValue("@Id", _sqlRepository.UserToken);
            createCommand.ExecuteScalar();
        }

    }
}
