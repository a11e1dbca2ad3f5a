using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

public static partial class StringExtensions
{
    /// <summary>
    /// The target key of a control id ("...cm:name:key" gives "key").
    /// </summary>
    public static string GetTarget(this string id)
    {
        return ControlManagerTools.GetTarget(id);
    }

    public static bool IsEqualTag(this string cmd, string other)
    {
        return RcppUtil.IsEqualTag(cmd, other);
    }

    public static bool IsEqualTag(this string cmd, OpCode opCode)
    {
        return RcppUtil.IsEqualTag(cmd, opCode);
    }

    public static string GetManufacturerName(this string name)
    {
        return DeviceTools.GetManufacturerName(name);
    }

    /// <summary>
    /// Hex text with or without "0x" or "#": "#f9cb6d" gives 0xF9CB6D.
    /// </summary>
    public static int ToIntFromHex(this string text)
    {
        return DynLayoutTools.ToIntFromHex(text);
    }
}
