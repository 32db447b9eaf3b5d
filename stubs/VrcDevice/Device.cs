// Part of the VRC device stand-in: the device's state and what each command does with it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using ntcpsdk.NET;
using VRC;
using C = VRC.Type_Commands_Code;

namespace VrcDevice
{
    /// <summary>What one connection has open: a stream and its frames.</summary>
    public class Session
    {
        public int Stream;
        public int Channel;
        public DateTime Started;
        public int Sent;
        public int Quality = 80, Width = 160, Height = 120;
        public DateTime From, To;
    }

    public class Device
    {
        /// <summary>The device's own refusal codes.</summary>
        public const int ERR_FILE_NOT_FOUND = 1002, ERR_UNKNOWN_TRIGGER = 1003, ERR_NO_SUCH_OUTPUT = 1004,
            ERR_NO_SUCH_CHANNEL = 1005, ERR_BAD_INTERVAL = 1006, ERR_NOT_STREAMING = 1007, ERR_UNKNOWN_COMMAND = 1008,
            ERR_MISSING_FIELD = 1009, ERR_END_OF_ARCHIVE = 1010;
        const int IMAGE = 2000, IMAGE_TIME = 2001, FRAME_TYPE = 2003;
        const int ARCHIVE_FROM = 10023, ARCHIVE_TO = 10024;
        const int LIVE_START = 25120, LIVE_STOP = 25131, LIVE_DATA = 25145, ARCHIVE_START = 25135, ARCHIVE_STOP = 25136,
            ARCHIVE_DATA = 25137, TRANSIT_START = 25219, TRANSIT_STOP = 25220, TRANSIT_DATA = 25221,
            DIAG_START = 25228, DIAG_STOP = 25229, DIAG_DATA = 25230, LIGHT_START = 40001, LIGHT_STOP = 40002, LIGHT_DATA = 40003;
        const int BC_SET_NETWORK_PARAMETERS = 26035;
        const int FRAME_INTERVAL_MS = 100, ARCHIVE_FRAMES = 5;
        static readonly Encoding Ascii = Encoding.ASCII;

        readonly object sync = new object();
        public string Ip = "127.0.0.10", Mask = "255.0.0.0", Gateway = "127.0.0.1";
        public string NetbiosName = "VRC-TEST", Mac = "00:50:C2:10:20:30", SoftwareVersion = "VRC 4.2.0";
        public int Serial = 2001, BoardCode = 310, BoardRevision = 3, FpgaVersion = 261, Temperature = 38, Channels = 2;
        public int VersionHigh = 4, VersionLow = 2;
        public DateTime BootTime = DateTime.Now;
        public bool EngineEnabled = true, RtpStreaming, ForcedRed;
        public int RcbTotal = 32000, RcbUsed, RcbEvents;
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly Dictionary<int, string> Configuration = new Dictionary<int, string>();
        public readonly List<string> OpenTriggers = new List<string>();
        public readonly int[] ErrorCounters = { 2, 1, 0, 3, 1, 4 };
        public string ListA = "AB123CD\nEF456GH", ListB = "XY999ZZ";
        public int ListStatusA = 1, ListStatusB = 1;
        public int Inputs = 4, InputBits = 0x5, Outputs = 4, OutputBits;
        public TimeSpan ClockOffset;
        public int TimeZone = 1, Daylight;
        public string Signature = "";
        public int StroboStatus = 1;
        public DateTime UpdateStarted;
        public int UpdateSize = -1;

        public Device()
        {
            for (int i = 0; i < 13; i++)
            {
                Configuration[Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF + i] = $"[file{i}]\nname=conf{i}\nenabled=1\n";
                Configuration[Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF_METADATA + i] = $"name:string;enabled:bool (file {i})";
            }
        }

        static int Add(ref byte[] r, ref int n, int code, int v) => BufferInterface.Interpreter_SetInt32(ref r, ref n, v, code);
        static int Add(ref byte[] r, ref int n, int code, string v) => BufferInterface.Interpreter_SetString(ref r, ref n, v, code, Ascii);
        static int Add(ref byte[] r, ref int n, int code, DateTime v) => BufferInterface.Interpreter_SetDateTime(ref r, ref n, v, code);
        static int Add(ref byte[] r, ref int n, int code, byte[] v) => BufferInterface.Interpreter_SetBuffer(ref r, ref n, v, code);

