/*
 * Queues named text outputs and sends them one at a time to a TCP connection, a serial port or a
 * sound card, and saves or loads sets of these devices as XML. A caller looks up an output by tag
 * name, and OutputToDevice adds it to the device's OutputList under a lock, starting a worker
 * thread if none is running. ProcessQueue then waits until GetOutputStartTime has passed and calls
 * the open, write and close steps each subclass supplies. The worker exits after about five idle
 * seconds and the next output starts a new one. A sound device moves its start time forward by
 * each clip's length, so clips play back to back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Net.Sockets;
using WAIASApplicationLibrary;
using System.Reflection;
using System.Threading;
using NAudio.Wave;


namespace GenericDeviceLibrary
{
    #region GenericDevice abstract class
    /// <summary>
    /// Lists the concrete device types so XmlSerializer can write and read a list typed as
    /// GenericDevice that holds TCP, serial and sound devices; a new subclass needs its own entry
    /// here.
    /// </summary>
    [XmlInclude(typeof(GenericDevice))]
    [XmlInclude(typeof(GenericDeviceTCP))]
    [XmlInclude(typeof(GenericDeviceRS232))]
    [XmlInclude(typeof(GenericDeviceSound))]
    public abstract class GenericDevice : IDisposable, IGenericDevice
    {
        /// <summary>
        /// Seconds the worker keeps polling after the last output before it exits, read directly by
        /// ProcessQueue's loop condition.
        /// </summary>
        private static int MAX_LIFE_OF_THREAD = 5;
        /// <summary>
        /// The worker thread running ProcessQueue, or null when none is running; OutputToDevice and
        /// the exit block of ProcessQueue both set and clear it under the OutputList lock.
        /// </summary>
        private Thread QueueThread = null;
        private TimeSpan LifeOfThread;
        /// <summary>
        /// Poll interval in milliseconds while the queue is empty, and the worker's first sleep.
        /// </summary>
        internal const int MIN_SLEEP_IN_THREAD = 1000;

        /// <summary>
        /// Outputs are the configured tag-to-text entries and are public, so XmlSerializer stores
        /// them with the device; OutputList is the pending queue, which is internal and therefore
        /// left out of the XML.
        /// </summary>
        public List<GenericOutput> Outputs = new List<GenericOutput>();
        internal List<GenericOutput> OutputList = new List<GenericOutput>();

        #region abstract and virtual members
        abstract public GenericDeviceType DeviceType { get; }
        /// <summary>
        /// WriteOutputToDevice calls these in order for each queued output: OpenDevice, then
        /// WriteString, then CloseDevice. It ignores their return values and swallows their
        /// exceptions.
        /// </summary>
        abstract internal bool OpenDevice();
        abstract internal bool WriteString(string outString);
        abstract internal bool CloseDevice();
        #endregion

        #region Public Properties
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// When false, WriteOutputToDevice writes nothing, but the queued item is still removed.
        /// </summary>
        public bool Active { get; set; }
        #endregion 

        #region Public Methods

        /// <summary>
        /// Stops the worker thread; items still in OutputList stay there. Subclasses call this
        /// first and then release their own connection.
        /// </summary>
        virtual public void Dispose()
        {
            if (QueueThread != null)
            {
                QueueThread.Abort();
                QueueThread = null;
            }
        }
        #endregion

        #region Constructors
        public GenericDevice()
        {
            Active = true;
            LifeOfThread = new TimeSpan(0, 0, MAX_LIFE_OF_THREAD);
        }

        #endregion

        #region Internal Methods

        #region Thread handling
        /// <summary>
        /// The base version means "ready now". GenericDeviceSound overrides it so the next output
        /// waits until the current clip has ended.
        /// </summary>
        internal virtual DateTime GetOutputStartTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Thread handling output for a particular instance
        /// </summary>
        internal void ProcessQueue()
        {
            TimeSpan sleep = new TimeSpan(0, 0, 0, 0, MIN_SLEEP_IN_THREAD);
            DateTime lastTouched = DateTime.Now;
            // Runs while items are queued, or until five seconds after lastTouched. For example,
            // if the last output finished at 10:00:00 and nothing more arrives, the loop polls
            // once a second and exits at the first check after 10:00:05.
            while (OutputList.Count > 0 || lastTouched.AddSeconds(MAX_LIFE_OF_THREAD) >= DateTime.Now)
            {
                if (OutputList.Count > 0)
                {
                    // Only the head of the queue is examined, so items are sent strictly in the
                    // order they were added.
                    if (GetOutputStartTime() <= DateTime.Now)
                    {
                        // The write happens outside the lock so other threads can enqueue during a
                        // slow write. The head is removed whether or not the write succeeded, so a
                        // failed output is dropped, not retried.
                        bool bOK = WriteOutputToDevice(OutputList[0]);
                        lock (OutputList)
                            OutputList.RemoveAt(0);
                        if (bOK)
                        {
                            // Sleeps until the device reports it is free again, never less than
                            // zero (a sound whose file is missing leaves that time in the past).
                            // The base class returns DateTime.Now, so this is about zero; a sound
                            // device returns the clip end plus a buffer, so a 3 s clip sleeps
                            // about 4 s before the next item.
                            sleep = TimeSpan.FromTicks(Math.Max(0, GetOutputStartTime().Ticks - DateTime.Now.Ticks));
                            // For a sound device this is the clip's end plus the buffer, so the
                            // five idle seconds are counted from when playback finishes.
                            lastTouched = GetOutputStartTime();
                        }
                    }
                }
                else
                    sleep = TimeSpan.FromMilliseconds(MIN_SLEEP_IN_THREAD);

                Thread.Sleep(sleep);
            }
            // Clean up when finished; an output queued while the loop was ending found this thread
            // still set, so a new one is started for it.
            lock (OutputList)
            {
                QueueThread = null;
                if (OutputList.Count > 0)
                    (QueueThread = new Thread(ProcessQueue)).Start();
            }
        }
        #endregion

        #region Output Methods
        /// <summary>
        /// Queues the output with this tag from this device's own Outputs. It returns false only
        /// when no output matches; true means queued, not delivered.
        /// </summary>
        internal bool OutputToDevice(string tagName)
        {
            // Get the name tagname from outputs
            bool ok = false;
            GenericOutput output = GetOutputFromList(tagName);
            if (output != null)
            {
                OutputToDevice(output);
                ok = true;
            }
            return ok;
        }

        /// <summary>
        /// Method simply outputs given output straight to device
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        /// 
        #endregion 
        private bool WriteOutputToDevice(GenericOutput output)
        {
            bool OK = false;
            // Set only after OpenDevice returns without throwing, so CloseDevice is skipped when
            // opening fails, for example when a serial port cannot be opened.
            bool bNeedClosing = false;
            if (output != null && Active)
            {
                try
                {
                    OpenDevice();
                    bNeedClosing = true;
                    WriteString(output.Output);
                    // OK means no exception was thrown, not that WriteString returned true. A
                    // sound write that returns false therefore still counts as sent, and
                    // ProcessQueue waits for the clip to end.
                    OK = true;
                }
                catch 
                {
                    // do nothing in case of an exception
                }
                finally
                {
                    if (bNeedClosing)
                        CloseDevice();
                }
            }
            return OK;
        }

        /// <summary>
        /// Add outputs to a lis
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        /// 
        internal bool OutputToDevice(GenericOutput output)
        {
            // This lock pairs with the exit block of ProcessQueue. Either this code sees
            // QueueThread still set and the exiting worker restarts for the new item, or it sees
            // null and starts a worker itself.
            lock (OutputList)
            {
                OutputList.Add(output);
                if (QueueThread == null)
                {
                    QueueThread = new Thread(ProcessQueue);
                    QueueThread.Start();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first output whose TagName equals tagName exactly, which is ordinal and
        /// case-sensitive, or null. When several outputs share a tag, the first in the list wins.
        /// </summary>
        internal GenericOutput GetOutputFromList(string tagName)
        {
            if (Outputs.Count > 0)
                return Outputs.Find(delegate(GenericOutput i) { return i.TagName.Equals(tagName); });
            return null;
        }

        #endregion internal methods
    }
    #endregion 

    #region TCP
    public class GenericDeviceTCP : GenericDevice, IGenericDeviceTCP
    {
        #region XML serialized properties
        public string Address { get; set; }
        public int Port { get; set; }
        #endregion 

        #region Private Local Variables
        /// <summary>
        /// All three are created together in OpenDevice and kept across outputs; WriteString clears
        /// _client when a write fails.
        /// </summary>
        private TcpClient _client = null;
        private Stream _Stream;
        private StreamWriter _StreamWriter;
        #endregion 

        #region Constructor and Destructors
        public GenericDeviceTCP(string address, int port)
        {
            SetParams(address, port);
        }

        public GenericDeviceTCP()
        {
            // XmlSerializer builds devices with this constructor, then assigns Address and Port
            // from the XML, so Port reads -1 until then.
            Port = -1;
        }
        #endregion 

        public override void Dispose()
        {
            base.Dispose();

            // Closing the writer also closes the network stream. On a device that was never
            // opened, these fields are null, and the resulting exception is swallowed here.
            try
            {
                _StreamWriter.Close();
                _client.Close(); _client = null;
            }
            catch { }
        }

        #region public properties
        public override GenericDeviceType DeviceType
        {
            get { return GenericDeviceType.TCPIP;}
        }

        #endregion

        #region Public Methods
        public void SetParams(string address, int port)
        {
            Address = address;
            Port = port;
        }
        #endregion 

        #region Internal Methods

        // Device details
        internal override bool OpenDevice()
        {
            // The connection is kept open between outputs; once _client is set, later calls reuse
            // it instead of reconnecting, until a failed write drops it.
            bool ok = false;
            if (_client != null)
                ok = true;
            else
            {
                try
                {
                    // Connects synchronously. If this throws, _client stays null, so the next
                    // output tries to connect again.
                    _client = new TcpClient(Address, Port);
                    _Stream = _client.GetStream();
                    _StreamWriter = new StreamWriter(_Stream);
                    ok = true;
                }
                catch
                {
                    ok = false;
                }
            }
            return ok;
        }
        internal override bool WriteString(string outString)
        {
            bool ok = false;
            try
            {
                // AutoFlush sends each line at once; CloseDevice does nothing, so without it the
                // text could sit in the writer's buffer. WriteLine appends the writer's NewLine,
                // which is Environment.NewLine by default.
                _StreamWriter.AutoFlush = true;
                _StreamWriter.WriteLine(outString);
                ok = true;
            }
            catch
            {
                // The connection is lost; the next output opens a new one.
                _client?.Close(); _client = null;
            }
            return ok;
        }
        
        /// <summary>
        /// Leaves the connection open for the next output; only Dispose and a failed write close
        /// it.
        /// </summary>
        internal override bool CloseDevice()
        {
            return true;
        }

        #endregion
    }

    #endregion 

    #region RS232
    public class GenericDeviceRS232 : GenericDevice, IGenericDeviceRS232
    {
        #region XML serialized Local Variables
        public string SerialPortName { get; set; }
        public int SerialBaud { get; set; }
        public Parity SerialParity { get; set; }
        public Handshake SerialHandshake { get; set; }
        public StopBits SerialStopBit { get; set; }
        public int SerialDataBits { get; set; }
        public string LightType { get; set; }
        public string SerialPort { get; set; }
        #endregion 

        #region Private local variables
        /// <summary>
        /// Exists only from OpenDevice to CloseDevice for a single output; each output opens the
        /// port anew.
        /// </summary>
        private System.IO.Ports.SerialPort Port = null;
        #endregion 

        #region Constructor and Destructors

        public GenericDeviceRS232(string port, int baud, Parity parity, int dataBits, StopBits stopBits, Handshake handShake)
        {
            SetSerialParams(port, baud, parity, dataBits, stopBits, handShake);
        }

        /// <summary>
        /// XmlSerializer uses this constructor and then fills the serial settings from the XML.
        /// </summary>
        public GenericDeviceRS232()
        {
        }
        #endregion 

        #region Public Properties
        public override GenericDeviceType DeviceType
        {
            get { return GenericDeviceType.RS232; }
        }
        /// <summary>
        /// Also sets LightType and SerialPort to "Auto", so any earlier values are overwritten.
        /// </summary>
        public void SetSerialParams(string port, int baud, Parity parity, int dataBits, StopBits stopBit, Handshake handShake)
        {
            SerialPortName = port;
            SerialBaud = baud;
            SerialParity = parity;
            SerialDataBits = dataBits;
            SerialStopBit = stopBit;
            SerialHandshake = handShake;
            LightType = "Auto";
            SerialPort = "Auto";
        }

        #endregion 

        #region Internal Methods

        internal override bool OpenDevice()
        {
            // Port is assigned before Open. If Open throws, for example because the name is
            // unknown or the port is in use, the unopened instance stays here until the next
            // OpenDevice replaces it. WriteOutputToDevice catches the exception and skips
            // CloseDevice.
            Port = new System.IO.Ports.SerialPort(SerialPortName, SerialBaud, SerialParity, SerialDataBits, SerialStopBit);
            Port.Handshake = SerialHandshake;
            Port.Open();
            // The timeouts are set after Open. A WriteLine held back by handshaking for more than
            // 500 ms throws TimeoutException, which WriteOutputToDevice swallows.
            Port.ReadTimeout = 500;
            Port.WriteTimeout = 500;
            return true;
        }

        internal override bool WriteString(string outString)
        {
            // SerialPort.WriteLine appends the port's NewLine, "\n" by default, and encodes the
            // text with the port's Encoding, ASCII by default.
            Port.WriteLine(outString);
            return true;
        }

        internal override bool CloseDevice()
        {
            // The null check lets CloseDevice run twice, as happens when Dispose follows a normal
            // output.
            if (Port != null)
            {
                Port.Close();
                Port.Dispose();
                Port = null;
            }
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            CloseDevice();
        }

        #endregion

    }
    #endregion RS232

    #region SOUND
    public class GenericDeviceSound : GenericDevice, IGenericDeviceSound
    {
        #region Private variables
        /// <summary>
        /// One DirectSoundOut is created on first use and reused for every clip.
        /// </summary>
        private DirectSoundOut _myDirectSoundOut = null;
        /// <summary>
        /// Latency in milliseconds passed to DirectSoundOut.
        /// </summary>
        private const int DEFAULT_LATENCY = 400;
        /// <summary>
        /// Static cache shared by all sound devices, filled on first access and never refreshed, so
        /// devices added later are not listed.
        /// </summary>
        private static List<KeyValuePair<Guid, string>> availableSoundDevices;
        /// <summary>
        /// When the sound card is next free. It starts at construction time, so the first clip
        /// plays at once.
        /// </summary>
        private DateTime NextAvailableTime = DateTime.Now;
        /// <summary>
        /// Extra seconds added after each clip before the next output may start.
        /// </summary>
        private const int SoundBuffer = 1;
        public Guid SelectedSoundDevice { get; set; }
        /// <summary>
        /// Resolved once per instance, at construction, from the registry or the fallback path.
        /// </summary>
        private string _notificationServiceBaseDirectory = GetInstallDataPath();
        #endregion 

        public GenericDeviceSound()
        {
            SelectedSoundDevice = Guid.Empty;
        }

        public static List<KeyValuePair<Guid, string>> AvailableSoundDevices
        {
            get
            {
                if (availableSoundDevices == null)
                {
                    availableSoundDevices = new List<KeyValuePair<Guid, string>>();
                    foreach (var item in DirectSoundOut.Devices)
                    {
                        availableSoundDevices.Add(new KeyValuePair<Guid, string>(item.Guid, item.Description));
                    }
                }
                return availableSoundDevices;
            }
        }

        public override GenericDeviceType DeviceType
        {
            get { return GenericDeviceType.SOUND; }
        }

        /// <summary>
        /// Makes ProcessQueue hold the next output until the current clip plus SoundBuffer has
        /// elapsed.
        /// </summary>
        internal override DateTime GetOutputStartTime()
        {
            return NextAvailableTime;
        }

        #region internal methods


        public void SetSoundDevice(Guid guid)
        {
            SelectedSoundDevice = guid;
        }

        #region Try to get installation directory from HKLM registry
        private static string GetInstallDataPath()
        {
            //Get Assembly verison (dll or exe is the same, so just use one)
            var ver = Assembly.GetExecutingAssembly().GetName().Version;
            var subString = string.Format("{0}.{1}", ver.Major, ver.Minor);

            string svcConfigPath = Environment.Is64BitOperatingSystem ? string.Format(@"SOFTWARE\Wow6432Node\WAI\NotificationService\{0}", subString) : string.Format(@"SOFTWARE\WAI\NotificationService\{0}", subString);
            Microsoft.Win32.RegistryKey svcKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(svcConfigPath);

            string baseDirRoot = @"C:\ProgramData\DalbeTor\Notification Services";
            if (svcKey == null)
            {
                return baseDirRoot;
            }

            var val = svcKey.GetValue("InstallDataPath");
            svcKey.Close();
            if (val != null)
                baseDirRoot = val.ToString();

            return baseDirRoot;
        }
        #endregion
        #region abstract and virtual members
        internal override bool OpenDevice()
        {
            // Stops any clip still playing so the new one replaces it; normally ProcessQueue's
            // wait means the previous clip has already ended.
            if (_myDirectSoundOut == null)
                _myDirectSoundOut = new DirectSoundOut(SelectedSoundDevice, DEFAULT_LATENCY);
            if (_myDirectSoundOut.PlaybackState == PlaybackState.Playing || _myDirectSoundOut.PlaybackState == PlaybackState.Paused)
                _myDirectSoundOut.Stop();
            return true;
        }
        internal override bool WriteString(string outString)
        {
            bool ok = false;
            if (_myDirectSoundOut != null)
            {
                // Only the file-name part of the output text is kept. For example,
                // "D:\x\alarm.wav" is looked up as alarm.wav in the Sound folder under the base
                // directory. A missing file plays nothing.
                string fileName = Path.GetFileName(outString);
                // Path.GetFileName returns null only when outString is null.
                if (fileName != null)
                {
                    string newPath = Path.Combine(_notificationServiceBaseDirectory + @"\Sound\", fileName);
                    if (File.Exists(newPath))
                    {
                        WaveStream reader;
                        // The test is case-insensitive because the path is upper-cased first; any
                        // file not ending in .WAV is read as MP3.
                        if (!newPath.ToUpper().EndsWith(".WAV"))
                            reader = new Mp3FileReader(newPath);
                        else
                            reader = new WaveFileReader(newPath);
                        // Encodings other than PCM and IEEE float, such as a compressed WAV, are
                        // converted to PCM. PCM and float sources are wrapped in WaveChannel32,
                        // and turning padding off lets playback stop at the end of the source.
                        if (reader.WaveFormat.Encoding != WaveFormatEncoding.Pcm && reader.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
                        {
                            reader = WaveFormatConversionStream.CreatePcmStream(reader);
                        }
                        else
                        {
                            reader = new WaveChannel32(reader) { PadWithZeroes = false };
                        }
                        _myDirectSoundOut.Init(reader);
                        _myDirectSoundOut.Play();
                        // For example, a 2.5 s clip started at 12:00:00 sets this to 12:00:03.5.
                        NextAvailableTime = DateTime.Now.Add(reader.TotalTime).AddSeconds(SoundBuffer);
                    }
                }
            }
            // ok is never set, so this always returns false; WriteOutputToDevice ignores the result.
            return ok;
        }

        /// <summary>
        /// Does not stop playback, because the clip just started must keep playing after
        /// WriteOutputToDevice returns. It reports true only when nothing is playing.
        /// </summary>
        internal override bool CloseDevice()
        {
            bool ok = false;
            if (_myDirectSoundOut == null || _myDirectSoundOut.PlaybackState == PlaybackState.Stopped)
            {
                ok = true;
            }
            return ok;
        }

        /// <summary>
        /// The base class stops the worker first, so no new clip can start while the output device
        /// is being released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (_myDirectSoundOut != null)
            {
                _myDirectSoundOut.Stop();
                _myDirectSoundOut.Dispose();
                _myDirectSoundOut = null;
            }
        }

        #endregion 

        #endregion 

    }

    #endregion 

    #region public classes
    
    #region GenericDeviceCollection 
    /// <summary>
    /// This class loads and saves a set of devices to a file - used by external program only.
    /// </summary>
    [XmlInclude(typeof(GenericDeviceCollection))]
    public class GenericDeviceCollection
    {
        #region Public properties
        /// <summary>
        /// The getter replaces a null list with an empty one, so callers such as DeviceCount and
        /// OutputToDevice never get null.
        /// </summary>
        public List<GenericDevice> DeviceList
        {
            get
            {
                if (_DeviceList == null)
                    _DeviceList = new List<GenericDevice>();
                return _DeviceList;
            }
            set
            {
                _DeviceList = value;
            }
        }

        public int DeviceCount
        {
            get
            {
                if (DeviceList != null)
                    return DeviceList.Count;
                else
                    return 0;
            }
        }
        #endregion 

        #region Private local variables
        private List<GenericDevice> _DeviceList = new List<GenericDevice>();
        #endregion 

        #region Constructors and destructors

        public GenericDeviceCollection()
        {
        }
        #endregion 

        #region public methods
        
        /// <summary>
        /// Load from a file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public int Load(string fileName)
        {
            // Returns the number of devices loaded, or 0 for an empty name or a failed load. After
            // a failure _DeviceList keeps its previous contents. If the helper returns null, the
            // getter supplies an empty list, so the count is 0.
            int cnt = 0;
            if (fileName.Length > 0)
            {
                try
                {
                    _DeviceList = WAIASXMLHelper.Load<List<GenericDevice>>(fileName);
                    cnt = DeviceList.Count;
                }
                catch { }
            }
            return cnt;
        }

        /// <summary>
        /// Save to a file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool Save(string fileName)
        {
            // Returns true only when the helper returns without throwing; an empty name writes
            // nothing.
            bool ok = false;
            if (fileName.Length > 0)
            {
                try
                {
                    WAIASXMLHelper.Save(DeviceList, fileName);
                    ok = true;
                }
                catch { }
            }
            return ok;
        }

        /// <summary>
        /// Ouput to all devices (only used if you want to assign external devices to tag names)
        /// </summary>
        /// <param name="tagName">tag name to send</param>
        /// <returns></returns>
        public bool OutputToDevice(string tagName)
        {
            // Devices are tried in list order, and only the first one holding the tag queues the
            // output; others with the same tag are not used. The result is false when no device
            // matches.
            bool ok = false;
            foreach (GenericDevice device in DeviceList)
            {
                GenericOutput output = device.GetOutputFromList(tagName);
                if (output != null)
                {
                    ok = device.OutputToDevice(output);
                    break;
                }
            }
            return ok;
        }
        #endregion 
           
    }
    #endregion 

    #region GenericOutput class
    /// <summary>
    /// One named output. Output is the line sent over TCP or the serial port, or, for a sound
    /// device, a text whose file name selects the clip in the Sound folder.
    /// </summary>
    public class GenericOutput : IGenericOutput
    {
        #region public properties

        public string Description { get; set; }
        public string TagName { get; set; }
        public string Output { get; set; }
        public bool Continuous { get; set; }
        #endregion 
         
        #region Constructors

        public GenericOutput()
        {
        }

        /// <summary>
        /// Continuous defaults to false when omitted.
        /// </summary>
        public GenericOutput(string description, string tagName, string output, bool continuous=false)
        {
            Description = description;
            TagName = tagName;
            Output = output;
            Continuous = continuous;
        }
        #endregion 
    }


    #endregion 

    #endregion 

    #region public enums

    /// <summary>
    /// DeviceType reports TCPIP, RS232 or SOUND for the three subclasses.
    /// </summary>
    public enum GenericDeviceType { UNKNOWN, TCPIP, RS232, SOUND };
    #endregion 

    #region INTERFACES


    #region IGenericDevice
    /// <summary>
    /// Exposes a device's settings without its internal queue or output methods.
    /// </summary>
    public interface IGenericDevice
    {
        string Name { get; set; }
        string Description { get; set; }
        GenericDeviceType DeviceType { get; }
        bool Active { get; set; }
    }

    #endregion


    #region IGenericDeviceRS232

    public interface IGenericDeviceRS232
    {
        string SerialPortName { get; set; }
        int SerialBaud { get; set; }
        Parity SerialParity { get; set; }
        Handshake SerialHandshake { get; set; }
        StopBits SerialStopBit { get; set; }
        int SerialDataBits { get; set; }
        string LightType { get; set; }
        string SerialPort { get; set; }
    }
    #endregion 


    #region IGenericDeviceSound

    public interface IGenericDeviceSound
    {
        Guid SelectedSoundDevice { get; set; }
    }
    #endregion 


    #region IGenericDeviceTCP

    public interface IGenericDeviceTCP
    {
        string Address { get; set; }
        int Port { get; set; }
    }

    #endregion

    #region IGenericOutput


    public interface IGenericOutput
    {
        string Description { get; set; }
        string TagName { get; set; }
        string Output { get; set; }
        bool Continuous { get; set; }
    }

    #endregion 

    #endregion 
}
