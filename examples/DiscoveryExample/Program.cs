/*
 * Command-line example that finds devices through the given local card address and prints each
 * one's addresses, name, serial and application name, then asks each for its versions and network
 * interfaces. Exit code 1 means missing arguments, 2 a null discovery result, and 0 otherwise,
 * even when info requests fail.
 */
using System;
using System.Net;
using NautilusDiscovery;

// Discovers the Nautilus devices through the network card address given, then prints the info of
// each.  usage: mono DiscoveryExample.exe <card ip> [timeout ms]
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: DiscoveryExample <card ip> [timeout ms]");
            return 1;
        }
        // The timeout defaults to 1000 ms; a value that is not a number makes int.Parse throw.
        int timeout = args.Length > 1 ? int.Parse(args[1]) : 1000;
        var helper = new DiscoveryHelper();
        var devices = helper.Discovery(IPAddress.Parse(args[0]), timeout, 10);
        if (devices == null)
        {
            Console.WriteLine("no device found");
            return 2;
        }
        foreach (var device in devices)
        {
            Console.WriteLine("{0}  {1}  {2}  serial {3}  {4}", device.IPAddress, device.MACAddress, device.NetBiosName,
                device.SerialNumber, Wrapper_MidedorClient.GetApplicationName(new Wrapper_MidedorClient_struct.DiscoveryDev_T
                { ApplicationName = device.ApplicationName, ApplicationCount = device.ApplicationCount }));
            string error;
            var info = helper.GetDeviceInfo(device, timeout, out error);
            if (info == null)
            {
                Console.WriteLine("  info failed: " + error);
                // A failed info request is printed with its error and the loop goes on to the next
                // device.
                continue;
            }
            Console.WriteLine("  image {0}, FPGA {1}", info.ImageVersione, info.FpgaVersion);
            foreach (var itf in info.Interfaces)
                Console.WriteLine("  {0}: {1}/{2} gw {3} mac {4} dhcp {5}", itf.Name, itf.IpAddress, itf.Netmask, itf.Gateway, itf.MacAddress, itf.Is_Dhcp);
        }
        return 0;
    }
}
