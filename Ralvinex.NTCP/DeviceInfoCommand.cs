
namespace Ralvinex.NTCP {
    /// <summary>
    /// Device info command
    /// </summary>
    public class DeviceInfoCommand : AbstractNtcpCommand {

		/// <summary>
		/// Get command code
		/// </summary>
		/// <returns></returns>
		public override int GetCommandCode() { return (int)NtcpCommands.DEVICE_INFO; }

		/// <summary>
		/// Board code
		/// </summary>
		[NtcpResponse(0x5)]
        public int BoardCode { get; set; }

        /// <summary>
        /// Board revision
        /// </summary>
        [NtcpResponse(0x6)]
        public int BoardRevision { get; set; }

        /// <summary>
        /// SubBoard code
        /// </summary>
        [NtcpResponse(0x7)]
        public int SubBoardCode { get; set; }

        /// <summary>
        /// SubBoard revision
        /// </summary>
        [NtcpResponse(0x8)]
        public int SubBoardRevision { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        [NtcpResponse(0x9)]
        public int DeviceType { get; set; }

        /// <summary>
        /// Board serial
        /// </summary>
        [NtcpResponse(0xA)]
        public int BoardSerial { get; set; }

        /// <summary>
        /// FPGA version
        /// </summary>
        [NtcpResponse(0xB)]
        public int FpgaVersion { get; set; }
        /// <summary>
        /// FPGA version 2
        /// </summary>
        [NtcpResponse(0xC)]
        public int FpgaVersion2 { get; set; }

        /// <summary>
        /// System version
        /// </summary>
        [NtcpResponse(0xD)]
        public string SystemVersion { get; set; }

        /// <summary>
        /// Number of outputs
        /// </summary>
        [NtcpResponse(0x2F0A)]
        public int NumOutputs { get; set; }

        /// <summary>
        /// Number of inputs
        /// </summary>
        [NtcpResponse(0x2F09)]
        public int NumInputs { get; set; }
    }
}
