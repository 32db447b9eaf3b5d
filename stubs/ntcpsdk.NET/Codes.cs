// Stand-in for the VRC device SDK (ntcpsdk.NET / VRC): result, command and field codes. Where
// VRCLibrary.NET uses a literal for the same thing, the constant here has that value.
namespace ntcpsdk.NET
{
    public static class Constants
    {
        public const int NET_SUCCESS = 0;
        public const int NET_ERROR = 1;
        public const int NET_ERROR_MALFORMED_MSG = 2;
        public const int NET_ERROR_INVALID_DATA = 4;
        public const int NET_ERROR_WRONG_PARAMETERS = 5;
        public const int NET_ERROR_LIST_EMPTY = 6;
        /// <summary>A stream has no new frame yet.</summary>
        public const int NET_ERROR_NO_DATA = 53;
        /// <summary>The device refused a stream request; its own code comes with it.</summary>
        public const int NET_ERROR_DEVICE_REFUSED = 250;
    }

    public static class ErrorCodes
    {
        public const int VRC_OK = 0;
    }
}

namespace VRC
{
    public static class Type_Constant
    {
        public const int CONSTANT_NOT_USED_INTEGER = int.MinValue;
    }

    public static class Type_Commands_Code
    {
        public const int COMMAND_TIMEOUT_MS = 5000;
        public const int COMMAND_NOP = 25000;
        public const int COMMAND_SYSTEM_REBOOT = 25001;
        public const int COMMAND_SYSTEM_GETINFO = 25002;
        public const int COMMAND_GET_DIAGNOSTIC = 25003;
        public const int COMMAND_FORMAT_RCB = 25004;
        public const int COMMAND_GET_RCB_INFO = 25005;
        public const int COMMAND_ENGINE_ENABLE = 25006;
        public const int COMMAND_ENGINE_DISABLE = 25007;
        public const int COMMAND_READ_FILE = 25008;
        public const int COMMAND_WRITE_FILE = 25009;
        public const int COMMAND_DELETE_FILE = 25010;
        public const int COMMAND_CLEAN_TRANSIT = 25011;
        public const int COMMAND_GET_CONFIGURATION = 25012;
        public const int COMMAND_SET_CONFIGURATION = 25013;
        public const int COMMAND_EVENT_TRIGGER_START = 25014;
        public const int COMMAND_EVENT_TRIGGER_STOP = 25015;
        public const int COMMAND_UPDATE_LIST_A = 25016;
        public const int COMMAND_UPDATE_LIST_B = 25017;
        public const int COMMAND_GET_LIST_A = 25018;
        public const int COMMAND_GET_LIST_B = 25019;
        public const int COMMAND_GET_ERROR_COUNTER = 25020;
        public const int COMMAND_RESET_ERROR_COUNTER = 25021;
        public const int COMMAND_IO_GETSTATUS = 25022;
        public const int COMMAND_IO_SET_ON = 25023;
        public const int COMMAND_IO_SET_OFF = 25024;
        public const int COMMAND_IO_SET = 25025;
        public const int COMMAND_GET_IMAGE = 25026;
        public const int COMMAND_GET_DATE_TIME = 25027;
        public const int COMMAND_SET_DATE_TIME = 25028;
        public const int COMMAND_METATYPE_SIGN_WRITE = 25029;
        public const int COMMAND_METATYPE_SIGN_READ = 25030;
        public const int COMMAND_RTP_START = 25031;
        public const int COMMAND_RTP_STOP = 25032;
        public const int COMMAND_GPS_GETINFO = 25033;
        public const int COMMAND_GET_STROBO_CONFIG = 25034;
        public const int COMMAND_GET_SET_STROBO_CONFIG = 25035;
        public const int COMMAND_UPDATE_UPLOAD = 25036;
        public const int COMMAND_UPDATE_GET_STATUS = 25037;
        public const int COMMAND_TRAFFICLIGHT_SETSTATE = 25038;
        public const int COMMAND_BC_SEARCH_ALL = 26033;
        public const int COMMAND_BC_REBOOT = 26034;
    }

    public static class Type_metaType_General
    {
        public const int METATYPE_FILENAME = 11001;
        public const int METATYPE_FILECONTENT = 11002;
        public const int METATYPE_FLAG = 11003;
        public const int METATYPE_TIME_SHIFT = 11004;
        public const int METATYPE_TRIGGERID = 11005;
        public const int METATYPE_TIMEZONE = 11006;
        public const int METATYPE_TIME = 12026;
        public const int METATYPE_DAYLIGHT = 13210;
    }

