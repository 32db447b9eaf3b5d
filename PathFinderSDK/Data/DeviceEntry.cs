/*
 * Builds a device record from the native discovery structure, and optionally from a device-info
 * structure, turning versions, times and the first application into strings. Both filling
 * constructors catch any exception and only print it, so a failure leaves a partly filled object
 * and never reaches the caller. Client creates these from discovery results and in GetConfigData.
 * It later reads Ip, Tcp and MacAddress to choose how to connect. Only some properties call
 * NotifyPropertyChanged when set; the rest are plain auto-properties.
 */
namespace PathFinderSDK.Data
{
    using System;
    using System.Text;

    using NautilusDiscovery;

    using PathFinderSDK.Models;
    using PathFinderSDK.Utils;

    public class DeviceEntry : ModelBase
    {
        #region Constructors and Destructors

        public DeviceEntry()
        {
        }

        /// <summary>
        /// Fills only the discovery fields, leaving the version, time and camera fields at their
        /// defaults. Client.Discover uses this constructor for each device it finds.
        /// </summary>
        public DeviceEntry(Wrapper_MidedorClient_struct.DiscoveryDev_T device)
        {
            try
            {
                Exceptions.ThrowOnNull(device, "null device");
                Ip = device.IP_addr;
                NetBiosName = device.NetBiosName;
                MacAddress = device.MAC_addr;
                DeviceCode = device.DeviceCode;
                SerialNumber = (UInt32)device.SerialNumber;
                MachineCode = device.MachineCode;
                // Only the first application is kept; see GetApplication for the text format.
                this.Application = GetApplication(device.ApplicationName, device.ApplicationCount);
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to init device entry: " + e.Message);
            }
        }

        /// <summary>
        /// Takes the same discovery fields as the other constructor, plus the device-info data. The
        /// assignments run in order inside one try, so an exception part way through leaves every
        /// later field at its default.
        /// </summary>
        public DeviceEntry(Wrapper_MidedorClient_struct.DiscoveryDev_T device, Wrapper_MidedorClient_struct.DeviceInfo_T deviceInfo, int cameraError)
        {
            try
            {
                Exceptions.ThrowOnNull(device, "null device");
                Ip = device.IP_addr;
                NetBiosName = device.NetBiosName;
                MacAddress = device.MAC_addr;
                DeviceCode = device.DeviceCode;
                SerialNumber = (UInt32)device.SerialNumber;
                MachineCode = device.MachineCode;
                this.Application = GetApplication(device.ApplicationName, device.ApplicationCount);

                this.BootVersion = deviceInfo.BootVersion;
                this.DriverVersion = deviceInfo.DriverVersion;
                this.FileSystemVersion = deviceInfo.FileSystemVersione;
                this.FpgaCount = deviceInfo.FpgaCount;
                // The FPGA version array becomes one comma-joined string; see GetFpgaVersion.
                this.FpgaVersion = this.GetFpgaVersion(deviceInfo.FpgaVersion);
                this.ImageVersion = deviceInfo.ImageVersione;
                this.KernelVersion = deviceInfo.KernelVersione;
                // Times are stored as formatted text, not as date values, so they can't be
                // compared or sorted as times.
                this.LocalTime = GetTimeString(deviceInfo.localTime);
                this.SystemTime = GetTimeString(deviceInfo.systemTime);
                this.TimeZone = deviceInfo.timeZone;
                this.UpTime = deviceInfo.uptimeSec;
                this.CameraError = cameraError;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to init device entry: " + e.Message);
            }
        }

        /// <summary>
        /// Formats the date as day/month/year and the time as hour:min:sec:ms, with no zero
        /// padding. Hour 9, minute 5, second 0 and ms 30 give "9:5:0:30" after the date part. Any
        /// exception is returned as a "time parse error" string and does not propagate.
        /// </summary>
        private string GetTimeString(Wrapper_MidedorClient_struct.TDateTime_rev time)
        {
            try
            {
                return string.Format("{0}/{1}/{2} {3}:{4}:{5}:{6}", time.day, time.month, time.year, time.hour,
                                     time.min, time.sec, time.ms);
            }
            catch (Exception e)
            {
                return "time parse error: " + e.Message;
            }
        }

