namespace Ralvinex.NTCP.Nautilus
{
    ///<summary>
    ///available commands for program debugging.
    ///</summary>
    ///<remarks>
    ///DebugCommand allows manage debugging procedure for controlling execution of vision application.
    ///Implemented commands permit to instruct smart camera to stop execution for debugging purpose when certain condition happens.
    ///CCM provides step-by-step navigation  debugging facilities
    ///</remarks>
    public class DebugCommand	: AbstractNtcpCommand
    {
	/// <summary>
	/// The command code is 0x30007, while CompileCommand uses 0x30003, which is the number in this
	/// file's name.
	/// </summary>
	public override int GetCommandCode()
	{
		return (int)NautilusCommands.DEBUG;
	}
	/// <summary>
	/// The values are implicit, from ADD_BREAKPOINT as 0 to ENABLE_STEP as 5, so the order must be
	/// kept.
	/// </summary>
	public enum Operations {
	      ///<summary>Add a breakpoint</summary> 
	      ADD_BREAKPOINT,
	      ///<summary>Delete a breakpoint</summary> 
	      DEL_BREAKPOINT,
	      ///<summary>Request breakpoint status</summary> 
	      STAT_BREAKPOINT,
	      ///<summary>Step into</summary>
	      STEP_INTO,
	      ///<summary>Step over</summary>
	      STEP_OVER,
	      ///<summary>Enable a single step</summary>
	      ENABLE_STEP,
	};
	
	  
       public enum Parameters {
		 OPERATION = 0x00010000,
		 STEP      = 0x00010001,
		 CONDITION = 0x00010002,
		 ENABLE    = 0x00010003,
        };


	  [NtcpRequest(Parameters.OPERATION)]
	  public Operations Operation {get; set;}
	  /// <summary> Name of a program step . </summary>
 	  [NtcpRequest(Parameters.STEP)]
	  public string Step { get; set; }
	  
	  ///<summary>Condition to be verified for stopping program execution. </summary>
	  [NtcpRequest(Parameters.CONDITION)]
          public string Condition { get; set; }

	  /// <summary>
	  /// Enable is a plain bool, so it reads false when not set.
	  /// </summary>
	  [NtcpRequest(Parameters.ENABLE)]
	  public bool Enable { get; set; }

    }
}
