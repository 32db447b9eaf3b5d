using System;

namespace Ralvinex.NTCP
{
    public interface INtcpCommand
    {
        int GetCommandCode();

        /// <summary>
        /// Passing a response message lets the caller reuse it; otherwise the implementation
        /// supplies one.
        /// </summary>
        INtcpCommand Send(NtcpHost host, int timeout_ms, NtcpMessage response = null);

        NtcpMessage SendMessage(NtcpHost host, int timeout_ms, NtcpMessage response = null);

        void Fill(NtcpMessage message);

        /// <summary>
        /// Nullable, so a command that has not been answered yet can be told apart from one whose
        /// result is 0.
        /// </summary>
        int? Result { get; }

        string ErrorMessage { get; }
    }

    /// <summary>
    /// Command-level error codes start at 0x2000, apart from the transport NtcpError values 0 to
    /// 21; ErrGeneric sits higher at 0x10000.
    /// </summary>
    public enum NtcpCommandErrors
    {
        NoError = 0,
        ErrUnknownCommand = 0x2000,
        ErrUnknownException = 0x2001,
	    ErrNotImplemented = 0x2002,
        ErrFileNotFound = 0x2003,
        ErrFileWrite = 0x2004,
        ErrFileRead = 0x2005,
        ErrInvalidParameter = 0x2006,
        ErrNoParameter = 0x2007,
	    ErrMemoryNull = 0x2008,
        ErrGeneric = 0x10000,
    }

    public enum NtcpCommandParameters
    {
        /* comuni a tutti i messaggi */
        SUBCODE_RESULT = 0x00000001,
        SUBCODE_ERROR_CODE = 0x00000002,
        SUBCODE_ERROR_MESSAGE = 0x00000003,
        SUBCODE_LENGTH = 0x00000004,

        /* Parametri NTCP_CMD_DEVICE_INFO */
        SUBCODE_BOARD_CODE = 0x00000005,		// codice della scheda 
        SUBCODE_BOARD_REVISION = 0x00000006,	// REV della scheda 
        SUBCODE_SUB_BOARD_CODE = 0x00000007,	// codice della sottoscheda
        SUBCODE_SUB_BOARD_REVISION = 0x00000008,	// REV della sottoscheda 
        SUBCODE_DEVICE_TYPE = 0x00000009,
        SUBCODE_BOARD_SERIAL = 0x0000000a,		// seriale della scheda 
        SUBCODE_FPGA_VERSION = 0x0000000b,		// versione firmware FPGA 
        SUBCODE_FPGA_VERSION_2 = 0x0000000c,	// secondaria versione firmware FPGA 
        SUBCODE_SYSTEM_VERSION = 0x0000000d,
        SUBCODE_TEMPERATURE = 0x0000000e,		// temperatura scheda
        SUBCODE_CPU_LOAD = 0x0000000f,

