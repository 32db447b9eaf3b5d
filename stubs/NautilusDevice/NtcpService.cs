// Part of the Nautilus device stand-in: the NTCP side of one device (commands on port 32589,
// events on 32590).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NautilusDevice
{
    public class NtcpService
    {
        public const int PORT = 32589, PORT_EVENTS = 32590;
        const int RESULT = 1, ERROR_MESSAGE = 3, LENGTH = 4;
        const int PING = 60956, DEVICE_INFO = 60957, FILE = 60959, STATUS = 0x30004, CONFIG = 0x3000B;
        const int ErrFileNotFound = 0x2003, ErrInvalidParameter = 0x2006;
        const string ConfigFile = "nautilus.cfg";

        readonly Device device;
        readonly List<Subscriber> subscribers = new List<Subscriber>();

        class Subscriber
        {
            public Stream Stream;
            public string[] Filter = new string[0];
        }

        public NtcpService(Device device)
        {
            this.device = device;
        }

        public void Start(List<TcpListener> listeners)
        {
            var ip = IPAddress.Parse(device.Ip);
            Server.Listen(listeners, new IPEndPoint(ip, PORT), ServeCommands);
            Server.Listen(listeners, new IPEndPoint(ip, PORT_EVENTS), ServeEvents);
        }

        void ServeCommands(TcpClient client)
        {
            var stream = client.GetStream();
            NtcpWireMessage request;
            while ((request = NtcpWireMessage.Read(stream)) != null)
            {
                var reply = Execute(request);
                byte[] bytes = reply.ToBytes();
                stream.Write(bytes, 0, bytes.Length);
                Publish(reply, bytes);
            }
        }

        /// <summary>
        /// An events client sends a subscription (field 1: command codes separated by commas,
        /// empty for all) and then receives the reply of every command the device executes.
        /// </summary>
        void ServeEvents(TcpClient client)
        {
            var sub = new Subscriber { Stream = client.GetStream() };
            lock (subscribers) subscribers.Add(sub);
            try
            {
                NtcpWireMessage m;
                while ((m = NtcpWireMessage.Read(sub.Stream)) != null)
                {
                    var f = m.Find(1);
                    string filter = f == null ? "" : f.Text;
                    sub.Filter = filter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
                }
            }
            finally
            {
                lock (subscribers) subscribers.Remove(sub);
            }
        }

        void Publish(NtcpWireMessage reply, byte[] bytes)
        {
            lock (subscribers)
            {
                foreach (var sub in subscribers.Where(s => s.Filter.Length == 0 || s.Filter.Any(t => ParseCode(t) == reply.Command)))
                {
                    try { sub.Stream.Write(bytes, 0, bytes.Length); } catch (IOException) { }
                }
            }
        }

        static int ParseCode(string token)
        {
            if (token.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(token.Substring(2), NumberStyles.HexNumber, null, out var hex) ? hex : -1;
            return int.TryParse(token, out var dec) ? dec : -1;
        }

        static NtcpWireMessage Error(NtcpWireMessage request, int code, string text)
        {
            return new NtcpWireMessage { Command = request.Command }.Add(RESULT, code).Add(ERROR_MESSAGE, text);
        }

        public NtcpWireMessage Execute(NtcpWireMessage request)
        {
            var reply = new NtcpWireMessage { Command = request.Command }.Add(RESULT, 0);
            switch (request.Command)
            {
                case PING:
                    foreach (var f in request.Fields.Where(f => f.Code == 0x10000))
                    {
                        reply.Fields.Add(f);
                        reply.Add(LENGTH, f.Data.Length);
                    }
                    return reply;
                case DEVICE_INFO:
                    return reply.Add(5, device.GetInt("factory.BoardCode")).Add(6, device.GetInt("factory.BoardRevision"))
                        .Add(7, device.GetInt("factory.SubBoardCode")).Add(8, device.GetInt("factory.SubBoardRevision"))
                        .Add(9, device.GetInt("device_type")).Add(0xA, device.GetInt("factory.BoardSerial"))
                        .Add(0xB, Fpga(0)).Add(0xC, Fpga(1)).Add(0xD, device.Get("system_version"))
                        .Add(0x2F0A, device.GetInt("outputs")).Add(0x2F09, device.GetInt("inputs"));
                case STATUS:
                    return Status(request, reply);
                case FILE:
                    return File(request, reply);
                case CONFIG:
                    return Config(request, reply);
                default:
                    // a command the stand-in does not model: success, with its request fields
                    reply.Fields.AddRange(request.Fields);
                    return reply;
            }
        }

        int Fpga(int index)
        {
            var parts = device.Get("fpga").Split(',');
            return index < parts.Length && int.TryParse(parts[index], out var v) ? v : 0;
        }

        NtcpWireMessage Status(NtcpWireMessage request, NtcpWireMessage reply)
        {
            var outputs = request.Find(12044);
            if (outputs != null) device.Set("output_bits", outputs.Type == NtcpField.LONG64 ? BitConverter.ToInt64(outputs.Data, 0).ToString() : outputs.Int.ToString());
            reply.Add(0x10000, device.Get("core_version"))
                .Add(0x10001, new DateTimeOffset(device.StartTime).ToUnixTimeSeconds())
                .Add(0x10002, device.GetInt("program_status"))
                .Add(0x10003, 0)
                .Add(0x10004, 1)
                .Add(0x10005, device.Get("product_name"))
                .Add(0x1000B, device.GetInt("demo"))
                .Add(12040, device.GetInt("channels"))
                .Add(0xE, float.Parse(device.Get("temperature"), CultureInfo.InvariantCulture))
                .Add(0xF, float.Parse(device.Get("cpu_load"), CultureInfo.InvariantCulture))
                .Add(12043, long.Parse(device.Get("input_bits")))
                .Add(12044, long.Parse(device.Get("output_bits")));
            for (int i = 0; i < device.GetInt("channels"); i++)
            {
                reply.Add(12187, new NtcpWireMessage()
                    .Add(10106, device.GetInt("channel_height")).Add(10105, device.GetInt("channel_width"))
                    .Add(0x10006, i).Add(0x10008, 0).Add(0x10007, 2).Add(0x10009, 0)
                    .Add(0x1000C, device.Get("channel_model")));
            }
            return reply;
        }

        /// <summary>FILE: READ=0, WRITE=1, REMOVE=2, RENAME=3 (new name in FILEDATA), LIST=4, CLEAR=5.</summary>
        NtcpWireMessage File(NtcpWireMessage request, NtcpWireMessage reply)
        {
            int op = request.Find(0x10000)?.Int ?? -1;
            string name = request.Find(0x10001)?.Text ?? "";
            byte[] data = request.Find(0x10002)?.Data;
            string path = device.FilePath(name);
            switch (op)
            {
                case 0:
                    if (!System.IO.File.Exists(path)) return Error(request, ErrFileNotFound, "File not found: " + name);
                    return reply.Add(0x10001, name).Add(0x10002, NtcpField.BUFFER, System.IO.File.ReadAllBytes(path));
                case 1:
                    if (name.Length == 0) return Error(request, ErrInvalidParameter, "No file name");
                    System.IO.File.WriteAllBytes(path, data ?? new byte[0]);
                    return reply.Add(0x10001, name);
                case 2:
                    if (!System.IO.File.Exists(path)) return Error(request, ErrFileNotFound, "File not found: " + name);
                    System.IO.File.Delete(path);
                    return reply.Add(0x10001, name);
                case 3:
                    string target = device.FilePath(data == null ? "" : Encoding.UTF8.GetString(data));
                    if (!System.IO.File.Exists(path)) return Error(request, ErrFileNotFound, "File not found: " + name);
                    if (Path.GetFileName(target).Length == 0) return Error(request, ErrInvalidParameter, "No new name");
                    System.IO.File.Move(path, target);
                    return reply.Add(0x10001, Path.GetFileName(target));
                case 4:
                    var names = Directory.GetFiles(device.Folder).Select(Path.GetFileName).OrderBy(n => n);
                    return reply.Add(0x10002, NtcpField.BUFFER, Encoding.UTF8.GetBytes(string.Join("\n", names)));
                case 5:
                    foreach (var f in Directory.GetFiles(device.Folder)) System.IO.File.Delete(f);
                    return reply;
                default:
                    return Error(request, ErrInvalidParameter, "Unknown file operation " + op);
            }
        }

        /// <summary>CONFIG: READ=0 gives the configuration file, WRITE=1 stores it, SET_PARAMETER=2.</summary>
        NtcpWireMessage Config(NtcpWireMessage request, NtcpWireMessage reply)
        {
            int op = request.Find(0x10000)?.Int ?? -1;
            string path = device.FilePath(ConfigFile);
            switch (op)
            {
                case 0:
                    return reply.Add(0x10001, System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "");
                case 1:
                    var data = request.Fields.Where(f => f.Code == 0x10001).Select(f => f.Data).FirstOrDefault(d => d.Length > 0) ?? new byte[0];
                    System.IO.File.WriteAllBytes(path, data);
                    return reply;
                case 2:
                    string name = request.Find(0x10002)?.Text ?? "", value = request.Find(0x10003)?.Text ?? "";
                    if (name.Length == 0) return Error(request, ErrInvalidParameter, "No parameter name");
                    device.Set("param." + name, value);
                    return reply.Add(0x10002, name).Add(0x10003, value);
                default:
                    return Error(request, ErrInvalidParameter, "Unknown config operation " + op);
            }
        }
    }
}
