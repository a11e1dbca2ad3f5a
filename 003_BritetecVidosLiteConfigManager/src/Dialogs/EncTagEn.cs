namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Tag codes (upper 16 bits of the opcode) of encoder replies the device info dialog reads.
    /// </summary>
    public enum EncTagEn : ushort
    {
        /// <summary> Tag of OpcModEn.ENCODER_GET_NETWORK_CONNECTIONS. </summary>
        ENC_TAG_GET_CONNECTIONS = 0xF10C
    }
}
