/*
 * Command-line example that discovers devices, picks the one whose Ip matches the first argument
 * and prints its configuration. It then writes a new gateway for the first network interface and a
 * new board serial in the factory parameters, and prints the configuration again. With a fourth
 * argument it sends that file as a firmware update, printing progress from the client's
 * PropertyChanged events. Exit codes 2 to 4 mean failed discovery, device not found and no
 * configuration.
 */
using System;
using System.IO;
using System.Linq;
using PathFinderSDK.Model;

// Discovers the devices, reads the configuration of the one at the address given, changes its
// gateway and a factory field and reads them back, then updates it from a firmware file if one is
// given.  usage: mono PathFinderSdkExample.exe <device ip> <new gateway> <new board serial> [firmware.gpg]
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: PathFinderSdkExample <device ip> <new gateway> <new board serial> [firmware.gpg]");
            return 1;
        }
        var client = new Client();
        var devices = client.Discover();
        if (devices == null) { Console.WriteLine("discovery failed"); return 2; }
        foreach (var d in devices)
            Console.WriteLine("found {0} {1} {2} {3}", d.Ip, d.MacAddress, d.NetBiosName, d.Application);
        // Ip is compared as a string, so the argument must be written exactly as discovery reports
        // it.
        var device = devices.FirstOrDefault(d => d.Ip == args[0]);
        if (device == null) { Console.WriteLine("device not found: " + args[0]); return 3; }

        var config = client.GetConfigData(device);
        if (config == null) { Console.WriteLine("no configuration: " + client.LastError); return 4; }
        Print(config);

        // Clones are edited so the first configuration object keeps its old values; Networks must
        // hold at least one interface.
        var network = config.Networks[0].Clone();
        network.Gateway = args[1];
        Console.WriteLine("set interface: " + client.SetNetworkInterface(device, network));
        var factory = config.Factory.Clone();
        // uint.Parse throws on a negative or non-numeric serial.
        factory.BoardSerial = uint.Parse(args[2]);
        Console.WriteLine("set factory params: " + client.SetFactoryParams(device, factory));
        // The configuration is read again so the print shows what the device reports after both
        // writes.
        Print(client.GetConfigData(device));

        if (args.Length > 3)
        {
            // Attached before UpdateGpg, so progress changes raised during the update are printed
            // as they come.
            client.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "GpgProgressPercentage") Console.WriteLine("update: {0}%", client.GpgProgressPercentage);
            };
            Console.WriteLine("update: " + client.UpdateGpg(device, File.ReadAllBytes(args[3])));
            Console.Write(client.GpgProgressText);
        }
        return 0;
    }

    static void Print(PathFinderSDK.Data.ConfigData config)
    {
        var d = config.Device;
        Console.WriteLine("device {0}: image {1}, kernel {2}, FPGA {3}, up {4} s, time zone {5}", d.Ip, d.ImageVersion, d.KernelVersion, d.FpgaVersion, d.UpTime, d.TimeZone);
        foreach (var n in config.Networks)
            Console.WriteLine("  {0}: {1}/{2} gateway {3} mac {4}", n.Name, n.Ip, n.NetMask, n.Gateway, n.MacAddress);
        Console.WriteLine("  factory: device {0} serial {1}, board {2} rev {3} serial {4}, heads {5}", config.Factory.DeviceCode,
            config.Factory.DeviceSerial, config.Factory.BoardCode, config.Factory.BoardRevision, config.Factory.BoardSerial, config.Factory.HeadNumber);
    }
}
