/*
 * Non-error steps are 25, 50 and 100, and errors run from 129 to 137 with bit 0x80 set. None
 * (0xFF) has that bit too, so a bit test alone does not tell it from an error.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Certificates
{
    public enum CertificateProgressStatus
    {
        GeneratingRequest = 25,
        SendingRequest = 50,
        RequestCompletedSuccessfully = 100,
        GeneralError = 129,
        FileAlreadyExistsError = 130,
        NoFreeKeyEntryError = 131,
        NoStorageSpaceError = 132,
        ServerError = 133,
        DecryptError = 134,
        EntryNotfoundError = 135,
        NoCertificateFoundForKeyError = 136,
        ErrorParsingTheKeyStructureOrKeyTypeNotSupported = 137,

        None = 0xFF,
    }
}
