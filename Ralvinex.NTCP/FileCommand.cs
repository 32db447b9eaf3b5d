using System.IO;

namespace Ralvinex.NTCP
{
    ///<summary>available commands for filesystem manipulation.</summary>
    ///
    /// <remarks>
    /// FileCommand can be used to modify, store files to unit files-system or, otherwise,
    /// from unit files-system to remote host.
    /// </remarks>
    public class FileCommand : AbstractNtcpCommand
    {
        public override int GetCommandCode()
        {
            return (int)NtcpCommands.FILE;
        }
        
    	/// <summary>
    	/// The numeric values are sent as they are, so the members must not be reordered.
    	/// </summary>
    	public enum Operations
    	{
  	  	READ=0,
    		WRITE=1,
    		REMOVE=2,
    		RENAME=3,
    		LIST=4,
    		CLEAR=5
    	};
    	
    	public enum Parameters
    	{
    		OPERATION=0x00010000,
      	FILENAME=0x00010001,
      	FILEDATA=0x00010002
      };
      
      [NtcpRequest(Parameters.OPERATION)]
      public Operations Operation {get;set;}
      
      [NtcpRequest(Parameters.FILENAME)]
      [NtcpResponse(Parameters.FILENAME)]
      public string Filename {get;set;}
      
      /// <summary>
      /// File content travels as a stream both ways: it is sent for a write and filled in from the
      /// reply for a read.
      /// </summary>
      [NtcpRequest(Parameters.FILEDATA)]
      [NtcpResponse(Parameters.FILEDATA)]
      public Stream File {get;set;}			
    }
}
