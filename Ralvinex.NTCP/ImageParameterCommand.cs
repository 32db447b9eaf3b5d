/*
 * Maps camera parameter get/set traffic onto properties. Operation picks GET or SET, and
 * CameraChannel is carried in the receiver var field of a request and the sender var field of a
 * response. Each setting is tied to an id: gain, shutter and strobe settings use plain numeric
 * ids, while frame rate, bandwidth and scaling use the Parameters ids 0x00010001 to 0x00010014.
 * Properties marked only with NtcpResponse, such as the min and max limits, are response-only
 * values.
 */
namespace Ralvinex.NTCP
{  
  ///<summary>Get and Set Camera related parameters.</summary>
  ///
  ///<remarks>
  ///ImageParameterCommand allows to manage various camera parameters like
  ///gain, white balance, shutter time, modify striobo parameters, etc.
  ///</remarks>
  public  class ImageParameterCommand : AbstractNtcpCommand  
  {
		/// <summary>
		/// Backing fields for ShutterMax and ShutterMin, needed because their setters rewrite
		/// negative input.
		/// </summary>
		int? _ShutterMax;
    int? _ShutterMin;

		///<summary>Camera shutter time adjustment parameters.</summary>
    [NtcpResponse(10054)]
    public int? ShutterMax 
    {
    	get {
      	return _ShutterMax;
      }
      set {
      // A negative value is replaced by 100000, and null stays null because the lifted comparison
      // null < 0 is false. For example, -1 stores 100000, 0 stores 0 and 2500 stores 2500.
      _ShutterMax = (value < 0) ? 100000 : value;
      }	
    }
    
    ///<summary>Camera shutter time adjustment parameters.</summary>
    [NtcpResponse(10055)]
    public int? ShutterMin 
    {
    	get {
      	return _ShutterMin;
      }
      set {
      // Same rule as ShutterMax: -20 stores 100000, while null and non-negative values are kept
      // unchanged.
      _ShutterMin = (value < 0) ? 100000 : value;
      }	
    }
    
    
    /// <summary>
    /// GET is 0 and SET is 1; the chosen value goes out under the OPERATION id.
    /// </summary>
    public enum Operations{
      GET=0x0000,  		
      SET=0x0001
    }
        
    [NtcpRequest(ImageParameterCommand.Parameters.OPERATION)]
    public Operations Operation {get;set;}
    
    /// <summary>
    /// OPERATION is 0x00010000 and the remaining ids count up by one from 0x00010001. They do not
    /// match the ReadImageCommand ids with the same names, so ids must not be copied between the
    /// two classes.
    /// </summary>
    public enum Parameters{
   		OPERATION=0x00010000,
      
      FPS=0x00010001,
      FPS_MIN=0x00010002,
      FPS_MAX=0x00010003,
      
      BANDWIDTH=0x00010004,
      BANDWIDTH_MIN=0x00010005,
      BANDWIDTH_MAX=0x00010006,
      
      SCALE_ENABLE=0x00010007,
      SCALE_X0=0x00010008,
      SCALE_Y0=0x00010009,
      SCALE_WIDTH=0x0001000A,
      SCALE_HEIGHT=0x0001000B,
      SCALE_FACTOR=0x0001000C,
      
      FULL_IMAGE_WIDTH=0x0001000D,
      FULL_IMAGE_HEIGHT=0x0001000E,
      SCALED_WIDTH=0x0001000F,
      SCALED_HEIGHT=0x00010010,
      SCALED_OFFSET_X=0x00010011,
      SCALED_OFFSET_Y=0x00010012,
      SCALED_WINDOW_WIDTH=0x00010013,
      SCALED_WINDOW_HEIGHT=0x00010014
      
    }
    
    /// <summary>
    /// The device matches on the returned value.
    /// </summary>
    public override int GetCommandCode()
    {
      // The cast exposes the numeric value of the NtcpCommands.IMAGE_PARAMETERS member, so
      // changing that member changes the code this command carries.
      return (int)NtcpCommands.IMAGE_PARAMETERS;
    }
    
    /// <summary>
    /// The channel is not a numbered parameter. It is written to the receiver var field of a
    /// request and read from the sender var field of a response, so one property carries both
    /// directions.
    /// </summary>
    [NtcpRequestVarField(NtcpVarFieldID.NTCP_ID_RECEIVER)]
    [NtcpResponseVarField(NtcpVarFieldID.NTCP_ID_SENDER)]
    public int CameraChannel { get; set; }

    
    ///<summary>Read & Adjust camera gain.</summary>
 		[NtcpRequest(10007)]    
    [NtcpResponse(10007)]
    public int? Gain {get;set;}
    
    ///<summary>Set camera gain red adjustment parameter.</summary>
    [NtcpRequest(10009)]    
    [NtcpResponse(10009)]
    public int? GainRed {get;set;}
    
    ///<summary>Set camera gain green adjustment parameter.</summary>
    [NtcpRequest(10010)]    
    [NtcpResponse(10010)]
    public int? GainGreen {get;set;}
    
    ///<summary>Set camera gain blue adjustment parameter.</summary>
    [NtcpRequest(10008)]  
    [NtcpResponse(10008)]
    public int? GainBlue {get;set;}

