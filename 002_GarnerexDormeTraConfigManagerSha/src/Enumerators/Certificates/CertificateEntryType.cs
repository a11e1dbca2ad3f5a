namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    /// <summary>
    /// CertificateEntries are different certificate container types inside a certificate file.
    /// </summary>
    public enum CertificateEntryType : uint
    {
        /// <summary>
        /// Each type is a single bit, so types can be combined in a mask; AnyType sets all eight
        /// low bits.
        /// </summary>
        Certificate = 0x01,
        SigningRequest = 0x02,
        PrivateKey = 0x04,
        EncryptedKey = 0x08,
        AnyType = 0xFF,
    }
}
