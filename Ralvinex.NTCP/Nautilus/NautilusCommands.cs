namespace Ralvinex.NTCP.Nautilus
{
    /// <summary>
    /// Contiene l'elenco dei comandi disponibili.
    /// <seealso cref="NTCP_ProtocolCommands"/>
    /// </summary>
    public enum NautilusCommands : int
    {
        /// <summary>
        /// Codes run contiguously from 0x30000, one per command, and the number itself is what both
        /// ends must agree on, so existing values must not be renumbered.
        /// </summary>
        GET_CAPABILITIES = 0x30000,
        PROGRAM = 0x30001,
        EVALUATE = 0x30002,
        SEND_PROGRAM = 0x30003,
        STATUS = 0x30004,
        SEND_IMAGE = 0x30005,
        LOG = 0x30006,
        DEBUG = 0x30007,
        LIVE = 0x30008,
        IMAGES_BUFFER = 0x30009,
        PROPERTY = 0x3000A,
        CONFIG = 0x3000B,
        STEP_INFO = 0x3000C,
        STATISTICS = 0x3000D,
        TRACE = 0x3000E,
        EXECSTEP = 0x3000F,
        TYPE = 0x30010,
        READ_IMAGE = 0x30011,
        MONITORING = 0x30012, //monitoraggio dello stato dello scanner
        RECIPE = 0x30013, //rilascio/ricezione della ricetta di lavoro
        PLUGIN = 0x30014,
        /// <summary>
        /// Last assigned code; the next free value is 0x30016.
        /// </summary>
        FAKE = 0x30015,
    }
}
