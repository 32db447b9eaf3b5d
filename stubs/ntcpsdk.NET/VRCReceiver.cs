// Stand-in for the VRC device SDK (ntcpsdk.NET / VRC): the receiver of the results a VRC device
// pushes (STANDARD protocol): it listens on TCP and hands on each field buffer (8-byte header
// first) it reads.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ntcpsdk.NET
{
    public class VRCReceiver
    {
        public delegate void ReceivedEventHandler(object sender, ReceivedEventArgs e);

        public delegate void ServerStoppedEventHandler(object sender, EventArgs e);

        public class ReceivedEventArgs : EventArgs
        {
            public ReceivedEventArgs(byte[] buffer, int length)
            {
                ReceivedRuffer = new byte[length];
                Array.Copy(buffer, ReceivedRuffer, length);
            }

            public byte[] ReceivedRuffer { get; private set; }
        }

        readonly string localIP;
        readonly int port, timeoutMs;
        readonly ReceivedEventHandler received;
        readonly ServerStoppedEventHandler stopped;
        TcpListener listener;

        public VRCReceiver(string localIP, int port, int timeoutMs, ReceivedEventHandler received, ServerStoppedEventHandler stopped)
        {
            this.localIP = localIP;
            this.port = port;
            this.timeoutMs = timeoutMs;
            this.received = received;
            this.stopped = stopped;
        }

        public int Start()
        {
            if (listener != null) return Constants.NET_SUCCESS;
            try
            {
                listener = new TcpListener(IPAddress.Parse(localIP), port);
                listener.Start();
            }
            catch (Exception e) when (e is SocketException || e is FormatException)
            {
                listener = null;
                return Constants.NET_ERROR;
            }
            var accepting = listener;
            new Thread(() => Accept(accepting)) { IsBackground = true }.Start();
            return Constants.NET_SUCCESS;
        }

        void Accept(TcpListener accepting)
        {
            while (true)
            {
                TcpClient client;
                try { client = accepting.AcceptTcpClient(); }
                catch (Exception) { break; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
            stopped?.Invoke(this, EventArgs.Empty);
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                client.ReceiveTimeout = timeoutMs;
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        var head = new byte[BufferInterface.HEADER_SIZE];
                        if (!Read(stream, head, 0, head.Length)) return;
                        int total = BitConverter.ToInt32(head, 0);
                        if (total < head.Length) return;
                        var buffer = new byte[total];
                        head.CopyTo(buffer, 0);
                        if (!Read(stream, buffer, head.Length, total - head.Length)) return;
                        received?.Invoke(this, new ReceivedEventArgs(buffer, total));
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                }
            }
        }

        static bool Read(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int r = stream.Read(buffer, offset, count);
                if (r <= 0) return false;
                offset += r;
                count -= r;
            }
            return true;
        }

        public int Stop()
        {
            if (listener == null) return Constants.NET_ERROR;
            listener.Stop();
            listener = null;
            return Constants.NET_SUCCESS;
        }
    }
}
