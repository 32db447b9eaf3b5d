using System;

namespace Ralvinex.NTCP
{
    /// <summary>
    /// Fields common to every reply (NtcpCommandParameters.SUBCODE_RESULT and
    /// SUBCODE_ERROR_MESSAGE).
    /// </summary>
    public enum NtcpCodes
    {
        NTCP_ATTR_RESULT = NtcpCommandParameters.SUBCODE_RESULT,
        NTCP_ATTR_EXTENDED_RESULT_TEXT = NtcpCommandParameters.SUBCODE_ERROR_MESSAGE,
    }

    public enum NtcpResults
    {
        NTCP_SUCCESS = 0,
    }

    /// <summary>
    /// Codes of the NtcpException thrown by the library itself; they lie above the device's
    /// NtcpCommandErrors, like the 1000009 given for a reply with another command code.
    /// </summary>
    public static class NtcpExceptionCode
    {
        public const int BUFFER_TOO_SMALL = 1000001;
        public const int HOST_CONNECTION_CLOSED = 1000002;
        public const int HOST_NOT_CONNECTED = 1000003;
        public const int NOT_CONNECTED_FOR_EVENTS_SOCKET = 1000004;
        public const int NOT_CONNECTED_FOR_SOCKET = 1000005;
        public const int NOT_EXPECTED_ERROR = 1000006;
        public const int RECV_SOCKET_CLOSED = 1000007;
        public const int RECV_SOCKET_CONTEXT_CLOSED = 1000008;
        public const int RECV_SOCKET_INVALID_THREAD = 1000010;
        public const int SOCKET_CLOSED = 1000011;
        public const int SOCKET_CONTEXT_CLOSED = 1000012;
        public const int SOCKET_INVALID_THREAD = 1000013;
        public const int WRONG_HOST_TYPE = 1000014;
        public const int WRONG_SOCKET_TYPE = 1000015;
    }

    public static class SystemTools
    {
        public static unsafe void CopyUnmanagedMemory(IntPtr dest, IntPtr src, int size)
        {
            Buffer.MemoryCopy(src.ToPointer(), dest.ToPointer(), size, size);
        }
    }
}
