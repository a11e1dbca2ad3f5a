using Britetec.VidosLite.ConfigManager.Utility;

/// <summary>
/// Numbers read from RCP+ data at an offset, most significant byte first (through ConvertArray),
/// and the data as hex text.
/// </summary>
public static class ByteArrayExtensions
{
    public static ushort ToUInt16(this byte[] data, int offset)
    {
        return ConvertArray.ToUInt16(data, offset);
    }

    public static uint ToUInt32(this byte[] data, int offset)
    {
        return ConvertArray.ToUInt32(data, offset);
    }

    public static int ToInt32(this byte[] data, int offset)
    {
        return ConvertArray.ToInt32(data, offset);
    }

    /// <summary>
    /// Two hex digits per byte, e.g. { 0x0A, 0xFF } gives "0AFF", or "0aff" with lowerCase.
    /// </summary>
    public static string ToBinAscii(this byte[] data, bool lowerCase = false)
    {
        string hex = ConvertArray.ToBinAscii(data);
        return lowerCase ? hex.ToLowerInvariant() : hex;
    }
}
