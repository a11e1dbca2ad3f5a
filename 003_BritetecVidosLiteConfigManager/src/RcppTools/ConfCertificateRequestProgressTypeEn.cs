/*
 * Progress command types; 1 and 2 are unassigned and None is 255, and the other codes match the
 * same-named request types, 0, 3 and 4.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    /// <summary>Command types for certificate progress request.</summary>

    public enum ConfCertificateRequestProgressTypeEn : int
    {
        CreatePKCS10CSR                 = 0x00000000,        
        CreateSelfSignedCertificate     = 0x00000003,
        DecryptPrivatekey               = 0x00000004,
        None                            = 255
    } 
}
