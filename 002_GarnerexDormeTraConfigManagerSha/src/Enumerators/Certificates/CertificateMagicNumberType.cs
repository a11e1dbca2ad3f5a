namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    /// <summary>
    /// Mapping of bit patters used to detect correct certificate format
    /// </summary>
    //From SDC API v2 Microsoft proposed enumerator for data blobs. https://msdn.microsoft.com/en-us/library/windows/desktop/aa446534(v=vs.85).aspx 
    public enum CertificateMagicNumberType
    {
        /// <summary>
        /// DSA values differ only in the last letter, P for public and V for private, with V2
        /// variants replacing the prefix.
        /// </summary>
        DsaPublic = 0x42505344,               // DSS public key
        DsaPrivate = 0x56505344,              // DSS private key
        DsaPublicV2 = 0x32425044,             // DSS public key (V2)
        DsaPrivateV2 = 0x32565044,            // DSS private key (V2)
        /// <summary>
        /// Curve variants differ only in the top byte: 0x31 through 0x36 pair public and private
        /// for P256, P384 and P521.
        /// </summary>
        EcdhPublicP256 = 0x314B4345,          // ECDH public key with the P256 curve
        EcdhPrivateP256 = 0x324B4345,         // ECDH private key with the P256 curve
        EcdhPublicP384 = 0x334B4345,          // ECDH public key with the P384 curve
        EcdhPrivateP384 = 0x344B4345,         // ECDH private key with the P384 curve
        EcdhPublicP521 = 0x354B4345,          // ECDH public key with the P521 curve
        EcdhPrivateP521 = 0x364B4345,         // ECDH private key with the P521 curve
        EcdhPublicGeneric = 0x504B4345,       // ECDH public key with a generic curve.
        EcdhPrivateGeneric = 0x564B4345,      // ECDH private key with a generic curve.
        EcdsaPublicP256 = 0x31534345,         // ECDSA public key with the P256 curve
        EcdsaPrivateP256 = 0x32534345,        // ECDSA private key with the P256 curve
        EcdsaPublicP384 = 0x33534345,         // ECDSA public key with the P384 curve
        EcdsaPrivateP384 = 0x34534345,        // ECDSA private key with the P384 curve
        EcdsaPublicP521 = 0x35534345,         // ECDSA public key with the P521 curve
        EcdsaPrivateP521 = 0x36534345,        // ECDSA private key with the P521 curve
        EcdsaPublicGeneric = 0x50444345,      // ECDSA public key with a generic curve.
        EcdsaPrivateGeneric = 0x56444345,     // ECDSA private key with a generic curve.
        RsaPublic = 0x31415352,               // 'RSA1' Encoded Win32 CryptoAPI Version 1 style public key BLOB with RSA public key algorithm indicator
        RsaPrivate = 0x32415352,              // 'RSA2' Encoded Win32 CryptoAPI Version 1 style private key BLOB with RSA public key algorithm indicator
        RsaFullPrivate = 0x33415352,          // 'RSA3' Encoded Win32 CryptoAPI Version 1 style full private key BLOB with RSA public key algorithm indicator
        KeyDataBlob = 0x4D42444B,                 // 'KDBM'
    }
}
