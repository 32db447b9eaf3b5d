/*
 * Describes the image sending command, code 196608 + 17 = 196625, whose request carries only a
 * Name and an ImageInfo. Since it has no Operation, NAME takes the first code, 0x00010000.
 */
namespace Ralvinex.NTCP.Nautilus
{
    public class SendImageCommand : AbstractNtcpCommand
    {
        public enum Parameters
        {
            NAME = 0x00010000,
            IMAGE = 0x00010001,
        }

        public override int GetCommandCode()
        {
            return (int)NtcpCommands.CODE_START + 17;
        }

        //Request
        [NtcpRequest((int)Parameters.NAME)]
        public string Name { get; set; }

        [NtcpRequest((int)Parameters.IMAGE)]
        public ImageInfo Image { get; set; }
    }
}
