using System.IO;

namespace Ralvinex.NTCP
{
    /// <summary>
    /// The class is named LicenseCommand and uses code 0xEE21, which is separate from
    /// LicenceCommand and its code 0xEE20.
    /// </summary>
    public class LicenseCommand : AbstractNtcpCommand
    {
        public override int GetCommandCode()
        {
            return (int)NtcpCommands.LICENSE;
        }
        
    	/// <summary>
    	/// Each value is sent on the wire, so the explicit numbers must be kept.
    	/// </summary>
    	public enum Operations
    	{
  	  		DEVICE = 0x00000000, /* request device id */
    			ACTIVATE = 0x00000001, /* request authorization code */
    			DEACTIVATE = 0x00000002, /* request deactivation code */
    			EDIT = 0x00000003, /* request authorization code and time limit */
    			FEATURES = 0x00000004, /* request emabled features */
    			WRITE = 0x00000005, /* emit a license */
    			READ = 0x00000006 /* request a license */
    	};
    	
    	public enum Parameters
    	{
    		OPERATION = 0x00010000,
    		INPUT = 0x00010001,
    		OUTPUT = 0x00010002
    	};
      
      [ NtcpRequest(Parameters.OPERATION) ]
      public Operations Operation { get; set; }
      
      /// <summary>
      /// Input and Output are both request and response fields, so each can be sent and read back.
      /// </summary>
      [ NtcpRequest(Parameters.INPUT), NtcpResponse(Parameters.INPUT) ]
      public MemoryStream Input { get; set; }

    	[ NtcpRequest(Parameters.OUTPUT), NtcpResponse(Parameters.OUTPUT) ]
      public MemoryStream Output { get; set; }
    }
}
