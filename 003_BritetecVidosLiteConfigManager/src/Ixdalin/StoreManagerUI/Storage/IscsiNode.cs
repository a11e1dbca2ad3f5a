/*
 * Represents one iSCSI storage device as a row in the storage tree, with its child rows read back
 * as TargetNode entries. Each constructor obtains an IDevice and an IscsiNodeData, either by
 * reusing another node's or by passing an IscsiDbInfo to IscsiDevice.GetAddtoDeviceManager. Each
 * constructor then calls init, which sets the status icon, node type, name, database id and data
 * source. Management addresses are not stored on the node; they are looked up on each read from
 * the system configuration for the node's DatabaseID, keyed by its IP.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using static Britetec.VidosLite.ConfigManager.SystemConfig.SCTreeView;
using Britetec.VidosLite.ConfigManager.Utility;
using FirmwareUpdateStatus = Britetec.VidosLite.ConfigManager.Resources.FirmwareUpdateStatus;

namespace Ixdalin.StoreManagerUI.Storage
{
    public class IscsiNode : CustomDeviceNode, IIscsiNodeAutocompleteFilter
    {
        public string IP
        {
            get { return NodeData.IscsiDbInfo.ip; }
        }

        private IscsiNodeData m_nodeData;
        public IscsiNodeData NodeData
        {
            get { return m_nodeData; }
        }

        public IDevice IDevice
        {
            get { return m_device; }
        }

        /// <summary>
        /// Builds a new list on every read, so callers can change it without touching Nodes; the
        /// foreach casts each child to TargetNode and skips null entries.
        /// </summary>
        public List<TargetNode> TargetNodes
        {
            get
            {
                List<TargetNode> targetNodes = new List<TargetNode>();
                foreach (TargetNode node in Nodes)
                {
                    if (node != null) targetNodes.Add(node);
                }
                return targetNodes;
            }
        }

        /// <summary>
        /// Returns null when no system configuration exists for DatabaseID; otherwise it looks up
        /// the storage entry whose id equals this node's IP and casts it directly to SCiSCSI.
        /// </summary>
        private SCiSCSI ManagementIPHelper()
        {
            ISystemConfig iSystemConfig = SystemConfigCollection.Get(DatabaseID);
            if (iSystemConfig == null) return null;

            return (SCiSCSI)iSystemConfig.SCStorageCollection.GetById(this.IP);
        }

        /// <summary>
        /// Yields an empty string rather than null when the configuration or storage entry cannot
        /// be found; ManagementIP2 below behaves the same way.
        /// </summary>
        public string ManagementIP
        {
            get
            {
                SCiSCSI scIscsi = ManagementIPHelper();
                return scIscsi != null ? scIscsi.ManagementIP : "";
            }
        }

        public string ManagementIP2
        {
            get
            {
                SCiSCSI scIscsi = ManagementIPHelper();
                return scIscsi != null ? scIscsi.ManagementIP2 : "";
            }
        }

        /// <summary>
        /// The out call overwrites all three initial values, and the resulting status, flags and
        /// firmware state select an icon from the iSCSI icon set; Name is set to whatever Text
        /// holds at this point.
        /// </summary>
        private void init(string databaseId, IDevice device)
        {
            DeviceStatusFlag dsf = DeviceStatusFlag.None;
            CM_DeviceStatusIcon dsi = CM_DeviceStatusIcon.Online;
            FirmwareUpdateStatus fus = FirmwareUpdateStatus.None;

            IconList.GetDeviceInfo(device, out dsi, out dsf, out fus);
            ImageIndex = IconList.MapIndex(dsi, dsf, Britetec.VidosLite.ConfigManager.Resources.Devices.Device.IconIndexSet.iSCSI, fus);

            Type = 256u;

            Name = Text;
            DatabaseID = databaseId;
            m_device = device;
            SetDataSource(device as Device);
        }

        /// <summary>
        /// Reuses the source node's NodeData reference and Device rather than creating new ones, so
        /// both nodes see later changes to that data.
        /// </summary>
        public IscsiNode(IscsiNode node)
            : base(node.Name, node.NodeData.IscsiDbInfo.ip, node.Device.TypeInfo.Name)
        {
            m_nodeData = node.NodeData;
            init(node.DatabaseID, node.Device);
        }

        public IscsiNode(string ip, List<string> mgmtips, ISCSIDeviceType deviceType, string user, SecureString password, string databaseId, SCiSCSI scisci = null)
            : base(ip, ip, TypeCollection.get(deviceType).GuiName, scisci)
        {
            // The node data is taken from the registered device's Data, so the node and the device
            // share one IscsiNodeData instance.
            m_device =
                IscsiDevice.GetAddtoDeviceManager(new IscsiDbInfo(ip, deviceType, mgmtips, user, password));
            m_nodeData = (m_device as IscsiDevice).Data;
            init(databaseId, m_device);
        }

        /// <summary>
        /// Registers the device from the given data's IscsiDbInfo but keeps the passed object as
        /// the node data.
        /// </summary>
        public IscsiNode(IscsiNodeData noteData, string databaseId)
            : base(noteData.IscsiDbInfo.ip, noteData.IscsiDbInfo.ip, TypeCollection.get(noteData.IscsiDbInfo.deviceType).GuiName)
        {
            m_device =
                IscsiDevice.GetAddtoDeviceManager(noteData.IscsiDbInfo);
            m_nodeData = noteData;

            init(databaseId, m_device);
        }

        public void SetDeviceType(ISCSIDeviceType deviceType)
        {
            // Cell 2 shows the type name and is rewritten only when SetIscsiType reports that the
            // type was applied.
            if (NodeData.SetIscsiType(deviceType))
            {
                GetCellInfo(2).Text = TypeCollection.get(deviceType).GuiName;
            }
        }

        /// <summary>
        /// Returns true at the first child target that reports a busy LUN, and false when there are
        /// no children.
        /// </summary>
        public bool HasBusyLuns()
        {
            foreach (Ixdalin.StoreManagerUI.Storage.TargetNode node in this.Nodes)
            {
                if (node.HasBusyLuns()) return true;
            }
            return false;
        }

        protected override void OnPropertyChangedInvoke(IDeviceBase source, DBProperty[] properties)
        {
            // A URL or UrlID entry anywhere in the batch suppresses the whole notification,
            // including any other properties sent with it.
            foreach (DBProperty property in properties)
                if ((property == DBProperty.URL) || (property == DBProperty.UrlID))
                    return;
            base.OnPropertyChangedInvoke(source, properties);
        }
        /// <summary>
        /// Empty override, so calling Refresh on this node skips the base class refresh.
        /// </summary>
        public override void Refresh()
        {
        }
    }
}