    ///<summary>Read maximum of camera gain adjustment parameter.</summary>
    [NtcpResponse(10056)]
    public int? GainMax {get;set;}
    
    ///<summary>Read minimum of camera gain adjustment parameter.</summary>
    [NtcpResponse(10057)]
    public int? GainMin {get;set;}


    ///<summary>Read & Adjust camera shutter time.</summary>
    [NtcpRequest(10019)] 
    [NtcpResponse(10019)] 
    public int? Shutter {get;set;}
    

     ///<summary>Read & Adjust fast light enable/disable.</summary>
    [NtcpRequest(10080)]   
    [NtcpResponse(10080)] 
    public bool? StroboEnable {get;set;}
    
    ///<summary>Read & Adjust fast light level.</summary>
    [NtcpRequest(10117)] 
    [NtcpResponse(10117)] 
    public bool? StroboLevel {get;set;}
    
    ///<summary>Read strobo open time and strobo close time.</summary>
    [NtcpRequest(10070)]   
    [NtcpResponse(10070)] 
    public int? StroboTime {get;set;}
    
    [NtcpRequest(Parameters.FPS)] 
    [NtcpResponse(Parameters.FPS)] 
    public int? FPS {get;set;}
    
    /// <summary>
    /// FPSMin and FPSMax, like BandwidthMin and BandwidthMax below, have only a response tag, so
    /// they are bounds reported back and have no request tag.
    /// </summary>
    [NtcpResponse(Parameters.FPS_MIN)] 
    public int? FPSMin {get;set;}
    
    [NtcpResponse(Parameters.FPS_MAX)] 
    public int? FPSMax {get;set;}
    
    [NtcpRequest(Parameters.BANDWIDTH)] 
    [NtcpResponse(Parameters.BANDWIDTH)] 
    public int? Bandwidth {get;set;}
    
    [NtcpResponse(Parameters.BANDWIDTH_MIN)] 
    public int? BandwidthMin {get;set;}
    
    [NtcpResponse(Parameters.BANDWIDTH_MAX)] 
    public int? BandwidthMax {get;set;}
    
    [NtcpRequest(Parameters.SCALE_ENABLE)] 
    [NtcpResponse(Parameters.SCALE_ENABLE)] 
    public int? ScaleEnable {get;set;}
    
    [NtcpRequest(Parameters.SCALE_X0)] 
    [NtcpResponse(Parameters.SCALE_X0)] 
    public int? ScaleX0 {get;set;}
    
    [NtcpRequest(Parameters.SCALE_Y0)] 
    [NtcpResponse(Parameters.SCALE_Y0)] 
    public int? ScaleY0 {get;set;}
    
    [NtcpRequest(Parameters.SCALE_WIDTH)] 
    [NtcpResponse(Parameters.SCALE_WIDTH)] 
    public int? ScaleWidth {get;set;}
    
    [NtcpRequest(Parameters.SCALE_HEIGHT)] 
    [NtcpResponse(Parameters.SCALE_HEIGHT)] 
    public int? ScaleHeight {get;set;}
    
    /// <summary>
    /// ScaleFactor is the only double among the scaling values; all the others are int?.
    /// </summary>
    [NtcpRequest(Parameters.SCALE_FACTOR)] 
    [NtcpResponse(Parameters.SCALE_FACTOR)] 
    public double? ScaleFactor {get; set;}
    
    [NtcpRequest(Parameters.FULL_IMAGE_WIDTH)] 
    [NtcpResponse(Parameters.FULL_IMAGE_WIDTH)] 
    public int? FullImageWidth {get; set;}
    
    [NtcpRequest(Parameters.FULL_IMAGE_HEIGHT)] 
    [NtcpResponse(Parameters.FULL_IMAGE_HEIGHT)] 
    public int? FullImageHeight {get; set;}
    
    [NtcpRequest(Parameters.SCALED_WIDTH)] 
    [NtcpResponse(Parameters.SCALED_WIDTH)] 
    public int? ScaledImageWidth {get; set;}
    
    [NtcpRequest(Parameters.SCALED_HEIGHT)] 
    [NtcpResponse(Parameters.SCALED_HEIGHT)] 
    public int? ScaledImageHeight {get; set;}
    
    [NtcpRequest(Parameters.SCALED_OFFSET_X)] 
    [NtcpResponse(Parameters.SCALED_OFFSET_X)] 
    public int? ScaledImageOffsetX {get; set;}
    
    [NtcpRequest(Parameters.SCALED_OFFSET_Y)] 
    [NtcpResponse(Parameters.SCALED_OFFSET_Y)] 
    public int? ScaledImageOffsetY {get; set;}

    [NtcpRequest(Parameters.SCALED_WINDOW_WIDTH)] 
    [NtcpResponse(Parameters.SCALED_WINDOW_WIDTH)] 
    public int? ScaledWindowWidth {get; set;}
    
    [NtcpRequest(Parameters.SCALED_WINDOW_HEIGHT)] 
    [NtcpResponse(Parameters.SCALED_WINDOW_HEIGHT)] 
    public int? ScaledWindowHeight {get;set;}
  }
}
