/*
 * Starts the external HexagonUpdater program, passing it the path of a settings file. The generic
 * overload XML-serializes a settings object to settings.xml under the local application data
 * folder and passes that path on. The string overload kills running HexagonUpdater processes,
 * throws if the updater executable is missing, and starts a new instance unless one is still
 * running, in which case it brings that window forward.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace HexagonUpdaterExtensions
{
    public static class Extensions
    {
        public static string GenerateSettingsFilename()
        {
            // Joins the folder with Windows backslashes; CreateDirectory also makes any missing
            // parent folders.
            string localApplicationDataPath = string.Format("{0}\\Hexagon\\Updater", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

            if(!Directory.Exists(localApplicationDataPath))
            {
                Directory.CreateDirectory(localApplicationDataPath);
            }

            return Path.Combine(localApplicationDataPath, "settings.xml");
        }

        public static void SpawnUpdater(string i_SettingsFilename, string i_UpdaterFullFilename)
        {
            Process[] runningProcesses = Process.GetProcessesByName("HexagonUpdater");
            if (runningProcesses.Length > 0)
            {
                foreach (Process runningProcess in runningProcesses)
                {
                    runningProcess.Kill();
                    // Waits at most 2000 ms per process; one that outlives the wait is found again
                    // by the second lookup below.
                    runningProcess.WaitForExit(2000);
                }
            }

            if (!File.Exists(i_UpdaterFullFilename))
            {
                throw new FileNotFoundException("Updater missing. Cannot check for updates. ReInstall or contact support", i_UpdaterFullFilename);
            }

            runningProcesses = Process.GetProcessesByName("HexagonUpdater");
            if (runningProcesses.Length == 0)
            {
                Process runningProcess = new Process
                {
                    StartInfo =
                        {
                            FileName = i_UpdaterFullFilename,
                            Arguments = "\"" + i_SettingsFilename + "\""
                        }
                };

                runningProcess.Start();

                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    runningProcess.WaitForExit();
                });
            }
            else
            {
                SetForegroundWindow(runningProcesses[0].MainWindowHandle);
            }
        }

        public static void SpawnUpdater<T>(T i_Settings, string i_UpdaterFullFilename)
        {
            string settingsFile = GenerateSettingsFilename();
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // Overwrites any earlier settings.xml; disposing the writer flushes the file before
            // the updater is started to read it.
            using (StreamWriter streamWriter = new StreamWriter(settingsFile))
            {
                serializer.Serialize(streamWriter, i_Settings);
            }

            SpawnUpdater(settingsFile, i_UpdaterFullFilename);
        }

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr i_HWnd);
    }
}
