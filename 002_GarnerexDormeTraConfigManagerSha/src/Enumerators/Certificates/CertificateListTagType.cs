/*
 * Tag codes on a short base, numbered 0 through 6; None is 0xFF (255), outside that run.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateListTagType : short
    {
        ListEntry = 0x00,
        EntryLabel = 0x01,
        Type = 0x02,
        SubjectCommonName = 0x03,
        Protection = 0x04,
        IssuerCommonName = 0x05,
        NotAfter = 0x06,

        None = 0xFF
    }
}
