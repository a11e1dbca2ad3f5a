namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{

    /// <summary>
    /// List of key algorithms.
    /// </summary>
    public enum CertificateKeyType : uint
    {
        /// <summary>
        /// Members without explicit values follow in declaration order, so RSA4096bit is 3 and
        /// RSA3072bit is 4; inserting a member above them shifts their values.
        /// </summary>
        RSA1024bit = 0,         //  VJ | VIP
        RSA2048bit,             //  VJ | VIP
        EllipticCurveP256,      //  MIC 1xx (new TPM )
        RSA4096bit,             //  VIP X1 XF FW 6.40 or newer
        RSA3072bit,             //  VIP X1 XF FW 6.40 or newer
    }
}
