/*
 * Keeps the list of found devices, the selected one and the configuration read from it, and
 * carries out the device actions through one SDK Client instance. Setting SelectedDevice starts
 * GetInfo, which reads the configuration on a worker thread and applies it only if that device is
 * still selected. Each bulk action takes the selected or checked devices on the calling thread.
 * Then, on a worker thread, it reads each device's current configuration, overlays the requested
 * values, writes it back and records the outcome in the device's UpdateStatus. INI files are
 * loaded from a JSON list and uploaded over NTCP, and SaveToFiles and RestoreFiles round-trip the
 * shown state through JSON files in the data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using PathFinder3.Data;
using PathFinder3.Utils;
using PathFinderSDK.Data;
using PathFinderSDK.Model;
using Ralvinex.NTCP;
using Ralvinex.Tracer;

namespace PathFinder3.Models
{
    /// <summary>
    /// The devices found on the network, the selected one with its configuration, and every action
    /// on them; the work is done by the SDK client (discovery and configuration) and over NTCP.
    /// </summary>
    public class DevicesModel : ModelBase
    {
        // Singleton
        public static DevicesModel Inst = new DevicesModel();

        /// <summary>
        /// The folder is not created here; ConfigurationsDirectory and MockFile create their own
        /// subfolders, and Directory.CreateDirectory also creates this parent.
        /// </summary>
        public static readonly string DataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PathFinder3");

        private List<DeviceEntry> devices = new List<DeviceEntry>();
        private DeviceEntry selectedDevice;
        private ConfigData config;
        private List<NameValueData> deviceInfoList;
        private NetworkItem selectedNetwork;
        private List<FileEntry> configurations;
        private FileEntry selectedFile;
        private bool searching;

        public DevicesModel()
        {
            // Client is set only here, and UpdaterModel subscribes to this instance's
            // PropertyChanged when it is constructed.
            Client = new Client();
        }

        public Client Client { get; private set; }

        public List<DeviceEntry> Devices
        {
            get { return devices; }
            // A null list becomes an empty one, so CheckSelection, Checked and Search can
            // enumerate Devices without a null check; "Filtered" is raised as well so that
            // bindings on that name read the list again.
            set { devices = value ?? new List<DeviceEntry>(); NotifyPropertyChanged("Devices"); NotifyPropertyChanged("Filtered"); }
        }

        /// <summary>
        /// Selecting a device reads its configuration.
        /// </summary>
        public DeviceEntry SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                NotifyPropertyChanged("SelectedDevice");
                // GetInfo is started but not awaited. Setting null only clears the selection:
                // Config, DeviceInfoList and SelectedNetwork keep the last device's values.
                if (value != null)
                    GetInfo();
            }
        }

        public ConfigData Config
        {
            get { return config; }
            set { config = value; NotifyPropertyChanged("Config"); }
        }

        public List<NameValueData> DeviceInfoList
        {
            get { return deviceInfoList; }
            set { deviceInfoList = value; NotifyPropertyChanged("DeviceInfoList"); }
        }

        public NetworkItem SelectedNetwork
        {
            get { return selectedNetwork; }
            set { selectedNetwork = value; NotifyPropertyChanged("SelectedNetwork"); }
        }

        /// <summary>
        /// The configuration files loaded in the INI tab.
        /// </summary>
        public List<FileEntry> Configurations
        {
            get { return configurations; }
            set { configurations = value; NotifyPropertyChanged("Configurations"); }
        }

        public FileEntry SelectedFile
        {
            get { return selectedFile; }
            set { selectedFile = value; NotifyPropertyChanged("SelectedFile"); }
        }

        public string ConfigurationsDirectory
        {
            get
            {
                string dir = Path.Combine(DataDirectory, "Configurations");
                // CreateDirectory does nothing when the folder exists, so every read of this
                // property makes sure the folder is there.
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public bool Searching
        {
            get { return searching; }
            set { searching = value; NotifyPropertyChanged("Searching"); }
        }

        /// <summary>
        /// True when at least one device is checked.
        /// </summary>
        public bool CheckSelection
        {
            get { return Devices.Any(x => x.Selected); }
        }

        private List<DeviceEntry> Checked
        {
            // A new list, so checking or unchecking devices after a task has taken it does not
            // change that task's targets.
            get { return Devices.Where(x => x.Selected).ToList(); }
        }

        /// <summary>
        /// Discovers the devices; the ones added by hand stay in the list.
        /// </summary>
        public async Task Search()
        {
            // A call made while a search runs returns at once, without a second discovery.
            if (Searching)
                return;
            Searching = true;
            try
            {
                // Discovery runs on a worker thread; the list is set back on the caller's (UI)
                // thread, where the views handle its change.
                var found = await Task.Run(() => Client.Discover()) ?? new List<DeviceEntry>();
                // A device added by hand is kept only when discovery returned no device with the
                // same Ip; when both exist, the discovered entry is the one kept.
                found.AddRange(Devices.Where(x => x.Manual && found.All(f => f.Ip != x.Ip)));
                Devices = found;
            }
            catch (Exception ex)
            {
                // On failure Devices is left as it was.
                TraceX.TraceError("Failed to Search: " + ex.Message);
            }
            finally
            {
                Searching = false;
            }
        }

        /// <summary>
        /// Reads the selected device's configuration and the list of its details.
        /// </summary>
        public Task GetInfo()
        {
            // The device is captured before the worker starts; the check further down compares it
            // with the selection at the time the read finishes.
            DeviceEntry device = SelectedDevice;
            return Task.Run(() =>
            {
                try
                {
                    // A null device or a null configuration throws here, and the catch below only
                    // logs it.
                    Exceptions.ThrowOnNull(device, "no selected device");
                    ConfigData data = Client.GetConfigData(device);
                    Exceptions.ThrowOnNull(data, "no configuration from " + device.Ip + ": " + Client.LastError);
                    // If another device was selected while this one was being read, the result is
                    // dropped. After quick reselections, only the read whose device is still
                    // selected updates the view.
                    if (device != SelectedDevice)
                        return;
                    // These setters run on the worker thread, so their PropertyChanged events are
                    // raised there.
                    Config = data;
                    DeviceInfoList = GetInfoList(data);
                    SelectedNetwork = data.Networks.FirstOrDefault();
                    // SelectedNautilus is raised only for devices whose Application contains
                    // "Core" (case-sensitive).
                    if (!string.IsNullOrEmpty(device.Application) && device.Application.Contains("Core"))
                        NotifyPropertyChanged("SelectedNautilus");
                }
                catch (Exception ex)
                {
                    TraceX.TraceError("Failed to GetInfo: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Builds 17 fixed rows in this order, then one row per network interface.
        /// </summary>
        private static List<NameValueData> GetInfoList(ConfigData data)
        {
            DeviceEntry d = data.Device;
            var list = new List<NameValueData>
            {
                new NameValueData("IP", d.Ip), new NameValueData("Name", d.NetBiosName),
                new NameValueData("MAC", d.MacAddress), new NameValueData("Device code", d.DeviceCode),
                new NameValueData("Serial number", d.SerialNumber), new NameValueData("Machine code", d.MachineCode),
                new NameValueData("Application", d.Application), new NameValueData("Boot version", d.BootVersion),
                new NameValueData("Image version", d.ImageVersion), new NameValueData("Kernel version", d.KernelVersion),
                new NameValueData("File system version", d.FileSystemVersion), new NameValueData("Driver version", d.DriverVersion),
                new NameValueData("FPGA version", d.FpgaVersion), new NameValueData("System time", d.SystemTime),
                new NameValueData("Local time", d.LocalTime), new NameValueData("Time zone", d.TimeZone),
                new NameValueData("Up time (s)", d.UpTime),
            };
            foreach (NetworkItem n in data.Networks)
                list.Add(new NameValueData("Network " + n, string.Format("{0}/{1} gateway {2}{3}", n.Ip, n.NetMask, n.Gateway, n.Dhcp ? " DHCP" : "")));
            return list;
        }

        /// <summary>
        /// Reboots the selected device.
        /// </summary>
        public Task<bool> Reboot()
        {
            DeviceEntry device = SelectedDevice;
            // With no selected device the task yields false through TraceX.ReturnFalse.
            return Task.Run(() => device != null ? Client.Reboot(device) : TraceX.ReturnFalse("no selected device to reboot"));
        }

        /// <summary>
        /// Writes the selected network interface to the selected device.
        /// </summary>
        public Task<bool> UpdateSelectedNetwork()
        {
            DeviceEntry device = SelectedDevice;
            NetworkItem network = SelectedNetwork;
            return Task.Run(() =>
            {
                // A null device or network is passed to the client as is.
                bool ok = Client.SetNetworkInterface(device, network);
                // Reloads the device selected at this moment, which may differ from the one that
                // was updated; the reload is not awaited.
                if (ok) GetInfo();
                // ReturnFalse runs only when ok is false, because of the short-circuit.
                return ok || TraceX.ReturnFalse("failed to update the network of " + (device == null ? "no device" : device.Ip));
            });
        }

        /// <summary>
        /// Gives the checked devices' interface of the selected network's name the selected
        /// network's settings; with a base IP they are numbered from it, in list order.
        /// </summary>
        public Task UpdateNetworks(string baseIP)
        {
            NetworkItem template = SelectedNetwork;
            var targets = Checked;
            return Task.Run(() =>
            {
                // Nothing in this task catches exceptions, so a null template or a bad baseIP
                // faults the returned task before any device is changed.
                Exceptions.ThrowOnNull(template, "no selected network");
                uint next = 0;
                if (baseIP != null)
                    next = ToNumber(IPAddress.Parse(baseIP));
                foreach (DeviceEntry device in targets)
                {
                    ConfigData data = Client.GetConfigData(device);
                    // The interface to change is matched by Name; a device whose configuration
                    // could not be read is treated like one without that interface.
                    NetworkItem network = data == null ? null : data.Networks.FirstOrDefault(n => n.Name == template.Name);
                    // A skipped device does not consume an address. For example, with three
                    // checked devices and the second lacking the interface, the first gets the
                    // base address and the third gets base + 1.
                    if (network == null)
                    {
                        TraceX.TraceError("no network " + template + " on " + device.Ip);
                        continue;
                    }
                    network.NetMask = template.NetMask;
                    network.Gateway = template.Gateway;
                    network.Dhcp = template.Dhcp;
                    network.ConfigWifi = template.ConfigWifi;
                    // The Wi-Fi details are copied only when the template enables Wi-Fi; otherwise
                    // the device keeps its own SSID and password, with ConfigWifi set to false.
                    if (template.ConfigWifi)
                    {
                        network.SSID = template.SSID;
                        network.WifiPassword = template.WifiPassword;
                        network.WifiMode = template.WifiMode;
                        network.WifiChannel = template.WifiChannel;
                    }
                    if (baseIP != null)
                        network.Ip = ToAddress(next++).ToString();
                    device.UpdateStatus = Client.SetNetworkInterface(device, network) ? "Network updated" : "Network failed";
                }
            });
        }

        private static uint ToNumber(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static IPAddress ToAddress(uint n)
        {
            // The inverse of ToNumber; each byte cast keeps the low 8 bits of the shifted value.
            return new IPAddress(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n });
        }

        /// <summary>
        /// Writes the given fields of the factory data to the selected device, or to the checked
        /// ones; the device's other fields keep their values. Names are properties of FactoryData,
        /// or "HeadN_" and a property of head N.
        /// </summary>
        public Task UpdateFactorySettings(FactoryData data, bool multiples, string[] fields)
        {
            // The targets are taken on the caller's thread; a null SelectedDevice is dropped by
            // the filter in the loop.
            var targets = multiples ? Checked : new List<DeviceEntry> { SelectedDevice };
            return Task.Run(() =>
            {
                // There is no catch here either, so null data or fields fault the returned task.
                Exceptions.ThrowOnNull(data, "no factory data");
                Exceptions.ThrowOnNull(fields, "no factory fields");
                foreach (DeviceEntry device in targets.Where(x => x != null))
                {
                    ConfigData current = Client.GetConfigData(device);
                    if (current == null || current.Factory == null)
                    {
                        TraceX.TraceError("no factory data from " + device.Ip);
                        continue;
                    }
                    FactoryData factory = current.Factory;
                    // Names that are not properties of FactoryData, such as the "HeadN_" ones,
                    // find no property and are skipped.
                    CopyFields(data, factory, fields);
                    // Heads are paired by index up to the shorter of the two lists; any extra
                    // heads on either side are left unchanged.
                    for (int i = 0; i < factory.Heads.Count && i < data.Heads.Count; i++)
                    {
                        string prefix = "Head" + i + "_";
                        // For head 1, "Head1_Gain" becomes "Gain". "Head10_Gain" does not match
                        // the prefix "Head1_", because the sixth character differs.
                        CopyFields(data.Heads[i], factory.Heads[i], fields.Where(x => x.StartsWith(prefix)).Select(x => x.Substring(prefix.Length)));
                    }
                    device.UpdateStatus = Client.SetFactoryParams(device, factory) ? "Factory updated" : "Factory failed";
                }
                // The view is reloaded only if the current selection was among the targets; Wait
                // blocks this worker until that reload ends.
                if (targets.Contains(SelectedDevice))
                    GetInfo().Wait();
            });
        }

        private static void CopyFields(object from, object to, IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                // The property is looked up on the source's type and set on the destination, so
                // both must be of one type, as they are in both calls above. Unknown or read-only
                // names are ignored.
                PropertyInfo p = from.GetType().GetProperty(name);
                if (p != null && p.CanWrite)
                    p.SetValue(to, p.GetValue(from));
            }
        }

        /// <summary>
        /// Loads a configuration set: a JSON list of files, each with a Name and a Content.
        /// </summary>
        public bool LoadConfigurationFromFile(string fileName)
        {
            try
            {
                Exceptions.ThrowOnMissingFile(fileName, "configuration file not found");
                // JavaScriptSerializer maps the JSON Name and Content onto FileEntry; a null
                // Content becomes an empty string through the setter.
                var files = new JavaScriptSerializer().Deserialize<List<FileEntry>>(File.ReadAllText(fileName));
                // A null result or an empty list is rejected, and the files shown before stay
                // loaded.
                Exceptions.ThrowOnFalse(files != null && files.Count > 0, "no file in " + fileName);
                Configurations = files;
                SelectedFile = files[0];
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to LoadConfigurationFromFile: " + ex.Message);
            }
        }

        /// <summary>
        /// Uploads the selected file to the selected device, or to the checked ones, over NTCP.
        /// </summary>
        public void SaveConfiguration()
        {
            // This method has no catch, so its exceptions reach the caller.
            Exceptions.ThrowOnNull(SelectedFile, "no selected file");
            // Multiples is read from ApplicationModel here, whereas UpdateFactorySettings receives
            // it as a parameter.
            var targets = ApplicationModel.Inst.Multiples ? Checked : new List<DeviceEntry> { SelectedDevice };
            foreach (DeviceEntry device in targets)
            {
                Exceptions.ThrowOnNull(device, "no device to upload to");
                using (var host = new NtcpHost())
                {
                    // Anything after a ':' in Ip is dropped, and the connection always uses
                    // NtcpHost.PORT.
                    host.Connect(device.Ip.Split(':')[0], NtcpHost.PORT);
                    // The text is sent as UTF-8; GetBytes writes no byte-order mark.
                    var write = new FileCommand
                    {
                        Operation = FileCommand.Operations.WRITE,
                        Filename = SelectedFile.Name,
                        File = new MemoryStream(Encoding.UTF8.GetBytes(SelectedFile.Content)),
                    };
                    var reply = write.Send(host, 3000);
                    // The first failed upload throws and ends the loop, so the devices after it
                    // are not written, while the earlier ones keep the new file.
                    Exceptions.ThrowOnFalse(!reply.IsError(), "upload to " + device.Ip + " failed: " + reply.ErrorMessage());
                }
            }
        }

        private string MockFile(string name)
        {
            string dir = Path.Combine(DataDirectory, "Mock");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Writes the devices and the configuration shown to mock files.
        /// </summary>
        public bool SaveToFiles()
        {
            try
            {
                var js = new JavaScriptSerializer();
                // A null Config is written as JSON null, and RestoreFiles then clears the
                // configuration views.
                File.WriteAllText(MockFile("devices.json"), js.Serialize(Devices));
                File.WriteAllText(MockFile("config.json"), js.Serialize(Config));
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to SaveToFiles: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows again the devices and the configuration written by SaveToFiles.
        /// </summary>
        public bool RestoreFiles()
        {
            try
            {
                var js = new JavaScriptSerializer();
                // A null list read back becomes an empty one through the setter.
                Devices = js.Deserialize<List<DeviceEntry>>(File.ReadAllText(MockFile("devices.json")));
                ConfigData data = js.Deserialize<ConfigData>(File.ReadAllText(MockFile("config.json")));
                // The field is set directly so that the setter does not start GetInfo against the
                // network. A configuration without a Device throws here, and the method returns
                // false with Devices already replaced.
                selectedDevice = data == null ? null : Devices.FirstOrDefault(x => x.Ip == data.Device.Ip);
                NotifyPropertyChanged("SelectedDevice");
                Config = data;
                DeviceInfoList = data == null ? null : GetInfoList(data);
                SelectedNetwork = data == null ? null : data.Networks.FirstOrDefault();
                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to RestoreFiles: " + ex.Message);
            }
        }
    }
}
