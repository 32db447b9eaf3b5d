using System.Runtime.InteropServices;
using System.Text;
using ntcpsdk.NET;
using VRC;

namespace VRCLibrary.NET
{
    /// <summary>
    /// Pieces shared by VRCLibraryNET and the streamers.
    /// </summary>
    internal static class Internal
    {
        /// <summary>
        /// Requested image size, sent as two int32 (width, then height).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Type_Image_Size
        {
            public int width;
            public int height;
        }

        /// <summary>
        /// Reads one diagnostic item: the sub-buffer under code holds its status and its text.
        /// </summary>
        public static int diagSubBuffer(ref C_DiagnosticItem item, byte[] buffer, int code)
        {
            byte[] sub;
            int status;
            string description;
            int result = BufferInterface.Interpreter_GetBuffer(out sub, code, buffer);
            if (result != Constants.NET_SUCCESS)
                return result;
            result = BufferInterface.Interpreter_GetInt32(out status, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_STATUS, sub);
            if (result != Constants.NET_SUCCESS)
                return result;
            result = BufferInterface.Interpreter_GetString(out description, Type_metaType_Diagnostic.METATYPE_DIAGNOSTIC_DESCRIPTION, sub, Encoding.ASCII);
            if (result != Constants.NET_SUCCESS)
                return result;
            item.Status = (statusDiagnosticEnum)status;
            item.Description = description;
            return result;
        }
    }
}
