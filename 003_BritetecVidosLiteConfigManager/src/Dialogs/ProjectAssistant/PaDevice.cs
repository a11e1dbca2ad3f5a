/*
 * Builds one device entry from a project XML element and keeps its row in a tree list view in step
 * with it. The constructor reads the attributes into properties, creates the row and fills the IP,
 * name and MAC cells. Later IP changes and status updates go through the IP setter and SetStatus,
 * so the row shows the current values.
 */
using System.Security;
using System.Xml;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs.ProjectAssistant
{
    /// <summary>
    /// A device of a Project Assistant project, read from the attributes ip, name, mac,
    /// password, dhcp, sealDateTime and sealRandom of its "Device" element, with its tree row.
    /// </summary>
    public class PaDevice
    {
        private string m_ip;

        public string MAC { get; }
        public SecureString Password { get; }
        public bool OverDHCP { get; }
        public uint SealDateTime { get; }
        public uint SealRandom { get; }
        public DeviceStatusFlag StatusFlag { get; set; }
        public DBTreeListViewNode TreeNode { get; }

        public PaDevice(XmlElement device)
        {
            m_ip = device.GetAttribute("ip");
            MAC = device.GetAttribute("mac");
            Password = SecureStringTools.SecureString(device.GetAttribute("password"), true);
            // GetAttribute returns an empty string for a missing attribute, so a missing or
            // unreadable dhcp leaves OverDHCP false; the seal values fall back to 0 the same way.
            bool.TryParse(device.GetAttribute("dhcp"), out bool dhcp);
            OverDHCP = dhcp;
            uint.TryParse(device.GetAttribute("sealDateTime"), out uint sealDateTime);
            SealDateTime = sealDateTime;
            uint.TryParse(device.GetAttribute("sealRandom"), out uint sealRandom);
            SealRandom = sealRandom;

            TreeNode = new DBTreeListViewNode(m_ip, m_ip);
            CellInfo(ViewColumn.IP).Text = m_ip;
            CellInfo(ViewColumn.Name).Text = device.GetAttribute("name");
            CellInfo(ViewColumn.MAC).Text = MAC;
            // New devices start with no flag and the offline icon; the null text leaves the status
            // cell untouched.
            SetStatus(DeviceStatusFlag.None, CM_DeviceStatusIcon.Offline, null);
        }

        public string IP
        {
            get => m_ip;
            set
            {
                m_ip = value;
                // Only the IP cell follows the new address; the node keeps the values it was
                // created with.
                CellInfo(ViewColumn.IP).Text = value;
            }
        }

        internal DBTreeListViewNode.CellInfo CellInfo(ViewColumn column)
        {
            // Maps the column enum to the node's cell by its integer value.
            return TreeNode.GetCellInfo((int)column);
        }

        /// <summary>
        /// Sets the flag and the row icon; a text, if given, goes to the status column.
        /// </summary>
        public void SetStatus(DeviceStatusFlag flag, CM_DeviceStatusIcon icon, string text)
        {
            StatusFlag = flag;
            // The icon index depends on both the icon and the flag, always in the camera icon set.
            TreeNode.ImageIndex = IconList.MapIndex(icon, flag, Device.IconIndexSet.Camera, FirmwareUpdateStatus.None);
            if (text != null)
                CellInfo(ViewColumn.Status).Text = text;
        }

        public void ClearStatus()
        {
            // Passing an empty string rather than null also blanks the status text.
            SetStatus(DeviceStatusFlag.None, CM_DeviceStatusIcon.Offline, string.Empty);
        }
    }
}
