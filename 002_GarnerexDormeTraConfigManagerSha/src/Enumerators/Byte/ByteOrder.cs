namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Byte
{
    /// <summary>
    /// Enumerator that represents a list of the byte ordering styles.
    /// </summary>
    public enum ByteOrder
    {
        /// <summary>
        /// Specifies the less significant byte ordering before the greater significant byte.
        /// </summary>
        LittleEndian,

        /// <summary>
        /// Specifies the greater significant byte ordering before the less significant byte.
        /// </summary>
        BigEndian,

        Unknown,
        MSB_First = BigEndian,
        MSByte_First = BigEndian,
        Msb2Lsb = BigEndian,
        HiLoByte = BigEndian,
        MfOrder4321 = BigEndian
    }
}
