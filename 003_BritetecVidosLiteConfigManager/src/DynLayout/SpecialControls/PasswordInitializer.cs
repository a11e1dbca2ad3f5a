/*
 * Shows a password prompt when any target device is in forced-password mode, and on save writes
 * that password to each such device as the service user. LoadValues collects the forced-password
 * devices into m_devicesToBeUpdated and shows or hides the controls. SaveValues checks the
 * password with PasswordCheck, then issues one user-management write per device. Each write reply
 * reaches ValueWritten, which clears the device's forced-password flag, disconnects it and starts
 * a PasswordSyncTool to update the saved system configuration. RequestCount and SavedCount, shared
 * with the base class, decide when the resource view is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PasswordInitializer : DynControlManager<PolicyInfo>
    {
        /// <summary>
        /// Shared by all instances and built on first access in the ClassInfo getter.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        /// <summary>
        /// Minimum length that PasswordCheck enforces whenever an empty password is not allowed.
        /// </summary>
        public static int MinPasswordLength = 8;
        public static String RemovingPassword = tr("Removing password significantly lowers the security barrier of your system. Please acknowledge that you are aware of the risk and consequences as well as potential vulnerabilities.");
        private static String Warning = tr("Warning");
        public static String TooShort = tr("Password for user '{0}' is too short. Use at least {1} characters.");
        public static String SetInitPassword = tr("Before you can use this device you have to secure it with an initial password.");
        private DynPasswordEdit m_passwordEdit;
        private PasswordSyncTool m_passwordSyncTool;

        /// <summary>
        /// Filled by LoadValues with the forced-password devices; SaveValues writes the new
        /// password to each entry.
        /// </summary>
        private List<IDevice> m_devicesToBeUpdated = new List<IDevice>();

        public PasswordInitializer()
            : base()
        {
            // Removes the targets-read-only bit, so read-only targets alone do not disable this
            // control.
            DisableCondition = DisableCondition & ~Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util.DisableConditionEnum.DCE_TargetsReadOnly;
            m_control = new PolicyInfo(8);
            // Stays hidden until LoadValues finds at least one device that needs a password.
            DControl.Visible = false;
        }

        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            // Only a DynPasswordEdit registered under the "Password" key is wired up; other
            // registrations just go to the base class.
            if (key == "Password" && iDynControl is DynPasswordEdit)
            {
                m_passwordEdit = iDynControl as DynPasswordEdit;

                DControl.Init(m_passwordEdit);
                // The label's user name depends on the mix of forced-password devices. If all are
                // storage-manager family, it is "srvadmin"; if only some are, it is
                // "service/srvadmin"; if none are, it is "service". With no forced-password
                // devices, both counts are 0, so "srvadmin" is chosen.
                var forcePwdDevices = Info.IDynParentControl.IResourceView.Targets.Devices.Where(d => d.Capabilities.IsInForcePwdMode);
                var username = "service";
                int count = forcePwdDevices.Count(d => RcppDevice.IsStorageManagerFamilyT(d.Type));
                if(count == forcePwdDevices.Count())
                {
                    username = "srvadmin";
                }
                else if(count > 0)
                {
                    username = string.Format("{0}/{1}", "service", "srvadmin");
                }
                m_passwordEdit.DControl.UserName = username;
                m_passwordEdit.Info.Label = string.Format("Password '{0}'", username);
            }
        }

        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            // The stored edit is cleared only when the control being removed is that same edit.
            if (key == "Password" && iDynControl == m_passwordEdit)
            {
                m_passwordEdit = null;
            }
        }

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            CmTarget forLink = ControlManagerTools.Parse(iDynControl);
            string name = forLink.Name;
            // Only edits to the password field mark the control as changed.
            if (name == "Password")
            {
                SetValueChanged();
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                if (m_classInfo == null)
                {
                    m_classInfo = new ClassInfo();
                    m_classInfo.SetName("passwordinitializer");
                    m_classInfo.createControl = CreateDynControl;
                    m_classInfo.createWebControl = CreateDynControl;
                }
                return m_classInfo;
            }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new PasswordInitializer();
        }

        public override void LoadValues()
        {
            // Cleared first so that devices from an earlier load are not written again.
            m_devicesToBeUpdated.Clear();
            Reset();

            bool show = false;

            // This is a provisional count of all targets; SaveValues replaces it with two replies
            // per device written.
            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();

            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices.Where(d => d.Capabilities.IsInForcePwdMode))
            {
                m_devicesToBeUpdated.Add(device);
                show = true;
            }

            if (show)
            {
                InitGUI();
            }
            else
            {
                // No device needs a password, so the edit is reset and the whole group is hidden.
                GetSlave(CIDs.Password).Reset();

                ParentControl.Visible = false;
            }
            SetState(ControlState.Loaded);
        }

        public override void SaveValues()
        {
            SetState(ControlState.Saving);
            // RequestCount is the number of replies: a device write and its own sync tool's reply
            // for each device. ValueWritten and RWError compare SavedCount against RequestCount - 1.
            int requests = 0;
            SavedCount = 0;

            string pwd = GetSlave(CIDs.Password).ValueString;
            // When the check fails, no write is sent and the method returns with the state still
            // Saving. The user name passed in may be the combined "service/srvadmin" label text,
            // which then appears in the error message.
            if (!PasswordCheck(pwd, m_passwordEdit.DControl.UserName))
            {
                return;
            }

            foreach (IDevice d in m_devicesToBeUpdated)
            {
                // Two replies are expected per device: one for the device write and one from its
                // sync tool. For example, three devices give a RequestCount of 6.
                requests += 2;
                d.URL.Username = "service";
                d.URL.SecurePassword = SecureStringTools.SecureString(pwd);

                ConfAdvUserSettings settings = new ConfAdvUserSettings();
                settings.UserName = "service";
                settings.UserPassword = SecureStringTools.SecureString(pwd);
                settings.UserGroup = ConfAdvUserSettings.UserGroupsEn.Service;
                settings.UserType = ConfAdvUserSettings.UserTypeEn.Password;
                // ValueWritten reads these settings back from vo.Tag and hands them to a
                // PasswordSyncTool, which updates the saved configuration.
                settings.SyncNeeded = true;

                d.WriteDeviceValue(OpCodes.CONF_ADV_USER_MANAGEMENT_SET, 0, settings.GetArray(), GetValueOptions(settings));
            }
            // Set only after the loop, so an empty device list leaves RequestCount at 0.
            RequestCount = requests;
        }

        public override void Reset()
        {
            GetSlave(CIDs.InfoLabel).Visible = false;
            base.Reset();
        }

        public override void RWError(string id, ValueOptions vo)
        {
            base.RWError(id, vo);
            // The group error message appears only for write errors, and only when the failing
            // reply is the last one expected, that is, when SavedCount equals RequestCount - 1.
            if (!vo.IsReadOperation && ReadWriteError && SavedCount == RequestCount - 1)
            {
                SetErrorMessageInGroup(ParentControl);
            }
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            // This is null for replies that carry no settings, so the sync step below is skipped
            // for them. reqCount is taken before the base call changes the counters.
            ConfAdvUserSettings data = (ConfAdvUserSettings)vo.Tag;
            int reqCount = SavedCount + 1;

            base.ValueWritten(id, vo);

            if(vo != null && vo.Device != null)
            {
                //Assure that password mode is unselected to avoid update of password again
                ConfDeviceCapabilities cap;
                // Clearing the flag keeps this device off the list on the next LoadValues.
                if (vo.Device.Capabilities.TryGetRcpp(out cap))
                {
                    cap.IsInForcePwdMode = false;
                }                
                vo.Device.Disconnect();
            }

            if (data != null && vo.Device != null)
            {
                // The device write used "service", but storage-manager-family devices are stored
                // in the configuration as "srvadmin". This changes the same settings object that
                // came in through the Tag.
                if (vo.Device.IsStorageManagerFamily)
                {
                    data.UserName = "srvadmin";
                }

                // Each written device is synced into the saved system configuration separately,
                // through its own tool, since a tool responds only once.
                m_passwordSyncTool = new PasswordSyncTool(this);
                m_passwordSyncTool.SaveValues(new List<IDevice>() { vo.Device }, data);
            }

            // Either check can trigger a reload. With one device, RequestCount is 2: the first
            // check fires once SavedCount is 1 without errors, and the second fires when reqCount
            // reaches 2 and the state is not Error.
            if (!ReadWriteError && SavedCount > 0 && SavedCount == RequestCount - 1)
            {
                IsValueChanged = false;
                ParentControl.Info.IDynParentControl.IResourceView.Reload();
            }
            if (reqCount == RequestCount && State != ControlState.Error)
            {
                ParentControl.Info.IDynParentControl.IResourceView.Reload();
            }
        }

        /// <summary>
        /// All strings here are translated under the "ConfAdvUserManagement" context.
        /// </summary>
        private static String tr(String text)
        {
            return Translator.Translate("ConfAdvUserManagement", text);
        }

        /// <summary>
        /// Shows the group, clears and enables the password edit, and displays the initial-password
        /// notice in the info label.
        /// </summary>
        private void InitGUI()
        {
            ParentControl.Visible = true;
            DControl.Visible = true;
            IDynControl passwordEdit = GetSlave(CIDs.Password);
            passwordEdit.Reset();
            passwordEdit.Visible = true;
            passwordEdit.AlwaysDisabled = false;
            passwordEdit.ValueString = "";

            IDynControl label = GetSlave(CIDs.InfoLabel);
            label.Visible = true;
            label.SetAttribute("forecolor", "FFFF0000");
            label.ValueString = SetInitPassword;
            label.AlwaysDisabled = false;
            label.Visible = true;
        }

        /// <summary>
        /// An empty password with emptyAllowed asks the user to confirm removal, and only Yes
        /// returns true. Otherwise the password must reach minLen, which is 0 when empty is allowed
        /// and MinPasswordLength when it is not. For example, "abc" with emptyAllowed false is 3
        /// &lt; 8, so an error box is shown and false is returned.
        /// </summary>
        public static bool PasswordCheck(String pwd, String user, bool emptyAllowed = false)
        {
            int minLen = emptyAllowed ? 0 : MinPasswordLength;
            if (string.IsNullOrEmpty(pwd) && emptyAllowed)
            {
                DialogResult result;
                result = TopMostMessageBox.Show(RemovingPassword,
                                                Warning,
                                                MessageBoxButtons.YesNo,
                                                MessageBoxIcon.Exclamation);
                if (result == DialogResult.Yes)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (pwd.Length < minLen)
            {
                TopMostMessageBox.Show(string.Format(TooShort, user, minLen),
                                tr("Error"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        public class CIDs
        {
            public const string Password = "Password";
            public const string InfoLabel = "InfoLabel";
        }
    }
}