        /* Parametri NTCP_CMD_IMAGE_PARAMETERS */
        // commui a SET e GET
        SUBCODE_AUDIO_PAR = 0x00002710,			// dim = 8 - valore parametri audio
        SUBCODE_AUTOIRIS_PAR = 0x00002711,		// dim = 16 - valore parametri autoiride
        SUBCODE_AUTOIRIS_STATUS = 0x00002712,	// dim = 1 - autoiride on/off
        SUBCODE_CUT_WINDOW_PAR = 0x00002713,	// dim = 16 - valore parametri finestra di taglio
        SUBCODE_DEVICE_INFO = 0x00002714,		// info sul device
        SUBCODE_EDGE_ENHANCE = 0x00002715,		// dim = 1 - on/off della funzione edge enhance
        SUBCODE_FILTER_50HZ = 0x00002716,		// dim = 1 - on/off abbinamento tv 50Hz
        SUBCODE_GAIN = 0x00002717,				// dim = 2 - valore gain in centesimi
        SUBCODE_GAIN_BLUE = 0x00002718,			// dim = 2 - valore gain blue in centesimi
        SUBCODE_GAIN_RED = 0x00002719,			// dim = 2 - valore gain red in centesimi
        SUBCODE_GAIN_GREEN = 0x0000271a,		// dim = 2 - valore gain green in centesimi
        SUBCODE_HISTOGRAM_PAR = 0x0000271b,		// dim = 8 - valore parametri istogramma
        SUBCODE_HISTOGRAM_STATUS = 0x0000271c,	// dim = 1 - stato istogramma on/off
        SUBCODE_IMAGE_FORMAT = 0x0000271d,		// dim = 1 - valore dimensioni immagine
        SUBCODE_IMAGE_PAR = 0x0000271e,			// dim = 24 - valore parametri immagine
        SUBCODE_JPEG_QUALITY = 0x0000271f,		// dim = 1 - valore della qualit compressione jpeg
        SUBCODE_LIGHT_PAR = 0x00002720,			// dim = 2 - valore parametri luce
        SUBCODE_LIGHT_STATUS = 0x00002721,		// dim = 1 - stato luce on/off
        SUBCODE_OFFSET = 0x00002722,			// dim = 2 - valore offset in centesimi
        SUBCODE_SHUTTER_TIME = 0x00002723,		// dim = 4 - valore tempo shutter in micro secondi
        SUBCODE_WAVELET_QUALITY = 0x00002724,	// dim = 1 - valore della qualit compressione wavelet
        SUBCODE_WHITE_BAL_STATUS = 0x00002725,	// dim = 1 - bilanciamento colori on/off
        SUBCODE_FIELD_MODE = 0x00002726,		// dim = 1 - modalit del campo
        SUBCODE_TIME_FROM = 0x00002727,			// dim = 20 - orario iniziale per acquisizione
        SUBCODE_TIME_TO = 0x00002728,			// dim = 20 - orario finale per acquisizione
        SUBCODE_REQUEST_TYPE = 0x00002729,		// tipo di richiesta di eventi: inizio ciclo, fine ciclo
        SUBCODE_EVENT_FIELDS = 0x0000272a,		// bitmap indicante quali campi sono richiesti
        SUBCODE_EVENT_CODES = 0x0000272b,		// bitmap indicante quali codici evento sono richiesti
        SUBCODE_EVENT_ID = 0x0000272c,			// id evento restituito dal comando
        SUBCODE_EVENT_CODE = 0x0000272d,		// codice di evento restituito dal comando
        SUBCODE_TIME_GRANULARITY = 0x0000272e,	// granularit temporale in SLOT_TIME / 100 da applicare per ordinare
        SUBCODE_SMS_MSG = 0x0000272f,			// dim = msgLen - messaggio sms da inviare
        SUBCODE_SMS_PHONE_NUMBER = 0x00002730,	// dim = numberLen - numero di telefono a cui inviare l'sms
        SUBCODE_MMS_MSG = 0x00002731,			// dim = titleLen - messaggio da inserire nel mms da inviare
        SUBCODE_MMS_IMAGE = 0x00002732,			// dim = imageLen - immagine da inserire nel mms da inviare
        SUBCODE_MMS_PHONE_NUMBER = 0x00002733,	// dim = phoneLen - numero di telefono a cui inviare l'mms
        SUBCODE_MMS_BUFFER_PDU = 0x00002734,	// dim = pduLen - buffer del pdu costruito
        SUBCODE_TIME_ZONE = 0x00002735, // dim = 8 - time zone
        SUBCODE_ANALYSIS_AREA = 0x00002736,     // dim = 16 - region of interest
        SUBCODE_TIME_INTERVAL = 0x00002737,     // dim = 8 - time interval
        SUBCODE_TIME_LIST = 0x00002738,         // dim = 20 - list of four times
        SUBCODE_TIME_DST_VALUE = 0x00002739,    // dim = 20 - dst value for day-light saving
        SUBCODE_LAST_ERROR = 0x0000273a,        // dim = 8 - errors bitmap
        SUBCODE_PLAY_AUDIO_ALLOWED = 0x0000273b,     // dim = 1 - play acoustic signal during process
        SUBCODE_EVENT_HQ_REC = 0x0000273c,      // flag to identify high quality camera buffer
        SUBCODE_PLAY_PERIOD = 0x0000273d,       // dim = 1 - audio period

        SUBCODE_KEY_PRESS = 0x0000273e,         // flag on all key events
        SUBCODE_KEY_ASCII_CODE = 0x0000273f,    // ascii code == keypressure code
        SUBCODE_KEY_SHIFT = 0x00002740,         // shift key on
        SUBCODE_KEY_COORD_X = 0x00002741,       // mouse pos X
        SUBCODE_KEY_COORD_Y = 0x00002742,       // mouse pos Y
        SUBCODE_KEY_MOUSE_PRESS  = 0x00002743,  // flag on mouse key event

        SUBCODE_AUTOIRIS_WINDOW = 0x00002744,   // dim = 16 - valore parametri finestra autoiride
        SUBCODE_AUTOIRIS_LEVEL = 0x00002745,    // dim = 1 - autoiride on/off
        SUBCODE_SHUTTER_MAX_US = 0x00002746,    // dim = 4 - shutter max value in microsec
        SUBCODE_SHUTTER_MIN_US = 0x00002747,    // dim = 4 - shutter min value in microsec
        SUBCODE_GAIN_MAX = 0x00002748,          // dim = 4 - max value for the gain
        SUBCODE_GAIN_MIN = 0x00002749,          // dim = 4 - min value for the gain
        SUBCODE_AUTOIRIS_HISTERESIS_AND_BINNING = 0x0000274a,   // dim = 8 - histeresis and binning for autoiris
        SUBCODE_AUTOIRIS_SPEED = 0x0000274b,    // dim = 8 - speed for autoiris
        SUBCODE_WRITE_CONFIG = 0x0000274c,      // dim = 1 - write config on flash on/off
        SUBCODE_TIME_ZONE_STR = 0x0000274d,     // dim = 100 - time zone

