/*
 * Two int enums for iSCSI multipath state: connection-state bits from 0x40 down to 0x01, and tag
 * codes 1 to 6, with GroupTag 0x8000 outside that range.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public enum ConfIscsiMultipathStateConnectionStateEn : int
    {
        /// <summary>
        /// There is no [Flags] attribute even though each value is one bit, so a combination such
        /// as Offline | MainIP = 0x3 has no name.
        /// </summary>
        CheckFailed                     = 0x00000040,
        Closing                         = 0x00000020,
        NonOptimized                    = 0x00000010,
        AlternatePathUnoptimized        = 0x00000008,
        AlternatePathOptimized          = 0x00000004,
        MainIP                          = 0x00000002,
        Offline                         = 0x00000001,
    }

    public enum ConfIscsiMultipathStateTagsEn : int
    {
		GroupTag                        = 0x00008000,
		MainPathIP                      = 0x00000001,
		ConnectedIP                     = 0x00000002,
		ConnectionState                 = 0x00000003,
		NoActiveConnection              = 0x00000004,
		TargetIndex                     = 0x00000005,
        MultipathSupport                = 0x00000006,
	};
}
