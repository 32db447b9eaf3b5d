namespace Ralvinex.NTCP.Nautilus
{
	///<summary>
	/// Fake command.
	///</summary>
    public class FakeCommand : AbstractNtcpCommand
    {
	  /// <summary>
	  /// The command code is 0x30015 even though the file name says 0xF00E. The command has no
	  /// fields, so only this code goes on the wire.
	  /// </summary>
	  public override int GetCommandCode()
	  {
		return 0x30015; // 196629
	  }
    }
}
