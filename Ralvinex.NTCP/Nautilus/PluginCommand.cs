/*
 * Describes the plugin command, code 196608 + 20 = 196628. Operation selects list, load, unload,
 * deploy or remove. Name and the File stream are tagged for both directions, and the response's
 * PluginList reports each plugin's name, state and version.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralvinex.NTCP.Nautilus
{
    public class PluginCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            PLG_LIST = 0,
            PLG_LOAD = 1,
            PLG_UNLOAD = 2,
            PLG_DEPLOY = 3,
            PLG_REMOVE = 4,
        }

        public enum Parameters
        {
            OPERATION = 0x00010000,
            NAME = 0x00010001,
            STATE = 0x00010002,
            VERSION = 0x00010003,
            LIST = 0x00010004,
            DATA = 0x00010005,
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 20;
        }

        //Request
        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        [NtcpRequest((int)Parameters.NAME)]
        [NtcpResponse((int)Parameters.NAME)]
        public string Name { get; set; }

        /// <summary>
        /// Binary content is carried as a Stream under the DATA code in both directions.
        /// </summary>
        [NtcpRequest((int)Parameters.DATA)]
        [NtcpResponse((int)Parameters.DATA)]
        public Stream File { get; set; }

        [NtcpResponse((int)Parameters.LIST)]
        public List<PluginStat> PluginList { get; set; }

        /// <summary>
        /// Response entry for PluginList. Its Status is sent under the STATE code, and its NAME
        /// code is shared with the outer Name property.
        /// </summary>
        public class PluginStat
        {
            [NtcpResponse((int)Parameters.NAME)]
            public string Name { get; set; }

            [NtcpResponse((int)Parameters.STATE)]
            public string Status { get; set; }

            [NtcpResponse((int)Parameters.VERSION)]
            public string Version { get; set; }

            public PluginStat()
            {
            }

            public PluginStat(string name, string status, string version)
            {
                Name = name;
                Status = status;
                Version = version;
            }
        }
    }
}
