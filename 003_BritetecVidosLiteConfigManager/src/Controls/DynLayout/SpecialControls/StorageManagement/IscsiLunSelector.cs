/*
 * A modal dialog lets the user pick an iSCSI LUN, or VRM-managed storage, behind a url and
 * password, starting from the LUN number held by the parent control. The constructor creates
 * IscsiLunSelectorLogic with this form as its control and two callbacks: one for plain iSCSI
 * discovery and one for VRM-based storage. Each callback rebuilds the tree. Selectable nodes are
 * tagged with an IscsiLun or a StorageDescriptor, and container or blocked nodes are painted gray,
 * which BeforeSelect treats as unselectable. OK copies the selected tag's LUN number into
 * SelectedIndex and Cancel sets -1. Closing sets Logic.Freeze so results that arrive late leave
 * the tree alone.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement
{
    public partial class IscsiLunSelector : Design.IxdalinStyle2018.IxdalinForm
    {
        /// <summary>
        /// Discovery driver; its Freeze flag is the state shared between OnClosed and every
        /// discovery callback here, each of which returns early once it is set.
        /// </summary>
        IscsiLunSelectorLogic Logic;
        /// <summary>
        /// Result read by the caller after the dialog closes: the chosen LUN number, -1 after
        /// Cancel, or the starting value if OK is pressed without a usable selection.
        /// </summary>
        public int SelectedIndex;
        /// <summary>
        /// LUN number drawn gray in the plain iSCSI tree, so BeforeSelect refuses it and it cannot
        /// be chosen.
        /// </summary>
        public int BlockedLun;
        /// <summary>
        /// Source of the system configuration lookup and of the value options used when unlocking a
        /// LUN.
        /// </summary>
        protected IDynControl m_parent;

        /// <summary>
        /// Hides the inherited tr so that every text in this dialog is translated in the
        /// "StorageManagement:Main" context.
        /// </summary>
        public new static string tr(string text)
        {
            return Translator.Translate("StorageManagement:Main", text);
        }

        #region Constructors

        public IscsiLunSelector(IDynControl parent, string url, string password, int blockLun)
            : base()
        {
            InitializeComponent();

            this.BackColor = ColorScheme.DialogBackgroundColor;
            // If ValueString is not a number, TryParse sets SelectedIndex to 0, so LUN 0 is then
            // preselected when it appears.
            Int32.TryParse(parent.ValueString, out SelectedIndex);
            BlockedLun = blockLun;
            m_parent = parent;

            FormatCheckbox.Text = tr("Format before use");

            FormatCheckbox.GotFocus += (a, b) =>
            {
                // This little hack is for the case when the user presses Tab.
                // The default behaviour is that the control is highlighted with focus rectangle
                // and with that it will eventually receive keypresses from the user.
                // But this is not wanted! We want the tree view to still handle the keypresses.
                m_treeView.Focus();
            };

            // Escape now clicks the Cancel button, so it also runs Cancel_Click and reports -1.
            CancelButton = Cancel;

            // Discovery targets the first device of the parent's resource view; First() throws
            // InvalidOperationException if that list is empty. Because the form is passed as the
            // control, discovery starts once this form's window handle is created.
            Logic = new IscsiLunSelectorLogic(parent.Info.IDynParentControl.IResourceView.Targets.Devices.First(),
                                             url,
                                             password,
                                             this,
                                             new SM_IscsiDevice.DiscoveryFinishedHandler(d_DiscoveryFinishedIscsi),
                                             new MicroVrmDevice.DiscoveryFinishedHandler(d_DiscoveryFinishedVRM));

            // The tree stays disabled when the target address equals the device's own address, or
            // equals 0x7F000001, which is also the logic's fallback DevIP when the device has no
            // IPv4 address.
            m_treeView.Enabled = (Logic.IP != Logic.DevIP) && (Logic.IP != 0x7F000001);

            m_treeView.BeforeSelect += new TreeViewCancelEventHandler(m_treeView_BeforeSelect);

            OK.Click += new System.EventHandler(OK_Click);
            Cancel.Click += new System.EventHandler(Cancel_Click);

            StartPosition = FormStartPosition.CenterParent;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Gray marks device, target, cluster and blocked-LUN nodes. Cancelling here keeps the
        /// previous selection when a click or an arrow key lands on one of them.
        /// </summary>
        void m_treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // skip nodes which are marked as gray
            if (e.Node.ForeColor == Color.Gray)
            {
                e.Cancel = true;
            }
        }

        #endregion

        #region UI Events

        private void Cancel_Click(object sender, EventArgs e)
        {
            // -1 tells the caller that nothing was chosen, regardless of the current tree
            // selection.
            SelectedIndex = -1;
            Close();
        }

        private void OK_Click(object sender, EventArgs e)
        {
            // Only nodes tagged with an IscsiLun or a StorageDescriptor change SelectedIndex;
            // message nodes and target nodes close the dialog with the previous value. For a
            // locked LUN, answering No in the confirmation returns without closing, so the user
            // can pick again.
            if (m_treeView != null && m_treeView.SelectedNode != null)
            {
                if (m_treeView.SelectedNode.Tag is SM_IscsiDevice.IscsiLun)
                {
                    SM_IscsiDevice.IscsiLun lun = m_treeView.SelectedNode.Tag as SM_IscsiDevice.IscsiLun;

                    if (lun.State == SM_IscsiDevice.IscsiLun.LunState.LOCKED)
                    {
                        if (!ConfirmLockOverwrite(lun)) return;
                    }
                    // A LUN from plain iSCSI discovery reports its LunId.
                    SelectedIndex = (m_treeView.SelectedNode.Tag as SM_IscsiDevice.IscsiLun).LunId;
                }
                else if (m_treeView.SelectedNode.Tag is StorageList.StorageDescriptor)
                {
                    // A VRM storage entry reports its lun field.
                    SelectedIndex = (m_treeView.SelectedNode.Tag as StorageList.StorageDescriptor).lun;
                }
            }

            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set before the base handling so that callbacks queued or raised after closing see
            // Freeze and skip touching the tree.
            Logic.Freeze = true;
            base.OnClosed(e);
        }

        private void d_DiscoveryFinishedVRM(SM_IscsiDevice.DiscoveryState success, MicroVrmDevice device)
        {
            if (Logic.Freeze)
            {
                return;
            }

            // The handler is built here but runs later on the UI thread through BeginInvoke. It
            // rebuilds the tree as target node, then one gray cluster node per storage entry, each
            // holding a single selectable LUN node.
            if (success == SM_IscsiDevice.DiscoveryState.OK)
            {
                EventHandler handler = (a, b) =>
                {
                    // Delete all nodes
                    m_treeView.Nodes.Clear();


                    // Add target node
                    if (device.Storage.Count > 0)
                    {
                        // The whole target is labelled with the IP address of the first storage
                        // entry.
                        TreeNode targetNode = new TreeNode(device.Storage[0].IpAddress + " - " + tr("BVIP iSCSI"));
                        targetNode.Tag = device;

                        // add target node to node list
                        m_treeView.Nodes.Add(targetNode);

                        // add clusters
                        TreeNode currClusterNode;
                        if (device.Storage.Count == 0)
                        {
                            currClusterNode = new TreeNode(tr("No media available"));

                            // add cluster node to target node and node list
                            targetNode.Nodes.Add(currClusterNode);
                        }

                        int i = 0;
                        foreach (var storageDescriptor in device.Storage)
                        {
                            currClusterNode = new TreeNode("IDX " + storageDescriptor.targetIdx + " - " + tr("Managed storage"));
                            // Cluster nodes are gray so that only the LUN node beneath each one
                            // can be selected.
                            currClusterNode.ForeColor = Color.Gray;

                            // add lun node to cluster node and node list
                            TreeNode currLunNode = new TreeNode("LUN " + storageDescriptor.lun + " - " + StorageList.StorageDescriptor.ToShortString(storageDescriptor.type) + " - " + storageDescriptor.ToStatusString());
                            currLunNode.Tag = storageDescriptor;

                            currClusterNode.Nodes.Add(currLunNode);

                            // add cluster node to target node and node list
                            targetNode.Nodes.Add(currClusterNode);

                            // Select current item
                            if (storageDescriptor.lun == SelectedIndex)
                            {
                                // Preselects the entry matching the starting value; if several
                                // entries share that lun number, the last one stays selected.
                                m_treeView.SelectedNode = currLunNode;
                            }

                            i++;
                        }
                    }
                    else
                    {
                        TreeNode currNoneStorageNode = new TreeNode(tr("No storage available"));

                        // add none storage node to node list
                        m_treeView.Nodes.Add(currNoneStorageNode);
                        m_treeView.Enabled = false;
                    }

                    m_treeView.Refresh();
                    m_treeView.ExpandAll();

                    // Select current target
                    foreach (TreeNode tn in m_treeView.Nodes)
                    {
                        // Root nodes are matched by their position, not by LUN number. For
                        // example, with one target node and SelectedIndex 0, the target at index 0
                        // becomes the selection, replacing a LUN 0 selected above. Its tag is the
                        // device, so OK would then keep the previous SelectedIndex.
                        if (tn.Index == SelectedIndex)
                        {
                            m_treeView.SelectedNode = tn;
                        }
                    }

                };

                if (Logic.Freeze)
                {
                    return;
                }

                // BeginInvoke needs this form's handle and moves the tree changes onto the thread
                // that owns the form.
                this.BeginInvoke(handler);
            }
            else
            {
                EventHandler handler = (a, b) =>
                {
                    string info = tr("Could not read device storage list.");
                    // PROTECTED and WRONGPWD get their own texts; every other non-OK state shows
                    // the generic message.
                    if (success == SM_IscsiDevice.DiscoveryState.PROTECTED)
                    {
                        info = tr("Device is password protected.");
                    }
                    if (success == SM_IscsiDevice.DiscoveryState.WRONGPWD)
                    {
                        info = tr("Wrong password.");
                    }
                    TreeNode infoNode = new TreeNode(info);
                    // remove all nodes and add info node
                    m_treeView.Nodes.Clear();
                    m_treeView.Nodes.Add(infoNode);
                    m_treeView.Refresh();
                    m_treeView.ExpandAll();

                    m_treeView.Enabled = false;
                };

                if (Logic.Freeze)
                {
                    return;
                }
                this.BeginInvoke(handler);
            }
        }

        private void OnDiscoverySuccess(SM_IscsiDevice d)
        {
            if (Logic.Freeze)
            {
                return;
            }

            m_treeView.Nodes.Clear();

            // When the current system configuration contains the device, is of server type, and
            // already lists this iSCSI system, the LUNs are not offered. Only an info node is
            // shown and the tree is disabled.
            ISystemConfig deviceConfig = GetSystemConfigBySCDeviceUrlID(Logic.Device.URL.ID);

            if ((null != deviceConfig) &&
                (deviceConfig.Type == SCDBType.Server) &&
                StorageList.StorageDescriptor.IsIscsiInSystem(d.ToString(), Logic.Device))
            {
                TreeNode infoNode = new TreeNode(tr("The iSCSI device is managed by VRM."));
                // remove all nodes and add info node
                m_treeView.Nodes.Clear();
                m_treeView.Nodes.Add(infoNode);

                m_treeView.Refresh();
                m_treeView.ExpandAll();
                m_treeView.Enabled = false;

                return;
            }

            // Device and target nodes are gray, so in this tree only LUN nodes are selectable.
            TreeNode deviceNode = new TreeNode(d.ToString());
            deviceNode.ForeColor = Color.Gray;
            deviceNode.Tag = d;

            // add device node to tree root
            m_treeView.Nodes.Add(deviceNode);
            foreach (SM_IscsiDevice.SM_IscsiTarget sm_trg in d.Targets)
            {
                TreeNode targetNode = new TreeNode(sm_trg.ToString());
                targetNode.ForeColor = Color.Gray;
                targetNode.Tag = sm_trg;
                deviceNode.Nodes.Add(targetNode);
                // Only targets in OK state list their LUNs; any other target gets a single child
                // naming its state.
                if (sm_trg.State == SM_IscsiDevice.SM_IscsiTarget.TargetState.OK)
                {
                    foreach (SM_IscsiDevice.IscsiLun sm_lun in sm_trg.Luns)
                    {
                        // For locked LUNs the label's trailing initiator is swapped for the owning
                        // device's address where it can be resolved.
                        TreeNode lunNode = new TreeNode(ReplaceInitiatorByAddress(sm_lun, sm_lun.ToString()));
                        lunNode.Tag = sm_lun;
                        targetNode.Nodes.Add(lunNode);

                        // The blocked LUN is still added, and still tagged, but gray, so
                        // BeforeSelect keeps it from being chosen.
                        if (sm_lun.LunId == BlockedLun)
                        {
                            lunNode.ForeColor = Color.Gray;
                        }

                        if (sm_lun.LunId == SelectedIndex)
                        {
                            m_treeView.SelectedNode = lunNode;
                        }
                    }
                }
                else
                {
                    targetNode.Nodes.Add(new TreeNode(sm_trg.State.ToString()));
                }
            }
            m_treeView.Refresh();
            m_treeView.ExpandAll();
        }

        private void OnDiscoveryFailure(SM_IscsiDevice.DiscoveryState success)
        {
            // Only PROTECTED gets its own text here. Every other failure, including OK with a null
            // device, shows the generic message and disables the tree.
            if (Logic.Freeze ||
                m_treeView == null)
            {
                return;
            }

            string info = tr("Could not read iSCSI device.");
            if (success == SM_IscsiDevice.DiscoveryState.PROTECTED)
            {
                info = tr("iSCSI device is password protected.");
            }
            TreeNode infoNode = new TreeNode(info);
            // remove all nodes and add info node
            m_treeView.Nodes.Clear();
            m_treeView.Nodes.Add(infoNode);
            m_treeView.Refresh();
            m_treeView.ExpandAll();

            m_treeView.Enabled = false;
        }

        private void d_DiscoveryFinishedIscsi(SM_IscsiDevice.DiscoveryState success, SM_IscsiDevice d)
        {
            // Raised from discovery, possibly after the form closed or before its handle exists;
            // in those cases the result is dropped.
            if (Logic.Freeze ||
                this.IsDisposed ||
                !this.IsHandleCreated)
            {
                return;
            }

            if (success == SM_IscsiDevice.DiscoveryState.OK
                && d != null)
            {
                // Marshalled through DeviceManager's synchronizing object, so the success and
                // failure handlers run on that object's thread rather than being posted to this
                // form.
                DeviceManager.SynchronizingObject.BeginInvoke(new System.Action(() => OnDiscoverySuccess(d)), null); ;
            }
            else
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new System.Action(() => OnDiscoveryFailure(success)), null); ;
            }
        }

        private ISystemConfig GetCurrentISystemConfig()
        {
            ISystemConfig systemConfig = null;
            systemConfig = m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            return systemConfig;
        }

        /// <summary>
        /// Gets the current system configuration if it contains the device with the given URL id.
        /// </summary>
        /// <param name="urlID"></param>
        /// <returns>the current system configuration, null, if the device is not part of it</returns>
        private ISystemConfig GetSystemConfigBySCDeviceUrlID(string urlID)
        {
            // Null when no resource view configuration is current; callers then treat the device
            // as unmanaged.
            ISystemConfig systemConfig = GetCurrentISystemConfig();

            if (null == systemConfig)
                return null;

            return (null == systemConfig.SCDeviceCollection.GetDeviceByUrlID(urlID))
                ? null
                : systemConfig;
        }

        /// <summary>
        /// Replace the UUID isci with the address of device by its mac address.
        /// </summary>
        /// <param name="lun"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        internal static string ReplaceInitiatorByAddress(SM_IscsiDevice.IscsiLun lun, string text)
        {
            // Texts of 12 characters or fewer cannot contain the 12-character id, so they are
            // returned unchanged, as are texts of unlocked LUNs.
            if (text.Length <= 12)
            {
                return text;
            }

            if (lun.State != SM_IscsiDevice.IscsiLun.LunState.LOCKED)
            {
                return text;
            }

            //find initiator pattern
            int pos = text.IndexOf("vrm");
            // pos <= 0 also rejects "vrm" at index 0, and the length check ensures 12 characters
            // follow it. For example, text "locked by xvrm0a1b2c3d4e5f" yields "0A1B2C3D4E5F".
            if (pos <= 0 || text.Length < pos + 3 + 12)
            {
                return text;
            }

            //extract uuid and adjust mac address
            string UUIDAddr = text.Substring(pos + 3, 12).ToUpper();

            // Pairs are joined with dashes, so "0A1B2C3D4E5F" becomes "0A-1B-2C-3D-4E-5F", the
            // form passed to the MAC lookup.
            char[] macAddrNew = { UUIDAddr[0], UUIDAddr[1], '-', UUIDAddr[2], UUIDAddr[3], '-', UUIDAddr[4], UUIDAddr[5],
                                  '-', UUIDAddr[6], UUIDAddr[7], '-', UUIDAddr[8], UUIDAddr[9], '-', UUIDAddr[10], UUIDAddr[11] };
            string newAddress = new string(macAddrNew);

            // Lookup mac address
            IDevice managedDevice = DeviceManager.GetDeviceByMacAddress(newAddress);
            // If no known device has that MAC address, the dashed MAC itself is used as the
            // replacement.
            if (managedDevice != null)
            {
                newAddress = managedDevice.URL.IpAddress;
            }

            // replace initiator with mac address
            int pos2 = text.LastIndexOf(' ');
            // Without a space after the first character there is nothing to replace, and the
            // lookup result is discarded.
            if (pos2 <= 0)
            {
                return text;
            }
            // Everything after the last space is replaced. In the example above the result is
            // "locked by " followed by the device IP, or by the dashed MAC.
            return text.Substring(0, pos2 + 1) + newAddress;
        }

        private bool ConfirmLockOverwrite(SM_IscsiDevice.IscsiLun lun)
        {
            // Returns true only after the user agreed and the unlock request was written; false
            // keeps the dialog open in OK_Click.
            if (lun.State == SM_IscsiDevice.IscsiLun.LunState.LOCKED)
            {
                string text = tr("Click 'Yes' to unlock the current LUN and release the recordings association.") + "\n";
                text += tr("Click 'No' to leave the current LUN locked and keep the recordings association.") + "\n";

                // Yes unlocks the LUN and drops its recording association; No leaves both as they
                // are.
                DialogResult result = TopMostMessageBox.Show(text, tr("Disconnection from Target LUN"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes && result != DialogResult.No)
                {
                    //delete the recording assignment
                    ValueOptions valueOptions = m_parent.GetValueOptions(null);
                    // The request string is LUN address, target index and LUN number joined by
                    // colons; for target index 1 and LUN 3 it ends in ":1:3".
                    string arg = lun.IpAddressString + ":" +
                        lun.TargetIdx.ToString() + ":" +
                        lun.LunId.ToString();
                    // Written through the logic's device with the parent control's value options,
                    // before SelectedIndex is set in OK_Click.
                    Logic.Device.WriteDeviceValue((RcpPlus.OpCode)0x9D21031, 0, arg, valueOptions);
                    return true;
                }
                else
                {
                    return false;
                }


            }
            return false;
        }

        #endregion UI Events
    }
}
