/*
 * Drives a dynamic-layout page that adds the selected devices to the root system configuration,
 * updates the ones already in it, or attaches them to a CBS-type configuration. LoadValues blocks
 * the slave controls and, for devices that pass IsConfAdvUserOptionsSupported, reads user-option
 * limits through forwarder tasks. Once every response arrives, InitGUI fills the URL, User,
 * Password, Group, Info and AddToSystem slaves and builds one DeviceTaskCollection per device.
 * Pressing AddToSystem saves the parent view, and SaveValues queues ordered tasks per device and
 * calls StartTasks. Each task finishes asynchronously through a device write response, a
 * DeviceCreator completion or CmCBS events; CheckTask then runs that device's next task while
 * SetStatus reports the counts, and the nested ConfigsList fills the target-group combo box shown
 * by EditTargetGroup.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Britetec;
using Britetec.Controls;
using Britetec.RcpPlus;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using static Britetec.VidosLite.ConfigManager.Controls.PasswordEdit;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using static Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The manager's own control is a bare Object; everything the user sees lives in slave controls
    /// that GetSlave looks up by the names in CIDs, so those names must match the layout.
    /// </summary>
    public class CmAddDeviceToSystem : DynControlManager<Object>
    {
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // The slave's changed flag is cleared before the base handler runs; whether this
            // manager counts as changed is decided only by the name check below.
            iDynControl.IsValueChanged = false;
            base.OnValueChanged(iDynControl);

            CmTarget cmTarget = ControlManagerTools.Parse(iDynControl);
            string name = cmTarget.Name;

            // Only the AddToSystem control commits: it marks the manager changed and saves the
            // parent resource view, so edits to User, Password or Group alone start nothing.
            if (name == "AddToSystem")
            {
                SetValueChanged();
                // Apply value changes to the UI
                ParentControl.Info.IDynParentControl.IResourceView.Save(false);
            }
        }

        public override ClassInfo ClassInfo
        {
            // Returns the lazily built static ClassInfo, so every instance shares one metadata
            // object.
            get { return GetClassInfo(); }
        }

        #region Static Members

        /// <summary>
        /// Shared by all instances; it is created on the first GetClassInfo call and never
        /// replaced.
        /// </summary>
        private static ClassInfo m_classInfo;

        /// <summary>
        /// The attributes are ignored; both factory methods return a fresh, unconfigured instance.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmAddDeviceToSystem();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmAddDeviceToSystem();
        }

        // Static Functions
        public static ClassInfo GetClassInfo()
        {
            // Built once: the registered name and the same CreateDynControl factory serve both the
            // desktop and the web control slots.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CMAddDeviceToSystem");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }

            return m_classInfo;
        }

        private static bool IsConfAdvUserOptionsSupported(IDevice device)
        {
            // Only RcppDevice instances can qualify, and any other IDevice returns false. A
            // camera-type device needs SWVersionInt of at least 0x600 and a DEC-platform device at
            // least 0x0950, so a DEC device reporting 0x0940 returns false and is left out of the
            // option read and of the length limits.
            var rcppDevice = device as RcppDevice;
            if (rcppDevice != null)
            {
                if (rcppDevice.TypeInfo.IsCPPxCamera &&
                    rcppDevice.SWVersionInt >= 0x600)
                {
                    return true;
                }
                else if (rcppDevice.TypeInfo.Platform == DTPlatform.DEC &&
                         rcppDevice.SWVersionInt >= 0x0950)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// These three containers collect one value per responding device; InitGUI reads
        /// ValueCount, ValueMin and MultipleValue from them, and Reset empties them before each
        /// load.
        /// </summary>
        public UInt32ValueContainer m_maxUserNameLength = new UInt32ValueContainer();
        public UInt32ValueContainer m_maxPasswordLength = new UInt32ValueContainer();
        public BoolValueContainer m_passwordUserSupport = new BoolValueContainer();

        /// <summary>
        /// Holds one entry per device that may be processed: built in InitGUI, filled with
        /// credentials and ordered tasks in SaveValues, then advanced by ProcessTask and CheckTask
        /// until each entry is Done or in Error.
        /// </summary>
        Dictionary<IDevice, DeviceTaskCollection> m_deviceTasks = new Dictionary<IDevice, DeviceTaskCollection>();

        /// <summary>
        /// Slave control names passed to GetSlave; they must match the names used in the page
        /// layout or the lookups find nothing.
        /// </summary>
        public class CIDs
        {
            public const string URL = "URL";
            public const string User = "User";
            public const string Password = "Password";
            public const string Group = "Group";
            public const string AddToSystem = "AddToSystem";
            public const string Info = "Info";
            public const string PasswordPolicy = "PasswordPolicy";
        }

        public CmAddDeviceToSystem()
        {
            // m_control is a plain object because this manager draws nothing itself.
            m_control = new Object();
        }

        public override void LoadValues()
        {
            // Without a device list nothing is reset or loaded, so the controls keep whatever
            // state they already had.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            // The edit button is attached only on the first load; the flag stops later reloads
            // from adding a second button and a second ButtonClicked subscription.
            if (!m_editGroupIconAdded)
            {
                m_editGroupIconAdded = true;
                Control c = (DynTextBoxControl)GetSlave("Group").Control;
                m_ctrlEditGroup = c as DynTextBoxControl;
                if (m_ctrlEditGroup != null)
                {
                    // The button shows a glyph character; clicking it opens EditTargetGroup
                    // through OnEditGroup_ButtonClicked.
                    m_ctrlEditGroup.AddButton(new ButtonInfo("\uE152"));
                    m_ctrlEditGroup.ButtonClicked += OnEditGroup_ButtonClicked;
                }
            }

            // Reset drops the task map, the aggregated limits and any earlier group choice before
            // new values are requested.
            Reset();

            // The query is lazy and is evaluated again by each Count() and by the foreach. When no
            // device supports the option read, the controls are filled at once and the GUI is
            // never blocked.
            var ieDevices = Info.IDynParentControl.IResourceView.Targets.Devices.Where(d => IsConfAdvUserOptionsSupported(d));
            if (ieDevices.Count() == 0)
            {
                InitGUI();
                return;
            }

            // BlockGui disables every registered slave and shows the loading text until InitGUI
            // re-enables the AddToSystem button.
            this.BlockGui();
            BeginLoad(0);

            // One response is expected per supported device; OnForwarderValueLoaded counts
            // ReceivedCount up and builds the GUI when it equals RequestCount. With three
            // supported devices, InitGUI runs on the third callback.
            RequestCount += ieDevices.Count();

            Hashtable forwarders = new Hashtable();
            // A single forwarder entry keyed by the tag code of the read opcode; every device task
            // below uses this same table.
            forwarders.Add(RcpPlusValue.GetRcppTagCode(OpCode.READ_ACCESSORY_CONF_ADV_USER_OPTIONS), new ForwarderValue(OpCode.READ_ACCESSORY_CONF_ADV_USER_OPTIONS, 0, 1));

            // The cast to RcppDevice holds because IsConfAdvUserOptionsSupported returns true only
            // for RcppDevice instances.
            foreach (RcppDevice device in ieDevices)
            {
                new ValueForwarderLoadTask(this, device, forwarders, OnForwarderValueLoaded);
            }

            EndLoad();
        }

        protected void OnForwarderValueLoaded(IDevice device, ValueForwarderEventArgs eArgs)
        {
            // This checks the base State, not the m_freeze flag set by Freeze; a response arriving
            // while frozen is not counted, so InitGUI is not reached from it.
            if (State == ControlState.Freeze)
                return;

            // The response is read back from the device's value cache under the same tag code used
            // as the forwarder table key.
            RcpPlusValue r = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.READ_ACCESSORY_CONF_ADV_USER_OPTIONS));

            if (r != null)
            {
                byte[] byArray = r.GetByteArray();

                if (byArray != null)
                {
                    // A null or empty array leaves the containers untouched but still counts as
                    // received, so the GUI is built even when a device returned nothing.
                    if (byArray.Length > 0)
                    {
                        ConfAdvUserOptions Settings = new ConfAdvUserOptions(byArray);

                        // Each assignment adds this device's value to the aggregate, which is how
                        // InitGUI later finds the smallest limit or a mix of password support
                        // values.
                        m_maxUserNameLength.Value = Settings.MaxUserNameLength;
                        m_maxPasswordLength.Value = Settings.MaxPasswordLength;
                        m_passwordUserSupport.Value = Settings.PasswordUserSupport;
                    }
                }
            }

            // Increment first, then compare, so the GUI is built exactly when the last expected
            // response arrives.
            if (++ReceivedCount == RequestCount)
            {
                InitGUI();
            }
        }

        public override void SaveValues()
        {
            // Inputs are locked first so the values read next cannot change while the tasks run;
            // they stay locked on every path out of this method.
            GetSlave(CIDs.User).AlwaysDisabled = true;
            GetSlave(CIDs.Password).AlwaysDisabled = true;
            GetSlave(CIDs.Group).AlwaysDisabled = true;
            GetSlave(CIDs.AddToSystem).AlwaysDisabled = true;

            IDynControl ic = GetSlave(CIDs.Info);

            string user = GetSlave(CIDs.User).ValueString;
            string pw = GetSlave(CIDs.Password).ValueString;
            bool multiplePw = GetSlave(CIDs.Password).MultipleValue;

            // In a CBS root only the password is applied: the task's UserName stays null, so a
            // SetInitialPassword step in this branch falls back to the default account name chosen
            // in ProcessTask. The credential is also passed to PasswordVault.Set under this entry
            // name.
            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
            {
                PasswordVault.Set("Add device to system", new NetworkCredential(user, pw));

                foreach (var kvp in m_deviceTasks)
                {
                    IDevice d = kvp.Key;

                    d.URL.Password = pw;
                    kvp.Value.Password = SecureStringTools.SecureString(pw, false);
                    // A device found in forced-password mode gets SetInitialPassword first;
                    // ProcessTask always runs Tasks[0], so the list order is the execution order.
                    if (kvp.Value.InitPassword)
                    {
                        kvp.Value.Tasks.Add(TaskEn.SetInitialPassword);
                    }
                    kvp.Value.Tasks.Add(TaskEn.AddToCBS);
                }
            }
            else
            {
                // Without a group chosen in the dialog, the target is the root configuration with
                // an empty path and no pool (-1).
                if (m_groupConfigInfo == null)
                {
                    m_groupConfigInfo = new ConfigInfo(SystemConfigCollection.RootSystemConfig, "", -1);
                }

                // When the licensed channel check fails, the Info slave shows the message and no
                // task is queued or started; the inputs locked above stay disabled.
                if (!DeviceTools.EnoughLicensedChannels(m_deviceTasks.Keys, true, m_groupConfigInfo.SystemConfig))
                {
                    ic.SetAttribute("icon", "exclamation");
                    ic.ValueString = tr("Not enough licensed channels");
                    return;
                }

                // Builds the group string handed to DeviceCreator: empty for a Server-type target,
                // the group ID when the target supports device groups, and otherwise the dialog
                // path converted by GetDbFormat, so "Site A > Floor 1" becomes "Site A|Floor 1".
                string groupDbFormat = "";
                SCDBType type = m_groupConfigInfo.SystemConfig.Type;
                if (type != SCDBType.Server)
                {
                    if (m_groupConfigInfo.SystemConfig.SupportDeviceGroups)
                    {
                        groupDbFormat = m_groupConfigInfo.GroupID;
                    }
                    else
                    {
                        groupDbFormat = ConfigsList.GetDbFormat(m_groupConfigInfo.Path);
                    }
                }

                foreach (var kvp in m_deviceTasks)
                {
                    IDevice iDevice = kvp.Key;

                    // Credentials go onto the live device URL and into the task as a SecureString,
                    // where SetInitialPassword and UpdateInLocal read them.
                    iDevice.URL.Username = user;
                    iDevice.URL.Password = pw;

                    kvp.Value.UserName = user;
                    kvp.Value.Password = SecureStringTools.SecureString(pw, false);
                    kvp.Value.Group = groupDbFormat;
                    if (kvp.Value.InitPassword)
                    {
                        kvp.Value.Tasks.Add(TaskEn.SetInitialPassword);
                    }
                    // IsAttached was set in InitGUI from the URL-ID or MAC lookup, so a device
                    // already in the configuration is updated instead of created a second time.
                    kvp.Value.Tasks.Add(kvp.Value.IsAttached
                        ? TaskEn.UpdateInLocal
                        : TaskEn.AddToLocal);
                }
            }

            // Starts the first task of each device; later steps are driven from the completion
            // callbacks.
            StartTasks();
        }

        public override void Reset()
        {
            // Runs before every load, so everything below is empty when InitGUI rebuilds the task
            // map.
            base.Reset();

            m_maxPasswordLength.Reset();
            m_maxUserNameLength.Reset();
            m_passwordUserSupport.Reset();

            m_deviceTasks.Clear();
            m_deviceCreator.Clear();

            m_editTargetGroupDialog = null;
            m_configList = null;
            m_groupConfigInfo = null;

            // The CmCBS handler is removed here because AddDevicesToCBS subscribes again on every
            // run; keeping the old subscription would deliver each CBS event twice.
            if (m_cmCBS != null)
            {
                m_cmCBS.dbchanged -= OnCmCBS_changedEvent;
                m_cmCBS = null;
            }

            // The ready set and the running flag are cleared so the next save can start a new CBS
            // batch.
            m_readyForAddToCBS.Clear();
            m_addtoCBSRunning = false;
        }

        public override void Freeze(bool on)
        {
            // Only the flag is set; StartTasks, CheckTask and the device, DeviceCreator and CmCBS
            // callbacks all test it and drop their work while it is on.
            m_freeze = on;
        }

        /// <summary>
        /// DeviceCreator objects still running; adding and removing are both done under a lock on
        /// this list.
        /// </summary>
        ArrayList m_deviceCreator = new ArrayList();

        /// <summary>
        /// The dialog and list exist only while EditTargetGroup is open; m_groupConfigInfo keeps
        /// the chosen target until Reset.
        /// </summary>
        ComboBoxDialog m_editTargetGroupDialog;
        ConfigsList m_configList;
        ConfigInfo m_groupConfigInfo;

        /// <summary>
        /// Guards the one-time setup of the group edit button in LoadValues.
        /// </summary>
        bool m_editGroupIconAdded;
        DynTextBoxControl m_ctrlEditGroup;

        /// <summary>
        /// m_cmCBS is located lazily by AddDevicesToCBS; m_readyForAddToCBS gathers devices whose
        /// next task is AddToCBS until all of them are ready.
        /// </summary>
        CmCBS m_cmCBS;
        HashSet<IDevice> m_readyForAddToCBS = new HashSet<IDevice>();

        private static string tr(string text)
        {
            // Every user-visible string of this class is translated in the CmAddDeviceToSystem
            // context.
            return Translator.Translate("CmAddDeviceToSystem", text);
        }

        private void BlockGui()
        {
            // Disables every registered slave, including AddToSystem, so the user cannot commit
            // while the option values are still loading.
            foreach (IDynControl iDynControl in m_registeredControlsByKey.Values)
            {
                iDynControl.AlwaysDisabled = true;
            }

            IDynControl ic = GetSlave(CIDs.Info);
            IDynControl passwordPolicy = GetSlave(CIDs.PasswordPolicy);
            ic.SetAttribute("icon", "information");
            ic.ValueString = LiveCompare.LoadingText;
            // The password policy panel stays hidden until InitGUI knows whether any device is in
            // forced-password mode.
            passwordPolicy.Visible = false;
        }

        private void InitGUI()
        {
            IDynControl URL = GetSlave(CIDs.URL);
            IDynControl User = GetSlave(CIDs.User);
            IDynControl Password = GetSlave(CIDs.Password);
            DynPasswordEdit passwordEdit = Password as DynPasswordEdit;
            IDynControl Group = GetSlave(CIDs.Group);
            IDynControl Info = GetSlave(CIDs.Info);
            IDynControl PasswordPolicy = GetSlave(CIDs.PasswordPolicy);
            IDynControl AddToSystem = GetSlave(CIDs.AddToSystem);
            DynPasswordPolicy dynPasswordPolicy = PasswordPolicy as DynPasswordPolicy;

            // Collects each attached device's group name so one shared group can be shown, or the
            // Multiple text when they differ.
            StringValueContainer groupVc = new StringValueContainer();

            // fill info text
            StringBuilder info = new StringBuilder();

            // Counters for the info text and the AddToSystem label; forced-password devices are
            // counted only when they receive a task entry.
            int numForcePasswordOn = 0;
            int attached = 0;
            int notAttached = 0;
            int systemConfigsDontSupportCBS = 0;
            bool whenInForcePasswordModeSelectedDevices = false;

            // default visible values are needed if no device list elements are loaded
            bool userVisibleDefault = true;
            // These defaults stay true unless a CBS root has devices without CBS support, in which
            // case all inputs are hidden and disabled.
            bool passwordVisibleDefault = true;
            bool groupVisibleDefault = true;
            bool editGroupVisibleDefault = true;

            // default enable values are needed if no device list elements are loaded
            bool userEnabledDefault = true;
            bool passwordEnabledDefault = true;
            bool groupEnabledDefault = true;
            bool editGroupEnabledDefault = true;

            // numRcppDevice and numConfAdvOptionsSupported are compared below to decide whether
            // the read limits apply to every selected RCPP device.
            int numRcppDevice = this.Info.IDynParentControl.IResourceView.Targets.Devices.Count(d => d is RcppDevice);
            int numConfAdvOptionsSupported = this.Info.IDynParentControl.IResourceView.Targets.Devices.Count(d => IsConfAdvUserOptionsSupported(d));

            string deviceIsAttached = tr("Device is attached to system");
            string someDevicesAreAlreadyAttachedToSystem = tr("Some devices are already attached to system");
            string allDevicesAreAlreedyAttachedToSystem = tr("All devices are already attached to system");
            string someDevicesInForcePasswordMode = tr("Some devices are in factory default state");
            string someDevicesNotSupportedByBRP = tr("Some device(s) are not supported by Ixdalin Remote Portal");
            string notAllDevicesSupportingPassword = tr("Not all selected devices support password authentication");
            
            if (numConfAdvOptionsSupported > 0)
            {
                // && binds tighter than ||, so the check fails when some device reported false, or
                // when devices reported different values. Two devices reporting true and false
                // give MultipleValue true, so the error is shown and the method returns with
                // AddToSystem still disabled by BlockGui.
                if (m_passwordUserSupport.ValueCount > 0 && m_passwordUserSupport.Value == false ||
                    m_passwordUserSupport.MultipleValue == true)
                {
                    AddErrorMessage(notAllDevicesSupportingPassword);
                    SetErrorMessageInGroup(ParentControl);
                    return;
                }
            }

            // Reached only after the password check, so AddToSystem is re-enabled only when
            // loading got this far.
            AddToSystem.AlwaysDisabled = false;

            ISystemConfig SC = SystemConfigCollection.RootSystemConfig;

            // Each AddValue adds one device's value to the slave's aggregate, so several devices
            // share one field; an empty user name is shown as "service".
            foreach (IDevice device in this.Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                URL.AddValue("", device.URL.URL, null);
                User.AddValue("", String.IsNullOrEmpty(device.URL.Username)
                    ? "service"
                    : device.URL.Username, null);
                Password.AddValue("", "");

                // A device counts as attached when the root configuration knows its URL ID or,
                // failing that, its MAC address.
                SCDevice d = SC.GetDeviceByUrlID(device.URL.ID);

                if (d == null)
                {
                    d = SC.GetDeviceByMAC(device.MacAddress);
                }

                if (d != null)
                {
                    string groupName = d.Group;

                    if (SC.SupportDeviceGroups)
                    {
                        if (SC.SCDeviceGroupCollection != null)
                        {
                            // With device groups, d.Group holds a group ID that is mapped here to
                            // its display name; an unknown ID yields null through the
                            // null-conditional.
                            groupName = SC.SCDeviceGroupCollection.GetGroup(d.Group)?.Name;
                        }
                    }

                    groupVc.Value = groupName;
                    ++attached;
                }
                else
                {
                    ++notAttached;
                }

                // CBS support is counted for every device but only changes the outcome when the
                // root configuration is of type CBS.
                bool supportCBS = DynLayoutTools.DevSupportCBS(device);
                if (!supportCBS)
                {
                    ++systemConfigsDontSupportCBS;
                }

                // In a CBS root, devices without CBS support get no task entry, so SaveValues and
                // SetStatus skip them; in any other root every device gets one.
                if (SC.Type != SCDBType.CBS || supportCBS)
                {
                    if (device.Capabilities.IsInForcePwdMode == true)
                    {
                        ++numForcePasswordOn;
                    }

                    // The entry records whether an initial password must be set and whether the
                    // device is already in the configuration.
                    m_deviceTasks.Add(device, new DeviceTaskCollection(device.Capabilities.IsInForcePwdMode, d != null));
                }
            }

            if (numForcePasswordOn > 0)
            {
                AppendInfoText(info, someDevicesInForcePasswordMode);
                whenInForcePasswordModeSelectedDevices = true;
            }

            if (attached > 0)
            {
                // One attached device gives the singular text, all selected devices give the "all"
                // text, anything else "some". With three selected, three attached gives "all", two
                // gives "some", and one gives the singular text.
                string s = attached == 1
                    ? deviceIsAttached
                    : attached == this.Info.IDynParentControl.IResourceView.Targets.Devices.Count() ? allDevicesAreAlreedyAttachedToSystem : someDevicesAreAlreadyAttachedToSystem;
                AppendInfoText(info, s);
            }

            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS &&
                systemConfigsDontSupportCBS > 0)
            {
                // Inputs are hidden and disabled together, and AddToSystem is hidden further down
                // for the same condition.
                userEnabledDefault = passwordEnabledDefault = groupEnabledDefault = editGroupEnabledDefault = false;
                userVisibleDefault = passwordVisibleDefault = groupVisibleDefault = editGroupVisibleDefault = false;

                AppendInfoText(info, someDevicesNotSupportedByBRP);
            }


            // set maximum supported password and user name length
            UInt32 maxPasswordLength = 0x1f;
            UInt32 maxUserNameLength = 0x1f;

            // Defaults allow 0x1f (31) characters, and with any RCPP device the password limit
            // drops to 19. A limit read from the devices replaces a default only if every RCPP
            // device supports the option read and each reported a value: two devices reporting 32
            // and 20 give 20, while one missing response keeps 19.
            if (numRcppDevice > 0)
            {
                maxPasswordLength = 19;

                // check if password length and user name length can be set for all selected devices
                if (numConfAdvOptionsSupported == numRcppDevice &&
                    m_maxPasswordLength.ValueCount == numRcppDevice)
                {
                    maxPasswordLength = m_maxPasswordLength.ValueMin;
                }

                if (numConfAdvOptionsSupported == numRcppDevice &&
                    m_maxUserNameLength.ValueCount == numRcppDevice)
                {
                    maxUserNameLength = m_maxUserNameLength.ValueMin;
                }
            }

            // Limits and flags are passed as strings; ConfirmPassword is requested only when some
            // device is in forced-password mode.
            User.SetAttribute("maxval", maxUserNameLength.ToString());
            Password.SetAttribute("ConfirmPassword", whenInForcePasswordModeSelectedDevices.ToString());
            Password.SetAttribute("maxval", maxPasswordLength.ToString());

            PasswordPolicy.Visible = whenInForcePasswordModeSelectedDevices;

            // The policy check on the typed password is enabled only when some device needs an
            // initial password written to it.
            if ((passwordEdit != null && dynPasswordPolicy != null) && whenInForcePasswordModeSelectedDevices)
            {
                passwordEdit.DControl.PolicyCheckEnabled = true;
                dynPasswordPolicy.DControl.Init(passwordEdit);
            }

            User.Visible = userVisibleDefault;
            User.AlwaysDisabled = !userEnabledDefault;

            // Falls back to "service" when the aggregated user name is empty.
            if (String.IsNullOrEmpty(User.ValueString))
                User.ValueString = "service";

            Password.Visible = passwordVisibleDefault;
            Password.AlwaysDisabled = !passwordEnabledDefault;

            Group.Visible = groupVisibleDefault;
            Group.AlwaysDisabled = !groupEnabledDefault;
            // Attached devices in different groups show the Multiple text instead of one name.
            if (groupVc.MultipleValue)
            {
                Group.ValueString = Translations.Multiple;
            }
            else
            {
                Group.ValueString = groupVc.Value;
            }

            // The edit button follows the same CBS-support defaults as the text fields.
            if (m_ctrlEditGroup != null)
            {
                m_ctrlEditGroup.Visible = editGroupVisibleDefault;
                m_ctrlEditGroup.Enabled = editGroupEnabledDefault;
            }

            // The information icon is shown only when at least one info line was added.
            Info.SetAttribute("icon", info.Length > 0 ? "information" : "none");
            Info.ValueString = info.ToString();

            bool bAddToSystemEnabled = true;
            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS &&
                systemConfigsDontSupportCBS > 0)
            {
                bAddToSystemEnabled = false;
            }

            int totalSelected = this.Info.IDynParentControl.IResourceView.Targets.Devices.Count();
            // The label matches the action: update only, mixed add and update, or add only. With
            // no selected devices none of these branches runs and the label is left unchanged.
            if (attached == totalSelected && attached > 0)
            {
                AddToSystem.SetAttribute("name", tr("Update in system"));
            }
            else if (attached > 0 && notAttached > 0)
            {
                AddToSystem.SetAttribute("name", tr("Add to/update in system"));
            }
            else if (attached == 0 && notAttached > 0)
            {
                AddToSystem.SetAttribute("name", tr("Add to system"));
            }

            AddToSystem.Visible = bAddToSystemEnabled;

            // Raised last, after every slave value and attribute has been set.
            SendEventValueReceived();
        }

        private DeviceTaskCollection GetDeviceTask(IDevice device)
        {
            // Returns null for devices without an entry, such as CBS-unsupported devices in a CBS
            // root; callers then ignore the event.
            if (m_deviceTasks.TryGetValue(device, out DeviceTaskCollection taskCollection))
            {
                return taskCollection;
            }
            return null;
        }

        public static void SetDeviceCreator(DeviceCreator dc, ConfigInfo ci)
        {
            // The pool is copied only when set (PoolID -1 means none); the recording flag is 1 for
            // a SystemConfigServer target and 0 otherwise.
            if (dc != null)
            {
                if (ci.PoolID >= 0)
                {
                    dc.PoolID = ci.PoolID;
                }
                if (ci.SystemConfig is SystemConfigServer)
                {
                    dc.RecordingFlag = 1;
                }
                else
                {
                    dc.RecordingFlag = 0;
                }
            }
        }

        private void SetStatus()
        {
            // Remaining is total minus done minus failed: five entries with two done and one
            // failed show two remaining. Any failure switches the control into the Error state.
            int numError = m_deviceTasks.Where(d => d.Value.Error).Count();
            int numDone = m_deviceTasks.Where(d => d.Value.Done).Count();

            GetSlave(CIDs.Info).ValueString =
                tr("Devices successfully attached:") + " " + numDone.ToString() + "\r\n" +
                tr("Not attached:") + " " + numError.ToString() + "\r\n" +
                tr("Remaining for allocation:") + " " + (m_deviceTasks.Count - numDone - numError).ToString();

            if (numError > 0)
            {
                SetState(ControlState.Error);
            }
        }

        private void SetAddToCBSError()
        {
            // Aborts the CBS batch: the handler is removed, every device's AddToCBS step is marked
            // failed, and the status text is refreshed.
            if (m_cmCBS != null)
            {
                m_cmCBS.dbchanged -= OnCmCBS_changedEvent;
                m_cmCBS = null;
            }

            foreach (var d in m_deviceTasks)
            {
                d.Value.TaskFinished(TaskEn.AddToCBS, false);
            }

            SetStatus();
        }

        private void AppendInfoText(StringBuilder sb, string text)
        {
            // Lines are separated by CRLF, with no separator before the first one.
            if (sb.Length > 0)
                sb.Append("\r\n");

            sb.Append(text);
        }

        bool m_addtoCBSRunning;
        private void AddDevicesToCBS()
        {
            // The flag stops a second CBS batch from starting while one is in progress; Reset
            // clears it.
            if (m_addtoCBSRunning)
            {
                return;
            }
            m_addtoCBSRunning = true;

            if (m_cmCBS == null)
            {
                // The CmCBS manager is looked up once and kept; without it nothing is sent.
                var c = GetControl("CBS", "cmcbs");

                if (c != null)
                {
                    m_cmCBS = (CmCBS)c;
                }
            }

            if (m_cmCBS == null)
            {
                return;
            }

            // CmCBS is given the full device list and the changed handler and is unlocked before
            // LoadValues; its ValuesReceived event then continues the flow in
            // OnCmCBS_changedEvent.
            m_cmCBS.Set("devices", m_deviceTasks.Keys.ToList());
            m_cmCBS.dbchanged += OnCmCBS_changedEvent;
            m_cmCBS.IsControlLocked = false;

            // Load the current values from CM and build them to the CBS events for saving
            m_cmCBS.LoadValues();
        }

        private void EditTargetGroup()
        {
            // The dialog opens left of and above the cursor: with the cursor at (1000, 500) and
            // the 600 width, it opens at (400, 410).
            m_editTargetGroupDialog = new ComboBoxDialog(null, tr("Set target group"), tr("Group"));
            m_editTargetGroupDialog.TopMost = true;
            m_editTargetGroupDialog.StartPosition = FormStartPosition.Manual;
            m_editTargetGroupDialog.Width = 600;
            m_editTargetGroupDialog.Location = new Point(
                Cursor.Position.X - m_editTargetGroupDialog.Width,
                Cursor.Position.Y - 90);

            // ConfigsList fills the combo box with every writable target and preselects the last
            // remembered group.
            m_configList = new ConfigsList(m_editTargetGroupDialog.ComboBox);

            m_editTargetGroupDialog.ComboBox.Sorted = true;
            // Each selection change reapplies the list style, so selecting the empty entry lets
            // the user type a new group path.
            m_editTargetGroupDialog.ComboBox.SelectedIndexChanged += m_comboBoxGroup_SelectedIndexChanged;

            EditTargetGroupDialogSetListStyle();


            // Entries for device groups carry their ConfigInfo in Tag; others are looked up by the
            // shown text, which also covers a typed path. Cancel keeps the previous target.
            if (m_editTargetGroupDialog.ShowDialog() == DialogResult.OK)
            {
                ComboBoxItem ci = (ComboBoxItem)m_editTargetGroupDialog.ComboBox.SelectedItem;
                if (ci != null && ci.Tag != null)
                {
                    m_groupConfigInfo = (ConfigInfo)ci.Tag;
                }
                else
                {
                    m_groupConfigInfo = m_configList.GetConfigInfo(m_editTargetGroupDialog.ComboBox.Text);
                }
            }

            if (m_groupConfigInfo != null)
            {
                // A Server-type target shows the combo text with its device and pool prefix; other
                // targets show the stored path.
                SCDBType type = m_groupConfigInfo.SystemConfig.Type;
                if (type == SCDBType.Server)
                {
                    GetSlave(CIDs.Group).ValueString = m_editTargetGroupDialog.ComboBox.Text;
                }
                else
                {
                    GetSlave(CIDs.Group).ValueString = m_groupConfigInfo.Path;
                }
            }

            // Unsubscribes before disposing and clears the fields, so a late posted style update
            // finds no dialog and returns.
            m_editTargetGroupDialog.ComboBox.SelectedIndexChanged -= m_comboBoxGroup_SelectedIndexChanged;

            m_editTargetGroupDialog.Dispose();
            m_editTargetGroupDialog = null;
            m_configList = null;
        }

        private void m_comboBoxGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Both guards matter: the dialog may already be closed, and BeginInvoke needs a window
            // handle.
            if (m_editTargetGroupDialog == null)
            {
                return;
            }

            if (!m_editTargetGroupDialog.IsHandleCreated)
            {
                return;
            }

            // Posting the update runs it after the selection change completes, instead of changing
            // DropDownStyle inside the combo box's own event.
            m_editTargetGroupDialog.BeginInvoke(
                new Action(EditTargetGroupDialogSetListStyle));
        }

        private void EditTargetGroupDialogSetListStyle()
        {
            if (m_editTargetGroupDialog == null)
            {
                return;
            }

            // OK is enabled whenever the style is refreshed, so an empty or typed selection can
            // still be confirmed.
            m_editTargetGroupDialog.ButtonOK.Enabled = true;

            ConfigsList.SetListStyle(m_editTargetGroupDialog.ComboBox);
        }

        private void StartTasks()
        {
            // A frozen manager starts nothing.
            if (m_freeze)
                return;

            GetSlave(CIDs.Info).ValueString = tr("Attaching devices to system...");

            CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Starting tasks for {m_deviceTasks.Count} device(s)");
            foreach (var d in m_deviceTasks)
            {
                // Each device's first task starts here; an UpdateInLocal step runs synchronously
                // and may chain into the next task before the loop moves on.
                ProcessTask(d.Key, d.Value);
                SetStatus();
            }
        }

        bool m_freeze;

        private void ProcessTask(IDevice device, DeviceTaskCollection taskCollection)
        {
            // Nothing runs for a device with no tasks, or for one already finished or failed.
            if (taskCollection.Tasks.Count == 0 ||
                taskCollection.Done ||
                taskCollection.Error)
            {
                return;
            }

            ISystemConfig systemConfig = SystemConfigCollection.RootSystemConfig;
            string deviceInfo = device.URL.ID + " (" + device.Name + ")";
            
            // Only the head of the list runs; each step ends with TaskFinished followed by
            // CheckTask, either here or in a later callback, and CheckTask then runs the next
            // head.
            switch (taskCollection.Tasks[0])
            {
                case TaskEn.SetInitialPassword:
                    {
                        CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Setting initial password for device: {deviceInfo}");
                        
                        ConfAdvUserSettings confAdvUserSettings = new ConfAdvUserSettings();
                        // With no user name, as in the CBS branch of SaveValues,
                        // storage-manager-family devices get "srvadmin" and all others "service".
                        string userName = string.IsNullOrEmpty(taskCollection.UserName) ? (RcppDevice.IsStorageManagerFamilyT(device.Type) ? "srvadmin" : "service") : taskCollection.UserName;
                        confAdvUserSettings.UserName = userName;
                        confAdvUserSettings.UserPassword = taskCollection.Password;
                        confAdvUserSettings.UserGroup = ConfAdvUserSettings.UserGroupsEn.Service;
                        confAdvUserSettings.UserType = ConfAdvUserSettings.UserTypeEn.Password;
                        confAdvUserSettings.SyncNeeded = true;
                        // The value options route the write response to OnDevice_ValueResponse,
                        // which finds the task again through vo.Device.
                        ValueOptions vo = GetValueOptions(OnDevice_ValueResponse, confAdvUserSettings);

                        device.WriteDeviceValue(OpCode.WRITE_ACCESSORY_CONF_ADV_USER_WEBSEC, 0, confAdvUserSettings.GetArray(), vo);
                    }
                    break;

                case TaskEn.AddToLocal:
                    {
                        CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Adding device to local system: {deviceInfo}, Group: {taskCollection.Group}");
                        
                        // The creator is put in the list before its completion handler is attached
                        // and it is started.
                        DeviceCreator dc = new DeviceCreator(m_groupConfigInfo.SystemConfig.ID, device, taskCollection.Group, 0, false);
                        SetDeviceCreator(dc, m_groupConfigInfo);
                        lock (m_deviceCreator)
                        {
                            m_deviceCreator.Add(dc);
                        }
                        dc.completed += CreateDeviceFinishedInvoke;
                        dc.Start();
                    }
                    break;

                case TaskEn.UpdateInLocal:
                    {
                        CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Updating device in local system: {deviceInfo}");
                        
                        // The same URL-ID-then-MAC lookup as InitGUI; a device no longer in the
                        // configuration fails this step.
                        SCDevice scDevice = systemConfig.GetDeviceByUrlID(device.URL.ID) ?? systemConfig.GetDeviceByMAC(device.MacAddress);

                        if (scDevice == null)
                        {
                            CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error updating device - device not found in system: {deviceInfo}");
                            taskCollection.TaskFinished(TaskEn.UpdateInLocal, false);
                            CheckTask(device);
                            return;
                        }

                        // The new credentials are written through the device's URL element;
                        // success stays false unless the callback runs and SetValue reports true.
                        var updatableURL = scDevice.UpdatableURL;
                        updatableURL.Username = taskCollection.UserName;
                        updatableURL.SecurePassword = taskCollection.Password;

                        bool success = false;
                        updatableURL.Use(u =>
                                success = systemConfig.SetValue("/system/devices/device[@id='" + scDevice.ID + "']/url", u));

                        if (success)
                        {
                            CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Successfully updated device in local system: {deviceInfo}");
                        }
                        else
                        {
                            CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error updating device in local system: {deviceInfo}");
                        }

                        // Synchronous step: the result is recorded and CheckTask runs the next
                        // task right away.
                        taskCollection.TaskFinished(TaskEn.UpdateInLocal, success);
                        CheckTask(device);
                    }
                    break;

                case TaskEn.AddToCBS:
                    {
                        CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Preparing device for CBS attachment: {deviceInfo}");
                        
                        // The CBS batch starts only once every entry in m_deviceTasks has reached
                        // this step. With three devices where two first set an initial password,
                        // the third arrives here during StartTasks and the others after their
                        // write responses; the last arrival clears the set and starts the batch.
                        m_readyForAddToCBS.Add(device);

                        if (m_readyForAddToCBS.Count > 0 &&
                            m_readyForAddToCBS.Count == m_deviceTasks.Count &&
                            !m_addtoCBSRunning)
                        {
                            m_readyForAddToCBS.Clear();
                            AddDevicesToCBS();
                        }
                    }
                    break;
            }
        }

        private void CheckTask(IDevice device)
        {
            // Advances one device after a step finished, then refreshes the status.
            if (m_freeze)
                return;

            if (!m_deviceTasks.TryGetValue(device, out DeviceTaskCollection taskCollection))
            {
                return;
            }

            ProcessTask(device, taskCollection);

            // The completion branch runs only when every entry is Done; in a CBS root the root
            // configuration is then connected.
            int numDone = m_deviceTasks.Where(d => d.Value.Done).Count();
            SetStatus();

            if (numDone == m_deviceTasks.Count)
            {
                int numError = m_deviceTasks.Where(d => d.Value.Error).Count();
                CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: All tasks completed. Total: {m_deviceTasks.Count}, Successful: {numDone}, Errors: {numError}");
                
                if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
                {
                    SystemConfigCollection.RootSystemConfig.Connect();
                }
            }
        }

        private void OnEditGroup_ButtonClicked(ButtonInfo obj)
        {
            EditTargetGroup();
        }

        private void CreateDeviceFinishedInvoke(DeviceCreator dc, DCEventArgs e)
        {
            // Work is dropped while frozen or when there is no synchronizing object to marshal
            // onto.
            if (m_freeze || Info.Sync == null)
            {
                return;
            }

            // The completion may arrive on another thread; it is re-posted to the UI thread and
            // the method runs again there.
            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Action(() => CreateDeviceFinishedInvoke(dc, e)));
                return;
            }

            // Detaches the handler, calls DisconnectEvents and removes the creator under the same
            // lock used when it was added.
            dc.completed -= CreateDeviceFinishedInvoke;
            dc.DisconnectEvents();
            lock (m_deviceCreator)
            {
                if (m_deviceCreator.Contains(dc))
                {
                    m_deviceCreator.Remove(dc);
                }
            }

            var device = dc.Device;

            var deviceTask = GetDeviceTask(device);

            // Runs for every completed creator, even one whose device has no task entry, because
            // the entry check comes after the storage step below.
            device.LoadInitialValues(LoadInitialValuesMode.All);

            // Store.Connect() because the storage was connected before the device was added to the system
            if (device.IsStorageManagerFamily)
            {
                ISystemConfig cfg = SystemConfigCollection.GetCreateConfigServer(device);
                if (cfg != null && !cfg.IsDBOpen)
                {
                    // Call Connect() async so configuration system can connect by itself just after the configuration snapshot
                    cfg.ConnectAsync();
                }
            }

            if (deviceTask == null)
                return;

            // A failed creation marks the device's entry in Error; CheckTask then leaves it alone
            // and only updates the status.
            if (e.Success)
            {
                CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Device successfully added to local system: {device.URL.ID}");
            }
            else
            {
                CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error adding device to local system: {device.URL.ID}. {e.ErrorMessage}");
            }

            deviceTask.TaskFinished(TaskEn.AddToLocal, e.Success);
            CheckTask(device);
        }

        public enum TaskEn
        {
            /// <summary>
            /// The enum order has no effect; execution follows the list order built in SaveValues.
            /// </summary>
            None,
            SetInitialPassword,
            AddToLocal,
            UpdateInLocal,
            AddToCBS
        }

        private void OnDevice_ValueResponse(string id, object val, ValueOptions vo)
        {
            if (m_freeze)
                return;

            // Responses for devices without a task entry are ignored.
            var deviceTask = GetDeviceTask(vo.Device);
            if (deviceTask == null)
            {
                return;
            }

            // Only the response to the initial-password write is handled; other ids are dropped
            // without touching the task.
            if (id == "rcpp:0BDA0C31n0") // OpCode.WRITE_ACCESSORY_CONF_ADV_USER_WEBSEC
            {
                if (vo.Error == false)
                {
                    CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Initial password successfully set for device: {vo.Device.URL.ID}");
                    // On success the cached capability no longer reports forced-password mode, and
                    // the device is disconnected.
                    if (vo.Device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities configDeviceCapabilities))
                    {
                        configDeviceCapabilities.IsInForcePwdMode = false;
                    }
                    vo.Device.Disconnect();
                }
                else
                {
                    CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error setting initial password for device: {vo.Device.URL.ID}. {vo.ErrorMessage}");
                }

                // A failed write marks the entry in Error, so the device never reaches its add or
                // update step.
                deviceTask.TaskFinished(TaskEn.SetInitialPassword, !vo.Error);

                CheckTask(vo.Device);
            }
        }

        private void OnCmCBS_changedEvent(string name, object value)
        {
            if (m_freeze)
                return;

            // CBS flow: LoadValues leads to ValuesReceived, which goes to CheckSocketKnockerMode;
            // a save leads to ValuesSaved, which goes to AttachDevicesToCBS; CbsStatus then
            // reports per-device results. A false value at either of the first two steps aborts
            // the whole batch.
            if (name == "ValuesReceived")
            {
                if (!GuardedConvert.ToBoolean(value))
                {
                    CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error receiving CBS values");
                    SetAddToCBSError();
                    return;
                }
                else
                {
                    CmLog.Log(LoggingType.Information, "CmAddDeviceToSystem: CBS values received successfully");
                    CheckSocketKnockerMode();
                    return;
                }
            }
            else if (name == "ValuesSaved")
            {
                if (!GuardedConvert.ToBoolean(value))
                {
                    CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error saving CBS values");
                    SetAddToCBSError();
                    return;
                }
                else
                {
                    CmLog.Log(LoggingType.Information, "CmAddDeviceToSystem: CBS values saved successfully");
                    AttachDevicesToCBS();
                    return;
                }
            }
            else if (name == "CbsStatus")
            {
                // A null status value is ignored; any other value is cast to Dictionary<IDevice,
                // byte[]>.
                if (value == null)
                {
                    return;
                }

                CheckCbsStatus((Dictionary<IDevice, byte[]>)value);
            }
        }

        private void CheckSocketKnockerMode()
        {
            if (m_cmCBS == null)
            {
                return;
            }

            bool cbsDevicesOn = true;
            // Every device must report SocketKnockerMode 1, and the first other value stops the
            // scan. An empty collection counts as all on.
            foreach (var kvp in m_cmCBS.DeviceValueCollectionP)
            {
                var values = kvp.Value;
                if (values.SocketKnockerMode != (uint)0x01)
                {
                    cbsDevicesOn = false;
                    break;
                }
            }

            if (!cbsDevicesOn)
            {
                CmLog.Log(LoggingType.Information, "CmAddDeviceToSystem: Setting socket knocker mode to ON");
                // Values are saved through CmCBS first, and attaching continues on its ValuesSaved
                // event.
                m_cmCBS.SaveValues();
                return;
            }

            CmLog.Log(LoggingType.Information, "CmAddDeviceToSystem: Socket knocker mode already ON, proceeding with CBS attachment");
            AttachDevicesToCBS();
        }

        private void AttachDevicesToCBS()
        {
            CmLog.Log(LoggingType.Information, "CmAddDeviceToSystem: Starting CBS device attachment process");

            NetworkCredential credentials = null;
            // A vault credential is used when its user name equals the root configuration's User;
            // with no User set the vault is not searched and the user is prompted.
            var identityProviders = PasswordVault.GetAllDict("Remote Portal");
            string env = SystemConfigCollection.RootSystemConfig.User;
            if (!String.IsNullOrEmpty(env))
            {
                foreach (var kvp in identityProviders)
                {
                    if (kvp.Value.UserName == env)
                    {
                        credentials = kvp.Value;
                        break;
                    }
                }
            }

            if (credentials == null)
            {
                var inputDialog = new StringInputDialog(
                    "",
                    tr("Password"),
                    tr("Password for Ixdalin Remote Portal"));
                inputDialog.PasswordChar = '*';
                inputDialog.TopMost = true;
                // Cancelling the prompt aborts the batch and marks every device's AddToCBS step
                // failed.
                if (inputDialog.ShowDialog() != DialogResult.OK)
                {
                    inputDialog.Dispose();
                    CmLog.Log(LoggingType.Warning, "CmAddDeviceToSystem: CBS attachment cancelled by user");
                    SetAddToCBSError();
                    return;
                }

                credentials = new NetworkCredential(env, inputDialog.Value);
                inputDialog.Dispose();
            }

            // The payload is a leading 1, the UTF-8 user name, a zero byte, the UTF-8 password and
            // a zero byte: user "ab" with password "c" gives the six bytes 1, 'a', 'b', 0, 'c', 0.
            byte[] value = ConvertArray.Concat(
                new byte[]{1},
                ConvertArray.FromStringUTF8(credentials.UserName),
                new byte[] { 0x00 },
                ConvertArray.FromStringUTF8(credentials.Password),
                new byte[] { 0x00 });

            m_cmCBS.WriteRcppValue(OpCode.WRITE_BRP_STATUS, 1, "IgnoreEvent", value);

            // Status events are requested only after the write, and arrive as CbsStatus in
            // OnCmCBS_changedEvent.
            m_cmCBS.SendEventCbsStatus = true;
        }

        private void CheckCbsStatus(Dictionary<IDevice, byte[]> cbsStatus)
        {
            if (m_freeze || cbsStatus == null || cbsStatus.Count == 0)
            {
                return;
            }

            foreach (var kpv in cbsStatus)
            {
                // Only devices in the task map with at least two status bytes are evaluated.
                if (m_deviceTasks.TryGetValue(kpv.Key, out var taskCollection) &&
                    kpv.Value != null &&
                    kpv.Value.Length >= 2)
                {
                    string deviceInfo = kpv.Key.URL.ID + " (" + kpv.Key.Name + ")";

                    // First byte 0 finishes AddToCBS successfully, at most once; first byte 2 with
                    // a second byte above 1 fails it, at most once. Other combinations, such as 2
                    // followed by 1, are ignored, and a later status decides.
                    if (kpv.Value[0] == 0x00)
                    {
                        if (!taskCollection.Done)
                        {
                            CmLog.Log(LoggingType.Information, $"CmAddDeviceToSystem: Device successfully attached to CBS: {deviceInfo}");
                            taskCollection.TaskFinished(TaskEn.AddToCBS, true);
                            CheckTask(kpv.Key);
                        }
                    }
                    else if (kpv.Value[0] == 0x02 &&
                             kpv.Value[1] > 1 &&
                             !taskCollection.Error)
                    {
                        CmLog.Log(LoggingType.Error, $"CmAddDeviceToSystem: Error attaching device to CBS: {deviceInfo}. Status: {kpv.Value[0]}, Error code: {kpv.Value[1]}");
                        taskCollection.TaskFinished(TaskEn.AddToCBS, false);
                        CheckTask(kpv.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Describes a target: the configuration, a GUI path joined with '&gt;', an optional pool
        /// and, for device-group targets, a group ID.
        /// </summary>
        public class ConfigInfo
        {
            private ISystemConfig m_systemConfig;
            private string m_path;

            public string Path
            {
                get => m_path;
                set => m_path = value;
            }
            public ISystemConfig SystemConfig
            {
                get => m_systemConfig;
            }
            public int PoolID
            {
                get => m_poolID;
            }

            public string GroupID { get; set; } = "";

            /// <summary>
            /// -1 means no pool; SetDeviceCreator copies only values of 0 or more.
            /// </summary>
            public int m_poolID = -1;

            public ConfigInfo(ISystemConfig systemConfig, string path, int poolID)
            {
                m_systemConfig = systemConfig;
                m_path = path;
                m_poolID = poolID;
            }
            /// <summary>
            /// Used for device-group leaves; Path stays null until AddDeviceGroups sets it, and the
            /// pool stays -1 from the field default.
            /// </summary>
            public ConfigInfo(ISystemConfig systemConfig, string groupID)
            {
                m_systemConfig = systemConfig;
                GroupID = groupID;
            }
        }

        /// <summary>
        /// Maps each combo box text to its ConfigInfo; keys are the full shown texts including
        /// prefixes, and the first entry for a text wins.
        /// </summary>
        public class ConfigsList
        {
            private ComboBox m_comboBoxGroup;
            private Dictionary<string, ConfigInfo> m_configInfos = new Dictionary<string, ConfigInfo>();

            public ConfigsList(ComboBox comboBoxGroup)
            {
                this.m_comboBoxGroup = comboBoxGroup;

                foreach (ISystemConfig systemConfig in SystemConfigCollection.SystemDataServerDictionary.Values)
                {
                    // Null and read-only configurations offer no targets.
                    if (systemConfig == null || systemConfig.ReadOnly)
                    {
                        continue;
                    }

                    // Adds one root entry per pool, or a single root entry when there are no
                    // pools.
                    if (systemConfig.SCPoolCollection != null &&
                        systemConfig.SCPoolCollection.Count > 0)
                    {
                        foreach (var pool in systemConfig.SCPoolCollection.Elements)
                        {
                            AddPath(systemConfig, "", pool);
                        }
                    }
                    else
                    {
                        AddPath(systemConfig, "", null);
                    }

                    // Configurations with device groups offer their leaf groups; the others offer
                    // every group path found on devices with an ID, a usable URL and a non-empty
                    // group.
                    if (systemConfig.SupportDeviceGroups)
                    {
                        foreach (var p in systemConfig.SCDeviceGroupCollection.Elements)
                        {
                            AddDeviceGroups(systemConfig, p, "");
                        }
                    }
                    else
                    {
                        SCDeviceCollection col = systemConfig.SCDeviceCollection;

                        foreach (var d in col.Devices)
                        {
                            if (d != null)
                            {
                                ISystemData sd = systemConfig.GetConfigFileRef();
                                if (sd != null)
                                {
                                    var node = sd.GetElementAsNode("/system/devices/device[@id='" + d.ID + "']");

                                    if (node != null)
                                    {
                                        string url = d.URL.URL;
                                        if (d.ID.Length > 0 &&
                                            !string.IsNullOrEmpty(url) &&
                                           "0.0.0.0" != url &&
                                           d.Group.Length > 0)
                                        {
                                            var sA = d.Group.Split('|');
                                            var sp = "";
                                            var ii = 0;
                                            SCPool scPool = null;
                                            if (systemConfig.SupportPools && systemConfig.SCPoolCollection != null)
                                            {
                                                scPool = systemConfig.SCPoolCollection.GetPool(d.PoolID);
                                            }
                                            // Each prefix of the device's group path becomes an
                                            // entry: group "A|B" adds "", then "A", then "A>B",
                                            // stopping once all parts are used. Repeats are
                                            // skipped by AddPath.
                                            do
                                            {
                                                string gui = GetGuiFormat(sp);
                                                AddPath(systemConfig, gui, scPool);
                                                if (sA.Length <= ii) break;
                                                sp += "|" + sA[ii++];
                                            } while (true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // An empty entry is added when the root configuration is writable, letting the
                // user type a new path.
                if (!SystemConfigCollection.RootSystemConfig.ReadOnly)
                {
                    m_comboBoxGroup.Items.Add(new ComboBoxItem(""));
                }

                if (m_comboBoxGroup.Items.Count > 0)
                {
                    // ComboBox.FindString matches the start of an item text without regard to
                    // case; when nothing matches, the first item is selected.
                    string groupId = Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AddDeviceToSystem/LastSelectedGroup", "");

                    if (groupId.Length == 0)
                    {
                        m_comboBoxGroup.SelectedIndex = 0;
                    }
                    else
                    {
                        int index = m_comboBoxGroup.FindString(groupId);
                        if (index >= 0)
                        {
                            m_comboBoxGroup.SelectedIndex = index;
                        }
                        else
                        {
                            m_comboBoxGroup.SelectedIndex = 0;
                        }
                    }
                }

                SetListStyle(m_comboBoxGroup);

                // The drop-down is widened to the widest item text in the combo font; all-empty
                // texts keep the default width.
                float stringWidth = 0f;

                using (Graphics graphics = Graphics.FromHwnd(m_comboBoxGroup.Handle))
                {
                    foreach (ComboBoxItem item in m_comboBoxGroup.Items)
                    {
                        float itemWidth = graphics.MeasureString(item.Text, m_comboBoxGroup.Font).Width;
                        if (itemWidth > stringWidth)
                            stringWidth = itemWidth;
                    }
                }

                if (stringWidth > 0)
                    m_comboBoxGroup.DropDownWidth = (int)stringWidth;
            }

            public ConfigInfo GetConfigInfo(string path)
            {
                ConfigInfo ci = null;
                // Unknown texts, such as a typed new path, map to the root configuration with the
                // combo box's current text as path and no pool.
                if (!m_configInfos.TryGetValue(path, out ci))
                {
                    ci = new ConfigInfo(SystemConfigCollection.RootSystemConfig, m_comboBoxGroup.Text, -1);
                }
                return ci;
            }

            public static string GetDbFormat(string pathGuiFormat)
            {
                // Splits on '>', trims each part, applies StringTools.KillChars with the listed
                // characters and drops empty parts: "Site A > Floor 1" gives "Site A|Floor 1" and
                // "> >B" gives "B".
                string tmp = "";
                string[] paths = pathGuiFormat.Split(">".ToCharArray());
                foreach (string p in paths)
                {
                    var s = p.Trim();
                    s = StringTools.KillChars(s, "<>|&^§'\"");
                    if (s.Length > 0)
                    {
                        if (tmp.Length == 0)
                        {
                            tmp = s;
                        }
                        else
                        {
                            tmp += "|" + s;
                        }
                    }
                }
                return tmp;
            }

            private string GetGuiFormat(string pathDbFormat)
            {
                // Reverses GetDbFormat without trimming: a leading '|' yields an empty first part
                // that is not joined, so "|A|B" gives "A>B".
                string tmp = "";
                string[] paths = pathDbFormat.Split("|".ToCharArray());
                foreach (string p in paths)
                {
                    if (tmp.Length == 0)
                    {
                        tmp = p;
                    }
                    else
                    {
                        tmp += ">" + p;
                    }
                }
                return tmp;
            }

            public static void SetListStyle(ComboBox cb)
            {
                // An empty text gets the editable DropDown style so a path can be typed; any other
                // text gets DropDownList. The style is set only when it differs, with the control
                // disabled around the change.
                ComboBoxStyle style = ComboBoxStyle.DropDownList;
                if (cb.Text == string.Empty)
                {
                    style = ComboBoxStyle.DropDown;
                }

                if (cb.DropDownStyle != style)
                {
                    cb.Enabled = false;
                    cb.DropDownStyle = style;
                    cb.Enabled = true;
                }
            }

            public void AddPath(ISystemConfig config, string path, SCPool scPool)
            {
                if (config == null)
                    return;

                // int.TryParse writes 0 on failure, so a pool with a non-numeric ID maps to PoolID
                // 0; without a pool it stays -1.
                int poolId = -1;
                if (scPool != null)
                {
                    int.TryParse(scPool.ID, out poolId);
                }

                // The ConfigInfo keeps the unprefixed path, while the shown text and key carry a
                // "type (name): pool>" prefix for Server targets or a fixed prefix otherwise.
                ConfigInfo ci = new ConfigInfo(config, path, poolId);

                if (ci.SystemConfig.Type == SCDBType.Server)
                {
                    string deviceType = "";
                    if (ci.SystemConfig.Device != null)
                    {
                        deviceType = ci.SystemConfig.Device.TypeInfo.Name + " (" + ci.SystemConfig.Device.Name + "): ";
                    }
                    string poolPath = "";
                    if (scPool != null)
                    {
                        poolPath = scPool.Name + ">";
                    }
                    path = deviceType + poolPath + path;
                }
                else
                {
                    path = "Configuration Manager: " + path;
                }

                // A duplicate text is not added again; these items have no Tag, so EditTargetGroup
                // resolves them by text.
                if (!m_configInfos.ContainsKey(path))
                {
                    this.m_comboBoxGroup.Items.Add(new ComboBoxItem(path));
                    this.m_configInfos.Add(path, ci);
                }
            }

            public void AddDeviceGroups(ISystemConfig systemConfig, SCDeviceGroup group, string path)
            {
                // Paths are built with '>', and only leaf groups become entries: a group "North"
                // with children "Hall" and "Gate" adds "North>Hall" and "North>Gate", never
                // "North".
                if (path.Length > 0)
                    path += ">";

                path += group.Name;

                if (group.ChildGroups.Count == 0)
                {
                    ConfigInfo ci = new ConfigInfo(systemConfig, group.ID);
                    if (!this.m_configInfos.ContainsKey(path))
                    {
                        ci.Path = path;
                        m_comboBoxGroup.Items.Add(new ComboBoxItem("Configuration Manager: " + path, ci));
                        this.m_configInfos.Add(path, ci);
                    }
                }
                else
                {
                    foreach (SCDeviceGroup childGroup in group.ChildGroups)
                    {
                        AddDeviceGroups(systemConfig, childGroup, path);
                    }
                }
            }
        }

        /// <summary>
        /// An ordered per-device task list: ProcessTask runs the first entry, and TaskFinished
        /// removes it on success or sets Error and keeps it on failure.
        /// </summary>
        public class DeviceTaskCollection
        {
            public string UserName { get; set; }
            public SecureString Password { get; set; }
            public bool InitPassword { get; private set; }
            public bool IsAttached { get; private set; }
            public string Group { get; set; } = "";
            public List<TaskEn> Tasks { get; set; } = new List<TaskEn>();
            public bool Done { get; private set; }
            public bool Error { get; private set; }

            public DeviceTaskCollection(bool initPassword, bool attached)
            {
                InitPassword = initPassword;
                IsAttached = attached;
            }

            public void TaskFinished(TaskEn task, bool Success)
            {
                // Error is permanent for the collection; the failed task stays in the list and
                // ProcessTask no longer runs it.
                if (!Success)
                {
                    Error = true;
                    return;
                }

                // For example, [SetInitialPassword, AddToLocal] becomes [AddToLocal] after the
                // first success, and empty, hence Done, after the second.
                Tasks.Remove(task);
                if (Tasks.Count == 0)
                {
                    Done = true;
                }
            }
        }
    }
}
