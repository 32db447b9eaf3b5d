// Part of the VRC device stand-in: the network side (frames of stubs/ntcpsdk.NET's VRCClient).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ntcpsdk.NET;

namespace VrcDevice
{
    public class Server : IDisposable
    {
        readonly Device device;
        readonly TcpListener listener;
        readonly UdpClient udp;

        public Server(Device device, string ip, int port, int bcPort)
        {
            this.device = device;
            device.Ip = ip;
            listener = new TcpListener(IPAddress.Parse(ip), port);
            listener.Start();
            udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(IPAddress.Parse(ip), bcPort));
            Background(Accept);
            Background(Broadcasts);
            // a broadcast sent to 127.0.0.1 reaches the device too
            if (ip != "127.0.0.1")
            {
                var local = new UdpClient();
                local.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                local.Client.Bind(new IPEndPoint(IPAddress.Loopback, bcPort));
                loopback = local;
                Background(() => Receive(local));
            }
        }

        UdpClient loopback;

        static void Background(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                client.NoDelay = true;
                Background(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var session = new Session();
                try
                {
                    while (true)
                    {
                        byte[] head = ReadExactly(stream, 12);
                        if (head == null) return;
                        int command = BitConverter.ToInt32(head, 0), channel = BitConverter.ToInt32(head, 4);
                        int total = BitConverter.ToInt32(head, 8);
                        if (total < BufferInterface.HEADER_SIZE) return;
                        byte[] rest = ReadExactly(stream, total - 4);
                        if (rest == null) return;
                        var fields = new byte[total];
                        Array.Copy(head, 8, fields, 0, 4);
                        rest.CopyTo(fields, 4);
                        byte[] records = null;
                        int length = 0;
                        int result = device.Execute(session, command, channel, fields, ref records, ref length);
                        byte[] frame = VRCClient.Frame(command, result, records, length);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                }
            }
        }

        void Broadcasts() => Receive(udp);

        void Receive(UdpClient socket)
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try { data = socket.Receive(ref from); }
                catch (Exception)
                {
                    if (socket.Client == null || !socket.Client.IsBound) return;
                    continue;
                }
                if (data.Length < 8 + BufferInterface.HEADER_SIZE) continue;
                int command = BitConverter.ToInt32(data, 0);
                var fields = new byte[data.Length - 8];
                Array.Copy(data, 8, fields, 0, fields.Length);
                byte[] records = null;
                int length = 0;
                if (!device.Broadcast(command, fields, ref records, ref length)) continue;
                byte[] frame = VRCClient.Frame(command, Constants.NET_SUCCESS, records, length);
                socket.Send(frame, frame.Length, from);
            }
        }

        static byte[] ReadExactly(Stream stream, int n)
        {
            var data = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = stream.Read(data, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return data;
        }

        public void Dispose()
        {
            listener.Stop();
            udp.Close();
            loopback?.Close();
        }
    }
}
