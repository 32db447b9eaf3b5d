/*
 * Describes the configuration command, whose code is CODE_START + 11, i.e. 196608 + 11 = 196619.
 * It is a set of properties tagged with per-command parameter codes. Operation selects READ, WRITE
 * or SET_PARAMETER, and file content or a name/value pair is tagged for both request and response.
 */
using System;
using System.IO;

namespace Ralvinex.NTCP.Nautilus
{
    public class ConfigCommand : AbstractNtcpCommand
    {
        public const string LICENCE_FILE = "NautilusLicense.lic";
        public const string VARNAME_DEFAULT_PROGRAM = "DefaultProgram";
        public const string VARNAME_AUTOSTART = "Autostart";
        public const string HALCON_PLUGIN = "HPList";

        public enum Operations
        {
            READ = 0,
            WRITE = 1,
            SET_PARAMETER = 2
        }

        /// <summary>
        /// Codes start at 0x00010000, the same value as NtcpCommandParameters.SUBCODE_START, which
        /// places them above the common result and error subcodes. With no access modifier, this
        /// nested enum is private to the class.
        /// </summary>
        enum Parameters
        {
            OPERATION = 0x00010000,
            FILEDATA = 0x00010001,
            PARAMETER_NAME = 0x00010002,
            PARAMETER_VALUE = 0x00010003
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 11;
        }

        //Request
        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        [NtcpRequest((int)Parameters.FILEDATA)]
        [NtcpResponse((int)Parameters.FILEDATA)]
        public Stream FileStream { get; set; }

        /// <summary>
        /// Shares the FILEDATA code with FileStream, but holds the file content as a String rather
        /// than a Stream.
        /// </summary>
        [NtcpRequest((int)Parameters.FILEDATA)]
        [NtcpResponse((int)Parameters.FILEDATA)]
        public String File { get; set; }

        [NtcpRequest((int)Parameters.PARAMETER_NAME)]
        [NtcpResponse((int)Parameters.PARAMETER_NAME)]
        public String ParameterName { get; set; }

        [NtcpRequest((int)Parameters.PARAMETER_VALUE)]
        [NtcpResponse((int)Parameters.PARAMETER_VALUE)]
        public String ParameterValue { get; set; }
    }
}
