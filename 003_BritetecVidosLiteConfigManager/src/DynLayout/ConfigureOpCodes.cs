namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Read commands whose cached values the page placeholders evaluate (tag, data type, read).
    /// </summary>
    public enum ConfigureOpCodes : uint
    {
        /// <summary>
        /// The command of the decoders' extended configuration mode is not known from these
        /// sources; 0 is no command, so no device holds its value.
        /// </summary>
        CONFEXTENDEDCONFIGURATIONMODE = 0,
        CONFVIDEOOUTSTANDARD = 0x0D0E0C30,
        CONFPRIVMSKVALUELIST = 0x0BD70C30,
        CONFVCAMSKVALUELIST = 0x0C6F0C30,
        CONFCPPAUXPOWER = 0x0C550830,
    }
}
