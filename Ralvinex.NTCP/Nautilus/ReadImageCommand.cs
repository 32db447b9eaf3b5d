/*
 * Reads the results of an image buffer. Name selects the buffer in the request and is echoed in
 * the response, which also returns the pass and fail counts, focus quality, per-color gains, a tag
 * and a list of histograms. The scaling and window properties are tagged both ways, so they can be
 * sent and read back. Histogram entries are filled from HISTOGRAM_TYPE and HISTOGRAM_VALUES, and
 * each holds one HistogramTypes value with its array of values.
 */
using Ralvinex.NTCP;
using System.Collections.Generic;

namespace Ralvinex.NTCP.Nautilus
{
    public class ReadImageCommand : AbstractNtcpCommand
    {

        public override int GetCommandCode()
        {
            // Unlike the other commands, the code is a literal rather than a NautilusCommands
            // member, so renumbering NautilusCommands does not affect it.
            return 0x30005;  // 196613
        }
	
	/// <summary>
	/// LUMINANCE, RED, GREEN and BLUE are 0 to 3. MAX_NUMBER_OF_HISTOGRAMS is then 4, the count of
	/// real types, and it stays equal to that count only if new types are added before it.
	/// </summary>
	public enum  HistogramTypes
	{
		LUMINANCE = 0,
        	RED,
        	GREEN,
        	BLUE,

		MAX_NUMBER_OF_HISTOGRAMS
	};

        /// <summary>
        /// These ids start at 0x00010000 like those of ImageParameterCommand but then diverge:
        /// SCALE_ENABLE is 0x0001000C here and 0x00010007 there, so the shared names cannot share
        /// values.
        /// </summary>
        public enum Parameters
        {
	    NAME				= 0x00010000,
            IMAGE				= 0x00010001,
            IMAGES_OK      			= 0x00010002,
            IMAGES_KO      			= 0x00010003,
            FOCUS_QUALITY  			= 0x00010004,
            GAIN_RED       			= 0x00010005,
            GAIN_BLUE      			= 0x00010006,
            HISTOGRAMS	   			= 0x00010007,
            HISTOGRAM_TYPE 		= 0x00010008,
            HISTOGRAM_VALUES 	= 0x00010009,
            /// <summary>
            /// GAIN_GREEN sits at 0x0001000A after the histogram ids, out of line with GAIN_RED and
            /// GAIN_BLUE at 0x00010005 and 0x00010006.
            /// </summary>
            GAIN_GREEN      	= 0x0001000A,
            TAG      		= 0x0001000B,
            SCALE_ENABLE      	= 0x0001000C,
            SCALE_X0      		= 0x0001000D,
            SCALE_Y0      		= 0x0001000E,
            SCALE_WIDTH      	= 0x0001000F,
            SCALE_HEIGHT      	= 0x00010010,
            SCALE_FACTOR      	= 0x00010011,
            FULL_IMAGE_WIDTH    = 0x00010012,
            FULL_IMAGE_HEIGHT   = 0x00010013,
            SCALED_WIDTH        = 0x00010014,
            SCALED_HEIGHT       = 0x00010015,
            SCALED_OFFSET_X  	= 0x00010016,
            SCALED_OFFSET_Y  	= 0x00010017,
            SCALED_WINDOW_WIDTH	= 0x00010018,
            SCALED_WINDOW_HEIGHT= 0x00010019
        };

        ///<summary>Name of the buffer to read FIFO REPLACE</summary>
        [NtcpRequest(Parameters.NAME)]
        [NtcpResponse(Parameters.NAME)]
        public string Name                          { get; set; }

	[NtcpResponse(Parameters.IMAGES_OK)]
	public int? imagesOK				{ get; set; }

	[NtcpResponse(Parameters.IMAGES_KO)]
	public int? imagesKO    			{ get; set; }         	

        [NtcpResponse(Parameters.FOCUS_QUALITY)]
	public int? FocusQuality 		        { get; set; }      

        [NtcpResponse(Parameters.GAIN_RED)]
	public int? GainRed                             { get; set; }

        [NtcpResponse(Parameters.GAIN_GREEN)]
	public int? GainGreen                           { get; set; }


