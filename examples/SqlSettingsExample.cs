using System;
using System.Data.SqlClient;
using System.IO;
using Galvonia.UniversalSettings;

namespace Examples
{
    /// <summary>
    /// Stores and reads settings through Settings with the SQL provider, against the server at
    /// 127.0.0.1 on the given port (the SQL Server stand-in), creating the table when missing.
    /// </summary>
    public static class SqlSettingsExample
    {
        public static int Run(string i_Port)
        {
            var connectionString = "Data Source=127.0.0.1," + i_Port + ";Initial Catalog=master;User ID=sa;Password=pw;Encrypt=false";
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                try
                {
                    new SqlCommand(File.ReadAllText(Path.Combine("003_GalvoniaUniversalSettings", "Settings.sql")), connection).ExecuteNonQuery();
                    Console.WriteLine("created table Settings");
                }
                catch (SqlException e)
                {
                    Console.WriteLine("table kept: " + e.Message.Split('\n')[0]);
                }
            }

            // The provider is disposed when the block ends, after the values are read back, so
            // Settings is not used after that.
            using (var provider = new SqlSettingsProvider(new SqlRepository { ConnectionString = connectionString, UserToken = Environment.UserName }))
            {
                Settings.Intialize(provider);
                Settings.Load();
                var runs = Settings.Get("Runs", 0);
                Console.WriteLine("stored: Runs={0} Theme={1}", runs, Settings.Get("Theme", "(none)"));
                Settings.Set("Runs", runs + 1);
                Settings.Set("Theme", "dark");
                Console.WriteLine("read back: Runs={0} Theme={1}", Settings.Get("Runs", 0), Settings.Get<string>("Theme"));
            }
            return 0;
        }
    }
}