        static int? Int(byte[] request, int code) => BufferInterface.Interpreter_GetInt32(out int v, code, request) == 0 ? v : (int?)null;

        static string Text(byte[] request, int code) => BufferInterface.Interpreter_GetString(out string v, code, request, Ascii) == 0 ? v : null;

        public DateTime Now => DateTime.Now + ClockOffset;

        /// <summary>Runs one command; returns the device's result and fills the reply's records.</summary>
        public int Execute(Session session, int command, int channel, byte[] request, ref byte[] r, ref int n)
        {
            lock (sync)
            {
                switch (command)
                {
                    case C.COMMAND_NOP: return 0;
                    // Reboot here only stamps a new BootTime and clears the open triggers, then
                    // answers at once; files, configuration, counters and network settings all
                    // survive it. A real device actually restarts.
                    case C.COMMAND_SYSTEM_REBOOT: BootTime = DateTime.Now; OpenTriggers.Clear(); return 0;
                    case C.COMMAND_SYSTEM_GETINFO:
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_SERIAL, Serial);
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_BOARDCODE, BoardCode);
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_BOARDREVISION, BoardRevision);
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_FPGAVERSION, FpgaVersion);
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_TEMPERATURE, Temperature);
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_SWVERSION, SoftwareVersion);
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_CHANNELS_NR, Channels);
                        return 0;
                    case C.COMMAND_GET_DIAGNOSTIC: Diagnostic(ref r, ref n); return 0;
                    case C.COMMAND_FORMAT_RCB: RcbUsed = RcbEvents = 0; return 0;
                    case C.COMMAND_GET_RCB_INFO:
                        Add(ref r, ref n, Type_metatype_RCBInfo.METATYPE_RCBINFO_TOTALSIZE, RcbTotal);
                        Add(ref r, ref n, Type_metatype_RCBInfo.METATYPE_RCBINFO_USEDSIZE, RcbUsed);
                        Add(ref r, ref n, Type_metatype_RCBInfo.METATYPE_RCBINFO_NUMBER_OF_EVENTS, RcbEvents);
                        return 0;
                    case C.COMMAND_ENGINE_ENABLE: EngineEnabled = true; return 0;
                    case C.COMMAND_ENGINE_DISABLE: EngineEnabled = false; return 0;
                    case C.COMMAND_READ_FILE:
                        {
                            string name = Text(request, Type_metaType_General.METATYPE_FILENAME);
                            if (name == null || !Files.ContainsKey(name)) return ERR_FILE_NOT_FOUND;
                            Add(ref r, ref n, Type_metaType_General.METATYPE_FILECONTENT, Files[name]);
                            return 0;
                        }
                    case C.COMMAND_WRITE_FILE:
                        {
                            string name = Text(request, Type_metaType_General.METATYPE_FILENAME);
                            if (string.IsNullOrEmpty(name) || BufferInterface.Interpreter_GetBuffer(out byte[] content, Type_metaType_General.METATYPE_FILECONTENT, request) != 0)
                                return ERR_MISSING_FIELD;
                            Files[name] = content;
                            return 0;
                        }
                    case C.COMMAND_DELETE_FILE:
                        {
                            string name = Text(request, Type_metaType_General.METATYPE_FILENAME);
                            return name != null && Files.Remove(name) ? 0 : ERR_FILE_NOT_FOUND;
                        }
                    case C.COMMAND_CLEAN_TRANSIT: RcbEvents = 0; return 0;
                    case C.COMMAND_GET_CONFIGURATION: GetConfiguration(request, ref r, ref n); return 0;
                    case C.COMMAND_SET_CONFIGURATION:
                        {
                            bool reboot = false;
                            for (int code = Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF; code <= Type_metaType_Conf.METATYPE_FILE_EVT_ALARM_CONF; code++)
                            {
                                string content = Text(request, code);
                                if (content == null) continue;
                                reboot |= code <= Type_metaType_Conf.METATYPE_FILE_FRAMEGRAB_CONF && Configuration[code] != content;
                                Configuration[code] = content;
                            }
                            Add(ref r, ref n, Type_metaType_General.METATYPE_FLAG, reboot ? 1 : 0);
                            return 0;
                        }
                    case C.COMMAND_EVENT_TRIGGER_START:
                        {
                            string id = Text(request, Type_metaType_Event.METATYPE_EVENT_ID);
                            if (string.IsNullOrEmpty(id) || Int(request, Type_metaType_Event.METATYPE_EVENT_POSTTIME) == null) return ERR_MISSING_FIELD;
                            OpenTriggers.Add(id);
                            return 0;
                        }
                    case C.COMMAND_EVENT_TRIGGER_STOP:
                        {
                            string id = Text(request, Type_metaType_Event.METATYPE_EVENT_ID);
                            if (id == null || !OpenTriggers.Remove(id)) return ERR_UNKNOWN_TRIGGER;
                            RcbEvents++;
                            RcbUsed += 100;
                            return 0;
                        }
                    case C.COMMAND_UPDATE_LIST_A: return UpdateList(request, Type_metatype_List.METATYPE_LIST_STATUS_A, "listA.txt", ref ListA, ref ListStatusA);
                    case C.COMMAND_UPDATE_LIST_B: return UpdateList(request, Type_metatype_List.METATYPE_LIST_STATUS_B, "listB.txt", ref ListB, ref ListStatusB);
                    case C.COMMAND_GET_LIST_A: return GetList(ListA, ListStatusA, ref r, ref n);
                    case C.COMMAND_GET_LIST_B: return GetList(ListB, ListStatusB, ref r, ref n);
                    case C.COMMAND_GET_ERROR_COUNTER:
                        {
                            int[] codes = { Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_FTP_IMG, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_FTP_DB,
                                Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_IMG, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_GM,
                                Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_SNTP, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_NTCPSDK };
                            for (int i = 0; i < codes.Length; i++) Add(ref r, ref n, codes[i], ErrorCounters[i]);
                            return 0;
                        }
                    case C.COMMAND_RESET_ERROR_COUNTER: Array.Clear(ErrorCounters, 0, ErrorCounters.Length); return 0;
                    case C.COMMAND_IO_GETSTATUS:
                        Add(ref r, ref n, Type_metaType_IO.METATYPE_IO_INPUT_SIGNALS_NUMBER, Inputs);
                        Add(ref r, ref n, Type_metaType_IO.METATYPE_IO_INPUT_SIGNALS_STATUS, InputBits);
                        Add(ref r, ref n, Type_metaType_IO.METATYPE_IO_OUTPUT_SIGNALS_NUMBER, Outputs);
                        Add(ref r, ref n, Type_metaType_IO.METATYPE_IO_OUTPUT_SIGNALS_STATUS, OutputBits);
                        return 0;
                    case C.COMMAND_IO_SET_ON: return SetOutput(request, true);
                    case C.COMMAND_IO_SET_OFF: return SetOutput(request, false);
                    case C.COMMAND_IO_SET: return SetOutput(request, (Int(request, Type_metaType_IO.METATYPE_IO_STATUS) ?? 0) != 0);
                    case C.COMMAND_GET_IMAGE:
                        {
                            if (channel < 0 || channel >= Channels) return ERR_NO_SUCH_CHANNEL;
                            var s = new Session { Channel = channel, Quality = Int(request, Type_metaType_Image.METATYPE_IMG_QUALITY) ?? 80 };
                            ReadSize(request, s);
                            AddImage(s, ref r, ref n);
                            Add(ref r, ref n, IMAGE_TIME, Now);
                            return 0;
                        }
                    case C.COMMAND_GET_DATE_TIME:
                        Add(ref r, ref n, Type_metaType_General.METATYPE_TIME, Now);
                        Add(ref r, ref n, Type_metaType_General.METATYPE_TIMEZONE, TimeZone);
                        Add(ref r, ref n, Type_metaType_General.METATYPE_DAYLIGHT, Daylight);
                        return 0;
                    case C.COMMAND_SET_DATE_TIME:
                        {
                            if (BufferInterface.Interpreter_GetDateTime(out DateTime time, Type_metaType_General.METATYPE_TIME, request) != 0) return ERR_MISSING_FIELD;
                            ClockOffset = time - DateTime.Now;
                            TimeZone = Int(request, Type_metaType_General.METATYPE_TIMEZONE) ?? TimeZone;
                            Daylight = Int(request, Type_metaType_General.METATYPE_DAYLIGHT) ?? Daylight;
                            return 0;
                        }
                    case C.COMMAND_METATYPE_SIGN_WRITE:
                        Signature = Text(request, Type_metaType_Signature.METATYPE_SIGN) ?? Signature;
                        return 0;
                    case C.COMMAND_METATYPE_SIGN_READ: Add(ref r, ref n, Type_metaType_Signature.METATYPE_SIGN, Signature); return 0;
                    case C.COMMAND_RTP_START: RtpStreaming = true; return 0;
                    case C.COMMAND_RTP_STOP: RtpStreaming = false; return 0;
                    // The GPS answer is fixed: data is always flagged valid, the position,
                    // altitude and satellite counts never change, the speed is always zero, and
                    // only the time follows the clock. A real receiver reports what it measures.
                    case C.COMMAND_GPS_GETINFO:
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_DATAVALID, 1);
                        Add(ref r, ref n, Type_metaType_General.METATYPE_TIME, Now);
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_LATITUDE, 45464211);
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_LONGITUDE, 9191383);
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_ALTITUDE, 12200);
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_SPEED_CMS, 0);
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_VISIBLE_SATELLITES, 9);
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_TRACKED_SATELLITES, 7);
                        Add(ref r, ref n, Type_metaType_GPS.METATYPE_GPS_INSVISIBLE_SATELLITES, 0);
                        return 0;
                    case C.COMMAND_GET_STROBO_CONFIG: Add(ref r, ref n, Type_metaType_Strobo.METATYPE_STROBO_INT_STATUS, StroboStatus); return 0;
                    case C.COMMAND_GET_SET_STROBO_CONFIG:
                        StroboStatus = Int(request, Type_metaType_Strobo.METATYPE_STROBO_INT_STATUS) ?? StroboStatus;
                        return 0;
                    // Upload only requires the flags field and the buffer, then keeps the
                    // package's length and the start time; the package itself is never unpacked or
                    // installed. The status command below reports progress from elapsed time
                    // alone. A real device installs what it receives.
                    case C.COMMAND_UPDATE_UPLOAD:
                        {
                            if (Int(request, Type_metaType_Upload_Download.METATYPE_MANAGE_COMPRESSOR_FLAGS_INT32) == null
                                || BufferInterface.Interpreter_GetBuffer(out byte[] pack, Type_metaType_Upload_Download.METATYPE_MANAGE_COMPRESSOR_BUFFER, request) != 0)
                                return ERR_MISSING_FIELD;
                            UpdateSize = pack.Length;
                            UpdateStarted = DateTime.Now;
                            return 0;
                        }
                    case C.COMMAND_UPDATE_GET_STATUS:
                        {
                            // tenths of a percent over half a second; an empty pack fails
                            int tenths = UpdateSize < 0 ? 1000 : Math.Min(1000, (int)(DateTime.Now - UpdateStarted).TotalMilliseconds * 2);
                            int status = UpdateSize == 0 ? 2 : tenths < 1000 ? 1 : 0;
                            Add(ref r, ref n, Type_metaType_Upload_Download.METATYPE_MANAGE_INSTALL_TOT_KB, UpdateSize == 0 ? 0 : tenths);
                            Add(ref r, ref n, Type_metaType_Upload_Download.METATYPE_MANAGE_INSTALL_STATUS, status);
                            return 0;
                        }
                    case C.COMMAND_TRAFFICLIGHT_SETSTATE:
                        ForcedRed = (Int(request, Type_metaType_Flags.METATYPE_ENABLEMENT_FLAG) ?? 0) != 0;
                        return 0;
                }
            }
            return Stream(session, command, channel, request, ref r, ref n);
        }

        void Diagnostic(ref byte[] r, ref int n)
        {
            Add(ref r, ref n, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_STATUS, (int)(Temperature > 60 ? statusDiagnosticEnum.DIAG_WARNING : statusDiagnosticEnum.DIAG_OK));
            var items = new Dictionary<int, string>
            {
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_TMP_STATUS, $"temperature {Temperature} C" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_HUM_STATUS, "humidity 40%" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_SDCARD_STATUS, $"rcb {RcbUsed}/{RcbTotal}" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_MA_STATUS, "current 420 mA" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_INCLI_STATUS, "inclination 0.5 deg" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_MEMORY_STATUS, "memory 35%" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_PROCESS_STATUS, EngineEnabled ? "engine running" : "engine disabled" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_SNTP_TIME_SYNC, "time synchronized" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_CAMERAOCR, "ocr camera connected" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_CAMERACTX, "context camera connected" },
                { Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_PLATEREADING, $"{RcbEvents} plates read" },
            };
            foreach (var item in items)
            {
                byte[] sub = null;
                int length = 0;
                bool warn = item.Key == Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_PROCESS_STATUS && !EngineEnabled;
                Add(ref sub, ref length, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_STATUS, (int)(warn ? statusDiagnosticEnum.DIAG_WARNING : statusDiagnosticEnum.DIAG_OK));
                Add(ref sub, ref length, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_DESCRIPTION, item.Value);
                Add(ref r, ref n, item.Key, BufferInterface.WithHeader(sub, length));
            }
        }

        /// <summary>The 13 files; with a filter only their lines that hold it (files left empty are
        /// left out), with the metadata flag their descriptions too.</summary>
        void GetConfiguration(byte[] request, ref byte[] r, ref int n)
        {
            string filter = Text(request, Type_metaType_Conf.METATYPE_FILE_CONF_FILTER);
            bool metadata = (Int(request, Type_metaType_Conf.METATYPE_FILE_FLAG_METADATA) ?? 0) == 1;
            for (int i = 0; i < 13; i++)
            {
                string content = Configuration[Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF + i];
                if (filter != null)
                    content = string.Join("\n", content.Split('\n').Where(line => line.Contains(filter)));
                if (content.Length == 0) continue;
                Add(ref r, ref n, Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF + i, content);
                if (metadata)
                    Add(ref r, ref n, Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF_METADATA + i, Configuration[Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF_METADATA + i]);
            }
        }

        /// <summary>With a status, sets it; without, reloads the list from its file when it has one.</summary>
        int UpdateList(byte[] request, int statusCode, string file, ref string list, ref int status)
        {
            int? newStatus = Int(request, statusCode);
            if (newStatus != null) status = newStatus.Value;
            else if (Files.TryGetValue(file, out byte[] content)) list = Ascii.GetString(content).Trim();
            return 0;
        }

        static int GetList(string list, int status, ref byte[] r, ref int n)
        {
            string content = status == 0 ? "" : list;
            Add(ref r, ref n, Type_metatype_List.METATYPE_LIST_COUNT, content.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
            Add(ref r, ref n, Type_metatype_List.METATYPE_LIST_CONTENT, content);
            return 0;
        }

        int SetOutput(byte[] request, bool on)
        {
            int? number = Int(request, Type_metaType_IO.METATYPE_IO_NUMBER);
            if (number == null || number < 0 || number >= Outputs) return ERR_NO_SUCH_OUTPUT;
            OutputBits = on ? OutputBits | (1 << number.Value) : OutputBits & ~(1 << number.Value);
            return 0;
        }

        static void ReadSize(byte[] request, Session s)
        {
            if (BufferInterface.Interpreter_GetBuffer(out byte[] size, Type_metaType_Image.METATYPE_IMG_SIZE, request) == 0 && size.Length >= 8)
            {
                s.Width = BitConverter.ToInt32(size, 0);
                s.Height = BitConverter.ToInt32(size, 4);
            }
        }

        /// <summary>A JPEG picture of the channel: a gradient with a bar that moves frame by frame.</summary>
        static void AddImage(Session s, ref byte[] r, ref int n)
        {
            using (var bitmap = new Bitmap(s.Width, s.Height, PixelFormat.Format24bppRgb))
            using (var g = Graphics.FromImage(bitmap))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.FromArgb(40 * s.Channel % 256, 90, 160));
                g.FillRectangle(Brushes.White, (s.Sent * 8) % Math.Max(1, s.Width), 0, 4, s.Height);
                var encoder = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)s.Quality);
                bitmap.Save(ms, encoder, parameters);
                var record = new byte[8 + ms.Length];
                BitConverter.GetBytes(s.Width).CopyTo(record, 0);
                BitConverter.GetBytes(s.Height).CopyTo(record, 4);
                ms.ToArray().CopyTo(record, 8);
                Add(ref r, ref n, IMAGE, record);
            }
        }

        /// <summary>The stream commands: start, a frame at a time, stop.</summary>
        int Stream(Session s, int command, int channel, byte[] request, ref byte[] r, ref int n)
        {
            switch (command)
            {
                case LIVE_START:
                case TRANSIT_START:
                    if (channel < 0 || channel >= Channels) return ERR_NO_SUCH_CHANNEL;
                    s.Quality = Int(request, Type_metaType_Image.METATYPE_IMG_QUALITY) ?? 80;
                    s.Width = 160;
                    s.Height = 120;
                    ReadSize(request, s);
                    return Begin(s, command, channel);
                case DIAG_START:
                case LIGHT_START:
                    return Begin(s, command, channel);
                case ARCHIVE_START:
                    if (BufferInterface.Interpreter_GetDateTime(out s.From, ARCHIVE_FROM, request) != 0
                        || BufferInterface.Interpreter_GetDateTime(out s.To, ARCHIVE_TO, request) != 0) return ERR_MISSING_FIELD;
                    if (s.To <= s.From) return ERR_BAD_INTERVAL;
                    return Begin(s, command, channel);
                case LIVE_STOP:
                case TRANSIT_STOP:
                case DIAG_STOP:
                case LIGHT_STOP:
                case ARCHIVE_STOP:
                    if (s.Stream == 0) return ERR_NOT_STREAMING;
                    s.Stream = 0;
                    return 0;
                case LIVE_DATA:
                case TRANSIT_DATA:
                case DIAG_DATA:
                case LIGHT_DATA:
                case ARCHIVE_DATA:
                    return Frame(s, command, ref r, ref n);
                default:
                    return ERR_UNKNOWN_COMMAND;
            }
        }

        static int Begin(Session s, int command, int channel)
        {
            s.Stream = command;
            s.Channel = channel;
            s.Started = DateTime.Now;
            s.Sent = 0;
            return 0;
        }

        int Frame(Session s, int command, ref byte[] r, ref int n)
        {
            bool matches = (s.Stream == LIVE_START && command == LIVE_DATA) || (s.Stream == TRANSIT_START && command == TRANSIT_DATA)
                || (s.Stream == DIAG_START && command == DIAG_DATA) || (s.Stream == LIGHT_START && command == LIGHT_DATA)
                || (s.Stream == ARCHIVE_START && command == ARCHIVE_DATA);
            if (!matches) return ERR_NOT_STREAMING;
            if (s.Stream == ARCHIVE_START)
            {
                if (s.Sent >= ARCHIVE_FRAMES) return ERR_END_OF_ARCHIVE;
                var record = new byte[8 + 64];
                BitConverter.GetBytes(s.Width).CopyTo(record, 0);
                BitConverter.GetBytes(s.Height).CopyTo(record, 4);
                for (int i = 8; i < record.Length; i++) record[i] = (byte)(s.Sent + i);
                Add(ref r, ref n, IMAGE, record);
                Add(ref r, ref n, IMAGE_TIME, s.From + TimeSpan.FromTicks((s.To - s.From).Ticks * s.Sent / ARCHIVE_FRAMES));
                Add(ref r, ref n, FRAME_TYPE, s.Sent == 0 ? 10 : 11);
                s.Sent++;
                return 0;
            }
            // live streams have a new frame every FRAME_INTERVAL_MS
            int available = (int)((DateTime.Now - s.Started).TotalMilliseconds / FRAME_INTERVAL_MS);
            if (s.Sent >= available) return Constants.NET_ERROR_NO_DATA;
            s.Sent = available;
            lock (sync)
            {
                switch (s.Stream)
                {
                    case LIVE_START:
                        AddImage(s, ref r, ref n);
                        Add(ref r, ref n, IMAGE_TIME, Now);
                        break;
                    case TRANSIT_START:
                        Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_SERIAL, Serial);
                        Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_NETBIOS_NAME, NetbiosName);
                        AddImage(s, ref r, ref n);
                        Add(ref r, ref n, IMAGE_TIME, Now);
                        break;
                    case DIAG_START:
                        Diagnostic(ref r, ref n);
                        break;
                    case LIGHT_START:
                        {
                            byte[] right = null, left = null;
                            int rn = 0, ln = 0, phase = s.Sent % 3;
                            Add(ref right, ref rn, 12526, ForcedRed ? "RED" : new[] { "GREEN", "YELLOW", "RED" }[phase]);
                            Add(ref right, ref rn, 12532, "R" + s.Sent);
                            Add(ref right, ref rn, 12527, !ForcedRed && phase == 0 ? 1 : 0);
                            Add(ref right, ref rn, 12528, !ForcedRed && phase == 1 ? 1 : 0);
                            Add(ref right, ref rn, 12529, ForcedRed || phase == 2 ? 1 : 0);
                            Add(ref right, ref rn, 12026, Now);
                            Add(ref left, ref ln, 12526, "NODATA");
                            Add(ref left, ref ln, 12532, "L" + s.Sent);
                            Add(ref r, ref n, 12530, BufferInterface.WithHeader(right, rn));
                            Add(ref r, ref n, 12531, BufferInterface.WithHeader(left, ln));
                            break;
                        }
                }
            }
            return 0;
        }

        /// <summary>Answers a broadcast; false when this device does not answer it.</summary>
        public bool Broadcast(int command, byte[] request, ref byte[] r, ref int n)
        {
            lock (sync)
            {
                if (command == C.COMMAND_BC_SEARCH_ALL)
                {
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS, MacBytes());
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_EXTERNAL_ID, Serial);
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_IP_ADDRESS, IpBytes(Ip));
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_MASK, IpBytes(Mask));
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_GATEWAY, IpBytes(Gateway));
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_NETBIOS_NAME, NetbiosName);
                    Add(ref r, ref n, Type_metaType_Service.METATYPE_SYSTEM_BOARDCODE, BoardCode);
                    Add(ref r, ref n, Type_metaType_Service.METATYPE_BC_TICK_COUNT, (int)(DateTime.Now - BootTime).TotalMilliseconds);
                    Add(ref r, ref n, Type_metaType_General.METATYPE_TIME, Now);
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_FIRMWARE_VERSION_HIGH, VersionHigh);
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_FIRMWARE_VERSION_LOW, VersionLow);
                    Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_FIRMWARE_DESCRIPTION, SoftwareVersion);
                    return true;
                }
                if (command != C.COMMAND_BC_REBOOT && command != BC_SET_NETWORK_PARAMETERS) return false;
                if (BufferInterface.Interpreter_GetBuffer(out byte[] mac, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS, request) != 0
                    || !mac.Take(6).SequenceEqual(MacBytes().Take(6))) return false;
                if (command == C.COMMAND_BC_REBOOT) BootTime = DateTime.Now;
                else
                {
                    if (BufferInterface.Interpreter_GetBuffer(out byte[] ip, Type_metaType_Broadcast.METATYPE_BC_NEW_IP_ADDRESS, request) != 0
                        || BufferInterface.Interpreter_GetBuffer(out byte[] mask, Type_metaType_Broadcast.METATYPE_BC_NEW_MASK, request) != 0
                        || BufferInterface.Interpreter_GetBuffer(out byte[] gw, Type_metaType_Broadcast.METATYPE_BC_NEW_GATEWAY, request) != 0)
                        return false;
                    Ip = IpText(ip);
                    Mask = IpText(mask);
                    Gateway = IpText(gw);
                }
                Add(ref r, ref n, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS, MacBytes());
                return true;
            }
        }

        /// <summary>The MAC as the broadcasts carry it: last byte first, in 8 bytes.</summary>
        byte[] MacBytes()
        {
            var bytes = new byte[8];
            var parts = Mac.Split(':');
            for (int i = 0; i < 6; i++) bytes[5 - i] = Convert.ToByte(parts[i], 16);
            return bytes;
        }

        static byte[] IpBytes(string ip) => ip.Split('.').Select(byte.Parse).Reverse().ToArray();

        static string IpText(byte[] b) => $"{b[3]}.{b[2]}.{b[1]}.{b[0]}";

        /// <summary>Pushes one decoded result to a receiver: a field buffer, or its text form.</summary>
        public void PushResult(string host, int port, bool asString)
        {
            byte[] data;
            lock (sync)
            {
                if (asString)
                    data = Ascii.GetBytes($"PLATE:AB123CD;SERIAL:{Serial};TIME:{Now:yyyy-MM-dd HH:mm:ss}");
                else
                {
                    byte[] r = null;
                    int n = 0;
                    Add(ref r, ref n, 14000, Now.ToString("yyyy-MM-dd"));
                    Add(ref r, ref n, 14001, Now.ToString("HH:mm:ss"));
                    Add(ref r, ref n, 14002, NetbiosName);
                    Add(ref r, ref n, 14003, "AB123CD");
                    Add(ref r, ref n, 14006, 1);
                    for (int id = 0; id < 4; id++) Add(ref r, ref n, 14062 + id, id + 1);
                    var s = new Session();
                    byte[] image = null;
                    int length = 0;
                    AddImage(s, ref image, ref length);
                    BufferInterface.Interpreter_GetBuffer(out byte[] record, IMAGE, image);
                    Add(ref r, ref n, 14020, record.Skip(8).ToArray());
                    data = BufferInterface.WithHeader(r, n);
                }
            }
            using (var client = new TcpClient(host, port))
                client.GetStream().Write(data, 0, data.Length);
        }
    }
}
