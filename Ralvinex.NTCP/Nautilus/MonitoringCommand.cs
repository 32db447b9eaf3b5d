/*
 * Describes the monitoring command, code 196608 + 18 = 196626, which enables, disables or clears
 * the item given by Name. Interval is sent only in the request, while Name is tagged for the
 * response as well.
 */
namespace Ralvinex.NTCP.Nautilus
{
    public class MonitoringCommand : AbstractNtcpCommand
    {
        public enum Operations
        {
            ENABLE = 0,
            DISABLE = 1,
            CLEAR = 2
        }

        public enum Parameters
        {
            OPERATION = 0x00010000,
            NAME = 0x00010001,
            INTERVAL = 0x00010002
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 18;
        }

        //Request
        [NtcpRequest((int)Parameters.OPERATION)]
        public Operations Operation { get; set; }

        [NtcpRequest((int)Parameters.NAME)]
        [NtcpResponse((int)Parameters.NAME)]
        public string Name { get; set; }

        [NtcpRequest((int)Parameters.INTERVAL)]
        public int Interval { get; set; }
    }
}
