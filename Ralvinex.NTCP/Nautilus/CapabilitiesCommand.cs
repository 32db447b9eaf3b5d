/*
 * Requests capabilities from the vision engine. Operation picks SEND, RELOAD or SEND_CUSTOM,
 * NumFiles rides along under NUM_FILES, and GetCommandCode returns
 * NautilusCommands.GET_CAPABILITIES.
 */
using System;

namespace Ralvinex.NTCP.Nautilus
{
    public class CapabilitiesCommand : AbstractNtcpCommand
    {
        public CapabilitiesCommand() : base()
        {
            // This runs after the base constructor, so 5242880 (5 × 1024 × 1024) replaces any
            // BufferSize the base set.
            this.BufferSize = 5242880; 
        }

        public override int GetCommandCode()
        {
            return (int)NautilusCommands.GET_CAPABILITIES;
        }

        ///<summary>Type of Operation</summary>
        [NtcpRequest(Parameters.OPERATION)]
        public Operations Operation { get; set; }

        ///<summary>Number of Files</summary>
        [NtcpRequest(Parameters.NUM_FILES)]
        public int? NumFiles { get; set; }
        
        /// <summary>
        /// Ids start at 0x00010000 and count up by one.
        /// </summary>
        public enum Parameters
        {
            OPERATION = 0x00010000,
            NUM_LIBRARIES = 0x00010001,
            LIBRARYNAME = 0x00010002,
            NUM_FILES = 0x00010003,
            FILENAME = 0x00010004,
            FILE = 0x00010005,
        }
        
        /// <summary>
        /// SEND, RELOAD and SEND_CUSTOM are 0, 1 and 2.
        /// </summary>
        public enum Operations
        {
            ///<summary>Access Capabilities</summary>
            SEND = 0x0000,
            ///<summary>Reload Vision Engine Libraries</summary>
            RELOAD = 0x0001,
            ///<summary>Send Custom Capabilities</summary>
            SEND_CUSTOM = 0x0002
        }
    }
}
