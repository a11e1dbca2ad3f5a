/*
 * Discovery detail bits from 0x2 to 0x20; each is a single bit, but without [Flags] ToString
 * prints a combination such as 0x6 as the number 6.
 */
namespace Britetec.VidosLite.ConfigManager.Logging
{
	public enum LoggingCategoryDiscoveryDetails
	{
        DeviceDetails                   = 0x00000002,
        IncrementZombieTTL              = 0x00000004,
        RemoveZombieDevice              = 0x00000008,
        DeviceExists                    = 0x00000010,
        NewDevice                       = 0x00000020
	}
}
