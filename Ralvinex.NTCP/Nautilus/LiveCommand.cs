namespace Ralvinex.NTCP.Nautilus
{
    ///<summary>Starts sending live streams</summary>
	///<remarks>
	///Starts or stops sending a continuous stream of stats related to the live image
  /// </remarks>
    public class LiveCommand : AbstractNtcpCommand
    {
	  public override int GetCommandCode()
	  {
		return (int)NautilusCommands.LIVE;
	  }

	  [NtcpRequestVarField(NtcpVarFieldID.NTCP_ID_RECEIVER)]
	  [NtcpResponseVarField(NtcpVarFieldID.NTCP_ID_SENDER)]
	  public int CameraChannel { get; set; }

      /// <summary>
      /// The operation enum is sent through the property named LiveEnable.
      /// </summary>
      [NtcpRequest(Parameters.OPERATION)]
      public Operations LiveEnable { get; set; }


      [NtcpRequest(Parameters.FOCUS_QUALITY_ENABLE)]
      public bool FocusQualityEnable { get; set; }


      [NtcpRequest(Parameters.HISTOGRAM_ENABLE)]
      public bool HistogramEnable { get; set; }


      /// <summary>
      /// White balance enable is also read back in the reply, while the other enable flags are only
      /// sent.
      /// </summary>
      [NtcpRequest(Parameters.WHITE_BALANCE_ENABLE)]
      [NtcpResponse(Parameters.WHITE_BALANCE_ENABLE)]
      public bool WhiteBalanceEnable { get; set; }
      

      [NtcpRequest(Parameters.GRAB_MODE)]
      public int GrabMode { get; set; }
   
     /// <summary>
     /// The values count up from STOP as 0 to GET_STATUS as 3, as the summaries state.
     /// </summary>
     public enum Operations {
	///<summary>
	/// 0x0000 Stop live streaming
	/// </summary>
	STOP=0,
	///<summary>
	/// 0x0001 Start asynchronous polling for live stats
	/// </summary>
	START_POLLING,
        ///<summary>
	/// 0x0002 Start asynchronous sending of the stats at every new frame (after last step command)
	/// </summary>
	START_ON_EVENT,
	///<summary>
	/// 0x0003 Get live status
	/// </summary>
	GET_STATUS,

	};

	public enum Parameters {
		OPERATION                = 0x00010000,
     		FOCUS_QUALITY_ENABLE     = 0x00010001,
     		HISTOGRAM_ENABLE         = 0x00010002,
     		WHITE_BALANCE_ENABLE     = 0x00010003,
     		GRAB_MODE                = 0x00010004
	};
    }
}
