/*
 * Holds fixed names and codes: ServiceGroups provides eight group labels as string constants, and
 * OpCodes provides four RcpPlus OpCode values.
 */
#nullable disable
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating;

using RcpPlus;

public sealed class ServiceGroups
{
    public const string Discovery = "Discovery";
    public const string Miscellaneous = "Miscellaneous";
    public const string Environment = "Environment";
    public const string Streaming = "Streaming";
    public const string Authentication = "Authentication";
    public const string Services = "Services";
    public const string Cryptography = "Cryptography";
    public const string Connection = "Connection";
}

public sealed class OpCodes
{
    /// <summary>
    /// These values are declared const from cast integers, which C# allows only because OpCode is
    /// an enum.
    /// </summary>
    public const OpCode TelnetOpCode = (OpCode)0xa180230;
    public const OpCode Auth802_1x = (OpCode)0x9eb0130;
    public const OpCode TLSVersion = (OpCode)0xc560230;
    public const OpCode StorageList = (OpCode)0xa370c30;
}
