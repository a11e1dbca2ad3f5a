/*
 * Holds static helpers for the storage resource view. One gives a translated load-balancing error
 * message, and one reads the VRM initiator name from the configured device, with "*" when it
 * cannot be read. Remove deletes the selected storage tree nodes from the system configuration in
 * a fixed order. CheckAndRepair fills missing iSCSI device data in the database: it detects the
 * E-Series device type over a management connection, and it sets a default user for DIP-family
 * devices that have none. None of the helpers keeps state between calls.
 */
using Britetec.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using DevComponents.AdvTree;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;

using Britetec.VidosLite.ConfigManager.Components.NetApp;

using Britetec.VidosLite.ConfigManager.Utility;

namespace Ixdalin.StoreManagerUI
{
    public class StorageResourceView
    {
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("StorageResourceView", text);
        }

        /// <summary>
        /// Translated anew on every read, so it follows the current language.
        /// </summary>
        public static string LoadBalancingErrorMessage
        {
            get
            {
                return tr("The values for the 'Hard limit' parameters must be greater than the respective values for 'Soft limit'.");
            }
        }

        /// <summary>
        /// Falls back to "*" when there is no config, no device or no value for the opcode;
        /// otherwise it returns the value's first string.
        /// </summary>
        public static string VRM_INITIATOR_NAME(Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig config)
        {
            if (config != null &&
                config.Device != null)
            {
                Britetec.VidosLite.ConfigManager.RcppTools.RcpPlusValue lVal = config.Device.GetDeviceValue((Britetec.RcpPlus.OpCode)165154864u);
                if (lVal != null)
                    return lVal.GetString(0);
            }
            return "*";
        }

        #region Functionality
        /// <summary>
        /// Returns without asking when there is nothing to remove or no view, and removes nothing
        /// unless the user answers Yes.
        /// </summary>
        public static void Remove(NodeCollection nodes, IResourceView resoureView)
        {
            if (nodes == null || nodes.Count == 0 || resoureView == null)
            {
                return;
            }

            DialogResult aResult = MessageBox.Show(tr("Do you really want to delete all selected items and included sub-items?"), tr("Warning"), MessageBoxButtons.YesNo);
            if (aResult != DialogResult.Yes)
                return;
            // Sorts the nodes into 3 types, so later all devices are removed first, all iqns second and the last removed is the ip.
            List<Ixdalin.StoreManagerUI.Storage.DiskNode> vecDiskNode = new List<Ixdalin.StoreManagerUI.Storage.DiskNode>();
            List<Ixdalin.StoreManagerUI.Storage.TargetNode> vectargetNode = new List<Ixdalin.StoreManagerUI.Storage.TargetNode>();
            List<Ixdalin.StoreManagerUI.Storage.IscsiNode> vecIscsiNode = new List<Ixdalin.StoreManagerUI.Storage.IscsiNode>();
            // Nodes of any other type are ignored.
            foreach (Node node in nodes)
            {
                if (node is Ixdalin.StoreManagerUI.Storage.DiskNode)
                {
                    vecDiskNode.Add(node as Ixdalin.StoreManagerUI.Storage.DiskNode);
                }
                else if (node is Ixdalin.StoreManagerUI.Storage.TargetNode)
                {
                    vectargetNode.Add(node as Ixdalin.StoreManagerUI.Storage.TargetNode);
                }
                else if (node is Ixdalin.StoreManagerUI.Storage.IscsiNode)
                {
                    vecIscsiNode.Add(node as Ixdalin.StoreManagerUI.Storage.IscsiNode);
                }
            }
            // In the first step all devices are removed. If all disks of a target are selected, the target is removed
            // instead (unless it is already selected).
            foreach (Ixdalin.StoreManagerUI.Storage.DiskNode diskNode in vecDiskNode)
            {
                Ixdalin.StoreManagerUI.Storage.TargetNode tgNode = diskNode.Parent as Ixdalin.StoreManagerUI.Storage.TargetNode;
                Ixdalin.StoreManagerUI.Storage.IscsiNode ipNode = tgNode.Parent as Ixdalin.StoreManagerUI.Storage.IscsiNode;
                if (tgNode != null && tgNode.NodeData != null)
                {
                    // When the whole target goes, its LUNs are not removed one by one; for
                    // example, a target with both of its disks D1 and D2 selected yields one
                    // target removal instead of two LUN removals.
                    if (tgNode.HasAllDisks(vecDiskNode))
                    {
                        if (!vectargetNode.Contains(tgNode))
                            vectargetNode.Add(tgNode);
                    }
                    else
                    {
                        // The path is built from the node values, e.g. IP "A", target "T", disk
                        // "D" gives /system/storage/iscsi[@id='A']/target[@id='T']/lun[@id='D'].
                        // When CurrentISystemConfig is null the removal is skipped and the loop
                        // goes on.
                        if (resoureView.CurrentISystemConfig != null)
                            resoureView.CurrentISystemConfig.RemoveValue("/system/storage/iscsi[@id='" + ipNode.IP + "']/target[@id='" + tgNode.NodeData.TargetId + "']/lun[@id='" + diskNode.GetDiskID() + "']");
                    }
                }
            }
            // In the second step the targets are removed.
            foreach (Ixdalin.StoreManagerUI.Storage.TargetNode tgNode in vectargetNode)
            {
                Ixdalin.StoreManagerUI.Storage.IscsiNode ipNode = tgNode.Parent as Ixdalin.StoreManagerUI.Storage.IscsiNode;
                // Targets whose parent is not an IscsiNode or that have no NodeData are skipped.
                if (ipNode != null && tgNode != null && tgNode.NodeData != null)
                {
                    if (resoureView.CurrentISystemConfig != null)
                        resoureView.CurrentISystemConfig.RemoveValue("/system/storage/iscsi[@id='" + ipNode.IP + "']/target[@id='" + tgNode.NodeData.TargetId + "']");
                }
            }
            // The remaining ip nodes are removed.
            for (int i = 0; i < vecIscsiNode.Count; i++)
            {
                // Removing the iscsi element takes with it any targets and LUNs still under that
                // IP.
                Ixdalin.StoreManagerUI.Storage.IscsiNode ipNode = vecIscsiNode[i];
                if (resoureView.CurrentISystemConfig != null)
                    resoureView.CurrentISystemConfig.RemoveValue("/system/storage/iscsi[@id='" + ipNode.IP + "']");
            }
        }
        #endregion

