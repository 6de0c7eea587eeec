/*
 * Tests the web updater against the in-memory HTTP server shared by the class fixture. For each
 * test the constructor fills it with an update list, per-version info files, a baseline info file
 * and two zip payloads under /app. Settings builds core settings for a given current version and
 * points the single update folder at a fresh temporary directory, which Dispose deletes. The tests
 * cover update detection, download info with remote size, downloads and their path checks, and
 * remote file look-ups. The second class covers settings conversion, the thread of model notices
 * and parsing helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using WebUpdaterExtensions;
using WpfWebUpdaterMVVM.Data;
using WpfWebUpdaterMVVM.Model;
using WpfWebUpdaterMVVM.Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// IClassFixture makes xUnit create one UpdateServer for the whole class and pass it to each
    /// constructor, so every test clears and refills the server's files.
    /// </summary>
    public class WebUpdaterTests : IDisposable, IClassFixture<UpdateServer>
    {
        private readonly UpdateServer _server;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public WebUpdaterTests(UpdateServer i_Server)
        {
            _server = i_Server;
            _server.Files.Clear();
            // Baseline 10 with two updates; each update names an info file info-<version>.xml,
            // which the next lines provide.
            Publish("10", "1.0.20.0", "1.0.30.0");
            _server.Files["/app/info-1.0.20.0.xml"] = Info("1.0.20.0", "app-1.0.20.0.zip");
            _server.Files["/app/info-1.0.30.0.xml"] = Info("1.0.30.0", "app-1.0.30.0.zip");
            _server.Files["/app/baseline.xml"] = Info("1.0.10.0", "app-baseline.zip");
            _server.Files["/app/app-1.0.30.0.zip"] = "latest update";
            _server.Files["/app/app-1.0.20.0.zip"] = "older update";
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds Updates.xml with the baseline attributes and one Update element per version, each
        /// naming its info file.
        /// </summary>
        private void Publish(string i_BaseLine, params string[] i_Versions)
        {
            _server.Files["/app/Updates.xml"] = new XElement("Updates",
                new XAttribute("BaseLineVersion", i_BaseLine), new XAttribute("BaseLineInfoFilename", "baseline.xml"),
                i_Versions.Select(v => new XElement("Update", new XElement("Version", v), new XElement("RemoteDownloadInfoFilename", "info-" + v + ".xml")))).ToString();
        }

        /// <summary>
        /// LocalFilename defaults to the remote file name; passing another lets a test aim the
        /// download elsewhere.
        /// </summary>
        private static string Info(string i_Version, string i_File, string i_LocalFilename = null)
        {
            return new XElement("DownloadInfo", new XElement("DisplayName", "App " + i_Version), new XElement("RemoteLocation", i_File),
                new XElement("LocalFilename", i_LocalFilename ?? i_File), new XElement("RemoteDate", "2026-05-06"), new XElement("RemoteVersion", i_Version)).ToString();
        }

        private CoreSettings Settings(string i_CurrentVersion)
        {
            var settings = new SerializableSettings
            {
                Server = "http://127.0.0.1",
                Username = UpdateServer.Username,
                Password = UpdateServer.Password,
                UpdateFolderName = "app",
                UpdateFolderCurrentVersion = i_CurrentVersion,
                ProcessName = "App",
                Skin = "Dark"
            }.ToCoreSettings();
            // Downloads go into this per-test folder.
            settings.RemoteUpdateFolders[0].LocalDestinationPath = _folder;
            return settings;
        }

        [Fact]
        public void ChecksForUpdatesAgainstTheBaseline()
        {
            Assert.True(WebUpdater.IsUpdateAvailable(Settings("1.0.20.0")));
            Assert.False(WebUpdater.IsUpdateAvailable(Settings("1.0.30.0")));
            Assert.True(WebUpdater.IsUpdateAvailable(Settings("1.0.5.0")));

            _server.Files["/app/Updates.xml"] = "<Updates BaseLineVersion=\"10\"><Update><Version>1.0.30.0</Version></Update></Updates>";
            Assert.False(WebUpdater.IsUpdateAvailable(Settings("1.0.5.0")));
        }

        [Fact]
        public void GetsTheLatestDownloadInfoWithItsSize()
        {
            var info = WebUpdater.GetDownloadInfo(Settings("1.0.30.0"));
            Assert.Null(info);

            info = WebUpdater.GetDownloadInfo(Settings("1.0.20.0"));
            Assert.Equal("App 1.0.30.0", info.DisplayName);
            Assert.Equal("app-1.0.30.0.zip", info.RemoteFilename);
            Assert.Equal(new Version(1, 0, 30, 0), info.Version);
            Assert.Equal(new DateTime(2026, 5, 6), info.DateTime);
            Assert.Equal("latest update".Length, info.RemoteSize);

            Assert.Equal("App 1.0.10.0", WebUpdater.GetDownloadInfo(Settings("1.0.5.0")).DisplayName);
        }

        [Fact]
        public async Task DownloadsIntoTheLocalFolderOnly()
        {
            var settings = Settings("1.0.20.0");
            var updateObject = settings.RemoteUpdateFolders[0];
            updateObject.Settings = settings;
            // DownloadLatestUpdate writes the newest zip under the local folder and returns its
            // info.
            var info = (DownloadInfo)await WebUpdater.DownloadLatestUpdate(updateObject);
            Assert.Equal("latest update", File.ReadAllText(Path.Combine(_folder, "app-1.0.30.0.zip")));
            Assert.Equal("latest update".Length, info.RemoteSize);

            await WebUpdater.DownloadUpdate(updateObject, Info("1.0.20.0", "app-1.0.20.0.zip").ToObject<DownloadInfo>());
            Assert.Equal("older update", File.ReadAllText(Path.Combine(_folder, "app-1.0.20.0.zip")));

            // A LocalFilename that climbs out of the folder is refused with InvalidDataException
            // thrown directly, not inside a task; without an info argument DownloadUpdate returns
            // null.
            var escaping = Info("1.0.20.0", "app-1.0.20.0.zip", @"..\escaped.zip").ToObject<DownloadInfo>();
            Assert.IsType<InvalidDataException>(Record.Exception(new Action(() => WebUpdater.DownloadUpdate(updateObject, escaping))));
            Assert.Null(WebUpdater.DownloadUpdate(updateObject));

            var missing = Info("1.0.40.0", "app-1.0.40.0.zip").ToObject<DownloadInfo>();
            // A version not on the server makes the download task fail.
            await Assert.ThrowsAnyAsync<Exception>(() => WebUpdater.DownloadUpdate(updateObject, missing));
        }

        [Fact]
        public void LooksUpRemoteFiles()
        {
            var settings = Settings("1.0.0.0");
            // Paths are relative to the server root; the timestamp is the server's Last-Modified
            // header, compared in UTC, and a missing file gives null and size -1.
            Assert.True(UpdateHttpService.RemoteFileExist(settings, "app/Updates.xml"));
            Assert.False(UpdateHttpService.RemoteFileExist(settings, "app/none.xml"));
            Assert.Equal(new DateTime(2026, 5, 6, 7, 8, 9, DateTimeKind.Utc), new UpdateHttpService().GetFileTimeStamp(settings, "app/Updates.xml").Value.ToUniversalTime());
            Assert.Null(new UpdateHttpService().GetFileTimeStamp(settings, "app/none.xml"));
            Assert.Equal(-1, UpdateHttpService.GetFileSize(settings, "app/none.xml"));
        }
    }

    public class UpdaterSettingsTests
    {
        [Fact]
        public void ConvertsSettingsForTheCoreAndForInsights()
        {
            // ToCoreSettings turns the flat serializable settings into core settings with one
            // update folder carrying the parsed current version.
            var core = new SerializableSettings
            {
                Server = "http://127.0.0.1", UpdateFolderName = "app", UpdateFolderCurrentVersion = "2.1.0.3",
                ProcessName = "App", BuildBitString = "x64", CultureLanguage = "en", Skin = "Dark", CutoffDate = new DateTime(2026, 2, 3)
            }.ToCoreSettings();
            var folder = core.RemoteUpdateFolders.Single();
            Assert.Equal("http://127.0.0.1", core.Server);
            Assert.Equal(new Version(2, 1, 0, 3), folder.CurrentVersion);

            folder.Settings = core;
            // Once Settings is set, the folder name joins the update folder name and the build bit
            // string with a double slash, and the remote list file lies under it.
            Assert.Equal("app//x64", folder.Name);
            Assert.Equal("app//x64/Updates.xml", folder.RemoteFullFilename);

            // The skin is reported as Theme and the cut-off in the short date form.
            var properties = core.ToApplicationInsightsProperties();
            Assert.Equal("App", properties["ProcessName"]);
            Assert.Equal("Dark", properties["Theme"]);
            Assert.Equal("2.1.0.3", properties["CurrentVersion"]);
            Assert.Equal(new DateTime(2026, 2, 3).ToShortDateString(), properties["CutoffDate"]);

            // A second folder, stored without a version, is listed beside the first.
            core.RemoteUpdateFolders.Add(new SerializableSettings { UpdateFolderName = "tools" }.ToCoreSettings().RemoteUpdateFolders.Single());
            // Folders after the first get a number suffix on their keys, and a folder without a
            // version reports 0.0.
            properties = core.ToApplicationInsightsProperties();
            Assert.Equal("2.1.0.3", properties["CurrentVersion"]);
            Assert.Equal("tools", properties["Name2"]);
            Assert.Equal("0.0", properties["CurrentVersion2"]);
        }

        public class Watched : ModelBase
        {
            public string Name { get { return Get<string>(); } set { Set(value); } }
        }

        [Fact]
        public void ModelNotifiesOnTheThreadThatMadeIt()
        {
            Watched model = null;
            // The model is created on the dispatcher thread; a set from the test thread is then
            // expected to raise its notice on that creating thread.
            UiThread.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => model = new Watched()));
            Assert.True(UiThread.WaitFor(() => model != null));
            var threads = new List<int>();
            model.PropertyChanged += (s, e) => { lock (threads) threads.Add(Thread.CurrentThread.ManagedThreadId); };

            model.Name = "ada";
            Assert.Equal("ada", model.Name);
            Assert.True(UiThread.WaitFor(() => threads.Count == 1));
            Assert.Equal(UiThread.Dispatcher.Thread.ManagedThreadId, threads[0]);
        }

        [Fact]
        public void HelpersParsePathsArgumentsAndXml()
        {
            // FileStripArguments cuts arguments off an unquoted path even when it contains spaces,
            // and keeps the quotes of a quoted one.
            Assert.Equal(@"C:\Tools\app.exe", MPath.FileStripArguments(@"C:\Tools\app.exe -silent"));
            Assert.Equal(@"C:\Program Files\app.exe", MPath.FileStripArguments(@"C:\Program Files\app.exe /s"));
            Assert.Equal(@"""C:\Program Files\app.exe""", MPath.FileStripArguments(@"""C:\Program Files\app.exe"" /s"));
            // SplitArguments honours quotes and skips repeated spaces.
            Assert.Equal(new[] { "run", "two words", "x" }, MPath.SplitArguments(@"run ""two words""  x"));
            // PathCombine joins with backslashes by default; with true it uses forward slashes,
            // turns backslashes into them and collapses the slashes where the parts meet.
            Assert.Equal(@"a\b\c\d", MPath.PathCombine(@"a\b", "c/d"));
            Assert.Equal("/a/b", MPath.PathCombine("/a/", "/b", true));
            Assert.Equal("/a/b/c", MPath.PathCombine(@"\a\", @"\b\c", true));

            // A missing attribute gives -1 from ValueInt and a non-number element gives null; the
            // double and bool helpers fall back to their argument when the value is missing or
            // unparsable, and non-bool text with a null default yields false.
            var element = XElement.Parse("<e n=\"5\" d=\"2.5\" b=\"true\" t=\"--x--\"><i>7</i><f>nope</f></e>");
            Assert.Equal(5, element.Attribute("n").ValueInt());
            Assert.Equal(-1, element.Attribute("missing").ValueInt());
            Assert.Equal(7, element.Element("i").ValueInt());
            Assert.Null(element.Element("f").ValueInt());
            Assert.Equal(2.5, element.Attribute("d").ValueDoublelOrDefault(1));
            Assert.Equal(1.5, element.Attribute("n2").ValueDoublelOrDefault(1.5));
            Assert.True(element.Attribute("b").ValueBoolOrDefault(false));
            Assert.True(element.Attribute("t").ValueBoolOrDefault(true));
            Assert.False(element.Element("f").ValueBoolOrDefault(null));
            // TrimmedValueOrDefault trims the given characters from both ends; ValueOrDefault on a
            // missing element gives an empty string, and ToObject on whitespace gives null.
            Assert.Equal("x", element.Attribute("t").TrimmedValueOrDefault(new[] { '-' }));
            Assert.Equal("", element.Element("none").ValueOrDefault());
            Assert.Equal("alt", "".IfNullOrEmpty("alt"));
            Assert.Null(" ".ToObject<DownloadInfo>());
            Assert.Equal(new Version(1, 2, 3, 4), "1.2.3.4".ToVersion());
        }
    }
}
