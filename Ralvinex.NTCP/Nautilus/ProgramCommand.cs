/*
 * Starts or stops a vision program. Operation, Mode and Unload are request-only fields under ids
 * 0x00010000 to 0x00010002, and GetCommandCode returns NautilusCommands.PROGRAM.
 */
namespace Ralvinex.NTCP.Nautilus
{
    public class ProgramCommand : AbstractNtcpCommand
    {
	  public override int GetCommandCode()
	  {
		return (int)NautilusCommands.PROGRAM;
	  }

	[NtcpRequest(Parameters.OPERATION)]
	public Operations Operation { get; set; }

	[NtcpRequest(Parameters.MODE)]
	public StartProgramMode Mode { get; set; }

	[NtcpRequest(Parameters.UNLOAD)]
	public bool Unload { get; set; }


	public enum Operations {
	      ///<summary>Start program execution</summary>
		START = 0,
 	      ///<summary>Stop program execution</summary>
		STOP,
	}

	/// <summary>
	/// START_NO_DEBUG is 0 and START_WITH_DEBUG is 1, by declared order.
	/// </summary>
	public enum StartProgramMode {
             ///<summary>Start program without debugging</summary>
		START_NO_DEBUG,
		///<summary>Start program with debugging </summary>
		START_WITH_DEBUG,
	};


	public enum  Parameters {
		OPERATION = 0x00010000,
      		MODE = 0x00010001,
      		UNLOAD = 0x00010002,
	};
    }
}
