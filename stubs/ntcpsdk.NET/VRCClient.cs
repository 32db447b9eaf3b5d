// Stand-in for the VRC device SDK (ntcpsdk.NET / VRC): the connection to a VRC device. A request
// is int32 command, int32 channel and a field buffer with its header; the reply is int32 command,
// int32 device result and a field buffer. Broadcasts carry the same in one UDP datagram, sent to
// the address in VRC_BROADCAST_ADDRESS (default: the broadcast address).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VRC;

namespace ntcpsdk.NET
{
    public class VRCClient
    {
        readonly string localIP;
        readonly int timeoutMs;
        readonly bool keepAlive;
        readonly object sync = new object();
        TcpClient tcp;

        public VRCClient(string localIP, string ip, int port, int timeoutMs, bool keepAlive)
        {
            this.localIP = localIP;
            Address = ip;
            Port = port;
            this.timeoutMs = timeoutMs;
            this.keepAlive = keepAlive;
        }

        public string Address { get; private set; }

        public int Port { get; private set; }

        /// <summary>The camera channel the next requests are for.</summary>
        public int Channel { get; set; }

        public int Open()
        {
            Close();
            tcp = Connect();
            return tcp == null ? Constants.NET_ERROR : Constants.NET_SUCCESS;
        }

        /// <summary>A new connection to the device; null when it can't be made.</summary>
        internal TcpClient Connect()
        {
            try
            {
                IPAddress local = IPAddress.Parse(string.IsNullOrEmpty(localIP) ? "0.0.0.0" : localIP);
                var client = new TcpClient(new IPEndPoint(local, 0)) { NoDelay = true, ReceiveTimeout = timeoutMs, SendTimeout = timeoutMs };
                if (!client.ConnectAsync(IPAddress.Parse(Address), Port).Wait(timeoutMs))
                {
                    client.Close();
                    return null;
                }
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
                return client;
            }
            catch (Exception e) when (e is SocketException || e is AggregateException || e is FormatException || e is ArgumentException)
            {
                return null;
            }
        }

        public void Close()
        {
            lock (sync)
            {
                tcp?.Close();
                tcp = null;
            }
        }

        public bool IsConnected() => tcp != null && tcp.Connected;

        public int NOP()
        {
            int result = SendCommand(Type_Commands_Code.COMMAND_NOP, out int device);
            return result == Constants.NET_SUCCESS ? device : result;
        }

        public int SendCommand(int command, out int deviceResult) => SendReceiveBuffer(command, null, 0, out _, out deviceResult);

        public int SendBuffer(int command, byte[] buffer, int length, out int deviceResult) => SendReceiveBuffer(command, buffer, length, out _, out deviceResult);

        public int ReceiveBuffer(int command, out byte[] reply, out int deviceResult) => SendReceiveBuffer(command, null, 0, out reply, out deviceResult);

        public int SendReceiveBuffer(int command, byte[] buffer, int length, out byte[] reply, out int deviceResult)
        {
            lock (sync)
            {
                reply = null;
                deviceResult = Constants.NET_SUCCESS;
                if (tcp == null) return Constants.NET_ERROR;
                int result = Exchange(tcp.GetStream(), command, Channel, buffer, length, out reply, out deviceResult);
                if (result != Constants.NET_SUCCESS) Close();
                return result;
            }
        }

        /// <summary>int32 command, int32 channel (request) or result (reply), then the field buffer.</summary>
        public static byte[] Frame(int command, int second, byte[] records, int length)
        {
            byte[] fields = BufferInterface.WithHeader(records, records == null ? 0 : length);
            var frame = new byte[8 + fields.Length];
            BitConverter.GetBytes(command).CopyTo(frame, 0);
            BitConverter.GetBytes(second).CopyTo(frame, 4);
            fields.CopyTo(frame, 8);
            return frame;
        }

        internal static int Exchange(Stream stream, int command, int channel, byte[] buffer, int length, out byte[] reply, out int deviceResult)
        {
            reply = null;
            deviceResult = Constants.NET_SUCCESS;
            try
            {
                byte[] frame = Frame(command, channel, buffer, length);
                stream.Write(frame, 0, frame.Length);
                byte[] head = ReadExactly(stream, 12);
                int total = BitConverter.ToInt32(head, 8);
                if (BitConverter.ToInt32(head, 0) != command || total < BufferInterface.HEADER_SIZE) return Constants.NET_ERROR_MALFORMED_MSG;
                reply = new byte[total];
                Array.Copy(head, 8, reply, 0, 4);
                Array.Copy(ReadExactly(stream, total - 4), 0, reply, 4, total - 4);
                deviceResult = BitConverter.ToInt32(head, 4);
                return Constants.NET_SUCCESS;
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                return Constants.NET_ERROR;
            }
        }

        static byte[] ReadExactly(Stream stream, int n)
        {
            var data = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = stream.Read(data, got, n - got);
                if (r <= 0) throw new IOException("connection closed");
                got += r;
            }
            return data;
        }

        public static int ReceiveBufferBroadcast(string localIP, int port, int timeoutMs, int command, out List<byte[]> replies)
            => SendReceiveBufferBroadcast(localIP, port, timeoutMs, command, null, 0, out replies);

        /// <summary>Sends one datagram and gathers the field buffers of the answers until the timeout.</summary>
        public static int SendReceiveBufferBroadcast(string localIP, int port, int timeoutMs, int command, byte[] buffer, int length, out List<byte[]> replies)
        {
            replies = new List<byte[]>();
            string target = Environment.GetEnvironmentVariable("VRC_BROADCAST_ADDRESS");
            try
            {
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(string.IsNullOrEmpty(localIP) ? "0.0.0.0" : localIP), 0)))
                {
                    udp.EnableBroadcast = true;
                    byte[] frame = Frame(command, 0, buffer, length);
                    udp.Send(frame, frame.Length, new IPEndPoint(string.IsNullOrEmpty(target) ? IPAddress.Broadcast : IPAddress.Parse(target), port));
                    DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                    while (DateTime.UtcNow < end)
                    {
                        udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds);
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        byte[] answer;
                        try { answer = udp.Receive(ref from); }
                        catch (SocketException) { break; }
                        if (answer.Length < 8 + BufferInterface.HEADER_SIZE || BitConverter.ToInt32(answer, 0) != command) continue;
                        if (BitConverter.ToInt32(answer, 4) != Constants.NET_SUCCESS) continue;
                        var fields = new byte[answer.Length - 8];
                        Array.Copy(answer, 8, fields, 0, fields.Length);
                        replies.Add(fields);
                    }
                }
                return Constants.NET_SUCCESS;
            }
            catch (Exception e) when (e is SocketException || e is FormatException)
            {
                return Constants.NET_ERROR;
            }
        }
    }
}
