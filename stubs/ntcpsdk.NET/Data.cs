// Stand-in for the VRC device SDK (ntcpsdk.NET / VRC): the data classes VRCLibrary.NET fills.
// Members it passes as out/ref are fields.
using System;

namespace VRC
{
    public enum statusDiagnosticEnum
    {
        DIAG_OK = 0,
        DIAG_WARNING = 1,
        DIAG_ERROR = 2,
        DIAG_NOT_AVAILABLE = 3,
    }

    public enum UpdateTypeEnum
    {
        UPDATE_FIRMWARE = 0,
        UPDATE_APPLICATION = 1,
    }

    public enum UpdateStatusEnum
    {
        UPDATE_COMPLETE = 0,
        UPDATE_IN_PROGRESS = 1,
        UPDATE_ERROR = 2,
    }

    public class C_GetDeviceInfo
    {
        public int SerialNumber, BoardCode, BoardRevision, FPGAVersion, Temperature, NumHardwareChannel;
        public string Description;
    }

    /// <summary>One diagnostic item: its status and its text.</summary>
    public struct C_DiagnosticItem
    {
        public statusDiagnosticEnum Status;
        public string Description;
    }

    public class C_GetDiagnostic
    {
        public statusDiagnosticEnum DiaGlobal;
        public C_DiagnosticItem DiagTemperature, DiagHumidity, DiagSecureDigital, DiagCurrMamp, DiagInclinometer,
            DiagMemoryStatus, DiagProcessStatus, DiagTimeSyncro, DiagCameraOCR, DiagCameraCTX, DiagPlateRead;
    }

    public class C_GetRcbInfo
    {
        public int TotalSize, UsedSize, NumberOfEvents;
    }

    public class C_Configuration
    {
        public string cfgDevice, cfgFramegrab, cfgCtx, cfgEngine, cfgOcr, cfgEvtRead, cfgEvtNotRead, cfgEvtNoPlate,
            cfgEvtMatchA, cfgEvtNoMatchA, cfgEvtMatchB, cfgEvtNoMatchB, cfgEvtAlarm;
    }

    public class C_ConfigurationMetadata
    {
        public string metaDevice, metaFramegrab, metaCtx, metaEngine, metaOcr, metaEvtRead, metaEvtNotRead, metaEvtNoPlate,
            metaEvtMatchA, metaEvtNoMatchA, metaEvtMatchB, metaEvtNoMatchB, metaEvtAlarm;
    }

    public class C_ErrorCounter
    {
        public int FTP_Image, FTP_DB, Image_Acquisition, GM_Alarm, SNTP_Sync, TCP_Message;
    }

    public class C_IOStatus
    {
        public const int MAX_IO = 32;
        public int Number;
        public bool[] Status;

        public C_IOStatus()
        {
            Status = new bool[MAX_IO];
        }
    }

    public class C_GpsStatus
    {
        public bool DataValid, InsVisibleSats;
        public DateTime Time;
        public int Latitude_udeg, Longitude_udeg, Altitude_cm, Speed_cms, VisibleSats, TrackedSats;
    }

    public class C_StroboConfig
    {
        public int InternalStroboStatus = Type_Constant.CONSTANT_NOT_USED_INTEGER;
    }

    public class C_SearchAllItem
    {
        public string MacAddress, IPAddress, NetMask, Gateway, NetbiosName, SwDescription;
        public int SerialNumber, BoardCode, CountMs, VersionHigh, VersionLow;
        public DateTime Timestamp;
    }
}
