/*
 * Key parameter identifiers on a uint base, numbered one by one from 1 to 42 with no gaps. An
 * integer outside that range still casts without error but has no name, so Enum.IsDefined is the
 * check for it.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    /// <summary>
    /// The type of certificate key.
    /// </summary>
    public enum CertificateKeyParameterType : uint
    {
        /// <summary>
        /// Numbering starts at 1, so no member is zero and default(CertificateKeyParameterType)
        /// prints as 0.
        /// </summary>
        Iv = 1,
        Salt = 2,
        Padding = 3,
        Mode = 4,
        ModeBits = 5,
        Permissions = 6,
        Algid = 7,
        BlockLen = 8,
        KeyLen = 9,
        SaltEx = 10,
        P = 11,
        G = 12,
        Q = 13,
        X = 14,
        Y = 15,
        Ra = 16,
        Rb = 17,
        Info = 18,
        EffectiveKeyLen = 19,
        SchannelAlg = 20,
        ClientRandom = 21,
        ServerRandom = 22,
        Rp = 23,
        PrecompMd5 = 24,
        PrecompSha = 25,
        Certificate = 26,
        ClearKey = 27,
        PubExLen = 28,
        PubExVal = 29,
        KeyVal = 30,
        AdminPin = 31,
        KeyExchangePin = 32,
        SignaturePin = 33,
        Prehash = 34,
        Rounds = 35,
        OaepParams = 36,
        CmsKeyInfo = 37,
        CmsDhKeyInfo = 38,
        PubParams = 39,
        VerifyParams = 40,
        HighestVersion = 41,
        GetUseCount = 42,
    }
}
