/*
 * Tests the device collection's save/load round trip and its TCP, serial and sound output paths
 * against real local endpoints: a loopback listener, a socat-linked pseudo-terminal pair and a
 * temporary WAV file found through a registry value. Each test fills the shared collection, calls
 * OutputToDevice with a tag and checks what arrives at the other end. Every test gets its own temp
 * folder, and Dispose then disposes each device before deleting that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GenericDeviceLibrary;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a folder with a unique
        /// name.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly GenericDeviceCollection _devices = new GenericDeviceCollection();

        public DeviceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Devices are disposed first so that open sockets, ports and files are closed before
            // the folder is deleted.
            _devices.DeviceList.ForEach(d => d.Dispose());
            Directory.Delete(_folder, true);
        }

        private static GenericDeviceTCP Tcp(int i_Port, params string[] i_Tags)
        {
            var device = new GenericDeviceTCP("127.0.0.1", i_Port) { Name = "tcp" };
            // The output payload is the tag prefixed with "out:", so a reader can tell which tag
            // was sent, e.g. tag "GO" sends "out:GO".
            device.Outputs.AddRange(i_Tags.Select(t => new GenericOutput(t, t, "out:" + t)));
            return device;
        }

        /// <summary>
        /// Returns one line read from the stream, or null if no full line arrives within 10
        /// seconds; on a timeout the background read is left running.
        /// </summary>
        private static string ReadLine(Stream i_Stream)
        {
            var read = Task.Run(() =>
            {
                var line = new StringBuilder();
                // Reads byte by byte until '\n' or end of stream (-1), then strips a trailing '\r'
                // so CRLF and LF lines compare the same.
                for (var b = i_Stream.ReadByte(); b >= 0 && b != '\n'; b = i_Stream.ReadByte())
                    line.Append((char)b);
                return line.ToString().TrimEnd('\r');
            });
            return read.Wait(TimeSpan.FromSeconds(10)) ? read.Result : null;
        }

        [Fact]
        public void SavesAndLoadsTheDeviceList()
        {
            var serial = new GenericDeviceRS232("/dev/ttyS9", 19200, Parity.Even, 7, StopBits.Two, Handshake.XOnXOff) { Name = "serial" };
            serial.Outputs.Add(new GenericOutput("red", "RED", "R1", true));
            var sound = new GenericDeviceSound { Name = "sound", Active = false };
            sound.SetSoundDevice(new Guid("11111111-2222-3333-4444-555555555555"));
            _devices.DeviceList.AddRange(new GenericDevice[] { Tcp(4001, "GO"), serial, sound });
            var file = Path.Combine(_folder, "devices.xml");
            Assert.True(_devices.Save(file));

            var loaded = new GenericDeviceCollection();
            Assert.Equal(3, loaded.Load(file));
            var tcp = Assert.IsType<GenericDeviceTCP>(loaded.DeviceList[0]);
            Assert.Equal(4001, tcp.Port);
            Assert.Equal("out:GO", tcp.Outputs.Single().Output);
            var rs232 = Assert.IsType<GenericDeviceRS232>(loaded.DeviceList[1]);
            // All seven serial settings are compared as one array so a failure shows every value;
            // LightType is never set here, so "Auto" is the expected value after a load.
            Assert.Equal(new object[] { "/dev/ttyS9", 19200, Parity.Even, 7, StopBits.Two, Handshake.XOnXOff, "Auto" },
                new object[] { rs232.SerialPortName, rs232.SerialBaud, rs232.SerialParity, rs232.SerialDataBits, rs232.SerialStopBit, rs232.SerialHandshake, rs232.LightType });
            Assert.True(rs232.Outputs.Single().Continuous);
            var loadedSound = Assert.IsType<GenericDeviceSound>(loaded.DeviceList[2]);
            Assert.False(loadedSound.Active);
            Assert.Equal(sound.SelectedSoundDevice, loadedSound.SelectedSoundDevice);
            Assert.Equal(GenericDeviceType.SOUND, loadedSound.DeviceType);

            // A truncated XML file, a missing file and an empty path each load 0 devices, and Save
            // to an empty path fails; the failed loads leave the three devices from the earlier
            // load in place.
            File.WriteAllText(Path.Combine(_folder, "broken.xml"), "<ArrayOfGenericDevice><");
            Assert.Equal(0, loaded.Load(Path.Combine(_folder, "broken.xml")));
            Assert.Equal(0, loaded.Load(Path.Combine(_folder, "missing.xml")));
            Assert.Equal(0, loaded.Load(""));
            Assert.False(loaded.Save(""));
            Assert.Equal(3, loaded.DeviceCount);
        }

        [Fact]
        public void SendsATagOverTcpOnOneConnection()
        {
            // Port 0 lets the OS pick a free port, which is then read back from the bound
            // endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var inactive = Tcp(port, "IDLE");
            inactive.Active = false;
            _devices.DeviceList.AddRange(new GenericDevice[] { inactive, Tcp(port, "GO", "STOP"), Tcp(port, "GO") });

            // "NONE" matches no output, so it returns false; the test expects true for "IDLE" even
            // though the only device with that tag is inactive.
            Assert.False(_devices.OutputToDevice("NONE"));
            Assert.True(_devices.OutputToDevice("IDLE"));
            Assert.True(_devices.OutputToDevice("GO"));
            var client = listener.AcceptTcpClient();
            var stream = client.GetStream();
            Assert.Equal("out:GO", ReadLine(stream));
            Assert.True(_devices.OutputToDevice("STOP"));
            Assert.Equal("out:STOP", ReadLine(stream));

            // After 1.5 seconds with no pending connection, the test expects both lines to have
            // travelled over the single accepted connection.
            Thread.Sleep(1500);
            Assert.False(listener.Pending());

            // Once the connection is dropped, a later output opens a new one.
            client.Close();
            string line = null;
            // Sends up to five outputs, each followed by a poll of up to 3 seconds (Poll takes
            // microseconds) for a new connection, and reads the first line from the connection
            // accepted.
            for (var i = 0; i < 5 && line == null; i++)
            {
                Assert.True(_devices.OutputToDevice("STOP"));
                if (listener.Server.Poll(3000000, SelectMode.SelectRead))
                    line = ReadLine(listener.AcceptTcpClient().GetStream());
            }
            Assert.Equal("out:STOP", line);
            listener.Stop();
        }

        [Fact]
        public void SendsATagOverASerialLine()
        {
            var a = Path.Combine(_folder, "ttyA");
            var b = Path.Combine(_folder, "ttyB");
            // socat links two raw pseudo-terminals, so bytes the device writes to path a can be
            // read from path b.
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + a + " pty,raw,echo=0,link=" + b) { UseShellExecute = false });
            try
            {
                // Waits up to 50 × 100 ms = 5 seconds for socat to create both links.
                for (var i = 0; i < 50 && !(File.Exists(a) && File.Exists(b)); i++)
                    Thread.Sleep(100);
                using (var other = new FileStream(b, FileMode.Open, FileAccess.Read))
                {
                    var serial = new GenericDeviceRS232(a, 19200, Parity.Even, 7, StopBits.Two, Handshake.None);
                    serial.Outputs.Add(new GenericOutput("green", "GREEN", "G1"));
                    _devices.DeviceList.Add(serial);

                    Assert.True(_devices.OutputToDevice("GREEN"));
                    Assert.Equal("G1", ReadLine(other));
                    var stty = Process.Start(new ProcessStartInfo("stty", "-F " + a + " -a") { UseShellExecute = false, RedirectStandardOutput = true });
                    var settings = stty.StandardOutput.ReadToEnd();
                    Assert.Contains("speed 19200 baud", settings);
                    // Splitting on spaces, newlines and semicolons makes "cstopb" match only as a
                    // whole token, so a disabled "-cstopb" does not count.
                    var flags = settings.Split(new[] { ' ', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    // A pseudo-terminal always keeps 8 data bits without parity, so speed and stop bits are what it shows.
                    Assert.Contains("cstopb", flags);
                }
            }
            finally
            {
                socat.Kill();
            }
        }

        [Fact]
        public void PlaysASoundFromTheInstallDataPath()
        {
            var version = typeof(GenericDevice).Assembly.GetName().Version;
            // The key path depends on the library assembly's major and minor version, e.g. version
            // 2.5 gives a key ending in "\2.5".
            var keyPath = string.Format(@"SOFTWARE\Wow6432Node\WAI\NotificationService\{0}.{1}", version.Major, version.Minor);
            Directory.CreateDirectory(Path.Combine(_folder, "Sound"));
            WriteSilence(Path.Combine(_folder, "Sound", "ding.wav"), 2);
            using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
                key.SetValue("InstallDataPath", _folder);
            try
            {
                var sound = new GenericDeviceSound();
                // Both outputs point to a folder that does not exist, and only ding.wav exists
                // under the registered path's Sound folder, so playing it depends on lookup by
                // file name there.
                sound.Outputs.Add(new GenericOutput("ding", "DING", @"C:\elsewhere\ding.wav"));
                sound.Outputs.Add(new GenericOutput("gone", "MISSING", @"C:\elsewhere\nothere.wav"));
                _devices.DeviceList.Add(sound);
                // The private GetOutputStartTime is read by reflection to see when the device will
                // next be free to play.
                var nextStart = typeof(GenericDeviceSound).GetMethod("GetOutputStartTime", BindingFlags.Instance | BindingFlags.NonPublic);

                var queued = DateTime.Now;
                Assert.True(_devices.OutputToDevice("DING"));
                var deadline = DateTime.Now.AddSeconds(10);
                // Polls every 50 ms, for at most 10 seconds, until the next free time passes 2.5
                // seconds after queuing; for the 2-second clip the test then expects 2.9 to 4.5
                // seconds.
                while ((DateTime)nextStart.Invoke(sound, null) < queued.AddSeconds(2.5) && DateTime.Now < deadline)
                    Thread.Sleep(50);
                var free = (DateTime)nextStart.Invoke(sound, null) - queued;
                Assert.InRange(free.TotalSeconds, 2.9, 4.5);

                // A missing file plays nothing; the device goes on with the next tag.
                var firstFree = (DateTime)nextStart.Invoke(sound, null);
                Assert.True(_devices.OutputToDevice("MISSING"));
                Assert.True(_devices.OutputToDevice("DING"));
                deadline = DateTime.Now.AddSeconds(15);
                // Waits up to 15 seconds for the free time to move past its earlier value, which
                // shows that "DING" was played after the missing file.
                while ((DateTime)nextStart.Invoke(sound, null) <= firstFree && DateTime.Now < deadline)
                    Thread.Sleep(50);
                Assert.True((DateTime)nextStart.Invoke(sound, null) > firstFree);
            }
            finally
            {
                // Deletes the whole tree that CreateSubKey added, so no value is left behind for
                // later runs.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\WAI");
            }
        }

        /// <summary>
        /// Writes a mono 16-bit PCM WAV of silence at 8000 samples/s; 2 seconds gives 8000 × 2 × 2
        /// = 32000 data bytes and a RIFF size of 36 + 32000.
        /// </summary>
        private static void WriteSilence(string i_File, int i_Seconds)
        {
            const int rate = 8000;
            using (var writer = new BinaryWriter(File.Create(i_File)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + rate * i_Seconds * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(rate * i_Seconds * 2);
                writer.Write(new byte[rate * i_Seconds * 2]);
            }
        }
    }
}
