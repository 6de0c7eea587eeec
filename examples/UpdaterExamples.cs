/*
 * Spawn writes updater settings with XmlSettings and starts the updater program with that file.
 * Update reads a settings file through SerializableSettings, converts it to core settings, checks
 * for an update and downloads it. Update works only on the first remote update folder, whose local
 * destination it replaces with the given folder.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Galvonia.Updater.Models;
using WebUpdaterExtensions;
using WpfWebUpdaterMVVM.Model;

namespace Examples
{
    public static class UpdaterExamples
    {
        /// <summary>
        /// Part 005: writes the updater's settings with XmlSettings and starts the updater with them.
        /// </summary>
        public static int Spawn(string i_SettingsFile, string i_Updater)
        {
            var settings = new XmlSettings();
            settings.Set("Server", "http://127.0.0.1");
            settings.Set("Username", "user");
            settings.Set("Password", "secret");
            settings.Set("IsShowOnlyIfUpdateAvailable", true);
            settings.Set("CutoffDate", DateTime.UtcNow);
            settings.Set("UpdateFolderName", "app");
            settings.Set("UpdateFolderCurrentVersion", "1.0.0.0");
            settings.Write(i_SettingsFile);
            Console.WriteLine("settings written to " + i_SettingsFile);

            // The full path keeps the file findable whatever working folder the started process
            // has.
            HexagonUpdaterExtensions.Extensions.SpawnUpdater(Path.GetFullPath(i_SettingsFile), i_Updater);
            Console.WriteLine("updater started: " + i_Updater);
            return 0;
        }

        /// <summary>
        /// Part 002: reads such a settings file, checks for an update, prints the latest
        /// DownloadInfo and downloads it into the given folder.
        /// </summary>
        public static int Update(string i_SettingsFile, string i_Destination)
        {
            SerializableSettings serializable;
            using (var stream = File.OpenRead(i_SettingsFile))
                serializable = (SerializableSettings)new XmlSerializer(typeof(SerializableSettings)).Deserialize(stream);
            var core = serializable.ToCoreSettings();
            // Only the first remote folder is used, and an empty list throws here.
            var folder = core.RemoteUpdateFolders[0];
            // The destination is set before the check so that the download goes to the folder
            // given on the command line.
            folder.LocalDestinationPath = Path.GetFullPath(i_Destination);

            var available = WebUpdater.IsUpdateAvailable(core);
            Console.WriteLine("update available: " + available);
            if (!available)
                return 0;

            var info = WebUpdater.GetDownloadInfo(core);
            Console.WriteLine("latest: {0} {1} ({2}, {3} bytes, {4})", info.DisplayName, info.Version, info.RemoteFilename, info.RemoteSize, info.RemoteDate);
            // Wait blocks until the download ends, and a failure in it comes out as an
            // AggregateException.
            WebUpdater.DownloadLatestUpdate(folder).Wait();
            Console.WriteLine("downloaded to " + Path.Combine(folder.LocalDestinationPath, info.LocalFilename));
            return 0;
        }
    }
}
