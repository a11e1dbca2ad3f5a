/*
 * ListEntryTypeEn is a bit-flag set, so one entry can combine kinds, e.g. Certificate|PrivateKey
 * is 5; ListTagEn is short-backed with None at 255.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.ConfCertificate
{
    [Flags]
    public enum ListEntryTypeEn
    {
        Certificate = 1 << 0,
        SigningRequest = 1 << 1,
        PrivateKey = 1 << 2,
        EncryptedPrivateKey = 1 << 3,
        CertificateGenerationInProgress = 1 << 4,
        SigningRequestGenerationInProgress = 1 << 5,
        KeyDecryptionInProgress = 1 << 6
    }

    public enum ListTagEn : short
    {
        ListEntry = 0,
        EntryLabel = 1,
        Type = 2,
        SubjectCommonName = 3,
        Protection = 4,
        IssuerCommonName = 5,
        NotAfter = 6,
        None = 255
    }
}
