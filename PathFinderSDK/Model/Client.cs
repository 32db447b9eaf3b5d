/*
 * Drives the native client wrapper for one device at a time: discovery, reading its configuration,
 * uploading an update, rebooting, and writing network or factory settings. Each device operation
 * opens its own handle through OpenSync or OpenMac, makes its native call and closes the handle in
 * a finally block, so no connection survives between calls. Shared settings (LocalIp, Port, the
 * timeouts, SafeBoot, CommitBoot) must be set before the call that uses them. Failures are caught
 * and turned into null or false. LastError, CameraError and Activity remain as state a bound view
 * can observe.
 */
namespace PathFinderSDK.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NautilusDiscovery;

    using PathFinderSDK.Data;
    using PathFinderSDK.Models;
    using PathFinderSDK.Utils;

    using Ralvinex.Tracer;

    public class Client : ModelBase
    {
        #region Constructors and Destructors

        /// <summary>
        /// Defaults used when the caller sets nothing. DiscoveryTimeout is not set here and stays 0
        /// unless assigned.
        /// </summary>
        public Client()
        {
            LocalIp = "0.0.0.0";
            this.Port = 42000;
            this.DeviceSize = 20;
            this.ConnectionTimeout = 3000;
            this.KeepaliveTimeout = 3000;
        }

        #endregion

        #region Properties

        public string LocalIp { get; set; }

        public int Port { get; set; }

        public int DiscoveryTimeout { get; set; }

        public int ConnectionTimeout { get; set; }

        public int DeviceSize { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null when the native call reports a non-zero result or gives no array. Otherwise
        /// it returns entries built with the discovery-only DeviceEntry constructor, and an empty
        /// array gives an empty list.
        /// </summary>
        public virtual List<DeviceEntry> Discover()
        {
            try
            {
                this.Activity = "Searching devices ...";

                // An empty filter array is passed, so no filter entries are sent.
                Wrapper_MidedorClient_struct.DiscoveyFilter_T[] filter = new Wrapper_MidedorClient_struct.DiscoveyFilter_T[0];
                Wrapper_MidedorClient_struct.DiscoveryDev_T[] devices;
                int res = Wrapper_MidedorClient.MidedorClient_Discovery(this.LocalIp, this.Port, this.DiscoveryTimeout, filter, out devices, this.DeviceSize);
                if (res != 0)
                {
                    Console.WriteLine("failed on discovery, error: " + res);
                    return null;
                }

                if (devices == null)
                {
                    return null;
                }

                return devices.Select(x => new DeviceEntry(x)).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to discover: " + e.Message);
                return null;
            }
            finally
            {
                // Runs on every path, including the early null returns, so Activity never keeps
                // the searching text.
                this.Activity = null;
            }
        }

        /// <summary>
        /// Opens a handle for one device. On any failure it sets LastError, traces the message and
        /// returns IntPtr.Zero. Callers must check for Zero before using the handle and must close
        /// any non-zero handle.
        /// </summary>
        private IntPtr OpenSync(DeviceEntry entry, bool forceTcp = false)
        {
            try
            {
                Exceptions.ThrowOnNull(entry, "no entry");
                Exceptions.ThrowOnEmptyString(this.LocalIp, "no local ip");
                Exceptions.ThrowOnEmptyString(entry.Ip, "no entry ip");

                IntPtr handle = IntPtr.Zero;
                bool tcp = entry.Tcp;
                // forceTcp overrides the entry's own Tcp flag; the two-argument SetFactoryParams
                // passes it as true.
                if (forceTcp) tcp = true;
                // An Ip of "host:5000" yields host and port 5000; without a colon, Port is used. A
                // non-numeric suffix makes Int32.Parse throw, which ends in Zero.
                var arr = entry.Ip.Split(':');
                var ip = arr[0];
                int port = Port;
                if (arr.Length > 1) port = Int32.Parse(arr[1]);
                if (tcp)
                {
                    handle = Wrapper_MidedorClient.MidedorClient_OpenTCP(this.LocalIp, ip, port, this.ConnectionTimeout, this.KeepaliveTimeout);
                }
                else
                {
                    // The MAC path ignores the parsed host and port, because OpenMac uses LocalIp,
                    // Port and the entry's MacAddress.
                    handle = OpenMac(entry);
                }

                Exceptions.ThrowOnFalse(handle != IntPtr.Zero, "failed to open: " + entry.Ip);

                return handle;
            }
            catch (Exception e)
            {
                this.LastError = "Connection failed!";
                TraceX.TraceError("Failed to connect: " + e.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Still requires a non-empty Ip even though only MacAddress is sent, so an entry with a
        /// MAC but no Ip fails here.
        /// </summary>
        private IntPtr OpenMac(DeviceEntry entry)
        {
            try
            {
                Exceptions.ThrowOnNull(entry, "no entry");
                Exceptions.ThrowOnEmptyString(this.LocalIp, "no local ip");
                Exceptions.ThrowOnEmptyString(entry.Ip, "no entry ip");

                IntPtr handle = IntPtr.Zero;
                handle = Wrapper_MidedorClient.MidedorClient_OpenSingleMAC(this.LocalIp, this.Port, entry.MacAddress, this.ConnectionTimeout);
                Exceptions.ThrowOnFalse(handle != IntPtr.Zero, "failed to open: " + entry.Ip);

                return handle;
            }
            catch (Exception e)
            {
                this.LastError = "Connection failed!";
                TraceX.TraceError("Failed to connect: " + e.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads device info over a fresh connection and builds a ConfigData from it. Returns null
        /// when the connection or the native read fails, with the reason left in LastError or on
        /// the console.
        /// </summary>
        public virtual ConfigData GetConfigData(DeviceEntry device)
        {
            IntPtr handle = IntPtr.Zero;

            try
            {
                Exceptions.ThrowOnNull(device, "no device");
                this.Activity = "Connection establish with device " + device.Ip;
                handle = this.OpenSync(device);
                if (handle == IntPtr.Zero) return null;

                Wrapper_MidedorClient_struct.DiscoveryDev_T dev = new Wrapper_MidedorClient_struct.DiscoveryDev_T();
                Wrapper_MidedorClient_struct.DeviceInfo_T info = new Wrapper_MidedorClient_struct.DeviceInfo_T();
                int cameraError = 0;
                // cameraError is received by reference and passed on to the new DeviceEntry, not
                // to this.CameraError.
                int res = Wrapper_MidedorClient.MidedorClient_GetDeviceInfo(handle, out dev, out info, ref cameraError);
                if (res != 0)
                {
                    LastError = "Connection failed!";
                    TraceX.TraceError("failed to get device info, error is: " + res);
                    return null;
                }

                ConfigData config = new ConfigData();

                config.Device = new DeviceEntry(dev, info, cameraError);

                int networkCount = info.Interfaces_count;
                // Reads Interfaces_count entries from info.Interfaces. A count larger than the
                // array throws and makes the whole method return null.
                for (int a = 0; a < networkCount; a++)
                {
                    config.Networks.Add(new NetworkItem(info.Interfaces[a]));
                }

                // Two separate objects are built from the same struct, so edits made to Factory
                // leave OriginalFactory as read from the device.
                config.Factory = new FactoryData(info.FactoryParams);
                config.OriginalFactory = new FactoryData(info.FactoryParams);

                return config;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to get config data: " + e.Message);
                return null;
            }
            finally
            {
                this.Activity = null;

                // Close is skipped when OpenSync returned Zero, since there is no handle to
                // release.
                if (handle != IntPtr.Zero)
                {
                    int res = Wrapper_MidedorClient.MidedorClient_Close(ref handle);
                    if (res != 0)
                    {
                        Console.WriteLine("failed to close: " + res);
                    }
                }
            }
        }

        private string lastError;

        /// <summary>
        /// ultimo errore sul sistema di gestioen della lettura config
        /// </summary>
        public string LastError
        {
            get { return lastError; }
            // Each set also writes the value to the console.
            set
            {
                lastError = value;
                NotifyPropertyChanged("LastError");
                System.Console.WriteLine(value);
            }
        }


        /// <summary>
        /// Blocks the calling thread until the update reports done or an error, returning true on
        /// done and false on any exception. It does not go through OpenSync. It passes LocalIp,
        /// device.Ip and Port straight to the update start call, so the entry's Tcp flag is not
        /// used.
        /// </summary>
        public virtual bool UpdateGpg(DeviceEntry device, byte[] gpgBytes, bool keepCurrentSetting = true)
        {
            try
            {
                // Progress is reset at the start of each call, so text and percentage from an
                // earlier update don't carry over.
                this.GpgProgressText = string.Empty;
                this.GpgProgressPercentage = 0;

                Exceptions.ThrowOnNull(device, "no device");
                this.Activity = "Updating gpg: " + device.Ip;
                this.UpdatingGpg = true;

                IntPtr handle = Wrapper_MidedorClient.MidedorClientUpdate_Start(LocalIp, device.Ip, Port, ConnectionTimeout, null, gpgBytes, keepCurrentSetting);
                Exceptions.ThrowOnFalse(handle != IntPtr.Zero, "failed to get reply on client update");
                while (true)
                {
                    // Polls about ten times a second.
                    System.Threading.Thread.Sleep(100);
                    bool complete = false;
                    bool done = false;
                    Wrapper_MidedorClient_struct.UpdateInfo_T updateInfo = new Wrapper_MidedorClient_struct.UpdateInfo_T();
                    Wrapper_MidedorClient.MidedorClientUpdate_GetProgress(handle, out complete, out done,out updateInfo);
                    // The loop stops on done, or once an error reported in updateInfo has been shown,
                    // which makes the method return false; complete is read and not used.
                    if (done) break;

                        // Keeps the percentage from going down: if the device reports 40 after 55,
                        // 40 is ignored and 55 stays.
                        if (updateInfo.progress_value > this.GpgProgressPercentage)
                    {
                        this.GpgProgressPercentage = updateInfo.progress_value;   
                    }

                    if (!string.IsNullOrEmpty(updateInfo.progress_string))
                    {
                        // Each non-empty progress message is appended as a new line, so
                        // GpgProgressText grows for the whole update.
                        this.GpgProgressText += updateInfo.progress_string + Environment.NewLine;
                    }

                    // A non-zero error code throws and leaves the loop, so the method returns
                    // false. The check runs after the progress of the same poll has been recorded.
                    Exceptions.ThrowOnError(updateInfo.error, "gpg error: " + updateInfo.error_description);
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to write gpg: " + e.Message);
                return false;
            }
            finally
            {
                // UpdatingGpg returns to false on success and failure alike.
                this.UpdatingGpg = false;
                this.Activity = null;
            }
        }


        private bool updatingGpg;
        private int gpgProgressPercentage;
        private string gpgProgressText;


        public bool UpdatingGpg
        {
            get { return this.updatingGpg; }
            set { this.updatingGpg = value;
                this.NotifyPropertyChanged("UpdatingGpg"); }
        }
        public int GpgProgressPercentage
        {
            get { return this.gpgProgressPercentage; }
            set { this.gpgProgressPercentage = value;
                this.NotifyPropertyChanged("GpgProgressPercentage"); }
        }
        public string GpgProgressText
        {
            get { return this.gpgProgressText; }
            set { this.gpgProgressText = value;
                this.NotifyPropertyChanged("GpgProgressText"); }
        }

        /// <summary>
        /// Uses the current SafeBoot and CommitBoot values, so set them before calling. Returns
        /// true only when the native reboot result is 0.
        /// </summary>
        public virtual bool Reboot(DeviceEntry device)
        {
            IntPtr handle = IntPtr.Zero;
            try
            {
                Exceptions.ThrowOnNull(device, "no device to reboot");
                this.Activity = "Async reboot: " + device.Ip;
                handle = this.OpenSync(device);
                Exceptions.ThrowOnFalse(handle != IntPtr.Zero, "failed to connect");

                int cameraError = 0;
                int res = Wrapper_MidedorClient.MidedorClient_Reboot(handle, this.SafeBoot, this.CommitBoot, ref cameraError);
                // Stored before the result check, so CameraError holds the device's value even
                // when the reboot call fails.
                this.CameraError = cameraError;
                Exceptions.ThrowOnFalse(res == 0, "failed to reboot, res: " + res);

                return true;
            }
            catch (Exception e)
            {
                this.LastError = "failed to reboot: " + e.Message;
                Console.WriteLine(this.lastError);
                return false;
            }
            finally
            {
                // Activity is cleared on every path, also when the connect failed.
                this.Activity = null;
                if (handle != IntPtr.Zero)
                {
                    if (Wrapper_MidedorClient.MidedorClient_Close(ref handle) != 0)
                    {
                        Console.WriteLine("failed to close");
                    }
                }
            }
        }

        /// <summary>
        /// Always connects by MAC through OpenMac, whatever the entry's Tcp flag says.
        /// </summary>
        public virtual bool SetNetworkInterface(DeviceEntry device, NetworkItem network)
        {
            IntPtr handle = IntPtr.Zero;
            int cameraError = 0;

            try
            {
                this.Activity = "Setting network interface...";
                Exceptions.ThrowOnNull(device, "no device to set interface");
                Exceptions.ThrowOnNull(network, "no network data");

                // The structure is built before connecting, so if GetStructure throws, no handle
                // has been opened yet.
                Wrapper_MidedorClient_struct.Interfaces_T inter = network.GetStructure();

                handle = OpenMac(device);
                Exceptions.ThrowOnFalse(handle != IntPtr.Zero, "failed to connect");
                int res = Wrapper_MidedorClient.MidedorClient_SetInterface(handle, inter, ref cameraError);
                this.CameraError = cameraError;
                Exceptions.ThrowOnFalse(res == 0, "failed to set interface");

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to set interface: " + e.Message);
                return false;
            }
            finally
            {
                this.Activity = null;
                if (handle != IntPtr.Zero)
                {
                    if (Wrapper_MidedorClient.MidedorClient_Close(ref handle) != 0)
                    {
                        Console.WriteLine("failed to close");
                    }
                }
            }
        }

        /// <summary>
        /// Forces a TCP connection through OpenSync, regardless of the entry's Tcp flag. On failure
        /// LastError records the native result and camera error. Both stay 0 when the failure comes
        /// before the native call: a failed connection gives "failed to set factory params: 0, 0".
        /// </summary>
        public virtual bool SetFactoryParams(DeviceEntry device, FactoryData factory)
        {
            IntPtr handle = IntPtr.Zero;
            int cameraError = 0;
            int res = 0;

            try
            {
                handle = this.OpenSync(device,true);
                Exceptions.ThrowOnFalse(handle != IntPtr.Zero, "failed to connect");

                Wrapper_MidedorClient_struct.DeviceFactoryParam_T factoryParam = factory.GetFactoryParams();
                res = Wrapper_MidedorClient.MidedorClient_SetFactoryParameter(handle, factoryParam, ref cameraError);
                Exceptions.ThrowOnFalse(res == 0, "failed on set factory params");
                return true;
            }
            catch (Exception e)
            {
                LastError = string.Format("failed to set factory params: {0}, {1}", res,cameraError);
                Console.WriteLine("failed to set factory params: " + e.Message);
                return false;
            }
            finally
            {
                // Activity is cleared only when a handle was opened; this method itself never sets
                // Activity.
                if (handle != IntPtr.Zero)
                {
                    this.Activity = null;
                    res = Wrapper_MidedorClient.MidedorClient_Close(ref handle);
                    if (res != 0)
                    {
                        Console.WriteLine("failed to close");
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, it connects with the entry's own Tcp flag. It sets no
        /// LastError of its own, so LastError only holds what OpenSync may have set.
        /// </summary>
        public bool SetFactoryParams(DeviceEntry device, FactoryData factory, Dictionary<string, BoolField> FactoryAllows)
        {
            IntPtr handle = IntPtr.Zero;

            try
            {
                handle = this.OpenSync(device);
                Exceptions.ThrowOnFalse(handle != IntPtr.Zero, "failed to connect");

                Wrapper_MidedorClient_struct.DeviceFactoryParam_T factoryParam = factory.GetFactoryParams();

                int cameraError = 0;
                int res = Wrapper_MidedorClient.MidedorClient_SetFactoryParameter(handle, factoryParam, ref cameraError);
                Exceptions.ThrowOnFalse(res == 0, "failed on set factory params");
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("failed to set factory params: " + e.Message);
                return false;
            }
            finally
            {
                if (handle != IntPtr.Zero)
                {
                    this.Activity = null;
                    if (Wrapper_MidedorClient.MidedorClient_Close(ref handle) != 0)
                    {
                        Console.WriteLine("failed to close");
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Text of the operation in progress. Most device operations set it at the start and clear
        /// it to null when they finish.
        /// </summary>
        private string activity;
        public string Activity
        {
            get { return this.activity; }
            set { this.activity = value;
                this.NotifyPropertyChanged("Activity"); }
        }
        
        /// <summary>
        /// Passed unchanged to the native reboot call, as is CommitBoot.
        /// </summary>
        public int  SafeBoot { get; set; }


        public int CommitBoot { get; set; }


        /// <summary>
        /// Reboot and SetNetworkInterface update this from the camera error their native call
        /// returns.
        /// </summary>
        public int CameraError { get; set; }

        /// <summary>
        /// Passed to the TCP open call together with ConnectionTimeout.
        /// </summary>
        public UInt32 KeepaliveTimeout { get; set; }
    }
}