    public static class Type_metaType_Service
    {
        public const int METATYPE_SYSTEM_SERIAL = 12000;
        public const int METATYPE_SYSTEM_BOARDCODE = 12001;
        public const int METATYPE_SYSTEM_BOARDREVISION = 12002;
        public const int METATYPE_SYSTEM_FPGAVERSION = 12003;
        public const int METATYPE_SYSTEM_TEMPERATURE = 12004;
        public const int METATYPE_SYSTEM_SWVERSION = 12005;
        public const int METATYPE_SYSTEM_CHANNELS_NR = 12006;
        public const int METATYPE_BC_TICK_COUNT = 12007;
    }

    public static class Type_metaType_Broadcast
    {
        public const int METATYPE_BC_NETBIOS_NAME = 12008;
        public const int METATYPE_BC_MAC_ADDRESS = 12009;
        public const int METATYPE_BC_IP_ADDRESS = 12010;
        public const int METATYPE_BC_MASK = 12011;
        public const int METATYPE_BC_GATEWAY = 12012;
        public const int METATYPE_BC_EXTERNAL_ID = 12013;
        public const int METATYPE_BC_NEW_IP_ADDRESS = 12014;
        public const int METATYPE_BC_NEW_MASK = 12015;
        public const int METATYPE_BC_NEW_GATEWAY = 12016;
        public const int METATYPE_FIRMWARE_VERSION_HIGH = 12017;
        public const int METATYPE_FIRMWARE_VERSION_LOW = 12018;
        public const int METATYPE_FIRMWARE_DESCRIPTION = 12019;
    }

    public static class Type_metaType_Conf
    {
        public const int METATYPE_FILE_DEVICE_CONF = 13001;
        public const int METATYPE_FILE_FRAMEGRAB_CONF = 13002;
        public const int METATYPE_FILE_CONTESTXT_CONF = 13003;
        public const int METATYPE_FILE_DETECTIONENGINE_CONF = 13004;
        public const int METATYPE_FILE_OCR_CONF = 13005;
        public const int METATYPE_FILE_EVT_READ_CONF = 13006;
        public const int METATYPE_FILE_EVT_NOTREAD_CONF = 13007;
        public const int METATYPE_FILE_EVT_NOPLATE_CONF = 13008;
        public const int METATYPE_FILE_EVT_MATCH_CONF = 13009;
        public const int METATYPE_FILE_EVT_MATCH_CONFB = 13010;
        public const int METATYPE_FILE_EVT_NOMATCH_CONF = 13011;
        public const int METATYPE_FILE_EVT_NOMATCH_CONFB = 13012;
        public const int METATYPE_FILE_EVT_ALARM_CONF = 13013;
        public const int METATYPE_FILE_DEVICE_CONF_METADATA = 13101;
        public const int METATYPE_FILE_FRAMEGRAB_CONF_METADATA = 13102;
        public const int METATYPE_FILE_CONTESTXT_CONF_METADATA = 13103;
        public const int METATYPE_FILE_DETECTIONENGINE_CONF_METADATA = 13104;
        public const int METATYPE_FILE_OCR_CONF_METADATA = 13105;
        public const int METATYPE_FILE_EVT_READ_CONF_METADATA = 13106;
        public const int METATYPE_FILE_EVT_NOTREAD_CONF_METADATA = 13107;
        public const int METATYPE_FILE_EVT_NOPLATE_CONF_METADATA = 13108;
        public const int METATYPE_FILE_EVT_MATCH_CONF_METADATA = 13109;
        public const int METATYPE_FILE_EVT_MATCH_CONFB_METADATA = 13110;
        public const int METATYPE_FILE_EVT_NOMATCH_CONF_METADATA = 13111;
        public const int METATYPE_FILE_EVT_NOMATCH_CONFB_METADATA = 13112;
        public const int METATYPE_FILE_EVT_ALARM_CONF_METADATA = 13113;
        public const int METATYPE_FILE_FLAG_METADATA = 13200;
        public const int METATYPE_FILE_CONF_FILTER = 13201;
    }

