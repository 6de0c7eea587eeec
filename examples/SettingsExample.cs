/*
 * The settings file is named from the three parts given to LocalRepository and is read by Load
 * before any value is used. Each run prints the stored values and then saves Runs one higher than
 * the value it read, along with the time and user.
 */
using System;
using Galvonia.UniversalSettings;

namespace Examples
{
    /// <summary>
    /// Stores a few settings in an XML file through Settings; a second run reads them back.
    /// </summary>
    public static class SettingsExample
    {
        public static int Run()
        {
            var repository = new LocalRepository("Galvonia", "Examples", "Settings.xml");
            Settings.Intialize(new XmlSettingsProvider { Repository = repository });
            Settings.Load();
            Console.WriteLine("settings file: " + repository.FileName);

            var runs = Settings.Get("Runs", 0);
            Console.WriteLine("stored: Runs={0} LastRun={1} User={2}", runs, Settings.Get("LastRun", DateTime.MinValue), Settings.Get("User", "(none)"));

            Settings.Set("Runs", runs + 1);
            Settings.Set("LastRun", DateTime.Now);
            Settings.Set("User", Environment.UserName);
            Settings.Save();
            Console.WriteLine("saved:  Runs={0}", runs + 1);
            return 0;
        }
    }
}
