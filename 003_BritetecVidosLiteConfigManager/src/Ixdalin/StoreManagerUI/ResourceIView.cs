
/*
 * RequestTypes values are separate bits that can be OR'ed; the other enums name pages, value kinds
 * and the StatusType passed to StatusMessageHandler.
 */
namespace Ixdalin.StoreManagerUI;

public enum RequestTypes
{
    BaseInformation = 0x01,
    SetupStep1 = 0x02,
    SetupStep2 = 0x04
}

public enum PageType
{
    EncoderConfig,
    IscsiConfig,
    TargetInfo,
    PoolInfo
}

public enum StatusType
{
    Finished = 1,
    Success = 2,
    Error = 3
}

public enum ValueType
{
    ISCSI_Capacity = 1,
    ISCSI_Setup = 2
}

public delegate void StatusMessageHandler(object sender, StatusType status);
