/*
 * Starts the updater executable copied next to the tests and checks a record file it writes in the
 * test folder. The record holds the settings file path the updater was given and that file's
 * content. The constructor deletes the record so each test waits for a new one, and Dispose kills
 * any updater process still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Updater = HexagonUpdaterExtensions.Extensions;
using WpfWebUpdaterMVVM.Model;
using Xunit;

namespace Tests
{
    public class SpawnUpdaterTests : IDisposable
    {
        /// <summary>
        /// The executable has no extension on Unix.
        /// </summary>
        private readonly string _updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.OSVersion.Platform == PlatformID.Unix ? "HexagonUpdater" : "HexagonUpdater.exe");
        private readonly string _record = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HexagonUpdater.record");

        public SpawnUpdaterTests()
        {
            File.Delete(_record);
        }

        public void Dispose()
        {
            foreach (var process in Process.GetProcessesByName("HexagonUpdater"))
                process.Kill();
        }

        private string WaitForRecord()
        {
            // Polls up to 100 times at 100 ms, about 10 seconds, then waits once more so the
            // writer can finish before the file is read.
            for (var i = 0; i < 100 && !File.Exists(_record); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            return File.ReadAllText(_record);
        }

        [Fact]
        public void WritesTheSettingsAndStartsTheUpdaterWithThem()
        {
            var settingsFile = Updater.GenerateSettingsFilename();
            Assert.True(Directory.Exists(Path.GetDirectoryName(settingsFile)));

            Updater.SpawnUpdater(new SerializableSettings { Server = "http://127.0.0.1", UpdateFolderName = "app" }, _updater);

            // The record holds the settings path on its first line and the settings XML after it;
            // splitting at most once keeps the XML whole.
            var record = WaitForRecord().Split(new[] { Environment.NewLine }, 2, StringSplitOptions.None);
            Assert.Equal(settingsFile, record[0]);
            Assert.Contains("<UpdateFolderName>app</UpdateFolderName>", record[1]);
        }

        [Fact]
        public void EndsARunningUpdaterAndRefusesAMissingOne()
        {
            // A missing executable is refused with FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Updater.SpawnUpdater("settings.xml", _updater + ".missing"));

            var settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(settingsFile, "<SerializableSettings />");
            var running = Process.Start(_updater, "\"" + settingsFile + "\"");
            WaitForRecord();
            File.Delete(_record);
            Assert.Contains(Process.GetProcessesByName("HexagonUpdater"), p => p.Id == running.Id);

            // Spawning while an updater runs is expected to end that process before starting the
            // new one, which writes a fresh record beginning with the same settings path.
            Updater.SpawnUpdater(settingsFile, _updater);
            Assert.True(running.HasExited);
            Assert.StartsWith(settingsFile, WaitForRecord());
            File.Delete(settingsFile);
        }
    }
}
