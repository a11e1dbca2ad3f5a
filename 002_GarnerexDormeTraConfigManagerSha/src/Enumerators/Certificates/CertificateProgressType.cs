/*
 * CreatePKCS10CSR is 0 implicitly; the values match CertificateRequestType, plus None at 0xFF.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateProgressType
    {
        CreatePKCS10CSR,
        CreateSelfSignedCertificate = 0x03,
        DecryptPrivatekey = 0x04,
        None = 0xFF
    }
}
