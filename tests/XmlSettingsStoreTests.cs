/*
 * Tests the XML settings provider and the local repository that decides where its file lives.
 * NewProvider points a repository at a file under a temporary folder, installs it in the static
 * Settings facade and loads it, so calling it a second time reloads the file just saved; Dispose
 * deletes the folder. The round-trip test stores strings, numbers, booleans, dates, enums, values
 * named by property lambdas and a custom type with its own converter. The path test checks how
 * user, machine, rooted and assembly-based repositories form the file name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Galvonia.UniversalSettings;
using Galvonia.UniversalSettings.Helpers;
using Galvonia.UniversalSettings.Interfaces;
using Xunit;

namespace Tests
{
    public class XmlSettingsStoreTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Public so that Settings.Set(() =&gt; Width) can read it through the lambda and store it
        /// under the name Width.
        /// </summary>
        public int Width { get; set; }

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        private XmlSettingsProvider NewProvider()
        {
            var provider = new XmlSettingsProvider { Repository = new LocalRepository("Acme", "Tool", Path.Combine(_folder, "Acme", "Tool", "Settings.xml")) };
            Settings.Intialize(provider);
            Settings.Load();
            return provider;
        }

        [Fact]
        public void RoundTripsValuesThroughTheFile()
        {
            var when = new DateTime(2026, 1, 2, 3, 4, 5);
            NewProvider();
            Settings.Set("Name", "galvonia");
            Settings.Set("Count", 42);
            Settings.Set("Enabled", true);
            Settings.Set("When", when);
            Settings.Set("Scope", Scope.Machine);
            Width = 640;
            // Without a value the property's current value 640 is stored; with one, 7 is stored
            // under the name Height whatever the property holds.
            Settings.Set(() => Width);
            Settings.Set(() => Height, 7);
            Settings.Set("Point", new Point { X = 3, Y = 4 });
            // Save creates the folders and the file, which the assert checks.
            Settings.Save();
            Assert.True(File.Exists(Path.Combine(_folder, "Acme", "Tool", "Settings.xml")));

            NewProvider();
            // The converter is registered before Point is read back, so the stored text 3;4,
            // written through ToString, can be turned into a Point again.
            TConverter.RegisterTypeConverter<Point, PointConverter>();
            // Names are read without regard to case.
            Assert.Equal("galvonia", Settings.Get<string>("NAME"));
            Assert.Equal(42, Settings.Get("count", 0));
            Assert.True(Settings.Get<bool>("Enabled"));
            Assert.Equal(when, Settings.Get<DateTime>("When"));
            Assert.Equal(Scope.Machine, Settings.Get<Scope>("Scope"));
            Assert.Equal(640, Settings.Get(() => Width));
            Assert.Equal(7, Settings.Get(() => Height));
            Assert.Equal(4, Settings.Get<Point>("Point").Y);
            Assert.Equal(99, Settings.Get("Missing", 99));
        }

        public int Height { get; set; }

        [Fact]
        public void InvalidNamesAndExpressionsAreRefused()
        {
            NewProvider();
            // A name that is not a valid name is not stored, so its read returns the fallback; a
            // lambda that is not a plain property access is refused with ArgumentException.
            Settings.Set("1 bad name", "x");
            Assert.Equal("fallback", Settings.Get("1 bad name", "fallback"));
            Assert.Throws<ArgumentException>(() => Settings.Set(() => Width + 1, 2));
        }

        [Fact]
        public void RepositoryBuildsTheSettingsPath()
        {
            // User scope puts the file under local application data, with the first two arguments
            // as folders; machine scope uses common application data, and a rooted file name is
            // used as it is.
            var user = new LocalRepository("Acme", "Tool 1.1", "Settings.xml");
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Acme\Tool 1.1\Settings.xml"), user.FileName);
            var machine = new LocalRepository("Acme", "Tool", "Settings.xml", Scope.Machine);
            Assert.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), machine.FileName);
            var rooted = Path.Combine(_folder, "s.xml");
            Assert.Equal(rooted, new LocalRepository("Acme", "Tool", rooted, Scope.Machine).FileName);

            // Built from an assembly, the folders come from the assembly name, a given product
            // name replaces the second, the extra string follows after a space, and a default
            // repository uses Settings.xml.
            var fromAssembly = new LocalRepository(typeof(XmlSettingsStoreTests).Assembly, "dev", Scope.User);
            Assert.EndsWith(@"Tests\Tests dev\Settings.xml", fromAssembly.FileName);
            Assert.EndsWith(@"Tests\Other dev\Settings.xml", new LocalRepository(typeof(XmlSettingsStoreTests).Assembly, "Other", "dev").FileName);
            Assert.EndsWith(@"Tests\Tests\Settings.xml", new LocalRepository().FileName);

            // An empty product or file name throws a plain Exception, and a bare dynamic assembly
            // leads to NullReferenceException.
            Assert.Throws<Exception>(() => new LocalRepository("Acme", "", "Settings.xml"));
            Assert.Throws<Exception>(() => new LocalRepository("Acme", "Tool", ""));
            var bare = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Bare"), AssemblyBuilderAccess.Run);
            Assert.Throws<NullReferenceException>(() => new LocalRepository(bare, null, Scope.User));
        }

        public class Point
        {
            public int X { get; set; }
            public int Y { get; set; }
            public override string ToString() { return X + ";" + Y; }
        }

        public class PointConverter : TypeConverter
        {
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // Expects text of the form X;Y as written by Point.ToString; other input makes
                // Split or int.Parse throw.
                var parts = ((string)value).Split(';');
                return new Point { X = int.Parse(parts[0]), Y = int.Parse(parts[1]) };
            }
        }
    }
}
