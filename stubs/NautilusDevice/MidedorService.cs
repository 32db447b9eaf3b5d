// Part of the Nautilus device stand-in: the discovery/configuration side of one device (port
// 42000), in the text form of stubs/MidedorClientLib ("key=value" lines ended by an empty line,
// the first line the command; data_size=N is followed by N bytes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NautilusDevice
{
    public class MidedorService
    {
        public const int PORT = 42000;
        const int ML_ERR_INVALID_COMMAND_CODE = 50001, ML_ERR_FILE_WRITE = 50008, ML_ERR_WRONG_PARAMETER = 50012;
        const int RES_IN_PROGRESS = 4, RES_FAILED = 6, RES_DONE = 7;

        readonly Device device;
        UdpClient udp;

        public MidedorService(Device device)
        {
            this.device = device;
        }

        public void Start(List<TcpListener> listeners, List<UdpClient> sockets)
        {
            var ip = IPAddress.Parse(device.Ip);
            udp = Server.Bind(sockets, new IPEndPoint(ip, PORT), (text, from) => AnswerDiscovery(from));
            Server.Listen(listeners, new IPEndPoint(ip, PORT), Serve);
        }

        /// <summary>Answers a discovery with the device's identity, from its own address.</summary>
        public void AnswerDiscovery(IPEndPoint to)
        {
            byte[] reply = Encoding.UTF8.GetBytes(Dump(new StringBuilder()).Append('\n').ToString());
            udp.Send(reply, reply.Length, to);
        }

        StringBuilder Dump(StringBuilder sb)
        {
            foreach (var pair in device.All) sb.Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
            return sb.Append("uptime=").Append((int)(DateTime.UtcNow - device.StartTime).TotalSeconds).Append('\n');
        }

        void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            Dictionary<string, string> request;
            byte[] data;
            while ((request = Read(stream, out data)) != null)
            {
                string command = request[""];
                if (command == "UPDATE")
                {
                    Update(stream, data);
                    continue;
                }
                var reply = new StringBuilder();
                int error = Execute(command, request, reply);
                Write(stream, new StringBuilder().Append("result=").Append(error == 0 ? 0 : 1).Append('\n')
                    .Append("camera_error=").Append(error).Append('\n').Append(reply).Append('\n').ToString());
            }
        }

        int Execute(string command, Dictionary<string, string> request, StringBuilder reply)
        {
            switch (command)
            {
                case "INFO":
                    Dump(reply);
                    return 0;
                case "REBOOT":
                    device.Reboot();
                    return 0;
                case "SET_INTERFACE":
                    string name = request.TryGetValue("name", out var n) ? n : "";
                    if (!device.Interfaces.Contains(name))
                        name = device.Interfaces.FirstOrDefault(i => device.Get(i + ".mac") == request["mac"]);
                    if (string.IsNullOrEmpty(name)) return ML_ERR_WRONG_PARAMETER;
                    foreach (var key in new[] { "dhcp", "ip", "netmask", "gateway", "wifi", "ssid", "passphrase", "wifi_mode", "wifi_channel" })
                        if (request.ContainsKey(key)) device.Set(name + "." + key, request[key]);
                    return 0;
                case "SET_FACTORY":
                    foreach (var pair in request.Where(p => p.Key.StartsWith("factory."))) device.Set(pair.Key, pair.Value);
                    return 0;
                default:
                    return ML_ERR_INVALID_COMMAND_CODE;
            }
        }

        /// <summary>Takes a firmware file and reports the install, step by step, to its end.</summary>
        void Update(Stream stream, byte[] data)
        {
            if (data.Length == 0)
            {
                Write(stream, $"status={RES_FAILED}\nprogress=0\ntext=update failed\nerror={ML_ERR_FILE_WRITE}\nerror_description=empty firmware file\n\n");
                return;
            }
            File.WriteAllBytes(device.FilePath("firmware.gpg"), data);
            foreach (int percent in new[] { 25, 50, 75 })
            {
                Write(stream, $"status={RES_IN_PROGRESS}\nprogress={percent}\ntext=installing {percent}%\n\n");
                Thread.Sleep(150);
            }
            device.Reboot();
            Write(stream, $"status={RES_DONE}\nprogress=100\ntext=update done ({data.Length} bytes)\n\n");
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads one message; the command is under the empty key. Null when closed.</summary>
        static Dictionary<string, string> Read(Stream stream, out byte[] data)
        {
            data = new byte[0];
            var message = new Dictionary<string, string>();
            var line = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                if (b != '\n') { line.Add((byte)b); continue; }
                if (line.Count == 0) break;
                string text = Encoding.UTF8.GetString(line.ToArray());
                line.Clear();
                int eq = text.IndexOf('=');
                if (!message.ContainsKey("")) message[""] = text;
                else if (eq > 0) message[text.Substring(0, eq)] = text.Substring(eq + 1);
            }
            if (message.TryGetValue("data_size", out var size) && int.TryParse(size, out var n) && n > 0)
            {
                data = new byte[n];
                for (int got = 0; got < n;)
                {
                    int r = stream.Read(data, got, n - got);
                    if (r <= 0) return null;
                    got += r;
                }
            }
            return message.ContainsKey("") ? message : null;
        }
    }
}
