namespace Ralvinex.NTCP.Nautilus
{
    public class StepInfoCommand : AbstractNtcpCommand
    {
		public override int GetCommandCode()
		{
			return (int)NautilusCommands.STEP_INFO;
		}

		
		/// <summary>
		/// Every field is read from the reply only; this command sends no request fields.
		/// </summary>
		public enum Parameters {
		    STEP_NAME = 0x00010000,
		    PARAMETER_NAME = 0x00010001,
		    STEP_EXEC_TIME_US = 0x00010002,
		    STEP_ERROR = 0x00010003,
		    NUM_UNLOCK = 0x00010004,
		    STEP_BLOCK = 0x00010005,
		    STEP_CURRENT = 0x00010006,
		    MESSAGE = 0x00010007,
		}

    ///<summary>Name of the step</summary>
		[NtcpResponse(Parameters.STEP_NAME)]
		public string stepName{ get; set; }
    
    ///<summary>Name of the step parameter in error</summary>
		[NtcpResponse(Parameters.PARAMETER_NAME)]
		public string parameterName{ get; set; }

    ///<summary>Time of step execution in microseconds</summary>
		[NtcpResponse(Parameters.STEP_EXEC_TIME_US)]
		public ulong stepExecTimeUs{ get; set; }

    ///<summary>Step error</summary>
		[NtcpResponse(Parameters.STEP_ERROR)]
		public int stepError{ get; set; }

    ///<summary>Number of unlocks executed on this step by step PLC</summary>
		[NtcpResponse(Parameters.NUM_UNLOCK)]
		public int numUnlock{ get; set; }

    ///<summary>True if this step is a breakpoint</summary>
		[NtcpResponse(Parameters.STEP_BLOCK)]
		public bool stepBlock{ get; set; }

    ///<summary>True if this step is the current exectuted one. This field is always true if add_stepinfo is received </summary>
		[NtcpResponse(Parameters.STEP_CURRENT)]
		public bool stepCurrent{ get; set; }
	    
    ///<summary>Message to the End User</summary>
        [NtcpResponse(Parameters.MESSAGE)]
        public string Message { get; set; }
    }
}
