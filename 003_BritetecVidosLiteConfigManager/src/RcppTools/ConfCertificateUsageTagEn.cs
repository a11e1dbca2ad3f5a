/*
 * Usage command tags 0 and 1, with None at 255.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>Command tags certificate usage.</summary>

    public enum ConfCertificateUsageTagEn : ushort
    {
        CertUsageID = 0x0000,        
        CertificateKeyLabel = 0x0001,
        None = 255
    }
}
