/*
 * Request kinds 0, 3 and 4 on a uint base; 1 and 2 have no member.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateRequestType : uint
    {
        CreatePKCS10CSR = 0x00,
        CreateSelfSignedCertificate = 0x03,
        DecryptPrivateKey = 0x04,
    }
}
