using System;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class StatusCommand : AbstractNtcpCommand
    {
	 public override int GetCommandCode()
	 {
		return (int)NautilusCommands.STATUS;
	 }
	 public enum Parameters
	 {
		CORE_VERSION 		= 0x00010000,
		STARTUP_TIMESTAMP 	= 0x00010001,
		STATUS_PROGRAM 		= 0x00010002,
		STATUS_LIVE 		= 0x00010003,
		PRODUCT_LOADED 		= 0x00010004,
		PRODUCT_NAME 		= 0x00010005,
		CHANNEL_NUMBER 		= 0x00010006,
		CHANNEL_TYPE 		= 0x00010007,
		IMAGE_PIXEL_CODE 	= 0x00010008,
		CHANNEL_STATUS 		= 0x00010009,
		SEED 			= 0x0001000A,
		DEMO 			= 0x0001000B,
		CHANNEL_MODEL 		= 0x0001000C,
		STATUS_LOGS		= 0x0001000D,
	 }



	 /// <summary>
	 /// The explicit numbers are the program states sent by the device, from STOPPED as 0 to ERR as
	 /// 5.
	 /// </summary>
	 public enum Status {
		/// 0x0000 Program stopped
		STOPPED = 0,
		/// 0x0001 Program running
		RUNNING = 1,
		/// 0x0002 Program stopping
		STOPPING= 2,
		/// 0x0003 Program on break
		ON_BREAKPOINT=3,
		/// 0x0004 Program in single steps
		STEP_BY_STEP=4,
		/// 0x0005 Program in error
		ERR=5,
	}

	 /// <summary>
	 /// Live status has its own numbering, in which ERR is 3 and not 5 as in Status.
	 /// </summary>
	 public enum StatLive {
		///<summary> 0x0000 Stop live streaming</summary>
		STOPPED = 0,
		RUNNING = 1,
		STOPPING= 2,
		ERR=3,
	};
            ///<summary>
	    ///Version pf Nautilus kernel software
	    ///</summary>
	    [NtcpResponse(Parameters.CORE_VERSION)]
	    public string CoreVersion { get; set; }

	    ///<summary>
            ///Time stamp of the kernel startup
	    ///</summary>
            [NtcpResponse(Parameters.STARTUP_TIMESTAMP)]
	    public long StartupTimestamp { get; set; }

	    ///<summary>Returns the random number generator seed</summary>
            [NtcpResponse(Parameters.SEED)]
	    public long Seed { get; set; }

	    ///<summary>Status of vision application program</summary>
            [NtcpResponse(Parameters.STATUS_PROGRAM)]
	    public Status StatusProgram { get; set; }

	    ///<summary>Status of live streaming</summary>
	    [NtcpResponse(Parameters.STATUS_LIVE)]
	    public StatLive StatusLive { get; set; }

	    ///<summary>Returns true if the loaded vision program is valid </summary>
            [NtcpResponse(Parameters.PRODUCT_LOADED)]
	    public bool? ProductLoaded { get; set; }

	    ///<summary>Return the name of vision application program</summary>
            [NtcpResponse(Parameters.PRODUCT_NAME)]
	    public string ProductName { get; set; }

	    ///<summary>Return the number of acquisition channels</summary>
	    [NtcpResponse(12040)]
	    public int NumberOfChannels { get; set; }

	    /// <summary>
	    /// Each list element is a ChannelInfo, filled from the nested response tags.
	    /// </summary>
	    [NtcpResponse(12187)]
	    public List<ChannelInfo> Channels { get; set; }
	    
	    /// <summary>
	    /// These ids lie outside the 0x0001xxxx range and must not be mixed up with the Parameters
	    /// values.
	    /// </summary>
	    [NtcpResponse(0x0000000E)]
	    public float? Temperature { get; set; }
	    
	    [NtcpResponse(0x0000000F)]
	    public float? CPULoad { get; set; }
	    
	    /// <summary>
	    /// Inputs is only read, while Outputs is both read and sent, so this command can also set
	    /// outputs.
	    /// </summary>
	    [NtcpResponse(12043)]
	    public long? Inputs { get; set; }
	    
	    [NtcpResponse(12044)]
	    [NtcpRequest(12044)]
	    public long? Outputs { get; set; }

	    /// <summary>
	    /// Demo is a plain bool, so it reads false when the reply does not carry it.
	    /// </summary>
	    [NtcpResponse(Parameters.DEMO)]
	    public bool Demo { get; set; }

/// <summary>
/// ChannelInfo is nested in StatusCommand, and it uses both StatusCommand.Parameters tags and plain
/// decimal ids such as 10105 and 10106.
/// </summary>
public class ChannelInfo { 
		[NtcpResponse(10106)]
		public int ImageHeight  { get; set; }
		
		[NtcpResponse(10105)]
		public int ImageWidth  { get; set; }
		
		[NtcpResponse(StatusCommand.Parameters.CHANNEL_NUMBER)]
		public int  ChannelNumber  { get; set; }
		
		[NtcpResponse(StatusCommand.Parameters.IMAGE_PIXEL_CODE)]
		public TilColorModelEnum  ImagePixelCode  { get; set; }
		
		[NtcpResponse(StatusCommand.Parameters.CHANNEL_TYPE)]
		public TypeEnum  type  { get; set; }
		
		/// <summary>
		/// This is ChannelInfo.Status, which is a different enum from StatusCommand.Status.
		/// </summary>
		[NtcpResponse(StatusCommand.Parameters.CHANNEL_STATUS)]
		public Status  status { get; set; }
		
		[NtcpResponse(StatusCommand.Parameters.CHANNEL_MODEL)]
		public string DeviceModel { get; set; }

		[NtcpResponse(StatusCommand.Parameters.STATUS_LOGS)]
		public int StatusLogs { get; set; }

		/// <summary>
		/// The values are not contiguous, since 2 and 4 through 9 are skipped, so each must keep
		/// its explicit number.
		/// </summary>
		public enum TilColorModelEnum {
			TIL_COLOR_MODEL_GRAY_8 = 0, /**< 8 bits gray levels \n \image html tcpc_gray8.png */
			TIL_COLOR_MODEL_RGB_565 = 1, /**< 16 bits packed RGB 5:6:5 \n \image html tcpc_rgb565.png */
			TIL_COLOR_MODEL_RGB_888 = 3, /**< 24 bits RGB \n \image html tcpc_rgb888.png */
			TIL_COLOR_MODEL_GRAY_10 = 10, /**< 10 bits gray levels */
			TIL_COLOR_MODEL_GRAY_12 = 11, /**< 12 bits gray levels*/
		}

		public enum TypeEnum {
			///<summary>0x0000 Framegrabber not installed</summary>
			FG_NOT_INSTALLED = 0,
			///<summary>0x0001 Static image</summary>
			FG_FILE = 1,
			///<summary>0x0002 GigE or 10GigE Neutral frame grabber </summary>
			FG_GIGE = 2, 
			///<summary>0x0003 CML frame grabber </summary>
			FG_CMLK = 3, 
			///<summary>0x0004 CCM smart camera </summary>
			FG_SMART_CAMERA = 4, 
		}

		/// <summary>
		/// CONNECTED is 0, NOT_CONNECTED is 1 and NOT_INSTALLED is 2.
		/// </summary>
		public enum Status {
			CONNECTED,
			///<summary> FRAMEGRABBER IS NOT CONNECTED</summary>
			NOT_CONNECTED,
			///<summary> FRAMEGRABBER IS NOT INSTALLED ON THE NODE </summary>
			NOT_INSTALLED,
		}
	    }
    
	 }
}
