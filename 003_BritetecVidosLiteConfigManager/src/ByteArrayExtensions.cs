using Britetec.VidosLite.ConfigManager.Utility;

/// <summary>
/// Numbers read from RCP+ data at an offset, most significant byte first, and bytes as hex text
/// (through ConvertArray).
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
    /// Two hex digits per byte (through ConvertArray): { 0x0A, 0xFF } gives "0AFF".
    /// </summary>
    public static string ToBinAscii(this byte[] data)
    {
        return ConvertArray.ToBinAscii(data);
    }
}
