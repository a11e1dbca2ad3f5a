/*
 * Certificate upload command tags 0x0 to 0x3, with None at 255.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{    
    /// <summary>Certificate upload command tags.</summary>
	
    public enum ConfCertificateTagEn : ushort 
    {
        CertificateSigningRequestKeyLabel = 0x0000,
        Format = 0x0001,
        CertificateData = 0x0002,
        EntryType = 0x0003,
        None = 255,
    } 
}
