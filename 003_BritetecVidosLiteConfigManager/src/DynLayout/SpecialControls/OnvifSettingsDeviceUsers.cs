/*
 * Lists and edits the ONVIF user accounts of all devices targeted by the view. LoadValues sends
 * GetUsers to every device in its own thread, and AddValue, called once per reply, stores each
 * user by name and device. Once the last reply is in, only names present on every device are
 * offered in the Users index control. Events from that control select, add or remove users:
 * selecting fills Name, Password and UserLevel from all devices that hold the name, Add offers a
 * "New" entry, and Remove asks before sending DeleteUsers. SaveValues sends CreateUsers or SetUser
 * to each device separately.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    class OnvifSettingsDeviceUsers : DynControlManager<Object>
    {
        #region CIDs

        public class CIDs
        {
            public const string Users = "Users";
            public const string Name = "Name";
            public const string Password = "Password";
            public const string ConfirmPassword = "ConfirmPassword";
            public const string UserLevel = "UserLevel";
        }

        #endregion CIDs

        #region Fields

        /// <summary>
        /// The index control registered under the key "Users". Its selected value is the user name
        /// that SaveValues and Remove act on.
        /// </summary>
        private IDynIndexControl m_users;

        #endregion Fields

        #region Public

        /// <summary>
        /// Besides the base registration, subscribes to the users control's index events, which
        /// drive selecting, adding and removing.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);

            if (iDynControl is IDynIndexControl && key == "Users")
            {
                m_users = iDynControl as IDynIndexControl;
                m_users.indexValueChanged += new DynLayoutDefs.IndexValueChangedDelegate(OnIndexChanged);
            }
        }

        /// <summary>
        /// Actions other than Changed, Added and Removed are ignored.
        /// </summary>
        public void OnIndexChanged(IDynControl idc, ValueChangedAction action, System.ComponentModel.CancelEventArgs args)
        {
            if (idc == null)
            {
                return;
            }

            switch (action)
            {
                case ValueChangedAction.Changed:
                    {
                        SelectedUserIndexChanged();
                        break;
                    }
                case ValueChangedAction.Added:
                    {
                        Add();
                        break;
                    }
                case ValueChangedAction.Removed:
                    {
                        Remove();
                        break;
                    }
            }
        }

        /// <summary>
        /// An edit to any slave control marks the manager as changed.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            IsValueChanged = true;
        }

        #endregion Public

        #region Private

        private string tr(string text) { return Translator.Translate("OnvifSettingsDeviceUsers", text); }

        /// <summary>
        /// Users keyed by name and then by device, so one name can carry a different password or
        /// level on each device.
        /// </summary>
        private AutoDictionary<Dictionary<IDevice, OnvifUser>> m_usersByDevice = new AutoDictionary<Dictionary<IDevice, OnvifUser>>();
        /// <summary>
        /// Names offered in the index control, filled once all replies are in.
        /// </summary>
        private List<string> m_userlist = new List<string>();
        /// <summary>
        /// User names taken from the devices' connection URLs. Tabs cannot be removed while one of
        /// these is selected.
        /// </summary>
        private HashSet<string> m_readOnlyUsers = new HashSet<string>();

        #endregion Private

        #region Abstract functions

        public class OnvifUser
        {
            public string Name = "";
            public string Password = "";
            public string UserLevel = "";
        }

        /// <summary>
        /// A single instance shared by all instances of this class.
        /// </summary>
        private static ClassInfo m_classInfo = new ClassInfo();

        public override ClassInfo ClassInfo
        {
            get { return m_classInfo; }
        }

        /// <summary>
        /// Clears all state, records the connection users, and sets RequestCount to the device
        /// count so AddValue can tell when the last reply has arrived.
        /// </summary>
        public override void LoadValues()
        {
            Reset();

            m_readOnlyUsers.Clear();
            m_usersByDevice.Clear();
            m_userlist.Clear();

            var devices = Info.IDynParentControl.IResourceView.Targets.Devices;
            foreach (Device d in devices)
            {
                if (d.URL.Username.Length > 0)
                {
                    m_readOnlyUsers.Add(d.URL.Username);
                }
            }

            RequestCount = devices.Count();
            var ops = new List<DeviceValueRequest> { new DeviceValueRequest("onvif:/Device/GetUsers", new VOOnvif(this, null)) };
            OnvifRequest.RequestInOwnThread(ops, devices);
            SetState(ControlState.Loading);
        }

        public override void SaveValues()
        {
            // Nothing is saved unless a user is selected.
            string user = m_users.ValueString;
            if (string.IsNullOrEmpty(user))
            {
                return;
            }

            // Selecting the "New" entry added by Add makes the save a CreateUsers call; any other
            // selection sends SetUser.
            bool create = user == "New";

            RequestCount = Info.IDynParentControl.IResourceView.Targets.Devices.Count();
            foreach (IDevice d in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                DeviceValueRequest.Parameters parameters = new DeviceValueRequest.Parameters();
                parameters.Add("Username", GetSlave(CIDs.Name).ValueString);
                // When devices report differing levels, each device is sent its own stored level,
                // so the save keeps the level per device.
                parameters.Add("UserLevel", GetSlave(CIDs.UserLevel).MultipleValue ? m_usersByDevice[user][d].UserLevel : GetSlave(CIDs.UserLevel).ValueString);
                IDynControl password = GetSlave(CIDs.Password);
                // If the password field is empty, Password is left out of the request.
                if (password.ValueString != "")
                {
                    parameters.Add("Password", password.ValueString);
                }
                var ops = new List<DeviceValueRequest>
                {
                    new DeviceValueRequest(create ? "onvif:/Device/CreateUsers" : "onvif:/Device/SetUser", parameters, new VOOnvif(this, null))
                };
                // Each device gets its own request and thread, so replies come back per device.
                OnvifRequest.RequestInOwnThread(ops, new List<IDevice> { d });
            }
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // The device comes from vo.Device, and its stored GetUsers reply is read rather than
            // val.
            IDevice d = vo.Device;
            XmlNode nodeOperation = d.OnvifDeviceClass.GetServiceOperationNode("Device/GetUsers", false, true);
            // A device without a user list still counts as a reply.
            IEnumerable<XmlNode> userNodes = nodeOperation?.ChildNodes.Cast<XmlNode>() ?? Enumerable.Empty<XmlNode>();

            foreach (XmlNode nodeLevel in userNodes)
            {
                if (nodeLevel.LocalName == "User")
                {
                    OnvifUser user = new OnvifUser();
                    foreach (XmlNode nodeLevel2 in nodeLevel.ChildNodes)
                    {
                        switch (nodeLevel2.LocalName)
                        {
                            case "Username":
                                user.Name = nodeLevel2.InnerText;
                                break;

                            case "Password":
                                user.Password = nodeLevel2.InnerText;
                                break;

                            case "UserLevel":
                                user.UserLevel = nodeLevel2.InnerText;
                                break;
                        }
                    }
                    // A second entry with the same name on one device replaces the first.
                    m_usersByDevice[user.Name][d] = user;
                }
            }

            // With three devices, a name found on all three reaches a count of 3 and is listed,
            // while a name on only two is left out. Only users common to every device are shown.
            if (++ReceivedCount == RequestCount)
            {
                foreach (var kv in m_usersByDevice)
                {
                    if (kv.Value.Count >= RequestCount)
                    {
                        m_userlist.Add(kv.Key);
                    }
                }
                UpdateUsers();
                SelectedUserIndexChanged();
                SetState(ControlState.Loaded);
            }
        }

        private void UpdateUsers(bool add = false)
        {
            // Builds name=name pairs joined by "|", for example "admin=admin|op=op". With add,
            // "|New=New" is appended and then selected.
            StringBuilder valueMap = new StringBuilder();
            foreach (string u in m_userlist)
            {
                if (valueMap.Length > 0)
                {
                    valueMap.Append('|');
                }
                valueMap.Append(u).Append('=').Append(u);
            }
            if (add)
            {
                valueMap.Append("|New=New");
            }
            m_users.SetAttribute("valuemap", valueMap.ToString());
            if (add)
            {
                m_users.ValueString = "New";
            }
        }

        public override void Freeze(bool on)
        {
            base.Freeze(on);
        }

        /// <summary>
        /// The index parameter is not read; the selection comes from the Users control.
        /// </summary>
        private void SelectedUserIndexChanged(int index = -1)
        {
            IDynIndexControl users = GetSlave(CIDs.Users) as IDynIndexControl;
            if (users == null)
            {
                return;
            }

            string user = users.ValueString;

            GetSlave(CIDs.Name).ValueString = user;
            if (string.IsNullOrEmpty(user))
            {
                GetSlave(CIDs.Password).ValueString = "";
                GetSlave(CIDs.ConfirmPassword).ValueString = "";
                GetSlave(CIDs.UserLevel).ValueString = "";
            }
            else
            {
                // The controls are reset, then each device that holds the selected name adds its
                // password and level, so each control receives one value per matching device.
                GetSlave(CIDs.Password).Reset();
                GetSlave(CIDs.ConfirmPassword).Reset();
                GetSlave(CIDs.UserLevel).Reset();

                foreach (var users2 in m_usersByDevice.Values)
                {
                    foreach (var u in users2.Values)
                    {
                        if (user == u.Name)
                        {
                            GetSlave(CIDs.Password).AddValue(null, u.Password);
                            GetSlave(CIDs.ConfirmPassword).AddValue(null, u.Password);
                            GetSlave(CIDs.UserLevel).AddValue(null, u.UserLevel);
                        }
                    }
                }
            }
            // Tabs cannot be removed while the selected user is one that a device connects with.
            if (m_users.Control is DynIndexTabControl dynTabs)
            {
                dynTabs.TabsRemovable = !m_readOnlyUsers.Contains(m_users.ValueString);
            }
        }

        /// <summary>
        /// Appends and selects "New", makes Name editable, and blanks every other registered
        /// control so the form starts empty.
        /// </summary>
        private void Add()
        {
            UpdateUsers(true);
            GetSlave(CIDs.Name).ReadOnly = false;

            foreach (IDynControl idc in m_registeredControlsByKey.Values)
            {
                if (idc != m_users)
                {
                    idc.ValueString = "";
                }
            }
        }

        private void Remove()
        {
            string user = m_users.ValueString;
            if (string.IsNullOrEmpty(user))
            {
                return;
            }
            // Any answer other than Yes sends nothing. On Yes, the delete goes to all target
            // devices in one request list.
            DialogResult dlres = TopMostMessageBox.Show(string.Format(tr("Do you want to remove user \"{0}\"?"), user),
                tr("Remove user"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dlres != DialogResult.Yes)
            {
                return;
            }

            var ops = new List<DeviceValueRequest>
            {
                new DeviceValueRequest("onvif:/Device/DeleteUsers", new OnvifDevice.OnvifOperationAttachment("Username", user), null)
            };
            OnvifRequest.RequestInOwnThread(ops, Info.IDynParentControl.IResourceView.Targets.Devices);
        }

        #endregion Abstract functions
    }
}
