namespace Ralvinex.NTCP
{
    ///<summary>Available commands for licensing.</summary>
    ///
    ///<remarks>
    ///LicenceCommand can be used to manage license key and features of Nautilus Sofware.
    ///</remarks>
    public class LicenceCommand : AbstractNtcpCommand
    {
        public override int GetCommandCode()
        {
            return (int)NtcpCommands.LICENCE;
        }
        
        /// <summary>
        /// No explicit values are given, so FEATURES is 0 and CUSTOM_DATA is 4, and reordering the
        /// members changes the wire codes.
        /// </summary>
        public enum Operations {

	  		FEATURES, /* Retrieve a string with the current enabled feature (utf string) */
    		PRODUCT_KEY, /* Retrieve Machine name and product key for officially commercialized software */
    		ACTIVATION_CODE, /* Retrieve Machine name, product key and a time-limited features activation code for officially commercialized software trial mode */
    		ACTIVATE, /* Activate a new feature */
    		CUSTOM_DATA, /* Read if it is avaiable, custom data related to license   */
     		
    	};
        
        public enum Parameters
        {
            OPERATION 		= 0x00010000,
            CODE			= 0x00010001,
            MESSAGE 		= 0x00010002,
            READ			= 0x00010003,
            WRITE			= 0x00010004,
            KEY				= 0x00010005,
            MESSAGEEXT 		= 0x00010006
        }
        
        [NtcpRequest(Parameters.OPERATION)]
        public Operations Operation { get; set; }
        
        [NtcpRequest(Parameters.CODE), NtcpResponse(Parameters.CODE)]
        public string Code { get; set; }
        
        [NtcpRequest(Parameters.MESSAGE), NtcpResponse(Parameters.MESSAGE)]
        public string Message { get; set; }

        /// <summary>
        /// MessageExt carries the message as a stream, while Message carries it as a string.
        /// </summary>
        [NtcpRequest(Parameters.MESSAGEEXT), NtcpResponse(Parameters.MESSAGEEXT)]
        public System.IO.Stream MessageExt { get; set; }
        
        
        [NtcpRequest(Parameters.READ), NtcpResponse(Parameters.READ)]
        public int? Read { get; set; }
        
        [NtcpRequest(Parameters.WRITE), NtcpResponse(Parameters.WRITE)]
        public int? Write { get; set; }
        
        [NtcpRequest(Parameters.KEY), NtcpResponse(Parameters.KEY)]
        public string Key { get; set; }

    }
}
