using ntcpsdk.NET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using VRC;

namespace VRCLibrary.NET
{
    /// <summary>
    /// Wraps a single VRCClient connection. Every instance API apart from OpenConnection,
    /// CloseConnection and IsConnected uses the handle without a null check. OpenConnection must
    /// succeed first, or those calls throw NullReferenceException. The static broadcast methods
    /// need no connection.
    /// </summary>
    public class VRCLibraryNET
    {
        /// <summary>
        /// Must equal the number of filelist entries filled in the constructor. VRC_ReadConf loops
        /// this many times over filelist and reads its result slots 0 to 12 by fixed index.
        /// </summary>
        private const int MANAGED_FILES = 13;

        /// <summary>
        /// Tags under which the VRC_GetImage reply carries the image body and its acquisition time.
        /// </summary>
        private const int METATYPE_IMAGE_CONTENT = 2000;
        private const int METATYPE_IMAGE_TIME = 2001;
        /// <summary>
        /// Tag used only when writing the daylight status. VRC_ReadDateTime reads it under
        /// Type_metaType_General.METATYPE_DAYLIGHT, so reading and writing use different tags.
        /// </summary>
        private const int METATYPE_DAYLIGHT_SET = 13210;
        /// <summary>
        /// Command code passed by VRC_BCSetNetworkParameters in place of a Type_Commands_Code
        /// member.
        /// </summary>
        private const int COMMAND_BC_SET_NETWORK_PARAMETERS = 26035;

        private VRCClient _ConnectionHandle;
        internal VRCClient ConnectionHandle
        {
            get
            {
                return _ConnectionHandle;
            }
        }

        /// <summary>
        /// Pairs the tag of one configuration file with the tag of its metadata, plus a short
        /// identifier.
        /// </summary>
        private struct entryfile
        {
            public int filecode;
            public int metacode;
            public string fileid;
        }

        private entryfile[] filelist;

        /// <summary>
        /// Classe principale che implementa le API del VRC
        /// </summary>
        public VRCLibraryNET()
        {
            _ConnectionHandle = null;

            // Index order matters. VRC_ReadConf copies result slot i into a fixed C_Configuration
            // field, so entries must keep these positions. An entry left unset would keep filecode
            // and metacode 0.
            filelist = new entryfile[MANAGED_FILES];

            filelist[0].filecode = Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF;
            filelist[0].metacode = Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF_METADATA;
            filelist[0].fileid = "device";

            filelist[1].filecode = Type_metaType_Conf.METATYPE_FILE_FRAMEGRAB_CONF;
            filelist[1].metacode = Type_metaType_Conf.METATYPE_FILE_FRAMEGRAB_CONF_METADATA;
            filelist[1].fileid = "framegrab";

            filelist[2].filecode = Type_metaType_Conf.METATYPE_FILE_CONTESTXT_CONF;
            filelist[2].metacode = Type_metaType_Conf.METATYPE_FILE_CONTESTXT_CONF_METADATA;
            filelist[2].fileid = "context";

            filelist[3].filecode = Type_metaType_Conf.METATYPE_FILE_DETECTIONENGINE_CONF;
            filelist[3].metacode = Type_metaType_Conf.METATYPE_FILE_DETECTIONENGINE_CONF_METADATA;
            filelist[3].fileid = "engine";

            filelist[4].filecode = Type_metaType_Conf.METATYPE_FILE_OCR_CONF;
            filelist[4].metacode = Type_metaType_Conf.METATYPE_FILE_OCR_CONF_METADATA;
            filelist[4].fileid = "ocrcfg";

            filelist[5].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_READ_CONF;
            filelist[5].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_READ_CONF_METADATA;
            filelist[5].fileid = "evt_read";

            filelist[6].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_NOTREAD_CONF;
            filelist[6].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_NOTREAD_CONF_METADATA;
            filelist[6].fileid = "evt_notread";

            filelist[7].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_NOPLATE_CONF;
            filelist[7].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_NOPLATE_CONF_METADATA;
            filelist[7].fileid = "evt_noplate";

            filelist[8].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_MATCH_CONF;
            filelist[8].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_MATCH_CONF_METADATA;
            filelist[8].fileid = "evt_matcha";

            filelist[9].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_MATCH_CONFB;
            filelist[9].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_MATCH_CONFB_METADATA;
            filelist[9].fileid = "evt_matchb";

            filelist[10].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_NOMATCH_CONF;
            filelist[10].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_NOMATCH_CONF_METADATA;
            filelist[10].fileid = "evt_nomatcha";

            filelist[11].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_NOMATCH_CONFB;
            filelist[11].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_NOMATCH_CONFB_METADATA;
            filelist[11].fileid = "evt_nomatchb";

            filelist[12].filecode = Type_metaType_Conf.METATYPE_FILE_EVT_ALARM_CONF;
            filelist[12].metacode = Type_metaType_Conf.METATYPE_FILE_EVT_ALARM_CONF_METADATA;
            filelist[12].fileid = "evt_alarm";
        }
        //==================================
        // CONNECTION MANAGEMENT
        //==================================

        #region CONNECTION MANAGEMENT

        /// <summary>
        /// Close connection to the device
        /// </summary>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int CloseConnection()
        {
            // With no open connection this does nothing and still returns NET_SUCCESS, so repeated
            // calls are harmless.
            if (_ConnectionHandle != null)
            {
                _ConnectionHandle.Close();
                _ConnectionHandle = null;
            }
            return ntcpsdk.NET.Constants.NET_SUCCESS;
        }

        /// <summary>
        /// Open new connection to device
        /// </summary>
        /// <param name="IpDevice">IP address of the device</param>
        /// <param name="PortDevice">Device port number</param>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int OpenConnection(string IpDevice, ushort PortDevice)
        {
            return OpenConnection(IpDevice, PortDevice, false, "0.0.0.0");
        }

        /// <summary>
        /// Open new connection to device
        /// </summary>
        /// <param name="IpDevice">IP address of the device</param>
        /// <param name="PortDevice">Device port number</param>
        /// <param name="RunKeepAlive">Executes a thread that performs automatically KEEP_ALIVE commands</param>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int OpenConnection(string IpDevice, ushort PortDevice, bool RunKeepAlive)
        {
            return OpenConnection(IpDevice, PortDevice, RunKeepAlive, "0.0.0.0");
        }

        /// <summary>
        /// Open new connection to device
        /// </summary>
        /// <param name="IpDevice">IP address of the device</param>
        /// <param name="PortDevice">Device port number</param>
        /// <param name="RunKeepAlive">Executes a thread that performs automatically KEEP_ALIVE commands</param>
        /// <param name="LocalIP">Local IP address, if "0.0.0.0" uses default</param>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int OpenConnection(string IpDevice, ushort PortDevice, bool RunKeepAlive, string LocalIP)
        {
            // Any existing client is closed first, so an instance never holds more than one
            // connection.
            if (_ConnectionHandle != null)
                CloseConnection();

            // Every command on this connection uses the fixed COMMAND_TIMEOUT_MS. The client is
            // stored before Open runs, so it stays assigned even when Open fails. IsConnected then
            // asks the client, and CloseConnection still closes it.
            _ConnectionHandle = new VRCClient(LocalIP, IpDevice, PortDevice, (int)Type_Commands_Code.COMMAND_TIMEOUT_MS, RunKeepAlive);
            return _ConnectionHandle.Open();
        }

        /// <summary>
        /// Verify if connection is open
        /// </summary>
        /// <returns>True if connection open, false otherwise</returns>
        public bool IsConnected()
        {
            // Without a client this answers false without touching the network.
            if (_ConnectionHandle == null) return false;
            return _ConnectionHandle.IsConnected();
        }

        /// <summary>
        /// Execute communication test
        /// </summary>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int VRC_NOP()
        {
            // Throws NullReferenceException if no connection has been opened.
            return _ConnectionHandle.NOP();
        }

        #endregion CONNECTION MANAGEMENT

        //==================================
        // COMMON API
        //==================================

        #region COMMON API

        /// <summary>
        /// Reboot the device
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_Reboot()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // sys_ret is the local or transport result, and srv_ret is the device's own answer.
            // The device code is returned only when the transport step succeeded; otherwise the
            // transport error wins. Every API below combines the two the same way.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_SYSTEM_REBOOT, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Get informazioni sul dispositivo
        /// </summary>
        /// <param name="info">Struttura contenente le informazioni di stato</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetDeviceInfo(out C_GetDeviceInfo info)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            
            byte[] back_buffer = null;

