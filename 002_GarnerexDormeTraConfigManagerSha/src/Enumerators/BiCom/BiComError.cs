/*
 * Error codes with one-byte values. IllegalObjectID, IllegalMemberID and OsdActive are aliases
 * that share their targets' values, so turning a value back into a name may give either spelling.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    public enum BiComError
    {
        IllegalObjectId = 0x01,
        IllegalMemberId = 0x02,
        IllegalOperation = 0x03,
        OutOfRange = 0x10,
        IllegalDataSize = 0x11,
        NotAllowed = 0x20,
        OSDActive = 0x21,
        HardwareErrorGeneral = 0x22,
        HardwareTimeoutError = 0x23,
        RcpPlusWriteError = 0xF0,
        RepositoryReadFailed = 0xF1,
        RepositoryWriteFailed = 0xF2,
        IllegalObjectID = IllegalObjectId,
        IllegalMemberID = IllegalMemberId,
        OsdActive = OSDActive,
    }
}
