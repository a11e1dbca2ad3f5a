/*
 * Property identifiers with sparse numbering (1, 2, 5, 0x4E, 0x4F, 0x63); no member is zero.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Cng
{
    public enum CertificateProperty
    {
        KeyProvHandle = 0x00000001,
        KeyProvInfo = 0x00000002,
        KeyContext = 0x00000005,
        NCryptKeyHandle = 0x0000004e,

        NCryptKeyHandleTransfer = 0x00000063,
        HCryptProvOrNCryptKeyHandle = 0x0000004f
    }
}
