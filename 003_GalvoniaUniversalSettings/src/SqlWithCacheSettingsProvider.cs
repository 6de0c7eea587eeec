using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Galvonia.UniversalSettings.Helpers;
using Galvonia.UniversalSettings.Interfaces;

namespace Galvonia.UniversalSettings
{
    /// <summary>
    /// Keeps all settings of one user in memory; Get and Set never touch the database, only Load
    /// and Save do.
    /// </summary>
    public class SqlWithCacheSettingsProvider : ISettingsProvider
    {
        private readonly SqlRepository _sqlRepository;

        public ISettingsRepository Repository { get; set; }

        private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

        /// <summary>
        /// Default ctor.
        /// </summary>
        public SqlWithCacheSettingsProvider(SqlRepository i_SqlRepository)
        {
            _sqlRepository = i_SqlRepository;
        }

        bool _isDirty;

        /// <summary>
        /// Load the cache from the database.
        /// </summary>
        public void Load()
        {
            // Clearing first makes Load a full refresh; unsaved Set calls are discarded.
            _cache.Clear();

            using (var connection = new SqlConnection(_sqlRepository.ConnectionString))
            {
                connection.Open();

                using (var cmdSettings = new SqlCommand("SELECT * FROM Settings WHERE userIdentifier = @id", connection))
                {
                    // A null token is sent as DBNull, so the query compares against NULL and
                    // returns no rows.
                    cmdSettings.Parameters.AddWithValue("@id", (object)_sqlRepository.UserToken ?? DBNull.Value);
                    using (SqlDataReader rdr = cmdSettings.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Add throws if the table holds two rows with the same key for this
                            // user.
                            _cache.Add(rdr["settingKey"].ToString(), rdr["settingValue"].ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write the cache to the database if it was changed.
        /// </summary>
        public void Save()
        {
            // Nothing is written unless Set was called since the last Save or since construction.
            if (!_isDirty)
                return;

            var t  = new DataTable();
            t.Columns.Add(new DataColumn("settingKey",typeof(string)));
            t.Columns.Add(new DataColumn("settingValue", typeof(string)));
            t.Columns.Add(new DataColumn("userIdentifier", typeof(string)));

            foreach (var item in _cache)
            {
                // Every cached entry becomes a row, not only the changed ones.
                t.Rows.Add(new object[]{item.Key,item.Value,_sqlRepository.UserToken});
            }

            // Bulk copy only inserts rows, so this user's stored rows are removed first and the
            // whole cache takes their place.
            using (var connection = new SqlConnection(_sqlRepository.ConnectionString))
            {
                connection.Open();
                using (var cmdDelete = new SqlCommand("DELETE FROM Settings WHERE userIdentifier = @id", connection))
                {
                    cmdDelete.Parameters.AddWithValue("@id", (object)_sqlRepository.UserToken ?? DBNull.Value);
                    cmdDelete.ExecuteNonQuery();
                }

                using (var sqb = new SqlBulkCopy(connection))
                {
                    sqb.BulkCopyTimeout = 600;
                    sqb.DestinationTableName="Settings";
                    sqb.WriteToServer(t);
                }
            }
            // Cleared only after the write succeeds, so a failed Save leaves the cache marked
            // dirty.
            _isDirty = false;
        }

        /// <summary>
        /// Get the value of element from Store.
        /// </summary>
        /// <param name="i_ElementName">Element Name.</param>
        public T Get<T>(string i_ElementName, T i_Default = default(T))
        {
            var value = _cache.ContainsKey(i_ElementName) ? _cache[i_ElementName] : null;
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
            // Values are stored as their ToString text and converted back on Get; a null value
            // throws here.
            _cache[i_ElementName] = i_Value.ToString();
            _isDirty = true;
        }
    }
}
