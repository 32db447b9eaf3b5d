/*
 * Describes the Halcon request/response exchange as tagged properties: GetCommandCode supplies the
 * code from NtcpCommands.HALCON, Operation selects CAPABLE, MODULES or LICENSE, and each other
 * property is tied to one Parameters id in both directions.
 */
using System.IO;

namespace Ralvinex.NTCP
{
    public class HalconCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            CAPABLE  = 0x00000000, /* request server capabilities bitmask */
            MODULES  = 0x00000001, /* request loaded modules list */
            LICENSE  = 0x00000002, /* upload/download license file */
        }

        public enum Parameters
        {
            OPERATION       = 0x00010000,
            ANSWER          = 0x00010001,
            MODULES_LIST    = 0x00010002,
            DIRECTION       = 0x00010003,
            HLICENSE_FILE   = 0x00010004,
        }
        /// <summary>
        /// UPLOAD and DOWNLOAD take the implicit values 0 and 1 from their declared order.
        /// </summary>
        public enum Direction_T
        {
            UPLOAD,
            DOWNLOAD,
        }
        public override int GetCommandCode()
        {
            return (int)NtcpCommands.HALCON;
        }

      [ NtcpRequest(Parameters.OPERATION) ]
      public Operations Operation { get; set; }
      
      /// <summary>
      /// Answer is typed long, so a 64-bit value fits; it is tagged for both request and response
      /// under the same id.
      /// </summary>
      [ NtcpRequest(Parameters.ANSWER), NtcpResponse(Parameters.ANSWER) ]
      public long Answer { get; set; }
      
      [ NtcpRequest(Parameters.MODULES_LIST), NtcpResponse(Parameters.MODULES_LIST) ]
      public string ModulesList { get; set; }

      [ NtcpRequest(Parameters.DIRECTION), NtcpResponse(Parameters.DIRECTION) ]
      public Direction_T Direction { get; set; }

      [ NtcpRequest(Parameters.HLICENSE_FILE), NtcpResponse(Parameters.HLICENSE_FILE) ]
      public  MemoryStream LicenseFile { get; set; }
    }
}
