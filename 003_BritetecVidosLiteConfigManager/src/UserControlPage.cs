/*
 * Holds manufacturer name constants, icon identifiers and authentication user values;
 * VJAuthenticationUserEnum uses bits, so AllUsers 7 equals User | Service | Live.
 */
namespace Britetec.VidosLite.ConfigManager;

public struct Manufacturer
{
    public const string Ixdalin = "Ixdalin";
    public const string Sony = "Sony";
    public const string Panasonic = "Panasonic";
    public const string AXIS = "AXIS";
}

/// <summary>
/// Icons
/// </summary>
public enum IconEnum
{
    None = 0,
    Error = 1,
    Info = 2,
    Locked = 3,
    Unlocked = 4,
    Help = 5,
    Remove = 6,
    Ok = 7
}

public enum VJAuthenticationUserEnum
{
    None = 0,
    User = 1,
    Service = 2,
    Live = 4,
    AllUsers = 7 //used for read-only access.
}
