using System;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

/// <summary>
/// Helpers of the program called on strings; each hands on to the static helper of the same job.
/// </summary>
public static partial class StringExtensions
{
    /// <summary>
    /// "My%20Camera" gives "My Camera".
    /// </summary>
    public static string DecodetUrlText(this string text)
    {
        return Uri.UnescapeDataString(text);
    }

    public static uint GetIpAddressInt(this string ip)
    {
        return NetUtil.GetIpAddressInt(ip);
    }

    public static bool IsValidURL(this string url)
    {
        return NetUtil.IsValidURL(url);
    }

    public static string GetStringPrefix(this string text, int maxLen)
    {
        return StringTools.GetStringPrefix(text, maxLen);
    }

    public static string[] SplitAndTrim(this string text, char[] separator)
    {
        return StringTools.SplitAndTrim(text, separator);
    }

    public static int[] SplitAndTrimInt(this string text, char[] separator)
    {
        return StringTools.SplitAndTrimInt(text, separator);
    }

    public static bool IsAsciiHex(this string text)
    {
        return Ut.IsHexString(text);
    }

    public static void Overwrite(this string text)
    {
        SecureStringTools.Overwrite(text);
    }

    /// <summary>
    /// True for a string that Overwrite has cleared: not empty and only zero characters.
    /// </summary>
    public static bool IsOverwriten(this string text)
    {
        return !string.IsNullOrEmpty(text) && text.Trim('\0').Length == 0;
    }

    /// <summary>
    /// 0 for text that is no byte value.
    /// </summary>
    public static byte ToByte(this string text)
    {
        byte value;
        return byte.TryParse(text, out value) ? value : (byte)0;
    }

    public static int ToInt32(this string text)
    {
        return GuardedConvert.ToInt32(text);
    }

    public static ushort ToUInt16(this string text)
    {
        return GuardedConvert.ToUInt16(text);
    }

    public static ulong ToUInt64(this string text)
    {
        return GuardedConvert.ToUInt64(text);
    }
}
