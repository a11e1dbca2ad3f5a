using System;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// Element types of the system database, named as the XML nodes (see SCUtils.NodeNamesByTypes).
    /// </summary>
    public enum SCNodeType
    {
        none,
        baseNode,
        system,
        devices,
        device,
        camera,
        lease,
        controller,
        preset,
        parameter,
        VideoClient,
        sites,
        site,
        pools,
        pool,
        storage,
        iscsi,
        target,
        lun,
        tags,
        deviceGroups,
        deviceGroup
    }

    /// <summary>
    /// Node types of the system tree; a node's Type is a mask of these bits.
    /// </summary>
    [Flags]
    public enum SCTreeNodeType : uint
    {
        // Values as the code uses them as numbers: SCTreeNode gives a device row 4 and ORs 32768 for the
        // storage-manager family, the context menu counts 2 (groups) and 4 (devices), IscsiNode/TargetNode/
        // DiskNode set 256/512/1024, the menu offers "Add iSCSI" on 0x1800 (the storage systems root), and
        // GetDeviceGroupPath stops at the devices root (81920), which the editor finds as LocalRelatedMasterDevice.
        Device = 0x4,
        Group = 0x2,
        Camera = 0x1,
        VideoInput = 0x8,
        iSCSI = 0x100,
        Target = 0x200,
        Lun = 0x400,
        Pool = 0x80,
        StorageManager = 0x8000,
        VirtualDevicesRootNode = 0x4000,
        VirtualStorageSystemsRootNode = 0x800,
        SSManaged = 0x10,
        SSUnmanaged = 0x1000,
        LocalGroup = 0x2000,
        LocalRelatedMasterDevice = 0x4000,
        RedundantLeadDevice = 0x8000,
        LicenseGroup = 0x10000,
        NasNode = 0x20000,
        DatabaseNode = 0x40000,
        TreeNodeSchnapschuss = 0x80000,
        TreeNodeDeviceBaum = 0x100000,
        All = 0x7FFFFFFF,
        AllNodesMask = 0xFFFFFFFF
    }

    public enum SCDBType
    {
        File,
        Server,
        CBS
    }

    [Flags]
    public enum SCDBPermissions
    {
        NoAccess = 0,
        Read = 1,
        Write = 2,
        ReadWrite = Read | Write
    }

    public enum SCDBConnectionStatus
    {
        Disconnected,
        ConnectPending,
        Connected
    }

    public enum SerialPortType
    {
        RS232,
        RS485,
        Bilinx
    }

    public enum SerialPortParity
    {
        None,
        Odd,
        Even
    }

    public static class SCNodeTypeExtensions
    {
        public static bool GetIDName(this SCNodeType nodeType, out string idName)
        {
            return SCElements.SCUtils.GetIDName(nodeType, out idName);
        }
    }

    /// <summary>
    /// Serial interface settings of a controller (SCController).
    /// </summary>
    public class SerialPort
    {
        public SerialPortType Type { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public SerialPortParity Patity { get; set; }
        public int StopBits { get; set; }
    }

    public class SCDBChangedEventArgs : EventArgs
    {
        public enum ActionEn
        {
            Changed,
            ChangedByExternal,
            ChangeReply,
            ChangeReplyO,
            DataChanged,
            MODIFIED
        }

        public ActionEn Action;
        public string Xpath;
        public bool Success;
        public object OTag;

        public SCDBChangedEventArgs(ActionEn action, string xpath, bool success = true, object oTag = null)
        {
            Action = action;
            Xpath = xpath;
            Success = success;
            OTag = oTag;
        }
    }
}
