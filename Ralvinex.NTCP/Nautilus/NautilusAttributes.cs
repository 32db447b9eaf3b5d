/*
 * Shifts a Nautilus subcode into the NTCP parameter range: a subcode n becomes SUBCODE_START + n
 * for both request and response tags.
 */
namespace Ralvinex.NTCP.Nautilus
{
    public class NautilusResponseAttribute : NtcpResponseAttribute
    {
        public NautilusResponseAttribute(int subcode) : base((int)NtcpCommandParameters.SUBCODE_START + subcode)
        {
        }
    }

    public class NautilusRequestAttribute : NtcpRequestAttribute
    {
        public NautilusRequestAttribute(int subcode) : base((int)NtcpCommandParameters.SUBCODE_START + subcode)
        {
        }
    }
}
