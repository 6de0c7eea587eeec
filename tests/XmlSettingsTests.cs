/*
 * Exercises XmlSettings end to end: values stored with Set are read back as typed properties of
 * SerializableSettings, then written to a temporary file whose raw text is checked for
 * culture-independent formatting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Galvonia.Updater.Models;
using WpfWebUpdaterMVVM.Model;
using Xunit;

namespace Tests
{
    public class XmlSettingsTests
    {
        [Fact]
        public void BuildsASerializableSettingsDocumentThatReadsBackAndWrites()
        {
            // Marked UTC so the round trip must keep the kind as well as the ticks.
            var cutoff = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            var settings = new XmlSettings();
            settings.Set("Server", "http://127.0.0.1");
            settings.Set("IsTopMost", true);
            settings.Set("CutoffDate", cutoff);
            settings.Set("UpdateFolderCurrentVersion", "1.2.3.4");

            var read = settings.DeserializeToObject<SerializableSettings>();
            Assert.Equal("http://127.0.0.1", read.Server);
            Assert.True(read.IsTopMost);
            Assert.Equal(cutoff, read.CutoffDate);
            Assert.Equal(DateTimeKind.Utc, read.CutoffDate.Kind);

            // Numbers keep the invariant form whatever the machine's culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 1.5 would print as "1,5", so the later check fails if Set formats with
            // the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { settings.Set("Ratio", 1.5); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // A Guid name keeps parallel or repeated runs from sharing a file.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            settings.Write(file);
            // Expects lowercase "true", not the "True" that bool.ToString gives.
            Assert.Contains("<IsTopMost>true</IsTopMost>", File.ReadAllText(file));
            Assert.Contains("<Ratio>1.5</Ratio>", File.ReadAllText(file));
            File.Delete(file);
        }
    }
}
