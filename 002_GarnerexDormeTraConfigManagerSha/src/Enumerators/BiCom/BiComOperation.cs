/*
 * Holds operation codes from three sets in one enum: request operations, reply operation bytes and
 * console-command operations. The sets reuse numbers: Get, otLoad and Read are all 0x01, and
 * SpecOp80 and otWrite are both 0x80. A raw byte cast to this type therefore can't show which set
 * it came from, and a switch can't list two members that share a value. otOff is the only zero
 * member, so a default value reads as otOff.
 */
namespace Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom
{
    public enum BiComOperation
    {
        Get = 0x01,
        Set = 0x02,
        SetGet = 0x03,   // Used to set Object with auto protect function, and return the amount that was modified
        Inc = 0x04,
        IncGet = 0x05,
        Dec = 0x06,
        DecGet = 0x07,
        SetDefault = 0x08,
        SetGetDefault = 0x09,
        Nop = 0x0A,
        GetMax = 0x0B,
        GetMin = 0x0C,
        GetAllowedValues = 0x0D,
        GetAllowedOperations = 0x0E,

        /// <summary>
        /// Error and otError share 0x6F. Event and EventLast are 0x70 and 0x7F, and no member lies
        /// between them.
        /// </summary>
        Error = 0x6F,
        Event = 0x70,
        EventLast = 0x7F,

        SpecOp80 = 0x80,
        SpecOp81 = 0x81,
        SpecOp82 = 0x82,
        SpecOp83 = 0x83,
        SpecOp84 = 0x84,

        // Operation bytes of a BiCom reply
        otOff = 0x00,
        otLoad = 0x01,
        otReset = 0x02,
        otWriteMemory = 0x03,
        otTest = 0x04,
        otMove = 0x05,
        otLoadFlash = 0x07,
        otSearch = 0x08,
        otStore16 = 0x09,
        otLoad16 = 0x0A,
        otStream = 0x0B,
        otGetIsaMore = 0x0D,
        otGetIsaNum = 0x0E,
        otError = Error,
        otWrite = 0x80,
        otStore = 0x83,
        otCall = 0x85,
        otOption = 0x86,
        otDiags = 0x8C,
        otLoadRaw = 0x8D,
        otGetIsa = 0x8E,

        // Operations of the system console commands
        Read = Get,
        Write = Set,
        ReadNumber = 0x11,
        WriteNumber = 0x12,
        ReadArray = 0x13,
        WriteArray = 0x14,
        ReadCommandList = 0x15,
        GetList = 0x16,
        GetObject = 0x17,
        GetDescription = 0x18,
        GetProperty = 0x19,
        GetVersion = 0x1A,
        Connect = 0x1B,
        ReadExtended1 = 0x1C,
        ReadExtended2 = 0x1D,
        ReadExtended3 = 0x1E,
        ReadExtended4 = 0x1F,
        ReadExtended5 = 0x20,
    }
}
