/*
 * Runs the storage-management page of one device: it loads the mode, passwords and managed media
 * through device value reads, lets the user change the mode and edit the managed list, and writes
 * everything back on save. Loading raises m_valuesToLoad for each request and counts each reply in
 * CheckValuesReceived; when the two match, the controls open and a 7-second timer re-reads the
 * list. Callbacks skip work while the parent is frozen, and those that check the sender drop
 * replies from stale helpers. UI work is marshalled with BeginInvoke. Saving is a reply chain:
 * mode, managed list, span data for both recordings, an optional password and profile mirroring,
 * then InvokeDone starts or stops recordings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using DeviceType = Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class StorageManagementControl : UserControl
    {
        /// <summary>
        /// Shared by every instance of this control. It holds the descriptors for which
        /// HandleFormatting has shown a format/migrate dialog that has not been answered yet. While
        /// a descriptor is in the set, a further non-silent call returns OFF at once instead of
        /// opening a second dialog. Every exit that decides an action removes the descriptor again.
        /// Membership relies on the descriptor type's own equality.
        /// </summary>
        private static HashSet<StorageList.StorageDescriptor> m_updateManagedStorageList_StorageDescriptor = new HashSet<StorageList.StorageDescriptor>();

        #region Fields
        /// <summary>
        /// A load request that LoadValues parks when the device's IP value is not cached yet.
        /// SetValue picks it up when the device state reply arrives and runs LoadValuesS1 with the
        /// saved arguments. Both sides lock on the job instance itself.
        /// </summary>
        public class LoadValuesJob
        {
            public IDevice Device;
            public bool UpdateLoop;

            /// <summary>
            /// A null Device means no load is pending; SetValue tests exactly that before loading.
            /// </summary>
            public void Clear()
            {
                Device = null;
                UpdateLoop = false;
            }
        }
        /// <summary>
        /// Translates a text in the StorageManagement:Main context. It is used for every message
        /// and tree label built at run time.
        /// </summary>
        public static String tr( String text)
        {
            return Translator.Translate( "StorageManagement:Main", text);
        }

        /// <summary>
        /// The owning page. It supplies the value options for device requests and the freeze state
        /// that is checked before any UI update. It also raises the loaded, saved, changed and
        /// error signals. Many callbacks return early when it is null or frozen.
        /// </summary>
        private StorageManagement m_parent;
        /// <summary>
        /// associated device
        /// </summary>
        private IDevice m_device;
        /// <summary>
        /// IPv4 address of associated device
        /// </summary>
        private uint m_devIp;

        /// <summary>
        /// confIscsiAuth
        /// </summary>
        private RcppTools.ConfIscsiAuth m_confIscsiAuth = new RcppTools.ConfIscsiAuth();

        /// <summary>
        /// helper class that handles the communication with the associated device
        /// </summary>
        private StorageList m_storageList;
        /// <summary>
        /// helper class that determines the lun file system state
        /// </summary>
        private FsSpanReader m_fsSpanReader;
        /// <summary>
        /// helper class that reads info about currently active recordings
        /// </summary>
        private RecSpanManager m_manager;
        /// <summary>
        /// periodically updates the managed storage list
        /// </summary>
        private System.Windows.Forms.Timer m_updateManagedList;
        /// <summary>
        /// Set through SetChanged when the user edits something after loading. While it is true,
        /// and the page is not in remote mode, OnManagedStorageReadDone drops fresh lists, so the
        /// periodic refreshes do not discard the user's edits.
        /// </summary>
        private bool m_changedList = false;
        /// <summary>
        /// False while loading. In that state it suppresses the mode-change dialogs in
        /// CheckStateChange and the change flag in SetChanged. It also enables the counting in
        /// CheckValuesReceived, which sets it to true when every reply is in.
        /// </summary>
        private bool m_inited = false;
        private bool m_ignoreEvents = false;
        /// <summary>
        /// Remote mode, set by EnableRemoteMode. In this mode rows are silent and the refresh timer
        /// is not started. Recordings are not restarted after saving, fresh lists are taken even
        /// with unsaved edits, and LoadValues() locks the page instead of loading.
        /// </summary>
        private bool m_remoteCtrl;
        /// <summary>
        /// When false (see DisableReadSpans), the file-system span reads for listed media are
        /// skipped and are not counted in m_valuesToLoad.
        /// </summary>
        private bool m_readSpans = true;
        /// <summary>
        /// Counts successful recording span writes during a save. The chain continues when the
        /// count reaches 2, one write per recording. SaveRecInfo and InvokeDone reset it.
        /// </summary>
        private int m_saveRecInfo = 0;
        /// <summary>
        /// Loading handshake: m_valuesToLoad is raised before each request and m_valuesReceived
        /// after each reply, and loading completes when they are equal. Example: with updateLoop
        /// true on firmware failing the 0x450 test, the mode read, password read, remote device
        /// info and managed list give 4. A list of two media then adds two span reads and two
        /// recording span reads, which raises the target to 8.
        /// </summary>
        private int m_valuesReceived;
        private int m_valuesToLoad;
        /// <summary>
        /// One flag per recording. SaveRecInfo sets a flag when at least one row contributes span
        /// data to that recording, and EnableRecording reads the flags to decide whether to start
        /// or stop.
        /// </summary>
        private bool[] m_enableRec;
        /// <summary>
        /// Counter for profile mirroring. It counts up for each profile read request and down for
        /// each read reply. At zero it is set to minus the camera count and then counts up for each
        /// write reply, so reaching zero a second time means every write is confirmed.
        /// </summary>
        private int m_hdRecCnt;
        /// <summary>
        /// Profiles read for each camera in the order of m_device.Camera; the write pass indexes
        /// them in that same order.
        /// </summary>
        private List<Byte[]> m_hdProfiles;
        /// <summary>
        /// The password to send with RECORDING_PASSWORD_WRITE at the end of a save; null means
        /// nothing is written. It is set when the local password differs from the stored one, and
        /// also when an iSCSI medium is added.
        /// </summary>
        private String m_iSCSIPasswordRequired;
        /// <summary>
        /// The password last read from the device. The local password box is compared against it to
        /// decide whether a write is needed.
        /// </summary>
        private String m_iSCSIPasswordStored = "";
        /// <summary>
        /// If true (default) recording 2 is shown
        /// </summary>
        private bool m_showSecondaryRec = true;
        /// <summary>
        /// Number of remote devices with a usable address, counted in OnRemoteDeviceReadDone.
        /// </summary>
        private int m_numRemoteDevices;
        /// <summary>
        /// The managed recording instance that DynLayoutTools reports for the target. LoadValues()
        /// only loads when it is 1.
        /// </summary>
        private int m_managedRecordingInstance = 1;
        /// <summary>
        /// Enables the Dual VRM option. It is true only when the current system config is a server
        /// whose device has SWVersionInt of at least 544.
        /// </summary>
        private bool m_dualVRMModeSupported = false;
        /// <summary>
        /// Firmware test results taken in LoadValuesS1, for &gt;= 0x450 and &gt;= 0x560. The first
        /// adds the iSCSI auth and settings-sync reads and hands m_confIscsiAuth to discovery. The
        /// second hides the overwrite checkboxes.
        /// </summary>
        private bool m_fwVersionBe450;
        private bool m_fwVersionBe560;
        /// <summary>
        /// True when the server system config device has SWVersionInt of at least 768. It hides the
        /// ANR option.
        /// </summary>
        private bool m_systemConfigFwVersionBe300 = false;
        /// <summary>
        /// Current storage management mode.
        /// </summary>
        private StorageList.ManagementMode m_state = StorageList.ManagementMode.MANUAL;
        /// <summary>
        /// Mode of the associated device stored in the device and system configurations.
        /// </summary>
        private StorageList.ManagementMode m_stateStored = StorageList.ManagementMode.MANUAL;
        /// <summary>
        /// The translated base caption of the VRM mode button. The settings-sync reply appends the
        /// managing VRM in parentheses to this text.
        /// </summary>
        private string m_rbtnVRMText = "";
        #endregion

        #region Recording Recover
        /// <summary>
        /// The parked load request; see LoadValues and SetValue.
        /// </summary>
        LoadValuesJob m_loadValuesJob = new LoadValuesJob();
        #endregion

        /// <summary>
        /// True only when the device does not fail the 0x590 firmware test and
        /// MainStartup.m_library is set. In this mode the VRM mode keeps the media browser enabled,
        /// and recording 2 is checked again on every row after mode changes and additions.
        /// </summary>
        private bool SuperRecorderMode
        {
            get
            {
                if (RcppTools.RcppUtil.IsDeviceFirmwareVersion(m_device, "<", 0x590u))
                {
                    return false;
                }

                return MainStartup.m_library;
            }
        }

        /// <summary>
        /// Name of the VRM that manages the first recording, or null when the device has no first
        /// recording. LoadValuesS1 looks this name up in DeviceManager to decide on the ANR option.
        /// The settings-sync reply shows it in the VRM caption.
        /// </summary>
        private String AttachedToVRM
        {
            get
            {
                if (m_device.RecordingManager.Recording[0] == null)
                {
                    return null;
                }
                return m_device.RecordingManager.Recording[0].ManagingVRM;
            }
        }

        #region OpCodes
        /// <summary>
        /// These two profile opcodes are instance fields because LoadValuesS1 swaps in a different
        /// pair for CPPx cameras and restores these defaults for all other devices.
        /// </summary>
        private OpCode m_recProfileRead = (OpCode)0x0A0D0C30u;
        private OpCode m_recProfileSecWrite = (OpCode)0x0A910C31u;

        /// <summary>
        /// Opcodes for device values. Replies are matched against them with RcppUtil.IsEqualTag in
        /// OnDeviceValueReceived, OnDeviceValueWritten and OnDeviceRWError.
        /// </summary>
        private static readonly OpCode REC_MGNT_MODE_READ = (OpCode)0x0A890130u;
        private static readonly OpCode REC_MGNT_MODE_WRITE = (OpCode)0x0A890131u;
        private static readonly OpCode RECORDING_PASSWORD_READ = (OpCode)0x09CE1030u;
        private static readonly OpCode RECORDING_PASSWORD_WRITE = (OpCode)0x09CE1031u;
        private static readonly OpCode ISCSI_CONF_AUTH_READ = (OpCode)0x0AB00C30u;
        private static readonly OpCode SETTINGS_SYNC_READ = (OpCode)0x0AEB0C30u;
        private static readonly OpCode ISCSI_REMOVE_DESC = (OpCode)0x09D21031u;
        private static readonly OpCode DEVICE_STATE_READ = (OpCode)0x007C1030u;
        /// <summary>
        /// Key of the cached device value that holds the device IP. LoadValues defers loading until
        /// this value is present, and LoadValuesS1 reads it as the IPv4 address.
        /// </summary>
        private const ushort DEVICE_IP_VALUE = 124;
        #endregion

        /// <summary>
        /// Init listview with necessary controls.
        /// </summary>
        /// <param name="parent"></param>
        public StorageManagementControl(StorageManagement parent)
        {
            // The designer controls must exist before the handlers, icons and translated texts
            // below are attached.
            InitializeComponent();
            this.BackColor = Color.Transparent;

            this.m_parent = parent;
            m_btnReadIscsi.Click += new EventHandler(m_btnReadIscsi_Click);
            m_mediaTab.SelectedIndexChanged += new EventHandler(m_mediaTab_SelectedIndexChanged);
            m_btnAdd.Click += new EventHandler(m_btnAdd_Click);
            m_btnRemove.Click += new EventHandler(m_btnRemove_Click);
            m_btnAdd.Image = IconManager.GetImage("arrow_down", ".png");
            m_btnAdd.TextImageRelation = TextImageRelation.ImageBeforeText;
            m_btnRemove.Image = IconManager.GetImage("arrow_up", ".png");
            m_btnRemove.TextImageRelation = TextImageRelation.ImageBeforeText;

            // Refresh timer for the managed list. It fires every 7000 ms and is started only when
            // loading completes outside remote mode, or when the page is unfrozen.
            m_updateManagedList = new System.Windows.Forms.Timer();
            m_updateManagedList.Interval = 7000;
            m_updateManagedList.Tick += new EventHandler(m_updateManagedList_Tick);

            // Each mode handler acts only when its button becomes checked, so unchecking the
            // previous button in the group runs no second check.
            m_rbtnUser.CheckedChanged += new EventHandler(m_rbtnUser_CheckedChanged);
            m_rbtnVRM.CheckedChanged += new EventHandler(m_rbtnVRM_CheckedChanged);
            m_rbtnANR.CheckedChanged += new EventHandler(m_rbtnANR_CheckedChanged);
            m_rbtnDualVRM.CheckedChanged += new EventHandler(m_rbtnDualVRM_CheckedChanged);

            // The context menu offers format and migrate for the selected rows; Opening cancels it
            // when nothing is selected.
            m_lstManagedStorage.ContextMenuStrip = m_contextMenu;
            m_contextMenu.Opening += new System.ComponentModel.CancelEventHandler(m_contextMenu_Opening);

            // The overwrite checkboxes use the non-forced SetChanged path, so toggling them while
            // loading does not count as a change.
            m_chkOverRec1.CheckedChanged += new EventHandler(SetChanged);
            m_chkOverRec2.CheckedChanged += new EventHandler(SetChanged);

            // The VRM caption is kept in a field so the managing VRM name can be appended to the
            // translated base later.
            m_rbtnVRMText = Translator.Translate("StorageManagement:Main", "Recording 1 managed by VRM");
            m_btnRemove.Text = Translator.Translate("StorageManagement:Main", "Remove");
            m_btnAdd.Text = Translator.Translate("StorageManagement:Main", "Add");
            m_colRecType.Text = Translator.Translate("StorageManagement:Main", "Media Type");
            m_colSize.Text = Translator.Translate("StorageManagement:Main", "Size [MB]");
            m_colStatus.Text = Translator.Translate("StorageManagement:Main", "Status");
            m_colTarget.Text = Translator.Translate("StorageManagement:Main", "Target");
            m_colRec1.Text = Translator.Translate("StorageManagement:Main", "Rec. 1");
            m_colRec2.Text = Translator.Translate("StorageManagement:Main", "Rec. 2");
            m_btnReadIscsi.Text = Translator.Translate("StorageManagement:Main", "Read");
            m_rbtnUser.Text = Translator.Translate("StorageManagement:Main", "Recordings manually managed");
            m_rbtnVRM.Text = m_rbtnVRMText;
            m_rbtnANR.Text = Translator.Translate("StorageManagement:Main", "Recording 1 managed by VRM - Recording 2 used for ANR");
            m_rbtnDualVRM.Text = Translator.Translate("StorageManagement:Main", "Dual VRM");
            m_lblIPAddress.Text = Translator.Translate("StorageManagement:Main", "iSCSI IP address");
            m_lblOverview.Text = Translator.Translate("StorageManagement:Main", "Storage overview");
            m_lblPassword.Text = Translator.Translate("StorageManagement:Main", "Password");
            m_lblPwdLocal.Text = Translator.Translate("StorageManagement:Main", "Password");
            m_tabIscsi.Text = Translator.Translate("StorageManagement:Main", "iSCSI Media");
            m_tabLocalMedia.Text = Translator.Translate("StorageManagement:Main", "Local Media");
            m_lblOverRec.Text = Translator.Translate("StorageManagement:Main", "Overwrite older recordings");
            m_chkOverRec1.Text = Translator.Translate("StorageManagement:Main", "Recording 1");
            m_chkOverRec2.Text = Translator.Translate("StorageManagement:Main", "Recording 2");
            m_gbBrowser.Text = Translator.Translate("StorageManagement:Main", "Recording media");
            m_gbMode.Text = Translator.Translate("StorageManagement:Main", "Management mode");
            m_gbStorage.Text = Translator.Translate("StorageManagement:Main", "Managed storage media");
            m_ctxFormat.Text = Translator.Translate("StorageManagement:Main", "Format medium");
            m_ctxMigrate.Text = Translator.Translate("StorageManagement:Main", "Migrate file system");

            m_ctxFormat.Click += new EventHandler(m_ctxFormat_Click);
            m_ctxMigrate.Click += new EventHandler(m_ctxMigrate_Click);

            // Only the local-media password box is watched. The iSCSI box is read directly when
            // discovery starts and when a medium is added.
            m_txtPasswdLcl.TextChanged += new EventHandler(this.m_txtPasswdLcl_TextChanged);
        }

        /// <summary>
        /// Enable controls with respect to radio buttons.
        /// </summary>
        /// <param name="enable"></param>
        public void EnableControl(bool enable)
        {
            // Enables or disables every editable part at once. LoadValuesS1 disables them,
            // CheckValuesReceived enables them when loading completes, and InvokeDone disables
            // them again after a save.
            m_lstManagedStorage.Enabled = enable;
            m_btnAdd.Enabled = enable;
            m_btnRemove.Enabled = enable;
            m_gbStorage.Enabled = enable;

            m_rbtnANR.Enabled = m_rbtnUser.Enabled = m_rbtnVRM.Enabled = enable;
            // Dual VRM stays disabled when the server system config does not support it, even if
            // enable is true.
            m_rbtnDualVRM.Enabled = m_dualVRMModeSupported && enable;

            m_chkOverRec2.Enabled = m_chkOverRec1.Enabled = enable;
        }

        private void UndoRadioButton()
        {
            // Re-checks the button of the mode still held in m_state after a rejected change. That
            // raises the old button's handler, which runs the change check again for m_state. When
            // m_state equals the stored mode, that check passes without a prompt.
            switch (m_state)
            {
                case StorageList.ManagementMode.MANUAL:
                    m_rbtnUser.Checked = true;
                    break;
                case StorageList.ManagementMode.VRM:
                    m_rbtnVRM.Checked = true;
                    break;
                case StorageList.ManagementMode.VRM_ANR:
                    m_rbtnANR.Checked = true;
                    break;
                case StorageList.ManagementMode.DUAL_VRM:
                    m_rbtnDualVRM.Checked = true;
                    break;
            }
        }

        private void m_rbtnVRM_CheckedChanged(object sender, EventArgs e)
        {
            // Acts only for the newly checked button. After a rejected change, UndoRadioButton
            // restores the button of m_state.
            if (m_rbtnVRM.Checked)
            {
                // CheckStateChange may prompt the user to stop recordings or confirm an overwrite;
                // before loading completes it accepts without prompting.
                if (CheckStateChange(StorageList.ManagementMode.VRM))
                {
                    m_state = StorageList.ManagementMode.VRM;

                    // In this mode the VRM owns recording 1, so its check is cleared on every row.
                    SetChanged(true);
                    if (SuperRecorderMode)
                    {
                        // In SuperRecorderMode recording 2 stays on the device's own media: every
                        // row gets recording 2 checked, and the browser stays open for adding
                        // media.
                        CheckRecording(1, false);
                        CheckRecording(2, true);
                        UpdateEnableRecordingState();
                        m_gbBrowser.Enabled = true;
                    }
                    else
                    {
                        // Outside SuperRecorderMode the media browser is disabled, because the VRM
                        // handles the storage.
                        CheckRecording(1, false);
                        UpdateEnableRecordingState();
                        m_gbBrowser.Enabled = false;
                    }
                }
                else
                {
                    UndoRadioButton();
                }
            }
        }

        private void m_rbtnUser_CheckedChanged(object sender, EventArgs e)
        {
            if (m_rbtnUser.Checked)
            {
                if (CheckStateChange(StorageList.ManagementMode.MANUAL))
                {
                    m_state = StorageList.ManagementMode.MANUAL;

                    SetChanged(true);
                    // Clears each row's recording info through ResetRecordingInfo before the boxes
                    // are opened for manual editing.
                    ResetRecording();
                    UpdateEnableRecordingState();
                    m_gbBrowser.Enabled = true;
                }
                else
                {
                    UndoRadioButton();
                }
            }
        }

        private void m_rbtnDualVRM_CheckedChanged(object sender, EventArgs e)
        {
            if (m_rbtnDualVRM.Checked)
            {
                if (CheckStateChange(StorageList.ManagementMode.DUAL_VRM))
                {
                    m_state = StorageList.ManagementMode.DUAL_VRM;

                    SetChanged(true);
                    // Both recordings are handled by VRMs here, so both are unchecked on all rows
                    // and the browser is disabled.
                    CheckRecording(1, false);
                    CheckRecording(2, false);
                    UpdateEnableRecordingState();
                    m_gbBrowser.Enabled = false;
                }
                else
                {
                    UndoRadioButton();
                }
            }
        }

        private void m_rbtnANR_CheckedChanged(object sender, EventArgs e)
        {
            if (m_rbtnANR.Checked)
            {
                if (CheckStateChange(StorageList.ManagementMode.VRM_ANR))
                {
                    m_state = StorageList.ManagementMode.VRM_ANR;

                    SetChanged(true);
                    // Recording 1 goes to the VRM. Recording 2 is the ANR target, which is
                    // auto-selected together with overwrite when the list holds exactly one row.
                    CheckRecording(1, false);
                    CheckOneSecondaryRecordingAndOverwrite();
                    UpdateEnableRecordingState();
                    m_gbBrowser.Enabled = true;
                }
                else
                {
                    UndoRadioButton();
                }
            }
        }

        /// <summary>
        /// Remove the selected disk from the managed storage list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_btnRemove_Click(object sender, EventArgs e)
        {
            // Rows that the device is formatting or migrating are kept and an error message is
            // shown. Every other selected row is removed and the page is marked changed.
            if (m_lstManagedStorage.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in m_lstManagedStorage.SelectedItems)
                {
                    if (item != null)
                    {
                        StorageListViewItem sItem = item as StorageListViewItem;
                        if (sItem != null)
                        {
                            if (sItem.Descriptor.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.FORMATING ||
                                sItem.Descriptor.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.MIGRATING)
                            {
                                TopMostMessageBox.Show(tr("Recording is active, the selected medium cannot be removed."),
                                    tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                continue;
                            }

                            m_lstManagedStorage.Items.Remove(item);
                            SetChanged(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add the selected disk to the managed storage list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_btnAdd_Click(object sender, EventArgs e)
        {
            // Adds from whichever browser tab is showing: the local tab adds by medium type, and
            // the iSCSI tab adds the selected LUN or managed-storage node.
            if (m_mediaTab.SelectedTab == m_tabLocalMedia)
                AddSelectedLocalDisk();
            else
                AddSelectedIscsiDisk();
            // In SuperRecorderMode a new row must follow the VRM mode rule: recording 1 unchecked
            // and recording 2 checked on every row.
            if (SuperRecorderMode)
            {
                CheckRecording(1, false);
                CheckRecording(2, true);
            }
        }

        private void m_mediaTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting the local tab re-reads the device's available local media;
            // OnAvailableStorageReadDone rebuilds m_treeLocal from the reply.
            if (m_mediaTab.SelectedTab == m_tabLocalMedia && m_storageList != null)
            {
                m_storageList.ReadAvailableStorageList();
            }
        }

        private void m_txtPasswdLcl_TextChanged(object sender, EventArgs e)
        {
            // Setting the box to the stored password, as the password reply does, leaves
            // m_iSCSIPasswordRequired null, so nothing is written on save.
            if (m_txtPasswdLcl.Text != m_iSCSIPasswordStored)
            {
                m_iSCSIPasswordRequired = m_txtPasswdLcl.Text;
                SetChanged(true);
            }
            else
            {
                m_iSCSIPasswordRequired = null;
            }

        }

        private void m_ctxFormat_Click(object sender, EventArgs e)
        {
            // Format flags may only change while no recording is running; ShowStopRecordingDialog
            // can stop the recordings on request.
            if (ShowStopRecordingDialog())
            {
                // Toggles from the tri-state set in Opening: an unchecked or indeterminate item
                // sets the flag on all selected rows, and a checked item clears it on all of them.
                bool check = m_ctxFormat.CheckState != CheckState.Checked;
                foreach (StorageListViewItem item in m_lstManagedStorage.SelectedItems)
                {
                    item.SetFormat(check);
                }
                SetChanged(true);
            }
        }

        private void m_ctxMigrate_Click(object sender, EventArgs e)
        {
            if (ShowStopRecordingDialog())
            {
                // Works like format: the new flag is the inverse of a fully checked state and is
                // applied to every selected row.
                bool check = m_ctxMigrate.CheckState != CheckState.Checked;
                foreach (StorageListViewItem item in m_lstManagedStorage.SelectedItems)
                {
                    item.SetMigrate(check);
                }
                SetChanged(true);
            }
        }

        void m_contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling on an empty selection keeps the menu closed. The enabled, visible and
            // check states below are reset at every opening.
            e.Cancel = m_lstManagedStorage.SelectedItems.Count == 0;
            m_ctxFormat.Enabled = m_ctxMigrate.Enabled = true;
            m_ctxMigrate.Visible = true;

            int formatState = 0;
            int migratingState = 0;
            foreach (StorageListViewItem item in m_lstManagedStorage.SelectedItems)
            {
                if (item.IsFormat())
                {
                    formatState++;
                }

                if (item.IsMigrate())
                {
                    migratingState++;
                }

                // One selected micro VRM row disables both actions for the whole selection.
                if (item.Descriptor.type == StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    m_ctxFormat.Enabled = m_ctxMigrate.Enabled = false;
                }

                // Migrate is hidden as soon as one selected medium neither needs formatting nor is
                // new. It is made visible again at the start of each opening.
                if (!item.Descriptor.fsSpan.RequiresFormatting() && !item.Descriptor.newlyAdd)
                {
                    m_ctxMigrate.Visible = false;
                }
            }

            #region Enable Menu Items
            // The check marks summarize the selection: all rows flagged gives checked, none gives
            // unchecked, and a mix gives indeterminate. Example: three selected rows, two of them
            // marked for format, show Format as indeterminate.
            if (formatState == m_lstManagedStorage.SelectedItems.Count)
            {
                m_ctxFormat.CheckState = CheckState.Checked;
            }
            else if (formatState == 0)
            {
                m_ctxFormat.CheckState = CheckState.Unchecked;
            }
            else
            {
                m_ctxFormat.CheckState = CheckState.Indeterminate;
            }

            if (migratingState == m_lstManagedStorage.SelectedItems.Count)
            {
                m_ctxMigrate.CheckState = CheckState.Checked;
            }
            else if (migratingState == 0)
            {
                m_ctxMigrate.CheckState = CheckState.Unchecked;
            }
            else
            {
                m_ctxMigrate.CheckState = CheckState.Indeterminate;
            }
            #endregion
        }

        private void UpdateEnableRecordingState()
        {

            // This may first switch on the secondary recording for cameras, which changes the
            // m_showSecondaryRec value used below.
            UpdateANRforNBCCamera();

            // Which recording boxes can be edited in each mode: manual allows both, with recording
            // 2 only when shown; VRM and VRM with ANR allow only recording 2 when shown; Dual VRM
            // allows none.
            switch (m_state)
            {
                case StorageList.ManagementMode.DUAL_VRM:
                    EnableRecording(1, false);
                    EnableRecording(2, false);
                    break;
                case StorageList.ManagementMode.MANUAL:
                    EnableRecording(1, true);
                    EnableRecording(2, m_showSecondaryRec);
                    break;
                case StorageList.ManagementMode.VRM:
                    EnableRecording(1, false);
                    EnableRecording(2, m_showSecondaryRec);
                    break;
                case StorageList.ManagementMode.VRM_ANR:
                    EnableRecording(1, false);
                    EnableRecording(2, m_showSecondaryRec);
                    break;
            }

            // The list is owner drawn, so changes to the checkbox state need a repaint.
            m_lstManagedStorage.Invalidate();
        }

        private bool CheckStateChange(StorageList.ManagementMode newState)
        {
            string msg = string.Empty;
            // The mode reply checks a radio button while loading; accepting without checks there
            // avoids dialogs for the device's own stored state.
            if (!m_inited)
            {
                return true;
            }
            bool rslt = IsStateValid(ref msg, newState);
            // IsStateValid returns an error message together with false, and a warning together
            // with true. A warning is confirmed with OK/Cancel. An empty message with false, after
            // a declined stop of the recordings, rejects the change silently.
            if (msg != string.Empty)
            {
                if (!rslt)
                {
                    TopMostMessageBox.Show(msg, tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else
                {
                    DialogResult dlgRslt = TopMostMessageBox.Show(msg, tr("Warning"),
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                    rslt = (dlgRslt == DialogResult.OK);
                }
            }
            return rslt;
        }

        private bool ShowStopRecordingDialog()
        {
            // Returns true when nothing is recording, or when the user agrees to stop; the
            // recordings are then stopped right here. Answering No returns false and leaves the
            // recordings running.
            if (m_device.RecordingManager.RecordingRunning())
            {
                DialogResult rslt = TopMostMessageBox.Show(tr("This setting can only be changed when no recording is active.") +
                    "\n" + tr("Do you want to stop the recording now?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (rslt == DialogResult.Yes)
                {
                    m_device.RecordingManager.StopRecordings();
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if the configuration is valid.
        /// </summary>
        /// <returns></returns>
        public bool IsConfValid()
        {
            // Only the manual and ANR modes are checked; the VRM and Dual VRM modes always pass.
            switch (m_state)
            {
                // Manual mode with no row checked for recording 1 is allowed only after the user
                // confirms.
                case StorageList.ManagementMode.MANUAL:
                    int sCount = 0;
                    for (int i = 0; i < m_lstManagedStorage.Items.Count; i++)
                    {
                        StorageListViewItem sItem = m_lstManagedStorage.Items[i] as StorageListViewItem;
                        if (sItem != null)
                        {
                            if (sItem.IsChecked(1))
                            {
                                sCount++;
                            }
                        }
                    }
                    if (sCount == 0)
                    {
                        DialogResult result = TopMostMessageBox.Show(tr("No primary recording is active.") +
                            "\n" + tr("Do you really want to proceed?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (result == DialogResult.No)
                        {
                            return false;
                        }
                    }
                    break;
                // ANR needs exactly one row checked for recording 2. If the mode is unchanged from
                // the stored one and any row is marked for format, the user must also confirm the
                // format.
                case StorageList.ManagementMode.VRM_ANR:
                    int secondaryRecCount = 0;
                    bool hasFormatSecondary = false;
                    for (int i = 0; i < m_lstManagedStorage.Items.Count; i++)
                    {
                        StorageListViewItem sItem = m_lstManagedStorage.Items[i] as StorageListViewItem;
                        if (sItem != null)
                        {
                            if (sItem.IsFormat() && m_state == m_stateStored)
                            {
                                hasFormatSecondary = true;
                            }

                            if (sItem.IsChecked(2))
                            {
                                secondaryRecCount++;
                            }
                        }
                    }
                    if (secondaryRecCount != 1)
                    {
                        TopMostMessageBox.Show(tr("Activate exactly one secondary recording. Otherwise ANR will not work."), tr("Error"),
                            MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        return false;
                    }
                    else
                    {
                        if (hasFormatSecondary)
                        {
                            DialogResult result = TopMostMessageBox.Show(tr("Formatting of secondary recordings will lead to unpredictable behaviour.") +
                                "\n" + tr("Do you really want to proceed?"), tr("Warning"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            return (result == DialogResult.Yes);
                        }
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Check if the given state may be activated.
        /// </summary>
        /// <param name="msg"> reference on message "Error" or "Warning" if applicable</param>
        /// <param name="state">The new state to check.</param>
        /// <returns></returns>
        public bool IsStateValid(ref string msg, StorageList.ManagementMode state)
        {
            // Going back to the stored mode is always allowed without a prompt. Any other mode
            // first requires that no recording is running.
            msg = string.Empty;
            if (state == m_stateStored)
            {
                return true;
            }

            if (!ShowStopRecordingDialog())
            {
                return false;
            }

            switch (state)
            {
                case StorageList.ManagementMode.MANUAL:
                    return true;

                // Dual VRM and VRM show a warning only when leaving manual mode while rows are
                // already checked for the affected recordings.
                case StorageList.ManagementMode.DUAL_VRM:
                    if (IsManuallyConfigured(2) || IsManuallyConfigured(1))
                    {
                        if (m_state == StorageList.ManagementMode.MANUAL)
                            msg = tr("Recording settings will be overwritten by VRM.");
                    }
                    return true;

                case StorageList.ManagementMode.VRM:
                    if (IsManuallyConfigured(1) && m_state == StorageList.ManagementMode.MANUAL)
                        msg = tr("Settings for Recording 1 will be overwritten by VRM.");
                    return true;

                // ANR always warns that the recording 2 profiles will be overwritten, which
                // MirrorRecordingProfiles does on save. It adds the recording 1 note when leaving
                // manual mode with recording 1 configured.
                case StorageList.ManagementMode.VRM_ANR:
                    msg = tr("Recording profiles for Recording 2 will be overwritten.");
                    if (IsManuallyConfigured(1) && m_state == StorageList.ManagementMode.MANUAL)
                        msg += "\n" + tr("Recording 1 will be managed by VRM.");
                    return true;
            }

            // Reached only for a mode value outside the four handled ones.
            return false;
        }

        /// <summary>
        /// Check if the given recording is manually configured.
        /// </summary>
        /// <param name="recording"></param>
        /// <returns></returns>
        public bool IsManuallyConfigured(ushort recording)
        {
            // True as soon as any row has the given recording checked.
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null && sItem.IsChecked(recording))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enable the specified recording.
        /// </summary>
        /// <param name="recording"></param>
        public void EnableRecording(ushort recording, bool enable)
        {
            // Changes only whether the boxes can be edited, not their checked state.
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null)
                {
                    sItem.UserEnableRecordingBoxes(recording, enable);
                }
            }
        }

        /// <summary>
        /// Checks the specified recording.
        /// </summary>
        /// <param name="recording"></param>
        /// <param name="check"></param>
        public void CheckRecording(ushort recording, bool check)
        {
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null)
                {
                    sItem.CheckRecordingBoxes(recording, check);
                }
            }
        }

        /// <summary>
        /// Auto set the check state and the overwrite flag if there is only one item in the list.
        /// </summary>
        public void CheckOneSecondaryRecordingAndOverwrite()
        {
            // Does nothing unless the list holds exactly one row. That row then gets recording 2,
            // and the recording 2 overwrite box is checked.
            if (m_lstManagedStorage.Items.Count != 1)
            {
                return;
            }
            StorageListViewItem sItem = m_lstManagedStorage.Items[0] as StorageListViewItem;
            sItem.CheckRecordingBoxes(2, true);
            m_chkOverRec2.Checked = true;
        }

        /// <summary>
        /// Check all local disks and remove iSCSI checks.
        /// </summary>
        /// <param name="recording"></param>
        /// <param name="check"></param>
        public void CheckLocalRecording(ushort recording, bool check)
        {
            // Local rows, judged against m_devIp, get the requested state. When checking,
            // non-local rows are unchecked so the recording stays on local media. When unchecking,
            // non-local rows are left as they are.
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null)
                {
                    if (sItem.IsLocalStorage(m_devIp))
                    {
                        sItem.CheckRecordingBoxes(recording, check);
                    }
                    else if (check)
                    {
                        sItem.CheckRecordingBoxes(recording, false);
                    }
                }
            }
        }

        /// <summary>
        /// Reset the information of recordings found on the associated device.
        /// </summary>
        public void ResetRecording()
        {
            // Clears the recording info of every row; the switch to manual mode calls this.
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null)
                {
                    sItem.ResetRecordingInfo();
                }
            }
        }

        /// <summary>
        /// Check if the storage device has to be formated and return an appropriate action.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="silent"></param>
        /// <returns></returns>
        public static StorageList.StorageDescriptor.SpanManager HandleFormatting(StorageList.StorageDescriptor desc, bool silent, IWin32Window owner)
        {
            // Decides the span manager action for a medium. A medium that needs neither formatting
            // nor migration, or that already has a format or migration scheduled, returns ON.
            // Silent calls pick FORMAT_AND_START, or MIGRATE_AND_START when an old file system is
            // found. Otherwise the user is asked, at most once per pending descriptor.
            bool hasOldFs = desc.fsSpan.RequiresMigration();
            if (desc.fsSpan.RequiresFormatting() || hasOldFs)
            {
                if (desc.spanManager != StorageList.StorageDescriptor.SpanManager.FORMAT_AND_START &&
                    desc.spanManager != StorageList.StorageDescriptor.SpanManager.MIGRATE_AND_START)
                {
                    if (!silent)
                    {
                        // A dialog for this descriptor is already pending, so no second one opens
                        // and OFF is returned.
                        if (m_updateManagedStorageList_StorageDescriptor.Contains(desc))
                        {
                            return StorageList.StorageDescriptor.SpanManager.OFF;
                        }
                        else
                        {
                            m_updateManagedStorageList_StorageDescriptor.Add(desc);

                            DialogResult result = DialogResult.None;
                            // Relabels the buttons. With YesNoCancel, Yes shows Migrate and No
                            // shows Format; with OKCancel, OK shows Format. Migrate is offered
                            // only when an old file system was found.
                            Dictionary<DialogResult, string> dlgDic = new Dictionary<DialogResult, string>()
                                {
                                    {DialogResult.No, tr("Format")},
                                    {DialogResult.OK, tr("Format")},
                                    {DialogResult.Yes, tr("Migrate")}
                                };
                            MessageBoxButtons buttons = hasOldFs ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.OKCancel;

                            string msg = string.Format(tr("No matching file system was found on the following target: {0}."), desc) + "\n\n";

                            if (hasOldFs)
                            {
                                msg += tr("Click 'Migrate' to migrate recordings that have been made with firmware versions older 4.0.") + "\n";
                            }

                            msg += tr("Click 'Format' to delete the medium.") + "\n";
                            msg += tr("Click 'Cancel' to leave the medium unchanged.");

                            result = TopMostMessageBox.Show(msg, tr("File System Error"), buttons, dlgDic, MessageBoxIcon.Warning);

                            // Each answer removes the descriptor from the pending set before
                            // returning, so a later call can ask again.
                            if (result == DialogResult.Yes)
                            {
                                TopMostMessageBox.Show(tr("Disks will be migrated when you click 'Save'."), tr("Information"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                                if (m_updateManagedStorageList_StorageDescriptor.Contains(desc))
                                {
                                    m_updateManagedStorageList_StorageDescriptor.Remove(desc);
                                }

                                return StorageList.StorageDescriptor.SpanManager.MIGRATE_AND_START;
                            }
                            else if (result == DialogResult.OK || result == DialogResult.No)
                            {
                                TopMostMessageBox.Show(tr("Disks will be formatted when you click 'Save'."),
                                    tr("Information"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                                if (m_updateManagedStorageList_StorageDescriptor.Contains(desc))
                                {
                                    m_updateManagedStorageList_StorageDescriptor.Remove(desc);
                                }

                                return StorageList.StorageDescriptor.SpanManager.FORMAT_AND_START;
                            }
                            else if (result == DialogResult.Cancel)
                            {
                                if (m_updateManagedStorageList_StorageDescriptor.Contains(desc))
                                {
                                    m_updateManagedStorageList_StorageDescriptor.Remove(desc);
                                }

                                return StorageList.StorageDescriptor.SpanManager.OFF;
                            }
                        }
                    }
                    else
                    {
                        // Silent path: no dialog, so the pending entry is cleared and the action
                        // follows from the file-system state alone.
                        if (m_updateManagedStorageList_StorageDescriptor.Contains(desc))
                        {
                            m_updateManagedStorageList_StorageDescriptor.Remove(desc);
                        }

                        if (!hasOldFs)
                        {
                            return StorageList.StorageDescriptor.SpanManager.FORMAT_AND_START;
                        }
                        else
                        {
                            return StorageList.StorageDescriptor.SpanManager.MIGRATE_AND_START;
                        }
                    }
                }
            }

            // No action is needed; any pending entry left over is cleared as well.
            if (m_updateManagedStorageList_StorageDescriptor.Contains(desc))
            {
                m_updateManagedStorageList_StorageDescriptor.Remove(desc);
            }
            return StorageList.StorageDescriptor.SpanManager.ON;
        }

        /// <summary>
        /// Read specified range of iscsi luns.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_btnReadIscsi_Click(object sender, EventArgs e)
        {
            uint ip = 0;
            if (m_txtIscsiIP.IsValid() && m_txtIscsiIP.Text.Length > 0)
            {
                ip = NetUtil.GetIpAddressInt(m_txtIscsiIP.Text);
            }
            if (ip == 0)
            {
                TopMostMessageBox.Show(tr("Invalid iSCSI IP address."), tr("Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // The tree takes selections only when the address is neither this device's own address
            // nor 0x7F000001, the fixed value LoadValuesS1 gives m_devIp for IPv6 devices.
            m_treeIscsi.Enabled = ip != m_devIp && ip != 0x7F000001u;
            // The Read button stays disabled until discovery reports back; both
            // d_DiscoveryFinished overloads re-enable it.
            m_btnReadIscsi.Enabled = false;

            IDevice device = DeviceManager.GetDeviceByIpAddress(m_txtIscsiIP.Text);


            // Addresses of known micro VRM devices are browsed through MicroVrmDevice, and all
            // others through plain iSCSI discovery. Each reports to the matching
            // d_DiscoveryFinished overload.
            if (device == null || !MicroVrmDevice.IsMicroVrm(device))
            {
                SM_IscsiDevice d = new SM_IscsiDevice(this.m_device);
                d.DiscoveryFinished += new SM_IscsiDevice.DiscoveryFinishedHandler(d_DiscoveryFinished);
                // The auth settings read at load time are passed only for firmware passing the
                // 0x450 test, the same condition under which they were read.
                if (m_fwVersionBe450)
                {
                    d.ConfIscsiAuth = m_confIscsiAuth;
                }
                d.Discover(this.m_txtIscsiIP.Text, this.m_txtPasswd.Text);
            }
            else
            {
                MicroVrmDevice d = new MicroVrmDevice(this.m_device, this);
                d.DiscoveryFinished += new MicroVrmDevice.DiscoveryFinishedHandler(this.d_DiscoveryFinished);
                d.Discover(this.m_txtIscsiIP.Text, this.m_txtPasswd.Text);
            }
        }

        /// <summary>
        /// Discovery result for a micro VRM. It can arrive on another thread, so the tree updates
        /// go through BeginInvoke, each guarded against a missing or frozen parent.
        /// </summary>
        private void d_DiscoveryFinished(SM_IscsiDevice.DiscoveryState success, MicroVrmDevice device)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            if (success == SM_IscsiDevice.DiscoveryState.OK)
            {
                EventHandler newhandler = delegate
                {
                    this.m_treeIscsi.Nodes.Clear();

                    // Each descriptor becomes an IDX node with one LUN child tagged with that
                    // descriptor. AddSelectedIscsiDisk treats a descriptor tag as the micro VRM
                    // path.
                    if (device.Storage.Count > 0)
                    {
                        TreeNode iscsiNode = new TreeNode(device.Storage[0].IpAddress + " - " + tr("BVIP iSCSI"));
                        iscsiNode.Tag = device;
                        this.m_treeIscsi.Nodes.Add(iscsiNode);

                        foreach (StorageList.StorageDescriptor ldesc in device.Storage)
                        {
                            TreeNode lunNode = new TreeNode("IDX " + ldesc.targetIdx.ToString() + " - " + tr("Managed storage"));
                            TreeNode lun = new TreeNode("LUN " + ldesc.lun.ToString() +
                                " - " + StorageList.StorageDescriptor.ToShortString(ldesc.type) +
                                " - " + ldesc.ToStatusString());
                            lun.Tag = ldesc;
                            lunNode.Nodes.Add(lun);
                            iscsiNode.Nodes.Add(lunNode);
                        }
                    }
                    else
                    {
                        // An empty result leaves a single text node and disables the tree, so
                        // nothing can be added from it.
                        TreeNode emptyNode = new TreeNode(tr("No storage available"));
                        this.m_treeIscsi.Nodes.Add(emptyNode);
                        this.m_treeIscsi.Enabled = false;
                    }
                    this.m_treeIscsi.Refresh();
                    this.m_treeIscsi.ExpandAll();

                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.m_treeIscsi.BeginInvoke(newhandler);
            }
            else
            {
                // On error the tree is replaced by one message node; PROTECTED and WRONGPWD get
                // their own texts.
                EventHandler newhandler = delegate
                {
                    String message = tr("Could not read device storage list.");
                    if (success == SM_IscsiDevice.DiscoveryState.PROTECTED)
                        message = tr("Device is password protected.");
                    if (success == SM_IscsiDevice.DiscoveryState.WRONGPWD)
                        message = tr("Wrong password.");
                    TreeNode errorNode = new TreeNode(message);

                    this.m_treeIscsi.Nodes.Clear();
                    this.m_treeIscsi.Nodes.Add(errorNode);
                    this.m_treeIscsi.Refresh();
                    this.m_treeIscsi.ExpandAll();
                    this.m_treeIscsi.Enabled = false;
                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.m_treeIscsi.BeginInvoke(newhandler);
            }
            // Re-enables the Read button after either outcome.
            EventHandler newhandler2 = delegate
            {
                m_btnReadIscsi.Enabled = true;
            };
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            this.BeginInvoke(newhandler2);
        }

        /// <summary>
        /// Result of plain iSCSI discovery, with the same threading as the micro VRM overload.
        /// </summary>
        private void d_DiscoveryFinished(SM_IscsiDevice.DiscoveryState success, SM_IscsiDevice d)
        {
            if (success == SM_IscsiDevice.DiscoveryState.OK)
            {
                EventHandler newhandler = delegate
                {
                    this.m_treeIscsi.Nodes.Clear();

                    // Check if the iSCSI is already managed by VRM if the associated device is a server.
                    ISystemConfig sc = GetSystemConfigBySCDeviceUrlID(m_device.URL.ID);
                    // This check applies only when the system config holding this device is a
                    // server. The tree is then disabled, so no LUN of that iSCSI device can be
                    // added.
                    if (sc != null && sc.Type == SCDBType.Server &&
                        StorageList.StorageDescriptor.IsIscsiInSystem(d.ToString(), m_device))
                    {
                        TreeNode errorNode2 = new TreeNode(tr("The iSCSI device is managed by VRM."));
                        this.m_treeIscsi.Nodes.Clear();
                        this.m_treeIscsi.Nodes.Add(errorNode2);
                        this.m_treeIscsi.Refresh();
                        this.m_treeIscsi.ExpandAll();
                        this.m_treeIscsi.Enabled = false;
                        return;
                    }

                    // Continue with iSCSI unmanaged by VRM as usual.
                    TreeNode iscsiNode = new TreeNode(d.ToString());
                    iscsiNode.Tag = d;
                    this.m_treeIscsi.Nodes.Add(iscsiNode);

                    // A target node lists its LUNs when its state is OK; otherwise a single child
                    // names the state. LUN nodes carry the IscsiLun that AddSelectedIscsiDisk
                    // expects.
                    foreach (SM_IscsiDevice.SM_IscsiTarget t in d.Targets)
                    {
                        TreeNode targetNode = new TreeNode(t.ToString());
                        targetNode.Tag = t;
                        iscsiNode.Nodes.Add(targetNode);
                        if (t.State == SM_IscsiDevice.SM_IscsiTarget.TargetState.OK)
                        {
                            foreach (SM_IscsiDevice.IscsiLun lun in t.Luns)
                            {
                                TreeNode lunNode = new TreeNode(lun.ToString());
                                lunNode.Tag = lun;
                                targetNode.Nodes.Add(lunNode);
                            }
                        }
                        else
                        {
                            targetNode.Nodes.Add(new TreeNode(t.State.ToString()));
                        }
                    }
                    this.m_treeIscsi.Refresh();
                    this.m_treeIscsi.ExpandAll();
                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.m_treeIscsi.BeginInvoke(newhandler);
            }
            else
            {
                // Failure replaces the tree with one message node and disables it; PROTECTED gets
                // its own text.
                EventHandler newhandler = delegate
                {
                    String message = tr("Could not read iSCSI device.");
                    if (success == SM_IscsiDevice.DiscoveryState.PROTECTED)
                        message = tr("iSCSI device is password protected.");
                    TreeNode errorNode = new TreeNode(message);

                    this.m_treeIscsi.Nodes.Clear();
                    this.m_treeIscsi.Nodes.Add(errorNode);
                    this.m_treeIscsi.Refresh();
                    this.m_treeIscsi.ExpandAll();
                    this.m_treeIscsi.Enabled = false;
                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.m_treeIscsi.BeginInvoke(newhandler);
            }
            EventHandler newhandler2 = delegate
            {
                m_btnReadIscsi.Enabled = true;
            };
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            this.BeginInvoke(newhandler2);
        }

        #region Config
        /// <summary>
        /// Show the secondary recording checkbox for all devices if true.
        /// </summary>
        public bool ShowSecondaryRecording
        {
            // Setting the property runs UpdateANRforNBCCamera again, which may force the value
            // back to true for cameras.
            get { return m_showSecondaryRec; }
            set { m_showSecondaryRec = value; UpdateANRforNBCCamera(); }
        }

        /// <summary>
        /// Set specific UI for camera devices with newer firmware.
        /// </summary>
        private void UpdateANRforNBCCamera()
        {
            // Cameras with SWVersionInt of at least 1040 always show recording 2. The column is
            // added back, and the overwrite box is shown unless the firmware passed the 0x560
            // test.
            if (m_device != null)
            {
                DeviceTypeInfo typeInfo = m_device.TypeInfo;
                bool isNbc = typeInfo.FeatureSet.HasFlag(DeviceFeature.Camera);
                bool isFwVersionSupported = m_device.SWVersionInt >= 1040;
                if (isNbc && isFwVersionSupported)
                {
                    if (!m_showSecondaryRec)
                    {
                        if (!m_lstManagedStorage.Columns.Contains(m_colRec2))
                        {
                            m_lstManagedStorage.Columns.Add(m_colRec2);
                        }

                        if (!m_fwVersionBe560)
                        {
                            m_chkOverRec2.Visible = true;
                        }
                    }
                    m_showSecondaryRec = true;
                }
            }
            // With recording 2 hidden, ANR mode still needs it on local media. An SD medium is
            // added when none is listed, the device reported storage, and the stored mode was not
            // ANR. Local rows then get recording 2 and overwrite. In other modes the column and
            // the local recording 2 checks are removed.
            if (!m_showSecondaryRec)
            {
                if (m_state == StorageList.ManagementMode.VRM_ANR)
                {
                    bool hasSecondaryRec = false;
                    foreach (ListViewItem item in m_lstManagedStorage.Items)
                    {
                        StorageListViewItem sItem = item as StorageListViewItem;
                        if (sItem != null && sItem.Descriptor.type == StorageList.StorageDescriptor.StorageType.SD)
                        {
                            hasSecondaryRec = true;
                            break;
                        }
                    }
                    if (!hasSecondaryRec && m_storageList.Storage != null && m_stateStored != StorageList.ManagementMode.VRM_ANR)
                    {
                        AddLocalDisk(StorageList.StorageDescriptor.StorageType.SD, StorageList.StorageDescriptor.SpanManager.ON);
                    }
                    if (!m_lstManagedStorage.Columns.Contains(m_colRec2))
                    {
                        m_lstManagedStorage.Columns.Add(m_colRec2);
                    }
                    CheckLocalRecording(2, true);
                    if (!m_fwVersionBe560)
                    {
                        m_chkOverRec2.Visible = true;
                        m_chkOverRec2.Checked = true;
                    }
                }
                else
                {
                    if (m_lstManagedStorage.Columns.Contains(m_colRec2))
                    {
                        m_lstManagedStorage.Columns.Remove(m_colRec2);
                    }
                    CheckLocalRecording(2, false);
                    m_chkOverRec2.Visible = false;
                }
            }
        }

        private void SetChanged(object sender, EventArgs e)
        {
            // Changes to a row's checkbox (the sender is a StorageListViewItem) are forced through
            // even before loading completes; all other controls follow the normal rule.
            SetChanged(true, sender is StorageListViewItem);
        }

        public void SetChanged(bool changed)
        {
            SetChanged(changed, false);
        }

        public void SetChanged(bool changed, bool force)
        {
            // The flag is recorded only after loading while events are not ignored, unless forced.
            // Only true is passed on to the parent; false clears the local flag but never the
            // parent's IsValueChanged.
            if ((m_inited && !m_ignoreEvents) || force)
            {
                m_changedList = changed;
                if (m_changedList)
                    m_parent.IsValueChanged = true;
            }
        }

        private void AddSelectedIscsiDisk()
        {
            // The tag of the selected node decides the path. An IscsiLun is a plain iSCSI LUN. A
            // StorageDescriptor comes from a micro VRM and is converted to an IscsiLun for
            // comparison. Device, target and message nodes add nothing.
            TreeNode node = m_treeIscsi.SelectedNode;
            if (node != null)
            {
                SM_IscsiDevice.IscsiLun newLun = null;
                bool microVrm = false;
                if (node.Tag is SM_IscsiDevice.IscsiLun)
                    newLun = node.Tag as SM_IscsiDevice.IscsiLun;
                else if (node.Tag is StorageList.StorageDescriptor)
                {
                    newLun = MicroVrmDevice.CreateIscsiLunFromDescriptor(node.Tag as StorageList.StorageDescriptor);
                    microVrm = true;
                }
                if (newLun == null)
                    return;

                // Rejects duplicates and a third remote medium of the same kind. The counts are
                // tested after each row, so once two remote ISCSI rows are seen the count is 2 and
                // a further plain LUN is refused. Micro VRM rows are counted separately.
                int iscsiCount = 0;
                int microVrmCount = 0;
                foreach (ListViewItem item in m_lstManagedStorage.Items)
                {
                    StorageListViewItem sItem = item as StorageListViewItem;
                    if (sItem != null)
                    {
                        if (newLun.CompareTo(sItem.Descriptor))
                        {
                            System.Windows.Forms.MessageBox.Show(this, tr("Medium has already been added."), tr("Information"));
                            return;
                        }

                        if (!sItem.IsLocalStorage(m_devIp))
                        {
                            if (sItem.Descriptor.type == StorageList.StorageDescriptor.StorageType.ISCSI)
                            {
                                iscsiCount++;
                            }
                            else if (sItem.Descriptor.type == StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                            {
                                microVrmCount++;
                            }
                        }

                        if ((iscsiCount > 1 && !microVrm) || (microVrmCount > 1 && microVrm))
                        {
                            System.Windows.Forms.MessageBox.Show(this, tr("Only up to 2 iSCSI media can be added."), tr("Information"));
                            return;
                        }
                    }
                }

                // Every primary, non-backup server system config holding this device must find the
                // LUN unmanaged and not owned; otherwise the add is refused.
                IEnumerable<GenericContainer2<ISystemConfig, SCDevice>> systemConfigList =
                    SystemConfigCollection.GetSystemConfigAndSCDevice(m_device.URL.ID);

                foreach (var v2 in systemConfigList)
                {
                    if (v2.Value1.Type == SCDBType.Server && !v2.Value1.IsBackupServer)
                    {
                        if (!StorageList.StorageDescriptor.IsIscsiUnmanagedAndNotOwned(v2.Value1, newLun, m_device.URL.IpAddress))
                        {
                            System.Windows.Forms.MessageBox.Show(this, tr("The iSCSI device is managed by VRM."), tr("Information"));
                            return;
                        }
                    }
                }

                // A LUN the device already reports is added with its existing descriptor, and the
                // iSCSI password box becomes the password to write on save.
                SetChanged(true);
                foreach (StorageList.StorageDescriptor desc in m_storageList.Storage)
                {
                    if (newLun.CompareTo(desc))
                    {
                        m_lstManagedStorage.Items.Add(new StorageListViewItem(desc, true));
                        UpdateManagedStorageList(desc);
                        m_iSCSIPasswordRequired = m_txtPasswd.Text;
                        return;
                    }
                }
                // A locked LUN unknown to the device belongs to another association.
                // Declining the unlock aborts the add.
                if (!microVrm && newLun.State == SM_IscsiDevice.IscsiLun.LunState.LOCKED)
                {
                    String msg = tr("Click 'Yes' to unlock the current LUN and release the recordings association.") + "\n";
                    msg += tr("Click 'No' to leave the current LUN locked and keep the recordings association.") + "\n";
                    DialogResult result = TopMostMessageBox.Show(msg,
                        tr("Disconnection from Target LUN"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result == DialogResult.Yes)
                    {
                        // Yes sends ISCSI_REMOVE_DESC with the LUN written as address:target:lun
                        // text, and the reply goes to OnDeviceValueReceived. The add continues
                        // without waiting for that reply.
                        ValueOptions vo = m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived));
                        string iscsi = newLun.IpAddressString + ":" + newLun.TargetIdx.ToString() + ":" + newLun.LunId.ToString();
                        m_device.WriteDeviceValue(ISCSI_REMOVE_DESC, 0, iscsi, vo);
                    }
                    else
                    {
                        return;
                    }
                }

                // Builds a new descriptor for a plain LUN from its address, LUN id and target
                // index, with type ISCSI and status STARTING. A size in MB that parses fills a
                // single span; one that does not parse sets the span error to UNKNOWN.
                StorageList.StorageDescriptor newDesc = new StorageList.StorageDescriptor();
                if (!microVrm)
                {
                    newDesc.ipAddress = newLun.IpAddress;
                    newDesc.lun = newLun.LunId;
                    newDesc.targetIdx = (byte)newLun.TargetIdx;
                    newDesc.type = StorageList.StorageDescriptor.StorageType.ISCSI;
                    newDesc.mgrStatus = StorageList.StorageDescriptor.ManagerStatus.STARTING;
                    if (UInt32.TryParse(newLun.SizeMB, out newDesc.fsSpan.spanSize))
                    {
                        newDesc.fsSpan.spanCnt = 1;
                        newDesc.fsSpan.internalError = FsSpanReader.FsSpan.InternalErrorType.NO_ERROR;
                    }
                    else
                    {
                        newDesc.fsSpan.internalError = FsSpanReader.FsSpan.InternalErrorType.UNKNOWN;
                    }

                    // When fsSpan.Size is 0 a format is scheduled before start. A LUN status
                    // message containing the marker below overrides this with a migration.
                    if (newDesc.fsSpan.Size == 0)
                    {
                        newDesc.spanManager = StorageList.StorageDescriptor.SpanManager.FORMAT_AND_START;
                    }
                    else
                    {
                        newDesc.spanManager = StorageList.StorageDescriptor.SpanManager.ON;
                    }
                    
                    if (newLun.StatusMsg.Contains("ixdalin:unit"))
                    {
                        newDesc.spanManager = StorageList.StorageDescriptor.SpanManager.MIGRATE_AND_START;
                    }
                }
                else
                {
                    // A micro VRM medium reuses the tree's descriptor object itself and is forced
                    // to ON with the micro VRM type and status.
                    newDesc = node.Tag as StorageList.StorageDescriptor;
                    newDesc.spanManager = StorageList.StorageDescriptor.SpanManager.ON;
                    newDesc.type = StorageList.StorageDescriptor.StorageType._MICRO_VRM;
                    newDesc.mgrStatus = StorageList.StorageDescriptor.ManagerStatus._MICRO_VRM;
                }
                // Every new medium starts as newly added with LOCAL_ONLY export. Newly added rows
                // are skipped by the timer's span re-read and keep the Migrate menu item visible.
                newDesc.newlyAdd = true;
                newDesc.export = StorageList.StorageDescriptor.iSCSIExport.LOCAL_ONLY;
                m_lstManagedStorage.Items.Add(new StorageListViewItem(newDesc, m_state == StorageList.ManagementMode.MANUAL));

                UpdateManagedStorageList(newDesc);
                m_iSCSIPasswordRequired = m_txtPasswd.Text;
            }
        }

        private void AddSelectedLocalDisk()
        {
            TreeNode node = m_treeLocal.SelectedNode;
            // Only the children of the local storage node carry a storage type tag; the Parent
            // test skips the root.
            if (node != null && node.Parent != null)
            {
                StorageList.StorageDescriptor.StorageType type = (StorageList.StorageDescriptor.StorageType)node.Tag;
                AddLocalDisk(type, StorageList.StorageDescriptor.SpanManager.ON);
            }
        }

        /// <summary>
        /// Allows one row per storage type. A descriptor the device already reports for the type is
        /// reused. Otherwise a new one is created for the device itself, with address 0, target 0
        /// and LUN 1, iSCSI export enabled, and the given span manager state.
        /// </summary>
        public void AddLocalDisk(StorageList.StorageDescriptor.StorageType t, StorageList.StorageDescriptor.SpanManager state)
        {
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null && sItem.Descriptor.type == t)
                {
                    System.Windows.Forms.MessageBox.Show(this, tr("Medium has already been added."));
                    return;
                }
            }

            SetChanged(true);
            foreach (StorageList.StorageDescriptor desc in m_storageList.Storage)
            {
                if (desc.type == t)
                {
                    StorageListViewItem wItem = new StorageListViewItem(desc, true);
                    m_lstManagedStorage.Items.Add(wItem);
                    return;
                }
            }

            StorageList.StorageDescriptor sd = new StorageList.StorageDescriptor();
            sd.export = StorageList.StorageDescriptor.iSCSIExport.iSCSI_ENABLED;
            sd.type = t;
            sd.targetIdx = 0;
            sd.lun = 1;
            sd.ipAddress = 0;
            sd.mgrStatus = StorageList.StorageDescriptor.ManagerStatus.STARTING;
            sd.newlyAdd = true;
            sd.spanManager = state;
            m_lstManagedStorage.Items.Add(new StorageListViewItem(sd, m_state == StorageList.ManagementMode.MANUAL));
            UpdateManagedStorageList(sd);
        }

        /// <summary>
        /// Every 7000 ms the managed list is requested again; the reply is dropped while there are
        /// unsaved edits. Spans whose last read timed out or was not possible are read again,
        /// except on newly added rows that are not yet on the device.
        /// </summary>
        private void m_updateManagedList_Tick(object sender, EventArgs e)
        {
            m_storageList.UpdateManagedStorageList();
            foreach (StorageListViewItem sItem in m_lstManagedStorage.Items)
            {
                if (sItem.Descriptor.fsSpan.internalError == FsSpanReader.FsSpan.InternalErrorType.TIMEOUT ||
                    sItem.Descriptor.fsSpan.internalError == FsSpanReader.FsSpan.InternalErrorType.NOT_POSSIBLE)
                {
                    if (!sItem.Descriptor.newlyAdd)
                    {
                        m_fsSpanReader.ReadSpan(sItem.Descriptor);
                    }
                }
            }
        }

        /// <summary>
        /// A single descriptor changed on the device side, and the row update is moved to the UI
        /// thread. The sender test drops events from the StorageList of an earlier load.
        /// </summary>
        private void OnManagedStorageChanged(StorageList sender, StorageList.StorageDescriptor storage)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze || sender != m_storageList)
            {
                return;
            }


            EventHandler newhandler = delegate
            {
                if (sender == m_storageList)
                    UpdateManagedStorageList(storage);
            };
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            this.m_lstManagedStorage.BeginInvoke(newhandler);
        }

        /// <summary>
        /// Refreshes the edit state of all boxes, then walks the rows, hiding the recording
        /// checkboxes for device types that have none. It updates the row holding this exact
        /// descriptor object, stops there and returns true. Rows after that one are not visited.
        /// False means no row holds the descriptor.
        /// </summary>
        private bool UpdateManagedStorageList(StorageList.StorageDescriptor storage)
        {
            UpdateEnableRecordingState();
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null)
                {
                    if (m_device != null)
                    {
                        switch (m_device.Type)
                        {
                            case DeviceType.DIVAR_IP:
                            case DeviceType.AUTODOME_POE:
                            case DeviceType.DIVAR_650_POE:
                                sItem.CheckBoxRec1.Visible = false;
                                sItem.CheckBoxRec2.Visible = false;
                                break;
                            case DeviceType.ENCODER:
                                sItem.CheckBoxRec2.Visible = false;
                                break;
                        }
                    }

                    if (sItem.Descriptor == storage)
                    {
                        sItem.Update();
                        return true;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// The managed list reply. It is dropped when the user has unsaved edits outside remote
        /// mode, when the page is frozen, or when it comes from an earlier load's StorageList.
        /// </summary>
        private void OnManagedStorageReadDone(StorageList sender, bool success, StorageList.StorageDescriptor[] storage)
        {
            if ((m_changedList && !m_remoteCtrl) || m_parent == null || m_parent.State == ControlState.Freeze || sender != m_storageList)
            {
                return;
            }

            if (success)
            {

                EventHandler newhandler = delegate
                {
                    if (sender != m_storageList)
                    {
                        return;
                    }
                    // Rebuilds all rows from the device list. Rows start disabled and become
                    // editable in OnReadRecInfoReadDone once the recording assignments are known.
                    m_lstManagedStorage.Items.Clear();
                    foreach (StorageList.StorageDescriptor desc in storage)
                    {
                        StorageListViewItem item = new StorageListViewItem(desc, false);
                        if (m_remoteCtrl)
                            item.SetSilent();
                        item.SetCheckChangedHandler(new EventHandler(this.SetChanged));
                        item.Enable(false);
                        // Each span read counts as one more value to load; OnFsSpanReadDone
                        // answers it.
                        if (m_readSpans)
                        {
                            m_valuesToLoad++;
                            m_fsSpanReader.ReadSpan(desc);
                        }
                        m_lstManagedStorage.Items.Add(item);
                        UpdateManagedStorageList(desc);
                    }
                    m_lstManagedStorage.Refresh();

                    // Requests the span data for both recordings, and each reply counts once. The
                    // CheckValuesReceived below counts this list reply itself.
                    m_valuesToLoad++;
                    m_manager.ReadRecSpanData(1);
                    m_valuesToLoad++;
                    m_manager.ReadRecSpanData(2);
                    CheckValuesReceived();


                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.m_lstManagedStorage.BeginInvoke(newhandler);
            }
            else
            {
                // A failed read raises the error flag only while loading; failures of later
                // refreshes are ignored.
                if (!m_inited)
                    this.InvokeRWError();
            }

        }

        /// <summary>
        /// Span read reply, which refreshes the row. Micro VRM descriptors are not counted, because
        /// their span reads, started in OnReadRecInfoReadDone, never raised m_valuesToLoad.
        /// </summary>
        private void OnFsSpanReadDone(FsSpanReader sender, bool success, StorageList.StorageDescriptor desc)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze || sender != m_fsSpanReader)
            {
                return;
            }

            EventHandler newhandler = delegate
            {
                if (sender != m_fsSpanReader)
                {
                    return;
                }
                UpdateManagedStorageList(desc);
                if (desc.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    CheckValuesReceived();
                }
            };
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            this.BeginInvoke(newhandler);
        }

        /// <summary>
        /// Recording span reply for recording rec. An empty list still counts as received.
        /// </summary>
        private void OnReadRecInfoReadDone(RecSpanManager sender, bool success, RecSpanManager.RecSpanMgrData[] spans, UInt16 rec, IDevice device)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze || sender != m_manager)
            {
                return;
            }
            if (success)
            {
                EventHandler newhandler = delegate
                {
                    if (sender != m_manager)
                    {
                        return;
                    }
                    if (spans.Length == 0)
                    {
                        CheckValuesReceived();
                        return;
                    }
                    // The overwrite boxes follow the flag of the first span only while loading, so
                    // later replies cannot override the user's choice.
                    if (!m_inited)
                    {
                        if (rec == 1)
                        {
                            m_chkOverRec1.Checked = (spans[0].flags & RecSpanManager.RecSpanMgrData.Flags.OVERWRITE_OLDEST_RECORDINGS) != 0;
                        }
                        else if (rec == 2)
                        {
                            m_chkOverRec2.Checked = (spans[0].flags & RecSpanManager.RecSpanMgrData.Flags.OVERWRITE_OLDEST_RECORDINGS) != 0;
                        }
                    }
                    // Rows disabled by OnManagedStorageReadDone become editable once a recording
                    // span reply arrives.
                    foreach (StorageListViewItem item in m_lstManagedStorage.Items)
                    {
                        item.Enable(true);
                    }
                    // Each span marks the row that matches it, compared against the device
                    // address, as assigned to its recording. A span with no matching row comes
                    // from storage outside the device list. It is added as a micro VRM row, and
                    // its span read is not counted.
                    foreach (RecSpanManager.RecSpanMgrData sp in spans)
                    {
                        bool found = false;

                        foreach (StorageListViewItem item in m_lstManagedStorage.Items)
                        {
                            if (sp.CompareTo(item.Descriptor, m_devIp))
                            {
                                item.InitiateRecordingBoxes(sp.recording, true);
                                item.Update();
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            StorageList.StorageDescriptor desc = StorageList.StorageDescriptor.CreateMicroVrmDescriptor(sp);
                            StorageListViewItem item = new StorageListViewItem(desc, false);
                            item.SetCheckChangedHandler(new EventHandler(this.SetChanged));
                            item.InitiateRecordingBoxes(sp.recording, true);
                            item.Update();
                            if (m_readSpans)
                            {
                                m_fsSpanReader.ReadSpan(desc);
                            }
                            m_lstManagedStorage.Items.Add(item);
                            UpdateManagedStorageList(desc);
                        }
                    }
                    UpdateEnableRecordingState();

                    CheckValuesReceived();

                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.BeginInvoke(newhandler);
            }
            else
                InvokeRWError();
        }

        /// <summary>
        /// Reply listing the available local media. In remote mode it counts toward loading;
        /// outside remote mode it only rebuilds the tree.
        /// </summary>
        private void OnAvailableStorageReadDone(StorageList sender, bool success, StorageList.StorageDescriptor.StorageType[] storage)

        {
            if (m_parent == null || m_parent.State == ControlState.Freeze || sender != m_storageList)
            {
                return;
            }
            if (success)
            {
                // In remote mode an empty reply leaves the tree unchanged and only counts toward
                // loading.
                if (m_remoteCtrl && storage.Length == 0)
                {
                    EventHandler newhandler = delegate
                    {
                        if (sender == m_storageList)
                            CheckValuesReceived();
                    };
                    if (m_parent == null || m_parent.State == ControlState.Freeze)
                    {
                        return;
                    }
                    this.BeginInvoke(newhandler);
                }
                else
                {
                    EventHandler newhandler = delegate
                    {
                        // Builds one root node with a child for each local medium type, tagged
                        // with the type for AddSelectedLocalDisk. With no children the root text
                        // says that no media were found.
                        TreeNode localStorageNode = new TreeNode(tr("Local storage"));
                        foreach (StorageList.StorageDescriptor.StorageType t in storage)
                        {
                            if (t != StorageList.StorageDescriptor.StorageType.ISCSI) // ISCSI is not local.
                            {
                                TreeNode node = new TreeNode(StorageList.StorageDescriptor.ToShortString(t));
                                node.Tag = t;
                                localStorageNode.Nodes.Add(node);
                            }
                        }
                        if (localStorageNode.Nodes.Count == 0)
                            localStorageNode.Text = tr("No local storage media found.");

                        this.m_treeLocal.Nodes.Clear();
                        this.m_treeLocal.Nodes.Add(localStorageNode);
                        this.m_treeLocal.Refresh();
                        this.m_treeLocal.ExpandAll();
                        if (m_remoteCtrl)
                            CheckValuesReceived();
                    };
                    if (m_parent == null || m_parent.State == ControlState.Freeze)
                    {
                        return;
                    }
                    this.m_treeLocal.BeginInvoke(newhandler);
                }
            }
            else
            {
                // A failed read shows a no-media message and is not counted toward loading.
                EventHandler newhandler = delegate
                {
                    TreeNode localStorageNode = new TreeNode(tr("No local storage media found."));

                    this.m_treeLocal.Nodes.Clear();
                    this.m_treeLocal.Nodes.Add(localStorageNode);
                    this.m_treeLocal.Refresh();
                    this.m_treeLocal.ExpandAll();
                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.m_treeLocal.BeginInvoke(newhandler);
            }
        }

        /// <summary>
        /// Central reply handler for the device value requests made with this control's value
        /// options. Errors and write confirmations are routed away first, then read replies are
        /// dispatched by opcode tag.
        /// </summary>
        private void OnDeviceValueReceived(string id, object val, ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            // Every error raises the read/write error flag; OnDeviceRWError runs first and may
            // raise it for its listed ids as well.
            if (vo.Error)
            {
                OnDeviceRWError(id, val, vo);
                this.InvokeRWError();
                return;
            }

            if (!vo.IsReadOperation) // Write
            {
                OnDeviceValueWritten(vo.Device, id, vo);
                return;
            }

            if (val == null)
            {
                return;
            }

            // Checking the mode button runs its handler. While loading, CheckStateChange accepts
            // and SetChanged is ignored, so only m_state follows. Any unknown mode value shows as
            // manual, while m_stateStored keeps the raw value.
            if (RcppTools.RcppUtil.IsEqualTag(id, REC_MGNT_MODE_READ))
            {
                StorageList.ManagementMode mode = (StorageList.ManagementMode)val;
                if (mode == StorageList.ManagementMode.VRM)
                    m_rbtnVRM.Checked = true;
                else if (mode == StorageList.ManagementMode.VRM_ANR)
                    m_rbtnANR.Checked = true;
                else if (mode == StorageList.ManagementMode.DUAL_VRM)
                {
                    m_rbtnDualVRM.Checked = true;
                }
                else
                    m_rbtnUser.Checked = true;

                // m_stateStored is the baseline that IsStateValid, IsConfValid and SaveValues
                // compare against.
                m_stateStored = mode;
                CheckValuesReceived();

            }
            else if (RcppTools.RcppUtil.IsEqualTag(id, RECORDING_PASSWORD_READ))
            {
                // Writing the text raises TextChanged after m_iSCSIPasswordStored already holds
                // the same value, so no password write is scheduled.
                if (val != null)
                    m_txtPasswdLcl.Text = m_iSCSIPasswordStored = val.ToString();
                CheckValuesReceived();
            }
            else if (RcppTools.RcppUtil.IsEqualTag(id, ISCSI_CONF_AUTH_READ))
            {
                byte[] data = (byte[])val;
                if (data != null)
                {
                    m_confIscsiAuth.Parse(data);
                }
                // The password is copied into the iSCSI box only for CHAP auth with an address
                // set, that is IpAddress not -1 and TargetIndex not 255.
                if (m_confIscsiAuth.Type == RcppTools.ConfIscsiAuth.TypeEn.Chap
                    && m_confIscsiAuth.Addres.IpAddress != -1
                    && m_confIscsiAuth.Addres.TargetIndex != 255)
                {
                    m_txtPasswd.Text = m_confIscsiAuth.Password;
                }
                CheckValuesReceived();
            }
            else if (RcppTools.RcppUtil.IsEqualTag(id, m_recProfileRead))
            {
                // One profile read reply: the counter goes down and the data is kept. When it
                // reaches 0 every read has been answered, and the counter is set to minus the
                // camera count so that write confirmations can count back up.
                m_hdRecCnt--;
                Byte[] data = (Byte[])val;
                if (data != null)
                {
                    m_hdProfiles.Add(data);
                }

                if (m_hdRecCnt == 0)
                {
                    // The recording profiles are read per camera and written
                    // back to all cameras of the source device.

                    m_hdRecCnt = -m_device.Camera.Count();
                    int i = 0;
                    foreach (KeyValuePair<int, ISubDevice> camera in m_device.Camera)
                    {
                        Byte[] data3 = m_hdProfiles[i++];
                        // Before each write, the lowest bit of the byte at offsets 0, 56, 112 and
                        // so on up to 504 is cleared, ten entries in all.
                        for (int n = 0; n < 10; n++)
                        {
                            data3[56 * n] &= 0xfe;
                        }
                        m_device.WriteDeviceValue(m_recProfileSecWrite, (UInt16)camera.Value.ID, data3, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));
                    }
                    // The kept profiles are dropped once every write has been sent.
                    m_hdProfiles.Clear();
                }
            }
            else if (RcppTools.RcppUtil.IsEqualTag(id, SETTINGS_SYNC_READ))
            {
                // Appends the managing VRM name to the VRM caption when one is set.
                if (m_device != null && AttachedToVRM != null && AttachedToVRM.Length > 0)
                {
                    m_rbtnVRM.Text = m_rbtnVRMText + " (" + AttachedToVRM + ")";
                }
                CheckValuesReceived();
            }
        }

        /// <summary>
        /// Remote device info reply; it counts the entries with a non-empty address other than
        /// 0.0.0.0.
        /// </summary>
        private void OnRemoteDeviceReadDone(RecSpanManager sender, bool success, RecSpanManager.RemoteDevice[] rDevices)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze || sender != m_manager)
            {
                return;
            }
            if (success)
            {
                EventHandler newhandler = delegate
                {
                    if (sender != m_manager)
                    {
                        return;
                    }
                    foreach (RecSpanManager.RemoteDevice rd in rDevices)
                    {
                        if (rd.IpAddress.Length > 0 && rd.IpAddress != "0.0.0.0")
                        {
                            ++m_numRemoteDevices;
                        }
                    }
                    CheckValuesReceived();
                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.BeginInvoke(newhandler);
            }
            else
            {
                InvokeRWError();
            }
        }

        /// <summary>
        /// This method is called multiple times when loading data from the device.
        /// </summary>
        private void CheckValuesReceived()
        {
            // Counts replies only while loading. When the count matches m_valuesToLoad the
            // controls are enabled, the page is marked loaded and the parent is told. The refresh
            // timer starts only outside remote mode. Replies after that point are ignored here.
            if (!m_inited)
            {
                ++m_valuesReceived;

                if (m_valuesReceived == m_valuesToLoad)
                {
                    EnableControl(true);
                    m_inited = true;
                    m_parent.SendEventValueReceived();
                    if (!m_remoteCtrl)
                        m_updateManagedList.Start();
                }
            }
        }

        /// <summary>
        /// Write confirmations drive the save chain: the mode write leads to the managed list
        /// write, the password write leads to profile mirroring, and each profile write moves the
        /// counter toward InvokeDone.
        /// </summary>
        private void OnDeviceValueWritten(IDevice source, string id, ValueOptions vo)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            if (RcppTools.RcppUtil.IsEqualTag(id, REC_MGNT_MODE_WRITE))
            {
                // SaveValues passes the descriptor array as the tag of the value options. The tag
                // is cleared before use, so a second confirmation with the same options does not
                // write the list again.
                StorageList.StorageDescriptor[] descriptors = vo.Tag as StorageList.StorageDescriptor[];
                if (descriptors != null)
                {
                    vo.Tag = null;
                    m_storageList.WriteManagedStorageList(descriptors);
                }
            }
            else if (RcppTools.RcppUtil.IsEqualTag(id, RECORDING_PASSWORD_WRITE))
            {
                MirrorRecordingProfiles();
            }
            else if (RcppTools.RcppUtil.IsEqualTag(id, m_recProfileSecWrite))
            {
                // Each profile write confirmation moves the counter from minus the camera count
                // toward 0, and at 0 the save is finished. Example: 3 cameras give -3, and the
                // third confirmation reaches 0.
                ++m_hdRecCnt;

                if (m_hdRecCnt == 0)
                {
                    InvokeDone();
                }
            }
        }

        /// <summary>
        /// Only ANR mode mirrors profiles: one read per camera, counted in m_hdRecCnt, with the
        /// writes done in OnDeviceValueReceived. Every other mode finishes the save at once.
        /// </summary>
        private void MirrorRecordingProfiles()
        {
            if (m_state == StorageList.ManagementMode.VRM_ANR)
            {
                // The recording profiles are read per camera and written
                // back to all cameras of the source device.

                m_hdRecCnt = 0; // Incremented for each request, decremented for each response.
                m_hdProfiles = new List<byte[]>(m_device.Camera.Count());
                foreach (KeyValuePair<int, ISubDevice> camera in m_device.Camera)
                {
                    ++m_hdRecCnt;
                    m_device.ReadDeviceValue(m_recProfileRead, (UInt16)camera.Value.ID, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));
                }
            }
            else
            {
                InvokeDone();
            }
        }

        /// <summary>
        /// The managed list has been written. The recording span data comes next, on the UI thread,
        /// because SaveRecInfo reads the list view.
        /// </summary>
        private void OnManagedStorageWriteDone(StorageList sender, bool success)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze || sender != m_storageList)
            {
                return;
            }
            if (success)
            {
                EventHandler newhandler = delegate
                {
                    SaveRecInfo();
                };
                if (m_parent == null || m_parent.State == ControlState.Freeze)
                {
                    return;
                }
                this.BeginInvoke(newhandler);
            }
            else
            {
                this.InvokeRWError();
            }
        }

        /// <summary>
        /// Counts one successful write per recording. On the second, the password is written when
        /// m_iSCSIPasswordRequired is set, and its confirmation continues to
        /// MirrorRecordingProfiles; otherwise mirroring starts directly. Any failure raises the
        /// error flag and ends the chain.
        /// </summary>
        private void OnRecSpanInfoWriteDone(RecSpanManager sender, bool success, RecSpanManager.RecSpanMgrData[] info, IDevice device)
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            if (success)
            {
                m_saveRecInfo++;
                if (m_saveRecInfo == 2) // Both recordings written.
                {
                    if (m_iSCSIPasswordRequired != null)
                    {
                        m_device.WriteDeviceValue(RECORDING_PASSWORD_WRITE, 0, m_iSCSIPasswordRequired, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));
                    }
                    else
                    {
                        EventHandler newhandler = delegate
                        {
                            MirrorRecordingProfiles();
                        };
                        if (m_parent == null || m_parent.State == ControlState.Freeze)
                        {
                            return;
                        }
                        this.BeginInvoke(newhandler);
                    }
                }
            }
            else
                InvokeRWError();
        }

        /// <summary>
        /// Last step of a save, on the UI thread. Outside remote mode it starts or stops the
        /// recordings. It then disables the controls, clears the change flag and the write counter,
        /// and reports the save to the parent.
        /// </summary>
        public void InvokeDone()
        {
            EventHandler newhandler = delegate
            {
                if (!m_remoteCtrl)
                {
                    EnableRecording();
                }
                EnableControl(false);
                SetChanged(false);
                m_saveRecInfo = 0;
                m_parent.SendEventValueSaved();
            };
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            this.BeginInvoke(newhandler);
        }

        private void ConnectEvents()
        {
        }

        private void DisconnectEvents()
        {
        }

        /// <summary>
        /// Entry point for loading a device. When the device's IP value is not cached yet, the load
        /// is parked in m_loadValuesJob and a device state read is sent; SetValue resumes with
        /// LoadValuesS1 when that id arrives. Otherwise loading starts at once.
        /// </summary>
        public void LoadValues(IDevice device, bool updateLoop)
        {
            lock (m_loadValuesJob)
            {
                // Any load parked earlier is dropped first.
                m_loadValuesJob.Clear();
            }

            RcppTools.RcpPlusValue rv = device.GetDeviceValue(DEVICE_IP_VALUE);
            if (rv == null)
            {
                lock (m_loadValuesJob)
                {
                    m_loadValuesJob.Device = device;
                    m_loadValuesJob.UpdateLoop = updateLoop;
                }
                device.ReadDeviceValue(DEVICE_STATE_READ, 0, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));
            }
            else
            {
                LoadValuesS1(device, updateLoop);
            }
        }


        /// <summary>
        /// Full load. It records the firmware tests and the device address, and sets visibility by
        /// device type. It then creates fresh helper objects and sends every read, raising
        /// m_valuesToLoad before each. The controls stay disabled until CheckValuesReceived has
        /// seen every reply.
        /// </summary>
        public void LoadValuesS1(IDevice device, bool updateLoop)
        {
            DisconnectEvents();

            m_device = device;

            // A null device stops here, after m_device has already been cleared.
            if (device == null)
            {
                return;
            }

            m_fwVersionBe450 = RcppTools.RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x450u);

            m_fwVersionBe560 = RcppTools.RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x560u);

            #region IPv4 Address - For Logic
            // m_devIp is the address used to tell local storage from remote storage. For IPv4 it
            // comes from the cached IP value when present, else from the URL; IPv6 devices get the
            // fixed value 0x7F000001.
            if (m_device.URL.IPVersion == RcppTools.Url.IPVersionEn.IPv4)
            {
                string ipv4 = "";
                RcppTools.RcpPlusValue rValue = device.GetDeviceValue(DEVICE_IP_VALUE);
                if (rValue == null)
                {
                    ipv4 = m_device.URL.IpAddress;
                }
                else
                {
                    ipv4 = rValue.GetString(0);
                }
                m_devIp = NetUtil.GetIpAddressInt(ipv4);
            }
            else // IPv6
            {
                m_devIp = 0x7F000001;
            }
            #endregion

            #region Init Controls
            // The password fields and the pending password are cleared before the new device's
            // values arrive.
            m_txtPasswd.Text = "";
            m_iSCSIPasswordRequired = null;
            m_changedList = false;
            #endregion

            #region Set Visibility of Controls
            // The device type decides the layout. Some types lose the local media tab, and ENCODER
            // also loses the recording 2 heading. The DIVAR and AUTODOME types clear the recording
            // headings, and two of them also hide the mode group.
            bool iScsiTarget = true;

            bool recording1Supported = true;
            switch (device.Type)
            {
                case DeviceType.TVR10:
                case DeviceType.VRM:
                case DeviceType.VSG:
                case DeviceType.MICROVRM:
                    iScsiTarget = false;
                    break;
                case DeviceType.ENCODER: // No secondary
                    iScsiTarget = false;
                    recording1Supported = false;
                    m_colRec2.Text = "";
                    break;
                case DeviceType.DIVAR_IP:
                case DeviceType.AUTODOME_POE:
                    m_gbMode.Visible = false;
                    m_colRec1.Text = "";
                    m_colRec2.Text = "";
                    break;
                case DeviceType.DIVAR_650_POE:
                    m_colRec1.Text = "";
                    m_colRec2.Text = "";
                    break;
            }
            if (m_fwVersionBe560)
            {
                m_lblOverRec.Visible = false;
                m_chkOverRec1.Visible = false;
                m_chkOverRec2.Visible = false;
            }
            #endregion

            #region iSCSi Handling
            // When iScsiTarget is false the local media tab is removed; when it is true the tab is
            // added back if an earlier load removed it.
            if (iScsiTarget && !m_mediaTab.Controls.Contains(m_tabLocalMedia))
                m_mediaTab.Controls.Add(m_tabLocalMedia);
            else if (!iScsiTarget && m_mediaTab.Controls.Contains(m_tabLocalMedia))
                m_mediaTab.Controls.Remove(m_tabLocalMedia);
            #endregion

            #region Loading Device Values
            // Fresh helper instances for each load. Callbacks compare their sender to these
            // fields, so replies from the helpers of a previous load are dropped.
            m_storageList = new StorageList(m_device);
            m_fsSpanReader = new FsSpanReader(m_device);
            m_manager = new RecSpanManager(m_device);

            m_dualVRMModeSupported = false;
            // Dual VRM support and the 768 threshold come from the device of the current server
            // system config, not from this device.
            ISystemConfig sc = GetCurrentISystemConfig();
            if (sc != null && sc.Type == SCDBType.Server && sc.Device != null)
            {
                m_dualVRMModeSupported = sc.Device.SWVersionInt >= 544;
                m_systemConfigFwVersionBe300 = sc.Device.SWVersionInt >= 768;
            }

            // All mode buttons are cleared so the mode reply can check one and run its handler; a
            // button that was still checked would not raise CheckedChanged again.
            m_rbtnANR.Checked = m_rbtnUser.Checked = m_rbtnDualVRM.Checked = m_rbtnVRM.Checked = false;
            m_valuesReceived = 0;

            m_numRemoteDevices = 0;
            m_valuesToLoad = 0;
            m_inited = false;
            m_storageList.AvailableStorageReadDone += new StorageList.AvailableStorageReadHandler(OnAvailableStorageReadDone);
            m_storageList.ManagedStorageReadDone += new StorageList.ManagedStorageReadHandler(OnManagedStorageReadDone);
            m_storageList.ManagedStorageChanged += new StorageList.ManagedStorageChangedHandler(OnManagedStorageChanged);
            m_storageList.ManagedStorageWriteDone += new StorageList.ManagedStorageWriteHandler(OnManagedStorageWriteDone);
            m_fsSpanReader.FsSpanReadDone += new FsSpanReader.FsSpanReadDoneHandler(OnFsSpanReadDone);
            ConnectEvents();

            // REC_MGNT_MODE_READ and RECORDING_PASSWORD_READ are always read; ISCSI_CONF_AUTH_READ
            // and SETTINGS_SYNC_READ only when the 0x450 test passed.
            m_valuesToLoad++;
            m_device.ReadDeviceValue(REC_MGNT_MODE_READ, 0, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));

            m_valuesToLoad++;
            m_device.ReadDeviceValue(RECORDING_PASSWORD_READ, 0, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));

            if (m_fwVersionBe450)
            {
                m_valuesToLoad++;
                m_device.ReadDeviceValue(ISCSI_CONF_AUTH_READ, 0, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));

                m_valuesToLoad++;
                m_device.ReadDeviceValue(SETTINGS_SYNC_READ, 0, m_parent.GetValueOptions(new Device.ValueResponseEvent(this.OnDeviceValueReceived)));
            }
            bool requiresFwVersionNew = false;
            bool fwIsNew = false;
            if (AttachedToVRM != null && AttachedToVRM.Length > 0)
            {
                IDevice vrm = DeviceManager.GetDeviceByIpAddress(AttachedToVRM);
                if (vrm != null)
                {
                    fwIsNew = true;
                    requiresFwVersionNew = RcppTools.RcppUtil.IsDeviceFirmwareVersion(vrm, ">=", 0x300u);
                }
            }

            // ANR is shown only when recording 1 is supported, the VRM named by AttachedToVRM is
            // known to DeviceManager and fails the >= 0x300 test, and the server config device is
            // below 768.
            m_rbtnANR.Visible = (!m_systemConfigFwVersionBe300 &&
                !requiresFwVersionNew) &&
                recording1Supported && fwIsNew;

            m_manager.RemoteDeviceReadDone += new RecSpanManager.RemoteDeviceReadDoneHandler(this.OnRemoteDeviceReadDone);
            m_manager.RecSpanReadDone += new RecSpanManager.RecSpanReadDoneHandler(this.OnReadRecInfoReadDone);

            m_valuesToLoad++;
            // Remote device info for recording 1, answered in OnRemoteDeviceReadDone.
            m_manager.ReadRemoteDeviceInfo(1, false);

            EnableControl(false);

            // CPPx cameras with SWVersionInt of at least 0x410 use another pair of profile
            // opcodes. The defaults are restored for other devices, so the pair from a previous
            // CPPx load does not remain.
            bool cppx = m_device.SWVersionInt >= 0x410u && m_device.TypeInfo.IsCPPxCamera;
            if (cppx)
            {
                // CPPX use different Op Code.
                m_recProfileRead = (OpCode)0x0AD00C30u;
                m_recProfileSecWrite = (OpCode)0x0AD10C31u;
            }
            else
            {
                m_recProfileRead = (OpCode)0x0A0D0C30u;
                m_recProfileSecWrite = (OpCode)0x0A910C31u;
            }
            #endregion

            // The managed list is read in both cases. With updateLoop true, which LoadValues()
            // always passes, the available-media read is skipped, and the local tree fills when
            // the local tab gets selected.
            if (updateLoop)
            {
                m_valuesToLoad++;
                m_storageList.UpdateManagedStorageList();
            }
            else
            {
                m_valuesToLoad++;
                m_storageList.ReadAvailableStorageList();

                m_valuesToLoad++;
                m_storageList.UpdateManagedStorageList();
            }
        }

        /// <summary>
        /// Load at page level. Loading is refused, with the page locked but the loaded event still
        /// sent, in remote mode, when RequestCount exceeds 1, when there is no target, or when the
        /// managed recording instance is not 1. Otherwise the status control starts for the targets
        /// and the first target is loaded.
        /// </summary>
        public void LoadValues()
        {
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            if (m_parent.RequestCount > 1 || m_remoteCtrl)
            {
                m_parent.LockControl("");
                m_parent.SendEventValueReceived();
                return;
            }

            ArrayList targets = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            if (targets == null || targets.Count == 0 || targets[0] == null)
            {
                m_parent.LockControl("");
                m_parent.SendEventValueReceived();
                return;
            }

            m_managedRecordingInstance = DynLayoutTools.GetManagedRecordingInstance(m_parent.Info, (IDevice)targets[0]);
            if (m_managedRecordingInstance != 1)
            {
                m_parent.LockControl(tr("Configuration for secondary recording not possible."));
                m_parent.SendEventValueReceived();
                return;
            }
            m_recInfo.Logic.Initiate(targets, true, true, true);
            LoadValues(targets[0] as IDevice, true);
        }

        /// <summary>
        /// Check if the inserted of adjusted configuration is valid.
        /// </summary>
        /// <returns></returns>
        public bool IsValidData()
        {
            // The config checks run first and may ask the user. The current mode must then pass
            // IsStateValid, which can also prompt to stop recordings.
            string msg = string.Empty;
            if (!IsConfValid())
                return false;
            else if (!IsStateValid(ref msg, m_state))
            {
                m_parent.AddErrorMessage(msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the save chain. It releases media in the VRM databases of primary servers and
        /// builds the descriptor array. It then writes the mode, or calls the mode confirmation
        /// directly when the mode is unchanged, so that OnDeviceValueWritten writes the list.
        /// </summary>
        public void SaveValues()
        {
            // Micro VRM rows are not written to the device and are left out of the array size.
            int activeStorageCount = 0;
            int i;
            for (i = 0; i < m_lstManagedStorage.Items.Count; i++)
            {
                StorageListViewItem sItem = m_lstManagedStorage.Items[i] as StorageListViewItem;
                if (sItem != null && sItem.Descriptor.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    activeStorageCount++;
                }
            }
            int k = 0;
            IEnumerable<GenericContainer2<ISystemConfig, SCDevice>> z =
                SystemConfigCollection.GetSystemConfigAndSCDevice(m_device.URL.ID);

            // For every primary, non-backup server, each medium the device reports is written to
            // the VRM database without owner. In ANR mode the media still listed are skipped here
            // and written with ownership further down.
            foreach (var v in z)
            {
                if (v.Value1.Type == SCDBType.Server &&
                    !v.Value1.IsBackupServer)
                {
                    foreach (StorageList.StorageDescriptor v2 in m_storageList.Storage)
                    {
                        bool found = false;
                        if (m_state == StorageList.ManagementMode.VRM_ANR)
                        {
                            for (int j = 0; j < m_lstManagedStorage.Items.Count && !found; j++)
                            {
                                StorageListViewItem sItem = m_lstManagedStorage.Items[j] as StorageListViewItem;
                                if (sItem.Descriptor.CompareTo(v2))
                                {
                                    found = true;
                                }
                            }
                        }
                        if (!found)
                        {
                            v2.WriteToVrmDb(v.Value1, false, m_devIp, "", -1);
                        }
                    }
                }

            }
            StorageList.StorageDescriptor[] storageArray = new StorageList.StorageDescriptor[activeStorageCount];
            byte exportIdx = 0;
            // Media at address 0 or at this device's address are stored with address 0 and a
            // target index taken from exportIdx. exportIdx grows after each row whose export is
            // iSCSI_ENABLED, so two such local rows in a row get indexes 0 and 1.
            for (i = 0, k = 0; i < m_lstManagedStorage.Items.Count; i++)
            {
                StorageListViewItem sItem = m_lstManagedStorage.Items[i] as StorageListViewItem;
                if (sItem != null && sItem.Descriptor.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    storageArray[k] = sItem.Descriptor;
                    if (storageArray[k].ipAddress == 0 ||
                        storageArray[k].ipAddress == m_devIp)
                    {
                        storageArray[k].ipAddress = 0;
                        storageArray[k].targetIdx = exportIdx;
                    }

                    // In ANR mode each listed medium is registered in every primary server's VRM
                    // database for this device, with the pending password and 1 as the last
                    // argument.
                    foreach (var v in z)
                    {
                        if (v.Value1.Type == SCDBType.Server && !v.Value1.IsBackupServer &&
                            m_state == StorageList.ManagementMode.VRM_ANR)
                        {
                            storageArray[k].WriteToVrmDb(v.Value1, true, m_devIp, m_iSCSIPasswordRequired, 1);
                        }
                    }

                    if (storageArray[k].export == StorageList.StorageDescriptor.iSCSIExport.iSCSI_ENABLED)
                    {
                        exportIdx++;
                    }
                    k++;
                }
            }

            #region Write Changed Recordings
            // When the mode is unchanged the device write is skipped, but OnDeviceValueWritten is
            // called with the REC_MGNT_MODE_WRITE tag built by hand, so the managed list is
            // written either way.
            if (m_state != m_stateStored)
            {
                // The descriptor array travels in the value options, so the mode confirmation can
                // hand it to WriteManagedStorageList.
                m_device.WriteDeviceValue(REC_MGNT_MODE_WRITE, 0, (byte)m_state, m_parent.GetValueOptions(storageArray));
            }
            else
                OnDeviceValueWritten(m_device, "rcpp:" +
                    String.Format("{0:X8}", 0x0A890131u),
                    m_parent.GetValueOptions(storageArray));
            #endregion
            // The mode is also stored in the database, independently of the device's reply.
            RecManagerMode.WriteRecMgntModeDb(m_device, m_state);
        }
        #endregion


        #region Local functions {OnRecSpanInfoWriteDone,EnableRecording}

        /// <summary>
        /// Builds span data for recordings 1 and 2 from every row that contributes (CreateRecInfo
        /// returns null otherwise), with the overwrite flag taken from the matching checkbox. Both
        /// recordings are written even when a list is empty, because OnRecSpanInfoWriteDone waits
        /// for two confirmations.
        /// </summary>
        private void SaveRecInfo()
        {
            RecSpanManager manager = new RecSpanManager(m_device);
            manager.RecSpanWriteDone += new RecSpanManager.RecSpanWriteDoneHandler(this.OnRecSpanInfoWriteDone);
            m_saveRecInfo = 0;
            m_enableRec = new bool[2];
            for (UInt16 rec = 1; rec <= 2; ++rec)
            {
                List<RecSpanManager.RecSpanMgrData> infoList = new List<RecSpanManager.RecSpanMgrData>();
                for (int i = 0; i < m_lstManagedStorage.Items.Count; ++i)
                {
                    StorageListViewItem sItem = m_lstManagedStorage.Items[i] as StorageListViewItem;
                    if (sItem != null)
                    {
                        RecSpanManager.RecSpanMgrData info = sItem.CreateRecInfo(rec, m_devIp);
                        if (info != null)
                        {
                            if ((rec == 1 && m_chkOverRec1.Checked) || (rec == 2 && m_chkOverRec2.Checked))
                            {
                                info.flags = RecSpanManager.RecSpanMgrData.Flags.OVERWRITE_OLDEST_RECORDINGS;
                            }
                            infoList.Add(info);
                            m_enableRec[rec - 1] = true;
                        }
                    }
                }
                manager.WriteRecSpanData(m_parent, rec, infoList.ToArray());
            }
        }


        /// <summary>
        /// Start or stop the recordings according to the saved configuration.
        /// </summary>
        private void EnableRecording()
        {
            // The loop index, 0 or 1, is passed as is to RecordingManager and as index + 1 to
            // RestartRecording. An index is started or restarted when SaveRecInfo found storage
            // for it, for index 0 in any non-manual mode, and for both in Dual VRM. A running one
            // is restarted only outside remote mode. The rest are stopped.
            for (int rec = 0; rec < m_enableRec.Length; ++rec)
            {
                if (m_enableRec[rec] || (rec == 0 && m_state != StorageList.ManagementMode.MANUAL) || m_state == StorageList.ManagementMode.DUAL_VRM)
                {
                    if (!m_device.RecordingManager.RecordingRunning((ushort)rec))
                    {
                        m_device.RecordingManager.StartRecordings((ushort)rec);
                    }
                    else if (!m_remoteCtrl)
                    {
                        m_recInfo.Logic.RestartRecording((byte)(rec + 1));
                    }
                }
                else
                {
                    m_device.RecordingManager.StopRecordings((ushort)rec);
                }
            }
        }

        #endregion


        /// <summary>
        /// localize error, called from any thread
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="val">value</param>
        /// <param name="vo">options for reading or writing</param>
        private void OnDeviceRWError(string id, object val, ValueOptions vo)
        {
            // Only errors for the mode read, the password read and the profile write pass this
            // filter.
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }

            // Filter relevant messages
            if (RcppTools.RcppUtil.IsEqualTag(id, REC_MGNT_MODE_READ) ||
                RcppTools.RcppUtil.IsEqualTag(id, RECORDING_PASSWORD_READ) ||
                RcppTools.RcppUtil.IsEqualTag(id, m_recProfileSecWrite))
            {
                InvokeRWError();
            }


        }

        /// <summary>
        /// Sets the parent's read/write error flag on the UI thread.
        /// </summary>
        private void InvokeRWError()
        {
            EventHandler newhandler = delegate
            {
                m_parent.ReadWriteError = true;
            };
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            this.BeginInvoke(newhandler);
        }

        #region Value Changed Handling

        /// <summary>
        /// Handles values pushed from the device.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        public void SetValue(string id, object val, ValueOptions vo)
        {
            // Values pushed by the device. Only the device state id is handled here, and it
            // resumes a load parked by LoadValues.
            if (m_parent == null || m_parent.State == ControlState.Freeze)
            {
                return;
            }
            if (vo == null)
            {
                return;
            }

            if (id == "rcpp:007C1030n0")
            {
                lock (m_loadValuesJob)
                {
                    // Runs the deferred load. If no deferred job exists, Device is null and
                    // nothing is loaded.
                    if (m_loadValuesJob.Device != null)
                    {
                        LoadValuesS1(m_loadValuesJob.Device, m_loadValuesJob.UpdateLoop);
                    }
                    m_loadValuesJob.Clear();
                }
            }
        }
        #endregion

        #region Freeze/UnFreeze/Reset


        /// <summary>
        /// Freezing stops the status control and the refresh timer. Unfreezing restarts both only
        /// when a device was loaded. Callbacks test the parent's freeze state on their own.
        /// </summary>
        public void Freeze(bool on)
        {
            if (on)
            {

                m_recInfo.Stop();
                m_updateManagedList.Stop();
                DisconnectEvents();
            }
            else
            {
                if (m_device != null)
                {
                    m_updateManagedList.Start();
                    ConnectEvents();
                    m_recInfo.Start();
                }
            }

        }

        /// <summary>
        /// Disposing freezes the page, so the timer and the status control stop after the base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                Freeze(disposing);
        }

        /// <summary>
        /// Returns the page to its unloaded state. SetChanged(false) has no effect here because
        /// m_inited was just cleared; m_changedList is reset directly on the line before it. The
        /// parent's IsValueChanged is left as it is.
        /// </summary>
        public void Reset()
        {
            DisconnectEvents();
            m_updateManagedList.Stop();
            m_inited = false;
            m_changedList = false;
            SetChanged(false);
            m_valuesReceived = 0;
            m_numRemoteDevices = 0;
            m_chkOverRec1.Checked = m_chkOverRec2.Checked = false;
            m_managedRecordingInstance = 1;
            m_txtPasswd.Text = "";
            m_treeIscsi.Nodes.Clear();
        }
        #endregion

        /// <summary>
        /// The current system config of the resource view that owns the parent page.
        /// </summary>
        private ISystemConfig GetCurrentISystemConfig()
        {
            ISystemConfig sc = null;
            sc = m_parent.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            return sc;
        }

        /// <summary>
        /// Returns the current system config only when it holds a device with this URL id;
        /// otherwise null.
        /// </summary>
        private ISystemConfig GetSystemConfigBySCDeviceUrlID(String urlID)
        {
            ISystemConfig sc = GetCurrentISystemConfig();
            if (sc == null)
            {
                return null;
            }
            if (sc.SCDeviceCollection.GetDeviceByUrlID(urlID) != null)
            {
                return sc;
            }
            return null;
        }

        #region Remote
        /// <summary>
        /// Call before loading; m_remoteCtrl describes its effects.
        /// </summary>
        public void EnableRemoteMode(bool enable)
        {
            m_remoteCtrl = enable;
        }

        /// <summary>
        /// Call before loading; m_readSpans describes its effects.
        /// </summary>
        public void DisableReadSpans(bool disable)
        {
            m_readSpans = !disable;
        }

        /// <summary>
        /// Checking the manual button runs its handler with the usual change checks.
        /// </summary>
        public void SetManuallyManagedMode()
        {
            m_rbtnUser.Checked = true;
        }

        /// <summary>
        /// Assigns the recording to every row of the given type and removes it from all other rows,
        /// then switches on overwrite for that recording.
        /// </summary>
        public void SelectMedium(StorageList.StorageDescriptor.StorageType type, ushort recording)
        {
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null)
                {
                    bool isType = sItem.Descriptor.type == type;
                    sItem.CheckRecordingBoxes(recording, isType);
                }
            }
            if (recording == 1)
                m_chkOverRec1.Checked = true;
            else if (recording == 2)
                m_chkOverRec2.Checked = true;
        }

        /// <summary>
        /// The descriptor of the first row with the recording checked, or null.
        /// </summary>
        public StorageList.StorageDescriptor GetActiveDiskState(UInt16 recording)
        {
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null && sItem.IsChecked(recording))
                {
                    return sItem.Descriptor;
                }
            }
            return null;
        }

        /// <summary>
        /// Marks only the first checked row that is not micro VRM for format.
        /// </summary>
        public void ForceFormat(UInt16 recording)
        {
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null && sItem.Descriptor.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM &&
                    sItem.IsChecked(recording))
                {
                    sItem.SetFormat(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Goes through the rows assigned to the recording, skipping micro VRM rows. The first one
        /// that needs formatting or migration is marked and its action returned. A row that is
        /// offline or in error returns OFF. ON comes back when no row needs anything.
        /// </summary>
        public StorageList.StorageDescriptor.SpanManager ActivateDisk(UInt16 recording)
        {
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null && sItem.Descriptor.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM &&
                    sItem.IsChecked(recording))
                {
                    StorageList.StorageDescriptor.SpanManager mgrState = HandleFormatting(sItem.Descriptor, true, this);
                    if (mgrState == StorageList.StorageDescriptor.SpanManager.FORMAT_AND_START)
                    {
                        sItem.SetFormat(true);
                        return mgrState;
                    }
                    else if (mgrState == StorageList.StorageDescriptor.SpanManager.MIGRATE_AND_START)
                    {
                        sItem.SetMigrate(true);
                        return mgrState;
                    }

                    if (sItem.Descriptor.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.OFFLINE ||
                        sItem.Descriptor.mgrStatus == StorageList.StorageDescriptor.ManagerStatus.ERROR)
                    {
                        return StorageList.StorageDescriptor.SpanManager.OFF;
                    }
                }
            }
            return StorageList.StorageDescriptor.SpanManager.ON;
        }

        public bool IsManagedByExternal()
        {
            return m_state != StorageList.ManagementMode.MANUAL;
        }

        /// <summary>
        /// The types of all media the device reports as managed, taken from the last StorageList
        /// read rather than the list view, without micro VRM entries. Duplicate types are kept.
        /// </summary>
        public List<StorageList.StorageDescriptor.StorageType> GetManagedStorage()
        {
            List<StorageList.StorageDescriptor.StorageType> output = new List<StorageList.StorageDescriptor.StorageType>();
            foreach (StorageList.StorageDescriptor sd in m_storageList.Storage)
            {
                if (sd.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    output.Add(sd.type);
                }
            }
            return output;
        }

        /// <summary>
        /// The local types from the local tree, plus ISCSI once when the device reports any remote
        /// medium that is not micro VRM.
        /// </summary>
        public List<StorageList.StorageDescriptor.StorageType> GetAvailableStorage()
        {
            List<StorageList.StorageDescriptor.StorageType> output = new List<StorageList.StorageDescriptor.StorageType>();
            if (m_treeLocal.Nodes.Count > 0)
            {
                foreach (TreeNode node in m_treeLocal.Nodes[0].Nodes)
                {
                    output.Add((StorageList.StorageDescriptor.StorageType)node.Tag);
                }
            }
            foreach (StorageList.StorageDescriptor sd in m_storageList.Storage)
            {
                if (sd.ipAddress != 0 && sd.type != StorageList.StorageDescriptor.StorageType._MICRO_VRM)
                {
                    output.Add(StorageList.StorageDescriptor.StorageType.ISCSI);
                    break;
                }
            }
            return output;
        }

        /// <summary>
        /// The type of the first row with recording 1 checked, or _UNKNOWN.
        /// </summary>
        public StorageList.StorageDescriptor.StorageType GetSelectedValue()
        {
            foreach (ListViewItem item in m_lstManagedStorage.Items)
            {
                StorageListViewItem sItem = item as StorageListViewItem;
                if (sItem != null && sItem.IsChecked(1))
                {
                    return sItem.Descriptor.type;
                }
            }
            return StorageList.StorageDescriptor.StorageType._UNKNOWN;
        }
        #endregion
    }





}