	[NtcpResponse(Parameters.GAIN_BLUE)]
	public int? GainBlue                	        { get; set; }
        
	[NtcpResponse(Parameters.HISTOGRAMS)]
	public List<Histogram> Histograms           	{ get; set; }

	[NtcpResponse(Parameters.TAG)]
	public string Tag   				{ get; set; }

   	/// <summary>
   	/// The scaling block from here down is tagged for both request and response, unlike the
   	/// response-only statistics above.
   	/// </summary>
   	[NtcpRequest(Parameters.SCALE_ENABLE)]
    	[NtcpResponse(Parameters.SCALE_ENABLE)]
    	public int? ScaleEnable 			{ get;set; }
    
    	[NtcpRequest(Parameters.SCALE_X0)]
    	[NtcpResponse(Parameters.SCALE_X0)]
    	public int? ScaleX0				{ get;set; }
   
    	[NtcpRequest(Parameters.SCALE_Y0)]
    	[NtcpResponse(Parameters.SCALE_Y0)]
    	public int? ScaleY0                    		{ get;set; }
    
    	[NtcpRequest(Parameters.SCALE_WIDTH)]
    	[NtcpResponse(Parameters.SCALE_WIDTH)]
    	public int? ScaleWidth                 		{ get;set; }
    
    	[NtcpRequest(Parameters.SCALE_HEIGHT)]
    	[NtcpResponse(Parameters.SCALE_HEIGHT)]
    	public int? ScaleHeight                		{ get;set; }
    
    	/// <summary>
    	/// ScaleFactor is a double, so fractional factors such as 0.5 survive; the other scaling
    	/// values are int?.
    	/// </summary>
    	[NtcpRequest(Parameters.SCALE_FACTOR)]
    	[NtcpResponse(Parameters.SCALE_FACTOR)]
    	public double? ScaleFactor             		{ get; set; }
    
    	[NtcpRequest(Parameters.FULL_IMAGE_WIDTH)]
    	[NtcpResponse(Parameters.FULL_IMAGE_WIDTH)]
    	public int? FullImageWidth             		{ get; set; }
    
    	[NtcpRequest(Parameters.FULL_IMAGE_HEIGHT)]
    	[NtcpResponse(Parameters.FULL_IMAGE_HEIGHT)]
    	public int? FullImageHeight            		{ get; set; }
    
    	[NtcpRequest(Parameters.SCALED_WIDTH)]
    	[NtcpResponse(Parameters.SCALED_WIDTH)]
    	public int? ScaledImageWidth           		{ get; set; }
    
    	[NtcpRequest(Parameters.SCALED_HEIGHT)]
    	[NtcpResponse(Parameters.SCALED_HEIGHT)]
    	public int? ScaledImageHeight          		{ get; set; }
    
    	[NtcpRequest(Parameters.SCALED_OFFSET_X)]
    	[NtcpResponse(Parameters.SCALED_OFFSET_X)]
    	public int? ScaledImageOffsetX         		{ get; set; }
    
    	[NtcpRequest(Parameters.SCALED_OFFSET_Y)]
    	[NtcpResponse(Parameters.SCALED_OFFSET_Y)]
    	public int? ScaledImageOffsetY         		{ get; set; }

    	[NtcpRequest(Parameters.SCALED_WINDOW_WIDTH)]
    	[NtcpResponse(Parameters.SCALED_WINDOW_WIDTH)]
    	public int? ScaledWindowWidth          		{ get; set; }
    
    	[NtcpRequest(Parameters.SCALED_WINDOW_HEIGHT)]
    	[NtcpResponse(Parameters.SCALED_WINDOW_HEIGHT)]
    	public int? ScaledWindowHeight         		{ get;set; }

	/// <summary>
	/// Nested so that its attributes can use the enclosing Parameters and HistogramTypes without
	/// qualification.
	/// </summary>
	public class Histogram 
	{
		[NtcpResponse(Parameters.HISTOGRAM_TYPE)]
		public HistogramTypes type                      { get; set; }

		[NtcpResponse(Parameters.HISTOGRAM_VALUES)]
		public int[]  values				{ get; set; }
        }	
    }

}
