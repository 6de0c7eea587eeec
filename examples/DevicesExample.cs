/*
 * Port 0 lets the system choose a free loopback port, and the TCP device is pointed at that port.
 * The list is saved to an XML file in the temp folder and read into a second collection, and that
 * loaded collection is the one asked to output GREEN. The listener accepts only afterwards; the
 * device's connection waits in its backlog until then. The first line that arrived is printed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GenericDeviceLibrary;

namespace Examples
{
    /// <summary>
    /// Builds a device list with a TCP device, saves and loads it, and sends a tag to a listener
    /// opened here.
    /// </summary>
    public static class DevicesExample
    {
        public static int Run()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            var devices = new GenericDeviceCollection();
            var light = new GenericDeviceTCP("127.0.0.1", port) { Name = "signal light", Description = "TCP light" };
            light.Outputs.Add(new GenericOutput("green light", "GREEN", "LIGHT GREEN ON"));
            devices.DeviceList.Add(light);
            var file = Path.Combine(Path.GetTempPath(), "galvonia-devices.xml");
            Console.WriteLine("saved: " + devices.Save(file) + " -> " + file);

            var loaded = new GenericDeviceCollection();
            Console.WriteLine("loaded devices: " + loaded.Load(file));
            Console.WriteLine("sent GREEN: " + loaded.OutputToDevice("GREEN"));
            using (var client = listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream()))
                Console.WriteLine("arrived: " + reader.ReadLine());
            // The loaded devices are disposed; the devices of the first collection are not.
            loaded.DeviceList.ForEach(d => d.Dispose());
            listener.Stop();
            return 0;
        }
    }
}