        SUBCODE_AUTOIRIS_LEVEL_MIN = 0x0000274e,            // dim = 1 - autoiride min value
        SUBCODE_AUTOIRIS_LEVEL_MAX = 0x0000274f,            // dim = 1 - autoiride max value
        SUBCODE_AUTOIRIS_HISTERESIS_AND_BINNING_MIN = 0x00002750, // dim = 4 - autoiris histeresis and binning min value
        SUBCODE_AUTOIRIS_HISTERESIS_AND_BINNING_MAX = 0x00002751, // dim = 4 - autoiris histeresis and binning max value
        SUBCODE_CAN_SET_GRAB_PARAM = 0x00002752,    // dim = 1 - vero se l'utente pu modificare i parametri di acquisizione
        SUBCODE_AUTOIRIS_SPEED_MIN = 0x00002753,    // dim = 4 - autoiris speed min value
        SUBCODE_AUTOIRIS_SPEED_MAX = 0x00002754,    // dim = 4 - autoiris speed max value

        SUBCODE_POINT = 0x00002755,                 // dim = 8 - point

        SUBCODE_STROBO_TIME = 0x00002756,           // dim = 4 - durata dell'accensione dello strobo in us

        SUBCODE_GRABBER_RESOLUTION = 0x00002757,    // dim = 1 - grabber resolution

        SUBCODE_STROBO_AUTO = 0x00002758,           // dim = 1 - strobo on/off

        SUBCODE_SHUTTER_LEVEL = 0x00002759,         // livello di shutter

        SUBCODE_SHUTTER_MAX_ABSOLUTE_US = 0x0000275a,   // massimo assoluto per lo shutter
        SUBCODE_SHUTTER_MIN_ABSOLUTE_US = 0x0000275b,   // minimo assoluto per lo shutter
        SUBCODE_GAIN_ABSOLUTE_MAX = 0x0000275c,             // massimo assoluto per il gain
        SUBCODE_GAIN_ABSOLUTE_MIN = 0x0000275d,             // minimo assoluto per il gain
        SUBCODE_AUTOIRIS_BINNING_ABSOLUTE_MAX = 0x0000275e, // massimo assoluto per l'autoiris binning
        SUBCODE_AUTOIRIS_BINNING_ABSOLUTE_MIN = 0x0000275f, // minimo assoluto per l'autoiris binning

        SUBCODE_STROBO_STATUS = 0x00002760,         // stato dello strobo STROBO_STOP / STROBO_RUNNING

        SUBCODE_TIME_HOURS_BIT = 0x00002761,        // set o get tempo in formato 24h o 12 ore

        SUBCODE_COMPLETION_STATUS = 0x00002762,     // completamento dell'operazione

        /// <summary>
        /// Members from here on have no explicit value and take the previous value plus one,
        /// starting at 0x00002763; inserting or reordering a member shifts every code after it and
        /// breaks the protocol.
        /// </summary>
        SUBCODE_TRACE_INFO, // info di traccia
        SUBCODE_COUNTER,    // contatore
        SUBCODE_TRACE_LEVEL,    // livello di traccia
        SUBCODE_TRACE_SAVE,     // salvataggio traccia
        SUBCODE_INSTALLPACK,    // installazione pacchetto
        SUBCODE_CRC_TSK,        // crc de TSK
        SUBCODE_CRC_PLATE_READER,   // crc del plate reader

        SUBCODE_PLATE_READER,       // caratteri targa
        SUBCODE_FILE_LINE,

        SUBCODE_NEED_REBOOT,        // dire se necessita il riavvio

        SUBCODE_FIRMWARE_VERSION,   // versione firmware
        SUBCODE_FIRMWARE_PATCH,
        SUBCODE_FIRMWARE_BUILD,

        SUBCODE_TOS_VERSION,        // versione tos

        SUBCODE_FIRMWARE_CLASS,     // classe firmware
        SUBCODE_BEST_FOCUS_CH0,     // migliore fuoco per camera 0
        SUBCODE_BEST_FOCUS_CH1,     // migliore fuoco per camera 1
        SUBCODE_LENS_CH0,       // lente camera 0
        SUBCODE_LENS_CH1,       // lente camera 1
        SUBCODE_FOCAL_LEN_CH0,      // focale per la camera 0
        SUBCODE_FOCAL_LEN_CH1,      // focale per la camera 1
        SUBCODE_OPTICAL_DENSITY,    // densit ottica