            // info is replaced before the request. Fields are filled in the order below, and the
            // first missing tag ends the call, so earlier fields hold values while later ones keep
            // their defaults.
            info = new C_GetDeviceInfo();
                        
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_SYSTEM_GETINFO, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.SerialNumber, Type_metaType_Service.METATYPE_SYSTEM_SERIAL, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.BoardCode, Type_metaType_Service.METATYPE_SYSTEM_BOARDCODE, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.BoardRevision, Type_metaType_Service.METATYPE_SYSTEM_BOARDREVISION, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.FPGAVersion, Type_metaType_Service.METATYPE_SYSTEM_FPGAVERSION, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.Temperature, Type_metaType_Service.METATYPE_SYSTEM_TEMPERATURE, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            // The description is read from the software-version tag and decoded as ASCII.
            sys_ret = BufferInterface.Interpreter_GetString(out info.Description, Type_metaType_Service.METATYPE_SYSTEM_SWVERSION, back_buffer, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.NumHardwareChannel, Type_metaType_Service.METATYPE_SYSTEM_CHANNELS_NR, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        /// <summary>
        /// Get diagnostic informations
        /// </summary>
        /// <param name="diagnosticInfo">Struttura contenente le informazioni del sistema</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetDiagnostic(out C_GetDiagnostic diagnosticInfo)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int get_int;
            byte[] back_buffer = null;

            diagnosticInfo = new C_GetDiagnostic();

            //Read informations from VRC
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GET_DIAGNOSTIC, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out get_int, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_STATUS, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            // The raw int is cast without a range check, so a value with no named
            // statusDiagnosticEnum member still ends up in DiaGlobal.
            diagnosticInfo.DiaGlobal = (statusDiagnosticEnum)get_int;

            // Each diagnostic group is parsed into its field by Internal.diagSubBuffer. The first
            // failure stops the call, leaving later groups at their defaults.
            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagTemperature, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_TMP_STATUS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagHumidity, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_HUM_STATUS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagSecureDigital, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_SDCARD_STATUS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagCurrMamp, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_MA_STATUS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagInclinometer, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_INCLI_STATUS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagMemoryStatus, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_MEMORY_STATUS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagProcessStatus, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_PROCESS_STATUS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagTimeSyncro, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_SNTP_TIME_SYNC);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagCameraOCR, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_CAMERAOCR);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagCameraCTX, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_CAMERACTX);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = Internal.diagSubBuffer(ref diagnosticInfo.DiagPlateRead, back_buffer, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_LIST_PLATEREADING);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        /// <summary>
        /// Format event storage area
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_FormatRCB()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // A command with no payload. Results combine as in VRC_Reboot.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_FORMAT_RCB, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Get information about the event storage area
        /// </summary>
        /// <param name="info">Struttura contenente le informazioni di stato</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetRcbInfo(out C_GetRcbInfo info)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] back_buffer = null;

            info = new C_GetRcbInfo();

            // info is replaced before this request, so on failure the caller gets an empty object.
            // Sizes and event count are then read in order, and the first missing tag ends the
            // call.
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GET_RCB_INFO, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out info.TotalSize, Type_metatype_RCBInfo.METATYPE_RCBINFO_TOTALSIZE, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out info.UsedSize, Type_metatype_RCBInfo.METATYPE_RCBINFO_USEDSIZE, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out info.NumberOfEvents, Type_metatype_RCBInfo.METATYPE_RCBINFO_NUMBER_OF_EVENTS, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            return sys_ret;
        }

        /// <summary>
        /// Enable the engine
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_EnableEngine()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // A command with no payload. Results combine as in VRC_Reboot.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_ENGINE_ENABLE, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Disable the engine
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_DisableEngine()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // A command with no payload. Results combine as in VRC_Reboot.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_ENGINE_DISABLE, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        #endregion COMMON API

        //==================================
        // FILE SHARING
        //==================================

        #region FILE SHARING

        /// <summary>
        /// Read configuration files
        /// </summary>
        /// <param name="Filename">File name</param>
        /// <param name="FileContent">File content</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReadFile(string Filename, out string FileContent)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            byte[] backMsg_buffer = null;
            byte[] msg_buffer = null;
            // FileContent stays "" on any failure. Both name and content use Encoding.ASCII, so
            // bytes above 0x7F in the reply decode to '?'. Use the byte[] overload for content
            // that is not plain ASCII.
            FileContent = "";

            //Set metaType_FileName in 'msg_buffer'
            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, Filename, Type_metaType_General.METATYPE_FILENAME, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Read the 'Filename' file
            sys_ret = _ConnectionHandle.SendReceiveBuffer(Type_Commands_Code.COMMAND_READ_FILE, msg_buffer, data_count, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Read response 'backMsg_buffer' to extract metaType_Filecontent
            sys_ret = BufferInterface.Interpreter_GetString(out FileContent, Type_metaType_General.METATYPE_FILECONTENT, backMsg_buffer, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        /// <summary>
        /// Read configuration files - Binary Version
        /// </summary>
        /// <param name="Filename">File name</param>
        /// <param name="FileContentBin">File content</param>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int VRC_ReadFile(string Filename, out byte[] FileContentBin)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            byte[] backMsg_buffer = null;
            byte[] msg_buffer = null;
            // Uses the same COMMAND_READ_FILE request as the text overload, but returns the
            // content bytes without decoding. The output stays null on failure.
            FileContentBin = null;

            //Set metaType_FileName in 'msg_buffer'
            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, Filename, Type_metaType_General.METATYPE_FILENAME, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Read the 'Filename' file
            sys_ret = _ConnectionHandle.SendReceiveBuffer(Type_Commands_Code.COMMAND_READ_FILE, msg_buffer, data_count, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Read response 'backMsg_buffer' to extract metaType_Filecontent
            sys_ret = BufferInterface.Interpreter_GetBuffer(out FileContentBin, Type_metaType_General.METATYPE_FILECONTENT, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        /// <summary>
        /// Write configuration files
        /// </summary>
        /// <param name="Filename">File name</param>
        /// <param name="FileContent">File content</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_WriteFile(string Filename, string FileContent)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // The name is added before the content. Encoding.ASCII turns every character above
            // 0x7F into '?', so "è" is written as "?".
            int data_count = 0;
            byte[] msg_buffer = null;

            //Set metaType_FileName in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, Filename, Type_metaType_General.METATYPE_FILENAME, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Set metaType_Filecontent in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, FileContent, Type_metaType_General.METATYPE_FILECONTENT, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Write file 'Filename'
            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_WRITE_FILE, msg_buffer, data_count, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Write configuration files - Binary Version
        /// </summary>
        /// <param name="Filename">File name</param>
        /// <param name="FileContentBin">File content</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_WriteFile(string Filename, byte[] FileContentBin)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // The name is still ASCII-encoded, but the content bytes are passed through unchanged.
            int data_count = 0;
            byte[] msg_buffer = null;

            //Set metaType_FileName in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, Filename, Type_metaType_General.METATYPE_FILENAME, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Set metaType_Filecontent in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref data_count, FileContentBin, Type_metaType_General.METATYPE_FILECONTENT);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Write file 'Filename'
            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_WRITE_FILE, msg_buffer, data_count, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Delete file on system
        /// </summary>
        /// <param name="Filename">File name</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_DeleteFile(string Filename)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // Only the file name is sent. The device's answer comes back through srv_ret.
            int data_count = 0;
            byte[] msg_buffer = null;

            //Set metaType_FileName in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, Filename, Type_metaType_General.METATYPE_FILENAME, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Delete file 'Filename'
            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_DELETE_FILE, msg_buffer, data_count, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Delete all temporary files
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_CleanTransit()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // A command with no payload. Results combine as in VRC_Reboot.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_CLEAN_TRANSIT, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Get the configurations currently used by the system
        /// </summary>
        /// <param name="cfg">Present configurations on the VRC</param>
        /// <param name="meta">Description of configurations</param>
        /// <param name="get_metadata"> if false skip the download of metadata</param>
        /// <param name="filter">List of file to apply. S if null or empty no filter is applied</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReadConf(ref C_Configuration cfg, ref C_ConfigurationMetadata meta, bool get_metadata, string filter)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            byte[] msg_buffer = null;
            byte[] backMsg_buffer = null;
            string[] list = new string[MANAGED_FILES];

            if (list == null)
                return ntcpsdk.NET.Constants.NET_ERROR;

            // cfg and meta are replaced before the request. Even on failure, the caller's previous
            // objects are dropped and empty ones are returned.
            cfg = new C_Configuration();
            meta = new C_ConfigurationMetadata();

            if (get_metadata)
            {
                // The flag is only added when metadata is requested, so the value written here is
                // always 1.
                sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, get_metadata ? 1 : 0, Type_metaType_Conf.METATYPE_FILE_FLAG_METADATA);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            // Any non-null filter is sent, including an empty string. Only null leaves the filter
            // out.
            if (filter != null)
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, filter, Type_metaType_Conf.METATYPE_FILE_CONF_FILTER, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            //Read configuration on the VRC
            sys_ret = _ConnectionHandle.SendReceiveBuffer(Type_Commands_Code.COMMAND_GET_CONFIGURATION, msg_buffer, data_count, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // filelist[i].filecode selects which file to extract. NET_ERROR_MALFORMED_MSG for a
            // file is taken as that file being absent, not a failure, so a partial reply still
            // succeeds. Any other error aborts before a cfg field is set.
            for (int i = 0; i < MANAGED_FILES; i++)
            {
                sys_ret = BufferInterface.Interpreter_GetString(out list[i], filelist[i].filecode, backMsg_buffer, Encoding.ASCII);
                if (sys_ret == ntcpsdk.NET.Constants.NET_ERROR_MALFORMED_MSG)
                    sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
                else if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }
            // Slots follow filelist order (8 match A, 9 match B, 10 no-match A, 11 no-match B).
            // That is why cfgEvtNoMatchA reads [10] and cfgEvtMatchB reads [9]. Reordering
            // filelist requires changing these indices as well.
            cfg.cfgDevice = list[0];
            cfg.cfgFramegrab = list[1];
            cfg.cfgCtx = list[2];
            cfg.cfgEngine = list[3];
            cfg.cfgOcr = list[4];
            cfg.cfgEvtRead = list[5];
            cfg.cfgEvtNotRead = list[6];
            cfg.cfgEvtNoPlate = list[7];
            cfg.cfgEvtMatchA = list[8];
            cfg.cfgEvtNoMatchA = list[10];
            cfg.cfgEvtMatchB = list[9];
            cfg.cfgEvtNoMatchB = list[11];
            cfg.cfgEvtAlarm = list[12];

            if (get_metadata)
            {
                // Metadata comes from the same reply, using each entry's metacode. When
                // get_metadata is false, meta stays the empty object created above.
                list = new string[MANAGED_FILES];
                if (list == null)
                {
                    return ntcpsdk.NET.Constants.NET_ERROR;
                }

                for (int i = 0; i < MANAGED_FILES; i++)
                {
                    sys_ret = BufferInterface.Interpreter_GetString(out list[i], filelist[i].metacode, backMsg_buffer, Encoding.ASCII);
                    if (sys_ret == ntcpsdk.NET.Constants.NET_ERROR_MALFORMED_MSG)
                        sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
                    else if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        return sys_ret;
                }
                meta.metaDevice = list[0];
                meta.metaFramegrab = list[1];
                meta.metaCtx = list[2];
                meta.metaEngine = list[3];
                meta.metaOcr = list[4];
                meta.metaEvtRead = list[5];
                meta.metaEvtNotRead = list[6];
                meta.metaEvtNoPlate = list[7];
                meta.metaEvtMatchA = list[8];
                meta.metaEvtNoMatchA = list[10];
                meta.metaEvtMatchB = list[9];
                meta.metaEvtNoMatchB = list[11];
                meta.metaEvtAlarm = list[12];
            }
            return sys_ret;
        }

        /// <summary>
        /// Get the configurations currently used by the system
        /// </summary>
        /// <param name="cfg">Present configurations on the VRC</param>
        /// <param name="meta">Description of configurations</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReadConf(ref C_Configuration cfg, ref C_ConfigurationMetadata meta)
        {
            // Reads without metadata and without a filter.
            return VRC_ReadConf(ref cfg, ref meta, false, null);
        }

        /// <summary>
        /// Get the configurations currently used by the system
        /// </summary>
        /// <param name="cfgDevice">Device configuration</param>
        /// <param name="cfgFramegrab">Framegrab configuration</param>
        /// <param name="cfgCtx">Context configuration</param>
        /// <param name="cfgEngine">Detection engine configuration</param>
        /// <param name="cfgOcr">OCR configuration</param>
        /// <param name="cfgEvtRead">Configuration of Plate Readed event creation</param>
        /// <param name="cfgEvtNotRead">Configuration of Plate Not Readed event creation</param>
        /// <param name="cfgEvtNoPlate">Configuration of No Plate event creation</param>
        /// <param name="cfgEvtAlarm">Configuration of Alarm event creation</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReadConf(ref string cfgDevice, ref string cfgFramegrab, ref string cfgCtx, ref string cfgEngine,
                                ref string cfgOcr, ref string cfgEvtRead, ref string cfgEvtNotRead, ref string cfgEvtNoPlate,
                                ref string cfgEvtAlarm)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            C_Configuration struct_C_Configuration = new C_Configuration();
            C_ConfigurationMetadata struct_C_ConfigurationMetadata = new C_ConfigurationMetadata();

            // All thirteen files are requested, but this overload hands back only nine. The match
            // and no-match A/B files are read and then discarded.
            sys_ret = VRC_ReadConf(ref struct_C_Configuration, ref struct_C_ConfigurationMetadata, false, null);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // Each argument acts as a selector: only a non-null argument is overwritten. Pass ""
            // to receive a file and null to skip it.
            if (cfgDevice != null)
            {
                cfgDevice = struct_C_Configuration.cfgDevice;
            }
            if (cfgFramegrab != null)
            {
                cfgFramegrab = struct_C_Configuration.cfgFramegrab;
            }
            if (cfgCtx != null)
            {
                cfgCtx = struct_C_Configuration.cfgCtx;
            }
            if (cfgEngine != null)
            {
                cfgEngine = struct_C_Configuration.cfgEngine;
            }
            if (cfgOcr != null)
            {
                cfgOcr = struct_C_Configuration.cfgOcr;
            }
            if (cfgEvtRead != null)
            {
                cfgEvtRead = struct_C_Configuration.cfgEvtRead;
            }
            if (cfgEvtNotRead != null)
            {
                cfgEvtNotRead = struct_C_Configuration.cfgEvtNotRead;
            }
            if (cfgEvtNoPlate != null)
            {
                cfgEvtNoPlate = struct_C_Configuration.cfgEvtNoPlate;
            }
            if (cfgEvtAlarm != null)
            {
                cfgEvtAlarm = struct_C_Configuration.cfgEvtAlarm;
            }
            return sys_ret;
        }

        /// <summary>
        /// Sets all specified configurations
        /// </summary>
        /// <param name="cfg">Nuove configurazioni da impostare sul dispositivo</param>
        /// <param name="rebootRequired">true if a reboot is required to complete the operation</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_WriteConf(C_Configuration cfg, out bool rebootRequired)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] backMsg_buffer = null;
            int get_int = 0;

            int data_count = 0;
            byte[] msg_buffer = null;

            // Set first so every early return reports false.
            rebootRequired = false;

            // Null and empty strings are both skipped, so this method cannot write a file with
            // empty content. Only non-empty files are added, in the fixed order below. If all are
            // empty, the request goes out with a null buffer and a count of 0.
            if (!String.IsNullOrEmpty(cfg.cfgDevice))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgDevice, Type_metaType_Conf.METATYPE_FILE_DEVICE_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgFramegrab))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgFramegrab, Type_metaType_Conf.METATYPE_FILE_FRAMEGRAB_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgCtx))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgCtx, Type_metaType_Conf.METATYPE_FILE_CONTESTXT_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEngine))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEngine, Type_metaType_Conf.METATYPE_FILE_DETECTIONENGINE_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgOcr))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgOcr, Type_metaType_Conf.METATYPE_FILE_OCR_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtRead))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtRead, Type_metaType_Conf.METATYPE_FILE_EVT_READ_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtNotRead))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtNotRead, Type_metaType_Conf.METATYPE_FILE_EVT_NOTREAD_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtNoPlate))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtNoPlate, Type_metaType_Conf.METATYPE_FILE_EVT_NOPLATE_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtMatchA))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtMatchA, Type_metaType_Conf.METATYPE_FILE_EVT_MATCH_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtNoMatchA))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtNoMatchA, Type_metaType_Conf.METATYPE_FILE_EVT_NOMATCH_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtMatchB))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtMatchB, Type_metaType_Conf.METATYPE_FILE_EVT_MATCH_CONFB, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtNoMatchB))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtNoMatchB, Type_metaType_Conf.METATYPE_FILE_EVT_NOMATCH_CONFB, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            if (!String.IsNullOrEmpty(cfg.cfgEvtAlarm))
            {
                sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref data_count, cfg.cfgEvtAlarm, Type_metaType_Conf.METATYPE_FILE_EVT_ALARM_CONF, Encoding.ASCII);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            // A reply is needed here because the device reports in it whether a reboot is
            // required.
            sys_ret = _ConnectionHandle.SendReceiveBuffer(Type_Commands_Code.COMMAND_SET_CONFIGURATION, msg_buffer, data_count, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out get_int, Type_metaType_General.METATYPE_FLAG, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // Only exactly 1 means a reboot is required, and any other value reads as false. If
            // the flag is missing, the method returns that error and rebootRequired stays false.
            rebootRequired = (get_int == 1);

            return sys_ret;
        }

        /// <summary>
        /// Sets all specified configurations
        /// </summary>
        /// <param name="cfgDevice">Device configuration </param>
        /// <param name="cfgFramegrab">Framegrab configuration</param>
        /// <param name="cfgCtx"> Context configuration</param>
        /// <param name="cfgEngine">Detection engine configuration</param>
        /// <param name="cfgOcr">OCR configuration</param>
        /// <param name="cfgEvtRead">Configuration of Plate Readed event creation</param>
        /// <param name="cfgEvtNotRead">Configuration of Plate Not Readed event creation</param>
        /// <param name="cfgEvtNoPlate">Configuration of No Plate event creation</param>
        /// <param name="cfgEvtAlarm">Configuration of Alarm event creation</param>
        /// <param name="rebootRequired">true if a reboot is required to complete the operation</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_WriteConf(string cfgDevice, string cfgFramegrab, string cfgCtx, string cfgEngine,
                                 string cfgOcr, string cfgEvtRead, string cfgEvtNotRead, string cfgEvtNoPlate,
                                 string cfgEvtAlarm, out bool rebootRequired)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            C_Configuration struct_C_Configuration = new C_Configuration();

            rebootRequired = false;

            struct_C_Configuration.cfgDevice = cfgDevice;
            struct_C_Configuration.cfgFramegrab = cfgFramegrab;
            struct_C_Configuration.cfgCtx = cfgCtx;
            struct_C_Configuration.cfgEngine = cfgEngine;
            struct_C_Configuration.cfgOcr = cfgOcr;
            struct_C_Configuration.cfgEvtRead = cfgEvtRead;
            struct_C_Configuration.cfgEvtNotRead = cfgEvtNotRead;
            struct_C_Configuration.cfgEvtNoPlate = cfgEvtNoPlate;
            // The match and no-match A/B files are forced to null, so this overload never sends
            // them.
            struct_C_Configuration.cfgEvtMatchA = null;
            struct_C_Configuration.cfgEvtNoMatchA = null;
            struct_C_Configuration.cfgEvtMatchB = null;
            struct_C_Configuration.cfgEvtNoMatchB = null;
            struct_C_Configuration.cfgEvtAlarm = cfgEvtAlarm;

            sys_ret = VRC_WriteConf(struct_C_Configuration, out rebootRequired);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            return sys_ret;
        }

        #endregion FILE SHARING

        //==================================
        // EVENT MANAGEMENT
        //==================================

        #region EVENT MANAGEMENT

        /// <summary>
        /// Initialize a trigger event
        /// </summary>
        /// <param name="PostTimeMs">Duration of event capture (in milliseconds)</param>
        /// <param name="PreviousTimeMs">Time to record events prior to the event trigger (in milliseconds)</param>
        /// <param name="StringID">The identifier of the Event. It is passed to display module as it is.</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_TriggerStart(int PostTimeMs, int PreviousTimeMs, string StringID)
        {
            // Same as the four-argument overload with a trigger shift of 0.
            int sys_ret = VRC_TriggerStart(PostTimeMs, PreviousTimeMs, StringID, 0);
            return sys_ret;
        }

        /// <summary>
        /// Initialize a trigger event
        /// </summary>
        /// <param name="PostTimeMs">Duration of event capture (in milliseconds)</param>
        /// <param name="PreviousTimeMs">Time to record events prior to the event trigger (in milliseconds)</param>
        /// <param name="StringID">The identifier of the Event. It is passed to display module as it is.</param>
        /// <param name="TriggerShiftMs">Adjust the instant to which the trigger time refers (in milliseconds)</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_TriggerStart(int PostTimeMs, int PreviousTimeMs, string StringID, int TriggerShiftMs)
        {
            // The message holds the post time, the event ID (ASCII) and the time shift, in that
            // order.
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            byte[] msg_buffer = null;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, PostTimeMs, Type_metaType_Event.METATYPE_EVENT_POSTTIME);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref buffLen, StringID, Type_metaType_Event.METATYPE_EVENT_ID, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, TriggerShiftMs, Type_metaType_General.METATYPE_TIME_SHIFT);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_EVENT_TRIGGER_START, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        /// <summary>
        /// Initialize a trigger event
        /// </summary>
        /// <param name="PostTimeMs">Duration of event capture (in milliseconds)</param>
        /// <param name="PreviousTimeMs">Time to record events prior to the event trigger (in milliseconds)</param>
        /// <param name="StringID">The identifier of the Event. It is passed to display module as it is.</param>
        /// <param name="TriggerShiftMs">Adjust the instant to which the trigger time refers (in milliseconds)</param>
        /// <param name="laneId">Lane Id</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_TriggerStart(int PostTimeMs, int PreviousTimeMs, string StringID, int TriggerShiftMs, int laneId)
        {
            // Same fields as the four-argument overload, plus laneId.
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            byte[] msg_buffer = null;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, PostTimeMs, Type_metaType_Event.METATYPE_EVENT_POSTTIME);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref buffLen, StringID, Type_metaType_Event.METATYPE_EVENT_ID, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, TriggerShiftMs, Type_metaType_General.METATYPE_TIME_SHIFT);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // laneId is sent under METATYPE_TRIGGERID.
            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, laneId, Type_metaType_General.METATYPE_TRIGGERID);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_EVENT_TRIGGER_START, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        /// <summary>
        /// Set the end of a Event.               
        /// </summary>
        /// <param name="StringID">The identifier of the Event. It is passed to display module as it is.</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_TriggerStop(string StringID)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // Only the event ID is sent. It should match the ID passed to VRC_TriggerStart.
            int buffLen = 0;
            byte[] msg_buffer = null;

            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref buffLen, StringID, Type_metaType_Event.METATYPE_EVENT_ID, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_EVENT_TRIGGER_STOP, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        #endregion EVENT MANAGEMENT

        //==================================
        // LIST HANDLING
        //==================================

        #region LIST HANDLING

        /// <summary>
        /// Update the list entries. 
        /// NOTE: Use VRC_GetListA to verify if the list is up to date.
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReloadListA()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // Uses the same command code as VRC_SetStatusListA. Without a payload it is a plain
            // command; VRC_SetStatusListA sends a status field with it.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_UPDATE_LIST_A, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        /// <summary>
        /// Update whole list A
        /// Use VRC_GetListA to verify if the list is up to date.
        /// </summary>
        /// <param name="status"> new list status 1) fail memory 2) fail file 3) ok 4) updating</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_SetStatusListA(int status)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            byte[] msg_buffer = null;

            // status is sent as given. The documented values are 1 to 4, but no range check is
            // made here.
            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, status, Type_metatype_List.METATYPE_LIST_STATUS_A);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_UPDATE_LIST_A, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        /// <summary>
        /// Update whole list B
        /// Use VRC_GetListB to verify if the list is up to date.
        /// </summary>
        /// <param name="status"> new list status 1) fail memory 2) fail file 3) ok 4) updating</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_SetStatusListB(int status)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            byte[] msg_buffer = null;

            // status is sent as given, with no range check, under the list B tag.
            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, status, Type_metatype_List.METATYPE_LIST_STATUS_B);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_UPDATE_LIST_B, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        /// <summary>
        /// Update the list entries. 
        /// NOTE: Use VRC_GetListB to verify if the list is up to date.
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReloadListB()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // Uses the same command code as VRC_SetStatusListB, but with no payload.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_UPDATE_LIST_B, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        /// <summary>
        /// Get the entire list A
        /// </summary>
        /// <param name="ListString">Contains the entire list on ASCII format</param>
        /// <param name="ListCount">Number of present plate</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetListA(out string ListString, out int ListCount)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] back_buffer = null;

            ListString = "";
            ListCount = 0;

            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GET_LIST_A, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // The count is read before the content. If the content is missing, ListCount already
            // holds the count while ListString stays "".
            sys_ret = BufferInterface.Interpreter_GetInt32(out ListCount, Type_metatype_List.METATYPE_LIST_COUNT, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetString(out ListString, Type_metatype_List.METATYPE_LIST_CONTENT, back_buffer, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        /// <summary>
        /// Get the entire list B
        /// </summary>
        /// <param name="ListString">Contains the entire list on ASCII format</param>
        /// <param name="ListCount">Number of present plate</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetListB(out string ListString, out int ListCount)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] back_buffer = null;

            ListString = "";
            ListCount = 0;

            // Same layout as VRC_GetListA, using the list B command.
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GET_LIST_B, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out ListCount, Type_metatype_List.METATYPE_LIST_COUNT, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetString(out ListString, Type_metatype_List.METATYPE_LIST_CONTENT, back_buffer, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        #endregion LIST HANDLING

        //==================================
        // ERROR COUNTER
        //==================================

        #region ERROR COUNTER

        /// <summary>
        /// Get the error counter
        /// </summary>
        /// <param name="errorInfo">Error and warning counter</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetErrorCounter(out C_ErrorCounter errorInfo)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] back_buffer = null;

            errorInfo = new C_ErrorCounter();
            
            // errorInfo is replaced before the request. Counters are read in order, and the first
            // missing tag ends the call with later counters left at their defaults.
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GET_ERROR_COUNTER, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out errorInfo.FTP_Image, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_FTP_IMG, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out errorInfo.FTP_DB, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_FTP_DB, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out errorInfo.Image_Acquisition, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_IMG, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out errorInfo.GM_Alarm, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_GM, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out errorInfo.SNTP_Sync, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_SNTP, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out errorInfo.TCP_Message, Type_metaType_ErrorCounter.METATYPE_ERRCNT_LIST_NTCPSDK, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            return sys_ret;
        }

        /// <summary>
        /// Reset the counter value
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ResetErrorCounter()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // A command with no payload. Results combine as in VRC_Reboot.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_RESET_ERROR_COUNTER, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        #endregion ERROR COUNTER

        //==================================
        // IO HANDLING
        //==================================

        #region IO HANDLING

        /// <summary>
        /// Read I/O status
        /// </summary>
        /// <param name="input">Input status</param>
        /// <param name="output">Output status</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReadIO(out C_IOStatus input, out C_IOStatus output)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] back_buffer = null;
            int bits = 0;
            
            input = new C_IOStatus();
            output = new C_IOStatus();

            //Read information about VRC
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_IO_GETSTATUS, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get number of input
            sys_ret = BufferInterface.Interpreter_GetInt32(out input.Number, Type_metaType_IO.METATYPE_IO_INPUT_SIGNALS_NUMBER, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get input status
            sys_ret = BufferInterface.Interpreter_GetInt32(out bits, Type_metaType_IO.METATYPE_IO_INPUT_SIGNALS_STATUS, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            // Bit k of the status word gives Status[k]. For example, bits = 5 (binary 101) sets
            // Status[0] and Status[2] and clears Status[1]. The loop stops at the smaller of the
            // reported count and the array length. Bits beyond the array are dropped, and slots
            // beyond the reported count are left untouched.
            for (int k = 0; (k < input.Number) && (k < input.Status.Length); k++)
                input.Status[k] = (bits & (int)(Math.Pow(2, k))) == 0 ? false : true;

            //Get number of output
            sys_ret = BufferInterface.Interpreter_GetInt32(out output.Number, Type_metaType_IO.METATYPE_IO_OUTPUT_SIGNALS_NUMBER, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get output status
            sys_ret = BufferInterface.Interpreter_GetInt32(out bits, Type_metaType_IO.METATYPE_IO_OUTPUT_SIGNALS_STATUS, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            // Same bit mapping as for inputs, reusing 'bits' for the output word.
            for (int k = 0; (k < output.Number) && (k < output.Status.Length); k++)
                output.Status[k] = (bits & (int)(Math.Pow(2, k))) == 0 ? false : true;
            return sys_ret;
        }

        /// <summary>
        /// Enable a system output
        /// </summary>
        /// <param name="output">Number of output to change</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_OutputOn(int output)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            byte[] msg_buffer = null;


            // Only the output number is sent. The command code alone decides on or off.
            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, output, Type_metaType_IO.METATYPE_IO_NUMBER);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_IO_SET_ON, msg_buffer, data_count, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Disable a system output
        /// </summary>
        /// <param name="output">Number of output to change</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_OutputOff(int output)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            byte[] msg_buffer = null;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, output, Type_metaType_IO.METATYPE_IO_NUMBER);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_IO_SET_OFF, msg_buffer, data_count, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Setting a system output with delay and holding
        /// </summary>
        /// <param name="output">Number of output to change</param>
        /// <param name="status">New output status</param>
        /// <param name="delay_ms"> delay in ms</param>
        /// <param name="keep_ms"> holding time in ms</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_OutputSet(int output, int status, int delay_ms, int keep_ms)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            byte[] msg_buffer = null;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, output, Type_metaType_IO.METATYPE_IO_NUMBER);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // When status is 0, only the output number is sent, and delay_ms and keep_ms are
            // dropped. Any non-zero status sends all three values.
            if (status != 0)
            {            
                sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, status, Type_metaType_IO.METATYPE_IO_STATUS);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;

                sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, delay_ms, Type_metaType_IO.METATYPE_IO_DELAY_TIME);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;

                sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, keep_ms, Type_metaType_IO.METATYPE_IO_HOLDING_TIME);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }
            
            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_IO_SET, msg_buffer, data_count, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        #endregion IO HANDLING


        //==================================
        // IMAGE HANDLING
        //==================================

        #region IMAGE HANDLING

        /// <summary>
        /// Get last acquired image from the device
        /// </summary>
        /// <param name="Quality">Image jpeg artifact (0 - best quality, 10 - worst quality)</param>
        /// <param name="Channel">Images for the specified channel (1 - IR, 2 - color, 3 - Third Channel)</param>
        /// <param name="Width">If different from zero resizes the image to the wanted width</param>
        /// <param name="Height">If different from zero resizes the image to the wanted height</param>
        /// <param name="timestamp">Acquisition time</param>
        /// <param name="image">Image contents</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetImage(int Quality, int Channel, int Width, int Height, out DateTime timestamp, out Bitmap image)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            byte[] backMsg_buffer = null;
            byte[] msg_buffer = null;

            // These defaults are what the caller gets on every early return: a default DateTime
            // and a null image.
            timestamp = new DateTime();
            image = null;

            // Both dimensions must be multiples of four. Zero passes the check and means no resize
            // for that call.
            if (((Width % 4) != 0) || ((Height % 4) != 0))
                return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;
            
            //Set metaType_Quality in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, Quality, Type_metaType_Image.METATYPE_IMG_QUALITY);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Set metaType_Image_Size in msg_buffer if needed
            if ((Width != 0) && (Height != 0))
            {
                // The size field is added only when both Width and Height are non-zero. With one
                // zero and the other set, no size field is sent at all.
                byte[] resize_buffer = null;
                
                //Prepare metatype Type_Image_Size
                if (!ntcpsdk.NET.Utils.StructParser.GetBytesFromStruct<Internal.Type_Image_Size>(out resize_buffer, new Internal.Type_Image_Size() { width = Width, height = Height}))
                    return ntcpsdk.NET.Constants.NET_ERROR_INVALID_DATA;

                //Set Type_Image_Size metatype in msg_buffer (header + data)
                sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref data_count, resize_buffer, Type_metaType_Image.METATYPE_IMG_SIZE);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }
            //Get last acquired image from the device
            _ConnectionHandle.Channel = Channel;
            // The channel is not part of the message body. It goes through the client's Channel
            // property, which is assigned just before this request.
            sys_ret = _ConnectionHandle.SendReceiveBuffer(Type_Commands_Code.COMMAND_GET_IMAGE, msg_buffer, data_count, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // The time and image are read with this class's METATYPE_IMAGE_TIME and
            // METATYPE_IMAGE_CONTENT tags. If the time is missing, the call returns before the
            // image is decoded and image stays null.
            sys_ret = BufferInterface.Interpreter_GetDateTime(out timestamp, METATYPE_IMAGE_TIME, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetImage(out image, METATYPE_IMAGE_CONTENT, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        #endregion IMAGE HANDLING

        //==================================
        // DATE/TIME HANDLING
        //==================================

        #region DATE/TIME HANDLING

        /// <summary>
        /// Reads the current date and time
        /// </summary>
        /// <param name="dt">Data like day, month, year</param>
        /// <param name="GMTOffset">Timezone offset compared to UTC</param>
        /// <param name="DaylightStatus">Daylight time status</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReadDateTime(out DateTime dt, out int GMTOffset, out int DaylightStatus)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] back_buffer = null;

            // These defaults are what the caller gets on every early return.
            dt = new DateTime();
            GMTOffset = 0;
            DaylightStatus = 0;

            //Get Current DateTime from VRC
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GET_DATE_TIME, out back_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetDateTime(out dt, Type_metaType_General.METATYPE_TIME, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out GMTOffset, Type_metaType_General.METATYPE_TIMEZONE, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_GetInt32(out DaylightStatus, Type_metaType_General.METATYPE_DAYLIGHT, back_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        /// <summary>
        /// Sets the current date and time
        /// </summary>
        /// <param name="dt">Data like day, month, year</param>
        /// <param name="GMTOffset">Timezone offset compared to UTC</param>
        /// <param name="DaylightStatus">Daylight time status</param>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int VRC_WriteDateTime(DateTime dt, int GMTOffset, int DaylightStatus)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            byte[] msg_buffer = null;

            // The fields are time, timezone offset and daylight status. The daylight status uses
            // METATYPE_DAYLIGHT_SET, not the tag VRC_ReadDateTime reads.
            sys_ret = BufferInterface.Interpreter_SetDateTime(ref msg_buffer, ref buffLen, dt, Type_metaType_General.METATYPE_TIME);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, GMTOffset, Type_metaType_General.METATYPE_TIMEZONE);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, DaylightStatus, METATYPE_DAYLIGHT_SET);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_SET_DATE_TIME, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        #endregion DATE/TIME HANDLING

        //==================================
        // SIGNATURE HANDLING
        //==================================

        #region SIGNATURE HANDLING

        /// <summary>
        /// Sets the unit signature
        /// </summary>
        /// <param name="signature">Options to configure engine signature</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_WriteSignature(string signature)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            // The signature is sent as a single ASCII string field, so characters above 0x7F
            // become '?'.
            byte[] msg_buffer = null;

            //Set signature in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetString(ref msg_buffer, ref buffLen, signature, Type_metaType_Signature.METATYPE_SIGN, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Set signature
            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_METATYPE_SIGN_WRITE, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Reads the unit signature
        /// </summary>
        /// <param name="signature">Current unit signature</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_ReadSignature(out string signature)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] backMsg_buffer = null;

            // The output stays "" on any failure.
            signature = "";

            //Read the signature
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_METATYPE_SIGN_READ, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get signature
            sys_ret = BufferInterface.Interpreter_GetString(out signature, Type_metaType_Signature.METATYPE_SIGN, backMsg_buffer, Encoding.ASCII);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
           return sys_ret;
        }

        #endregion SIGNATURE HANDLING

        //==================================
        // RTP
        //==================================

        #region RTP STREAMING

        /// <summary>
        /// Start the rtp multicast stream (default: 239.148.10.2:1124)
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_StartRtpStream()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            // A command with no payload. Results combine as in VRC_Reboot.
            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_RTP_START, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        /// <summary>
        /// Stop the rtp multicast stream.
        /// </summary>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_StopRtpStream()
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            sys_ret = _ConnectionHandle.SendCommand(Type_Commands_Code.COMMAND_RTP_STOP, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            return sys_ret;
        }

        #endregion RTP STREAMING

        //==================================
        // GPS AND INS
        //==================================

        #region GPS AND INS

        /// <summary>
        /// Get the last GPS data (require a LB-GPS Gateway module)
        /// </summary>
        /// <param name="info">Struttura contenente le informazioni sullo stato del GPS</param>
        /// <returns>La funzione restituisce il codice di errore (0 successo)</returns>
        public int VRC_GetGpsStatus(out C_GpsStatus info)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int intBool = 0;
            byte[] backMsg_buffer = null;

            info = new C_GpsStatus();

            //Read information about the GPS
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GPS_GETINFO, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get DataValid(bool) from response 'backMsg_buffer'
            sys_ret = BufferInterface.Interpreter_GetInt32(out intBool, Type_metaType_GPS.METATYPE_GPS_DATAVALID, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            // Any non-zero value counts as true.
            info.DataValid = (intBool == 0) ? false : true;

            // Time, position, altitude and speed are read only when DataValid is true; otherwise
            // they keep the C_GpsStatus defaults. The satellite counts and the INS flag are read
            // either way, and a missing one fails the call.
            if (info.DataValid == true)
            {
                //Get Time/Date from response 'backMsg_buffer'
                sys_ret = BufferInterface.Interpreter_GetDateTime(out info.Time, Type_metaType_General.METATYPE_TIME, backMsg_buffer);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;

                //Get Latitude_udeg(int32) from response 'backMsg_buffer'
                sys_ret = BufferInterface.Interpreter_GetInt32(out info.Latitude_udeg, Type_metaType_GPS.METATYPE_GPS_LATITUDE, backMsg_buffer);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;

                //Get Longitude_udeg(int32) from response 'backMsg_buffer'
                sys_ret = BufferInterface.Interpreter_GetInt32(out info.Longitude_udeg, Type_metaType_GPS.METATYPE_GPS_LONGITUDE, backMsg_buffer);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;

                //Get Altitude_cm(int32) from response 'backMsg_buffer'
                sys_ret = BufferInterface.Interpreter_GetInt32(out info.Altitude_cm, Type_metaType_GPS.METATYPE_GPS_ALTITUDE, backMsg_buffer);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;

                //Get Speed_cms(int32) from response 'backMsg_buffer'
                sys_ret = BufferInterface.Interpreter_GetInt32(out info.Speed_cms, Type_metaType_GPS.METATYPE_GPS_SPEED_CMS, backMsg_buffer);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            //Get VisibleSats(int32) from response 'backMsg_buffer'
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.VisibleSats, Type_metaType_GPS.METATYPE_GPS_VISIBLE_SATELLITES, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get TrackedSats(int32) from response 'backMsg_buffer'
            sys_ret = BufferInterface.Interpreter_GetInt32(out info.TrackedSats, Type_metaType_GPS.METATYPE_GPS_TRACKED_SATELLITES, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get InsVisibleSats(Bool) from response 'backMsg_buffer'
            sys_ret = BufferInterface.Interpreter_GetInt32(out intBool, Type_metaType_GPS.METATYPE_GPS_INSVISIBLE_SATELLITES, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            // Any non-zero value counts as true.
            info.InsVisibleSats = (intBool == 0) ? false : true;
            return sys_ret;
        }

        #endregion GPS AND INS

        //==================================
        // STROBO
        //==================================

        #region STROBO

        /// <summary>
        /// Get the strobo setup
        /// </summary>
        /// <param name="config">Option to configure internal strobo</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetStroboConfig(out C_StroboConfig config)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            byte[] backMsg_buffer = null;

            // config is replaced before the request, so on failure the caller gets an empty
            // object.
            config = new C_StroboConfig();

            //Read strobo configurations
            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_GET_STROBO_CONFIG, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Get internal status
            sys_ret = BufferInterface.Interpreter_GetInt32(out config.InternalStroboStatus, Type_metaType_Strobo.METATYPE_STROBO_INT_STATUS, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            return sys_ret;
        }

        /// <summary>
        /// Change a strobo setup
        /// </summary>
        /// <param name="config">Option to configure internal strobo</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_SetStroboConfig(C_StroboConfig config)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int data_count = 0;
            // If InternalStroboStatus equals CONSTANT_NOT_USED_INTEGER, nothing is added, and the
            // command goes out with a null buffer and a count of 0.
            byte[] msg_buffer = null;

            //Set internal status
            if (config.InternalStroboStatus != Type_Constant.CONSTANT_NOT_USED_INTEGER)
            {
                //Set Int32 configurations in msg_buffer
                sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref data_count, config.InternalStroboStatus, Type_metaType_Strobo.METATYPE_STROBO_INT_STATUS);
                if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                    return sys_ret;
            }

            //Change strobo setup
            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_GET_SET_STROBO_CONFIG, msg_buffer, data_count, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            return sys_ret;
        }

        #endregion STROBO

        #region UPDATE

        /// <summary>
        /// Uploads a tar.gz update package to the device. Use VRC_GetUpdateState to follow the installation.
        /// </summary>
        /// <param name="fileContect"> Buffer che contiene il package tar.gz </param>
        /// <param name="type">Package type</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_UpdateInstallPack(byte[] fileContect, UpdateTypeEnum type)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            byte[] msg_buffer = null;

            // The package type is sent as an int, followed by the package bytes unchanged. The
            // package content is not checked here.
            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, (int)type, Type_metaType_Upload_Download.METATYPE_MANAGE_COMPRESSOR_FLAGS_INT32);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref buffLen, fileContect, Type_metaType_Upload_Download.METATYPE_MANAGE_COMPRESSOR_BUFFER);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_UPDATE_UPLOAD, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }

        /// <summary>
        /// API per il controllo dell progresso del UpdateInstallPack.
        /// </summary>
        /// <param name="status"> Ritorna lo status di UpdateInstrallPack, rappresenta il valore: -1 (UpdateInstallPack error), 0(Upload completato), 1(Upload progress)</param>
        /// <param name="progress"> Ritorna il grado di progreso di UpdateInstallPack: 0% - 100%</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_GetUpdateState(out UpdateStatusEnum status, out int progress)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buf_srv;
            byte[] backMsg_buffer = null;

            // These defaults are set before the request, so after a non-zero return status reads
            // UPDATE_COMPLETE and progress reads 0 without reflecting the device. Check the return
            // code first.
            status = UpdateStatusEnum.UPDATE_COMPLETE;
            progress = 0;

            sys_ret = _ConnectionHandle.ReceiveBuffer(Type_Commands_Code.COMMAND_UPDATE_GET_STATUS, out backMsg_buffer, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            
            sys_ret = BufferInterface.Interpreter_GetInt32(out buf_srv, Type_metaType_Upload_Download.METATYPE_MANAGE_INSTALL_TOT_KB, backMsg_buffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            // Integer division truncates: 735 becomes 73, 999 becomes 99 and 1000 becomes 100.
            progress = (buf_srv / 10); //  - Values are percentages X10 (tenths of a percentage), range is from 0 to 1000.

            //Get package state
            sys_ret = BufferInterface.Interpreter_GetInt32(out buf_srv, Type_metaType_Upload_Download.METATYPE_MANAGE_INSTALL_STATUS, backMsg_buffer);
            // A reported 0 maps to UPDATE_COMPLETE and 1 to UPDATE_IN_PROGRESS. Every other value,
            // including negatives, maps to UPDATE_ERROR.
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;
            else if (buf_srv == 0)
                status = UpdateStatusEnum.UPDATE_COMPLETE;
            else if ((buf_srv == 1))
                status = UpdateStatusEnum.UPDATE_IN_PROGRESS;
            else
                status = UpdateStatusEnum.UPDATE_ERROR;
            return sys_ret;
        }



        #endregion UPDATE

        #region TRAFFICLIGHT

        /// <summary>
        /// Turn on traffic light always red. 
        /// </summary>
        /// <param name="status">send true for turn on, false turn off</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public int VRC_TrafficLightForceAllwaysRed(bool status)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;
            int srv_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            byte[] msg_buffer = null;

            // true is sent as 1 and false as 0.
            sys_ret = BufferInterface.Interpreter_SetInt32(ref msg_buffer, ref buffLen, (status ? 1 : 0), Type_metaType_Flags.METATYPE_ENABLEMENT_FLAG);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            sys_ret = _ConnectionHandle.SendBuffer(Type_Commands_Code.COMMAND_TRAFFICLIGHT_SETSTATE, msg_buffer, buffLen, out srv_ret);
            if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS && srv_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return srv_ret;

            return sys_ret;
        }
        #endregion TRAFFICLIGHT

        #region BROADCAST

        /// <summary>
        /// Reboot the device by MAC address
        /// </summary>
        /// <param name="mac">MAC address of the device (to reboot). Format: XX:XX:XX:XX:XX:XX</param>
        /// <param name="PortDevice">The port to send the broadcast (generally 3335)</param>
        /// <param name="IpLocal">Local ip used to send the broadcast request</param>
        /// <param name="TimeoutMs">Ms to wait any responses</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public static int VRC_BCReboot(string mac, int PortDevice, string IpLocal, int TimeoutMs)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;
            // Eight bytes, not six. The two high bytes are zero padding around the reversed MAC.
            byte[] macBuffer = new byte[8];
            byte[] msg_buffer = null;
            
            List<byte[]> backMsgBuffer = new List<byte[]>();

            // mac.Split runs before the try block, so a null mac throws NullReferenceException
            // here instead of returning NET_ERROR_WRONG_PARAMETERS. A string that does not split
            // into exactly six colon-separated parts is rejected before any parsing.
            string[] macNibbles = mac.Split(':');
            if (macNibbles.Length != 6)
                return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;

            try
            {
                // The MAC goes into an eight-byte field in reverse order, with the top two bytes
                // zero. For "P0:P1:P2:P3:P4:P5", byte [5] holds P0 and byte [0] holds P5. Each
                // part is parsed as hex, so a part above FF or one with non-hex characters throws.
                // The catch below turns that into NET_ERROR_WRONG_PARAMETERS.
                macBuffer[7] = 0;
                macBuffer[6] = 0;
                macBuffer[5] = byte.Parse(macNibbles[0], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[4] = byte.Parse(macNibbles[1], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[3] = byte.Parse(macNibbles[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[2] = byte.Parse(macNibbles[3], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[1] = byte.Parse(macNibbles[4], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[0] = byte.Parse(macNibbles[5], System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch
            {
                return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;
            }

            //Set mac address in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref buffLen, macBuffer, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Send broadcast request
            sys_ret = VRCClient.SendReceiveBufferBroadcast(IpLocal, PortDevice, TimeoutMs, Type_Commands_Code.COMMAND_BC_REBOOT, msg_buffer, buffLen, out backMsgBuffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Verify response
            if (backMsgBuffer == null)
                return ntcpsdk.NET.Constants.NET_ERROR_LIST_EMPTY;

            // Success needs at least one reply with a MAC field that matches the request in the
            // same reversed layout. Replies without that field are skipped. If replies arrive but
            // none match, the result is still NET_ERROR_LIST_EMPTY.
            for (int i = 0; i < backMsgBuffer.Count; i++)
            {
                byte [] buf = null;
                
                sys_ret = BufferInterface.Interpreter_GetBuffer(out buf, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS, backMsgBuffer[i]);
                if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS)
                {
                    // Only bytes [0] to [5] are compared, so the two padding bytes of the reply
                    // may hold anything.
                    if ((macBuffer[5] == buf[5]) && (macBuffer[4] == buf[4]) &&(macBuffer[3] == buf[3]) && (macBuffer[2] == buf[2]) &&(macBuffer[1] == buf[1]) && (macBuffer[0] == buf[0]))
                        return ntcpsdk.NET.Constants.NET_SUCCESS;
                }
            }
            return ntcpsdk.NET.Constants.NET_ERROR_LIST_EMPTY;
        }


        /// <summary>
        /// Sets the network parameters by MAC address
        /// </summary>
        /// <param name="mac">MAC address of the device (to configure). Format: XX:XX:XX:XX:XX:XX</param>
        /// <param name="PortDevice">The port to send the broadcast (generally 3335)</param>
        /// <param name="IpLocal">Local ip used to send the broadcast request</param>
        /// <param name="TimeoutMs">Ms to wait any responses</param>
        /// <param name="newIP">New net config IP address</param>
        /// <param name="newNetmask">New net config NETMASK</param>
        /// <param name="newGateway">New net config GATEWAY</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public static int VRC_BCSetNetworkParameters(string mac, int PortDevice, string IpLocal, int TimeoutMs, string newIP, string newNetmask, string newGateway)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            int buffLen = 0;

            byte[] macBuffer = new byte[8];
            byte[] newIpBuffer = new byte[4];
            byte[] newNetmaskBuffer = new byte[4];
            byte[] newGatewayBuffer = new byte[4];

            byte[] msg_buffer = null;
            List<byte[]> backMsgBuffer = new List<byte[]>();

            string[] macNibbles, ipNibbles, netmaskNibbles, gatewayNibbles;

            // Here the splits are inside the try, so a null mac, IP, netmask or gateway is
            // reported as NET_ERROR_WRONG_PARAMETERS rather than thrown.
            try
            {
                macNibbles = mac.Split(':');
                ipNibbles = newIP.Split('.');
                netmaskNibbles = newNetmask.Split('.');
                gatewayNibbles = newGateway.Split('.');

                if (macNibbles.Length != 6)
                    return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;

                if (ipNibbles.Length != 4)
                    return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;

                if (netmaskNibbles.Length != 4)
                    return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;

                if (gatewayNibbles.Length != 4)
                    return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;

                // Same MAC layout as VRC_BCReboot: reversed into bytes [5] to [0], with [6] and
                // [7] zero.
                macBuffer[7] = 0;
                macBuffer[6] = 0;
                macBuffer[5] = byte.Parse(macNibbles[0], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[4] = byte.Parse(macNibbles[1], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[3] = byte.Parse(macNibbles[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[2] = byte.Parse(macNibbles[3], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[1] = byte.Parse(macNibbles[4], System.Globalization.NumberStyles.AllowHexSpecifier);
                macBuffer[0] = byte.Parse(macNibbles[5], System.Globalization.NumberStyles.AllowHexSpecifier);

                // Dotted-decimal values are stored last part first, so "a.b.c.d" puts a in [3] and
                // d in [0]. Parsing uses the invariant culture, so the result does not depend on
                // the thread culture. A part above 255, or one that is not a number, throws and
                // ends in NET_ERROR_WRONG_PARAMETERS. The netmask and gateway below use the same
                // layout.
                newIpBuffer[3] = byte.Parse(ipNibbles[0], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newIpBuffer[2] = byte.Parse(ipNibbles[1], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newIpBuffer[1] = byte.Parse(ipNibbles[2], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newIpBuffer[0] = byte.Parse(ipNibbles[3], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);

                newNetmaskBuffer[3] = byte.Parse(netmaskNibbles[0], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newNetmaskBuffer[2] = byte.Parse(netmaskNibbles[1], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newNetmaskBuffer[1] = byte.Parse(netmaskNibbles[2], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newNetmaskBuffer[0] = byte.Parse(netmaskNibbles[3], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);

                newGatewayBuffer[3] = byte.Parse(gatewayNibbles[0], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newGatewayBuffer[2] = byte.Parse(gatewayNibbles[1], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newGatewayBuffer[1] = byte.Parse(gatewayNibbles[2], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
                newGatewayBuffer[0] = byte.Parse(gatewayNibbles[3], System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            catch
            {
                return ntcpsdk.NET.Constants.NET_ERROR_WRONG_PARAMETERS;
            }

            //Set mac address in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref buffLen, macBuffer, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Set newIpBuffer address in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref buffLen, newIpBuffer, Type_metaType_Broadcast.METATYPE_BC_NEW_IP_ADDRESS);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Set newNetmask address in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref buffLen, newNetmaskBuffer, Type_metaType_Broadcast.METATYPE_BC_NEW_MASK);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Set newGatewayBuffer address in msg_buffer
            sys_ret = BufferInterface.Interpreter_SetBuffer(ref msg_buffer, ref buffLen, newGatewayBuffer, Type_metaType_Broadcast.METATYPE_BC_NEW_GATEWAY);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Send broadcast request
            sys_ret = VRCClient.SendReceiveBufferBroadcast(IpLocal, PortDevice, TimeoutMs, COMMAND_BC_SET_NETWORK_PARAMETERS, msg_buffer, buffLen, out backMsgBuffer);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            //Verify response
            if (backMsgBuffer == null)
                return ntcpsdk.NET.Constants.NET_ERROR_LIST_EMPTY;

            // The same matching rule as VRC_BCReboot applies. Only a reply whose MAC field equals
            // the requested MAC counts as success, and replies from other devices are ignored.
            for (int i = 0; i < backMsgBuffer.Count; i++)
            {
                byte[] buf = null;

                sys_ret = BufferInterface.Interpreter_GetBuffer(out buf, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS, backMsgBuffer[i]);
                if (sys_ret == ntcpsdk.NET.Constants.NET_SUCCESS)
                {
                    if ((macBuffer[5] == buf[5]) && (macBuffer[4] == buf[4]) && (macBuffer[3] == buf[3]) && (macBuffer[2] == buf[2]) && (macBuffer[1] == buf[1]) && (macBuffer[0] == buf[0]))
                        return ntcpsdk.NET.Constants.NET_SUCCESS;
                }
            }
            return ntcpsdk.NET.Constants.NET_ERROR_LIST_EMPTY;
        }

        /// <summary>
        /// Get the list of device in the network
        /// </summary>
        /// <param name="deviceList">Device list</param>
        /// <param name="PortDevice">The port to send the broadcast (generally 3335)</param>
        /// <param name="IpLocal">Local ip used to send the broadcast request</param>
        /// <param name="TimeoutMs">Ms to wait any responses</param>
        /// <returns>The function returns the error code (0 success)</returns>
        public static int VRC_BCSearchAll(out C_SearchAllItem[] deviceList, int PortDevice, string IpLocal, int TimeoutMs)
        {
            int sys_ret = ntcpsdk.NET.Constants.NET_SUCCESS;

            List<byte[]> multipleResponse = new List<byte[]>();
            deviceList = null;
            
            //Send broadcast request
            sys_ret = VRCClient.ReceiveBufferBroadcast(IpLocal, PortDevice, TimeoutMs, Type_Commands_Code.COMMAND_BC_SEARCH_ALL, out multipleResponse);
            if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                return sys_ret;

            // With no replies, deviceList stays null rather than an empty array, and the method
            // still returns NET_SUCCESS.
            if (multipleResponse.Count > 0)
            {
                // One entry is created per reply before any parsing. A reply with a missing or
                // malformed field keeps its entry, but 'continue' stops at that field, so it and
                // every later field keep their defaults. For example, a reply without a gateway
                // field has MacAddress, SerialNumber, IPAddress and NetMask set, but no Gateway,
                // NetbiosName, board code, tick count, time or version data. Field errors never
                // reach the return value.
                deviceList = new C_SearchAllItem[multipleResponse.Count];
                for (int i = 0; i < multipleResponse.Count; i++)
                {
                    byte[] buf = null;

                    deviceList[i] = new C_SearchAllItem();

                    sys_ret = BufferInterface.Interpreter_GetBuffer(out buf, Type_metaType_Broadcast.METATYPE_BC_MAC_ADDRESS, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    // The MAC is rebuilt from the reversed layout: byte [5] is printed first, each
                    // byte as two uppercase hex digits, joined by colons.
                    deviceList[i].MacAddress = buf[5].ToString("X2") + ":" + buf[4].ToString("X2") + ":" + buf[3].ToString("X2") + ":" + buf[2].ToString("X2") + ":" + buf[1].ToString("X2") + ":" + buf[0].ToString("X2");


                    sys_ret = BufferInterface.Interpreter_GetInt32(out deviceList[i].SerialNumber, Type_metaType_Broadcast.METATYPE_BC_EXTERNAL_ID, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    sys_ret = BufferInterface.Interpreter_GetBuffer(out buf, Type_metaType_Broadcast.METATYPE_BC_IP_ADDRESS, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    // Byte [3] is printed first, matching the reversed storage, and each byte is
                    // written in decimal without padding.
                    deviceList[i].IPAddress = buf[3] + "." + buf[2] + "." + buf[1] + "." + buf[0];

                    sys_ret = BufferInterface.Interpreter_GetBuffer(out buf, Type_metaType_Broadcast.METATYPE_BC_MASK, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    deviceList[i].NetMask = buf[3] + "." + buf[2] + "." + buf[1] + "." + buf[0];

                    sys_ret = BufferInterface.Interpreter_GetBuffer(out buf, Type_metaType_Broadcast.METATYPE_BC_GATEWAY, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    deviceList[i].Gateway = buf[3] + "." + buf[2] + "." + buf[1] + "." + buf[0];

                    sys_ret = BufferInterface.Interpreter_GetString(out deviceList[i].NetbiosName, Type_metaType_Broadcast.METATYPE_BC_NETBIOS_NAME, multipleResponse[i], Encoding.ASCII);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;
                    sys_ret = BufferInterface.Interpreter_GetInt32(out deviceList[i].BoardCode, Type_metaType_Service.METATYPE_SYSTEM_BOARDCODE, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    sys_ret = BufferInterface.Interpreter_GetInt32(out deviceList[i].CountMs, Type_metaType_Service.METATYPE_BC_TICK_COUNT, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    sys_ret = BufferInterface.Interpreter_GetDateTime(out deviceList[i].Timestamp, Type_metaType_General.METATYPE_TIME, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    sys_ret = BufferInterface.Interpreter_GetInt32(out deviceList[i].VersionHigh, Type_metaType_Broadcast.METATYPE_FIRMWARE_VERSION_HIGH, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    sys_ret = BufferInterface.Interpreter_GetInt32(out deviceList[i].VersionLow, Type_metaType_Broadcast.METATYPE_FIRMWARE_VERSION_LOW, multipleResponse[i]);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;

                    sys_ret = BufferInterface.Interpreter_GetString(out deviceList[i].SwDescription, Type_metaType_Broadcast.METATYPE_FIRMWARE_DESCRIPTION, multipleResponse[i], Encoding.ASCII);
                    if (sys_ret != ntcpsdk.NET.Constants.NET_SUCCESS)
                        continue;
                }
            }
            // Once the broadcast itself succeeded, this is always success, whatever happened while
            // parsing the replies.
            return ntcpsdk.NET.Constants.NET_SUCCESS;
        }

        #endregion BROADCAST

    }
}