        #region ESeriesDeviceSY
        /// <summary>
        /// Connect to the device and write the ESeries type in the db.
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="mgmtips"></param>
        /// <param name="password"></param>
        /// <param name="DatabaseId"></param>
        /// <returns></returns>
        private static bool setESeriesType(string ip, List<string> mgmtips, SecureString password, string DatabaseId)
        {
            // Needs at least one management address, and only the first one is used to connect.
            if (mgmtips.Count < 1)
                return false;

            IscsiNodeData aData = new IscsiNodeData(ip, ISCSIDeviceType.NetApp_E2600, mgmtips, "", password);
            IESeriesDevice esd = new ESeriesDeviceSY();
            bool result = false;
            // Work on the insecure string only until lifetime of this method ends.
            SecureStringTools.Use(password, clearTextPass =>
            {
                if (esd.connect(mgmtips[0], clearTextPass))
                {
                    bool duplex;
                    int type;
                    bool multipathing;
                    // The queries stop at the first one that fails, and then nothing is written to
                    // the database.
                    if (!esd.getSubmodelId(out type) ||
                        !esd.isDualControllerStorageArray(out duplex) ||
                        !esd.supportsMultipathing(out multipathing))
                    {
                        result = false;
                        return;
                    }

                    // The submodel id, the dual-controller flag and the multipathing flag together
                    // select the stored device type.
                    ISCSIDeviceType et = TypeCollection.GetESeriesISCSIDeviceType(type, duplex, multipathing);
                    Storage.VrmDb.IscsiUtil.SaveDeviceType(ip, et, DatabaseId);
                    result = true;
                }
            });

            return result;
        }
        #endregion

        #region Iscsi Devices
        /// <summary>
        /// Checks all devices in displayed in a vector and tries to set missing information in the db if it could be all read from the device.
        /// </summary>
        /// <param name="iscsiList"></param>
        /// <param name="DatabaseId"></param>
        public static void CheckAndRepair(Dictionary<IscsiDbInfo, string> iscsiList, string DatabaseId)
        {
            // Each value is a device type name. Both E-Series names trigger type detection, and
            // its result is discarded, so a failed detection leaves the database unchanged. An
            // empty name is skipped.
            foreach (KeyValuePair<IscsiDbInfo, string> kvp in iscsiList)
            {
                IscsiDbInfo info = kvp.Key;
                switch (kvp.Value)
                {
                    case "DSA E-Series":
                    case "DSA E-Series Duplex":
                        setESeriesType(info.ip, info.mgmtips, info.securePassword, DatabaseId);
                        break;
                    case "":
                        break;
                    default:
                        // For DIP-family devices with an empty user, "Administrator" is stored as
                        // the user; other families are left untouched.
                        if (TypeCollection.get(info.deviceType).TypeFamily == TypeFamily.DIP)
                        {
                            if (info.user == "")
                            {
                                Storage.VrmDb.IscsiUtil.SaveUser(info.ip, "Administrator", DatabaseId);
                            }
                        }
                        break;
                }
            }
        }
        #endregion
    }
}
