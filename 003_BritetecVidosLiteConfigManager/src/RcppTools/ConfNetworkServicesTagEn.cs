/*
 * ListEntry uses the high bit 0x8000, apart from the field tags 0x1 to 0x4.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>Tags for network service configuration.</summary>

    public enum ConfNetworkServicesTagEn : ushort 
    {
		ListEntry						= 0x8000,
        NumericalID					    = 0x0001,
		Label							= 0x0002,
		Enable							= 0x0003,
        UdpTcpPort                      = 0x0004,
	}
}
