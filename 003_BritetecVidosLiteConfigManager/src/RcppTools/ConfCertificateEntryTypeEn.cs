/*
 * Entry types are single bits from 0x1 to 0x8, and AnyType 0xFF masks them all, for example 0xFF &
 * 0x4 = 0x4.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{	
    /// <summary>Certificate upload command.</summary>
	
	public enum ConfCertificateEntryTypeEn : uint
	{
		Certificate			    = 0x00000001,
        SigningRequest          = 0x00000002,
		PrivateKey				= 0x00000004,
        EncryptedKey            = 0x00000008,
        AnyType		            = 0x000000FF
	}
}
