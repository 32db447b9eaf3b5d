// Part of the Nautilus device stand-in: the state of one simulated device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NautilusDevice
{
    /// <summary>
    /// One simulated device: its settings as key/value pairs (defaults below, then its section of
    /// the settings file), changed by the commands that set them, and a folder for its files.
    /// </summary>
    public class Device
    {
        static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "device_code", "NTL-100" }, { "netbios", "NAUTILUS" }, { "serial", "1000" },
            { "machine_code", "7" }, { "app", "NautilusCore" }, { "app_status", "12" }, { "demo", "0" },
            { "boot_version", "1.0.4" }, { "image_version", "2.1.0" }, { "kernel_version", "4.19.0" },
            { "filesystem_version", "2.1.0" }, { "driver_version", "1.3.2" }, { "fpga", "513,258" },
            { "time_zone", "UTC" }, { "interfaces", "eth0" }, { "eth0.dhcp", "0" },
            { "eth0.netmask", "255.0.0.0" }, { "eth0.gateway", "127.0.0.1" },
            { "factory.DeviceSerial", "5000" }, { "factory.BoardCode", "120" }, { "factory.BoardRevision", "2" },
            { "factory.BoardSerial", "6000" }, { "factory.SubBoardCode", "33" }, { "factory.SubBoardRevision", "1" },
            { "factory.SubBoardSerial", "7000" }, { "factory.HeadNumber", "1" },
            { "factory.Head0.HeadType", "CMOS" }, { "factory.Head0.Width", "640" }, { "factory.Head0.Height", "480" },
            { "device_type", "3" }, { "system_version", "Nautilus OS 2.1" }, { "inputs", "4" }, { "outputs", "4" },
            { "core_version", "3.2.1" }, { "product_name", "demo.prg" }, { "program_status", "1" },
            { "channels", "1" }, { "channel_width", "640" }, { "channel_height", "480" }, { "channel_model", "CAM-640" },
            { "temperature", "41.5" }, { "cpu_load", "12.5" }, { "input_bits", "0" }, { "output_bits", "0" },
        };

        readonly Dictionary<string, string> values = new Dictionary<string, string>(Defaults);

        public string Folder { get; private set; }

        public DateTime StartTime { get; private set; }

        public Device(IDictionary<string, string> settings, string dataRoot)
        {
            foreach (var pair in settings) values[pair.Key] = pair.Value;
            if (!values.ContainsKey("factory.DeviceCode")) values["factory.DeviceCode"] = Get("device_code");
            if (!values.ContainsKey("eth0.ip")) values["eth0.ip"] = Ip;
            if (!values.ContainsKey("eth0.mac")) values["eth0.mac"] = Get("mac");
            Folder = Path.Combine(dataRoot, Ip);
            Directory.CreateDirectory(Folder);
            StartTime = DateTime.UtcNow;
        }

        public string Ip => Get("ip");

        public IEnumerable<KeyValuePair<string, string>> All
        {
            get { lock (values) return values.OrderBy(p => p.Key).ToList(); }
        }

        public string Get(string key)
        {
            lock (values) return values.TryGetValue(key, out var v) ? v : "";
        }

        public int GetInt(string key) => int.TryParse(Get(key), out var v) ? v : 0;

        public void Set(string key, string value)
        {
            lock (values) values[key] = value;
        }

        public IEnumerable<string> Interfaces => Get("interfaces").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        public void Reboot()
        {
            StartTime = DateTime.UtcNow;
        }

        /// <summary>A file of the device's folder; only the name part of the given path counts.</summary>
        public string FilePath(string name) => Path.Combine(Folder, Path.GetFileName(name ?? ""));

        /// <summary>Reads the [device] sections of a settings file.</summary>
        public static List<Device> Load(string settingsFile, string dataRoot)
        {
            var devices = new List<Device>();
            Dictionary<string, string> section = null;
            foreach (var raw in File.ReadAllLines(settingsFile).Concat(new[] { "[end]" }))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("["))
                {
                    if (section != null) devices.Add(new Device(section, dataRoot));
                    section = line == "[device]" ? new Dictionary<string, string>() : null;
                    continue;
                }
                int eq = line.IndexOf('=');
                if (section != null && eq > 0) section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return devices;
        }
    }
}
