/*
 * Loads video-analytics capability data for the first camera of the parent control's target
 * resource and passes it on to the layout controls registered here. LoadValues resets the counters
 * and issues up to three asynchronous device reads, counting each one in m_valuesToReceive.
 * OnValueResponse posts each response to Info.Sync, and AddValue stores it. When the received
 * count reaches the expected count, InitProfileMap builds the profile value map and capability
 * flags. SetValuesForRegistredControls then pushes them to controls and SendEventValueReceived is
 * raised. SaveValues writes the rule engine's configuration back to the device.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using static Ixdalin.VCAConfiguration;
    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Britetec.RcpPlus;
    using Action = System.Action;
    using Britetec.VidosLite.ConfigManager;
    using Britetec.VidosLite.ConfigManager.RcppTools;
    using Britetec.VidosLite.ConfigManager.Resources.Devices;
    using Britetec.VidosLite.ConfigManager.Utility;

    public class VcaProfiles : DynControlManager<object>
    {
        /// <summary>
        /// One ClassInfo shared by all instances, created on first use by GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo = null;

        private Dictionary<string, ControlID> m_controlIDByName = new Dictionary<string, ControlID>();
        /// <summary>
        /// Controls registered with key "RuleEngine", keyed by AbsoluteCID so a second control with
        /// the same ID is not added; after each load every one of them receives the camera's
        /// RuleEngine.
        /// </summary>
        private Dictionary<string, IDynControl> m_detector = new Dictionary<string, IDynControl>();
        private Hashtable m_forwarderValues = new Hashtable();
        private List<IDevice> m_devices = new List<IDevice>();
        /// <summary>
        /// Starts as Standalone, the enum's zero value; master or tab-attribute registration sets
        /// Master, and LoadValues skips device reads only in Slave mode.
        /// </summary>
        private MasterMode m_mode;
        /// <summary>
        /// One entry per ViprocDllNameList response, each a ';'-separated library list with any
        /// trailing ';' removed.
        /// </summary>
        private List<string> m_viprocDllNameList = new List<string>();
        /// <summary>
        /// Maps the keys "isMotion", "isIVA", "isFlow" and "isFire" to the library name
        /// InitProfileMap matched; entries are overwritten but not cleared by LoadValues.
        /// </summary>
        private Dictionary<string, string> m_viprocDllMap = new Dictionary<string, string>();

        /// <summary>
        /// The single control registered with one of s_tabControlAttributes; InitProfileMap gives
        /// it the profile-number value map.
        /// </summary>
        private IDynControl m_indexControl;
        /// <summary>
        /// Capability flags and the analytics name filled by InitProfileMap; GetValue answers
        /// "false" for any key not present here.
        /// </summary>
        private Dictionary<string, string> m_attribute = new Dictionary<string, string>();
        /// <summary>
        /// Responses counted so far, compared in AddValue against m_valuesToReceive, the number of
        /// reads LoadValues issued.
        /// </summary>
        private int m_receivedCount;
        private int m_valuesToReceive;
        private Camera m_camera;
        private static string s_valueMap = "valuemap";
        /// <summary>
        /// Attribute names that make RegisterControl treat a control as the index control.
        /// </summary>
        private static string[] s_tabControlAttributes = new string[] { VcaProfiles.s_valueMap, VcaProfiles.s_algorithmMap, VcaProfiles.s_hasIVA, VcaProfiles.s_hasFlow, VcaProfiles.s_hasMotion, VcaProfiles.s_hasIVMD, VcaProfiles.s_hasFire };
        /// <summary>
        /// Profile number the device reports as loaded for this camera, set from the
        /// LoadedViprocConfig response.
        /// </summary>
        private int m_loadedProfileNr;

        private const string s_algorithmMap = "algomap";

        #region Namen
        private const string s_nameOfIVA = "nameOfIVA";
        #endregion Namen

        #region Flags
        private const string s_hasIVA = "hasIVA";
        private const string s_hasIVMD = "hasIVMD";
        private const string s_hasFlow = "hasFlow";
        private const string s_hasMotion = "hasMotion";
        private const string s_hasFire = "hasFire";
        #endregion Flags

        #region RC++ definitions
        private const string ViprocDllId = "rcpp:08030830n0";
        private const string ViprocDllNameList = "rcpp:08081030n0";
        private const string NumberOfViprocConfigs = "rcpp:0A3C0830n0";
        private const string PtzControllerAvailable = "rcpp:0A510030n0"; //PTZ_CONTROLLER_AVAILABLE
        private const string ListOfViprocScenes = "rcpp:0A410C30n0";
        private const string EnableVCA = "rcpp:08130030n0"; //ENABLE_VCA

        private const string ViprocSetReferenceImageFileName = "rcpp:08061030n0"; //VIPROC_SET_REFERENCE_IMAGE_FILENAME
        private const string ViprocMotionDebounceTime = "rcpp:0ACB0130n0"; //VIPROC_MOTION_DEBOUNCE_TIME
        private const string VcdOperatorParams = "rcpp:0A1B0C30n0";

        private const string LoadedViprocConfig = "rcpp:0A3D0830n0";
        private const string ViprocTaggedConfig = "rcpp:0A420C30n0"; //VIPROC_TAGGED_BUNDLE

        #endregion RC++ definitions
        private string XX_id = Guid.NewGuid().ToString();
        /// <summary>
        /// Returns the library name recorded for a key such as "isIVA", or an empty string when
        /// InitProfileMap has not matched one.
        /// </summary>
        public string getDllName(string name)
        {
            if (this.m_viprocDllMap.ContainsKey(name))
            {
                return m_viprocDllMap[name];
            }
            return "";
        }

        private void VcaLog(string m, string x)
        {
        }

        public VcaProfiles()
        {
            VcaLog("Constructor", "");
        }

        private XmlDocument s_doc = new XmlDocument();


        private void OnValueChanged()
        {
            SetValueChanged();
        }

        /// <summary>
        /// A change from the index control is passed on only when it carries a valuemap attribute,
        /// either a ValueMap or text parsed into one; without it the change is dropped, while
        /// changes from any other control always mark this control changed.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            if (iDynControl == m_indexControl)
            {
                ValueMap valueMap = null;
                object o = m_indexControl.Get(s_valueMap);
                if (o != null)
                {
                    if (o is ValueMap)
                    {
                        valueMap = o as ValueMap;
                    }
                    else
                    {
                        valueMap = new ValueMap(o.ToString());
                    }
                }

                if (valueMap == null)
                {
                    return;
                }
            }
            SetValueChanged();
        }
        #region class info
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        /// <summary>
        /// Builds the shared ClassInfo on the first call, registering CreateDynControl for both
        /// desktop and web creation, and returns the cached instance afterwards.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();

                m_classInfo.SetName("vcaprofiles");
                m_classInfo.SetProperties(DCProperties.UserPrivileges);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// The attributes are not used; each call returns a new instance.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            VcaProfiles ctrl = new VcaProfiles();

            return ctrl;
        }
        #endregion

        #region Registrierung

        /// <summary>
        /// An empty key is first resolved with GetKey, then the checks run in order and the first
        /// match wins: detector, master, index control, a control manager under this control's own
        /// ID, and otherwise base registration.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            VcaLog("RegisterControl", iDynControl.Info.ID + " " + attributeName + ":" + key);

            if (string.IsNullOrEmpty(key))
            {
                key = GetKey(iDynControl);
            }

            // Handle detectors
            if (key == "RuleEngine")
            {
                string s = iDynControl.Info.AbsoluteCID;

                if (!m_detector.ContainsKey(s))
                {
                    m_detector.Add(s, iDynControl);
                }
                return;
            }

            // Handle master
            if (key == "Master")
            {
                // Master controls are stored under their index number so
                // SetValuesForRegistredControls can fill them, and each receives this manager as
                // its "Control" value.
                m_registeredControlsByKey[iDynControl.IndexCtrl.IdIndex.ToString()] = iDynControl;
                m_mode = MasterMode.Master;
                iDynControl.AddValue("Control", this, null);
                iDynControl.valueChanged += OnValueChanged;
                return;
            }

            if (s_tabControlAttributes.Contains(attributeName))
            {
                m_mode = VcaProfiles.MasterMode.Master;
                m_indexControl = iDynControl;
                // Removing the handler before adding it keeps a single subscription if the same
                // control is registered twice.
                m_indexControl.valueChanged -= OnValueChanged;
                m_indexControl.valueChanged += OnValueChanged;
                return;
            }

            // A control manager registered under this control's own ID gets this control
            // registered with it in return.
            if (attributeName == Info.ID && iDynControl is IControlManager)
            {
                (iDynControl as IControlManager).RegisterControl(this, attributeName, null);
                return;
            }

            base.RegisterControl(iDynControl, attributeName, key);
        }

        /// <summary>
        /// Mirrors RegisterControl with the same order of checks; a detector is removed only when
        /// the stored instance is the same control.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                key = GetKey(iDynControl);
            }

            if (key == "RuleEngine")
            {
                string s = iDynControl.Info.AbsoluteCID;
                if (m_detector.ContainsKey(s) && m_detector[s] == iDynControl)
                {
                    m_detector.Remove(s);
                }
            }
            else if (key == "Master")
            {
                // The key is removed from the dictionary so that
                // SetValuesForRegistredControls no longer visits it on the next load.
                m_registeredControlsByKey.TryRemove(iDynControl.IndexCtrl.IdIndex.ToString(), out _);
                iDynControl.valueChanged -= OnValueChanged;
            }
            else if (s_tabControlAttributes.Contains(attributeName) && m_indexControl == iDynControl)
            {
                m_indexControl.valueChanged -= OnValueChanged;
                m_indexControl = null;
            }
            else if (attributeName == Info.ID && iDynControl is IControlManager)
            {
                (iDynControl as IControlManager).DeregisterControl(this, attributeName, null);
            }
            else
            {
                base.DeregisterControl(iDynControl, attributeName, key);
            }
        }

        /// <summary>
        /// Gives each control in m_registeredControlsByKey the GetValue result for its key, hands
        /// the rule engine to every detector, then updates the registered attributes; in the paths
        /// shown it runs only after LoadValues has set m_camera.
        /// </summary>
        private void SetValuesForRegistredControls()
        {
            VcaLog("SetValuesForRegistredControls", "");

            foreach (var pair in m_registeredControlsByKey)
            {
                IDynControl iDynControl = pair.Value;
                string s = GetKey(iDynControl);
                iDynControl.ValueString = GetValue(s);
            }

            foreach (var detector in m_detector.Values)
            {
                detector.AddValue(detector.Info.ID, m_camera.RuleEngine, null);
            }

            // Einstellen der globalen Attribute
            SetRegistredAttributes();

            VcaLog("SetValuesForRegistredControls end", "");
        }

        /// <summary>
        /// For every key in m_registredAttibutesByKey, each listed target control gets its
        /// attribute set to GetValue of that key; entries without a target control are skipped.
        /// </summary>
        protected void SetRegistredAttributes()
        {
            VcaLog("SetRegistredAttributes", "");

            foreach (var entry in m_registredAttibutesByKey)
            {
                foreach (var attrInfo in entry.Value)
                {
                    var ctrl = attrInfo.TargetIDynControl;
                    if (ctrl != null)
                    {
                        ctrl.SetAttribute(attrInfo.AttributeName, GetValue(entry.Key).ToString());
                    }
                }
            }
        }
        /// <summary>
        /// "Tasks" and "Master" give an empty string, "index" gives the camera's profile count, and
        /// any other key gives its m_attribute value; for example, "hasIVA" gives "false" until an
        /// analytics library has been matched.
        /// </summary>
        public string GetValue(string key)
        {
            VcaLog("GetValue", key);
            var v = "";
            switch (key)
            {
                case "Tasks":
                case "Master":
                    break;
                case "index":
                    v = m_camera.NumberOfVcaProfiles.ToString();
                    break;
                default:
                    v = m_attribute.ContainsKey(key) ? m_attribute[key] : "false";
                    break;
            }
            return v;
        }
        #endregion // registration

        #region Load and save values
        /// <summary>
        /// Device types whose reads get the extended timeout.
        /// </summary>
        private bool IsSlowDevice(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.MkxmMtk:
                case DeviceType.MkxmhMtk:
                case DeviceType.MkxeViproc:
                case DeviceType.MkcmMtkViproc3:
                case DeviceType.MkbmapMtk:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Timeout applied to reads on the slow device types and to writes on two of them.
        /// </summary>
        private int extendedTimeout = 30_000;



        /// <summary>
        /// Liest Daten vom Device
        /// </summary>
        public override void LoadValues()
        {
            // A frozen control keeps its current values and reads nothing.
            if (State == ControlState.Freeze)
            {
                return;
            }
            Reset();

            VcaLog("LoadValues", Info.ID);
            // All per-load state is cleared before any read is issued, because responses increment
            // m_receivedCount and add list entries.
            m_devices.Clear();

            m_viprocDllNameList.Clear();
            m_valuesToReceive = 0;
            m_receivedCount = 0;
            m_attribute.Clear();

            m_devices.AddRange(Info.IDynParentControl.IResourceView.Targets.Devices);

            // With no camera the load stops here, and no values-received event is raised.
            if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 0)
            {
                System.Diagnostics.Trace.WriteLine("VcaProfiles: Device has no camera!");
                return;
            }

            m_camera = Info.IDynParentControl.IResourceView.Targets.Cameras.First() as Camera;
            // In Slave mode no reads are issued, so m_valuesToReceive stays 0 and the results are
            // published at once below.
            if (m_mode != VcaProfiles.MasterMode.Slave)
            {
                var vo = GetValueOptions(OnValueResponse, 0);
                if (IsSlowDevice(m_camera.Device.Type))
                {
                    vo.ReadTimeout = extendedTimeout;
                }

                // Namen der Viproc-Bibliotheken lesen
                m_valuesToReceive++;
                VcaLog("LoadValues", OpCode.ViprocDllNameList.ToString());
                // Each read gets its own ValueOptions copied from vo, so the timeout applies to
                // all of them.
                m_camera.Device.ReadDeviceValue(OpCode.ViprocDllNameList, 0, new ValueOptions(vo));

                // Anzahl der Viproc-Konfigurationen lesen.
                // If nonzero we have already read it earlier.
                if ((m_camera.Device.Camera.First().Value as Camera).NumberOfVcaProfiles == 0)
                {
                    // The count is checked on the device's first camera entry, while AddValue
                    // stores it on the camera resolved from the response's scale.
                    m_valuesToReceive++;
                    VcaLog("LoadValues", OpCode.NumberOfViprocConfigs.ToString());
                    m_camera.Device.ReadDeviceValue(OpCode.NumberOfViprocConfigs, 0, new ValueOptions(vo));
                }

                // Geladene Viproc-Konfiguration lesen
                m_valuesToReceive++;
                VcaLog("LoadValues", OpCode.LoadedViprocConfig.ToString());
                // This read is addressed with the camera's ID; the two reads above use index 0.
                m_camera.Device.ReadDeviceValue(OpCode.LoadedViprocConfig, (ushort)m_camera.ID, new ValueOptions(vo));
            }

            // Nothing outstanding, so the results are published here instead of in AddValue.
            if (m_valuesToReceive == 0)
            {
                InitProfileMap();
                SetValuesForRegistredControls();
                SendEventValueReceived();
            }
        }

        /// <summary>
        /// Sendet Daten an Device
        /// </summary>
        /// 
        public override void SaveValues()
        {
            // Writes only when not in Slave mode and a camera with a rule engine is present.
            if (m_mode != VcaProfiles.MasterMode.Slave && m_camera != null && m_camera.RuleEngine != null)
            {
                // The VCAAUTO configuration at index 0 is written as VcdOperatorParams for this
                // camera.
                var data = m_camera.RuleEngine.GetConfiguration(VcaConfigType.VCAAUTO, 0);
                var vo = GetValueOptions(OnValueResponse, null);

                var t = m_camera.Device.Type;
                switch (t)
                {
                    // Only these two types get the extended write timeout; the other slow types
                    // use the default.
                    case DeviceType.MkxmMtk:
                    case DeviceType.MkxmhMtk:
                        vo.WriteTimeout = extendedTimeout;
                        break;
                }

                m_camera.Device.WriteDeviceValue(OpCode.VcdOperatorParams, (ushort)m_camera.ID, data, vo);
            }
        }
        #endregion  Load and save values

        /// <summary>
        /// callback welcher die empfangenen Daten verarbeitet
        /// </summary>
        /// <param name="id"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        private void OnValueResponse(string id, object val, ValueOptions vo)
        {
            // Errors go to RWError, read results to AddValue and write confirmations to
            // ValueWritten.
            Action a = delegate
            {
                if (vo.Error)
                {
                    RWError(id, vo);
                }
                else
                {
                    if (vo.IsReadOperation)
                    {
                        AddValue(id, val, vo);
                    }
                    else
                    {
                        ValueWritten(id, vo);
                    }
                }
            };
            // The handling is posted through Info.Sync, so AddValue and the control updates run on
            // that context rather than on the thread that delivered the response.
            Info.Sync.BeginInvoke(a);
        }

        /// <summary>
        /// Das ist die OnValueResponse Funktion (bei Lesevorgang)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        /// 

        public override void AddValue(string id, object val, ValueOptions vo)
        {
            VcaLog("SetValue", id);

            // Without ValueOptions the response is neither stored nor counted.
            if (vo == null)
            {
                return;
            }

            uint itemnr = 0;
            ushort scale = 0;

            // Extracts the item number and scale from the id; an id that cannot be parsed returns
            // without being counted.
            var result = RcpPlusValue.ParseControlId(id, ref itemnr, ref scale);
            if (!result)
            {
                return;
            }

            // A scale of 0 is treated as camera 1 for the device key and camera lookup.
            if (scale == 0)
            {
                scale = 1;
            }

            // Device und Kamera ermitteln
            DeviceValueKey dvk = new DeviceValueKey(vo.Device, scale);
            vo.Device.TryGetCamera(scale, out Camera camera);

            // Normalises the id to the "n0" form used by the constants, so it can be matched in
            // the switch.
            var receivedID = RcppUtil.ConvertValueIDTo0(id);
            switch (receivedID)
            {
                case ViprocDllNameList: // Namen der zur Verfügung stehenden Viproc-Bibliotheken
                    string s = Convert.ToString(val);
                    // For example, "viproc;viproc_s3;" is stored as "viproc;viproc_s3".
                    if (s.EndsWith(";"))
                    {
                        s = s.Remove(s.Length - 1);
                    }
                    m_viprocDllNameList.Add(s);
                    break;
                case LoadedViprocConfig:
                    m_loadedProfileNr = Convert.ToInt32(val);
                    break;
                case NumberOfViprocConfigs:
                    if (camera != null)
                    {
                        camera.NumberOfVcaProfiles = Convert.ToUInt32(val);
                    }
                    break;
            }

            // Every parsed response is counted, including ids the switch does not match, and
            // results are published once the count equals the number of reads issued.
            m_receivedCount++;
            if (m_receivedCount == m_valuesToReceive)
            {
                InitProfileMap();
                SetValuesForRegistredControls();
                SendEventValueReceived();
            }
        }

        public override void Set(string key, object val)
        {
        }

        #region Worker code
        /// <summary>
        /// Runs only when an index control is registered, so without one neither the value map nor
        /// any capability flag is set.
        /// </summary>
        private void InitProfileMap()
        {
            VcaLog("InitProfileMap", "");
            ////////////////////
            // Anzahl der Konfigurationen
            if (m_indexControl != null)
            {
                StringBuilder sb = new StringBuilder();
                // The value map numbers profiles from 1; a count of 3 gives "1=1|2=2|3=3", and a
                // count of 0 gives an empty map.
                for (var part = 1; part <= m_camera.NumberOfVcaProfiles; part++)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("|");
                    }
                    sb.Append($"{part}={part}");
                }
                m_indexControl.SetAttribute(s_valueMap, sb.ToString());

                /////////////////////
                // Die einzelnen Algorithmen analysieren
                if (m_viprocDllNameList.Count > 0)
                {
                    // Only libraries present in every received list count; for example,
                    // "viproc;viproc_s3" and "viproc" leave just "viproc".
                    var common = new HashSet<string>(m_viprocDllNameList[0].Split(";".ToCharArray()));
                    foreach (var dllNames in m_viprocDllNameList)
                    {
                        common.IntersectWith(dllNames.Split(";".ToCharArray()));
                    }

                    foreach (var viprocItem in common)
                    {
                        // Empty entries from doubled or trailing separators are skipped.
                        if (viprocItem == "")
                        {
                            continue;
                        }
                        if (viprocItem == "viproc")
                        {
                            m_attribute[s_hasMotion] = "true";
                            m_viprocDllMap["isMotion"] = viprocItem;
                            continue;
                        }
                        if (viprocItem.StartsWith("viproc_s"))
                        {
                            int sceneNr = 0;
                            // Substring(8) removes the "viproc_s" prefix, leaving the suffix that
                            // decides the flag.
                            var nameTag = viprocItem.Substring(8);
                            if (nameTag == "ea")
                            {
                                m_attribute[s_hasIVA] = "true";
                                m_attribute[s_nameOfIVA] = "Essential Video Analytics";
                            }
                            else
                            {
                                // A suffix below 3 sets the IVMD flag and anything else sets IVA;
                                // "viproc_s2" gives IVMD, "viproc_s5" gives IVA, and a suffix that
                                // does not parse stays 0 and also gives IVMD.
                                int.TryParse(viprocItem.Substring(8), out sceneNr);
                                if (sceneNr < 3)
                                {
                                    m_attribute[s_hasIVMD] = "true";
                                }
                                else
                                {
                                    m_attribute[s_hasIVA] = "true";
                                    m_attribute[s_nameOfIVA] = "Intelligent Video Analytics";
                                }
                            }
                            // Every "viproc_s" library maps to "isIVA", so when several match, the
                            // last one visited wins.
                            m_viprocDllMap["isIVA"] = viprocItem;
                            continue;
                        }
                        if (viprocItem.StartsWith("viproc_c"))
                        {
                            m_attribute[s_hasFlow] = "true";
                            m_viprocDllMap["isFlow"] = viprocItem;
                            continue;
                        }
                        if (viprocItem.StartsWith("viproc_f"))
                        {
                            m_attribute[s_hasFire] = "true";
                            m_viprocDllMap["isFire"] = viprocItem;
                        }
                    }
                }
            }
        }
        #endregion

        public enum ControlID
        {
            Unknown,
            DefaultSettings,
        };

        public enum MasterMode
        {
            Standalone,
            Master,
            Slave,
        };

        /// <summary>
        /// Looks up the name part of the id in m_controlIDByName and returns Unknown when it is
        /// absent.
        /// </summary>
        private ControlID GetControlID(string id)
        {
            VcaLog("GetControlID", id);

            ControlID controlID;
            if (m_controlIDByName.TryGetValue(GetControlIDString(id), out controlID))
            {
                return controlID;
            }
            return ControlID.Unknown;
        }

        private string GetControlIDString(string id)
        {
            VcaLog("GetControlIDString", id);

            // "a.b" gives "b", "a" gives "a", and an id with three or more parts gives an empty
            // string.
            var rbufs = id.Split('.');
            if (rbufs == null)
            {
                return "";
            }
            switch (rbufs.Length)
            {
                case 1:
                    return rbufs[0];
                case 2:
                    return rbufs[1];
                default:
                    return "";
            }
        }
    }
}
