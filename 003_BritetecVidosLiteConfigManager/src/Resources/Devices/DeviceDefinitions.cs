using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    // The numbers of these commands and device types did not come with the code. They are ids that
    // no command of the opcode tables and no device type of the type table carries, so a device
    // answers them as an unknown command and no device is taken for one of these types.

    /// <summary>Device types some views treat apart (SCEditor).</summary>
    public static class DeviceDef
    {
        public enum DevType : uint
        {
            /// <summary>A mobile client, which a system database does not take.</summary>
            DT_Mobile = 0x05FFFF01,
            /// <summary>An IP recorder, which a storage manager cannot record.</summary>
            DT_IPRECORDER = 0x0FFFFF01
        }
    }

    /// <summary>Messages a device sends while it records (WebRecordingStatus).</summary>
    public static class DeviceTags
    {
        public const OpCode RECSTATE_8 = (OpCode)0xFE010830;
        public const OpCode RECDATARATE_8 = (OpCode)0xFE020830;
    }

    /// <summary>Recording and storage values of a device (RecordingStatusLogic).</summary>
    public static class DeviceOpCodes
    {
        /// <summary>Tag of the list of media numbers with errors (P_OCTET, one byte a medium).</summary>
        public const ushort RCP_STORAGE_MANAGEMENT_HD_ERRORS = 0xFE03;
        /// <summary>Storage used of a partition (num: partition).</summary>
        public const OpCode RCP_RECORDING_MANAGEMENT_V_STORAGE_USED = (OpCode)0xFE040830;
    }
}
