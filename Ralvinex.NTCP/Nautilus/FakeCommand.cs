namespace Ralvinex.NTCP.Nautilus
{
	///<summary>
	/// Fake command.
	///</summary>
    public class FakeCommand : AbstractNtcpCommand
    {
	  /// <summary>
	  /// The command has no fields, so only its code goes on the wire.
	  /// </summary>
	  public override int GetCommandCode()
	  {
		return (int)NautilusCommands.FAKE;
	  }
    }
}