        SUBCODE_IMAGE_WIDTH,
        SUBCODE_IMAGE_HEIGHT,
        SUBCODE_PRODUCT_CODE_LONG,

        SUBCODE_BEST_FOCUS_CH2,     // migliore fuoco per camera 2
        SUBCODE_LENS_CH2,       // lente camera 2
        SUBCODE_FOCAL_LEN_CH2,      // focale per la camera 2

        SUBCODE_FIRMWARE_VERSION_HIGH,  // versione firmware bit alto
        SUBCODE_FIRMWARE_VERSION_LOW,   // versione firmware bit basso
        
        SUBCODE_STROBO_POINT, // strobo point

        SUBCODE_UPDATE_DESCRIPTOR,  // tipo di update da effettuare: APPLICATION o PROGRAM

        SUBCODE_FLIP_HORIZONTAL,
        SUBCODE_FLIP_VERTICAL,

        SUBCODE_STROBO_LEVEL,

        /// <summary>
        /// Explicit values resume here; the implicit run above must stay below 0x00002F08 or it
        /// would collide with these codes.
        /// </summary>
        SUBCODE_NUM_HW_CHANNEL = 0x00002F08,
        SUBCODE_DIGITAL_INPUT_NUMBER = 0x00002F09,
	    SUBCODE_DIGITAL_OUTPUT_NUMBER = 0x00002F0A, 
	    SUBCODE_DIGITAL_INPUT_STATUS = 0x00002F0B, 
	    SUBCODE_DIGITAL_OUTPUT_STATUS = 0x00002F0C, 

        /// <summary>
        /// 12187 is decimal, equal to 0x00002F9B, so it lies after the digital IO codes.
        /// </summary>
        SUBCODE_CHANNEL = 12187,

        SUBCODE_START = 0x00010000,
    }

    public enum NtcpCommands
    {
        /* Comandi */
        PING = 60956,				// Ping
        DEVICE_INFO	= 60957,			// Info Device
        IMAGE_PARAMETERS = 60958,	// Setta / Legge parametri immagine
        FILE = 60959,					// Upload / download file
        LICENCE = 60960,					// Upload / download / delete licence
        LICENSE = 60961,
        HALCON = 60962,                   // Licence Halcon

        /* New codes for Nautilus device */
        CODE_START = 196608,
    }

    /// <summary>
    /// These are transport and library errors numbered 0 to 21, separate from NtcpCommandErrors,
    /// which come back from the device inside a reply.
    /// </summary>
    public enum NtcpError
    {
        OK = 0,	                            // Good
        ERR_GENERIC = 1,	                // Generic error
        ERR_NULL_POINTER = 2,	            // Null pointer
        ERR_MALLOC = 3,	                // Malloc failed
        ERR_STRUCT_CORRUPTED = 4,	    // Corrupted struct
        ERR_INVALID_PARAMETER = 5,	    // Invalid parameter
        ERR_NOT_INITIALIZED = 6,	        // Struct not initialized before use
        ERR_UNKNOWN_COMMAND = 7,	        // Unknown command
        ERR_PARAMETER_CODE_NOT_FOUND = 8,	// Subcode not found
        ERR_BUFFER_CORRUPTED = 9,	    // Corrupted message buffer
        ERR_BUFFER_TOO_SMALL = 10,	    // Buffer too smalll
        ERR_WINSOCK_INIT = 11,	            // Winsock2 init failed
        ERR_SOCKET_INIT = 12,                // Socket init failed
        ERR_SOCKET_BIND = 13,	                // Socket bind error
        ERR_SOCKET_GENERIC = 14,	            // Socket generic error
        ERR_SOCKET_TIMEOUT = 15,	            // Socket timeout
        ERR_SOCKET_CLOSED = 16,	            // Remote device closed socket connection
        ERR_SOCKET_RCV_BUFFER_CORRUPTED = 17,	// The received buffer is corrupted
        ERR_INVALID_IP = 18,                  // Invalid IP address
        ERR_CREATE_THREAD = 19,	        // Thread creation failed
        ERR_STREAMING_IN_PROGRESS = 20,// Streaming is in progress
        ERR_STREAMING_STOPPED = 21,	    // Streaming was stopped
    }

    /// <summary>
    /// Header field IDs form their own range starting at 0x0A00 and are not parameter subcodes.
    /// </summary>
    public enum NtcpVarFieldID
    {
        NTCP_ID_VERSION = 0x0A00,	        // Version number
        NTCP_ID_RESPONSE = 0x0A01,	        // Response code
        NTCP_ID_ERROR = 0x0A02,		        // Error code
        NTCP_ID_SENDER = 0x0A03,		        // Sender
        NTCP_ID_RECEIVER = 0x0A04,	        // Receiver
        NTCP_ID_MACADDRESS = 0x0A05	    // MAC address
    }
}
