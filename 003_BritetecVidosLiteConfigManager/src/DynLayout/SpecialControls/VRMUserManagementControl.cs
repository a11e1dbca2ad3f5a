/*
 * Edits the groups and users of one device's user management database and the permission bits of
 * each group. LoadValues resolves the first target device to an ISystemConfig and reloads
 * m_userMgmtAssi. It then lists groups whose ID is above zero. Selecting a group fills the user
 * list and the permission check boxes. Check box and password handlers write straight into the
 * Group and User entries held in m_userMgmtAssi and set the parent's IsValueChanged; SaveValues
 * later writes that data back. The m_loadingData and m_editList flags stop handlers from running
 * while the code itself changes controls.
 */
#pragma warning disable IDE0130, CA1303
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.Design;
    using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
    using CheckBox = System.Windows.Forms.CheckBox;
    using Britetec.VidosLite.ConfigManager.Dialogs;
    using Britetec.VidosLite.ConfigManager.SystemConfig;
    using Britetec.VidosLite.ConfigManager.Utility;
    using Britetec.Util;
    using Rcpp = Britetec.VidosLite.ConfigManager.VcaTools.Rcpp;

    public class VRMUserManagementControl : UserControl
    {
        /// <summary>
        /// Owning page. It supplies the target device and receives IsValueChanged, ReadWriteError
        /// and status messages from this control.
        /// </summary>
        private VRMUserManagement m_parent;

        /// <summary>
        /// While true, UpdatePreviledges and VerifyPassword return at once, so filling controls
        /// from stored data does not mark anything as changed.
        /// </summary>
        private bool m_loadingData = false;

        #region private
        /// <summary>
        /// Set by LoadValues and used as the key into m_userMgmtAssi.UserManagementData by every
        /// lookup and by SaveValues, so LoadValues must have succeeded before any of those run.
        /// </summary>
        private ISystemConfig m_systemconfig;

        /// <summary>
        /// Name restored by PreselectGroup after a reload or a drag and drop. If the name is gone,
        /// the first group is selected instead.
        /// </summary>
        private string m_lastSelectedGroup;

        /// <summary>
        /// Name restored by PreSelectUser when the user list is rebuilt. If the name is gone, index
        /// 0 is selected.
        /// </summary>
        private string m_lastSelectedUser;

        /// <summary>
        /// Maps each group list item (the group name) to its Group. It is keyed by object so that
        /// ListBox.SelectedItem can be used directly as the key.
        /// </summary>
        private Dictionary<object, UserManagementAssistent.Group> m_groups = new();

        /// <summary>
        /// Maps the names shown in the user list to their User entries. It holds only the users of
        /// the currently selected group and is rebuilt on each group selection.
        /// </summary>
        private Dictionary<object, UserManagementAssistent.User> m_users = new();

        /// <summary>
        /// Holds the loaded database for each system configuration. Groups are keyed by ID and
        /// users by name.
        /// </summary>
        private UserManagementAssistent m_userMgmtAssi = new();
        #endregion

        /// <summary>
        /// This user cannot be dragged to another group, and Edit and Remove are disabled while it
        /// is selected.
        /// </summary>
        private const string m_srvadminUserName = "srvadmin";

        /// <summary>
        /// Captured in the constructor before any focus colouring, so that un-highlighting a list
        /// restores its original colour.
        /// </summary>
        private Color m_listDefaultBackColor;

        /// <summary>
        /// True while Add, Edit or Remove run. m_listBoxGroups_SelectedIndexChanged ignores
        /// selection changes then, and the button handlers call it themselves afterwards where
        /// needed.
        /// </summary>
        private bool m_editList = false;

        /// <summary>
        /// Which list has this back colour decides whether Add, Edit and Remove act on groups or on
        /// users. GroupListFocused reads the colour back instead of keeping a separate flag.
        /// </summary>
        private Color m_focusColor = Color.AliceBlue;

        /// <summary>
        /// Scores a mismatched password in VerifyPassword and supplies the colour for the password
        /// box.
        /// </summary>
        private PasswordStrengthMeter m_passwordStrengthMeter = new();

        private System.ComponentModel.IContainer components;
        private Britetec.VidosLite.ConfigManager.Controls.WarningLabel m_warningLabel;
        private System.Windows.Forms.Panel m_panelUserCreator;
        private System.Windows.Forms.ListBox m_listBoxGroups;
        private System.Windows.Forms.ListBox m_listBoxUsers;
        private System.Windows.Forms.Label m_labelGroups;
        private System.Windows.Forms.Label m_labelUsers;
        private System.Windows.Forms.GroupBox m_groupBoxPassword;
        private System.Windows.Forms.Label m_labelConfirm;
        private Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox m_textBoxPassword;
        private Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox m_textBoxPasswordConfirm;
        private System.Windows.Forms.Label m_labelPassword;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_tabPageVRM;
        private System.Windows.Forms.CheckBox m_checkBoxDualAuthorization;
        private System.Windows.Forms.CheckBox m_checkBoxDeleteISCSIBackup;
        private System.Windows.Forms.CheckBox m_checkBoxStartISCSIBackup;
        private System.Windows.Forms.CheckBox m_checkBoxExportRecordings;
        private System.Windows.Forms.CheckBox m_checkBoxUnprotectRecordings;
        private System.Windows.Forms.CheckBox m_checkBoxProtectRecordings;
        private System.Windows.Forms.CheckBox m_checkBoxDeleteRecordings;
        private System.Windows.Forms.CheckBox m_checkBoxPlaybackRecordings;
        private System.Windows.Forms.CheckBox m_checkBoxTakeScreenshots;
        private System.Windows.Forms.CheckBox m_checkBoxViewLiveVideo;
        private System.Windows.Forms.Label m_labelPTCControlPrio;
        private System.Windows.Forms.NumericUpDown m_numericUpDownPTZ;
        private System.Windows.Forms.CheckBox m_checkBoxDualAuthorizationVIDOS;
        private System.Windows.Forms.CheckBox m_checkBoxConnectMenu;
        private System.Windows.Forms.CheckBox m_checkBoxRecordingMenu;
        private System.Windows.Forms.CheckBox m_checkBoxModifyPreset;
        private System.Windows.Forms.CheckBox m_checkBoxConfiguration;
        private System.Windows.Forms.CheckBox m_checkBoxExitFullScreenMode;
        private System.Windows.Forms.CheckBox m_checkBoxCloseApplication;
        private System.Windows.Forms.CheckBox m_checkBoxUseVIDOSPermissions;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonAdd;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonEdit;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button m_buttonRemove;
        private System.Windows.Forms.CheckBox m_checkBoxUseTranscoder;

        /// <summary>
        /// Bit values of a group's Permission. Several names share a value, so two check boxes can
        /// map to one bit.
        /// </summary>
        public enum Rights
        {
            vidosUseVIDOSpermissions = 0x00001,
            vidosCloseApplication = 0x00002,
            vidosCloseFullScreen = 0x00004,
            vidosConfiguration = 0x00008,
            vidosModifyPreset = 0x00010,
            vidosRecordingMenu = 0x00020,
            vidosConnectMenu = 0x00040,
            /// <summary>
            /// Same value as smSecurityLogon, so both dual authorization boxes read and write one
            /// bit.
            /// </summary>
            vidosSecurityLogon = 0x0400000,

            /// <summary>
            /// Same value as smMakeScreenshot.
            /// </summary>
            vidosMakeScreenshot = 0x008000,

            smViewLiveVideo = 0x010000,
            smPlaybackRecordings = 0x020000,
            smDeleteRecordings = 0x040000,
            smProtectRecordings = 0x080000,
            smUnprotectRecordings = 0x100000,
            smExportRecordings = 0x200000,
            smSecurityLogon = 0x400000,
            smStartBackup = 0x800000,
            smDeleteBackup = 0x1000000,
            smMakeScreenshot = 0x008000,
            smUseTranscoder = 0x2000000,

            /// <summary>
            /// The bvc names repeat values of sm or vidos names, except bvcAllowTextDisplay and
            /// bvcAllowLocalRecording.
            /// </summary>
            bvcPlaybackRecordings = 0x020000,
            bvcExportRecordings = 0x200000,
            bvcDeleteRecordings = 0x040000,
            bvcCloseApplication = 0x00002,
            bvcCloseFullScreen = 0x00004,
            /// <summary>
            /// This bit and the next have no check box here. UpdatePreviledges keeps them as they
            /// are in Permission.
            /// </summary>
            bvcAllowTextDisplay = 0x004000,
            bvcAllowLocalRecording = 0x002000
        }

        /// <summary>
        /// Reports true when the group list carries m_focusColor. Setting it highlights one list
        /// and enables the password boxes only while the user list is focused. It also enables the
        /// rights tabs only while the group list is focused.
        /// </summary>
        private bool GroupListFocused
        {
            get
            {
                if (m_listBoxGroups.BackColor == m_focusColor)
                {
                    return true;
                }

                return false;
            }
            set
            {
                if (value)
                {
                    m_listBoxGroups.BackColor = m_focusColor;
                    m_listBoxUsers.BackColor = m_listDefaultBackColor;
                }
                else
                {
                    m_listBoxGroups.BackColor = m_listDefaultBackColor;
                    m_listBoxUsers.BackColor = m_focusColor;
                }
                m_groupBoxPassword.Enabled = !value;
                m_textBoxPassword.Enabled = !value;
                m_textBoxPasswordConfirm.Enabled = !value;
                // Rights stay locked for groups with ID 1 or 101 even when the group list is
                // focused. For example, selecting group 101 and clicking the group list leaves the
                // tabs disabled.
                m_tabControl.Enabled = value && !(m_listBoxGroups.SelectedItem != null && m_groups.TryGetValue(m_listBoxGroups.SelectedItem, out var selectedGroup) && (selectedGroup.GroupID == 1 || selectedGroup.GroupID == 101));
                // Edit and Remove depend on which list is focused, so their state is recomputed on
                // every focus switch.
                UpdateButtonStates();
            }
        }


        /// <summary>
        /// Return a translated string, which is translated by the translator database for the current language.
        /// </summary>
        /// <param name="text">the text which should be translated</param>
        /// <returns>The translated text for the current language.</returns>
        private string tr(string text)
        {
            return Translator.Translate("VRMUserManagementControl", text);
        }

        /// <summary>
        /// Sets translated captions and replaces the password boxes' context menus. It then puts
        /// the control into the group-focused state.
        /// </summary>
        public VRMUserManagementControl(VRMUserManagement parent) : base()
        {
            InitializeComponent();
            m_parent = parent;
            ((m_tabControl as global::FlatTabControl.FlatTabControl)!).UseWindowDefBG = true;

            m_labelGroups.Text = tr("Groups");
            m_labelUsers.Text = tr("Users");
            m_groupBoxPassword.Text = tr("Password");
            m_labelPassword.Text = tr("Password");
            m_labelConfirm.Text = tr("Confirm");

            m_tabPageVRM.Text = tr("VRM Rights");
            m_checkBoxViewLiveVideo.Text = tr("View live video");
            m_checkBoxTakeScreenshots.Text = tr("Take screenshots");
            m_checkBoxPlaybackRecordings.Text = tr("Playback recordings");
            m_checkBoxDeleteRecordings.Text = tr("Delete recordings");
            m_checkBoxProtectRecordings.Text = tr("Protect recordings");
            m_checkBoxUnprotectRecordings.Text = tr("Unprotect recordings");
            m_checkBoxExportRecordings.Text = tr("Export recordings");
            m_checkBoxStartISCSIBackup.Text = tr("Start iSCSI backup");
            m_checkBoxDeleteISCSIBackup.Text = tr("Delete iSCSI backup");
            m_checkBoxDualAuthorization.Text = tr("Dual authorization");
            m_checkBoxUseTranscoder.Text = tr("Use transcoder");

            m_checkBoxUseVIDOSPermissions.Text = tr("Use VIDOS permissions");
            m_checkBoxCloseApplication.Text = tr("Close application");
            m_checkBoxExitFullScreenMode.Text = tr("Exit full-screen mode");
            m_checkBoxConfiguration.Text = tr("Configuration");
            m_checkBoxModifyPreset.Text = tr("Modify scene");
            m_checkBoxRecordingMenu.Text = tr("Recording menu");
            m_checkBoxConnectMenu.Text = tr("Connect menu");
            m_checkBoxDualAuthorizationVIDOS.Text = tr("Dual authorization");
            m_labelPTCControlPrio.Text = tr("PTZ control priority");

            m_buttonAdd.Text = tr("Add...");
            m_buttonEdit.Text = tr("Edit...");
            m_buttonRemove.Text = tr("Remove");

            // An empty context menu removes the right-click copy and paste entries. KeyDownPriv
            // blocks the keyboard shortcuts for the same actions.
            m_textBoxPassword.ContextMenu = new ContextMenu();
            m_textBoxPasswordConfirm.ContextMenu = new ContextMenu();

            // Must run before GroupListFocused is set, because the setter overwrites BackColor.
            // After that the original colour could no longer be read.
            m_listDefaultBackColor = m_listBoxGroups.BackColor;
            // Starts with the group list focused, so Add first acts on groups and the password
            // boxes start disabled.
            GroupListFocused = true;
        }

        private void InitGUI()
        {
            this.Enabled = true;
        }

        /// <summary>
        /// Reads the groups and users of the first target device into the lists. It returns false
        /// when there is no device, no system configuration or no readable user management data.
        /// On those paths the control stays disabled, because Enabled is cleared first. On success
        /// the control is enabled unless the group list came out empty.
        /// </summary>
        public bool LoadValues()
        {
            // Cleared first, so every early return below leaves the control disabled.
            this.Enabled = false;
            // Suppresses permission and password handlers while lists and selections are filled.
            m_loadingData = true;

            Britetec.VidosLite.ConfigManager.Resources.Devices.IDevice? device = null;
            if (m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
            {
                return false;
            }

            // Only the first target device is used, even when several are targeted.
            device = m_parent.Info.IDynParentControl.IResourceView.Targets.Devices.First();

            if (device == null)
            {
                return false;
            }

            // get configuration id from the database by the id
            m_systemconfig = SystemConfigCollection.Get(device.URL!.ID!);

            // Only this failure path sets ReadWriteError on the parent. The other early returns
            // just report false.
            if (m_systemconfig == null)
            {
                m_parent.ReadWriteError = true;
                return false;
            }

            // get user management data.
            bool read = m_userMgmtAssi.ReloadDatabase(m_systemconfig);
            // The lists are cleared whether or not the reload worked, so a failed reload shows
            // empty lists rather than stale ones.
            m_listBoxGroups.Items.Clear();
            m_groups.Clear();

            // ReloadDatabase may fail or leave no entry for this configuration. The lists were
            // already cleared above, so they stay empty.
            if (!read || m_userMgmtAssi.UserManagementData.ContainsKey(m_systemconfig) == false)
            {
                return false;
            }

            // Groups are keyed by numeric ID and users by name. The local users dictionary is not
            // used further in this method.
            Dictionary<int, UserManagementAssistent.Group> groups = m_userMgmtAssi.UserManagementData[m_systemconfig].Groups;
            Dictionary<string, UserManagementAssistent.User> users = m_userMgmtAssi.UserManagementData[m_systemconfig].Users;

            // Add VIDOS groups
            foreach (UserManagementAssistent.Group group in groups.Values)
            {
                // Groups with ID zero or below are not listed and get no m_groups entry. They stay
                // untouched in the Groups dictionary.
                if (group.GroupID > 0)
                {
                    m_listBoxGroups.Items.Add(group.Name);
                    // Dictionary.Add throws ArgumentException if two groups share a name, because
                    // m_groups is keyed by name.
                    m_groups.Add(group.Name, group);
                }

            }

            // hide start and delete iscsi backup depending on the firmware version
            if (RcppTools.RcppUtil.IsDeviceFirmwareVersion(device, ">=", 768))
            {
                m_checkBoxStartISCSIBackup.Visible = false;
                m_checkBoxDeleteISCSIBackup.Visible = false;
                m_checkBoxDualAuthorization.Top = m_checkBoxStartISCSIBackup.Top;
                m_checkBoxUseTranscoder.Top = m_checkBoxDeleteISCSIBackup.Top;
            }

            // Selecting a group raises m_listBoxGroups_SelectedIndexChanged, which loads the check
            // boxes and the user list for it.
            PreselectGroup();
            m_listBoxGroups.Focus();
            this.Enabled = true;
            m_loadingData = false;

            // An empty group list leaves the control disabled even though the load counts as
            // successful.
            if (m_listBoxGroups.Items.Count == 0)
            {
                this.Enabled = false;
            }

            return true;

        }

        /// <summary>
        /// Starts an asynchronous write of the loaded database for m_systemconfig. The continuation
        /// reports the outcome to the parent.
        /// </summary>
        public void SaveValues(System.Threading.CancellationToken ct)
        {
            m_userMgmtAssi.WriteDatabase(m_systemconfig, ct).ContinueWith(t =>
            {
                // The short-circuit reads t.Result only when the task neither faulted nor was
                // cancelled. A false result, a fault and a cancellation all set ReadWriteError.
                if (!t.IsFaulted && !t.IsCanceled && t.Result)
                {
                    // The dirty flag is cleared only after a confirmed write.
                    m_parent.SendEventValueSaved();
                    m_parent.IsValueChanged = false;
                }
                else
                {
                    m_parent.ReadWriteError = true;
                }
            });
        }

        public void SetValue(string id, object val, ValueOptions vo)
        {
            switch (id)
            {
                case Rcpp.User.DB_SCHEMA_VERSION:
                    break;
            }
        }

        public void ValueWritten(string id)
        {
            // check exit option
            if (m_parent != null)
            {
                var exit = m_parent.State;
            }
        }

        public void RWError(string id, ValueOptions vo)
        {
            // check exit option
            if (m_parent != null)
            {
                var exit = m_parent.State;
            }
        }

        /// <summary>
        /// Finds the user by name in the loaded database, then the group by that user's GroupID. It
        /// returns false when the configuration is not loaded, the name is unknown or the group ID
        /// has no entry. In the last case user is set and group is null.
        /// </summary>
        private bool GetGroupAndUser(string userName, out UserManagementAssistent.Group group, out UserManagementAssistent.User user)
        {
            if (m_userMgmtAssi.UserManagementData.ContainsKey(m_systemconfig) == false)
            {
                user = null!;
                group = null!;

                return false;
            }

            UserManagementAssistent.DatabaseSet databaseSet = m_userMgmtAssi.UserManagementData[m_systemconfig];

            // Out parameters must be assigned before any return. TryGetValue below overwrites them
            // with the found entries or with null.
            user = null!;
            group = null!;
            if (databaseSet.Users.TryGetValue(userName, out user!) == false)
            {
                return false;
            }
            if (databaseSet.Groups.TryGetValue(user.GroupID, out group) == false)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Sets each check box from its bit in the group's Permission and sets the PTZ spinner from
        /// Priority. m_loadingData keeps UpdatePreviledges from writing back during this.
        /// </summary>
        private void LoadPreviledges(UserManagementAssistent.Group group)
        {
            m_loadingData = true;
            uint previledges = group.Permission;

            // CheckedChanged fires only when the value really changes. So the dependent-box
            // enabling in the live video and playback handlers runs here only for boxes whose
            // state flips.
            if ((previledges & (uint)Rights.smViewLiveVideo) == (uint)Rights.smViewLiveVideo)
            {
                m_checkBoxViewLiveVideo.Checked = true;
            }
            else
            {
                m_checkBoxViewLiveVideo.Checked = false;
            }

            // smMakeScreenshot equals vidosMakeScreenshot, so one bit drives this box.
            if ((previledges & (uint)Rights.smMakeScreenshot) == (uint)Rights.smMakeScreenshot)
            {
                m_checkBoxTakeScreenshots.Checked = true;
            }
            else
            {
                m_checkBoxTakeScreenshots.Checked = false;
            }

            if ((previledges & (uint)Rights.smPlaybackRecordings) == (uint)Rights.smPlaybackRecordings)
            {
                m_checkBoxPlaybackRecordings.Checked = true;
            }
            else
            {
                m_checkBoxPlaybackRecordings.Checked = false;
            }

            if ((previledges & (uint)Rights.smDeleteRecordings) == (uint)Rights.smDeleteRecordings)
            {
                m_checkBoxDeleteRecordings.Checked = true;
            }
            else
            {
                m_checkBoxDeleteRecordings.Checked = false;
            }

            if ((previledges & (uint)Rights.smProtectRecordings) == (uint)Rights.smProtectRecordings)
            {
                m_checkBoxProtectRecordings.Checked = true;
            }
            else
            {
                m_checkBoxProtectRecordings.Checked = false;
            }

            if ((previledges & (uint)Rights.smUnprotectRecordings) == (uint)Rights.smUnprotectRecordings)
            {
                m_checkBoxUnprotectRecordings.Checked = true;
            }
            else
            {
                m_checkBoxUnprotectRecordings.Checked = false;
            }

            if ((previledges & (uint)Rights.smExportRecordings) == (uint)Rights.smExportRecordings)
            {
                m_checkBoxExportRecordings.Checked = true;
            }
            else
            {
                m_checkBoxExportRecordings.Checked = false;
            }

            if ((previledges & (uint)Rights.smStartBackup) == (uint)Rights.smStartBackup)
            {
                m_checkBoxStartISCSIBackup.Checked = true;
            }
            else
            {
                m_checkBoxStartISCSIBackup.Checked = false;
            }

            if ((previledges & (uint)Rights.smDeleteBackup) == (uint)Rights.smDeleteBackup)
            {
                m_checkBoxDeleteISCSIBackup.Checked = true;
            }
            else
            {
                m_checkBoxDeleteISCSIBackup.Checked = false;
            }

            // This bit is also vidosSecurityLogon. The box checked here and the box for
            // vidosSecurityLogon are kept equal by their handlers.
            if ((previledges & (uint)Rights.smSecurityLogon) == (uint)Rights.smSecurityLogon)
            {
                m_checkBoxDualAuthorization.Checked = true;
            }
            else
            {
                m_checkBoxDualAuthorization.Checked = false;
            }

            if ((previledges & (uint)Rights.smUseTranscoder) == (uint)Rights.smUseTranscoder)
            {
                m_checkBoxUseTranscoder.Checked = true;
            }
            else
            {
                m_checkBoxUseTranscoder.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosUseVIDOSpermissions) == (uint)Rights.vidosUseVIDOSpermissions)
            {
                m_checkBoxUseVIDOSPermissions.Checked = true;
            }
            else
            {
                m_checkBoxUseVIDOSPermissions.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosCloseApplication) == (uint)Rights.vidosCloseApplication)
            {
                m_checkBoxCloseApplication.Checked = true;
            }
            else
            {
                m_checkBoxCloseApplication.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosCloseFullScreen) == (uint)Rights.vidosCloseFullScreen)
            {
                m_checkBoxExitFullScreenMode.Checked = true;
            }
            else
            {
                m_checkBoxExitFullScreenMode.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosConfiguration) == (uint)Rights.vidosConfiguration)
            {
                m_checkBoxConfiguration.Checked = true;
            }
            else
            {
                m_checkBoxConfiguration.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosModifyPreset) == (uint)Rights.vidosModifyPreset)
            {
                m_checkBoxModifyPreset.Checked = true;
            }
            else
            {
                m_checkBoxModifyPreset.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosRecordingMenu) == (uint)Rights.vidosRecordingMenu)
            {
                m_checkBoxRecordingMenu.Checked = true;
            }
            else
            {
                m_checkBoxRecordingMenu.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosConnectMenu) == (uint)Rights.vidosConnectMenu)
            {
                m_checkBoxConnectMenu.Checked = true;
            }
            else
            {
                m_checkBoxConnectMenu.Checked = false;
            }

            if ((previledges & (uint)Rights.vidosSecurityLogon) == (uint)Rights.vidosSecurityLogon)
            {
                m_checkBoxDualAuthorizationVIDOS.Checked = true;
            }
            else
            {
                m_checkBoxDualAuthorizationVIDOS.Checked = false;
            }

            // NumericUpDown.Value throws ArgumentOutOfRangeException if Priority lies outside the
            // spinner's Minimum and Maximum.
            m_numericUpDownPTZ.Value = group.Priority;

            m_loadingData = false;
        }

        /// <summary>
        /// Writes the bits first. Unchecking live video then unchecks and disables the screenshot
        /// box. That fires its own handler and a second UpdatePreviledges, so the final mask drops
        /// the screenshot bit as well.
        /// </summary>
        private void m_checkBoxViewLiveVideo_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();

            if (sender is CheckBox)
            {
                if ((sender as CheckBox)!.Checked == false)
                {
                    m_checkBoxTakeScreenshots.Checked = false;
                    m_checkBoxTakeScreenshots.Enabled = false;
                }
                else
                {
                    m_checkBoxTakeScreenshots.Enabled = true;
                }
            }
        }

        private void m_checkBoxTakeScreenshots_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        /// <summary>
        /// Unchecking playback unchecks and disables the delete, protect, unprotect, export and
        /// both iSCSI boxes. Each unchecked box fires its handler, so UpdatePreviledges runs again
        /// for each one and the last run holds the final mask.
        /// </summary>
        private void m_checkBoxPlaybackRecordings_CheckedChanged_1(object sender, EventArgs e)
        {
            UpdatePreviledges();

            if (sender is CheckBox)
            {
                if ((sender as CheckBox)!.Checked == false)
                {
                    m_checkBoxDeleteRecordings.Checked = false;
                    m_checkBoxDeleteRecordings.Enabled = false;

                    m_checkBoxProtectRecordings.Checked = false;
                    m_checkBoxProtectRecordings.Enabled = false;

                    m_checkBoxUnprotectRecordings.Checked = false;
                    m_checkBoxUnprotectRecordings.Enabled = false;

                    m_checkBoxExportRecordings.Checked = false;
                    m_checkBoxExportRecordings.Enabled = false;

                    m_checkBoxStartISCSIBackup.Checked = false;
                    m_checkBoxStartISCSIBackup.Enabled = false;

                    m_checkBoxDeleteISCSIBackup.Checked = false;
                    m_checkBoxDeleteISCSIBackup.Enabled = false;
                }
                else
                {
                    m_checkBoxDeleteRecordings.Enabled = true;

                    m_checkBoxProtectRecordings.Enabled = true;

                    m_checkBoxUnprotectRecordings.Enabled = true;

                    m_checkBoxExportRecordings.Enabled = true;

                    m_checkBoxStartISCSIBackup.Enabled = true;

                    m_checkBoxDeleteISCSIBackup.Enabled = true;
                }
            }
        }

        private void m_checkBoxDeleteRecordings_CheckedChanged_1(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxProtectRecordings_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxUnprotectRecordings_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxExportRecordings_CheckedChanged_1(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxStartISCSIBackup_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxDeleteISCSIBackup_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        /// <summary>
        /// Mirrors into the other dual authorization box, whose handler mirrors back. The second
        /// assignment sets the value the box already has, so CheckedChanged does not fire again and
        /// there is no loop.
        /// </summary>
        private void m_checkBoxDualAuthorization_CheckedChanged(object sender, EventArgs e)
        {
            m_checkBoxDualAuthorizationVIDOS.Checked = m_checkBoxDualAuthorization.Checked;
            UpdatePreviledges();
        }

        private void m_checkBoxUseTranscoder_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxUseVIDOSPermissions_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxCloseApplication_CheckedChanged_1(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxExitFullScreenMode_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxConfiguration_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxModifyPreset_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxRecordingMenu_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        private void m_checkBoxConnectMenu_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        /// <summary>
        /// Mirror of m_checkBoxDualAuthorization_CheckedChanged. Both boxes stand for bit 0x400000.
        /// </summary>
        private void m_checkBoxDualAuthorizationVIDOS_CheckedChanged(object sender, EventArgs e)
        {
            m_checkBoxDualAuthorization.Checked = m_checkBoxDualAuthorizationVIDOS.Checked;
            UpdatePreviledges();
        }

        /// <summary>
        /// The PTZ priority is stored by UpdatePreviledges together with the permission bits.
        /// </summary>
        private void m_numericUpDownPTZ_ValueChanged(object sender, EventArgs e)
        {
            UpdatePreviledges();
        }

        /// <summary>
        /// Rebuilds the bits of the selected group's Permission that have a check box here out of
        /// the check boxes. Bits with no box here are kept as they are. SelectedItem must be a key
        /// of m_groups when this runs.
        /// </summary>
        private void UpdatePreviledges()
        {
            if (m_loadingData)
            {
                return;
            }

            UserManagementAssistent.Group group = m_groups[m_listBoxGroups.SelectedItem!];

            // Clears every bit that has a check box here (mask 0x3FF807F) and keeps the rest.
            // Example: Permission 0x6001 with only live video checked gives 0x6001 & ~0x3FF807F =
            // 0x6000, then 0x6000 | 0x10000 = 0x16000.
            uint previledges = group.Permission & ~((uint)Rights.smViewLiveVideo | (uint)Rights.smMakeScreenshot | (uint)Rights.smPlaybackRecordings | (uint)Rights.smDeleteRecordings | (uint)Rights.smProtectRecordings | (uint)Rights.smUnprotectRecordings | (uint)Rights.smExportRecordings | (uint)Rights.smStartBackup | (uint)Rights.smDeleteBackup | (uint)Rights.smSecurityLogon | (uint)Rights.smUseTranscoder | (uint)Rights.vidosUseVIDOSpermissions | (uint)Rights.vidosCloseApplication | (uint)Rights.vidosCloseFullScreen | (uint)Rights.vidosConfiguration | (uint)Rights.vidosModifyPreset | (uint)Rights.vidosRecordingMenu | (uint)Rights.vidosConnectMenu);

            if (m_checkBoxViewLiveVideo.Checked)
            {
                previledges |= (uint)Rights.smViewLiveVideo;
            }
            if (m_checkBoxTakeScreenshots.Checked)
            {
                previledges |= (uint)Rights.vidosMakeScreenshot;
                // Both names have the value 0x8000, so these two lines set a single bit.
                previledges |= (uint)Rights.smMakeScreenshot;
            }
            if (m_checkBoxPlaybackRecordings.Checked)
            {
                previledges |= (uint)Rights.smPlaybackRecordings;
            }
            if (m_checkBoxDeleteRecordings.Checked)
            {
                previledges |= (uint)Rights.smDeleteRecordings;
            }
            if (m_checkBoxProtectRecordings.Checked)
            {
                previledges |= (uint)Rights.smProtectRecordings;
            }
            if (m_checkBoxUnprotectRecordings.Checked)
            {
                previledges |= (uint)Rights.smUnprotectRecordings;
            }
            if (m_checkBoxExportRecordings.Checked)
            {
                previledges |= (uint)Rights.smExportRecordings;
            }
            if (m_checkBoxStartISCSIBackup.Checked)
            {
                previledges |= (uint)Rights.smStartBackup;
            }
            if (m_checkBoxDeleteISCSIBackup.Checked)
            {
                previledges |= (uint)Rights.smDeleteBackup;
            }

            if (m_checkBoxDualAuthorization.Checked)
            {
                previledges |= (uint)Rights.smSecurityLogon;
            }
            if (m_checkBoxUseTranscoder.Checked)
            {
                previledges |= (uint)Rights.smUseTranscoder;
            }

            if (m_checkBoxUseVIDOSPermissions.Checked)
            {
                previledges |= (uint)Rights.vidosUseVIDOSpermissions;
            }
            if (m_checkBoxCloseApplication.Checked)
            {
                previledges |= (uint)Rights.vidosCloseApplication;
            }
            if (m_checkBoxExitFullScreenMode.Checked)
            {
                previledges |= (uint)Rights.vidosCloseFullScreen;
            }
            if (m_checkBoxConfiguration.Checked)
            {
                previledges |= (uint)Rights.vidosConfiguration;
            }
            if (m_checkBoxModifyPreset.Checked)
            {
                previledges |= (uint)Rights.vidosModifyPreset;
            }
            if (m_checkBoxRecordingMenu.Checked)
            {
                previledges |= (uint)Rights.vidosRecordingMenu;
            }
            if (m_checkBoxConnectMenu.Checked)
            {
                previledges |= (uint)Rights.vidosConnectMenu;
            }
            if (m_checkBoxDualAuthorizationVIDOS.Checked)
            {
                previledges |= (uint)Rights.vidosSecurityLogon;
            }

            // Stored on the Group taken from m_groups, the same object that LoadValues took from
            // the database's Groups.
            group.Permission = previledges;

            uint ptzPriority = 0;

            try
            {
                // Convert.ToUInt32 on a decimal rounds to the nearest whole number and throws
                // OverflowException below zero or above uint.MaxValue. The catch turns that into
                // priority 0.
                ptzPriority = Convert.ToUInt32(m_numericUpDownPTZ.Value);
            }
            catch (Exception)
            {
                ptzPriority = 0;
            }

            group.Priority = ptzPriority;

            // Any rights or priority change marks the page dirty, so the parent knows there is
            // something to save.
            m_parent.IsValueChanged = true;
        }

        private void m_textBoxPasswordConfirm_KeyDown_1(object sender, KeyEventArgs e)
        {
            KeyDownPriv(sender, e);
        }

        private void m_textBoxPassword_KeyDown_1(object sender, KeyEventArgs e)
        {
            KeyDownPriv(sender, e);
        }

        /// <summary>
        /// Suppresses Ctrl+C, Ctrl+V and Ctrl+X in both password boxes. Because &amp;&amp; binds
        /// tighter than ||, each Control-plus-key pair is tested as a unit.
        /// </summary>
        private void KeyDownPriv(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.C || e.Control && e.KeyCode == Keys.V || e.Control && e.KeyCode == Keys.X)
            {
                e.SuppressKeyPress = true;
            }
        }

        private void m_textBoxPassword_TextChanged_1(object sender, EventArgs e)
        {
            VerifyPassword();
        }

        private void m_textBoxPasswordConfirm_TextChanged(object sender, EventArgs e)
        {
            VerifyPassword();
        }

        /// <summary>
        /// Runs on every text change in either password box, with three outcomes. Invalid
        /// characters show a warning and lock the lists and buttons. Equal entries store the
        /// password on the selected user and unlock. A mismatch shows the strength score and keeps
        /// the lock. Example: typing "ab" in the first box while the second still holds the old
        /// password locks the control. Typing "ab" into the second box then stores "ab" and
        /// unlocks.
        /// </summary>
        private void VerifyPassword()
        {
            // do not check if we are loading
            if (m_loadingData)
            {
                return;
            }

            // do nothing if nothing selected
            if (m_listBoxUsers.SelectedItem == null)
            {
                return;
            }

            UserManagementAssistent.User? user;
            UserManagementAssistent.Group group;
            string userName = (m_listBoxUsers.SelectedItem as string)!;

            // Nothing is checked or stored when the selected name or its group is not in the
            // loaded database.
            if (!GetGroupAndUser(userName, out group!, out user!))
            {
                return;
            }

            if (m_textBoxPassword.IsValid() == false || m_textBoxPasswordConfirm.IsValid() == false)
            {
                m_warningLabel.WarningText = tr("Password contains invalid characters!");
                m_warningLabel.Visible = true;
                EnableControls(false, group);
                return;
            }
            else if (m_textBoxPassword.Value == m_textBoxPasswordConfirm.Value)
            {
                m_warningLabel.Visible = false;
                // Written straight onto the User entry from the database. The page is marked dirty
                // even when the text equals the stored password.
                user.Password = m_textBoxPassword.Value;
                EnableControls(true, group);
                m_parent.IsValueChanged = true;
            }
            else
            {
                // Check Password strength
                int strengthScore = 0;
                string strengthLog = "";
                Color rowColor = Color.White;
                // The meter fills the score, the explanation text and a colour through the ref
                // arguments. The colour becomes the password box background.
                m_passwordStrengthMeter.CheckPasswordWithDetails(m_textBoxPassword.Value, ref strengthScore, ref strengthLog, ref rowColor);
                m_textBoxPassword.BackColor = rowColor;
                m_warningLabel.WarningText = String.Format(tr("Score {0}: {1}") + "\n" + tr("Remember to confirm password."), strengthScore, strengthLog); ;
                m_warningLabel.Visible = true;

                EnableControls(false, group);
            }
        }

        /// <summary>
        /// Locks or unlocks both lists and all three buttons, so a half-typed password cannot be
        /// left behind by switching selection. The tabs change only for groups other than 1 and 101
        /// and only while the group list is focused. Because the password boxes are enabled only
        /// while the user list is focused, calls from VerifyPassword normally leave the tabs as
        /// they are.
        /// </summary>
        private void EnableControls(bool enabled, UserManagementAssistent.Group group)
        {
            if (group.GroupID != 1 && group.GroupID != 101 && GroupListFocused == true)
            {
                m_tabControl.Enabled = enabled;
            }
            m_listBoxUsers.Enabled = enabled;
            m_listBoxGroups.Enabled = enabled;
            m_buttonAdd.Enabled = enabled;
            m_buttonEdit.Enabled = enabled;
            m_buttonRemove.Enabled = enabled;
        }

        /// <summary>
        /// Ignored while m_editList is set. Otherwise it remembers the group name and loads its
        /// rights into the check boxes. It then rebuilds the user list and m_users from every user
        /// whose GroupID matches, sets whether the rights tabs are enabled and restores the user
        /// selection.
        /// </summary>
        private void m_listBoxGroups_SelectedIndexChanged(object? sender, EventArgs e)
        {
            if (m_editList)
            {
                return;
            }

            string? groupName = m_listBoxGroups.SelectedItem as string;
            if (groupName != null)
            {
                m_lastSelectedGroup = groupName;
            }

            // load users
            m_listBoxUsers.Items.Clear();

            if (m_listBoxGroups.SelectedItem == null || !m_groups.ContainsKey(m_listBoxGroups.SelectedItem))
            {
                return;
            }

            int groupID = m_groups[m_listBoxGroups.SelectedItem].GroupID;
            LoadPreviledges(m_groups[m_listBoxGroups.SelectedItem]);

            // Dropping the previous group's users here keeps m_users aligned with the user list.
            m_users.Clear();

            if (m_userMgmtAssi.UserManagementData.ContainsKey(m_systemconfig) == false)
            {
                return;
            }

            Dictionary<string, UserManagementAssistent.User> users = m_userMgmtAssi.UserManagementData[m_systemconfig].Users;

            foreach (UserManagementAssistent.User user in users.Values)
            {
                if (user.GroupID == groupID)
                {
                    // Add User
                    m_listBoxUsers.Items.Add(user.Name);
                    // Overwriting rather than calling Add keeps a repeated name from throwing.
                    if (m_users.ContainsKey(user.Name))
                    {
                        m_users[user.Name] = user;
                    }
                    else
                    {
                        m_users.Add(user.Name, user);
                    }
                }
            }

            // disable admin and service group
            if (groupID == 1 || groupID == 101 || GroupListFocused == false)
            {
                m_tabControl.Enabled = false;
            }
            else
            {
                m_tabControl.Enabled = true;
            }

            // Restores the last chosen user, which raises the user selection handler and fills the
            // password boxes.
            PreSelectUser();

            UpdateButtonStates();
        }

        /// <summary>
        /// Fills both password boxes with the stored password while m_loadingData is set, so
        /// VerifyPassword neither runs nor marks anything dirty. With no selection it empties both
        /// boxes. It is also called directly from MouseDown and from the button handlers with null
        /// arguments, which it does not read.
        /// </summary>
        private void m_listBoxUsers_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            m_loadingData = true;
            string? userName = m_listBoxUsers.SelectedItem as string;
            if (userName == null)
            {
                m_textBoxPassword.Value = "";
                m_textBoxPasswordConfirm.Value = "";
                m_loadingData = false;
                return;
            }

            m_lastSelectedUser = userName;

            UserManagementAssistent.Group group;
            UserManagementAssistent.User user;

            GetGroupAndUser(userName, out group, out user);

            if (group == null || user == null)
            {
                // Reached when the listed name has no user or group in the loaded database. The
                // parent shows an error status and a log entry is written.
                m_parent.SetStatus(ControlStatus.Error, tr("Internal error."), null);
                Logger.Log("BVC User Management", "Invalid User Or Group");
                return;
            }

            m_textBoxPassword.Value = user.Password;
            m_textBoxPasswordConfirm.Value = user.Password;

            // The password box becomes usable once a real user is selected.
            m_groupBoxPassword.Enabled = true;
            m_loadingData = false;
            UpdateButtonStates();
        }

        private void m_listBoxGroups_Click(object sender, EventArgs e)
        {
            GroupListFocused = true;
        }

        private void m_listBoxUsers_Click(object sender, EventArgs e)
        {
            GroupListFocused = false;
        }

        /// <summary>
        /// MouseDown sets the focus as well as Click, so the focus switch happens before any
        /// selection change is handled.
        /// </summary>
        private void m_listBoxGroups_MouseDown(object sender, MouseEventArgs e)
        {
            GroupListFocused = true;
        }

        /// <summary>
        /// Selects the remembered user if it is in the current list, otherwise the first entry.
        /// With an empty list it does nothing. Example: a remembered user who is not in the newly
        /// selected group leads to index 0.
        /// </summary>
        private void PreSelectUser()
        {
            //load last selected user
            if (m_listBoxUsers.Items.Count > 0)
            {
                //if nothing was selected before, select first in the list
                if (m_lastSelectedUser == null)
                {
                    m_listBoxUsers.SelectedIndex = 0;
                }
                else
                {
                    int i = 0;
                    bool found = false;
                    for (; i < m_listBoxUsers.Items.Count; i++)
                    {
                        if ((m_listBoxUsers.Items[i] as string) == m_lastSelectedUser)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        m_listBoxUsers.SelectedIndex = i;
                    }
                    else
                    {
                        m_listBoxUsers.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the remembered group if it is still listed, otherwise the first one, and then
        /// restores the user. Setting SelectedIndex to the index it already has raises no
        /// SelectedIndexChanged, so the explicit PreSelectUser call below also covers that case.
        /// </summary>
        private void PreselectGroup()
        {
            if (m_listBoxGroups.Items.Count == 0)
            {
                return;
            }
            if (m_lastSelectedGroup == null)
            {
                //if nothing was selected before, select first group in the list
                m_listBoxGroups.SelectedIndex = 0;
            }
            else
            {
                int i = 0;
                bool found = false;
                for (; i < m_listBoxGroups.Items.Count; i++)
                {
                    if ((m_listBoxGroups.Items[i] as string) == m_lastSelectedGroup)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    m_listBoxGroups.SelectedIndex = i;
                }
                else
                {
                    m_listBoxGroups.SelectedIndex = 0;
                }
            }

            PreSelectUser();
        }

        /// <summary>
        /// Accepts a user name dragged from the user list by m_listBoxUsers_MouseDown. The user is
        /// moved to the group under the drop point, and that group becomes the selected one so the
        /// moved user is shown.
        /// </summary>
        private void m_listBoxGroups_DragDrop(object sender, DragEventArgs e)
        {
            // check if DragDrop event is text
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string draggedUser = (string)e.Data.GetData(DataFormats.StringFormat);

                Point point = m_listBoxGroups.PointToClient(new Point(e.X, e.Y));
                int index = m_listBoxGroups.IndexFromPoint(point.X, point.Y);
                // IndexFromPoint gives a negative index when the drop lands below the last item.
                // Such drops are ignored.
                if (index < 0)
                {
                    return;
                }

                string destGroupName = m_listBoxGroups.Items[index].ToString()!;

                UserManagementAssistent.Group group, newGroup;
                UserManagementAssistent.User user;

                GetGroupAndUser(draggedUser, out group!, out user!);

                // The list items are the group names, so the item text is the m_groups key.
                newGroup = m_groups[destGroupName];
                // Only GroupID changes. The user keeps its name key in the database's Users.
                user.GroupID = newGroup.GroupID;

                m_lastSelectedGroup = destGroupName;
                PreselectGroup();

                m_parent.IsValueChanged = true;
            }
        }

        private void m_listBoxGroups_DragOver(object sender, DragEventArgs e)
        {
            // Allows every drop effect for any dragged data. DragDrop then checks for text.
            e.Effect = DragDropEffects.All;
        }

        /// <summary>
        /// Gives the user list focus, refreshes the password boxes for the selection and starts a
        /// drag of the item under the cursor. DoDragDrop runs its own loop until the drop ends. The
        /// m_srvadminUserName user is never dragged.
        /// </summary>
        private void m_listBoxUsers_MouseDown(object sender, MouseEventArgs e)
        {
            GroupListFocused = false;
            if (m_listBoxUsers.Items.Count == 0)
            {
                return;
            }
            // DragDrop Event
            int index = m_listBoxUsers.IndexFromPoint(e.X, e.Y);
            if (index < 0)
            {
                return;
            }
            // Called directly so the password boxes and m_lastSelectedUser match the selection
            // before the drag starts.
            m_listBoxUsers_SelectedIndexChanged_1(sender, null!);

            string draggedUser = m_listBoxUsers.Items[index].ToString()!;

            // dont allow to move srvadmin
            if (draggedUser == m_srvadminUserName)
            {
                return;
            }
            else
            {
                // perform drag drop
                DragDropEffects dde = DoDragDrop(draggedUser, DragDropEffects.All);
            }
        }

        /// <summary>
        /// Focus decides whether a group or a user is added. m_editList stops the group handler
        /// from firing while the list changes. The matching handler is then run once to show the
        /// new state.
        /// </summary>
        private void m_buttonAdd_Click_1(object sender, EventArgs e)
        {
            if (GroupListFocused == true)
            {
                m_editList = true;
                AddGroup();
                m_editList = false;
                // Loads the rights and users of the newly selected group, which needs the m_groups
                // entry that AddGroup adds.
                m_listBoxGroups_SelectedIndexChanged(null, null!);
            }
            else
            {
                m_editList = true;
                AddUser();
                m_editList = false;
                m_listBoxUsers_SelectedIndexChanged_1(null, null!);
            }
        }

        /// <summary>
        /// Acts on the focused list. m_editList blocks the group handler while EditGroup replaces
        /// the renamed item.
        /// </summary>
        private void m_buttonEdit_Click(object sender, EventArgs e)
        {
            m_editList = true;
            if (GroupListFocused == true)
            {
                EditGroup();
            }
            else
            {
                EditUser();
            }
            m_editList = false;
        }

        /// <summary>
        /// After a confirmed removal the first remaining item is selected and its data loaded. An
        /// empty list leaves nothing selected.
        /// </summary>
        private void m_buttonRemove_Click_1(object sender, EventArgs e)
        {
            bool isChangeNowValid = false;
            if (GroupListFocused == true)
            {
                m_editList = true;
                isChangeNowValid = RemoveGroup();
                m_editList = false;

                if (isChangeNowValid)
                {
                    if (m_listBoxGroups.Items.Count > 0)
                    {
                        m_listBoxGroups.SelectedIndex = 0;
                        m_listBoxGroups_SelectedIndexChanged(null, null!);
                    }
                }
            }
            else
            {
                m_editList = true;
                isChangeNowValid = RemoveUser();
                m_editList = false;

                if (isChangeNowValid)
                {
                    if (m_listBoxUsers.Items.Count > 0)
                    {
                        m_listBoxUsers.SelectedIndex = 0;
                        m_listBoxUsers_SelectedIndexChanged_1(null, null!);
                    }
                }
            }
        }

        /// <summary>
        /// Edit and Remove need a selection in the focused list. They are also disabled for group
        /// IDs 1 and 101 and for the srvadmin user. Add is always enabled.
        /// </summary>
        private void UpdateButtonStates()
        {
            // Layout is suspended so the button changes are applied in one pass.
            SuspendLayout();

            // first in little boxes -> be sure to enable all buttons
            m_buttonAdd.Enabled = true;
            m_buttonEdit.Enabled = true;
            m_buttonRemove.Enabled = true;

            if (GroupListFocused == true)
            {
                if (m_listBoxGroups.SelectedIndex < 0)
                {
                    m_buttonEdit.Enabled = false;
                    m_buttonRemove.Enabled = false;
                }

                //disable edit and remove button for ServiceGroup and AdminGroup
                if (m_listBoxGroups.SelectedItem != null)
                {
                    // The indexer throws KeyNotFoundException if the selected name has no m_groups
                    // entry.
                    UserManagementAssistent.Group group = m_groups[m_listBoxGroups.SelectedItem];
                    if (group.GroupID == 1 || group.GroupID == 101)
                    {
                        m_buttonEdit.Enabled = false;
                        m_buttonRemove.Enabled = false;
                    }
                }
            }
            else
            {
                if (m_listBoxUsers.SelectedIndex < 0)
                {
                    m_buttonEdit.Enabled = false;
                    m_buttonRemove.Enabled = false;
                }

                //disable edit and remove button for srvadmin
                if (m_listBoxUsers.SelectedItem != null)
                {
                    // The is-pattern also fails on a null entry, so only a real m_srvadminUserName
                    // user disables the buttons.
                    if (m_userMgmtAssi.UserManagementData[m_systemconfig].Users[(m_listBoxUsers.SelectedItem as string)!] is UserManagementAssistent.User user && user.Name == m_srvadminUserName)
                    {
                        m_buttonEdit.Enabled = false;
                        m_buttonRemove.Enabled = false;
                    }
                }
            }

            ResumeLayout();
        }

        /// <summary>
        /// Takes the lowest free group ID and asks a dialog for a name, giving it the existing
        /// names. It then adds the group to the database, to the group list and to m_groups.
        /// </summary>
        private void AddGroup()
        {
            //look for free group id
            int groupId = GetFreeGroupID();

            // -1 comes from GetFreeGroupID when no ID is free or no configuration is loaded.
            if (groupId == -1)
            {
                MessageBox.Show(tr("No further groups can be added.\nThe system is limited to 32 groups."),
                    tr("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //collect group names
            List<string> groupNames = new();

            foreach (string name in m_groups.Keys)
            {
                groupNames.Add(name);
            }

            //open dialog and add group
            AddEditGroup dlg = new(AddEditGroup.Mode.Add, groupNames);

            // wait for result
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // add group data structures
                UserManagementAssistent.Group group = new UserManagementAssistent.Group(groupId, dlg.GroupName, 0x01, 0xffbfffff);

                // add group to database
                m_userMgmtAssi.UserManagementData[m_systemconfig].Groups.Add(groupId, group);

                // add group to group list
                m_listBoxGroups.Items.Add(dlg.GroupName);

                //select new group
                m_listBoxGroups.SelectedIndex = m_listBoxGroups.Items.IndexOf(dlg.GroupName);

                // add to helper java structure
                m_groups.Add(dlg.GroupName, group);

                m_parent.IsValueChanged = true;
            }

        }

        /// <summary>
        /// Returns the lowest ID from 2 through 29 that has no group, or -1. Example: with groups
        /// 1, 2, 3 and 101 loaded it returns 4. IDs 1 and 101 are never handed out by this search.
        /// </summary>
        private int GetFreeGroupID()
        {
            if (m_userMgmtAssi.UserManagementData.ContainsKey(m_systemconfig) == false)
            {
                return -1;
            }

            UserManagementAssistent.DatabaseSet databaseSet = m_userMgmtAssi.UserManagementData[m_systemconfig];

            for (int i = 2; i <= 29; i++)
            {
                if (databaseSet.Groups.ContainsKey(i) == false)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Renames the selected group through the dialog. The new name goes on the Group, is
        /// re-keyed in m_groups and replaces the list item at the same index. The database needs no
        /// re-keying because its Groups are keyed by ID.
        /// </summary>
        private void EditGroup()
        {
            if (m_listBoxGroups.SelectedItem == null)
            {
                return;
            }

            if (m_listBoxGroups.SelectedIndex < 0)
            {
                return;
            }

            UserManagementAssistent.Group group = m_groups[m_listBoxGroups.SelectedItem];

            //collect group names
            List<string> groupNames = new();

            foreach (string name in m_groups.Keys)
            {
                groupNames.Add(name);
            }

            //open dialog and add group
            AddEditGroup dlg = new(AddEditGroup.Mode.Edit, groupNames);

            dlg.GroupName = group.Name;

            // wait for user result
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                group.Name = dlg.GroupName;

                int selectedIndex = m_listBoxGroups.SelectedIndex;

                // check if group name changed groups list is sorted this must be checked
                m_groups.Remove(m_listBoxGroups.SelectedItem);
                m_groups.Add(group.Name, group);

                // remove group
                m_listBoxGroups.Items.RemoveAt(selectedIndex);

                // add new group.Name at the old position
                m_listBoxGroups.Items.Insert(selectedIndex, group.Name);

                // select
                m_listBoxGroups.SelectedIndex = selectedIndex;

                m_parent.IsValueChanged = true;
            }
        }

        /// <summary>
        /// After confirmation, deletes the selected group and every user whose GroupID matches.
        /// Each is removed from the database, from m_users and from the list boxes. Returns true
        /// only when something was deleted.
        /// </summary>
        private bool RemoveGroup()
        {
            if (m_listBoxGroups.SelectedItem == null)
            {
                return false;
            }

            // wait for return value
            if (MessageBox.Show(tr("Do you really want to delete the selected group and the corresponding users?"), tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {

                UserManagementAssistent.Group group = m_groups[m_listBoxGroups.SelectedItem];

                // get all current users
                List<UserManagementAssistent.User> userList = new();

                foreach (UserManagementAssistent.User user in m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Values)
                {
                    if (user.GroupID == group.GroupID)
                    {
                        userList.Add(user);
                    }
                }

                // remove user from database and list
                foreach (UserManagementAssistent.User user in userList)
                {
                    // remove user from database
                    m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Remove(user.Name);

                    // remove from the java structure
                    if (m_users.ContainsKey(user.Name))
                    {
                        m_users.Remove(user.Name);
                    }

                    // remove from the list
                    if (m_listBoxUsers.Items.Contains(user.Name))
                    {
                        m_listBoxUsers.Items.Remove(user.Name);
                    }
                }

                // delete group
                m_userMgmtAssi.UserManagementData[m_systemconfig].Groups.Remove(group.GroupID);

                // delete group from java structure
                if (m_groups.ContainsKey(group.Name))
                {
                    m_groups.Remove(group.Name);
                }

                // delete group from list
                if (m_listBoxGroups.Items.Contains(group.Name))
                {
                    m_listBoxGroups.Items.Remove(group.Name);
                }

                m_parent.IsValueChanged = true;

                return true;
            }
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Needs a selected group, which the dialog uses as the default group. The dialog gets
        /// every user name in the database and every listed group. The new user goes into the
        /// database in the group the dialog returns. It is shown only if that group is the one
        /// currently selected.
        /// </summary>
        private void AddUser()
        {
            if (m_listBoxGroups.SelectedIndex < 0)
            {
                return;
            }

            // get selected group
            UserManagementAssistent.Group group = m_groups[m_listBoxGroups.SelectedItem!];

            // collect user names
            List<string> userNames = new();
            foreach (UserManagementAssistent.User user in m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Values)
            {
                userNames.Add(user.Name);
            }

            //collect group names
            System.Collections.Specialized.StringCollection groupNames = new();
            foreach (string item in m_listBoxGroups.Items)
            {
                groupNames.Add(item);
            }

            //open dialog and add user + password
            EditUserDialog dlg = new(userNames);
            dlg.SetGroups(groupNames);
            dlg.Group = group.Name;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // if user selected other group overwrite default group
                group = m_groups[dlg.Group];

                // add user to database
                UserManagementAssistent.User userSer = new(group.GroupID, dlg.UserName, dlg.Password);
                // Dictionary.Add throws ArgumentException if a user with that name already exists
                // in the database.
                m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Add(userSer.Name, userSer);

                // if the displayed group is the selected in both added the user to the database and list
                if (dlg.Group == (m_listBoxGroups.SelectedItem as string))
                {
                    m_users.Add(userSer.Name, userSer);

                    // add userData to group list
                    m_listBoxUsers.Items.Add(userSer.Name);
                    m_listBoxUsers.SelectedIndex = m_listBoxUsers.Items.IndexOf(userSer.Name);
                }

                m_parent.IsValueChanged = true;
            }

        }

        /// <summary>
        /// Lets the dialog change the selected user's group, name and password. A group change
        /// removes the user from the current list and m_users. A rename re-keys the database entry,
        /// and also the list and m_users when the user is still shown. The password is always
        /// copied back.
        /// </summary>
        private void EditUser()
        {
            // check if group selected (if no list is empty)
            if (m_listBoxGroups.SelectedItem == null || m_listBoxUsers.SelectedItem == null)
            {
                return;
            }

            if (m_listBoxGroups.SelectedIndex < 0)
            {
                return;
            }

            if (m_listBoxUsers.SelectedIndex < 0)
            {
                return;
            }

            // get selected group and user
            UserManagementAssistent.Group group = m_groups[m_listBoxGroups.SelectedItem];
            UserManagementAssistent.User user = m_users[m_listBoxUsers.SelectedItem];

            // remember old data
            UserManagementAssistent.Group oldGroup = group;

            // collect user names
            List<string> userNames = new();
            foreach (UserManagementAssistent.User usr in m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Values)
            {
                userNames.Add(usr.Name);
            }

            //collect group names
            System.Collections.Specialized.StringCollection groupNames = new();
            foreach (string item in m_listBoxGroups.Items)
            {
                groupNames.Add(item);
            }

            //open dialog and add user + password
            EditUserDialog dlg = new(userNames);
            dlg.SetGroups(groupNames);
            dlg.Group = group.Name;
            dlg.UserName = user.Name;
            dlg.Password = user.Password;

            // wait for dialog result
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // save new group (user could be changed to other group)
                UserManagementAssistent.Group newGroup = m_groups[dlg.Group];

                // if user was moved to a different group delete the user from the old list and java structure
                if (oldGroup != newGroup)
                {
                    // save new group id
                    user.GroupID = newGroup.GroupID;

                    // no delete all user references
                    m_users.Remove(user.Name);
                    m_listBoxUsers.Items.Remove(user.Name);
                }

                // check if user.Name changed
                if (user.Name != dlg.UserName)
                {
                    // deselect user if selected
                    int userindex = m_listBoxUsers.Items.IndexOf(user.Name);
                    if (userindex >= 0)
                    {
                        // remove user from selected group
                        m_users.Remove(user.Name);
                        m_users.Add(dlg.UserName, user); // add same user with different name

                        m_listBoxUsers.Items.RemoveAt(userindex);   // list sorted -> remove and insert
                        m_listBoxUsers.Items.Insert(userindex, dlg.UserName);
                    }

                    // Must come before user.Name changes, because the database key is the old
                    // name.
                    m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Remove(user.Name);

                    user.Name = dlg.UserName;
                    m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Add(user.Name, user);
                }

                user.Password = dlg.Password;
                m_parent.IsValueChanged = true;
            }
        }

        /// <summary>
        /// After confirmation, removes the selected user from m_users, from the list and from the
        /// database by name. Returns whether it did.
        /// </summary>
        private bool RemoveUser()
        {
            if (m_listBoxUsers.SelectedItem == null)
            {
                return false;
            }

            // wait for return value
            if (MessageBox.Show(tr("Do you really want to delete the selected user?"),
                tr("Warning"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {

                // get user and remove from database and list
                UserManagementAssistent.User user = m_users[m_listBoxUsers.SelectedItem];
                m_users.Remove(user.Name);
                m_listBoxUsers.Items.Remove(user.Name);
                m_userMgmtAssi.UserManagementData[m_systemconfig].Users.Remove(user.Name);

                m_parent.IsValueChanged = true;

                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Disposes designer components, if any, then the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the child controls and wires their events. The group list has
        /// AllowDrop set, so it can receive users dragged from the user list. Both password boxes
        /// accept at most 19 characters. The password group box starts disabled and the warning
        /// label hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_panelUserCreator = new System.Windows.Forms.Panel();
            this.m_listBoxGroups = new System.Windows.Forms.ListBox();
            this.m_listBoxUsers = new System.Windows.Forms.ListBox();
            this.m_labelGroups = new System.Windows.Forms.Label();
            this.m_labelUsers = new System.Windows.Forms.Label();
            this.m_groupBoxPassword = new System.Windows.Forms.GroupBox();
            this.m_labelConfirm = new System.Windows.Forms.Label();
            this.m_textBoxPassword = new Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox();
            this.m_textBoxPasswordConfirm = new Britetec.VidosLite.ConfigManager.Controls.PasswordTextBox();
            this.m_labelPassword = new System.Windows.Forms.Label();
            this.m_tabControl = new global::FlatTabControl.FlatTabControl();
            this.m_tabPageVRM = new System.Windows.Forms.TabPage();
            this.m_checkBoxUseTranscoder = new System.Windows.Forms.CheckBox();
            this.m_checkBoxDualAuthorization = new System.Windows.Forms.CheckBox();
            this.m_checkBoxDeleteISCSIBackup = new System.Windows.Forms.CheckBox();
            this.m_checkBoxStartISCSIBackup = new System.Windows.Forms.CheckBox();
            this.m_checkBoxExportRecordings = new System.Windows.Forms.CheckBox();
            this.m_checkBoxUnprotectRecordings = new System.Windows.Forms.CheckBox();
            this.m_checkBoxProtectRecordings = new System.Windows.Forms.CheckBox();
            this.m_checkBoxDeleteRecordings = new System.Windows.Forms.CheckBox();
            this.m_checkBoxPlaybackRecordings = new System.Windows.Forms.CheckBox();
            this.m_checkBoxTakeScreenshots = new System.Windows.Forms.CheckBox();
            this.m_checkBoxViewLiveVideo = new System.Windows.Forms.CheckBox();
            this.m_labelPTCControlPrio = new System.Windows.Forms.Label();
            this.m_numericUpDownPTZ = new System.Windows.Forms.NumericUpDown();
            this.m_checkBoxDualAuthorizationVIDOS = new System.Windows.Forms.CheckBox();
            this.m_checkBoxConnectMenu = new System.Windows.Forms.CheckBox();
            this.m_checkBoxRecordingMenu = new System.Windows.Forms.CheckBox();
            this.m_checkBoxModifyPreset = new System.Windows.Forms.CheckBox();
            this.m_checkBoxConfiguration = new System.Windows.Forms.CheckBox();
            this.m_checkBoxExitFullScreenMode = new System.Windows.Forms.CheckBox();
            this.m_checkBoxCloseApplication = new System.Windows.Forms.CheckBox();
            this.m_checkBoxUseVIDOSPermissions = new System.Windows.Forms.CheckBox();
            this.m_buttonAdd = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonEdit = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_buttonRemove = new Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Button();
            this.m_warningLabel = new Britetec.VidosLite.ConfigManager.Controls.WarningLabel();
            this.m_groupBoxPassword.SuspendLayout();
            this.m_tabControl.SuspendLayout();
            this.m_tabPageVRM.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPTZ)).BeginInit();
            this.SuspendLayout();
            // 
            // m_panelUserCreator
            // 
            this.m_panelUserCreator.AutoSize = true;
            this.m_panelUserCreator.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_panelUserCreator.Location = new System.Drawing.Point(3, 3);
            this.m_panelUserCreator.Name = "m_panelUserCreator";
            this.m_panelUserCreator.Size = new System.Drawing.Size(0, 0);
            this.m_panelUserCreator.TabIndex = 17;
            // 
            // m_listBoxGroups
            // 
            this.m_listBoxGroups.AllowDrop = true;
            this.m_listBoxGroups.FormattingEnabled = true;
            this.m_listBoxGroups.Location = new System.Drawing.Point(3, 23);
            this.m_listBoxGroups.Name = "m_listBoxGroups";
            this.m_listBoxGroups.Size = new System.Drawing.Size(120, 316);
            this.m_listBoxGroups.TabIndex = 18;
            this.m_listBoxGroups.DragOver += new System.Windows.Forms.DragEventHandler(this.m_listBoxGroups_DragOver);
            this.m_listBoxGroups.SelectedIndexChanged += new System.EventHandler(this.m_listBoxGroups_SelectedIndexChanged);
            this.m_listBoxGroups.DragDrop += new System.Windows.Forms.DragEventHandler(this.m_listBoxGroups_DragDrop);
            this.m_listBoxGroups.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_listBoxGroups_MouseDown);
            this.m_listBoxGroups.Click += new System.EventHandler(this.m_listBoxGroups_Click);
            // 
            // m_listBoxUsers
            // 
            this.m_listBoxUsers.FormattingEnabled = true;
            this.m_listBoxUsers.Location = new System.Drawing.Point(129, 23);
            this.m_listBoxUsers.Name = "m_listBoxUsers";
            this.m_listBoxUsers.Size = new System.Drawing.Size(120, 316);
            this.m_listBoxUsers.TabIndex = 19;
            this.m_listBoxUsers.SelectedIndexChanged += new System.EventHandler(this.m_listBoxUsers_SelectedIndexChanged_1);
            this.m_listBoxUsers.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_listBoxUsers_MouseDown);
            this.m_listBoxUsers.Click += new System.EventHandler(this.m_listBoxUsers_Click);
            // 
            // m_labelGroups
            // 
            this.m_labelGroups.AutoSize = true;
            this.m_labelGroups.Location = new System.Drawing.Point(3, 3);
            this.m_labelGroups.Name = "m_labelGroups";
            this.m_labelGroups.Size = new System.Drawing.Size(41, 13);
            this.m_labelGroups.TabIndex = 20;
            this.m_labelGroups.Text = "Groups";
            // 
            // m_labelUsers
            // 
            this.m_labelUsers.AutoSize = true;
            this.m_labelUsers.Location = new System.Drawing.Point(129, 3);
            this.m_labelUsers.Name = "m_labelUsers";
            this.m_labelUsers.Size = new System.Drawing.Size(34, 13);
            this.m_labelUsers.TabIndex = 21;
            this.m_labelUsers.Text = "Users";
            // 
            // m_groupBoxPassword
            // 
            this.m_groupBoxPassword.Controls.Add(this.m_labelConfirm);
            this.m_groupBoxPassword.Controls.Add(this.m_textBoxPassword);
            this.m_groupBoxPassword.Controls.Add(this.m_textBoxPasswordConfirm);
            this.m_groupBoxPassword.Controls.Add(this.m_labelPassword);
            this.m_groupBoxPassword.Enabled = false;
            this.m_groupBoxPassword.Location = new System.Drawing.Point(255, 7);
            this.m_groupBoxPassword.Name = "m_groupBoxPassword";
            this.m_groupBoxPassword.Size = new System.Drawing.Size(320, 78);
            this.m_groupBoxPassword.TabIndex = 22;
            this.m_groupBoxPassword.TabStop = false;
            this.m_groupBoxPassword.Text = "Password";
            // 
            // m_labelConfirm
            // 
            this.m_labelConfirm.AutoSize = true;
            this.m_labelConfirm.Location = new System.Drawing.Point(53, 48);
            this.m_labelConfirm.Name = "m_labelConfirm";
            this.m_labelConfirm.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_labelConfirm.Size = new System.Drawing.Size(42, 13);
            this.m_labelConfirm.TabIndex = 4;
            this.m_labelConfirm.Text = "Confirm";
            // 
            // m_textBoxPassword
            // 
            this.m_textBoxPassword.Location = new System.Drawing.Point(147, 19);
            this.m_textBoxPassword.MaxLength = 19;
            this.m_textBoxPassword.Name = "m_textBoxPassword";
            this.m_textBoxPassword.Size = new System.Drawing.Size(167, 20);
            this.m_textBoxPassword.TabIndex = 1;
            this.m_textBoxPassword.UseSystemPasswordChar = true;
            this.m_textBoxPassword.Value = "";
            this.m_textBoxPassword.TextChanged += new System.EventHandler(this.m_textBoxPassword_TextChanged_1);
            this.m_textBoxPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_textBoxPassword_KeyDown_1);
            // 
            // m_textBoxPasswordConfirm
            // 
            this.m_textBoxPasswordConfirm.Location = new System.Drawing.Point(147, 45);
            this.m_textBoxPasswordConfirm.MaxLength = 19;
            this.m_textBoxPasswordConfirm.Name = "m_textBoxPasswordConfirm";
            this.m_textBoxPasswordConfirm.Size = new System.Drawing.Size(167, 20);
            this.m_textBoxPasswordConfirm.TabIndex = 2;
            this.m_textBoxPasswordConfirm.UseSystemPasswordChar = true;
            this.m_textBoxPasswordConfirm.Value = "";
            this.m_textBoxPasswordConfirm.TextChanged += new System.EventHandler(this.m_textBoxPasswordConfirm_TextChanged);
            this.m_textBoxPasswordConfirm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_textBoxPasswordConfirm_KeyDown_1);
            // 
            // m_labelPassword
            // 
            this.m_labelPassword.AutoSize = true;
            this.m_labelPassword.Location = new System.Drawing.Point(6, 22);
            this.m_labelPassword.Name = "m_labelPassword";
            this.m_labelPassword.Size = new System.Drawing.Size(53, 13);
            this.m_labelPassword.TabIndex = 3;
            this.m_labelPassword.Text = "Password";
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_tabPageVRM);
            this.m_tabControl.Location = new System.Drawing.Point(255, 91);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(324, 281);
            this.m_tabControl.TabIndex = 24;
            // 
            // m_tabPageVRM
            // 
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxUseTranscoder);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxDualAuthorization);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxDeleteISCSIBackup);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxStartISCSIBackup);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxExportRecordings);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxUnprotectRecordings);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxProtectRecordings);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxDeleteRecordings);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxPlaybackRecordings);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxTakeScreenshots);
            this.m_tabPageVRM.Controls.Add(this.m_checkBoxViewLiveVideo);
            this.m_tabPageVRM.Location = new System.Drawing.Point(4, 22);
            this.m_tabPageVRM.Name = "m_tabPageVRM";
            this.m_tabPageVRM.Padding = new System.Windows.Forms.Padding(3);
            this.m_tabPageVRM.Size = new System.Drawing.Size(316, 255);
            this.m_tabPageVRM.TabIndex = 0;
            this.m_tabPageVRM.Text = "VRM Rights";
            this.m_tabPageVRM.UseVisualStyleBackColor = true;
            // 
            // m_checkBoxUseTranscoder
            // 
            this.m_checkBoxUseTranscoder.AutoSize = true;
            this.m_checkBoxUseTranscoder.Location = new System.Drawing.Point(6, 236);
            this.m_checkBoxUseTranscoder.Name = "m_checkBoxUseTranscoder";
            this.m_checkBoxUseTranscoder.Size = new System.Drawing.Size(98, 17);
            this.m_checkBoxUseTranscoder.TabIndex = 10;
            this.m_checkBoxUseTranscoder.Text = "Use transcoder";
            this.m_checkBoxUseTranscoder.UseVisualStyleBackColor = true;
            this.m_checkBoxUseTranscoder.CheckedChanged += new System.EventHandler(this.m_checkBoxUseTranscoder_CheckedChanged);
            // 
            // m_checkBoxDualAuthorization
            // 
            this.m_checkBoxDualAuthorization.AutoSize = true;
            this.m_checkBoxDualAuthorization.Location = new System.Drawing.Point(6, 213);
            this.m_checkBoxDualAuthorization.Name = "m_checkBoxDualAuthorization";
            this.m_checkBoxDualAuthorization.Size = new System.Drawing.Size(111, 17);
            this.m_checkBoxDualAuthorization.TabIndex = 9;
            this.m_checkBoxDualAuthorization.Text = "Dual authorization";
            this.m_checkBoxDualAuthorization.UseVisualStyleBackColor = true;
            this.m_checkBoxDualAuthorization.CheckedChanged += new System.EventHandler(this.m_checkBoxDualAuthorization_CheckedChanged);
            // 
            // m_checkBoxDeleteISCSIBackup
            // 
            this.m_checkBoxDeleteISCSIBackup.AutoSize = true;
            this.m_checkBoxDeleteISCSIBackup.Location = new System.Drawing.Point(6, 190);
            this.m_checkBoxDeleteISCSIBackup.Name = "m_checkBoxDeleteISCSIBackup";
            this.m_checkBoxDeleteISCSIBackup.Size = new System.Drawing.Size(125, 17);
            this.m_checkBoxDeleteISCSIBackup.TabIndex = 8;
            this.m_checkBoxDeleteISCSIBackup.Text = "Delete iSCSI backup";
            this.m_checkBoxDeleteISCSIBackup.UseVisualStyleBackColor = true;
            this.m_checkBoxDeleteISCSIBackup.CheckedChanged += new System.EventHandler(this.m_checkBoxDeleteISCSIBackup_CheckedChanged);
            // 
            // m_checkBoxStartISCSIBackup
            // 
            this.m_checkBoxStartISCSIBackup.AutoSize = true;
            this.m_checkBoxStartISCSIBackup.Location = new System.Drawing.Point(6, 167);
            this.m_checkBoxStartISCSIBackup.Name = "m_checkBoxStartISCSIBackup";
            this.m_checkBoxStartISCSIBackup.Size = new System.Drawing.Size(116, 17);
            this.m_checkBoxStartISCSIBackup.TabIndex = 7;
            this.m_checkBoxStartISCSIBackup.Text = "Start iSCSI backup";
            this.m_checkBoxStartISCSIBackup.UseVisualStyleBackColor = true;
            this.m_checkBoxStartISCSIBackup.CheckedChanged += new System.EventHandler(this.m_checkBoxStartISCSIBackup_CheckedChanged);
            // 
            // m_checkBoxExportRecordings
            // 
            this.m_checkBoxExportRecordings.AutoSize = true;
            this.m_checkBoxExportRecordings.Location = new System.Drawing.Point(6, 144);
            this.m_checkBoxExportRecordings.Name = "m_checkBoxExportRecordings";
            this.m_checkBoxExportRecordings.Size = new System.Drawing.Size(108, 17);
            this.m_checkBoxExportRecordings.TabIndex = 6;
            this.m_checkBoxExportRecordings.Text = "Export recordings";
            this.m_checkBoxExportRecordings.UseVisualStyleBackColor = true;
            this.m_checkBoxExportRecordings.CheckedChanged += new System.EventHandler(this.m_checkBoxExportRecordings_CheckedChanged_1);
            // 
            // m_checkBoxUnprotectRecordings
            // 
            this.m_checkBoxUnprotectRecordings.AutoSize = true;
            this.m_checkBoxUnprotectRecordings.Location = new System.Drawing.Point(6, 121);
            this.m_checkBoxUnprotectRecordings.Name = "m_checkBoxUnprotectRecordings";
            this.m_checkBoxUnprotectRecordings.Size = new System.Drawing.Size(125, 17);
            this.m_checkBoxUnprotectRecordings.TabIndex = 5;
            this.m_checkBoxUnprotectRecordings.Text = "Unprotect recordings";
            this.m_checkBoxUnprotectRecordings.UseVisualStyleBackColor = true;
            this.m_checkBoxUnprotectRecordings.CheckedChanged += new System.EventHandler(this.m_checkBoxUnprotectRecordings_CheckedChanged);
            // 
            // m_checkBoxProtectRecordings
            // 
            this.m_checkBoxProtectRecordings.AutoSize = true;
            this.m_checkBoxProtectRecordings.Location = new System.Drawing.Point(6, 98);
            this.m_checkBoxProtectRecordings.Name = "m_checkBoxProtectRecordings";
            this.m_checkBoxProtectRecordings.Size = new System.Drawing.Size(112, 17);
            this.m_checkBoxProtectRecordings.TabIndex = 4;
            this.m_checkBoxProtectRecordings.Text = "Protect recordings";
            this.m_checkBoxProtectRecordings.UseVisualStyleBackColor = true;
            this.m_checkBoxProtectRecordings.CheckedChanged += new System.EventHandler(this.m_checkBoxProtectRecordings_CheckedChanged);
            // 
            // m_checkBoxDeleteRecordings
            // 
            this.m_checkBoxDeleteRecordings.AutoSize = true;
            this.m_checkBoxDeleteRecordings.Location = new System.Drawing.Point(6, 75);
            this.m_checkBoxDeleteRecordings.Name = "m_checkBoxDeleteRecordings";
            this.m_checkBoxDeleteRecordings.Size = new System.Drawing.Size(109, 17);
            this.m_checkBoxDeleteRecordings.TabIndex = 3;
            this.m_checkBoxDeleteRecordings.Text = "Delete recordings";
            this.m_checkBoxDeleteRecordings.UseVisualStyleBackColor = true;
            this.m_checkBoxDeleteRecordings.CheckedChanged += new System.EventHandler(this.m_checkBoxDeleteRecordings_CheckedChanged_1);
            // 
            // m_checkBoxPlaybackRecordings
            // 
            this.m_checkBoxPlaybackRecordings.AutoSize = true;
            this.m_checkBoxPlaybackRecordings.Location = new System.Drawing.Point(6, 52);
            this.m_checkBoxPlaybackRecordings.Name = "m_checkBoxPlaybackRecordings";
            this.m_checkBoxPlaybackRecordings.Size = new System.Drawing.Size(122, 17);
            this.m_checkBoxPlaybackRecordings.TabIndex = 2;
            this.m_checkBoxPlaybackRecordings.Text = "Playback recordings";
            this.m_checkBoxPlaybackRecordings.UseVisualStyleBackColor = true;
            this.m_checkBoxPlaybackRecordings.CheckedChanged += new System.EventHandler(this.m_checkBoxPlaybackRecordings_CheckedChanged_1);
            // 
            // m_checkBoxTakeScreenshots
            // 
            this.m_checkBoxTakeScreenshots.AutoSize = true;
            this.m_checkBoxTakeScreenshots.Location = new System.Drawing.Point(6, 29);
            this.m_checkBoxTakeScreenshots.Name = "m_checkBoxTakeScreenshots";
            this.m_checkBoxTakeScreenshots.Size = new System.Drawing.Size(111, 17);
            this.m_checkBoxTakeScreenshots.TabIndex = 1;
            this.m_checkBoxTakeScreenshots.Text = "Take screenshots";
            this.m_checkBoxTakeScreenshots.UseVisualStyleBackColor = true;
            this.m_checkBoxTakeScreenshots.CheckedChanged += new System.EventHandler(this.m_checkBoxTakeScreenshots_CheckedChanged);
            // 
            // m_checkBoxViewLiveVideo
            // 
            this.m_checkBoxViewLiveVideo.AutoSize = true;
            this.m_checkBoxViewLiveVideo.Location = new System.Drawing.Point(6, 6);
            this.m_checkBoxViewLiveVideo.Name = "m_checkBoxViewLiveVideo";
            this.m_checkBoxViewLiveVideo.Size = new System.Drawing.Size(97, 17);
            this.m_checkBoxViewLiveVideo.TabIndex = 0;
            this.m_checkBoxViewLiveVideo.Text = "View live video";
            this.m_checkBoxViewLiveVideo.UseVisualStyleBackColor = true;
            this.m_checkBoxViewLiveVideo.CheckedChanged += new System.EventHandler(this.m_checkBoxViewLiveVideo_CheckedChanged);
            // 
            // m_labelPTCControlPrio
            // 
            this.m_labelPTCControlPrio.Location = new System.Drawing.Point(3, 205);
            this.m_labelPTCControlPrio.Name = "m_labelPTCControlPrio";
            this.m_labelPTCControlPrio.Size = new System.Drawing.Size(189, 31);
            this.m_labelPTCControlPrio.TabIndex = 10;
            this.m_labelPTCControlPrio.Text = "PTC control priority";
            // 
            // m_numericUpDownPTZ
            // 
            this.m_numericUpDownPTZ.Location = new System.Drawing.Point(198, 203);
            this.m_numericUpDownPTZ.Name = "m_numericUpDownPTZ";
            this.m_numericUpDownPTZ.Size = new System.Drawing.Size(60, 20);
            this.m_numericUpDownPTZ.TabIndex = 9;
            this.m_numericUpDownPTZ.ValueChanged += new System.EventHandler(this.m_numericUpDownPTZ_ValueChanged);
            // 
            // m_checkBoxDualAuthorizationVIDOS
            // 
            this.m_checkBoxDualAuthorizationVIDOS.AutoSize = true;
            this.m_checkBoxDualAuthorizationVIDOS.Location = new System.Drawing.Point(6, 167);
            this.m_checkBoxDualAuthorizationVIDOS.Name = "m_checkBoxDualAuthorizationVIDOS";
            this.m_checkBoxDualAuthorizationVIDOS.Size = new System.Drawing.Size(111, 17);
            this.m_checkBoxDualAuthorizationVIDOS.TabIndex = 8;
            this.m_checkBoxDualAuthorizationVIDOS.Text = "Dual authorization";
            this.m_checkBoxDualAuthorizationVIDOS.UseVisualStyleBackColor = true;
            this.m_checkBoxDualAuthorizationVIDOS.CheckedChanged += new System.EventHandler(this.m_checkBoxDualAuthorizationVIDOS_CheckedChanged);
            // 
            // m_checkBoxConnectMenu
            // 
            this.m_checkBoxConnectMenu.AutoSize = true;
            this.m_checkBoxConnectMenu.Location = new System.Drawing.Point(6, 144);
            this.m_checkBoxConnectMenu.Name = "m_checkBoxConnectMenu";
            this.m_checkBoxConnectMenu.Size = new System.Drawing.Size(95, 17);
            this.m_checkBoxConnectMenu.TabIndex = 7;
            this.m_checkBoxConnectMenu.Text = "Connect menu";
            this.m_checkBoxConnectMenu.UseVisualStyleBackColor = true;
            this.m_checkBoxConnectMenu.CheckedChanged += new System.EventHandler(this.m_checkBoxConnectMenu_CheckedChanged);
            // 
            // m_checkBoxRecordingMenu
            // 
            this.m_checkBoxRecordingMenu.AutoSize = true;
            this.m_checkBoxRecordingMenu.Location = new System.Drawing.Point(6, 121);
            this.m_checkBoxRecordingMenu.Name = "m_checkBoxRecordingMenu";
            this.m_checkBoxRecordingMenu.Size = new System.Drawing.Size(104, 17);
            this.m_checkBoxRecordingMenu.TabIndex = 6;
            this.m_checkBoxRecordingMenu.Text = "Recording menu";
            this.m_checkBoxRecordingMenu.UseVisualStyleBackColor = true;
            this.m_checkBoxRecordingMenu.CheckedChanged += new System.EventHandler(this.m_checkBoxRecordingMenu_CheckedChanged);
            // 
            // m_checkBoxModifyPreset
            // 
            this.m_checkBoxModifyPreset.AutoSize = true;
            this.m_checkBoxModifyPreset.Location = new System.Drawing.Point(6, 98);
            this.m_checkBoxModifyPreset.Name = "m_checkBoxModifyPreset";
            this.m_checkBoxModifyPreset.Size = new System.Drawing.Size(89, 17);
            this.m_checkBoxModifyPreset.TabIndex = 5;
            this.m_checkBoxModifyPreset.Text = "Modify scene";
            this.m_checkBoxModifyPreset.UseVisualStyleBackColor = true;
            this.m_checkBoxModifyPreset.CheckedChanged += new System.EventHandler(this.m_checkBoxModifyPreset_CheckedChanged);
            // 
            // m_checkBoxConfiguration
            // 
            this.m_checkBoxConfiguration.AutoSize = true;
            this.m_checkBoxConfiguration.Location = new System.Drawing.Point(6, 75);
            this.m_checkBoxConfiguration.Name = "m_checkBoxConfiguration";
            this.m_checkBoxConfiguration.Size = new System.Drawing.Size(88, 17);
            this.m_checkBoxConfiguration.TabIndex = 4;
            this.m_checkBoxConfiguration.Text = "Configuration";
            this.m_checkBoxConfiguration.UseVisualStyleBackColor = true;
            this.m_checkBoxConfiguration.CheckedChanged += new System.EventHandler(this.m_checkBoxConfiguration_CheckedChanged);
            // 
            // m_checkBoxExitFullScreenMode
            // 
            this.m_checkBoxExitFullScreenMode.AutoSize = true;
            this.m_checkBoxExitFullScreenMode.Location = new System.Drawing.Point(6, 52);
            this.m_checkBoxExitFullScreenMode.Name = "m_checkBoxExitFullScreenMode";
            this.m_checkBoxExitFullScreenMode.Size = new System.Drawing.Size(123, 17);
            this.m_checkBoxExitFullScreenMode.TabIndex = 3;
            this.m_checkBoxExitFullScreenMode.Text = "Exit full-screen mode";
            this.m_checkBoxExitFullScreenMode.UseVisualStyleBackColor = true;
            this.m_checkBoxExitFullScreenMode.CheckedChanged += new System.EventHandler(this.m_checkBoxExitFullScreenMode_CheckedChanged);
            // 
            // m_checkBoxCloseApplication
            // 
            this.m_checkBoxCloseApplication.AutoSize = true;
            this.m_checkBoxCloseApplication.Location = new System.Drawing.Point(6, 29);
            this.m_checkBoxCloseApplication.Name = "m_checkBoxCloseApplication";
            this.m_checkBoxCloseApplication.Size = new System.Drawing.Size(106, 17);
            this.m_checkBoxCloseApplication.TabIndex = 2;
            this.m_checkBoxCloseApplication.Text = "Close application";
            this.m_checkBoxCloseApplication.UseVisualStyleBackColor = true;
            this.m_checkBoxCloseApplication.CheckedChanged += new System.EventHandler(this.m_checkBoxCloseApplication_CheckedChanged_1);
            // 
            // m_checkBoxUseVIDOSPermissions
            // 
            this.m_checkBoxUseVIDOSPermissions.AutoSize = true;
            this.m_checkBoxUseVIDOSPermissions.Location = new System.Drawing.Point(6, 6);
            this.m_checkBoxUseVIDOSPermissions.Name = "m_checkBoxUseVIDOSPermissions";
            this.m_checkBoxUseVIDOSPermissions.Size = new System.Drawing.Size(138, 17);
            this.m_checkBoxUseVIDOSPermissions.TabIndex = 1;
            this.m_checkBoxUseVIDOSPermissions.Text = "Use VIDOS permissions";
            this.m_checkBoxUseVIDOSPermissions.UseVisualStyleBackColor = true;
            this.m_checkBoxUseVIDOSPermissions.CheckedChanged += new System.EventHandler(this.m_checkBoxUseVIDOSPermissions_CheckedChanged);
            // 
            // m_buttonAdd
            // 
            this.m_buttonAdd.Location = new System.Drawing.Point(2, 349);
            this.m_buttonAdd.Name = "m_buttonAdd";
            this.m_buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.m_buttonAdd.TabIndex = 25;
            this.m_buttonAdd.Text = "Add...";
            this.m_buttonAdd.UseVisualStyleBackColor = true;
            this.m_buttonAdd.Click += new System.EventHandler(this.m_buttonAdd_Click_1);
            // 
            // m_buttonEdit
            // 
            this.m_buttonEdit.Location = new System.Drawing.Point(88, 349);
            this.m_buttonEdit.Name = "m_buttonEdit";
            this.m_buttonEdit.Size = new System.Drawing.Size(75, 23);
            this.m_buttonEdit.TabIndex = 26;
            this.m_buttonEdit.Text = "Edit...";
            this.m_buttonEdit.UseVisualStyleBackColor = true;
            this.m_buttonEdit.Click += new System.EventHandler(this.m_buttonEdit_Click);
            // 
            // m_buttonRemove
            // 
            this.m_buttonRemove.Location = new System.Drawing.Point(174, 349);
            this.m_buttonRemove.Name = "m_buttonRemove";
            this.m_buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.m_buttonRemove.TabIndex = 27;
            this.m_buttonRemove.Text = "Remove";
            this.m_buttonRemove.UseVisualStyleBackColor = true;
            this.m_buttonRemove.Click += new System.EventHandler(this.m_buttonRemove_Click_1);
            // 
            // m_warningLabel
            // 
            this.m_warningLabel.Location = new System.Drawing.Point(3, 378);
            this.m_warningLabel.Name = "m_warningLabel";
            this.m_warningLabel.ShowImage = true;
            this.m_warningLabel.Size = new System.Drawing.Size(572, 97);
            this.m_warningLabel.TabIndex = 16;
            this.m_warningLabel.Visible = false;
            // 
            // VRMUserManagementControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.m_buttonRemove);
            this.Controls.Add(this.m_buttonEdit);
            this.Controls.Add(this.m_buttonAdd);
            this.Controls.Add(this.m_tabControl);
            this.Controls.Add(this.m_groupBoxPassword);
            this.Controls.Add(this.m_labelUsers);
            this.Controls.Add(this.m_labelGroups);
            this.Controls.Add(this.m_listBoxUsers);
            this.Controls.Add(this.m_listBoxGroups);
            this.Controls.Add(this.m_panelUserCreator);
            this.Controls.Add(this.m_warningLabel);
            this.Name = "VRMUserManagementControl";
            this.Size = new System.Drawing.Size(581, 483);
            this.m_groupBoxPassword.ResumeLayout(false);
            this.m_groupBoxPassword.PerformLayout();
            this.m_tabControl.ResumeLayout(false);
            this.m_tabPageVRM.ResumeLayout(false);
            this.m_tabPageVRM.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownPTZ)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
