namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    /// <summary>
    /// CertificateFormatType are different certificate encodings.
    /// </summary>
    public enum CertificateFormatType : uint
    {
        /// <summary>
        /// Zero is Base64PEM, so an unset format reads as PEM.
        /// </summary>
        Base64PEM = 0x00,
        DER = 0x01,
        PKCS12 = 0x02,
    }
}
