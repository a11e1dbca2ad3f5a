/*
 * Hosts a VCA configuration control for the first selected camera inside the dynamic layout and
 * drives its load, save and lock handling. LoadValues resets the state, checks the device through
 * Load and then requests values according to the tab page. Each reply comes back through AddValue
 * or RWError, which tick off its key in m_loaded. When no key is still pending, the sub-tab value
 * map is rebuilt, value-received is raised, the disabled state is recomputed and m_loaded is
 * cleared. SaveValues picks one of three write paths by TabPage. Lock, configuration and element
 * events are subscribed in the constructor and detached or reattached in Freeze.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using static Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.TabPageVideo;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
    public class VcaPlugin : DynControlManager<VCAPluginControl>, IDynControlDeselecting
    {
        /// <summary>
        /// Created on the first call to GetClassInfo and then shared by every instance.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        private DynIndexTab m_subtab = null;
        public const string PluginLoaded = "VCAConfigurationPluginWrapper";
        public const string MotionConfig = "vca:B0008";
        private const string NumberOfViprocConfigs = "rcpp:0A3C0830n0";
        public const string ConfigID = "VCAconfig";
        private const int extendedTimeout = 30000;
        /// <summary>
        /// Profile number taken from the camera lock's target profile. 0 means no profile, so
        /// UnLockProfile skips the LockManager call in that case.
        /// </summary>
        private byte m_profile;
        private bool isvalid = true;
        DynIndexTabControl m_tabcontrol = null;
        byte[] m_oldConfiguration = null;
        /// <summary>
        /// Tracks pending reads. An entry set to false has been requested and is still awaited;
        /// true means it has arrived or was never requested. CheckLoadFinished reports completion
        /// only when every entry is true.
        /// </summary>
        private Dictionary<string, bool> m_loaded = new Dictionary<string, bool>()
        {
            { MotionConfig, true },
            { NumberOfViprocConfigs, true },
            { PluginLoaded, false }
        };

        /// <summary>
        /// Creates the hosted control and subscribes three handlers. Freeze later detaches them and
        /// reattaches them on unfreeze, which keeps them from being added twice.
        /// </summary>
        public VcaPlugin()
        {
            Log("VCAPlugin: VcaPlugin()");

            VCAPluginControl control = new VCAPluginControl(this);
            m_control = control;
            LockManager.lockChanged += new ProfileLockChanged(OnLockChanged);
            DControl.vcaConfigurationChanged += new ConfigChanged(ViprocConfigurationChanged);
            DControl.vcaElementChanged += ElementChanged;
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Returns the first target camera, or null when there are no targets. LoadValues handles a
        /// selection of several cameras separately.
        /// </summary>
        public Camera Camera
        {
            get
            {
                if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() > 0)
                {
                    return Info.IDynParentControl.IResourceView.Targets.Cameras.First() as Camera;
                }
                return null;
            }
        }

        private void Control_errorState(bool set)
        {
        }

        private static void Log(string msg)
        {
            CmLog.Log(Britetec.VidosLite.ConfigManager.Logging.LoggingCategory.VCA, msg);
        }

        /// <summary>
        /// Recomputes AlwaysDisabled from the camera's lock and profile. It also overwrites
        /// m_profile with the lock's target profile.
        /// </summary>
        private void SetDisabledState()
        {
            if (DControl != null && Camera!=null)
            {
                this.m_profile = (byte)this.Camera.Lock.TargetProfile;
                Log("3VCA: SetDisableState " + m_profile.ToString());
                bool alwaysDisabled;
                ConfDeviceCapabilities prop;
                // Disabled when another holder has the lock on tab pages below 3. It is also
                // disabled when the profile lies outside 1..240, unless the firmware is at least
                // 1600 and the RCPP capabilities report IsPTZInVCD. For example, profile 5 locked
                // by me is enabled; profile 0 on older firmware is disabled.
                alwaysDisabled = (Camera.Lock.State != LockState.LockedByMe && DControl.TabPage < 3)
                  || ((m_profile < 1 || m_profile > 240) && (!RcppUtil.IsDeviceFirmwareVersion(Camera.Device, ">=", 1600) || !Camera.Device.Capabilities.TryGetRcpp(out prop) || !prop.IsPTZInVCD));
                

                // Sets the flag on both the hosted control and this manager.
                DControl.AlwaysDisabled = AlwaysDisabled = alwaysDisabled;
            }
        }


        public static IDynControl CreateDynControl(Attributes a)
        {
            VcaPlugin.Log("VCAPlugin: CreateDynControl()");
            return new VcaPlugin();
        }


        /// <summary>
        /// Returns configuration validation status.
        /// </summary>
        /// <returns>validation status</returns>
        public override bool IsValidData()
        {
            return isvalid;
        }

        /// <summary>
        /// register subcontrol
        /// </summary>
        /// <param name="iDynControl"></param>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);

            // Only the first control whose key starts with "index" is tracked as the sub-tab;
            // later ones are registered with the base only.
            if (key.StartsWith("index") && m_subtab==null)
            {
                m_subtab = (DynIndexTab)iDynControl;
                m_subtab.SetAttribute("tabIndexAsIndex", "true");
                m_subtab.indexValueChanged += new DynLayoutDefs.IndexValueChangedDelegate(Tab_indexValueChanged);

            }
        }

        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            // Detaches only when the control being removed is the tracked sub-tab.
            if (key.StartsWith("index") && m_subtab == iDynControl)
            {
                m_subtab.SetAttribute("tabIndexAsIndex", "true");
                m_subtab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(Tab_indexValueChanged);
                m_subtab = null;
            }
        }

        private void Tab_indexValueChanged(IDynControl idc, ValueChangedAction action, System.ComponentModel.CancelEventArgs e)
        {
            // Stores the selected tab index as the "subpageid" option. ElementChanged and AddValue
            // read this option back to reselect the tab.
            int index = ((DynIndexTab)idc).IdIndex;
            DControl.SetOption("subpageid", index.ToString(), false);
        }

        public string GetValue(string key)
        {
            // A null key yields an empty string instead of an option lookup.
            if (key == null)
            {
                return "";
            }
            return this.DControl.GetOption(key);
        }

        /// <summary>
        /// Returns metadata of this class.
        /// </summary>
        /// <returns>classinfo</returns>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("vcaPlugin");
                m_classInfo.SetProperties(DCProperties.UserPrivileges | DCProperties.SelfManagedAudit);
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        #region Dispose Pattern

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // Removing a newly created delegate works because delegates compare equal when their
            // target and method match.
            if (m_subtab != null)
            {
                m_subtab.indexValueChanged -= new DynLayoutDefs.IndexValueChangedDelegate(Tab_indexValueChanged);
            }
            m_subtab = null;

            // The hosted control is disposed before the base cleanup runs.
            DControl?.Dispose();
          
            Log("VCAPlugin: Dispose()");

            base.Dispose();
        }

        #endregion

        public override void ValueWritten(string id, ValueOptions vo)
        {
            Log("VCAPlugin: ValueWritten(" + id + ")");

            // A write confirmation for either the motion configuration or the config ID clears the
            // changed flag and reports the save. Other IDs are only logged.
            if (id == MotionConfig)
            {
                IsValueChanged = false;
                SendEventValueSaved();
            }


            if (id == ConfigID)
            {
                IsValueChanged = false;
                SendEventValueSaved();
            }
        }

        private void OnValueResponseConfig(string id, object value, ValueOptions vo)
        {
            // Replies can arrive on another thread. The call is re-posted to Info.Sync's thread
            // and handled there on re-entry.
            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Device.ValueResponseEvent(OnValueResponseConfig), new object[] { id, value, vo });
                return;
            }
            if (vo.Error)
                RWError(id, vo);
            else
            {
                if (vo.IsReadOperation)
                    AddValue(id, value, vo);
                else
                {
                    ValueWritten(id, vo);
                }
            }
        }


        /// <summary>
        /// The write path depends on TabPage. Page 0 saves Configuration under MotionConfig through
        /// the protocol manager, with this control as the reply target. Pages below 10, including
        /// negative ones, upload through the widget, and replies route through
        /// OnValueResponseConfig; IsValueChanged is cleared right away, without waiting for the
        /// reply. Page 10 and above write the raw configuration straight to the device for this
        /// camera ID and then reset the control.
        /// </summary>
        public override void SaveValues()
        {
            VcaPlugin.Log("VCAPlugin: SaveValues() ");

            if (Info.IDynParentControl.IResourceView != null)
            {
                if (DControl.TabPage == 0)
                {
                    IProtocolManager iPM = Info.ProtocolManager(MotionConfig);
                    if (iPM != null)
                        iPM.SaveValue(DControl.Configuration, MotionConfig, GetValueOptions(), new IoTarget(Camera), this);
                }
                else if (DControl.TabPage<10)
                {
                    DControl.Widget.Upload(OnValueResponseConfig);
                    IsValueChanged = false;
                }
                else
                {
                    Camera.Device.WriteDeviceValue((OpCode)0x0C340C31, (ushort)Camera.ID, DControl.Configuration, GetValueOptions());
                    DControl.Reset();
                }

            }
        }

        private bool CheckLoadFinished()
        {
            // Stops at the first pending entry, so only entries up to that point are logged.
            bool finished = true;
            foreach (var item in m_loaded)
            {
                VcaPlugin.Log("2VCAPlugin:" + item.Key +"/" + (item.Value ? "loaded" : "not loaded"));
                if (!item.Value)
                {
                    finished = false;
                    break;
                }
            }
            if (finished)
            {
                VcaPlugin.Log("2VCAPlugin: Load finished");
            }
            return finished;
        }


        /// <summary>
        /// Builds a short label for a tab name. "Camera 2" becomes "CAMERA 2", with separator index
        /// 6; "2" parses as a positive number, so the result is "2". "Area/Zone" gives "AZ" from
        /// the first letter and the letter after the separator. "Fields" has no separator, so "FI"
        /// is returned. "A1" is returned unchanged. "0" parses but is not positive, so it stays
        /// "0".
        /// </summary>
        private string shortcut(string tabname)
        {
            string token = tabname.ToUpper();
            int index = token.IndexOfAny(new char[] {' ','/'});
            // With no separator, index is -1, so the whole name is tested as a number; "12"
            // returns "12".
            if (uint.TryParse(token.Substring(index + 1), out uint camnum))
            {
                if (camnum > 0)
                    return camnum.ToString();
            }
            if (index > 0)
            {
                // A separator at position 0 fails this test and falls through to the
                // two-first-letters branch.
                token = new string(new char[] { token[0], token[index + 1] });
            } else if (token.Length>2)
            { 
                token = new string(new char[] { token[0], token[1] });
            }

            return token;
        }

        /// <summary>
        /// Receives read results. Nothing happens when there is no hosted control or the manager is
        /// frozen. A reply whose tag belongs to another camera or device is dropped.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo=null)
        {
            VcaPlugin.Log("VCAPlugin: SetValue(" + id + ")");

            if (DControl == null) return;

            if (State == ControlState.Freeze) return;

            if (vo != null && vo.Tag != null)
            {
                if (vo.Device != Camera.Device ||
                    Camera != vo.Tag) return;
            }

            // The ID is normalised before lookup so that it can match the NumberOfViprocConfigs
            // key. Only a pending entry is ticked off; any other ID is logged as not requested.
            string idstr = RcppUtil.ConvertValueIDTo0(id);
            if (m_loaded.ContainsKey(idstr) && !m_loaded[idstr])
            {
                m_loaded[idstr] = true;
            }
            else
            {
                VcaPlugin.Log("2VCA: Loaded key " + id + " not requested!");
            }

            DControl.Activate(true); // avoid config writing at sensing list change

            // The plugin-loaded signal carries no data and only triggers a refresh of the disabled
            // state.
            if (id == PluginLoaded)
            {
                SetDisabledState();
            }
            
            else if (id == MotionConfig)
            {
                DControl.Configuration = val as byte[];
            }

            else if (idstr == NumberOfViprocConfigs)
            {
                // The profile count is stored on the device's first camera. LoadValues reads that
                // camera to skip the request next time.
                if (vo.Device.Camera.Count() > 0)
                {
                    (vo.Device.Camera.First().Value as Camera).NumberOfVcaProfiles = Convert.ToUInt32(val);
                }
            }
            // Runs only when no read is pending. It therefore runs once per load, because
            // LoadFinished marks every entry done.
            if (this.CheckLoadFinished())
            {
                if (!ReadWriteError)
                {
                    DControl.Activate(true);

                    // On tab pages 2 and up, the sub-tab value map is rebuilt from the
                    // '|'-separated "subpagenames" option, skipping empty segments. For example,
                    // "Camera 1|Area/Zone|" gives "1=Camera 1|AZ=Area/Zone". The tab stored in
                    // "subpageid" is then reselected.
                    if (DControl.TabPage >= 2 && m_subtab != null)
                    {
                        string tabnames = GetValue("subpagenames");
                        var pages = tabnames.Split('|');
                        StringBuilder newvalueMap = new StringBuilder();
                        foreach (string page in pages)
                        {
                            if (page.Length == 0)
                                continue;
                            if (newvalueMap.Length > 0)
                            {
                                newvalueMap.Append('|');
                            }
                            newvalueMap.Append(shortcut(page));
                            newvalueMap.Append('=');
                            newvalueMap.Append(page);
                        }
                        m_subtab.SetAttribute("valuemap", newvalueMap.ToString());
                        if (newvalueMap.Length > 0)
                        {
                            // Any exception while reselecting the tab is ignored, and the load
                            // continues.
                            try
                            {
                                string options = DControl.GetOption("subpageid");
                                if (int.TryParse(options, out int index))
                                {
                                    m_subtab.SelectTabByIndex(index);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                this.SendEventValueReceived();

                if (State == ControlState.Loaded)
                {
                    // The configuration snapshot is taken only when the base state is Loaded.
                    m_oldConfiguration = DControl.Configuration;
                }
                SetDisabledState();
                // Marks every entry done, so later unsolicited replies are logged as not
                // requested.
                LoadFinished();
            }
        }

        private void LoadFinished()
        {
            clearLoaded();
        }

        private void Suspend()
        {
            Info.IDynParentControl.SuspendDrawing();
            SuspendLayout();
        }

        private void Resume()
        {
            ResumeLayout();
            Info.IDynParentControl.ResumeDrawing();
        }

        

        /// <summary>
        /// Handles read and write failures. A failure on the profile-count read is treated as that
        /// read being done. It does not set ReadWriteError and may still complete the load
        /// normally. Every other ID sets ReadWriteError and only clears the pending state once
        /// nothing else is awaited.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            VcaPlugin.Log("VCAPlugin: RWError(" + id + ")");

            if (DControl == null || State == ControlState.Freeze) return;

            if (id == MotionConfig)
            {
                this.ReadWriteError = true;
                this.IsValueChanged = false;
            }
            else if (RcppUtil.ConvertValueIDTo0(id) == NumberOfViprocConfigs)
            {
                this.IsValueChanged = false;
                if (m_loaded.ContainsKey(NumberOfViprocConfigs))
                    m_loaded[NumberOfViprocConfigs] = true;
                if (CheckLoadFinished())
                {
                    this.SendEventValueReceived();
                    SetDisabledState();
                    LoadFinished();
                }
                return;
            }
            else if (id == ConfigID)
            {
                ReadWriteError = true;
                this.IsValueChanged = false;
            }

            ReadWriteError = true;

            if (this.ReadWriteError && CheckLoadFinished())
            {
                LoadFinished();
            }
        }


        /// <summary>
        /// Lookup is case-insensitive. "editmode" returns the string "0" or "1", while "tabpage"
        /// returns a boxed int. Any other key returns "Unknown".
        /// </summary>
        public override object Get(string key)
        {
            VcaPlugin.Log("VCAPlugin: Get(" + key + ")");

            if (key.Equals("editmode", StringComparison.InvariantCultureIgnoreCase))
            {
                if (DControl.EditMode == false) return "0"; else return "1";
            }
            else if(key.Equals("tabpage", StringComparison.InvariantCultureIgnoreCase))
            {
                return DControl.TabPage;
            }
            return "Unknown";
        }

        /// <summary>
        /// The base handles the attribute first. Numeric attributes that fail to parse are ignored,
        /// and "propertyPanel" acts only on "0". A "tabcontrol" lookup that throws is logged and
        /// leaves m_tabcontrol as it was; a control of another type sets it to null.
        /// </summary>
        public override void SetAttribute(string key, string val)
        {
            VcaPlugin.Log("VCAPlugin: Set(" + key + "," + val + ")");
            base.SetAttribute(key, val);

            if (DControl == null) return;

            switch (key)
            {
                case "width":
                    if (!int.TryParse(val, out int w)) break;
                    DControl.VideoWidth = w;
                    break;
                case "height":
                    if (!int.TryParse(val, out int h)) break;
                    DControl.VideoHeight = h;
                    break;
                case "editmode":
                    if (!int.TryParse(val, out int e)) break;
                    DControl.EditMode = e == 1;
                    break;
                case "tabpage":
                    if (!int.TryParse(val, out int tp)) break;
                    DControl.TabPage = tp;
                    break;
                case "propertyPanel":
                    if (val == "0") DControl.RemovePropertyPanel();
                    break;
                case "tabcontrol":
                    try
                    {
                        this.m_tabcontrol = Info.IDynParentControl.GetControlByCID(Info.ToAbsoluteCID(val)).Control as DynIndexTabControl;
                    }
                    catch (Exception)
                    {
                        VcaPlugin.Log("TabControl not existing.");
                    }
                    break;
            }
        }

        /// <summary>
        /// Every key is forwarded as a hosted-control option. Any failure is swallowed, including
        /// one caused by a null value.
        /// </summary>
        public override void Set(string key, object val)
        {
            VcaPlugin.Log("VCAPlugin: Set(" + key + "," + val?.ToString() + ")");
            try
            {
                this.DControl.SetOption(key, val.ToString(), false); 
            }
            catch (Exception) { }
        }

        private static string tr(string text)
        {
            return Translator.Translate("VCA", text);
        }

        /// <summary>
        /// Reset clears pending reads first. Load then shows any device error, but loading still
        /// continues. When no configuration is present, PluginLoaded becomes pending, so the load
        /// ends only after AddValue receives that key.
        /// </summary>
        public override void LoadValues()
        {
            Reset();

            Load();

            if (DControl.Configuration == null)
            {
                m_loaded[PluginLoaded] = false;
            }


            Info.IDynParentControl.SetLoadingAnimation(false);

            // The index control's value selects the tab page. A value that does not parse leaves
            // TabPage as it is and keeps the control visible. Page 10 hides the control and clears
            // the profile.
            if (IndexCtrl != null)
            {
                int iRet=0;
                if (int.TryParse(IndexCtrl.ValueString, out iRet))
                {
                    DControl.TabPage = iRet;
                }
                if (iRet == 10)
                {
                    this.m_profile = 0;
                }
                DControl.Visible = (iRet != 10);
            }
            DControl.Activate(true);

            VcaPlugin.Log("VCAPlugin: LoadValues()");

            // Page 0 requests the motion configuration. Other pages request the VCA profile count
            // only for non-PTZ devices whose count is still 0, and start a download when the lock
            // is held by me and there is no configuration yet.
            if (DControl.TabPage == 0)
            {
                IProtocolManager iPM2 = Info.ProtocolManager(MotionConfig);
                if (iPM2 != null)
                {
                    m_loaded[MotionConfig] = false;
                    iPM2.LoadValue(MotionConfig, GetValueOptions(), new IoTarget(Camera), null);
                }
            }
            else if (Camera != null)
            {
                if (!(Camera.Device.IsPTZCamera || Camera.NumberOfVcaProfiles > 0))
                {
                    m_loaded[NumberOfViprocConfigs] = false;
                    var opt = GetValueOptions();
                    Camera.Device.ReadDeviceValue((OpCode)0x0A3C0830, (ushort)Camera.ID, opt);
                }
                if (DControl.Configuration == null && Camera.Lock.State == LockState.LockedByMe)
                {
                    DControl.DownloadConfiguration();
                }
            }


            // A selection of several cameras locks the control with a message and never completes
            // the load. Otherwise the load completes at once if nothing was requested.
            if (this.Info.IDynParentControl.IResourceView.Targets.Cameras.Count() > 1)
            {
                LockControl(tr("Multiselection"));
            }
            else
                if (m_loaded.All(x => x.Value)
                || CheckLoadFinished())
            {
                this.SendEventValueReceived();
                SetDisabledState();
                LoadFinished();
            }
        }

        private void clearLoaded()
        {
            // The keys are copied first, so the dictionary is not changed while its own key
            // collection is being enumerated.
            m_loaded.Keys.ToList().ForEach(k => m_loaded[k] = true);
        }

        /// <summary>
        /// Shows the message in the parent group, disables the tab control when one is set, and
        /// resumes layout and drawing.
        /// </summary>
        private void SetError(string msg)
        {
            AddErrorMessage(msg);
            SetErrorMessageInGroup(ParentControl);
            if (m_tabcontrol!=null)
                m_tabcontrol.Enabled = false;
            Resume();

        }


        /// <summary>
        /// Runs the device checks in order and stops at the first failure, showing an error.
        /// Editing is allowed only when the LockVCA restriction flag is clear.
        /// </summary>
        public void Load()
        {
            if (State == ControlState.Freeze) return;

            bool vcaEditPossible = (Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.LockVCA) == 0;
            bool enableSubTabs = true;


            // Check if device Is protected + Error Message
            if (Info.IsDeviceProtected)
            {
                SetErrorMessageInGroup(ParentControl);
                if (m_tabcontrol != null)
                    m_tabcontrol.Enabled = false;
                return;
            }

            if (!enableSubTabs)
            {
                SetError("");
                return;
            }

            if (Info.IDynParentControl.IResourceView.Targets.Cameras == null || Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 0)
            {
                SetError(tr("No device selected."));
                return;
            }

            if (!Camera.Device.Capabilities.TryGetCommon(out ConfCapabilityList cl))
            {
                SetError(tr("Device capability unknown."));
                return;
            }

            DControl.EditPossible = vcaEditPossible;

            bool isViproc1 = false;
            bool isViproc2 = false;
            bool isIntel = false;
            bool isRcpp = RcppUtil.IsDeviceFirmwareVersion(Camera.Device, ">=", 1104);
            // The listed device types count as Intel when the firmware is at least 1104, otherwise
            // as Viproc2. Every other type counts as Viproc1.
            switch (Camera.Device.Type)
            {
                case DeviceType.UC4:
                case DeviceType.EX400M05:
                case DeviceType.EX400M1_35:
                case DeviceType.EX400M4:
                case DeviceType.DEC4_RPI0:
                case DeviceType.DEC4_RPI1:
                    if (isRcpp)
                        isIntel = true;
                    else
                        isViproc2 = true;
                    break;
                default:
                    isViproc1 = true;
                    break;
            }

            if (!(isViproc1 || isViproc2 || isIntel ))
            {
                SetError(tr("No device selected."));
                return;
            }

            if (Camera.Device.Capabilities.VideoInputCount <= 0)
            {
                SetError("Video input count is 0.");
                return;
            }

        }


        /// <summary>
        /// Resets the widget, the base, then the sub-tab, and finally marks every pending read as
        /// done.
        /// </summary>
        public override void Reset()
        {
            VcaPlugin.Log("VCAPlugin: Reset()");

            DControl.Widget?.Reset();
            base.Reset();
            m_subtab?.Reset();
            clearLoaded();
        }


        /// <summary>
        /// The hosted control is frozen first. A repeated freeze while already frozen only reaches
        /// the base and leaves the handlers alone. Otherwise all three handlers are removed and are
        /// added back only on unfreeze.
        /// </summary>
        public override void Freeze(bool on)
        {
            DControl.Freeze(on);
            if (on && State == ControlState.Freeze)
            {
                base.Freeze(on);
                return;
            }
            base.Freeze(on);
            VcaPlugin.Log("VCAPlugin: Freeze(" + on.ToString() + ")");
            LockManager.lockChanged -= new ProfileLockChanged(OnLockChanged);
            DControl.vcaConfigurationChanged -= new ConfigChanged(ViprocConfigurationChanged);
            DControl.vcaElementChanged -= ElementChanged;
            if (!on)
            {
                LockManager.lockChanged += new ProfileLockChanged(OnLockChanged);
                DControl.vcaConfigurationChanged += new ConfigChanged(ViprocConfigurationChanged);
                DControl.vcaElementChanged += ElementChanged;
            }
            DControl.Activate(false);
        }

        /// <summary>
        /// Releases the lock only when a profile is set, then clears the profile in every case.
        /// </summary>
        private void UnLockProfile()
        {
            if (m_profile != 0)
            {
                VcaPlugin.Log("1VCAPlugin: UnLock(" + m_profile + ")");
                LockManager.UnLock(this);
            }
            this.m_profile = 0;
        }


        /// <summary>
        /// A profile of 0 is recorded without taking a lock. SetDisabledState then replaces
        /// m_profile with the camera lock's target profile.
        /// </summary>
        private void LockProfile(byte profile)
        {
            this.m_profile = profile;

            if (Camera != null)
            {
                if (m_profile != 0)
                {
                    VcaPlugin.Log("1VCAPlugin: Lock(" + m_profile + ")");
                    LockManager.Lock(this, new List<Britetec.VidosLite.ConfigManager.Resources.Devices.ISubDevice>() { Camera },this.m_profile);
                }
                SetDisabledState();
            }
        }

        private void OnLockChanged(ProfileLock plock, LockState state)
        {
            if (State == ControlState.Freeze) return;

            if (plock == null || DControl == null) return;

            // Lock events may arrive on another thread, so the call is re-posted to the hosted
            // control's thread.
            if (DControl.InvokeRequired)
            {
                DControl.BeginInvoke(new Action(() => { OnLockChanged(plock, state); }));
                return;
            }

            switch (state)
            {
                // When the lock is gained, pending reads are cleared and PluginLoaded becomes
                // pending before the configuration is downloaded again. The load therefore
                // completes only when AddValue receives that key.
                case LockState.LockedByMe:
                    clearLoaded();
                    if (Camera != null && DControl != null)
                    {
                        m_loaded[VcaPlugin.PluginLoaded] = false;
                        DControl.RemovePropertyPanel();
                        DControl?.DownloadConfiguration();
                    }
                    break;

                // When another holder has the lock, an in-progress message is shown and the tab
                // control is disabled. Other lock states are ignored.
                case LockState.LockedByOther:
                    AddErrorMessage(TranslatedMessages.ConfigurationInProgress);
                    SetErrorMessageInGroup(ParentControl);
                    if (m_tabcontrol!=null)
                        m_tabcontrol.Enabled = false;
                    break;
            }
        }

        private void ElementChanged()
        {
            // Acts only on tab page 3. The tab is not reselected while the hosted control is
            // applying the "subpageid" option itself.
            if (DControl.TabPage == 3 && m_subtab != null && DControl.InOption != "subpageid")
            {
                string options = DControl.GetOption("subpageid");
                if (int.TryParse(options, out int index))
                {
                    m_subtab.SelectTabByIndex(index);
                }
            }
        }

        private void ViprocConfigurationChanged(bool setValueChanged)
        {
            // Only a true flag marks the data as changed and triggers a refresh; false is ignored.
            if (setValueChanged)
            {
                this.IsValueChanged = true;
                Update();
            }
        }

        private void Update()
        {
            // Re-posts itself to Info.Sync's thread so that Activate runs there.
            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Action(Update));
                return;
            }
            DControl.Activate(true);
        }

        public void OnDeselecting()
        {
            try
            {
                // Clears the widget's "applyOnClose" option when the control is deselected. Any
                // failure is ignored.
                DControl.Widget?.SetOption("applyOnClose", null);
            }
            catch (Exception) { }
        }
    }
}
