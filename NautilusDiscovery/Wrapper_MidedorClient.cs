/*
 * Declares the entry points of the native client library through P/Invoke and wraps the calls that
 * take structure pointers behind public static methods of the same names. Each wrapper allocates
 * unmanaged memory with AllocHGlobal, copies input structures into it, calls the native function,
 * copies results back with PtrToStructure and frees the memory before returning. The static
 * constructor adds the x86 or x64 subfolder of the application directory to PATH before any native
 * method is reached, so the library matching the process bitness can be found there. Some native
 * return codes are turned into success: 8 when reading device information, and 51 and 53 when
 * polling a firmware update.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
namespace NautilusDiscovery
{
    /// <summary>
    /// Wrapper per il Midedor
    /// </summary>
    public class Wrapper_MidedorClient
    {
        /// <summary>
        /// Every other member is static, so an instance carries no state.
        /// </summary>
        public Wrapper_MidedorClient()
        {
        }

        #region Static constructor

        /// <summary>
        /// Runs before the first native call on this class, so the loader can find
        /// MidedorClientLib.dll in the matching folder.
        /// </summary>
        static Wrapper_MidedorClient()
        {
            // The CLR runs this constructor before the first access to any static member, and
            // DllImport methods load their library on first call, so PATH is extended before the
            // library is looked up.
            string env_var_name = "PATH";
            string old_path = System.Environment.GetEnvironmentVariable(env_var_name) ?? string.Empty;
            string new_path_token = string.Empty;
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, choosing the folder for
            // that bitness; any other size leaves the token empty and PATH untouched.
            if (IntPtr.Size == 4)
            {
                new_path_token = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86");
            }
            else if (IntPtr.Size == 8)
            {
                new_path_token = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x64");
            }
            // The folder is appended only if its path text is not already found in PATH by a plain
            // substring search, so PATH does not grow when the folder is already listed.
            if (!string.IsNullOrEmpty(new_path_token) && old_path.IndexOf(new_path_token) < 0)
            {
                // The two-argument SetEnvironmentVariable changes only this process's environment;
                // ';' is the Windows PATH separator, and an empty PATH becomes ';' followed by the
                // folder.
                System.Environment.SetEnvironmentVariable(env_var_name, old_path + ';' + new_path_token);
            }
        }

        #endregion

        #region Native methods

        /// <summary>
        ///  Connects to TCP socket the client with the device using IP address and PORT
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MidedorClient_OpenTCP(string localIP, string remoteIP, int remotePort,
                   int timeout_ms, UInt32 keepAliveTimeoutMs);
        
        /// <summary>
        /// Connects to UDP socket the client with the device using IP address and PORT
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MidedorClient_OpenUDP(string localIP, string remoteIP, int remotePort,
                    int timeout_ms, UInt32 keepAliveTimeoutMs);
        
        /// <summary>
        /// Connects to UDP socket the client with the device using MAC address
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr MidedorClient_OpenSingleMAC(string localIP, int remotePort, string singleMAC, int timeout_ms);
        
        /// <summary>
        /// Close the connection with the device
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MidedorClient_Close(ref IntPtr client);

        /// <summary>
        /// Reboot the device
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MidedorClient_Reboot(IntPtr client, Int32 safeboot, Int32 commit, ref Int32 camera_error);

        /// <summary>
        /// Retrieve from the device its information
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 MidedorClient_GetDeviceInfo(IntPtr client,
                     IntPtr device, IntPtr device_info, ref Int32 camera_error);

        /// <summary>
        /// Try to setup the device interface 
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 MidedorClient_SetInterface(IntPtr client, IntPtr itf_description,
                      ref Int32 camera_error);

        /// <summary>
        /// Try to setup the device factory parameter
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 MidedorClient_SetFactoryParameter(IntPtr client, IntPtr factory_param,
                      ref Int32 camera_error);

        /// <summary>
        /// Update the application status 
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MidedorClient_NotifyAppStatus(Int32 remotePort, string AppName, string AppShortName, Int32 AppStatus);

        /// <summary>
        /// Discover Devices on Network
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 MidedorClient_Discovery(string localIP, Int32 remotePort,
                    Int32 discoveryTimeoutMs, IntPtr devices, Int32 devices_size, ref Int32 devices_found,
                    IntPtr filters, Int32 filters_used);

        /// <summary>
        /// Start the Whole unit FW update process using GPG file
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MidedorClientUpdate_Start(string localIP, string remoteIP,
                    Int32 remotePort, Int32 timeout_ms,
                    string remote_working_dir, IntPtr gpg_bin, Int32 gpg_size);

        /// <summary>
        /// Start the Whole unit FW update process using GPG file and restore default settings 
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MidedorClientUpdate_Start2(string localIP, string remoteIP,
                    Int32 remotePort, Int32 timeout_ms,
                    string remote_working_dir, IntPtr gpg_bin, Int32 gpg_size, Int32 keep_current_settings);

        /// <summary>
        ///FW update progress information 
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 MidedorClientUpdate_GetProgress(IntPtr update_handle, IntPtr info);

        /// <summary>
        ///Destroy the connection created from the MidedorClientUpdate_Start  
        /// </summary>
        [DllImport("MidedorClientLib.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 MidedorClientUpdate_Destroy(ref IntPtr update_handle);
        
        #endregion

        #region Wrapper methods

        /// <summary>
        /// Device info
        /// </summary>
        public static Int32 MidedorClient_GetDeviceInfo(IntPtr client,
                      out Wrapper_MidedorClient_struct.DiscoveryDev_T device,
                      out Wrapper_MidedorClient_struct.DeviceInfo_T device_info,
                      ref Int32 camera_error)
        {
            Int32 result;
            IntPtr unmanagedDevice = IntPtr.Zero;
            IntPtr unmanagedDeviceInfo = IntPtr.Zero;

            device = new Wrapper_MidedorClient_struct.DiscoveryDev_T();
            device_info = new Wrapper_MidedorClient_struct.DeviceInfo_T();

            // Both output buffers are sized from the managed layouts of the structures the native
            // call fills.
            unmanagedDevice = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.DiscoveryDev_T)));
            unmanagedDeviceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.DeviceInfo_T)));

            // The arguments here are IntPtr, so C# resolves this call to the private extern
            // overload and not to this method.
            result = MidedorClient_GetDeviceInfo(client, unmanagedDevice, unmanagedDeviceInfo, ref camera_error);
            switch (result)
            {
                case 0:
                // Code 8 is handled like 0: both structures are read back and 0 is returned, so
                // callers cannot tell that code 8 occurred.
                case 8: // RC_INVALID_DEVICE_FACTORY_REVISION
                    device = (Wrapper_MidedorClient_struct.DiscoveryDev_T)Marshal.PtrToStructure(unmanagedDevice, typeof(Wrapper_MidedorClient_struct.DiscoveryDev_T));
                    device_info = (Wrapper_MidedorClient_struct.DeviceInfo_T)Marshal.PtrToStructure(unmanagedDeviceInfo, typeof(Wrapper_MidedorClient_struct.DeviceInfo_T));

                    // PtrToStructure has already made managed copies, so the unmanaged blocks can
                    // be released before returning.
                    Marshal.FreeHGlobal(unmanagedDevice);
                    Marshal.FreeHGlobal(unmanagedDeviceInfo);

                    return 0;
                // Any other code leaves both out parameters as the default structures created
                // above and is passed through unchanged.
                default:
                    Marshal.FreeHGlobal(unmanagedDevice);
                    Marshal.FreeHGlobal(unmanagedDeviceInfo);

                    return result;
            }
        }

        /// <summary>
        /// Device interface
        /// </summary>
        public static Int32 MidedorClient_SetInterface(IntPtr client,
                             Wrapper_MidedorClient_struct.Interfaces_T itf_description,
                             ref Int32 camera_error)
        {
            IntPtr unmanagedItfDescription = IntPtr.Zero;
            Int32 result;
            unmanagedItfDescription = Marshal.AllocHGlobal(
                            Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.Interfaces_T)));
            // fDeleteOld is false because the block was just allocated and holds no earlier
            // structure whose fields would need freeing.
            Marshal.StructureToPtr(itf_description, unmanagedItfDescription, false);

            result = MidedorClient_SetInterface(client, unmanagedItfDescription, ref camera_error);

            // The block is freed as soon as the native call returns, so the pointer is valid only
            // during that call.
            Marshal.FreeHGlobal(unmanagedItfDescription);

            return result;
        }

        /// <summary>
        /// Device factory parameters
        /// </summary>
        public static int MidedorClient_SetFactoryParameter(IntPtr client,
                           Wrapper_MidedorClient_struct.DeviceFactoryParam_T factory_param, ref int camera_error)
        {
            IntPtr unmanagedFactoryParam = IntPtr.Zero;
            Int32 result;

            unmanagedFactoryParam = Marshal.AllocHGlobal(
                            Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.DeviceFactoryParam_T)));
            // Same pattern as MidedorClient_SetInterface: copy into a fresh block with fDeleteOld
            // false, call, then free.
            Marshal.StructureToPtr(factory_param, unmanagedFactoryParam, false);

            result = MidedorClient_SetFactoryParameter(client, unmanagedFactoryParam, ref camera_error);

            Marshal.FreeHGlobal(unmanagedFactoryParam);

            return result;
        }

        /// <summary>
        /// Device discovery
        /// </summary>
        public static Int32 MidedorClient_Discovery(string localIP, Int32 remotePort, Int32 discoveryTimeoutMs,
                           Wrapper_MidedorClient_struct.DiscoveyFilter_T[] filters,
                           out Wrapper_MidedorClient_struct.DiscoveryDev_T[] devices, Int32 devicesSize)
        {
            // The native call writes the number of devices it found into this value through the
            // ref argument.
            Int32 recievedDeviceSize = 0;
            Int32 initFilterSize = 0;
            Int32 final_result;
            IntPtr unmanagedDevices = IntPtr.Zero;
            IntPtr unmanagedFilters = IntPtr.Zero;
            devices = null;
            
            // Room for devicesSize structures is reserved whatever number is later found; with
            // devicesSize 10, the block is ten structure sizes long.
            unmanagedDevices = Marshal.AllocHGlobal(
                Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.DiscoveryDev_T)) * devicesSize);

            // Without filters the native call gets a zero pointer and a filter count of 0.
            if ((filters != null) && (filters.Length > 0))
            {
                unmanagedFilters = Marshal.AllocHGlobal(
                          Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.DiscoveyFilter_T)) * filters.Length);
                // The filters are written back to back, entry idx at the base address plus idx
                // times the structure size, so the native side receives a contiguous array; Int64
                // holds the address on both 32-bit and 64-bit processes.
                Int64 lCurrPtr = unmanagedFilters.ToInt64();
                for (int idx = 0; idx < filters.Length; idx++)
                {
                    IntPtr pCurrPtr = new IntPtr(lCurrPtr);
                    Marshal.StructureToPtr(filters[idx], pCurrPtr, false);
                    lCurrPtr += Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.DiscoveyFilter_T));
                }
                initFilterSize = filters.Length;
            }
            final_result = MidedorClient_Discovery(localIP, remotePort, discoveryTimeoutMs, unmanagedDevices,
                            devicesSize, ref recievedDeviceSize, unmanagedFilters, initFilterSize);

            // The filter block is freed right after the call, on success and failure alike.
            if (unmanagedFilters != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(unmanagedFilters);
            }

            // On failure devices stays null and the device buffer is freed without being read.
            if (final_result != 0)
            {
                Marshal.FreeHGlobal(unmanagedDevices);
                return final_result;
            }

            // The found count can exceed the buffer, so only the smaller of the two is read: 12
            // found with room for 10 gives 10 entries, 3 found gives 3.
            devices = new Wrapper_MidedorClient_struct.DiscoveryDev_T[Math.Min(recievedDeviceSize, devicesSize)];
            for (int idx = 0; idx < Math.Min(recievedDeviceSize, devicesSize); idx++)
            {
                // IntPtr.Add steps to the idx-th structure in the buffer, which is then copied
                // into a managed struct.
                devices[idx] = (Wrapper_MidedorClient_struct.DiscoveryDev_T)Marshal.PtrToStructure(
                                IntPtr.Add(unmanagedDevices, idx * Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.DiscoveryDev_T))),
                                typeof(Wrapper_MidedorClient_struct.DiscoveryDev_T));
            }

            Marshal.FreeHGlobal(unmanagedDevices);

            return 0;
        }

        /// <summary>
        /// Copy from the host to the remote Device the data ( in .GPG ) and try installing it.
        /// </summary>
        public static IntPtr MidedorClientUpdate_Start(string localIP, string remoteIP, Int32 remotePort, Int32 timeout_ms,
                                string remote_working_dir, byte[] gpg_file, bool keepCurrentSettings = true)
        {
            IntPtr final_result = IntPtr.Zero;

            IntPtr unmanagedGpgFile = IntPtr.Zero;

            // The native start takes a raw pointer and a length, so the file bytes are copied into
            // unmanaged memory first; a null array throws before any native call.
            unmanagedGpgFile = Marshal.AllocHGlobal(gpg_file.Length);

            Marshal.Copy(gpg_file, 0, unmanagedGpgFile, gpg_file.Length);
            // With keepCurrentSettings true the first native entry point is used; otherwise Start2
            // is called with keep_current_settings set to 0.
            if (keepCurrentSettings)
            {
                final_result = MidedorClientUpdate_Start(
                                localIP, remoteIP, remotePort, timeout_ms,
                                remote_working_dir, unmanagedGpgFile, gpg_file.Length);
            }
            else
            {
                final_result = MidedorClientUpdate_Start2(
                                localIP, remoteIP, remotePort, timeout_ms,
                                remote_working_dir, unmanagedGpgFile, gpg_file.Length, /* keep_current_settings= */0);
            }

            // The file buffer is freed as soon as the start call returns.
            Marshal.FreeHGlobal(unmanagedGpgFile);

            // The returned update handle belongs to the caller and is released with
            // MidedorClientUpdate_Destroy.
            return final_result;
        }

        /// <summary>
        /// Update and check update process status
        /// </summary>
        public static Int32 MidedorClientUpdate_GetProgress(IntPtr update_handle,
                                out bool new_info, out bool finished,
                                out Wrapper_MidedorClient_struct.UpdateInfo_T info)
        {
            Int32 final_result;

            IntPtr unmanagedInfo = IntPtr.Zero;

            new_info = false;
            finished = false;
            info = new Wrapper_MidedorClient_struct.UpdateInfo_T();
           
            // A fresh block receives the progress record on each poll and is freed on both return
            // paths.
            unmanagedInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Wrapper_MidedorClient_struct.UpdateInfo_T)));
            final_result = MidedorClientUpdate_GetProgress(update_handle, unmanagedInfo);
            // Any nonzero code means no progress record is read: info stays default and new_info
            // stays false.
            if (final_result != 0)
            {
                // After this remapping, a result of 0 with new_info false means nothing new to
                // report, and finished true marks the end of the update.
                if (final_result == 53) // FILE_TRANSFER_ABORTED
                {
                    // no need for reporting 'malfunction' message
                    final_result = 0;
                }
                else if (final_result == 51) // FW_UPDATE_COMPLETED
                {
                    finished = true; // no need for reporting 'complete' message
                    final_result = 0;
                }
                Marshal.FreeHGlobal(unmanagedInfo);
                return final_result;
            }
            // Only a zero native result reads the record, which is then reported with new_info
            // true.
            new_info = true;
            info = (Wrapper_MidedorClient_struct.UpdateInfo_T)Marshal.PtrToStructure(unmanagedInfo, typeof(Wrapper_MidedorClient_struct.UpdateInfo_T));
            Marshal.FreeHGlobal(unmanagedInfo);

            return 0;
        }

        #endregion

        #region Enum to string

        public static string GetApplicationName(Wrapper_MidedorClient_struct.DiscoveryDev_T dev)
        {
            // A device reporting no applications gives an empty string.
            if (dev.ApplicationCount == 0) return "";
            // Only the first application is described, as its name, a dash and its status in
            // brackets, e.g. a running one ends in [RUN]; a status outside the five listed gives
            // UNKNOWN.
            return dev.ApplicationName[0].ApplicationName + " - [" +
            ((dev.ApplicationName[0].AppStatus == Wrapper_MidedorClient_struct.AppStatus_E.APP_STATUS_RESTARTING)
            ? "RESTARTING" :
                (dev.ApplicationName[0].AppStatus == Wrapper_MidedorClient_struct.AppStatus_E.APP_STATUS_RUN)
                ? "RUN" :
                    (dev.ApplicationName[0].AppStatus == Wrapper_MidedorClient_struct.AppStatus_E.APP_STATUS_INIT)
                    ? "INITIALIZING" :
                        (dev.ApplicationName[0].AppStatus == Wrapper_MidedorClient_struct.AppStatus_E.APP_STATUS_INIT_FAILED)
                        ? "INITIALIZATION FAILED" :
                            (dev.ApplicationName[0].AppStatus == Wrapper_MidedorClient_struct.AppStatus_E.APP_STATUS_NOT_RUNNING)
                            ? "NOT RUNNING" : "UNKNOWN")
                            + "]";
        }
        #endregion
    }
}
