/*
 * Request command codes 0, 3, 4 and 5; 1 and 2 are unassigned, and SCEP has no counterpart among
 * the progress types.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{	
    /// <summary>Command type for certificate request.</summary>

    public enum ConfCertificateRequestTypeEn : uint
    {
        CreatePKCS10CSR                 = 0x00000000,
        CreateSelfSignedCertificate     = 0x00000003,
        DecryptPrivateKey               = 0x00000004,  
        SCEP                            = 0x00000005
    } 
}
