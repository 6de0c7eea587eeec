/*
 * Runs the SQL-backed settings providers against a local TDS server whose data lives in a
 * temporary file made for each test instance. The constructor creates the schema from Settings.sql
 * over the shared connection string, and each test builds repositories for named user tokens on
 * it. Dispose stops the server and deletes the file. One test drives the direct provider, partly
 * through the static Settings facade; the other drives the cached provider, which keeps values
 * until Save.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Galvonia.UniversalSettings;
using Xunit;

namespace Tests
{
    public class SqlSettingsTests : IDisposable
    {
        private readonly string _database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly TdsServer.Server _server;
        private readonly string _connectionString;

        public SqlSettingsTests()
        {
            // The connection string below uses whatever port the server reports through Port, so
            // the first argument does not fix it.
            _server = new TdsServer.Server(0, _database);
            // Pooling is off, so each connection is closed at Dispose instead of being kept for
            // reuse.
            _connectionString = "Data Source=127.0.0.1," + _server.Port + ";Initial Catalog=master;User ID=sa;Password=pw;Encrypt=false;Pooling=false";
            using (var connection = new SqlConnection(_connectionString))
            using (var create = new SqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings.sql")), connection))
            {
                connection.Open();
                create.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            _server.Dispose();
            File.Delete(_database);
        }

        private SqlRepository Repository(string i_User)
        {
            return new SqlRepository { ConnectionString = _connectionString, UserToken = i_User };
        }

        [Fact]
        public void DirectStoreKeepsEachUsersSettings()
        {
            using (var ada = new SqlSettingsProvider(Repository("ada")))
            using (var bob = new SqlSettingsProvider(Repository("bob")))
            {
                // Get before Load is expected to throw InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => ada.Get("width", 0));
                Settings.Intialize(ada);
                Settings.Load();
                bob.Load();
                // Names match without regard to case, as Width and width show, and a later Set
                // replaces the earlier value; each user token keeps its own rows, so the second
                // user reads 1024 and no theme.
                Settings.Set("Width", 640);
                Settings.Set("Width", 800);
                bob.Set("width", 1024);
                Settings.Set("Theme", "dark");

                Assert.Equal(800, Settings.Get("Width", 0));
                Assert.Equal("dark", Settings.Get<string>("theme"));
                Assert.Equal(1024, bob.Get("width", 0));
                // A missing name returns the given default.
                Assert.Equal(5, Settings.Get("Missing", 5));
                Assert.Null(bob.Get<string>("theme"));
            }
        }

        [Fact]
        public void CachedStoreWritesByBulkCopy()
        {
            var cached = new SqlWithCacheSettingsProvider(Repository("cara"));
            cached.Load();
            cached.Set("volume", 7);
            cached.Set("muted", true);
            Assert.Equal(7, cached.Get("volume", 0));
            // Save writes the cache to the database, so a fresh provider for the same user reads
            // both values back after Load.
            cached.Save();

            var fresh = new SqlWithCacheSettingsProvider(Repository("cara"));
            fresh.Load();
            Assert.Equal(7, fresh.Get("volume", 0));
            Assert.True(fresh.Get("muted", false));
            fresh.Save();
            var again = new SqlWithCacheSettingsProvider(Repository("cara"));
            again.Load();
            // The stored number also reads as the string 7 when a string is asked for.
            Assert.Equal("7", again.Get<string>("volume"));

            // A loaded cache that is changed and saved replaces the user's rows, not adds to them.
            again.Set("volume", 9);
            again.Save();
            // Reloading an existing provider picks up what another instance saved, with the
            // unchanged value kept.
            fresh.Load();
            Assert.Equal(9, fresh.Get("volume", 0));
            Assert.True(fresh.Get("muted", false));
            var other = new SqlWithCacheSettingsProvider(Repository("dan"));
            other.Load();
            // Another user token sees none of these rows and gets the default.
            Assert.Equal(-1, other.Get("volume", -1));
        }
    }
}
