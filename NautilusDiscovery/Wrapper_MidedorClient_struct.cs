using System;
using System.Linq;
using System.Runtime.InteropServices;
using Ralvinex.Tracer;

namespace NautilusDiscovery
{
    public class Wrapper_MidedorClient_struct
    {

        /// <summary>
        /// Sets the fixed length of the ApplicationName array in DiscoveryDev_T. It has to match
        /// the native array size, or every field after the array is read at the wrong offset.
        /// </summary>
        public const Int32 MAX_APP_PER_DEVICE = 10;
        /// <summary>
        /// Sets the fixed length of the Interfaces array in DeviceInfo_T, so Interfaces_count is
        /// read from just after it. It must stay equal to the native constant.
        /// </summary>
        public const Int32 MAX_INTERFACE_PER_DEVICE = 10;

        public enum DiscoveryFilter_E : int
        {
            DISCOVERY_FILTER_DEVICE_CODE = 100
            ,DISCOVERY_FILTER_BOARD_CODE = 200
            ,DISCOVERY_FILTER_APP_NAME = 300
            ,DISCOVERY_FILTER_LOOPBACK = 400
        }

       public  enum AppStatus_E : int 
      {
          APP_STATUS_UNKNOWN = 0  //!< Application unknown state
          , APP_STATUS_INIT         = 10 //!< Application is initializing
          , APP_STATUS_INIT_FAILED  = 11 //!< Application intialization failed
          , APP_STATUS_RUN          = 12 //!< Application run state (this should be the normal state of the application)
          , APP_STATUS_RESTARTING   = 13 //!< Application is restarting
          , APP_STATUS_NOT_RUNNING  = 14 //!< Application is not running
      }

       public enum UpdateStatus_E : int 
       {
           RES_UNKNOWN                                 = 0
		 , RES_INIT_ERROR                              = 1
		 , RES_UPLOAD                                  = 2
		 , RES_UPLOAD_ERROR                            = 3
		 , RES_IN_PROGESS                              = 4
		 , RES_GET_FEED_ERROR                          = 5
		 , RES_FAILED                                  = 6
		 , RES_DONE                                    = 7
		 , RES_DONE_REBOOT_IN_PROGRESS                 = 8

       };

        /// <summary>
        /// All structs use Pack = 1, so no padding sits between fields. Each field must keep the
        /// native size, type and order, because adding, removing or reordering one shifts
        /// everything after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TDateTime_rev
        {
            public Int32 day; //!< Day of the month (1-31)
            public Int32 month; //!< Month of the year (1-12, January=1)
            public Int32 year; //!< Year (1900-2099)
            public Int32 hour; //!< Hour (0-23)
            public Int32 min; //!< Minutes (0-59)
            public Int32 sec; //!< Seconds (0-59)
            public Int32 ms; //!<  milliseconds (0-999)
        };


