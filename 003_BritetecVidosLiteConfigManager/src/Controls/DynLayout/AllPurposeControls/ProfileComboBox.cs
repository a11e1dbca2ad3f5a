/*
 * Drop-down for choosing the VCA profile of the selected cameras, built from the profile count and
 * profile names that LoadValues requests from the devices. AddValue tallies the replies against
 * counters and builds the value map once every expected reply has arrived. Choosing a profile
 * first saves pending page changes and then asks LockManager to lock that profile. Lock changes
 * come back through OnLockChanged into UpdateProfile, which enables the control only while this
 * client holds the lock on every camera. When the set of locks changes, UpdateProfile also
 * recreates or reloads the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.AllPurposeControls
{
    public class ProfileComboBox : DynComboBox
    {
        /// <summary>
        /// Tags that AddValue matches against reply ids to recognise the profile count, algorithm
        /// name and mode replies.
        /// </summary>
        private const string NumberOfViprocConfigs = "rcpp:0a3c0830n0";
        private const string ViprocDllName = "rcpp:08041030n0";
        private const string ViprocMode = "rcpp:0a650130n0";

        /// <summary>
        /// Pending and received reply counts for profile data (counts or names) and for mode data.
        /// AddValue compares them to detect completion.
        /// </summary>
        private uint m_profilesToReceive = 0;
        private uint m_profilesReceived = 0;
        private uint m_modesToReceive = 0;
        private uint m_modesReceived = 0;
        /// <summary>
        /// Smallest profile count over all devices, capped at 16.
        /// </summary>
        private uint minprofile = 16;
        private string m_hidevca = "";
        private string m_isoldmotion = "";
        private bool m_fwLessThan600 = false;

        /// <summary>
        /// Profile names indexed by ConfigID - 1, filled from name replies for IDs 1 to 16.
        /// </summary>
        private string[] m_profileNames = new string[16];
        private LockState m_lockState;

        /// <summary>
        /// Rebuilt from the current cameras on every access.
        /// </summary>
        private List<ProfileLock> Profiles { get { return Cameras.Select(c=>c.Lock).ToList(); } }
        /// <summary>
        /// Always reports no change and ignores assignments.
        /// </summary>
        public override bool IsValueChanged { get => false; set { } }

        private List<Camera> Cameras { get { return Info.IDynParentControl.IResourceView.Targets.Cameras.Cast<Camera>().ToList(); } }

        private static string tr(string text)
        {
            return Translator.Translate("TabPageVideo", text);
        }
        private static IDynControl CreateDynControl(Attributes a)
        {
            return new ProfileComboBox();
        }
        /// <summary>
        /// Instances are created through CreateDynControl, which is registered in ClassInfo.
        /// </summary>
        protected ProfileComboBox()
            : base()
         {
            DynSizeTools.SetWidth("26", Control);
        }

        private static ClassInfo m_classInfo = null;

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Static, so it is shared by every instance. UpdateProfile compares against it to choose
        /// between recreating the tab page and only reloading values.
        /// </summary>
        private static string LastLockSet = "";

        protected override void this_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When the profile is changed, pending changes are saved first.
            // After this, the profile can be changed.
            if (AlwaysDisabled)
            {
                return;
            }

            if (State == ControlState.Freeze || DControl == null)
            {
                return;
            }
            // Blocks further selections until locking settles. Only a failed Lock re-enables the
            // control here; otherwise UpdateProfile sets it from the resulting lock state.
            AlwaysDisabled = true;

            Action lockAction = () =>
            {
                base.this_SelectedIndexChanged(sender, e);

                int selectedProfile;
                if (int.TryParse(ValueString, out selectedProfile) == true)
                {
                    if (LockManager.Lock(this, Info.IDynParentControl.IResourceView.Targets.Cameras, selectedProfile) == false)
                    {
                        AlwaysDisabled = false;
                    }
                }
            };

            // The lock runs in the save callback, so pending values are written before the profile
            // switches.
            if (Info.IDynParentControl.CheckChangedValues(true))
            {
                Info.IDynParentControl.SaveValues(p => lockAction());
            }
            else
            {
                lockAction();
            }
        }

        public static ClassInfo GetClassInfo()
        {
            // Created on the first call and cached in a static field.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("profilecombobox");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = WebProfileComboBox.CreateDynControl;
            }
            return m_classInfo;
        }

        private string GetDefaultProfileName()
        {
            if (DynLayoutTools.FireDetection(Info.IDynParentControl.IResourceView.Targets.Devices, Info.IDynParentControl.IResourceView.Targets))
            {
                return tr("Fire #");
            }
            else
            {
                return tr("Profile #");
            }
        }

        public override object Get(string key)
        {
            if (key.Equals("lockState", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                // An empty string means this client holds the lock. The other states return a
                // message to show the user.
                switch (m_lockState)
                {
                    case LockState.LockedByMe: return "";
                    case LockState.LockedByOther: return Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TabPageVideo.TranslatedMessages.ConfigurationInProgress;
                    case LockState.Unknown: return tr("Selecting profile...");
                }
                return "Unexpected";
            }

            if (key.Equals("hasConfig", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                try
                {
                    var profileIds = Profiles.Select(p => p.TargetProfile).Distinct();
                    // The result is "True" only when all cameras target a single profile ID from 1
                    // to 239. For example, {3,3} gives "True", while {3,5} or {0} gives "False".
                    if (profileIds.Count() > 1 || profileIds.Any(x => x <= 0 || x >= 240))
                    {
                        return "False";
                    }

                    return "True";
                }
                catch (Exception)
                {
                    return "False";
                }
            }

            return "Unknown";
        }

        public override void Dispose()
        {
            // Unsubscribing first keeps any lock change that follows from reaching this control.
            LockManager.lockChanged -= OnLockChanged;
            LockManager.UnLock(this);
            base.Dispose();
        }

        public override void LoadValues()
        {
            Reset();

            // Removing the handler before adding it keeps repeated loads from subscribing it
            // twice.
            LockManager.lockChanged -= OnLockChanged;
            LockManager.lockChanged += OnLockChanged;

            // With no cameras there is nothing to request, so the value is reported as received at
            // once.
            if (Cameras.Count == 0)
            {
                SendEventValueReceived();
                return;
            }

            LockManager.LockCurrent(this, Info.IDynParentControl.IResourceView.Targets.Cameras);

            UpdateProfile(false);

            m_hidevca = DynLayoutTools.GPV_hideVcaPages(null, Info.IDynParentControl.IResourceView, "");

            m_profilesToReceive = 0;
            m_profilesReceived = 0;
            m_modesToReceive = 0;
            m_modesReceived = 0;

            minprofile = 16;

            m_fwLessThan600 = Info.IDynParentControl.IResourceView.Targets.Devices.Any(d => d.SWVersionInt.IsFirmwareVersion("<", 1536));
            
            foreach (Device dev in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                
                var cam = dev.Camera.FirstOrDefault().Value as Camera;
                if (cam != null)
                {
                    // A count of zero means the device has to be asked for its count. Otherwise
                    // the smallest count is kept; for example, counts of 8 and 4 leave minprofile
                    // at 4.
                    if (cam.NumberOfVcaProfiles == 0)
                    {
                        // Device does not support this vcaint, need manual check it has viproc!
                        m_profilesToReceive++;
                        dev.ReadDeviceValue((OpCode)0x0A3C0830, 0, GetValueOptions());
                    }
                    else if (cam.NumberOfVcaProfiles < minprofile)
                    {
                        this.minprofile = cam.NumberOfVcaProfiles;
                    }
                }
            }

            m_isoldmotion = "False";
            if ( m_fwLessThan600 )
            {
                m_isoldmotion = DynLayoutTools.GPV_isMotionAlgo(null, Info.IDynParentControl.IResourceView, "");
            }

            // Every camera adds a mode read. Devices with SWVersionInt below 1536 also get an
            // algorithm-name read, which raises the number of mode replies AddValue waits for.
            foreach (var cam in Cameras)
            {
                m_modesToReceive++;
                cam.Device.ReadDeviceValue((OpCode)0x0A650130, (ushort)cam.ID, GetValueOptions());
                if ( cam.Device.SWVersionInt < 1536)
                {
                    m_modesToReceive++;
                    cam.Device.ReadDeviceValue((OpCode)0x08041030, (ushort)cam.ID, GetValueOptions());
                }
            }

            // When no count replies are pending, the map is built now; otherwise AddValue builds
            // it after the last count arrives.
            if (m_profilesToReceive == 0)
            {
                CreateProfileMap(minprofile);
            }
        }

        private void OnLockChanged(ProfileLock plock, LockState state)
        {
            // Ignores lock changes for cameras outside this view.
            if (Cameras.Contains(plock.Camera) == false)
            {
                return;
            }

            // Locking on Info serialises updates that lock changes trigger.
            lock (Info)
            {
                UpdateProfile(true);
            }
        }

        private void UpdateProfile(bool reload)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            var values = Profiles.Select(p => p.TargetProfile).Distinct();
            if (values.Count() > 1)
            {
                MultipleValue = true;
            }
            else
            {
                ValueString = values.FirstOrDefault().ToString();
            }

            // The state defaults to Unknown, becomes LockedByOther if any camera is held
            // elsewhere, and becomes LockedByMe only if every camera is held by this client. An
            // empty camera list also counts as LockedByMe.
            var commonLockState = LockState.Unknown;

            if (Cameras.Any(c => c.Lock.State == LockState.LockedByOther) == true)
            {
                commonLockState = LockState.LockedByOther;
            }

            if (Cameras.All(c => c.Lock.State == LockState.LockedByMe) == true)
            {
                commonLockState = LockState.LockedByMe;
            }

            m_lockState = commonLockState;

            // The key combines the selected value, the lock state and every camera, in the form
            // "<value>_<state>_cam_<deviceId>_<cameraId>, ...".
            string lockSet = $"{ValueString}_{commonLockState}_cam_{string.Join(", ", Cameras.Select(c=>$"{c.Device.URL.ID}_{c.ID}").ToArray())}";
            if (reload == true && commonLockState == LockState.LockedByMe)
            {
                Info.IDynParentControl.RemoveIoTaks();

                var resourceView = Info.IDynParentControl.IResourceView;

                // A new profile or camera set resets the cameras' VCA configuration and recreates
                // the page before reloading it. The same set only reloads the values.
                if (LastLockSet.Equals(lockSet) == false)
                {
                    resourceView.Targets.Cameras.ForEach(c => (c as Camera)?.VcaConfigReset());
                    Info.IDynParentControl.DynTabControl.RecreateTabPage(new[] { Info.IDynParentControl.ConfigXmlPage.AbsoluteCID }, () =>
                    {
                        Info.IDynParentControl.LoadValues(null);
                    });
                }
                else
                {
                    Info.IDynParentControl.LoadValues(null);
                }
            }

            // An Unknown state does not overwrite the last key, so a temporary loss of lock state
            // does not force a page rebuild.
            if (commonLockState != LockState.Unknown)
            {
                LastLockSet = lockSet;
            }

            ExecuteScript(ConfigXmlLib.Methods.OnAction, null);

            // The control is editable only while every camera is locked by this client.
            AlwaysDisabled = m_lockState != LockState.LockedByMe;
            SetStatus(m_lockState == LockState.LockedByOther ? ControlStatus.Information : ControlStatus.OK, m_lockState == LockState.LockedByOther ?  Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TabPageVideo.TranslatedMessages.ConfigurationInProgress : null);
        }
        public override void AddValue(string id, object val, ValueOptions vo)
        {
            if (id.ToLower().IsEqualTag(NumberOfViprocConfigs))
            {
                uint profileCount = 0;
                try
                {
                    // A value that cannot be converted leaves profileCount at 0, which sets minprofile to
                    // 0.
                    profileCount = Convert.ToUInt32( val);
                }
                catch
                {
                }

                if (profileCount < minprofile)
                {
                    minprofile = profileCount;
                }

                // Once every count reply is in, the counters are cleared and the profile map is
                // built from the smallest count.
                m_profilesReceived++;
                if (m_profilesReceived == m_profilesToReceive)
                {
                    m_profilesToReceive = 0;
                    m_profilesReceived = 0;
                    CreateProfileMap(minprofile);
                }
            }
            else if (id.ToLower().IsEqualTag(ViprocDllName))
            {
                // The algorithm-name reply counts as a mode reply and stores the name on the
                // camera matched by the channel parsed from the id.
                uint seq = 0;
                UInt16 channel = 0;
                m_modesReceived++;

                var tagged = RcpPlusValue.ParseControlId(id, ref seq, ref channel);

                Camera cam2 = null;

                if (vo.Device.TryGetCamera(channel, out cam2) == true)
                {
                    cam2.VCAAlgorithm = (string)val;
                }
            }
            else if (id.ToLower().IsEqualTag(ViprocMode))
            {
                m_modesReceived++;
            }
            else if (val is byte[])
            {
                m_profilesReceived++;
                if (id.ToLower().IsEqualTag(ViprocMode.ToLower()) == false)
                {
                    var tagConfig = new ViprocTaggedConfig((byte[])val);
                    if (tagConfig != null && tagConfig.ConfigID >0 && tagConfig.ConfigID < 17)
                    {
                        string s = "";
                        var item = tagConfig.GetItem(0xA40);
                        if (item != null)
                        {
                            // The name is read from item 0xA40 as Unicode and cut at the first
                            // NUL. An empty name becomes the default, for example "Profile #3".
                            s = ConvertArray.ToStringFromUnicode(item.Payload);
                            var ix = s.IndexOf("\0");
                            if (ix >= 0)
                            {
                                s = s.Substring(0, ix);
                            }
                        }

                        if (s == "")
                        {
                            s = GetDefaultProfileName() + tagConfig.ConfigID.ToString();
                        }

                        m_profileNames[tagConfig.ConfigID - 1] = s;
                    }
                }
            }

            // Completion requires at least one mode reply, all expected mode replies, and profile
            // replies equal to the number expected.
            if (m_modesReceived != 0 && m_modesReceived == m_modesToReceive && m_profilesToReceive == m_profilesReceived)
            {
                if (m_profilesToReceive > 0)
                {
                    // Name replies are joined into "1=Name1|2=Name2" and cached on the first
                    // camera, so the following CreateProfileMap call finds the map and applies it.
                    var sbb = new System.Text.StringBuilder();

                    for (int i = 1; i <= m_profilesToReceive; i++)
                    {
                        if (sbb.Length > 0)
                        {
                            sbb.Append("|");
                        }

                        sbb.AppendFormat("{0}={1}", i, m_profileNames[i - 1]);
                    }

                    var cam1 = Cameras.FirstOrDefault();
                    cam1.VcaProfileNameMap = sbb.ToString();

                    CreateProfileMap(m_profilesToReceive);
                }

                m_profilesReceived = 0;
                m_modesReceived = 0;

                SetState(ControlState.Loaded);

                // check if the current attributes are different from when the last profile was chosen
                // if they are, reload this page
                var hidevca = DynLayoutTools.GPV_hideVcaPages(null, Info.IDynParentControl.IResourceView, "");
                var isoldmotion = "False";
                if (m_fwLessThan600)
                {
                    isoldmotion = DynLayoutTools.GPV_isMotionAlgo(null, Info.IDynParentControl.IResourceView, "");
                }

                if (m_hidevca != hidevca || m_isoldmotion != isoldmotion)
                {
                    Info.IDynParentControl.DynTabControl.ReloadLayout(new[] { Info.IDynParentControl.ConfigXmlPage.AbsoluteCID });
                }
            }
        }

        /// <summary>
        /// With one target camera, the cached name map is used. If there is none yet, each profile
        /// 1 to count gets a name read, and the map waits for AddValue. With several cameras,
        /// default names are used, such as "1=Profile #1|2=Profile #2".
        /// </summary>
        private void CreateProfileMap(uint count)
        {
            string map = null;

            if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 1)
            {
                var cam1 = Cameras.FirstOrDefault();
                map = cam1.VcaProfileNameMap;
                if (string.IsNullOrEmpty(map) == true)
                {
                    m_profilesReceived = 0;
                    // Resetting the counters here makes AddValue wait for exactly count name
                    // replies.
                    m_profilesToReceive = count;
                    for (uint i = 1; i <= count; i++)
                    {
                        var deleteConfig = new ViprocTaggedConfig(i);
                        deleteConfig.AddItem(0xA40);
                        Cameras.FirstOrDefault().Device.ReadDeviceValue((OpCode)0x0A420C30, (ushort)Cameras.FirstOrDefault().ID, deleteConfig.GetByteArray(), RcpPlusValue.GetRcppDataType((OpCode)0x0A420C30), GetValueOptions());
                    }
                }
            }
            else
            {
                var sbb = new System.Text.StringBuilder();

                for (uint i = 1; i <= count; i++)
                {
                    if (sbb.Length > 0)
                    {
                        sbb.Append("|");
                    }

                    sbb.AppendFormat("{0}={1}{2}", i, GetDefaultProfileName(), i);
                }

                map = sbb.ToString();
            }
            
            // The map is null while name reads are still pending, so no value map is set until
            // they arrive.
            if (map != null)
            {
                SetValueMap(map);
            }
        }
    }
}
