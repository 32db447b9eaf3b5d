/*
 * Two integer error-code enums: CameraError holds success as zero and failure codes from 50000 up,
 * in blocks that start on round hundreds, while NtcpError holds small codes from zero to 23, then
 * 50 to 53, 250 and 999. Neither enum is marked with Flags, so each value stands alone and codes
 * are never combined.
 */
using System;
using Ralvinex.Tracer;

namespace NautilusDiscovery
{
    /// <summary>
    /// The codes are not contiguous, so a raw integer that falls in a gap, such as 50020, still
    /// casts to CameraError without error, but it has no name: ToString returns "50020" and
    /// Enum.IsDefined returns false. Because ML_OK is zero, default(CameraError) and any field that
    /// was never set read as success.
    /// </summary>
    public enum CameraError: int
    {
            //ALL THESE ARE CLASS EXCEPTION
            ML_OK = 0x0
            , ML_ERR = 50000
            , ML_ERR_INVALID_COMMAND_CODE = 50001
            , ML_ERR_NETWORK = 50002
            , ML_ERR_INSUFFICIENT_MEMORY = 50003


            , ML_ERR_FILL_BUFFER = 50004
            , ML_ERR_MISSING_PARAMETER = 50005
            , ML_ERR_FILE_DELETE = 50006
            , ML_ERR_FILE_READ = 50007
            , ML_ERR_FILE_WRITE = 50008


            , ML_ERR_PARTITION_FORMAT = 50009
            , ML_ERR_ALREADY_DONE = 50010
            , ML_ERR_DEVICE_BUSY = 50011
            , ML_ERR_WRONG_PARAMETER = 50012
            , ML_ERR_SYS_EXECUTE = 50013


            , ML_ERR_GET_IMAGE_FAILED = 50014
            , ML_ERR_IMAGE_SIZE = 50015
            , ML_ERR_IMAGE_FORMAT = 50016
            , ML_ERR_JPEG_ENCODE = 50017
            , ML_ERR_NOT_ALLOWED = 50018


            , ML_ERR_TOO_SOON = 50019 //!< Repetition is too soon

            , ML_ERR_INVALID_DATA_RECEIVED = 50100
            , ML_ERR_INTERNAL_ERROR = 50101
            , ML_ERR_INVALID_STRING_KEY_VALUE = 50102
            , ML_ERR_INVALID_LONG_KEY_VALUE = 50103
            , ML_ERR_INI_FILE_WRITE = 50104

            , ML_ERR_INI_FILE_READ = 50105
            , ML_ERR_WRONG_PACKET_SIZE = 50106
            , ML_ERR_SIGNATURE_INVALID = 50107
            , ML_ERR_SIGNATURE_MISSING_FIELDS = 50108
            , ML_ERR_INI_WRONG_DATA = 50109
            , ML_ERR_INI_NEED_REBOOT = 50110

            , ML_ERR_TRIGGER_MSG_QUEUE_IS_FULL = 50200
            , ML_ERR_TRIGGER_MSG_QUEUE_SEND_FAILED = 50201
            , ML_ERR_FTP_STORE = 50202
            , ML_ERR_ENGINE_IS_STOP = 50203
            , ML_ERR_ENGINE_IS_NOT_CONFIGURED = 50204

            , ML_ERR_TRIGGER_INVALID = 50205
            , ML_ERR_WRONG_TRIGGER_MODE = 50206

            , ML_ERR_FTP_STORE_DISABLED = 50300
            , ML_ERR_IMAGE_OCR_NOT_AVAILABLE = 50301
            , ML_ERR_IMAGE_COL_NOT_AVAILABLE = 50302
            , ML_ERR_IMAGE_HQ_NOT_AVAILABLE = 50303

            , ML_ERR_NO_NEW_IMAGES = 51000 //!< No new images have been acquired since last get from queue
            , ML_ERR_NO_NEW_TRANSIT = 51100 //!< No new messages arrived since last get from queue

    }

    /// <summary>
    /// The Int32 backing type is the same as int, so values keep four-byte integer width. Between
    /// 23 and 50, and again between 53 and 250, there are no names.
    /// </summary>
    public enum NtcpError : Int32
    {
        /// <summary>
        /// NTCP_OK is the only success value, and it is zero, so default(NtcpError) equals NTCP_OK.
        /// A test such as result != NtcpError.NTCP_OK treats every other code, including unnamed
        /// ones like 30, as a failure.
        /// </summary>
        NTCP_OK = 0
        , NTCP_ERR_GENERIC = 1
        , NTCP_ERR_NULL_POINTER = 2
        , NTCP_ERR_MALLOC = 3
        , NTCP_ERR_STRUCT_CORRUPTED = 4
        , NTCP_ERR_INVALID_PARAMETER = 5
        , NTCP_ERR_NOT_INITIALIZED = 6
        , NTCP_ERR_UNKNOWN_COMMAND = 7
        , NTCP_ERR_PARAMETER_CODE_NOT_FOUND = 8
        , NTCP_ERR_BUFFER_CORRUPTED = 9
        , NTCP_ERR_BUFFER_TOO_SMALL = 10
        , NTCP_ERR_WINSOCK_INIT = 11
        , NTCP_ERR_SOCKET_INIT = 12
        , NTCP_ERR_SOCKET_BIND = 13
        , NTCP_ERR_SOCKET_GENERIC = 14
        , NTCP_ERR_SOCKET_TIMEOUT = 15
        , NTCP_ERR_SOCKET_CLOSED = 16
        , NTCP_ERR_SOCKET_RCV_BUFFER_CORRUPTED = 17


        , NTCP_ERR_INVALID_IP = 18
        , NTCP_ERR_THREAD_CREATE = 19
        , NTCP_ERR_THREAD_TIMEOUT = 20
        , NTCP_ERR_NO_CONNECTION_AVAILABLE = 21
        , NTCP_ERR_NO_NEW_MESSAGES = 22

        , NTCP_ERR_WAIT_FOR_CLOSE = 23

        /* Streaming errors */
        , NTCP_ERR_STREAMING_IN_PROGRESS = 50
        , NTCP_ERR_STREAMING_STOPPED = 51//!< Streaming stopped
        , NTCP_ERR_STREAMING_MAX_REACHED = 52
        , NTCP_ERR_STREAMING_NO_STREAM_AVAILABLE = 53 //!< The stream port requested is not available

        /* Internal error */
        , NTCP_ERR_INTERNAL_CAMERA = 250 //!< Internal camera error - shutdown and start it again


        , NTCP_ERR_NOT_SUPPORTED_YET = 999
    }
}