        /// <summary>
        /// The filter field holds a DiscoveryFilter_E value. That value decides whether long_value
        /// or string_value carries the data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DiscoveyFilter_T
        {
            public Int32 filter; // !< type of information contained in the Long or String filter
            public Int32 long_value;
            /// <summary>
            /// Marshalled as a 256-character inline buffer. Longer strings are cut to fit the
            /// terminator, so only 255 characters get through.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String string_value;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DiscoveryDev_T
        {
            /// <summary>
            /// Exchanged with the native side as a size marker. It is set from Marshal.SizeOf of
            /// this type before the call, so the library can tell which layout it was given.
            /// </summary>
            public Int32 struct_size;

            /*
			* Info extracted from UDP message
			*/
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string IP_addr; //!< device IP address
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string MAC_addr; //!< device Ethernet MAC address
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string DeviceCode; //!< device code
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string NetBiosName; //!< device Windows name (Empty if not Windows)
            /// <summary>
            /// An int cannot be empty, so a missing value shows up as whatever number the native
            /// side writes.
            /// </summary>
            public Int32 SerialNumber; //!< device serial number as declared in the UDP message (Empty if not available)
            public Int32 MachineCode; //!< device machine code (Empty if not available)
            /// <summary>
            /// Always marshalled as exactly MAX_APP_PER_DEVICE elements. Only the first
            /// ApplicationCount entries are meaningful.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_APP_PER_DEVICE)]
            public AppDesc_T [] ApplicationName; //!< name of the application running on the device
            public Int32 ApplicationCount;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Interfaces_T
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string name;
			public Int32     is_dhcp;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)] public string mac_addr;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string ip_addr;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string netmask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string gateway;
			// Wireless config (present and enabled only if is_wifi_config_set=1)
			public Int32     is_wifi_config_set;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string wifi_ssid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string wifi_passphrase;	//!< if needed use a string for key: 8-64 char, lowercase, even for Hex key (64 Hex digit)
			public Int32     wifi_mode;
			public Int32     wifi_channel;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceFactoryHeadParm_T
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string HeadType;
            public Int32 Width;
            public Int32 Height;
            public Int32 NativePixelFormat; //!< as defined in API_CODE_ML_PIXEL_FORMAT_*
            public Int32 PixelFormat; // !< as defined in API_CODE_ML_PIXEL_FORMAT_*
            /// <summary>
            /// Stored in hundredths of a millimetre, so 1250 means 12.5 mm.
            /// </summary>
            public Int32 FocalLenght_decmm; //!< lens focal lenght (decimmm = 1/100 mm)
            public Int32 BestFocus_mm; //!< best focus position (in mm)
            /// <summary>
            /// Stored in tenths of the f-number, so 28 means f/2.8.
            /// </summary>
            public Int32 FNumber_dec; //!< lens f number (decimal = 1/10 Fnumber)
            public Int32 SensorCode;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceFactoryParam_T
        {
            public Int32 DeviceSerial; //!< overall device serial number (separated by the board and subboards)
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string DeviceCode; //!< device code
            public Int32 BoardCode; //!< mainboard code
            public Int32 BoardRevision; //!< mainboard revision number
            public Int32 BoardSerial; //!< mainboard serial number (separated by the device)
            public Int32 SubBoardCode; //!< subboard code
            public Int32 SubBoardRevision; //!< subboard revision number
            public Int32 SubBoardSerial; //!< subboard serial number (separated by the device)
            public Int32 HeadNumber;
            /// <summary>
            /// A fixed block of 8 head entries is always marshalled. Only the first HeadNumber
            /// entries are filled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public DeviceFactoryHeadParm_T [] HeadInfo;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct UpdateInfo_T
        {
            /// <summary>
            /// A size marker like the one in DiscoveryDev_T, expected to hold Marshal.SizeOf of
            /// this struct.
            /// </summary>
            public Int32 struct_size;
            /// <summary>
            /// The enum is marshalled as a 4-byte integer to match the native int. A value outside
            /// UpdateStatus_E still converts, so switch statements need a default branch.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public UpdateStatus_E status;
            public Int32 uploaded_size;	//!< overall uploaded size (in byte)
            public Int32 packet_size;	//!< current uploaded packet size (in byte)
            /// <summary>
            /// The percentage is complete at 100. RES_DONE or RES_FAILED in status, not this value,
            /// tells whether the update has finished.
            /// </summary>
            public Int32 progress_value; //!< [0..100]
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String progress_string;
            public Int32 error; //!< nonzero if an error code have been produced
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String error_description;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AppDesc_T
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String ApplicationName;
            /// <summary>
            /// Marshalled as a 4-byte int. Unknown values pass through unchanged rather than
            /// failing.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public AppStatus_E AppStatus;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceInfo_T
        {
            // API version
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string BootVersion;
            // Software versions
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string ImageVersione;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string KernelVersione;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string FileSystemVersione;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string DriverVersion;
            // FGPA versions
            public Int32 FpgaCount;
            /// <summary>
            /// Exactly 4 slots are always present. FpgaCount says how many are valid.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public Int32 [] FpgaVersion;
            // Uptime
            public TDateTime_rev systemTime;	//!< top time with no timezone correction
            public TDateTime_rev localTime;		//!< local time
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string timeZone;		//!< current time zone string
            /// <summary>
            /// An unsigned count of seconds, so 90061 means 1 day, 1 hour, 1 minute and 1 second.
            /// </summary>
            public UInt32 uptimeSec;			//!< uptime (in seconds)
            public DeviceFactoryParam_T FactoryParams;
             /// <summary>
             /// The nested struct arrays are laid inline, so the size of this struct grows with
             /// MAX_INTERFACE_PER_DEVICE times the size of Interfaces_T.
             /// </summary>
             [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_INTERFACE_PER_DEVICE)]
             public Interfaces_T [] Interfaces;
            /// <summary>
            /// Only the first Interfaces_count entries of Interfaces are valid.
            /// </summary>
            public Int32 Interfaces_count;
        }
       
    }
}
