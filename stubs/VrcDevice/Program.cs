// VRC device stand-in: one simulated VRC device on loopback, answering the VRC SDK stand-in
// (stubs/ntcpsdk.NET) from its state: commands on TCP, broadcasts on UDP, streams on their own
// connections, and decoded results pushed to a receiver. It stands in for a real VRC device.
// usage: mono VrcDevice.exe [--ip 127.0.0.10] [--port 3334] [--bc-port 3335]
//                           [--push host:port[:string]]   (pushes one result and exits)
using System;
using System.Threading;

namespace VrcDevice
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string ip = "127.0.0.10", push = null;
            int port = 3334, bcPort = 3335;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--ip": ip = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--bc-port": bcPort = int.Parse(args[i + 1]); break;
                    case "--push": push = args[i + 1]; break;
                    default: Console.WriteLine("unknown option " + args[i]); return 1;
                }
            }
            var device = new Device();
            if (push != null)
            {
                var parts = push.Split(':');
                device.PushResult(parts[0], int.Parse(parts[1]), parts.Length > 2 && parts[2] == "string");
                Console.WriteLine("result pushed to " + push);
                return 0;
            }
            using (var server = new Server(device, ip, port, bcPort))
            {
                Console.WriteLine("VRC device {0} serial {1} on {2}:{3}, broadcasts on UDP {4}", device.NetbiosName, device.Serial, ip, port, bcPort);
                Console.WriteLine("ready; press Ctrl+C to stop");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
