/*
 * Describes the step execution command, code 196608 + 15 = 196623. The request names a step, picks
 * EXECUTE, PREVIEW or INFO, and passes Arguments as name/expression pairs. The response returns
 * the execution time, a list of typed Histograms and a list of variable names.
 */
using System;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class ExecuteStepCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            EXECUTE = 0,
            PREVIEW = 1,
            INFO = 2
        }

        public enum Parameters
        {
            OPERATION = 0x00010000,
            ARGUMENT = 0x00010001,
            NAME = 0x00010002,
            EXPRESSION = 0x00010003,
            EXECUTION_TIME = 0x00010004,
            IMAGE = 0x00010005,
            HISTOGRAMS = 0x00010006,
            HISTOGRAM_TYPE = 0x00010007,
            HISTOGRAM_VALUES = 0x00010008,
            VARIABLE = 0x00010009,
        }

        /// <summary>
        /// MAX_NUMBER_OF_HISTOGRAMS takes the value 4, which is the count of the four members
        /// before it.
        /// </summary>
        public enum HistogramTypes
	    {
		    LUMINANCE,
		    RED,
		    GREEN,
		    BLUE,
		    MAX_NUMBER_OF_HISTOGRAMS
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 15;
        }

        //Request
        [NtcpRequest((int)Parameters.NAME)]
        public string StepName { get; set; }

        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        //Response
        [NtcpResponse((int)Parameters.EXECUTION_TIME)]
        public Int64 ExecutionTime { get; set; }

        [NtcpRequest((int)Parameters.ARGUMENT)]
        public IList<Argument> Arguments { get; set; }

        /// <summary>
        /// Request-only pair, built either empty or from a name and an expression. Its NAME code is
        /// the same one used for StepName.
        /// </summary>
        public class Argument
        {
            [NtcpRequest((int)Parameters.NAME)]
            public string Name { get; set; }

            [NtcpRequest((int)Parameters.EXPRESSION)]
            public string Expression { get; set; }

            public Argument()
            {
            }

            public Argument(string name, string expression)
            {
                Name = name;
                Expression = expression;
            }
        }

        /// <summary>
        /// Response-only entry whose type is one of HistogramTypes and whose values is an array of
        /// integers; its name uses the shared NAME code.
        /// </summary>
        public class Histogram
        {
            [NtcpResponse((int)Parameters.NAME)]
            public string Name { get; set; }

            [NtcpResponse((int)Parameters.HISTOGRAM_TYPE)]
            public HistogramTypes type { get; set; }

            [NtcpResponse((int)Parameters.HISTOGRAM_VALUES)]
            public int[] values { get; set; }
        }

        [NtcpResponse((int)Parameters.HISTOGRAMS)]
        public List<Histogram> Histograms { get; set; }

        [NtcpResponse((int)Parameters.VARIABLE)]
        public List<string> Variables { get; set; }
    }
}
