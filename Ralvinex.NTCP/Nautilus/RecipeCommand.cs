/*
 * Describes the recipe command, code 196608 + 19 = 196627, which loads, saves, removes or lists
 * recipes. Recipe content is a Stream under the DATA code in both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralvinex.NTCP.Nautilus
{
    public class RecipeCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            LOAD = 0,
            SAVE = 1,
            REMOVE = 2,
            LIST = 3
        }

        public enum Parameters
        {
            OPERATION = 0x00010000, 
            /// <summary>
            /// In the request this code carries the single Name; in the response it carries the
            /// Recipes list.
            /// </summary>
            NAME = 0x00010001,      
            DATA = 0x00010002,
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 19;
        }

        //Request
        [NtcpRequest((int)Parameters.NAME)]
        public string Name { get; set; }

        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        [NtcpRequest((int)Parameters.DATA)]
        [NtcpResponse((int)Parameters.DATA)]
        public Stream File { get; set; }

        //Response
        [NtcpResponse((int)Parameters.NAME)]
        public List<String> Recipes { get; set; }
    }
}