    public static class Type_metaType_Diagnostic
    {
        public const int METATYPE_DIAGNOSTIC_STATUS = 15300;
        public const int METATYPE_DIAGNOSTIC_LIST_TMP_STATUS = 15301;
        public const int METATYPE_DIAGNOSTIC_LIST_HUM_STATUS = 15302;
        public const int METATYPE_DIAGNOSTIC_LIST_SDCARD_STATUS = 15303;
        public const int METATYPE_DIAGNOSTIC_LIST_MA_STATUS = 15304;
        public const int METATYPE_DIAGNOSTIC_LIST_INCLI_STATUS = 15305;
        public const int METATYPE_DIAGNOSTIC_LIST_MEMORY_STATUS = 15306;
        public const int METATYPE_DIAGNOSTIC_LIST_PROCESS_STATUS = 15307;
        public const int METATYPE_DIAGNOSTIC_LIST_SNTP_TIME_SYNC = 15308;
        public const int METATYPE_DIAGNOSTIC_LIST_CAMERAOCR = 15309;
        public const int METATYPE_DIAGNOSTIC_LIST_CAMERACTX = 15311;
        public const int METATYPE_DIAGNOSTIC_LIST_PLATEREADING = 15312;
        /// <summary>The text of one diagnostic item, inside its sub-buffer.</summary>
        public const int METATYPE_DIAGNOSTIC_DESCRIPTION = 15313;
    }

    public static class Type_metaType_ErrorCounter
    {
        public const int METATYPE_ERRCNT_LIST_FTP_IMG = 15401;
        public const int METATYPE_ERRCNT_LIST_FTP_DB = 15402;
        public const int METATYPE_ERRCNT_LIST_IMG = 15403;
        public const int METATYPE_ERRCNT_LIST_GM = 15404;
        public const int METATYPE_ERRCNT_LIST_SNTP = 15405;
        public const int METATYPE_ERRCNT_LIST_NTCPSDK = 15406;
    }

    public static class Type_metaType_Event
    {
        public const int METATYPE_EVENT_POSTTIME = 14501;
        public const int METATYPE_EVENT_ID = 14502;
    }

    public static class Type_metaType_Flags
    {
        public const int METATYPE_ENABLEMENT_FLAG = 14601;
    }

    public static class Type_metaType_GPS
    {
        public const int METATYPE_GPS_DATAVALID = 14701;
        public const int METATYPE_GPS_LATITUDE = 14702;
        public const int METATYPE_GPS_LONGITUDE = 14703;
        public const int METATYPE_GPS_ALTITUDE = 14704;
        public const int METATYPE_GPS_SPEED_CMS = 14705;
        public const int METATYPE_GPS_VISIBLE_SATELLITES = 14706;
        public const int METATYPE_GPS_TRACKED_SATELLITES = 14707;
        public const int METATYPE_GPS_INSVISIBLE_SATELLITES = 14708;
    }

    public static class Type_metaType_IO
    {
        public const int METATYPE_IO_NUMBER = 14801;
        public const int METATYPE_IO_STATUS = 14802;
        public const int METATYPE_IO_DELAY_TIME = 14803;
        public const int METATYPE_IO_HOLDING_TIME = 14804;
        public const int METATYPE_IO_INPUT_SIGNALS_NUMBER = 14805;
        public const int METATYPE_IO_INPUT_SIGNALS_STATUS = 14806;
        public const int METATYPE_IO_OUTPUT_SIGNALS_NUMBER = 14807;
        public const int METATYPE_IO_OUTPUT_SIGNALS_STATUS = 14808;
    }

    public static class Type_metaType_Image
    {
        public const int METATYPE_IMG_QUALITY = 10015;
        public const int METATYPE_IMG_SIZE = 10069;
    }

    public static class Type_metaType_Signature
    {
        public const int METATYPE_SIGN = 14901;
    }

    public static class Type_metaType_Strobo
    {
        public const int METATYPE_STROBO_INT_STATUS = 14951;
    }

    public static class Type_metaType_Upload_Download
    {
        public const int METATYPE_MANAGE_COMPRESSOR_FLAGS_INT32 = 16001;
        public const int METATYPE_MANAGE_COMPRESSOR_BUFFER = 16002;
        public const int METATYPE_MANAGE_INSTALL_TOT_KB = 16003;
        public const int METATYPE_MANAGE_INSTALL_STATUS = 16004;
    }

    public static class Type_metatype_List
    {
        public const int METATYPE_LIST_STATUS_A = 16101;
        public const int METATYPE_LIST_STATUS_B = 16102;
        public const int METATYPE_LIST_COUNT = 16103;
        public const int METATYPE_LIST_CONTENT = 16104;
    }

    public static class Type_metatype_RCBInfo
    {
        public const int METATYPE_RCBINFO_TOTALSIZE = 16201;
        public const int METATYPE_RCBINFO_USEDSIZE = 16202;
        public const int METATYPE_RCBINFO_NUMBER_OF_EVENTS = 16203;
    }
}
