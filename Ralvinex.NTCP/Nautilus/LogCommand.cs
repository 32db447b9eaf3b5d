using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class LogCommand : AbstractNtcpCommand
    {
	  public override int GetCommandCode()
	  {
		return (int)NautilusCommands.LOG;
	  }

	  [NtcpRequest(Parameters.OPERATION)]
	  public Operations Operation { get; set; }

	  [NtcpRequest(Parameters.IP)]
	  public string IP { get; set; }

	  [NtcpRequest(Parameters.PORT)]
	  public int Port { get; set; }

	  /// <summary>
	  /// Subsystem and Loglevel are parallel arrays, so each subsystem is paired with the log level
	  /// at the same index.
	  /// </summary>
	  [NtcpRequest(Parameters.SUBSYSTEM)]
	  public string[] Subsystem { get; set; }

	  [NtcpRequest(Parameters.LOGLEVEL)]
	  public int[] Loglevel { get; set; }

	  /// <summary>
	  /// START is 0 and STOP is 1.
	  /// </summary>
	  public enum Operations {
            ///<summary>Starts a log streaming</summary>
		START = 0,
            ///<summary>Stops a log streaming</summary>
		STOP,
	  }

	  public enum  Parameters  {
    	     OPERATION = 0x00010000,
    	     ///<summary>List of monitored subsystems</summary>
    	     SUBSYSTEM = 0x00010001,
    	     ///<summary>Leve of debug information</summary>
    	     LOGLEVEL = 0x00010002,
    	     ///<summary>IP of UDP message subscriber</summary>
    	     IP = 0x00010003,
    	     ///<summary>Port of UDP message protocol</summary>
    	     PORT = 0x00010004,
	  }
    }
}
