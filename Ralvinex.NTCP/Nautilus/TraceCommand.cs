/*
 * Describes the trace command, code 196608 + 14 = 196622, which reads or clears a trace. The
 * request sends three booleans under STEPS, IO and VARIABLES. The response reuses the STEPS and IO
 * codes for lists of traced steps and I/O samples, and adds a list of I/O names under IO_NAMES.
 */
using System;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class TraceCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            READ = 0,
            CLEAR = 1
        }

        enum Parameters
        {
            OPERATION = 0x00010000,
            STEPS = 0x00010001,
            IO = 0x00010002,
            VARIABLES = 0x00010003,
            TIME_START = 0x00010004, 
            TIME_END = 0x00010005,  
            NAME = 0x00010006,
            THREAD = 0x00010007,
            TIME = 0x00010008,
            VALUE = 0x00010009,
            IO_NAMES = 0x0001000A,
        }

        /// <summary>
        /// Like the statistics command, this sets a 5,242,880-byte command buffer once the base
        /// constructor has run.
        /// </summary>
        public TraceCommand()
            : base()
        {
            this.BufferSize = 1024 * 1024 * 5; //5MB command buffer
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 14;
        }

        //Request
        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        [NtcpRequest((int)Parameters.STEPS)]
        public bool TraceSteps { get; set; }

        [NtcpRequest((int)Parameters.IO)]
        public bool TraceIOs { get; set; }

        [NtcpRequest((int)Parameters.VARIABLES)]
        public bool TraceVariables { get; set; }
        
        // Response
        [NtcpResponse((int)Parameters.STEPS)]
        public List<TraceStep> Steps { get; set; }

        [NtcpResponse((int)Parameters.IO)]
        public List<TraceIO> IO { get; set; }

        [NtcpResponse((int)Parameters.IO_NAMES)]
        public List<IOName> IONames { get; set; }

        /// <summary>
        /// One traced step: its name, 64-bit start and end values, and a 64-bit thread value.
        /// </summary>
        public class TraceStep
        {
            [NtcpResponse((int)Parameters.NAME)]
            public string Name { get; set; }

            [NtcpResponse((int)Parameters.TIME_START)]
            public Int64 Start { get; set; }

            [NtcpResponse((int)Parameters.TIME_END)]
            public Int64 End { get; set; }

            [NtcpResponse((int)Parameters.THREAD)]
            public Int64 Thread { get; set; }
        }

        /// <summary>
        /// One I/O sample: an unsigned 64-bit value together with a signed 64-bit Time.
        /// </summary>
        public class TraceIO
        {
            [NtcpResponse((int)Parameters.VALUE)]
            public UInt64 Value { get; set; }

            [NtcpResponse((int)Parameters.TIME)]
            public Int64 Time { get; set; }
        }

        /// <summary>
        /// Holds only a name, sent under the same NAME code as TraceStep.Name.
        /// </summary>
        public class IOName
        {
            [NtcpResponse((int)Parameters.NAME)]
            public string Name { get; set; }
        }
    }
}
