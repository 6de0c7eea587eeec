/*
 * Carries the connection string and user token that the SQL providers use to reach the settings
 * table and pick one user's rows.
 */
using Galvonia.UniversalSettings.Interfaces;

namespace Galvonia.UniversalSettings
{
    public class SqlRepository : ISettingsRepository
    {
        public Scope Scope { get; set; }
        public string FileName { get; set; }
        public string ConnectionString { get; set; }
        public string UserToken { get; set; }

        public SqlRepository()
        {
        }
    }
}
