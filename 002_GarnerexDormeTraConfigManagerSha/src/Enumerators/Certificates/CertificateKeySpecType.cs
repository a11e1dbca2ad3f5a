namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateKeySpecType
    {
        // Key Spec with CNG Key Storage Provider (KSP) interface.
        NCryptKey = -1,
    }
}