        #endregion

        #region Properties

        public bool ConfigFile { get; set; }

        public bool Missing { get; set; }

        private bool tcp;

        /// <summary>
        /// Client.OpenSync reads this flag to choose a TCP connection over a MAC-based one.
        /// </summary>
        public bool Tcp
        {
            get
            {
                return this.tcp;
            }

            set
            {
                this.tcp = value;
                this.NotifyPropertyChanged("Tcp");
            }
        }

        private string ip;

        /// <summary>
        /// May carry a port suffix. OpenSync splits on ':' and uses the part after it as the port,
        /// so "host:5000" connects to host on port 5000.
        /// </summary>
        public string Ip
        {
            get
            {
                return this.ip;
            }

            set
            {
                this.ip = value;
                this.NotifyPropertyChanged("Ip");
            }
        }

        /// <summary>
        /// The plain auto-properties from here on raise no change notification, so a bound view
        /// won't see later assignments to them.
        /// </summary>
        public string NetBiosName { get; set; }

        public string MacAddress { get; set; }

        public string DeviceCode { get; set; }

        public UInt32 SerialNumber { get; set; }

        public int MachineCode { get; set; }

        public string Application { get; set; }

        public string BootVersion { get; set; }

        public string DriverVersion { get; set; }

        public string FileSystemVersion { get; set; }

        public int FpgaCount { get; set; }

        public string FpgaVersion { get; set; }

        public string ImageVersion { get; set; }

        public string KernelVersion { get; set; }

        public string LocalTime { get; set; }

        public string SystemTime { get; set; }

        public string TimeZone { get; set; }

        public UInt32 UpTime { get; set; }

        public int CameraError { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true only when DeviceCode contains an uppercase "X", because Contains is an
        /// ordinal, case-sensitive match. A null or empty code gives false.
        /// </summary>
        public bool IsEmulator()
        {
            try
            {
                if (string.IsNullOrEmpty(this.DeviceCode)) return false;
                return this.DeviceCode.Contains("X");
            }
            catch (Exception e)
            {
                Console.WriteLine("failed on IsEmulator: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Appends every element followed by a comma, the last one included, so {3, 7} gives "3,7,"
        /// and an empty array gives an empty string. A null array throws inside the try and yields
        /// null.
        /// </summary>
        private string GetFpgaVersion(int[] version)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                for (int a = 0; a < version.Length; a++)
                {
                    builder.Append(version[a] + ",");
                }
                return builder.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Describes only element 0, as "name [status]", with the APP_STATUS_ prefix stripped from
        /// the status text. A count of 0 returns "No application" without touching the array. A
        /// positive count with a null or empty array throws and returns null.
        /// </summary>
        private string GetApplication(Wrapper_MidedorClient_struct.AppDesc_T[] ApplicationName, int applicationCount)
        {
            try
            {
                if (applicationCount == 0) return "No application";
                return string.Format("{0} [{1}]", ApplicationName[0].ApplicationName,
                                     ApplicationName[0].AppStatus.ToString().Replace("APP_STATUS_", string.Empty));
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to : " + e.Message);
                return null;
            }
        }

        #endregion

        private bool selected;
        private string updateStatus;

        /// <summary>
        /// Selected, UpdateStatus and Booting notify on every set, even when the value doesn't
        /// change.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set 
            { 
                selected = value;
                NotifyPropertyChanged("Selected");
            }
        }

        public bool Manual
        {
            get; set;
        }

        public string UpdateStatus
        {
            get
            { return this.updateStatus; }
            set
            { this.updateStatus = value;
                this.NotifyPropertyChanged("UpdateStatus"); }
        }

        private bool booting;
        public bool Booting
        {
            get { return this.booting; }
            set { this.booting = value;
                this.NotifyPropertyChanged("Booting"); }
        }
    }
}
