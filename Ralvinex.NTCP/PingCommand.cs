
namespace Ralvinex.NTCP {
    /// <summary>
    /// Ping command
    /// </summary>
    public class PingCommand<T> : AbstractNtcpCommand {
        /// <summary>
        /// Ping command parameters
        /// </summary>
        public enum Parameters {
            /// <summary>
            /// Request and response both carry the message under this one parameter id, so a device
            /// answering a ping returns the same field it was sent.
            /// </summary>
            MESSAGE = 0x10000,
        }
		/// <summary>
		/// Get command code
		/// </summary>
		/// <returns></returns>
		public override int GetCommandCode() { return (int)NtcpCommands.PING; }

        /// <summary>
        /// Command length
        /// </summary>
        [NtcpResponse(0x4)]
        public int? Length { get; internal set; }

        /// <summary>
        /// Message
        /// </summary>
        [NtcpRequest((int)Parameters.MESSAGE)]
        [NtcpResponse((int)Parameters.MESSAGE)]
        public T Message { get; set; }


    }

}
