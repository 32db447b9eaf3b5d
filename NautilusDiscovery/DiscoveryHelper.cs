/*
 * Finds devices on the local network through the native client and runs single operations on one
 * device: reboot, reading its information and setting one network interface. Discovery sends from
 * a chosen local address with an application-name filter and turns the returned structures into
 * RalvinexDevice objects, dropping zero addresses and repeated IPs. Each per-device operation
 * opens a TCP connection into the shared deviceHandle field, makes one native call, turns a
 * nonzero result into error text and closes the handle in its finally block. Every operation
 * writes and clears that one field, so an instance runs one operation at a time. Failures are
 * traced and returned as false or null instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using Ralvinex.Tracer;

namespace NautilusDiscovery
{
    /// <summary>
    /// Helper Class per l'inizializzazione del Midedor
    /// </summary>
    public class DiscoveryHelper
    {
        #region Attributes
       // Porta di default del Midedor
        private const Int64 PORT_LAN_DEFAULT = 42000;
        /// <summary>
        /// Timeout x apertura connessione TCP
        /// </summary>
        private const int DEFAULT_TIMEOUT = 1000;
        /// <summary>
        /// Dimensione dell'array di discovery
        /// </summary>
        private const int DEFAULT_DEVICE_SIZE = 10;
        /// <summary>
        /// MacAddress di default quando rileva un MAC non valido
        /// </summary>
        private const string DEFAULT_MACADDRESS = "00:00:00:00:00:00";
        /// <summary>
        /// Nome del core per filtrare solo emule Nautilus
        /// </summary>
        private const string DEFAULT_CORE_NAME = "Core";
       
        /// <summary>
        /// Attrubuto della discovery
        /// </summary>
        public Boolean OnDiscovery;
        /// <summary>
        /// Oggetto del Midedor
        /// </summary>
        private IntPtr deviceHandle = IntPtr.Zero;
        #endregion

        /// <summary>
        /// Costruttore
        /// </summary>
        public DiscoveryHelper()
        {
            // OnDiscovery is a public flag written only here and in Discovery, which raises it for
            // the length of the native discovery call and lowers it on both the success and the
            // exception path.
            OnDiscovery = false;
        }

        #region Common Method

        /// <summary>
        /// Mappatura codici di errore del Midedor
        /// </summary>
        private String GetCameraError(Int32 error)
        {
            try
            {               
                // Casting an int to an enum does not check the value, so a code with no named
                // member still produces text here rather than an exception.
                CameraError cameraError = (CameraError)error;
                return cameraError.ToString();
            }
            catch (Exception ex)
            { 
               TraceX.TraceError("Failed to GetCameraError : " + ex.Message);
               // On a conversion error the text is empty, so a caller's errorMessage can be empty
               // even though the operation failed.
               return String.Empty;
            }
        }
        
        /// <summary>
        /// Open di una connessione con i device
        /// </summary>
        private bool ConnectDevice(string IpInterface, string IpAddress, int timeout)
        {
            try
            {
                // Connects on port 42000 with the caller's timeout and a fixed keep-alive argument
                // of 4000 ms; the handle stays in deviceHandle for the next native call and for
                // DisconnectDevice.
                deviceHandle = Wrapper_MidedorClient.MidedorClient_OpenTCP(IpInterface, IpAddress, ((int)PORT_LAN_DEFAULT), timeout, 4000);
                // A zero handle is how the native open reports failure; it also leaves
                // deviceHandle zero, so the callers' finally blocks skip the close.
                if (deviceHandle == IntPtr.Zero)
                {
                    return false;
                }
                return true;                
            }
            catch (Exception ex)
            {
                // Exceptions from the native call, such as the library not being found, are traced
                // here instead of reaching the caller.
                return TraceX.ReturnFalse("Failed to ConnectToDevice : " + ex.Message);
            }
        }
     
        /// <summary>
        /// Close di tutte le connessioni in corso con i device
        /// </summary>
        private bool DisconnectDevice()
        {
            try
            {
                // The Int32 result of the native close is not checked, so this method reports true
                // whenever the call returns without throwing.
                Wrapper_MidedorClient.MidedorClient_Close(ref deviceHandle);
                // The field is cleared whatever the native close left in it, so later checks
                // against IntPtr.Zero treat it as closed.
                deviceHandle = IntPtr.Zero;
                return true;                
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to DisconnectDevice : " + ex.Message);
            }
        }
        #endregion

        #region DeviceConnection
        /// <summary>
        /// Reboot soft dei device
        /// </summary>
        public Boolean RebootDevice(RalvinexDevice device, Int32 timeout, out String errorMessage)
        { 
            try
            {
                // errorMessage is assigned first so every return path leaves it set; the catch
                // block assigns it again with the exception text.
                errorMessage = string.Empty;
                // Timeouts under 1000 ms are raised to 1000: a request of 300 ms connects with
                // 1000, while 5000 is kept.
                if (timeout < DEFAULT_TIMEOUT)
                    timeout = DEFAULT_TIMEOUT;

                // On failure no handle is open, so the finally block below has nothing to close.
                if (!ConnectDevice(device.IpNetInterface, device.IPAddress, timeout))
                {
                    errorMessage = "Unable to enstabilish TPC connecion with Device";
                    return false;
                }
                Int32 cameraError = 0;
                // The two zeros go to the native safeboot and commit parameters; cameraError is
                // written by the native side when the call fails.
                Int32 result = Wrapper_MidedorClient.MidedorClient_Reboot(deviceHandle,
                    0,
                    0,
                    ref cameraError);

                if (result != 0)
                {
                    // The message comes from cameraError, not from result, which only tells
                    // success (0) from failure.
                    errorMessage = GetCameraError(cameraError);
                    return false;
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // The exception text goes to the caller, as in the other operations, and to the
                // trace.
                errorMessage = ex.Message;
                return TraceX.ReturnFalse("Failed to  RebootDevice : " + ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the returns inside try, so a handle still
                // held in deviceHandle is closed before the method returns.
                if (deviceHandle != IntPtr.Zero)                   
                    DisconnectDevice();
            }
        }


        /// <summary>
        /// Recupera le informazioni del device
        /// </summary>
        public RalvinexDeviceInfo GetDeviceInfo(RalvinexDevice device, Int32 timeout, out String errorMessage)
        {
            try
            {
                errorMessage = string.Empty;
                // Same lower bound as in RebootDevice: anything below 1000 ms becomes 1000.
                if (timeout < DEFAULT_TIMEOUT)
                    timeout = DEFAULT_TIMEOUT;

                Wrapper_MidedorClient_struct.DeviceInfo_T resultInfo = new Wrapper_MidedorClient_struct.DeviceInfo_T();
                // The wrapper assigns both out parameters, so these initial values are replaced;
                // the device structure it returns is not used afterwards.
                Wrapper_MidedorClient_struct.DiscoveryDev_T unusedDevice = new Wrapper_MidedorClient_struct.DiscoveryDev_T();

                if (!ConnectDevice(device.IpNetInterface, device.IPAddress, timeout))
                {
                    errorMessage = "Unable to enstabilish TPC connecion with Device";
                    return null;
                }

                Int32 cameraError = 0;
                // The wrapper also maps the native code 8 to 0, so a device answering with that
                // code still yields converted information here.
                Int32 result = Wrapper_MidedorClient.MidedorClient_GetDeviceInfo(
                                deviceHandle,
                                out unusedDevice,
                                out resultInfo,
                                ref cameraError);

                if (result != 0)
                {
                    errorMessage = GetCameraError(cameraError);
                    return null;
                }

                // ConvertDeviceInfo traces and returns null on its own errors, so a null result
                // here can also mean a conversion failure with errorMessage still empty.
                return ConvertDeviceInfo(resultInfo);
             }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                TraceX.TraceError("Failed to GetDeviceInfo : " + ex.Message);
                return null;
            }
            finally
            {        
                if (deviceHandle != IntPtr.Zero)
                        DisconnectDevice();
            }
        }

        #endregion

        #region Interface
        /// <summary>
        /// Converte DeviceInfo_T
        /// </summary>
        public RalvinexDeviceInfo ConvertDeviceInfo(Wrapper_MidedorClient_struct.DeviceInfo_T deviceInfo)
        {
            try
            {
                RalvinexDeviceInfo ralvinexInfo = new RalvinexDeviceInfo();
                // Only the first element of the FpgaVersion array is kept; a null or empty array
                // throws, and the catch turns the whole conversion into null.
                ralvinexInfo.FpgaVersion = deviceInfo.FpgaVersion[0];
                ralvinexInfo.ImageVersione = deviceInfo.ImageVersione;
                // ConvertInterface drops entries without a MAC address, so Interfaces may hold
                // fewer items than Interfaces_count, which is copied unchanged from the native
                // count on the next line.
                ralvinexInfo.Interfaces = ConvertInterface(deviceInfo.Interfaces);
                ralvinexInfo.Interfaces_count = deviceInfo.Interfaces_count;

                return ralvinexInfo;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("Failed to ConvertDeviceInfo : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Converte Interfaces_T
        /// </summary>
        public List<RalvinexDeviceInterface> ConvertInterface(Wrapper_MidedorClient_struct.Interfaces_T[] interfaces)
        {
            try
            {
                List<RalvinexDeviceInterface> ralvinexInterface = new List<RalvinexDeviceInterface>();
                // A null array makes foreach throw, which the catch turns into a null result
                // rather than an empty list.
                foreach (Wrapper_MidedorClient_struct.Interfaces_T _interface in interfaces)
                {
                    // Entries with a null or empty MAC address are treated as unused and left out
                    // of the list.
                    if (!String.IsNullOrEmpty(_interface.mac_addr))
                    {

                        RalvinexDeviceInterface intfce = new RalvinexDeviceInterface();
                        intfce.Gateway = _interface.gateway;
                        intfce.IpAddress = _interface.ip_addr;
                        // Any nonzero native flag means DHCP on: 1 or 2 both give true, while only
                        // 0 gives false.
                        intfce.Is_Dhcp = _interface.is_dhcp == 0 ? false : true;
                        intfce.MacAddress = _interface.mac_addr;
                        intfce.Name = _interface.name;
                        intfce.Netmask = _interface.netmask;
                        ralvinexInterface.Add(intfce);

                    }
                }

                return ralvinexInterface;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("Failed to ConvertInterface : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Converte nel formato Interfaces_T
        /// </summary>
        private Wrapper_MidedorClient_struct.Interfaces_T ReverseInterface(RalvinexDeviceInterface interfaceDevice)
        {
            try
            {

                Wrapper_MidedorClient_struct.Interfaces_T intfce = new Wrapper_MidedorClient_struct.Interfaces_T();
                intfce.name = interfaceDevice.Name;
                intfce.gateway = interfaceDevice.Gateway;
                intfce.ip_addr = interfaceDevice.IpAddress;
                // Reverse of the mapping in ConvertInterface: true is sent as 1 and false as 0.
                intfce.is_dhcp = interfaceDevice.Is_Dhcp ? 1 : 0;
                intfce.netmask = interfaceDevice.Netmask;
                intfce.mac_addr = interfaceDevice.MacAddress;

                return intfce;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("Failed to ReverseInterface : " + ex.Message);
                // The result type is a struct, so on error a default-valued Interfaces_T is
                // returned instead of null.
                return new Wrapper_MidedorClient_struct.Interfaces_T();
            }
        }

        /// <summary>
        /// Set dell'ip su uno schedone di rete
        /// </summary>
        public bool SetInterface(RalvinexDeviceInterface interfaceDevice, RalvinexDevice device, Int32 timeout, out String errorMessage)
        {
            try
            {
                errorMessage = string.Empty;
                // Same 1000 ms lower bound as the other device operations.
                if (timeout < DEFAULT_TIMEOUT)
                    timeout = DEFAULT_TIMEOUT;

                // reverse
                Wrapper_MidedorClient_struct.Interfaces_T infcs = ReverseInterface(interfaceDevice);

                // The interface description is already built at this point, so a conversion
                // problem does not hold a connection open.
                if (!ConnectDevice(device.IpNetInterface, device.IPAddress, timeout))
                {
                    errorMessage = "Unable to enstabilish TPC connecion with Device";
                    return false;
                }

                Int32 cameraError = 0;
                // The wrapper copies the struct into unmanaged memory for this call and frees it
                // when the call returns.
                Int32 result = Wrapper_MidedorClient.MidedorClient_SetInterface(deviceHandle, infcs, ref cameraError);

                if (result != 0)
                {
                    errorMessage = GetCameraError(cameraError);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return TraceX.ReturnFalse("Failed to SetInterface : " + ex.Message);
            }
            finally
            {
                if (deviceHandle != IntPtr.Zero)
                    DisconnectDevice();
            }
        }
        #endregion

        #region Discovery
        /// <summary>
        /// Discover dei device presenti sulla rete
        /// </summary>
        public List<RalvinexDevice> Discovery(IPAddress IPNetCard, Int32 timeout, Int32 devicesSize)
        {
            try
            { 
                Wrapper_MidedorClient_struct.DiscoveryDev_T[] dev = null;
                Wrapper_MidedorClient_struct.DiscoveyFilter_T[] filter = null;

                // The device buffer has room for at least 10 entries: a request for 3 is raised to
                // 10, one for 25 is kept.
                if (devicesSize < DEFAULT_DEVICE_SIZE)
                    devicesSize = DEFAULT_DEVICE_SIZE; 
                
                if (timeout < DEFAULT_TIMEOUT)
                    timeout = DEFAULT_TIMEOUT;                   
                /*
                 *  filtro per discovery
                 */
                filter = new Wrapper_MidedorClient_struct.DiscoveyFilter_T[1];
                // A single filter is passed, selecting the application-name filter kind with the
                // value Core for the native discovery.
                filter[0].filter = (int)Wrapper_MidedorClient_struct.DiscoveryFilter_E.DISCOVERY_FILTER_APP_NAME;
                filter[0].string_value = DEFAULT_CORE_NAME;
           
                OnDiscovery = true;

                // The native result code is not stored; on a nonzero result the wrapper leaves dev
                // null, and ParseDiscoveryDevices then returns null, the same value it gives for
                // zero devices found.
                Wrapper_MidedorClient.MidedorClient_Discovery(IPNetCard.ToString(), (int)PORT_LAN_DEFAULT, timeout, filter, out dev, devicesSize);
              
                // The local address is stored on each device as IpNetInterface, which the device
                // operations later pass to ConnectDevice as the local IP.
                List<RalvinexDevice> listDevice = ParseDiscoveryDevices(dev, IPNetCard.ToString());

                OnDiscovery = false;
                
                return listDevice;
            }
            catch (Exception ex)
            {
                // The flag is lowered here too, so an exception such as a null IPNetCard does not
                // leave it set.
                OnDiscovery = false;
                TraceX.TraceError("Failed to SearchDevice : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Converte l'oggetto della discovery in una lista di RalvinexDevice
        /// </summary>
        private List<RalvinexDevice> ParseDiscoveryDevices(Wrapper_MidedorClient_struct.DiscoveryDev_T[] devices, String IpNetCard)
        {
            try
            {
                List<RalvinexDevice> listDevice = new List<RalvinexDevice>();
                // Both a null array and an empty one give null, not an empty list, so callers see
                // the same value as for a failed discovery.
                if (devices == null)
                    return null;

                if (devices.Length == 0)
                {
                    TraceX.TraceWarning("Midedor found 0 device");
                    return null;
                }

                RalvinexDevice dev = new RalvinexDevice();

                /*
                 * scan dell'array di Discovery
                 */
                for (int idx = 0; idx < devices.Length; idx++)
                {
                    if (devices[idx].IP_addr != "0.0.0.0")
                    {
                        dev = new RalvinexDevice();
                        dev.IPAddress = devices[idx].IP_addr;
                        // se trova un mac non valido setta default
                        if (devices[idx].MAC_addr.IndexOf(":") == -1)
                            dev.MACAddress = DEFAULT_MACADDRESS;
                        else
                            dev.MACAddress = devices[idx].MAC_addr;
                        
                        dev.DeviceCode = devices[idx].DeviceCode;
                        dev.SerialNumber = devices[idx].SerialNumber;
                        dev.MachineCode = devices[idx].MachineCode;
                        dev.NetBiosName = devices[idx].NetBiosName;
                        dev.ApplicationCount = devices[idx].ApplicationCount;
                        dev.IpNetInterface = IpNetCard;
                        // Copies the first ApplicationCount entries into the array the constructor
                        // sized with MAX_APP_PER_DEVICE; a larger count throws, and the catch
                        // discards the whole list.
                        for (int ApplicationIdx = 0; ApplicationIdx < devices[idx].ApplicationCount; ApplicationIdx++)
                        {
                            dev.ApplicationName[ApplicationIdx] = devices[idx].ApplicationName[ApplicationIdx];
                        }

                        // evita device doppioni
                        if (listDevice.Find(dev1 => dev1.IPAddress == dev.IPAddress) == null)
                        {
                            listDevice.Add(dev);
                        }
                        else
                        {
                            TraceX.TraceWarning("Skipped device : " + dev.IPAddress + " -  " + dev.NetBiosName);
                        }
                    }
                    else
                    {
                        TraceX.TraceWarning("Skipped device : " + devices[idx].IP_addr + " -  " + devices[idx].NetBiosName);
                    }
                }

                // An array made only of skipped entries yields an empty list rather than null.
                return listDevice;
            }
            catch (Exception ex)
            {
                TraceX.TraceError("Failed to ParseDiscoveryDevices : " + ex.Message);
                return null;
            }
        }
       
        #endregion

        #region Other
        /// <summary>
        /// Log del device discovery
        /// </summary>
        private bool LogtoFile(String text)
        {
            try
            {
                // The writer opens the file in append mode, so each call adds one line to what is
                // already there.
                System.IO.StreamWriter writerFile = new System.IO.StreamWriter(@"C:\Ralvinex\Nautilus\DiscoveryLogs.txt", true);
                // Each line is the local time as day/month/year hours:minutes:seconds, a dash,
                // then the text.
                writerFile.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + text);
                writerFile.Close();

                return true;
            }
            catch (Exception ex)
            {
                return TraceX.ReturnFalse("Failed to LogtoFile : " + ex.Message);
            }
        }
        #endregion
    }
}
