/*
 * Assigns the LUNs of one iSCSI storage device to the system through two trees. The right tree is
 * built from the stored system configuration. A background discovery fills the left tree with the
 * LUNs the device reports that are not yet assigned, and the user moves LUNs between the trees by
 * drag and drop. Loading runs on worker threads: multipath-capable ESeries types get extra
 * parameter and multipath checks that fill shared fields with alternative IPs and an IQN, and
 * results reach the UI thread through BeginInvoke. OK writes the right tree back into the
 * configuration and removes targets no longer shown there.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DevComponents.AdvTree;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources.Iscsi;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Utility.Comparer;
using static Britetec.VidosLite.ConfigManager.Utility.JobInformation;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Ixdalin.StoreManagerUI.Storage;

namespace Ixdalin.StoreManagerUI
{
    public class StorageResourceAddLun : Form
    {
        #region Content

        /// <summary>
        /// Initiator name from the asynchronous request sent in ConstructorBase. It stays null
        /// until a successful reply arrives, and while it is null AttacheLUNS skips the lock check.
        /// </summary>
        private string m_iscsiInitiatorName;
        // Treelist for the source
        DBTreeListView m_treeListView_source;
        // Treelist for the destination
        DBTreeListView m_treeListView_sm;
        private System.Windows.Forms.Label m_label_source;
        private System.Windows.Forms.Label m_label_sm;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button_ok;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_button_cancel;
        private ProgressBar m_progressBar;
        #endregion

        #region Data

        /// <summary>
        /// Clone of the node which has been initially selected by the user.
        /// </summary>
        Storage.IscsiNode m_iscsiNode;
        /// <summary>
        /// Snapshot of the targets and LUNs assigned when the dialog was opened.
        /// </summary>
        Storage.IscsiNode m_iscsiNodeInitial;
        System.Windows.Forms.Label m_label_restoreDB;
        /// <summary>
        /// When checked, OK adds a restore flag to each LUN that was not assigned when the dialog
        /// opened. ConstructorBase hides it for devices at or above a firmware threshold, so it
        /// stays unchecked there.
        /// </summary>
        System.Windows.Forms.CheckBox m_checkBox_restoreDB;
        ISystemConfig m_systemConfig;
        /// <summary>
        /// Set first in Dispose so that discovery and multipath results arriving from worker
        /// threads after closing do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Counts subscribe and unsubscribe steps for the static discovery events. GetLuns raises
        /// it to 1 on subscribing and discover_ReceivedDataSync raises it to 2 on unsubscribing, so
        /// Dispose detaches the handlers only when it is exactly 1.
        /// </summary>
        private int IscsiDiscoveryReceivedDataDisconnected = 0;
        /// <summary>
        /// Percent kept free at the top of the progress bar for a later phase. Together with
        /// m_progressOffset it maps a phase's 0..100 into one slice of the bar.
        /// </summary>
        private int m_progressReserved = 0;
        /// <summary>
        /// Percent of the progress bar where the current phase starts.
        /// </summary>
        private int m_progressOffset = 0;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Both trees share this size, and the labels above them reuse the width.
        /// </summary>
        private const int c_treelistViewWidth = 476;
        private const int c_treelistViewHeight = 357;
        #endregion

        #region Own Methods

        #region Constructor / Dispose

        /// <summary>
        /// Outcome of the multipath check. verifyMultipathInformation casts the status number from
        /// the device reply straight to this enum, so member order fixes the numbers (No_Error is
        /// 0) and must not change.
        /// </summary>
        public enum MultipathCheckResult
        {
            No_Error,
            Too_Less_Alt_IPs,
            Backup_Port,
            MultipathScanParseError,
            NotConfiguredForMP,
            TargetNotAccessible,
            WrongChapPW,
            IscsiError,
            Alt_Ip_SameController,
            NotAccessibleViaSameStorage
        }

        ToolTip m_ToolTip = new ToolTip();
        /// <summary>
        /// IP of the device being edited, set in the Load handler. It filters the static discovery
        /// events and is the main path for the multipath check.
        /// </summary>
        string m_ipDiscover = "";
        /// <summary>
        /// Alternative path IPs filled by the parameter check in onLoaded. They stay null for other
        /// types, in which case OK writes no alternativeips element.
        /// </summary>
        private List<string> m_alternativeIps;
        /// <summary>
        /// IQN returned by the multipath check and written into every target on OK. It stays empty
        /// when that check does not run or fails.
        /// </summary>
        string m_iqn = "";
        /// <summary>
        /// Constructor of the dialog window.
        /// </summary>
        /// <param name="iNode"> Initial Iscsi node that was selected for adding/removing LUNs </param>
        /// <param name="systemConfig"> The SM's configuration </param>
        public StorageResourceAddLun(IscsiNode iNode, ISystemConfig systemConfig)
        {
            m_systemConfig = systemConfig;
            IFormsResourceView parentViewResource = GlobalState.Instance.MainViewResource.GetFormsIResourceView(CM_Resource.SystemDevices);

            // Without the system devices view, construction stops here, before any control, tree
            // or Load handler is set up.
            if (parentViewResource == null)
                return;

            // ConstructorBase creates m_treeListView_sm, which CreateTreeSm fills, so these two
            // calls must stay in this order.
            ConstructorBase(parentViewResource.Tree.ImageList);
            CreateTreeSm(iNode, systemConfig);
            // Discovery starts only once the form loads, when the window handle that BeginInvoke
            // needs already exists.
            this.Load += new EventHandler(StorageResourceAddLun_Load);
        }

        /// <summary>
        /// Translates a UI text within this dialog's translation context.
        /// </summary>
        string tr(string text)
        {
            return Britetec.Translator.Translate("StorageResourceAddLun", text);
        }

        /// <summary>
        /// Set the Controls and all data that's not from the SM's DB.
        /// </summary>
        private void ConstructorBase(ImageList images)
        {
            // The initiator name request is asynchronous and is sent only when the configuration
            // resolves to a server entry. Its reply arrives later in GetIscsiInitiatorName,
            // possibly after the dialog is shown.
            SystemConfigServer systemConfigServer = SystemConfigCollection.Get(m_systemConfig.ID) as SystemConfigServer;
            if (systemConfigServer != null)
                systemConfigServer.Device.RcppDeviceClass.Client.sendRequest(0, (OpCode)OpCodeGetIscsiInitiator, new RcpCallback(GetIscsiInitiatorName), this);

            InitializeComponent();

            Icon = IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;

            // Devices at or above this firmware version get no restore option.
            if (systemConfigServer != null && RcppUtil.IsDeviceFirmwareVersion(systemConfigServer.Device, ">=", 768u))
            {
                m_label_restoreDB.Visible = false;
                m_checkBox_restoreDB.Visible = false;
            }

            // Load language sensitive text's here
            this.Text = tr("LUN Assignment");
            m_label_source.Text = tr("Source");
            m_label_sm.Text = tr("VRM System");
            m_label_restoreDB.Text = tr("Restore database");
            m_button_cancel.Text = tr("Cancel");
            m_button_ok.Text = tr("OK");

            FormBorderStyle = FormBorderStyle.FixedDialog;

            // Sorts the first column of the right tree by text in ascending order.
            AdvTreeColumnHeader treeListHeadSM = new AdvTreeColumnHeader();
            treeListHeadSM.SortingEnabled = true;
            treeListHeadSM.SortDirection = eSortDirection.Ascending;
            treeListHeadSM.SortComparer = new StringAdvTreeComparer(treeListHeadSM, 0, null);

            // The right tree holds what the configuration will contain after OK. The tree's own
            // drag handling is off; the form's DragEnter and DragDrop handlers move the nodes
            // instead.
            m_treeListView_sm = new DBTreeListView(true, true);
            m_treeListView_sm.BeginInit();
            m_treeListView_sm.Location = new Point(492, 32);
            m_treeListView_sm.Size = new Size(c_treelistViewWidth, c_treelistViewHeight);
            m_treeListView_sm.Name = "m_treeListView_sm";
            m_treeListView_sm.TabIndex = 1;
            m_treeListView_sm.ImageList = images;
            m_treeListView_sm.AllowDrop = true;
            m_treeListView_sm.DragDropEnabled = false;
            m_treeListView_sm.MultiSelect = true;
            m_treeListView_sm.AllowUserToReorderColumns = false;
            m_treeListView_sm.AddColumnHead(DBProperty.Undefined, "", 170, true, treeListHeadSM);
            m_treeListView_sm.AddColumnHead(DBProperty.Undefined, tr("Information"), 147, false, null);
            m_treeListView_sm.AddColumnHead(DBProperty.Undefined, "", 147, false, null);
            m_treeListView_sm.MouseMove += new System.Windows.Forms.MouseEventHandler(m_treeListView_sm_MouseMove);
            m_treeListView_sm.DragEnter += new DragEventHandler(m_treeListView_sm_DragEnter);
            m_treeListView_sm.DragDrop += new DragEventHandler(m_treeListView_sm_DragDrop);
            Controls.Add(m_treeListView_sm);
            m_treeListView_sm.EndInit();

            AdvTreeColumnHeader treeListHead = new AdvTreeColumnHeader();
            treeListHead.SortingEnabled = true;
            treeListHead.SortDirection = eSortDirection.Ascending;
            treeListHead.SortComparer = new StringAdvTreeComparer(treeListHead, 0, null);

            // The left tree holds discovered, unassigned LUNs. It is set up like the right tree
            // and placed to its left.
            m_treeListView_source = new DBTreeListView(true, true);
            m_treeListView_source.BeginInit();
            m_treeListView_source.Location = new Point(8, 32);
            m_treeListView_source.Size = new Size(c_treelistViewWidth, c_treelistViewHeight);
            m_treeListView_source.Name = "m_treeListView_source";
            m_treeListView_source.TabIndex = 0;
            m_treeListView_source.ImageList = images;
            m_treeListView_source.AllowDrop = true;
            m_treeListView_source.AllowUserToReorderColumns = false;
            m_treeListView_source.DragDropEnabled = false;
            m_treeListView_source.MultiSelect = true;
            m_treeListView_source.AddColumnHead(DBProperty.Undefined, "", 170, true, treeListHead);
            m_treeListView_source.AddColumnHead(DBProperty.Undefined, tr("Information"), 147, false, null);
            m_treeListView_source.AddColumnHead(DBProperty.Undefined, "", 147, false, null);
            m_treeListView_source.MouseMove += new System.Windows.Forms.MouseEventHandler(m_treeListView_source_MouseMove);
            m_treeListView_source.DragEnter += new DragEventHandler(m_treeListView_source_DragEnter);
            m_treeListView_source.DragDrop += new DragEventHandler(m_treeListView_source_DragDrop);
            Controls.Add(m_treeListView_source);
            m_treeListView_source.EndInit();
        }

        private void GetIscsiInitiatorName(object obj, RcpHeader hdr, RcpInputStream ris)
        {
            // A non-zero status leaves the name null, which turns off the lock warning in
            // AttacheLUNS.
            if (hdr.status != 0)
                return;

            m_iscsiInitiatorName = ris.readString();
        }

        /// <summary>
        /// Handle special disposing issues.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_disposed = true;
            // A value of 1 means no result for this device has arrived yet, so the handlers are
            // still attached. Detaching them keeps the static events from pointing at this closed
            // form.
            if (IscsiDiscoveryReceivedDataDisconnected == 1)
            {
                IscsiDiscovery.ReceivedData -= new IscsiDiscovery.ReceivedDataEvent(discover_ReceivedData);
                IscsiDiscovery.Progress -= new IscsiDiscovery.ProgressEvent(discover_Progress);
            }
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the labels, buttons, restore controls and progress bar at fixed positions. The
        /// trees are added afterwards in ConstructorBase.
        /// </summary>
        private void InitializeComponent()
        {
            m_label_source = new System.Windows.Forms.Label();
            m_label_sm = new System.Windows.Forms.Label();
            m_progressBar = new ProgressBar();
            m_button_ok = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_button_cancel = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            m_label_restoreDB = new System.Windows.Forms.Label();
            m_checkBox_restoreDB = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            //
            // m_label_source
            //
            m_label_source.Location = new Point(8, 8);
            m_label_source.Name = "m_label_source";
            m_label_source.Size = new Size(c_treelistViewWidth, 23);
            m_label_source.TabIndex = 2;
            m_label_source.Text = "Source";
            //
            // m_label_sm
            //
            m_label_sm.Location = new Point(492, 8);
            m_label_sm.Name = "m_label_sm";
            m_label_sm.Size = new Size(c_treelistViewWidth, 23);
            m_label_sm.TabIndex = 3;
            //
            // m_progressBar
            //
            m_progressBar.Location = new Point(m_label_sm.Location.X, 397);
            m_progressBar.Name = "m_progressBar";
            m_progressBar.Size = new Size(300, 23);
            m_progressBar.TabIndex = 12;
            //
            // m_button_cancel
            //
            m_button_cancel.FlatStyle = FlatStyle.System;
            m_button_cancel.Location = new Point(896, 397);
            m_button_cancel.Name = "m_button_cancel";
            m_button_cancel.Size = new Size(72, 23);
            m_button_cancel.TabIndex = 5;
            m_button_cancel.Text = "Cancel";
            m_button_cancel.Click += new EventHandler(m_button_cancel_Click);
            //
            // m_button_ok
            //
            m_button_ok.FlatStyle = FlatStyle.System;
            m_button_ok.Location = new Point(816, 397);
            m_button_ok.Name = "m_button_ok";
            m_button_ok.Size = new Size(72, 23);
            m_button_ok.TabIndex = 4;
            m_button_ok.Text = "OK";
            m_button_ok.Click += new EventHandler(m_button_ok_Click);
            //
            // m_label_restoreDB
            //
            m_label_restoreDB.Location = new Point(8, 397);
            m_label_restoreDB.Name = "m_label_restoreDB";
            m_label_restoreDB.Size = new Size(176, 23);
            m_label_restoreDB.TabIndex = 6;
            m_label_restoreDB.Text = "Restore database:";
            m_label_restoreDB.TextAlign = ContentAlignment.MiddleLeft;
            //
            // m_checkBox_restoreDB
            //
            m_checkBox_restoreDB.Location = new Point(192, 397);
            m_checkBox_restoreDB.Name = "m_checkBox_restoreDB";
            m_checkBox_restoreDB.Size = new Size(24, 24);
            m_checkBox_restoreDB.TabIndex = 7;
            //
            // StorageResourceAddLun
            //
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(976, 427);
            ControlBox = false;
            Controls.Add(m_checkBox_restoreDB);
            Controls.Add(m_label_restoreDB);
            Controls.Add(m_progressBar);
            Controls.Add(m_button_cancel);
            Controls.Add(m_button_ok);
            Controls.Add(m_label_sm);
            Controls.Add(m_label_source);
            Name = "StorageResourceAddLun";
            Text = "LUN Assignment";
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Fills the VRM system tree with the targets and LUNs of the given iSCSI device
        /// as they are stored in the system configuration.
        /// </summary>
        /// <param name="iNodeSource">The node that represents one iSCSI device.</param>
        /// <param name="systemConfig">The system configuration the targets and LUNs are read from.</param>
        private void CreateTreeSm(IscsiNode iNodeSource, ISystemConfig systemConfig)
        {
            // The storage entry is matched by its ID against the node's IP. Without a match both
            // trees stay empty and m_iscsiNode stays null.
            SCiSCSI iscsiTemp = systemConfig.SCStorageCollection.Elements.FirstOrDefault(e => e.ID == iNodeSource.IP);
            if (iscsiTemp == null)
                return;

            // Builds two parallel copies from the configuration. iNode is shown and edited, while
            // m_iscsiNodeInitial stays untouched as the snapshot that containsDiskNodeInitially
            // reads.
            IscsiNode iNode = new IscsiNode(iNodeSource);
            m_iscsiNode = iNode;
            m_iscsiNodeInitial = new IscsiNode(iNodeSource);
            m_treeListView_sm.Nodes.Add(iNode);
            foreach (SCTarget target in iscsiTemp.Elements)
            {
                TargetNode tNode = new TargetNode(iNode, target.ID, systemConfig.ID);
                iNode.Nodes.Add(tNode);
                TargetNode tNodeInitial = new TargetNode(m_iscsiNodeInitial, target.ID, systemConfig.ID);
                m_iscsiNodeInitial.Nodes.Add(tNodeInitial);

                foreach (SCLun lun in target.Elements)
                {
                    // Each LUN gets one disk node in the shown tree and an equal one in the
                    // snapshot.
                    DiskNode dNode = new DiskNode(lun.ID, lun.Type, tNode, systemConfig.ID);
                    tNode.Nodes.Add(dNode);
                    tNodeInitial.Nodes.Add(new DiskNode(lun.ID, lun.Type, tNodeInitial, systemConfig.ID));
                }
            }

            m_treeListView_sm.ExpandAll();
            m_treeListView_sm.SortNodes(m_treeListView_sm.Nodes, true);
        }

        /// <summary>
        /// Runs on the multipath worker thread and blocks on the device reply. It fails early with
        /// a message when firmware is below the threshold, when no alternative IPs are given or
        /// when the device has no client. Otherwise it sends the main and alternative paths and
        /// lets verifyMultipathInformation parse the answer.
        /// </summary>
        private bool checkMultipath(string vrmId, string iscsiIp, System.Collections.Generic.List<string> alternativeIps, ref string errorString, out string iqn)
        {
            Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice device = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.GetDeviceByUrlID(vrmId);
            iqn = "";
            // Multipath checking needs device firmware at or above this threshold.
            if (RcppUtil.IsDeviceFirmwareVersion(device, "<", 881u))
            {
                errorString = tr("VRM version too old. At least version 3.71 is required for Full Duplex storage arrays.");
                return false;
            }

            if (alternativeIps == null || alternativeIps.Count == 0)
            {
                errorString = tr("Cannot check alternative paths as none has been provided.");
                return false;
            }

            if (device.RcppDeviceClass == null || device.RcppDeviceClass.Client == null)
            {
                errorString = "Internal RcpClient error.";
                return false;
            }

            // The request is a list of entries. Each entry is a 2-byte length that includes its
            // own 4-byte header, then a 2-byte type, then a payload: first the main IP, then an
            // 8-byte SESSION entry with a zero value, then one entry per alternative IP.
            Url url = new Url(iscsiIp);
            byte[] ip = url.GetAddressBytes();
            // Example: a main address of 4 bytes gives 4 + 4 + 8 = 16, and two 4-byte alternatives
            // add 8 each, so the buffer is 32 bytes.
            int length = 4 + ip.Length + 8;
            List<byte[]> alternativeIpsArray = new List<byte[]>();
            foreach (string alternativeIp in alternativeIps)
            {
                url = new Url(alternativeIp);
                byte[] authorityIpArray = url.GetAddressBytes();
                alternativeIpsArray.Add(authorityIpArray);
                length = length + 4 + authorityIpArray.Length;
            }

            // End of the main entry, which is also the value of that entry's length field.
            int offset = 4 + ip.Length;
            byte[] data = new byte[length];
            ConvertArray.FromUInt16(ref data, 0, Convert.ToUInt16(offset));
            ConvertArray.FromUInt16(ref data, 2, (ushort)IscsiTypes.AuthorityType.IP_MAIN);
            ConvertArray.Copy(ref data, 4, ip.Length, ip);
            // The SESSION entry has length 8: its 4-byte header plus a 32-bit zero.
            ConvertArray.FromUInt16(ref data, offset, (ushort)8);
            ConvertArray.FromUInt16(ref data, offset + 2, (ushort)IscsiTypes.ListType.SESSION);
            ConvertArray.FromUInt32(ref data, offset + 4, (uint)0);
            offset = offset + 8;
            foreach (byte[] alternativeIpArray in alternativeIpsArray)
            {
                ConvertArray.FromUInt16(ref data, offset, Convert.ToUInt16(4 + alternativeIpArray.Length));
                ConvertArray.FromUInt16(ref data, offset + 2, (ushort)IscsiTypes.AuthorityType.IP_ALTERNATIVE);
                ConvertArray.Copy(ref data, offset + 4, alternativeIpArray.Length, alternativeIpArray);
                // Moves past this entry so the next alternative follows directly.
                offset = offset + 4 + alternativeIpArray.Length;
            }

            RcpOutputStream outputTlv = new RcpOutputStream();
            outputTlv.write(data, 0, data.Length);
            // The timeout grows with the number of paths: two alternatives give 10000 * 2 + 3000 =
            // 23000 ms.
            int msTimeout = 10000 * alternativeIps.Count + 3000;
            OpCode opCode = (OpCode)0xD0A70C30u;
            RcpInputStream input = new RcpInputStream();
            try
            {
                device.RcppDeviceClass.Client.sendRequest(msTimeout, opCode, outputTlv, input);
                // Blocks this worker thread until the reply arrives or the request ends.
                input.wait();
                return verifyMultipathInformation(input, iscsiIp, alternativeIps, ref errorString, out iqn);
            }
            catch
            {
                // Any exception from sending, waiting or parsing is reported as one generic
                // protocol error.
                errorString = tr("An RCP+ error occured.");
                return false;
            }
        }

        /// <summary>
        /// Walks the tag-length entries of the reply until fewer than 4 bytes remain or a
        /// non-success status appears, then turns the status into a translated message. Returns
        /// true only for No_Error.
        /// </summary>
        private bool verifyMultipathInformation(RcpInputStream input, string iscsiIp, System.Collections.Generic.List<string> alternativeIps, ref string errorString, out string iqn)
        {
            MultipathCheckResult result = MultipathCheckResult.No_Error;
            iqn = "";
            while (input.available() >= 4)
            {
                ushort size = input.readUShort();
                ushort tag = input.readUShort();
                // Each size includes its own 4-byte header, so a smaller value cannot be valid and
                // stops parsing.
                if (size >= 4)
                {
                    size = (ushort)(size - 4);
                }
                else
                {
                    result = MultipathCheckResult.MultipathScanParseError;
                    break;
                }

                switch (tag)
                {
                    case (ushort)IscsiTypes.ListType.OPERATION_STATUS:
                        {
                            if (input.available() >= 4)
                            {
                                // The device status is read as a number and cast directly to
                                // MultipathCheckResult.
                                result = (MultipathCheckResult)input.readULong();
                            }
                            else
                            {
                                result = MultipathCheckResult.MultipathScanParseError;
                            }
                            break;
                        }
                    case (ushort)IscsiTypes.ListType.SESSION_IQN:
                        {
                            iqn = input.readString();
                            // The string read must be one shorter than the payload size; otherwise
                            // the reply is treated as malformed.
                            if (iqn.Length != (size - 1))
                                result = MultipathCheckResult.MultipathScanParseError;
                            break;
                        }
                    default :
                        {
                            // Unknown tags are skipped by reading and discarding their payload.
                            byte[] dummy = new byte[size];
                            input.read(dummy, 0, size);
                            break;
                        }
                }

                if (result != MultipathCheckResult.No_Error)
                    break;
            }

            // An IQN is passed back only together with success.
            if (result != MultipathCheckResult.No_Error)
                iqn = "";

            // A status number outside the listed members leaves errorString as it was passed in,
            // but the method still returns false.
            switch (result)
            {
                case MultipathCheckResult.No_Error:
                    errorString = "";
                    break;
                case MultipathCheckResult.Too_Less_Alt_IPs:
                    errorString = tr("Cannot check alternative paths as none has been provided.");
                    break;
                case MultipathCheckResult.Backup_Port:
                    errorString = tr("The provided main path is not a preferred path.");
                    break;
                case MultipathCheckResult.MultipathScanParseError:
                    errorString = tr("Invalid Multipath scan response received.");
                    break;
                case MultipathCheckResult.NotConfiguredForMP:
                    errorString = tr("iSCSI system is not configured as Full Duplex.");
                    break;
                case MultipathCheckResult.TargetNotAccessible:
                    errorString = tr("The master path is not accessible via iSCSI protocol.");
                    break;
                case MultipathCheckResult.WrongChapPW:
                    errorString = tr("The CHAP password is incorrect.");
                    break;
                case MultipathCheckResult.IscsiError:
                    errorString = tr("An iSCSI error occurred while connecting to the master path.");
                    break;
                case MultipathCheckResult.Alt_Ip_SameController:
                    errorString = tr("The provided alternative path seems to lay on the same controller.");
                    break;
                case MultipathCheckResult.NotAccessibleViaSameStorage:
                    errorString = tr("An alternative path is not accessible via iSCSI protocol.");
                    break;
            }
            return result == MultipathCheckResult.No_Error;
        }

        /// <summary>
        /// Discover LUNs of the given iSCS-I device.
        /// </summary>
        private void GetLuns()
        {
            // Runs on the onLoaded worker thread. The discovery events are static, so this form
            // receives results from every discovery, and the counter records that it subscribed.
            IscsiDiscovery discover = new IscsiDiscovery(true, m_systemConfig);
            IscsiDiscoveryReceivedDataDisconnected++;
            IscsiDiscovery.ReceivedData += new IscsiDiscovery.ReceivedDataEvent(discover_ReceivedData);
            IscsiDiscovery.Progress += new IscsiDiscovery.ProgressEvent(discover_Progress);
            // Discovery runs on the first root of the right tree, which is the shown copy of the
            // device node.
            discover.DoDiscovery(m_treeListView_sm.Nodes[0] as IscsiNode);
        }

        /// <summary>
        /// Delegate function to discover the received lun informationen
        /// the stuff pass trough is GUI related
        /// </summary>
        private delegate void discover_ProgressDelegate(int progress);

        private void discover_Progress(IscsiNode node, int progress)
        {
            // Discovery and onLoaded call this from worker threads, so the bar update is posted to
            // the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new discover_ProgressDelegate(discover_ProgressSync), new object[] { progress });
            }
            else
            {
                discover_ProgressSync(progress);
            }
        }

        private void discover_ProgressSync(int prog)
        {
            // Maps a phase's 0..100 into the bar range from offset up to 100 minus reserved. With
            // offset 30 and reserved 20, prog 50 gives 30 + 0.5 * 50 = 55. With offset 80 and
            // reserved 0, it gives 80 + 0.2 * 50 = 90.
            int progress = m_progressOffset + (int)((100 - m_progressReserved - m_progressOffset) / 100.0 * prog);
            // Results outside 0..100 are dropped rather than set on the bar.
            if (progress >= 0 && progress <= 100)
                m_progressBar.Value = progress;
        }

        private delegate void discover_ReceivedDataDelegate(IscsiNode node, IscsiDiscovery.Status status);

        /// <summary>
        /// Event that is called every time the given iSCS-I device has send some LUN informations
        /// </summary>
        private void discover_ReceivedData(IscsiNode node, IscsiDiscovery.Status status)
        {
            // Results can arrive before the handle exists or after disposing. BeginInvoke needs a
            // live handle, so both cases are ignored.
            if (!IsHandleCreated)
                return;
            if (m_disposed)
                return;

            if (InvokeRequired)
                BeginInvoke(new discover_ReceivedDataDelegate(discover_ReceivedDataSync), new object[] { node, status });
            else
                discover_ReceivedDataSync(node, status);
        }

        private delegate void onAllChecksSuccessfullDelegate(IscsiNode node);

        private void discover_ReceivedDataSync(IscsiNode iNode, IscsiDiscovery.Status status)
        {
            // Results for other devices are ignored. Only the first result for this device
            // unsubscribes and is handled.
            if (iNode.IP != m_ipDiscover)
                return;

            // Moves the counter past 1 so that Dispose does not detach the handlers again.
            IscsiDiscoveryReceivedDataDisconnected++;
            IscsiDiscovery.ReceivedData -= new IscsiDiscovery.ReceivedDataEvent(discover_ReceivedData);
            IscsiDiscovery.Progress -= new IscsiDiscovery.ProgressEvent(discover_Progress);

            switch (status)
            {
                case IscsiDiscovery.Status.Success:
                    {
                        TypeInfo typeInfo = TypeCollection.get(m_iscsiNode.NodeData.IscsiDbInfo.deviceType);
                        // Multipath-capable ESeries types get the extra multipath check, but only
                        // when some target holds a LUN larger than 1024 MB.
                        if (typeInfo.MultipathSupport && typeInfo.TypeFamily == TypeFamily.ESeries)
                        {
                            bool existBigLuns = false;
                            foreach (TargetNode tNode in iNode.Nodes)
                            {
                                if (tNode.Nodes.Count > 0)
                                {
                                    // Only the first disk of each target is examined. A target
                                    // whose first LUN is at most 1024 MB counts as small, even if
                                    // later LUNs are large.
                                    DiskNode dNode = tNode.Nodes[0] as DiskNode;
                                    if (dNode.GetDiskSizeMB() > 1024)
                                    {
                                        existBigLuns = true;
                                        break;
                                    }
                                }
                            }

                            if (!existBigLuns)
                            {
                                onAllChecksSuccessfullSync(iNode);
                            }
                            else
                            {
                                // The multipath phase fills the bar from 80 to 100.
                                m_progressOffset = 80;
                                m_progressReserved = 0;
                                // The multipath check blocks on the device reply, so it runs on
                                // its own thread.
                                Thread thdCheckMultipathing = new Thread(new ParameterizedThreadStart(checkMultipathing));
                                thdCheckMultipathing.Start(iNode);
                            }
                        }
                        else
                        {
                            onAllChecksSuccessfullSync(iNode);
                        }
                        break;
                    }
                case IscsiDiscovery.Status.WrongChapPW:
                    {
                        showError(tr("Adding of LUNs is not possible because the system-wide CHAP password is not accepted.") + "\n\n" + tr("Configure the CHAP settings of the storage array so that the system-wide CHAP password is accepted."));
                        break;
                    }
                case IscsiDiscovery.Status.ErrorNotLicensed:
                    {
                        showError(tr("Adding of LUNs is not possible at the moment as the VRM is not licensed."));
                        break;
                    }
                case IscsiDiscovery.Status.Error:
                default:
                    {
                        showError(tr("Adding of LUNs is not possible at the moment.\nPlease retry later."));
                        break;
                    }
            }
        }

        /// <summary>
        /// Worker-thread body. On failure it only shows an error and the left tree stays empty; on
        /// success it hands the node to the UI thread. m_iqn is written from this thread.
        /// </summary>
        private void checkMultipathing(object obj)
        {
            IscsiNode iNode = obj as IscsiNode;

            string errorString = "";
            if (!checkMultipath(m_systemConfig.ID, m_ipDiscover, m_alternativeIps, ref errorString, out m_iqn))
            {
                showError(tr("Adding of LUNs is not possible at the moment.") + "\n" + errorString);
                return;
            }

            // Uses the same guards as discover_ReceivedData before posting to the UI thread.
            if (!IsHandleCreated)
                return;
            if (m_disposed)
                return;

            if (InvokeRequired)
                BeginInvoke(new onAllChecksSuccessfullDelegate(onAllChecksSuccessfullSync), new object[] { iNode });
            else
                onAllChecksSuccessfullSync(iNode);
        }

        private void onAllChecksSuccessfullSync(IscsiNode iNode)
        {
            // This is the final step on the UI thread after discovery and any checks. Resetting
            // both values makes the next call set the bar to exactly 100.
            m_progressOffset = m_progressReserved = 0;
            discover_Progress(iNode, 100);
            // Filtering happens before the node becomes visible, so the left tree shows only LUNs
            // not yet assigned.
            removeAlreadyAddedLuns(iNode);
            lock (m_treeListView_source)
            {
                // The discovered node is added only once.
                if (!m_treeListView_source.Nodes.Contains(iNode))
                    m_treeListView_source.Nodes.Add(iNode);
            }

            m_treeListView_source.SortNodes(m_treeListView_sm.Nodes, true);
            m_treeListView_source.ExpandAll();
            m_treeListView_source.Refresh();
        }

        /// <summary>
        /// Removes from the discovered node every disk that is already assigned, either in a
        /// configuration entry for the same device or in the right tree.
        /// </summary>
        private void removeAlreadyAddedLuns(IscsiNode iNode)
        {
            Dictionary<string, bool> removeableLuns = new Dictionary<string, bool>();
            // An entry matches by IP, or by a management IP equal to either of the node's two
            // management IPs. This lookup runs only when the node has a management IP.
            if (!string.IsNullOrEmpty(iNode.ManagementIP))
            {
                foreach (Britetec.VidosLite.ConfigManager.SystemConfig.SCElements.SCiSCSI element in m_systemConfig.SCStorageCollection.Elements)
                {
                    string mgmIp = element.ManagementIP;
                    if (iNode.IP == element.ID ||
                        (!string.IsNullOrEmpty(mgmIp) &&
                         (mgmIp == iNode.ManagementIP || mgmIp == iNode.ManagementIP2)))
                    {
                        foreach (SCTarget target in element.Elements)
                        {
                            foreach (SCLun lun in target.Elements)
                            {
                                // The key is the target ID and LUN ID joined by an underscore;
                                // target T1 with LUN 3 gives T1_3.
                                removeableLuns[target.ID + "_" + lun.ID] = true;
                            }
                        }
                    }
                }
            }

            ArrayList removeableNodes = new ArrayList();
            // Target nodes of the right tree, used to catch disks that were moved there in this
            // dialog but not yet saved.
            var storagetreeTargetNodes = (m_treeListView_sm.Nodes[0] as Britetec.VidosLite.ConfigManager.SystemConfig.SCTreeNode).GetNodes<TargetNode>();
            foreach (var childNode in iNode.Nodes)
            {
                TargetNode tNode = childNode as TargetNode;
                // Disks are collected first and removed after the inner loop, because removing
                // while enumerating tNode.Nodes would break the enumeration.
                removeableNodes.Clear();
                foreach (var diskChild in tNode.Nodes)
                {
                    DiskNode dNode = diskChild as DiskNode;
                    string targAndLun = tNode.NodeData.TargetId + "_" + dNode.GetDiskID();
                    bool alreadyInExpansion = removeableLuns.ContainsKey(targAndLun);
                    if (!alreadyInExpansion)
                    {
                        foreach (var storageTreeTNode in storagetreeTargetNodes)
                        {
                            // Only targets with the same node ID are compared disk by disk.
                            if (storageTreeTNode.ID != tNode.ID)
                                continue;
                            foreach (DiskNode storageTreeDisk in storageTreeTNode.Nodes)
                            {
                                if (storageTreeDisk.ID == dNode.ID)
                                {
                                    alreadyInExpansion = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (alreadyInExpansion && !removeableNodes.Contains(dNode))
                    {
                        removeableNodes.Add(dNode);
                    }
                }

                for (int i = 0; i < removeableNodes.Count; i++)
                {
                    tNode.Nodes.Remove(removeableNodes[i] as DiskNode);
                }
            }
        }

        /// <summary>
        /// True when the first root of the right tree has a target child with this ID. OK uses it
        /// to decide which configured targets to remove.
        /// </summary>
        private bool containsTargetNode(string id)
        {
            if (m_treeListView_sm.Nodes.Count == 0)
                return false;

            foreach (var childNode in m_treeListView_sm.Nodes[0].Nodes)
            {
                if (childNode is TargetNode && (childNode as TargetNode).ID == id)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the LUN was already assigned when the dialog opened. m_iscsiNodeInitial is the
        /// copy made at construction and drag-and-drop does not change it. This is used so that only
        /// newly added LUNs are marked for restore.
        /// </summary>
        private bool containsDiskNodeInitially(DiskNode node)
        {
            IscsiNode tempNode = m_iscsiNodeInitial;
            // Disks of a different device are never reported as initial, so they count as new.
            if (tempNode.IP == ((node.Parent as TargetNode).Parent as IscsiNode).IP)
            {
                for (int i = 0; i < tempNode.Nodes.Count; i++)
                {
                    TargetNode tNode = tempNode.Nodes[i] as TargetNode;
                    if (tNode.NodeData.TargetId == (node.Parent as TargetNode).NodeData.TargetId)
                    {
                        for (int j = 0; j < tNode.Nodes.Count; j++)
                        {
                            DiskNode dNode = tNode.Nodes[j] as DiskNode;
                            if (dNode.GetDiskID() == node.GetDiskID())
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the user cancels the warning. A LUN counts as locked by another
        /// party when its lock text is neither null nor 'Not locked' and does not contain this
        /// system's initiator name.
        /// </summary>
        private bool AttacheLUNS()
        {
            bool showWarning = false;
            // Without an initiator name, whether its request failed or is not yet answered, no
            // lock check is made.
            if (m_iscsiInitiatorName != null)
            {
                foreach (IscsiNode iscsiNode in m_treeListView_sm.Nodes)
                {
                    foreach (TargetNode targetNode in iscsiNode.Nodes)
                    {
                        foreach (DiskNode diskNode in targetNode.Nodes)
                        {
                            string lockedBy = diskNode.GetLockStatus();
                            if (lockedBy != null && lockedBy != "Not locked" && lockedBy.IndexOf(m_iscsiInitiatorName) == -1)
                            {
                                showWarning = true;
                            }
                        }
                    }
                }
            }

            if (showWarning)
            {
                DialogResult dr = MessageBox.Show(this, tr("Locked LUNs have been selected.\n\nShared usage results in inconsistencies and data loss.\nMake sure to be the only user.\n\nClick 'OK' to add the LUNs."), tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (dr == DialogResult.OK)
                    return true;
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Requires the configuration to have a device with a non-empty URL. If so, it takes the
        /// device IP and starts loading; otherwise it shows an error and closes the dialog.
        /// </summary>
        private void StorageResourceAddLun_Load(object sender, EventArgs e)
        {
            bool error = false;
            if (m_systemConfig != null && m_systemConfig.Device != null)
            {
                if (m_systemConfig.Device.URL != null)
                {
                    if ((m_systemConfig.Device.URL.URL).Length > 0)
                        m_ipDiscover = m_iscsiNode.IP;
                    else
                        error = true;
                }
                else
                    error = true;
            }
            else
                error = true;


            if (error)
            {
                showError(tr("Adding of LUNs is not possible at the moment.\nPlease retry later."));
                Close();
                return;

            }

            // Loading runs off the UI thread, so the dialog stays responsive while parameters are
            // checked and discovery starts.
            Thread onLoadedThread = new Thread(onLoaded);
            onLoadedThread.Start();
        }

        /// <summary>
        /// For multipath-capable ESeries types, the stored parameters are checked first, which also
        /// fills m_alternativeIps. A failed check shows an error and starts no discovery; for other
        /// types discovery begins directly.
        /// </summary>
        private void onLoaded()
        {
            IscsiDbInfo iscsiDbInfo = m_iscsiNode.NodeData.IscsiDbInfo;
            TypeInfo typeInfo = TypeCollection.get(iscsiDbInfo.deviceType);
            if (typeInfo.MultipathSupport && typeInfo.TypeFamily == TypeFamily.ESeries)
            {
                string errorString;
                // The device type is passed by ref, so the check may write a type back into the
                // node's stored info.
                StorageResourceAddIscsi.StorageCheckResult result = StorageResourceAddIscsi.CheckiSCSIParams(ref iscsiDbInfo.deviceType, m_ipDiscover, iscsiDbInfo.mgmtips, SecureStringTools.GetString(iscsiDbInfo.securePassword), out errorString, out m_alternativeIps);
                if (result != StorageResourceAddIscsi.StorageCheckResult.No_Error)
                {
                    showError(tr("Adding of LUNs is not possible at the moment.") + "\n" + errorString);
                    return;
                }

                // Discovery then fills the bar from 30 to 80, keeping the last 20 for the
                // multipath phase.
                m_progressOffset = 30;
                m_progressReserved = 20;

                // Sets the bar to the start of the discovery slice, which is 30.
                this.discover_Progress(this.m_iscsiNode, 0);
            }

            GetLuns();
        }

        private void showError(string text)
        {
            // From a worker thread the message box is posted to the UI thread, and the caller does
            // not wait for it.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(text, tr("Error"));
                }));
            }
            else
            {
                MessageBox.Show(text, tr("Error"));
            }
        }

        /// <summary>
        /// The user clicked on "Ok"
        /// </summary>
        private void m_button_ok_Click(object sender, EventArgs ev)
        {
            // Stops without saving when the user cancels the lock warning.
            if (!AttacheLUNS())
                return;

            SCiSCSI iscsiTemp = m_systemConfig.SCStorageCollection.Elements.FirstOrDefault(e => e.ID == m_iscsiNode.IP);
            if (iscsiTemp != null)
            {
                //remove targets
                foreach (SCTarget target in iscsiTemp.Elements)
                {
                    // Targets still in the configuration but gone from the right tree are removed.
                    // A target whose LUNs were all dragged back to the left disappears this way.
                    if (!containsTargetNode(target.ID))
                    {
                        // remove this target from the system configuration
                        m_systemConfig.RemoveValue("/system/storage/iscsi[@id='" + iscsiTemp.ID + "']/target[@id='" + target.ID + "']");
                    }
                }
            }

            // Saves each target of the right tree with its LUNs, passing its inner elements to
            // SetValue as one string.
            IscsiNode tempNode = (m_treeListView_sm.Nodes[0] as IscsiNode);
            //save iSCS-I storage device (with LUNs) to systemConfig
            for (int i = 0; i < tempNode.Nodes.Count; i++)
            {
                string targets = "";
                TargetNode tNode = tempNode.Nodes[i] as TargetNode;
                if (m_alternativeIps != null && m_alternativeIps.Count > 0)
                {
                    string altIps = "";
                    foreach (string ip in m_alternativeIps)
                    {
                        altIps = altIps + ip + ",";
                    }

                    // Drops the trailing comma: a and b first give 'a,b,' and then 'a,b'.
                    altIps = altIps.Substring(0, altIps.Length - 1);
                    targets = targets + "<alternativeips>" + altIps + "</alternativeips>";
                }

                if (!string.IsNullOrEmpty(m_iqn))
                {
                    targets = targets + "<iqn>" + m_iqn + "</iqn>";
                }

                for (int j = 0; j < tNode.Nodes.Count; j++)
                {
                    DiskNode dNode = tNode.Nodes[j] as DiskNode;
                    // Each LUN becomes a lun element with its ID, holding a type element when the
                    // type is known and a restore element with value 1 when requested.
                    targets = targets + "<lun id='" + dNode.GetDiskID() + "'>";
                    if (dNode.GetLunType() != LunType.Unknown)
                    {
                        targets = targets + "<type>" + dNode.GetLunTypeString() + "</type>";
                    }

                    // Restore is requested only for LUNs that were not assigned when the dialog
                    // opened.
                    if (m_checkBox_restoreDB.Checked && !containsDiskNodeInitially(dNode))
                    {
                        targets = targets + "<restore>1</restore>";
                    }

                    targets = targets + "</lun>";
                    // Marks the disk as stored in the configuration.
                    dNode.NotInDB = false;
                }

                m_systemConfig.SetValue("/system/storage/iscsi[@id='" + tempNode.IP + "']/target[@id='" + tNode.NodeData.TargetId + "']", targets);
            }

            Close();
        }
        private void m_button_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Drag'n'Drop
        /// <summary>
        /// Opcode of the initiator name request sent in ConstructorBase.
        /// </summary>
        private static uint OpCodeGetIscsiInitiator = 0x09D81030;
        private void m_treeListView_source_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A left-button move over the tree with a selection starts a move drag.
            if (e.Button == MouseButtons.Left)
            {
                if (m_treeListView_source.SelectedNodes.Count > 0)
                {
                    DoDragDrop(m_treeListView_source.SelectedNodes, DragDropEffects.Move);
                }
            }
        }

        private void m_treeListView_source_DragEnter(object sender, DragEventArgs e)
        {
            // Only drags that carry selected tree nodes are accepted.
            if (e.Data.GetDataPresent(typeof(SelectedNodesCollection)))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        private void m_treeListView_source_DragDrop(object sender, DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(SelectedNodesCollection)))
            {
                // A drop on the left tree moves the selection from the right tree into it.
                DoDragDropWork(m_treeListView_sm, m_treeListView_source);
            }
        }

        private void m_treeListView_sm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (m_treeListView_sm.SelectedNodes.Count > 0)
                {
                    DoDragDrop(this.m_treeListView_source.SelectedNodes, DragDropEffects.Move);
                }
            }
        }

        private void m_treeListView_sm_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(SelectedNodesCollection)))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        private void m_treeListView_sm_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(SelectedNodesCollection)))
            {
                // A drop on the right tree moves the selection from the left tree into it.
                DoDragDropWork(m_treeListView_source, m_treeListView_sm);
            }
        }

        /// <summary>
        /// Collects disks from selected device nodes, from selected targets and from the selected
        /// disks themselves. It then moves each disk to a target with the same text in destination,
        /// creating that target when it is missing.
        /// </summary>
        private void DoDragDropWork(DBTreeListView source, DBTreeListView destination)
        {
            ArrayList selectedDiskNodes = new ArrayList();
            for (int i = 0; i < source.SelectedNodes.Count; i++)
            {
                IscsiNode rootNode = source.SelectedNodes[i] as IscsiNode;
                if (rootNode != null)
                {
                    for (int j = 0; j < rootNode.Nodes.Count; j++)
                    {
                        TargetNode targetNode = rootNode.Nodes[j] as TargetNode;
                        if (targetNode != null)
                        {
                            for (int k = 0; k < targetNode.Nodes.Count; k++)
                            {
                                selectedDiskNodes.Add(targetNode.Nodes[k]);
                            }
                        }
                    }
                }
            }

            for (int i = 0; i < source.SelectedNodes.Count; i++)
            {
                TargetNode targetNode = source.SelectedNodes[i] as TargetNode;
                if (targetNode != null)
                {
                    for (int j = 0; j < targetNode.Nodes.Count; j++)
                    {
                        if (targetNode.Nodes[j] is DiskNode)
                            selectedDiskNodes.Add(targetNode.Nodes[j]);
                    }
                }
            }

            // Only this pass checks for disks that were already collected.
            for (int i = 0; i < source.SelectedNodes.Count; i++)
            {
                DiskNode dNode = source.SelectedNodes[i] as DiskNode;
                if (dNode != null && !selectedDiskNodes.Contains(dNode))
                {
                    selectedDiskNodes.Add(dNode);
                }
            }

            for (int i = 0; i < selectedDiskNodes.Count; i++)
            {
                TargetNode targetNode = GetTargetNode(destination, selectedDiskNodes[i] as DiskNode);
                if (targetNode != null)
                {
                    // When the disk is the last one in its source target, the empty target is
                    // removed from its device node before the disk is moved.
                    if (((selectedDiskNodes[i] as DiskNode).Parent as TargetNode).Nodes.Count == 1)
                    {
                        (((selectedDiskNodes[i] as DiskNode).Parent as TargetNode).Parent as IscsiNode).Nodes.Remove((selectedDiskNodes[i] as DiskNode).Parent as TargetNode);
                    }

                    ((selectedDiskNodes[i] as DiskNode).Parent as TargetNode).Nodes.Remove(selectedDiskNodes[i] as DiskNode);
                    targetNode.Nodes.Add(selectedDiskNodes[i] as DiskNode);
                }
            }

            m_treeListView_source.SortNodes(m_treeListView_sm.Nodes, true);
            m_treeListView_sm.SortNodes(m_treeListView_sm.Nodes, true);
            m_treeListView_sm.ExpandAll();
            m_treeListView_source.ExpandAll();
        }

        /// <summary>
        /// Targets match by display text, and only under the first root of destination. When none
        /// matches, a clone of the disk's current target is added there. An empty destination
        /// returns null, and the caller then leaves the disk where it is.
        /// </summary>
        private TargetNode GetTargetNode(DBTreeListView destination, DiskNode node)
        {
            if (destination.Nodes.Count > 0)
            {
                for (int i = 0; i < destination.Nodes[0].Nodes.Count; i++)
                {
                    if ((node.Parent as TargetNode).Text == (destination.Nodes[0].Nodes[i] as TargetNode).Text)
                    {
                        return destination.Nodes[0].Nodes[i] as TargetNode;
                    }
                }

                TargetNode targetNode = (node.Parent as TargetNode).GetClone();
                destination.Nodes[0].Nodes.Add(targetNode);
                return targetNode;
            }

            return null;
        }
        #endregion

        #endregion
    }
}
