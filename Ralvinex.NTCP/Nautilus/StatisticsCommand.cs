/*
 * Describes the statistics command, code 196608 + 13 = 196621, which reads or clears step
 * statistics. The response nests a list of ThreadStatistics. Each of these holds a list of
 * StepStatistics with a count, minimum, maximum, average, a time percentage and the matching OHD
 * figures.
 */
using System;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class StatisticsCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            READ = 0,
            CLEAR = 1
        }

        /// <summary>
        /// Private codes: THREAD and STEP tag the two nesting levels of the response, and NAME tags
        /// each step's name.
        /// </summary>
        enum Parameters
        {
            OPERATION = 0x00010000,
            STEP = 0x00010001,		// struttura statistiche
            NAME = 0x00010002,		// step
            TYPE = 0x00010003,
            COUNT = 0x00010004,
            THREAD = 0x00010005,	// struttura statistiche
            MIN = 0x00010006,
            MAX = 0x00010007,
            AVG = 0x00010008,
            TIME_PERCENTAGE = 0x00010009,
            MIN_OHD = 0x0001000a,
            MAX_OHD = 0x0001000b,
            AVG_OHD = 0x0001000c,
            TIME_PERCENTAGE_OHD= 0x0001000d,
        }

        /// <summary>
        /// Sets the command buffer to 1024 * 1024 * 5 = 5,242,880 bytes after the base constructor
        /// has run, so this value is the one in effect.
        /// </summary>
        public StatisticsCommand()
            : base()
        {
            this.BufferSize = 1024 * 1024 * 5; //5MB command buffer
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 13;
        }

        //Request
        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        //Response
        [NtcpResponse((int)Parameters.THREAD)]
        public List<ThreadStatistics> Threads { get; set; }
   
        public class ThreadStatistics
        {
            [NtcpResponse((int)Parameters.STEP)]
            public List<StepStatistics> Steps { get; set; }
        }

        /// <summary>
        /// The step name is held in the string property called Steps, sent under NAME. Count,
        /// minimum, maximum and average values are 64-bit, while the two percentages are floats.
        /// </summary>
        public class StepStatistics
        {
            [NtcpResponse((int)Parameters.NAME)]
            public string Steps { get; set; }

            [NtcpResponse((int)Parameters.TYPE)]
            public string Type { get; set; }

            [NtcpResponse((int)Parameters.COUNT)]
            public long Count { get; set; }

            [NtcpResponse((int)Parameters.MIN)]
            public long Min { get; set; }

            [NtcpResponse((int)Parameters.MAX)]
            public long Max { get; set; }

            [NtcpResponse((int)Parameters.AVG)]
            public long Average { get; set; }

            [NtcpResponse((int)Parameters.TIME_PERCENTAGE)]
            public float TimePercentage { get; set; }

            [NtcpResponse((int)Parameters.MIN_OHD)]
            public long MinOHD { get; set; }

            [NtcpResponse((int)Parameters.MAX_OHD)]
            public long MaxOHD { get; set; }

            [NtcpResponse((int)Parameters.AVG_OHD)]
            public long AverageOHD { get; set; }

            [NtcpResponse((int)Parameters.TIME_PERCENTAGE_OHD)]
            public float TimePercentageOHD { get; set; }
        }
    }
}
