// Nautilus device stand-in: simulates the devices listed in a settings file (devices.ini), each on
// its own loopback address, with the NTCP service (port 32589, events 32590) over the wire form of
// stubs/CommunicationMaster and the discovery/configuration service (port 42000, UDP and TCP) of
// stubs/MidedorClientLib. A discovery sent to 127.0.0.1:42000 is answered by every device.
// It stands in for real devices, which can't be had here.
// usage: mono NautilusDevice.exe [settings file] [data folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NautilusDevice
{
    public class Server : IDisposable
    {
        readonly List<TcpListener> listeners = new List<TcpListener>();
        readonly List<UdpClient> sockets = new List<UdpClient>();

        public List<Device> Devices { get; private set; }

        public Server(string settingsFile, string dataRoot)
        {
            Devices = Device.Load(settingsFile, dataRoot);
            var midedor = new List<MidedorService>();
            foreach (var device in Devices)
            {
                new NtcpService(device).Start(listeners);
                var service = new MidedorService(device);
                service.Start(listeners, sockets);
                midedor.Add(service);
            }
            Bind(sockets, new IPEndPoint(IPAddress.Loopback, MidedorService.PORT), (text, from) =>
            {
                foreach (var service in midedor) service.AnswerDiscovery(from);
            });
        }

        /// <summary>Receives the datagrams sent to the end point (shared with other sockets).</summary>
        internal static UdpClient Bind(List<UdpClient> sockets, IPEndPoint endPoint, Action<string, IPEndPoint> receive)
        {
            var udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(endPoint);
            lock (sockets) sockets.Add(udp);
            Background(() =>
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data;
                    try { data = udp.Receive(ref from); }
                    catch (Exception)
                    {
                        if (udp.Client == null || !udp.Client.IsBound) return;
                        Thread.Sleep(10);
                        continue;
                    }
                    string text = System.Text.Encoding.UTF8.GetString(data);
                    if (text.StartsWith("DISCOVER\n")) receive(text, from);
                }
            });
            return udp;
        }

        /// <summary>Accepts connections on the end point, each served on its own thread.</summary>
        internal static void Listen(List<TcpListener> listeners, IPEndPoint endPoint, Action<TcpClient> serve)
        {
            var listener = new TcpListener(endPoint);
            listener.Start();
            lock (listeners) listeners.Add(listener);
            Background(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    client.NoDelay = true;
                    Background(() =>
                    {
                        try { using (client) serve(client); }
                        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
                    });
                }
            });
        }

        internal static void Background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        public void Dispose()
        {
            lock (listeners) foreach (var l in listeners) l.Stop();
            lock (sockets) foreach (var s in sockets) s.Close();
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            string settings = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.ini");
            string data = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "nautilus-devices");
            using (var server = new Server(settings, data))
            {
                foreach (var d in server.Devices)
                    Console.WriteLine("device {0} ({1}, {2}) files in {3}", d.Ip, d.Get("netbios"), d.Get("app"), d.Folder);
                Console.WriteLine("ready; press Ctrl+C to stop");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
