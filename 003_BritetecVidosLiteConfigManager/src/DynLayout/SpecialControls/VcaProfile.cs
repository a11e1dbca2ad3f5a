/*
 * Manages one VCA profile of a camera as a dynamic layout control. LoadValues reads the profile's
 * tagged configuration from the device. AddValue caches the replies as strings in m_attribute,
 * keeps the alarm mask bytes, and feeds rule data into the camera's RuleEngine. Once every
 * expected reply has arrived, the values are pushed into the registered controls. SaveValues
 * starts a write chain: the acknowledgement of the mode write in ValueWritten sends the writes for
 * changed controls, then the alarm mask, the rule configuration and the loaded-config write.
 * GetXML, Add and QueryXml pass XML queries to the rule engine and mark alarm state received
 * through MessageReceived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Data;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.HttpServer.Exceptions;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class VcaProfile : DynControlManager<Object>, IMessageConsumer
    {
        public enum MasterMode
        {
            Standalone = 0,
            Master = 1,
            Slave = 2
        }

        /// <summary>
        /// Writes a debug trace line made of a fixed prefix, the method label m and the detail x.
        /// Debug.WriteLine is conditional on the DEBUG symbol, so release builds print nothing.
        /// </summary>
        void VcaLog( string m, string x)
        {
            Debug.WriteLine("[attribute] " + m + " " + x);
        }

        /// <summary>
        /// Translates text in the "VcaProfile" context. Here it only builds the default profile
        /// name when the device returns an empty one.
        /// </summary>
        private static string tr( string text ){
            return Translator.Translate( "VcaProfile", text);
        }

         /// <summary>
         /// Attribute key under which the VcaProfiles base control holds its value map. It is also
         /// the first entry of the tab control attribute list below.
         /// </summary>
         private static string s_valueMap           = "valuemap";

#region CLASSINFO

        /// <summary>
        /// Attribute names that RegisterControl does not pass to the base class. A control
        /// registered under one of them only hooks this object to the base control's valueChanged
        /// event, and DeregisterControl unhooks it again.
        /// </summary>
        private static string[] s_tabControlAttributes = new string[]{
                s_valueMap,
                "algomap",
                "Name",
                "isIVA",
                "isFlow",
                "isMotion",
                "isFire",
                "hasIVA",
                "hasFlow",
                "hasMotion",
                "hasFire",
                "setReference",
                "enabledTooBright",
                "enabledTooDark",
                "enabledTooNoisy",
                "enabledGlobalChange",
                "enabledReferenceImage"
            };

        /// <summary>
        /// Parameterless overload that only marks this control as changed. It is reached through
        /// SendValuesChanged after Add has posted XML to the rule engine.
        /// </summary>
        private void OnValueChanged()
        {
            this.SetValueChanged();
        }

        /// <summary>
        /// When the base control reports a change, its value map is read, accepting a ValueMap or
        /// rebuilding one from the value's string. If there is no map, the method returns without
        /// marking this control changed. Every other path ends in SetValueChanged.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            if (iDynControl == this.m_base)
            {
                ValueMap vm = null;
                var o = this.m_base.Get(s_valueMap);
                if (o != null) {
                    if ( o is ValueMap) {
                        vm = o as ValueMap;
                    }
                    else {
                       vm = new ValueMap( o.ToString());
                    }
                }

                if ( vm == null) { //really no base any more
                    return;
                }
            } else if (s_setReference == GetKey(iDynControl)) // set Reference 
            {
                // ValueWritten skips controls whose IsValueChanged is false. Setting the flag here
                // makes the next save send the EnableVca write for this control.
                iDynControl.IsValueChanged = true;
            }
            this.SetValueChanged();
        }

        /// <summary>
        /// Builds the shared class info once, lazily. It is named "vcaprofile", carries the
        /// user-privileges property, and both factory delegates point to CreateDynControl, so
        /// desktop and web layouts create the same type.
        /// </summary>
        public new static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                // must execute before anyone else using it.
                m_classInfo = new ClassInfo();                
                m_classInfo.SetName( "vcaprofile" );
                m_classInfo.SetProperties(DCProperties.UserPrivileges );
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }

            return m_classInfo;
        }

        /// <summary>
        /// The attributes are ignored; each call returns a fresh instance, whose profile number
        /// arrives later through SetAttribute.
        /// </summary>
        public static IDynControl CreateDynControl( Attributes attributes)
        {
            return new VcaProfile();
        }

        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }
        private static ClassInfo m_classInfo = null;

        
#endregion CLASSINFO

        /// <summary>
        /// Payload of tagged item 2595, set by AddValue. Only its first byte is used: one bit per
        /// "enabled…" flag, as given in maskMap. It stays null until such a reply arrives. GetValue
        /// and ValueWritten catch the resulting exceptions and skip the flag.
        /// </summary>
        private byte[] m_alarmMask;

        /// <summary>
        /// Number of replies handled by AddValue since the last LoadValues. It is compared with
        /// m_valuesToReceive to decide when all data is in.
        /// </summary>
        private int m_receivedCount = 0;

        /// <summary>
        /// Raised once per tagged read in LoadProfile, so a normal load expects two replies.
        /// </summary>
        private int m_valuesToReceive = 0;

        /// <summary>
        /// Set by Add after a successful POST. While true, each save also writes the rule engine's
        /// configuration for this profile.
        /// </summary>
        private bool m_ruleChanged = false;

        /// <summary>
        /// Writes expected in the current save. It starts at one for the mode write and grows as
        /// ValueWritten issues follow-up writes. The save counts as finished when m_savedCount
        /// reaches it.
        /// </summary>
        private int m_valuesToSave = 0;

        /// <summary>
        /// Keys of the algorithm flags in m_attribute, filled from the custom parameters item
        /// (2050) of the tagged configuration.
        /// </summary>
        public const string s_isIVA = "isIVA";
        public const string s_isFlow = "isFlow";
        public const string s_isMotion = "isMotion";
        public const string s_isFire = "isFire";
        /// <summary>
        /// Control ids in the text form parsed by RcpPlusValue.ParseControlId. AddValue compares
        /// reply ids, converted by RcppUtil.ConvertValueIDTo0, against ViprocTaggedConfig and
        /// LoadedViprocConfig.
        /// </summary>
        private const string ViprocMode = "rcpp:0A650130n0";
        private const string ViprocDllName = "rcpp:08041030n0";
        public const string s_ProfileName = "Name";
        private const string ProfileName = "rcpp:0a401430n0";
        private const string ViprocDllId = "rcpp:08030830n0";
        private const string PtzControllerAvailable = "rcpp:0A510030n0";
        private const string ListOfViprocScenes = "rcpp:0A410C30n0";
        private const string s_AggregationTime = "AggregationTime";
        private const string EnableVCA = "rcpp:08130030n0";
        private const string ViprocSetReferenceImageFileName = "rcpp:08061030n0";
        private const string ViprocMotionDebounceTime = "rcpp:0ACB0130n0";
        private const string VcdOperatorParams = "rcpp:0A1B0C30n0";
        private const string LoadedViprocConfig = "rcpp:0A3D0830n0";
        private const string ViprocTaggedConfig = "rcpp:0A420C30n0";
        private const string ViprocAlarmMask = "rcpp:0A230C30n0";
        private const string ViprocAggreationTime = "rcpp:0BA70C30n0";

        /// <summary>
        /// Opcodes passed directly to device reads and writes. ValueWritten switches on the opcode
        /// parsed from each acknowledgement, so the reply to ViprocModeWriteOp drives the rest of
        /// the save. ViprocAlarmStateOp is the one message this control subscribes to.
        /// </summary>
        private const OpCode ViprocTaggedConfigReadOp = (OpCode)0x0A420C30;
        private const OpCode ViprocModeWriteOp = (OpCode)0x0A380831;
        private const OpCode ViprocDllNameWriteOp = (OpCode)0x08041031;
        private const OpCode EnableVcaWriteOp = (OpCode)0x08050031;
        private const OpCode ProfileNameWriteOp = (OpCode)0x0A401431;
        private const OpCode ViprocAggregationTimeWriteOp = (OpCode)0x0BA70C31;
        private const OpCode ViprocAlarmMaskWriteOp = (OpCode)0x0A230C31;
        private const OpCode VcdOperatorParamsWriteOp = (OpCode)0x0A1B0C31;
        private const OpCode LoadedViprocConfigWriteOp = (OpCode)0x0A390831;
        private const OpCode ViprocAlarmStateOp = (OpCode)0x08070C30;

        // attributes

        private Camera m_camera = null;

        /// <summary>
        /// Scratch fragment shared by QueryXml, Add and GetXML. Each of them overwrites its
        /// InnerXml, so its content always belongs to the last call that parsed XML.
        /// </summary>
        private XmlDocumentFragment m_xmlFragment;

        public enum ControlID
        {
            Unknown,
            DefaultSettings,
        }

        private const string s_algorithmMap = "algomap";

        /// <summary>
        /// Keys for "has…" attributes. GetValue returns "false" for them unless Set or AddValue has
        /// stored a value under the same key.
        /// </summary>
        private const string s_hasIVA = "hasIVA";
        private const string s_hasFlow = "hasFlow";
        private const string s_hasFire = "hasFire";
        private const string s_hasIVMD = "hasIVMD";
        private const string s_hasMotion = "hasMotion";

        /// <summary>
        /// Keys of the five alarm flags. maskMap turns each one into its bit in the first alarm
        /// mask byte.
        /// </summary>
        private const string s_enabledTooBright = "enabledTooBright";
        private const string s_enabledTooDark = "enabledTooDark";
        private const string s_enabledTooNoisy = "enabledTooNoisy";
        private const string s_enabledGlobalChange = "enabledGlobalChange";
        private const string s_enabledReferenceImage = "enabledReferenceImage";

        /// <summary>
        /// Key of the control that asks for a new reference image. GetValue never fills it, and a
        /// save always writes EnableVca true for it.
        /// </summary>
        private const string s_setReference = "setReference";

        private const string s_profile = "profile";

        /// <summary>
        /// Last profile number reported by a LoadedViprocConfig reply.
        /// </summary>
        private int m_loadedProfileNr = 0;

        /// <summary>
        /// Profile number taken from the "profile" attribute. It selects the tagged configuration
        /// to read and is written as both the mode value and the loaded config on save.
        /// </summary>
        private uint m_profile = 0;

        private Regex m_regex;

        /// <summary>
        /// The VcaProfiles control registered under attribute "VcaProfiles". RegisterControl
        /// dereferences it for the Master and tab attributes, so it has to be registered before
        /// them. ValueWritten uses it for DLL names.
        /// </summary>
        private VcaProfiles m_base;

        /// <summary>
        /// Bit of each alarm flag in the first mask byte. For example, with a mask byte of 0x24,
        /// enabledTooBright (32) reads True and enabledTooDark (16) reads False.
        /// </summary>
        private Dictionary<string, byte> maskMap = new Dictionary<string, byte>{
            {s_enabledGlobalChange, 64},
            {s_enabledTooBright, 32},
            {s_enabledTooDark, 16},
            {s_enabledTooNoisy, 4},
            {s_enabledReferenceImage, 1}
        };

        /// <summary>
        /// Path of the element most recently posted by Add.
        /// </summary>
        private string ignoreSetpath = "";

        private Dictionary<string, ControlID> m_controlIDByName = new Dictionary<string, ControlID>();

        /// <summary>
        /// Timeout value set instead of the default for the analog device types listed in the read
        /// and write switches.
        /// </summary>
        private const int extendedTimeout = 30000;

        /// <summary>
        /// Controls that receive the camera's RuleEngine as a value, keyed by their ID, in
        /// SetValuesForRegistredControls.
        /// </summary>
        Dictionary<string, IDynControl> m_detector = new Dictionary<string, IDynControl>();

        private Hashtable m_forwarderValues = new Hashtable();

        private List<IDevice> m_devices = new List<IDevice>();

        /// <summary>
        /// String cache with two uses. Loaded values are keyed by attribute name, and rule engine
        /// XML replies from Add are keyed by path. It is cleared by each LoadValues, and Set only
        /// overwrites keys already present.
        /// </summary>
        private Dictionary<string, string> m_attribute = new Dictionary<string, string>();

        private string XX_id = Guid.NewGuid().ToString();

        private XmlDocument s_doc = new XmlDocument();

        /// <summary>
        /// One-entry opcode list. It is filled in the constructor and used for both subscribing and
        /// unsubscribing, so both calls name the same messages.
        /// </summary>
        private OpCode[] m_subscribedOpcodes = new OpCode[1];

        /// <summary>
        /// Each instance owns its XmlDocument, so the scratch fragment is not shared with other
        /// profiles.
        /// </summary>
        public VcaProfile()
        {
            string pattern = "/data/Metadata/Profile/\\d+/";
            m_regex = new Regex(pattern);
            m_xmlFragment = s_doc.CreateDocumentFragment();
            m_subscribedOpcodes[0] = ViprocAlarmStateOp;
        }

        /// <summary>
        /// Controls without an ID are ignored. A Master control is stored under its IdIndex,
        /// receives this object as its "Control" value, and hooks the base control's change event.
        /// Tab attributes only hook that event. All other controls use the base class registration.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            VcaLog("RegisterControl", iDynControl.Info.ID);
            
            if( string.IsNullOrEmpty( iDynControl.Info.ID))
            {
                return;
            }

            if (string.IsNullOrEmpty(key)) key = GetKey(iDynControl);

            if (attibuteName == "VcaProfiles")
            {
                m_base = iDynControl as VcaProfiles;
                return;
            }

            if (key == "Master")
            {
                m_registeredControlsByKey[iDynControl.IndexCtrl.IdIndex.ToString()] = iDynControl;
                iDynControl.AddValue("Control", this, null);
                // Removing before adding keeps exactly one handler on the base, however often a control
                // registers.
                m_base.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
                m_base.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            }
            else if (s_tabControlAttributes.Contains(attibuteName))
            {
                m_base.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
                m_base.valueChanged += new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            }
            else
            {
                base.RegisterControl(iDynControl, attibuteName, key);
            }
        }

        /// <summary>
        /// The base class deregistration runs first, then the special cases of RegisterControl are
        /// undone. The null checks cover a base control that has already been deregistered.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);

            if (string.IsNullOrEmpty(key)) key = GetKey(iDynControl);

            if (attibuteName == "VcaProfiles" && m_base == iDynControl)
            {
                m_base = null;
                return;
            }

            if (key == "Master")
            {
                m_registeredControlsByKey.TryRemove(iDynControl.IndexCtrl.IdIndex.ToString(), out _);
                if (this.m_base != null) this.m_base.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            }
            else if (s_tabControlAttributes.Contains(attibuteName))
            {
                if (this.m_base != null) this.m_base.valueChanged -= new DynLayoutDefs.ValueChangedDelegate(OnValueChanged);
            }
        }

        /// <summary>
        /// Runs once all load replies are in. Each registered control is reset and gets its value
        /// string from GetValue, except the setReference control, which is only reset. Detectors
        /// then get the rule engine, and registered attributes are refreshed. It needs m_camera to
        /// be set.
        /// </summary>
        void SetValuesForRegistredControls()
        {
            foreach (KeyValuePair<string, IDynControl> entry in m_registeredControlsByKey)
            {
                IDynControl dynControl = entry.Value;
                dynControl.Reset();
                string key = GetKey( dynControl);
                if( key != s_setReference) {
                    dynControl.ValueString = GetValue( key);
                }
            }
            foreach (var c in m_detector.Values) {
                c.AddValue( c.Info.ID, m_camera.RuleEngine, null);
            }
            SetRegistredAttributes();
        }

        /// <summary>
        /// Pushes the current value of each registered key into every attribute bound to it.
        /// Entries whose target control is gone are skipped.
        /// </summary>
        protected void SetRegistredAttributes()
        {
            foreach (KeyValuePair<string, List<AttributeInfo>> entry in m_registredAttibutesByKey)
            {
                foreach (AttributeInfo attibuteInfo in entry.Value)
                {
                    IDynControl attTarget = attibuteInfo.TargetIDynControl;
                    if(attTarget != null)
                    {
                         attTarget.SetAttribute(attibuteInfo.AttributeName, GetValue(entry.Key).ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The base class stores the value first. m_attribute is only updated for keys already
        /// loaded, and such values must be strings because of the cast.
        /// </summary>
        public override void Set(string key, Object val)
        {
            base.Set(key, val);

            VcaLog("SetValue", key);
            if ( m_attribute.ContainsKey( key)) {
                m_attribute[key]= (string)val;
            }  
        }
    
        /// <summary>
        /// Returns the string form of a key. Keys starting with "enable" read their mask bit and
        /// give "True" or "False" from bool.ToString. They give "" when the mask is not loaded or
        /// the key is not in maskMap. "Tasks" and "Master" give "". "index" gives the camera's
        /// profile count, and "profile" gives m_profile. Any other key is read from m_attribute,
        /// with "false" when absent.
        /// </summary>
        public string GetValue(string key)
        {
            VcaLog("GetValue", key);
            string value = "";


            if (key.StartsWith( "enable"))
            {
                try
                {
                    value = ((m_alarmMask[0] & maskMap[key]) != 0).ToString();
                }
                catch (Exception)
                {

                }
            }
            else
            {
                switch (key)
                {
                    case "Tasks":
                        break;
                    case "Master":
                        break;
                    case "index":
                        value = m_camera.NumberOfVcaProfiles.ToString();
                        break;
                    case s_profile:
                        value = m_profile.ToString();
                        break;
                    default:
                        if (m_attribute.ContainsKey(key))
                        {
                            value = m_attribute[key];
                        }
                        else
                        {
                            value = "false";
                        }
                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Reads the opcode parsed from id on every target device with number 0, using the extended
        /// timeout for analog types. An id that does not parse is ignored. These reads do not raise
        /// m_valuesToReceive.
        /// </summary>
        public void LoadDeviceValue(string id, int voTag = 0)
        {
            VcaLog("LoadDeviceValue", id);

            uint opcode = 0;
            ushort dest = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref dest)) return;

            foreach( var device in m_devices) {

                var valueOptions = GetValueOptions(OnValueResponse, voTag);
                switch ( device.Type) {                    
                    case DeviceType.Analog_AUTODOME:
                    case DeviceType.Analog_Dome:
                    case DeviceType.Analog_IPDome:
                    case DeviceType.Analog_IPStat:
                    case DeviceType.Analog_MiniDome: 
                        valueOptions.ReadTimeout = extendedTimeout;
                        break;
                    default:
                        break;
                }
                device.ReadDeviceValue((OpCode)opcode, 0, valueOptions);
            }
        }

        /// <summary>
        /// Without a camera nothing is read and the expected count stays at zero, which LoadValues
        /// reports at once.
        /// </summary>
        public void LoadProfile( uint p){

            VcaLog("LoadProfile", p.ToString());

            if( m_camera != null) {
            var valueOptions = GetValueOptions(OnValueResponse, 0);
            switch ( m_camera.Device.Type) {                    
                    case DeviceType.Analog_AUTODOME:
                    case DeviceType.Analog_Dome:
                    case DeviceType.Analog_IPDome:
                    case DeviceType.Analog_IPStat:
                    case DeviceType.Analog_MiniDome: 
                        valueOptions.ReadTimeout = extendedTimeout;
                        break;
                    default:
                        break;
                }

                // The first tagged read asks for the custom parameters, the name and the alarm
                // mask of profile p, each with a 4-byte placeholder. A second read asks for the
                // operator parameters alone. The counter is raised before each read, and each read
                // gets its own copy of the options.
                var c = new ViprocTaggedConfig(p);
                c.AddItem( 2050, new byte[4]); // CONF_VIPROC_CUSTOM_PARAMETERS
                c.AddItem( 2624, new byte[4]);    // CONF_VIPROC_CONFIG_NAME  
                c.AddItem(2595, new byte[4]);    // CONF_VIPROC_ALARM_MASK
                m_valuesToReceive++;
                m_camera.Device.ReadDeviceValue(ViprocTaggedConfigReadOp, (ushort)m_camera.ID, c.GetByteArray(), RcpPlusValue.GetRcppDataType(ViprocTaggedConfigReadOp), new ValueOptions(valueOptions));

                var c2 = new ViprocTaggedConfig(p);
                c2.AddItem(2587, new byte[4]); // CONF_VCD_OPERATOR_PARAMS

                m_valuesToReceive++;
                m_camera.Device.ReadDeviceValue(ViprocTaggedConfigReadOp, (ushort)m_camera.ID, c2.GetByteArray(), RcpPlusValue.GetRcppDataType(ViprocTaggedConfigReadOp), new ValueOptions(valueOptions));
            }
        }

        public override void FinishControlCreation()
        {
            // Takes the first camera of the parent's targets. Enumerable.First throws when there
            // are none, so this control needs a target with at least one camera.
            m_camera = this.Info.IDynParentControl.IResourceView.Targets.Cameras.First() as Camera;
        }

        public override void SetAttribute(string key, string val)
        {
            if (key == s_profile)
            {
                // A value that does not parse leaves m_profile at 0, because TryParse writes zero
                // on failure.
                UInt32.TryParse(val, out m_profile);
            }

            base.SetAttribute(key, val);
        }

        /// <summary>
        /// A frozen control loads nothing. Otherwise counters and cache are cleared, every target
        /// device is subscribed to alarm state messages, and the profile is read. Without a camera,
        /// or when no read was issued, ValueReceived is raised at once so callers are not left
        /// waiting.
        /// </summary>
        public override void LoadValues()
        {

            if(this.State == ControlState.Freeze) return;

            Reset();

            VcaLog("LoadValues() ", this.Info.ID);

            m_devices.Clear();
            m_valuesToReceive = 0;
            m_receivedCount = 0;
            m_attribute.Clear();

            m_devices.AddRange(this.Info.IDynParentControl.IResourceView.Targets.Devices);
            foreach (IDevice device in m_devices)
            {
                device.SubscribeMessage(this, m_subscribedOpcodes, this.Info.IDynParentControl.Sync);
            }
            if (this.Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 0)
            {
                Trace.WriteLine("VcaProfiles: Device has no camera!");
                SendEventValueReceived();
                return;
            }
            
            LoadProfile( m_profile);
                   
            if (m_valuesToReceive == 0) {
                SendEventValueReceived();
            }
        }

        /// <summary>
        /// Freezing unsubscribes from alarm state messages. Unfreezing does not subscribe again
        /// here; the next LoadValues does.
        /// </summary>
        public override void Freeze(bool on)
        {
            if( on) {
                foreach (IDevice device in m_devices)
                {
                    device.UnSubscribeMessage(this, m_subscribedOpcodes);
                }
            }

            base.Freeze(on);
        }

        /// <summary>
        /// Only the mode write with m_profile is sent here, with the expected count set to one.
        /// Every other write is sent by ValueWritten when this one is acknowledged, so a save
        /// always starts with this call.
        /// </summary>
        public override void SaveValues()
        {

            ValueOptions valueOptions = GetValueOptions(OnValueResponse);
            valueOptions.WriteTimeout = 10000;

            m_valuesToSave = 0;

            SavedCount = 0;
           
            m_valuesToSave++;

            VcaLog("Start Locking","" );
            this.m_camera.Device.WriteDeviceValue(ViprocModeWriteOp, (ushort)this.m_camera.ID, this.m_profile, valueOptions );

        }

        /// <summary>
        /// Device callbacks are marshalled onto the control's Sync context before any state is
        /// touched. Errors go to RWError and are not counted, read replies go to AddValue, and
        /// write acknowledgements go to ValueWritten.
        /// </summary>
        void OnValueResponse(string id, object val, ValueOptions vo)
        {
            this.Info.Sync.BeginInvoke((Action)(() =>
                {
                    if (vo.Error)
                    {
                        RWError(id, vo);
                        return;
                    }

                    var isRead = vo.IsReadOperation;

                    if (isRead) {                        
                        AddValue(id, val, vo);
                    } else {
                        ValueWritten(id, vo);
                    }
                }), null);
        }

        public void RuleEngineChanged(object sender)
        {
        }

        /// <summary>
        /// Counts each acknowledged write. Only the mode write's acknowledgement starts the
        /// follow-up writes, and each of those raises m_valuesToSave before it is sent. After the
        /// mode ack, saved is 1 and the expected count grows by the writes issued, so ValueSaved
        /// waits for all of them.
        /// </summary>
        public override void ValueWritten(string id, ValueOptions vo)
        {
            uint opcode = 0;
            ushort dest = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref dest)) return;

            m_savedCount++;
            bool needLock = false;

            VcaLog("ValuesWritten: ", id + ": " + m_savedCount.ToString() + " of " + m_valuesToSave.ToString());

            switch ((OpCode)opcode)
            {
                case ViprocModeWriteOp:
                {
                    foreach (KeyValuePair<string, IDynControl> entry in m_registeredControlsByKey)
                    {
                        string key = entry.Key;
                        if (string.IsNullOrEmpty(key)) continue;
                        IDynControl dynControl = entry.Value;
                        if( dynControl == null || dynControl.AlwaysDisabled || !dynControl.IsValueChanged) continue;

                        if ( key.StartsWith("is")){ 
                             ValueOptions valueOptions = GetValueOptions(OnValueResponse);
                            // A DLL name is written only when the control is checked and the
                            // loaded value was "false". Unchecking an algorithm sends nothing
                            // here.
                            if ( bool.Parse(entry.Value.ValueString) && m_attribute[key] == "false" ) {
                                m_valuesToSave++;
                                m_camera.Device.WriteDeviceValue( ViprocDllNameWriteOp, (ushort)m_camera.ID, m_base.getDllName( key), valueOptions);
                            }
                        }
                        else if (key.StartsWith( "enabled")){
                            var newValue = bool.Parse(entry.Value.ValueString);
                            try
                            {
                                // An unknown key or a mask that was never loaded throws. The
                                // exception is caught and that control is skipped.
                                var checkAlarmMask = maskMap[key];
                                var oldValue = (m_alarmMask[0] & checkAlarmMask) != 0;

                                if (oldValue != newValue)
                                {
                                    // For example, mask 0x24 with enabledTooDark set gives 0x24 |
                                    // 0x10 = 0x34. Clearing enabledTooBright then gives 0x34 &
                                    // ~0x20 = 0x14.
                                    needLock = true;
                                    // Set or Clear bit
                                    if (newValue)
                                        m_alarmMask[0] = (byte)(m_alarmMask[0] | checkAlarmMask);
                                    else
                                        m_alarmMask[0] = (byte)(m_alarmMask[0] & (byte)~checkAlarmMask);

                                }
                            }
                            catch (Exception)
                            {

                            }

                        }
                        else if (key == s_setReference){
                            ValueOptions valueOptions = GetValueOptions(OnValueResponse);
                            m_valuesToSave++;
                            m_camera.Device.WriteDeviceValue(EnableVcaWriteOp, (ushort)m_camera.ID, true, valueOptions);
                               
                        }
                        else if (key == s_ProfileName) {
                            ValueOptions valueOptions = GetValueOptions(OnValueResponse);
                            m_valuesToSave++;
                            // The name is taken from m_attribute, not from the control, so the new
                            // name has to have reached Set before the save.
                            m_camera.Device.WriteDeviceValue(ProfileNameWriteOp, (ushort)m_camera.ID,  m_attribute[s_ProfileName],valueOptions);
                        }
                        else if ( key == s_AggregationTime) {
                            ValueOptions valueOptions = GetValueOptions(OnValueResponse);
                            m_valuesToSave++;
                            // The default of 10 holds only when the key is missing; text that does
                            // not parse leaves 0. The value is sent big-endian: 300 becomes {0x01,
                            // 0x2C}.
                            UInt16 tm = 10;
                            string tmText;
                            if (m_attribute.TryGetValue(s_AggregationTime, out tmText)) UInt16.TryParse( tmText, out tm);
                            byte[] bytes = new byte[2];
                            bytes[0] = (byte) (tm >> 8);
                            bytes[1]  = (byte) (tm & 0xff);
                            m_camera.Device.WriteDeviceValue(ViprocAggregationTimeWriteOp, (ushort)m_camera.ID,  bytes, valueOptions);
                        }
                        var v = entry.Value.ValueString;
                        // Clearing the flag keeps the next save from sending this control's write
                        // again.
                        entry.Value.IsValueChanged= false;
                    }
                }

                // The alarm mask is written once, after all flag bits have been changed, and only
                // if at least one of them changed.
                if ( needLock) {
                    ValueOptions valueOptions = GetValueOptions(OnValueResponse);
                    m_valuesToSave++;
                    m_camera.Device.WriteDeviceValue(ViprocAlarmMaskWriteOp, (ushort)m_camera.ID, m_alarmMask, valueOptions);
                }

                if (m_ruleChanged == true)
                {          
                    // Rule data can only come from the rule engine created during load; without it
                    // the save stops with an internal server error.
                    if (this.m_camera.RuleEngine == null)
                    {
                        VcaLog("Error: ", "RuleEngine == null");
                        throw new ConfigServiceException(ConfigServiceException.ExceptionType.InternalServerError);
                    }

                    var config = this.m_camera.RuleEngine.GetConfiguration( Ixdalin.VCAConfiguration.VcaConfigType.VcaConfigTypeViscaData, (int)this.m_profile);
                    
                    ValueOptions valueOptions = GetValueOptions(OnValueResponse);
                    var dessType = m_camera.Device.Type;
                    switch ( dessType) {
                        case DeviceType.Analog_AUTODOME:
                        case DeviceType.Analog_Dome:
                            valueOptions.WriteTimeout = extendedTimeout;
                            break;
                        default:
                            break;
                    }
                    m_valuesToSave++;
                    m_camera.Device.WriteDeviceValue(VcdOperatorParamsWriteOp, (ushort)m_camera.ID, config, valueOptions);                
                }

                // The loaded-config write with the profile number is sent on every save, after the
                // other writes of the chain.
                var valueOptions3 = GetValueOptions(OnValueResponse);
                m_valuesToSave++;
                m_camera.Device.WriteDeviceValue( LoadedViprocConfigWriteOp, (ushort)m_camera.ID, (int)m_profile, valueOptions3);

                
                break;

                // The loaded-config acknowledgement is only counted.
                case LoadedViprocConfigWriteOp:     
                break;
            }

            // ValueSaved is raised only when every expected acknowledgement has arrived. Failed
            // writes go to RWError and never reach this count.
            if (m_savedCount == m_valuesToSave)
            {
                SendEventValueSaved();
            }
        }

        /// <summary>
        /// Handles alarm state messages for the camera numbered num. At least five bytes are
        /// required, because FillAlarm and FillAlarmMode read bytes 0–3 as state bits and byte 4 as
        /// the profile number. A change event is raised only when the bytes differ from the stored
        /// state.
        /// </summary>
        public void MessageReceived(IDevice device, OpCode opcode, ushort num, object val)
        {
            if( opcode == ViprocAlarmStateOp)
            {
                Camera tg; 
                if (!device.TryGetCamera(num, out tg)) return;
                byte[] vcaAlarmState = (byte[])val;

                if( tg == null || vcaAlarmState == null || vcaAlarmState.Length < 5)
                {
                    return;
                }

                if( tg.VcaAlarmState == null || !tg.VcaAlarmState.SequenceEqual(vcaAlarmState)) {
                    tg.VcaAlarmState = vcaAlarmState;
                    SendEventValueChanged();
                }
            }
        }

        public override void AddValue(string id, Object val, ValueOptions vo)
        {
            if(vo == null) return;

            uint opcode = 0;
            ushort dest = 0;
            if (!RcpPlusValue.ParseControlId(id, ref opcode, ref dest)) return;

            // Destination 0 is treated as camera 1.
            if (dest == 0) dest = 1;
            var evk = new DeviceValueKey(vo.Device, dest);
            Camera tg; 
            if (!vo.Device.TryGetCamera(dest, out tg)) return;

            ViprocTaggedConfig viprocTaggedConfig;
            
            // The reply id is normalised before matching, so replies match the ViprocTaggedConfig
            // and LoadedViprocConfig ids whatever the destination.
            switch (RcppUtil.ConvertValueIDTo0(id))
            {
                case ViprocTaggedConfig:
                    viprocTaggedConfig = new ViprocTaggedConfig( (byte[])val);
                    if( viprocTaggedConfig ==null) break;
                    
                    var item2587 = viprocTaggedConfig.GetItem(2587);
                    VcaLog("SetValue",  id);

                    // Operator parameters go into the camera's rule engine, which is created from
                    // the plugin directory on first use. A configuration ID of zero or less stores
                    // nothing.
                    if (item2587 != null)
                    {
                        VcaLog("SetValue","CONF_VCD_OPERATOR_PARAMS");

                        if (tg.RuleEngine == null)
                        {
                            tg.RuleEngine = Ixdalin.VCAConfiguration.CreateVcaConfiguration(Config.GetBinDirectory() + "\\Ixdalin.VideoSDK5.Core\\vca_plugins");
                        }
                        if ( (int)viprocTaggedConfig.ConfigID > 0) {
                            tg.RuleEngine.SetConfiguration(item2587.Payload, Ixdalin.VCAConfiguration.VcaConfigType.VcaConfigTypeViscaData, (int)viprocTaggedConfig.ConfigID);
                        }
                        var item2983 = viprocTaggedConfig.GetItem(2983); // CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME
                        if (item2983 != null)
                        {
                            VcaLog("SetValue","CONF_VIPROC_ALARM_EXT_AGGREGATION_TIME");                            
                            // The aggregation time is big-endian: a payload of {0x01, 0x2C} is
                            // stored as "300".
                            m_attribute[s_AggregationTime] = (((UInt16)item2983.Payload[0] << 8) | item2983.Payload[1]).ToString();
                        }
                    }

                    var item2050 = viprocTaggedConfig.GetItem(2050);  // CONF_VIPROC_CUSTOM_PARAMETERS

                    if (item2050 != null)
                    {
                        VcaLog("SetValue","CONF_VIPROC_CUSTOM_PARAMETERS");

                        if (tg.RuleEngine == null)
                        {
                            tg.RuleEngine = Ixdalin.VCAConfiguration.CreateVcaConfiguration(Config.GetBinDirectory() + "\\Ixdalin.VideoSDK5.Core\\vca_plugins");
                        }
                        if((int)viprocTaggedConfig.ConfigID > 0){ 
                            tg.RuleEngine.SetConfiguration(item2050.Payload, Ixdalin.VCAConfiguration.VcaConfigType.VcaConfigTypeCustomParameter, (int)viprocTaggedConfig.ConfigID);
                            
                            // The custom parameters decide the four algorithm flags, stored as
                            // "true" or "false" strings that ValueWritten compares against.
                            VcaConfiguration confObject = new VcaConfiguration( item2050.Payload);
                            m_attribute[s_isMotion] = confObject.IsMotion() ? "true" : "false";
                            m_attribute[s_isFlow] = confObject.IsFlow() ? "true" : "false";
                            m_attribute[s_isFire] = confObject.IsFire() ? "true" : "false";
                            m_attribute[s_isIVA] = confObject.IsIVA() ? "true" : "false";
                        } 
                    }

                    var item2624 = viprocTaggedConfig.GetItem(2624);  // CONF_VIPROC_CONFIG_NAME

                    if (item2624 != null)
                    {                        
                        VcaLog("SetValue","CONF_VIPROC_CONFIG_NAME");
                        
                        // The name is UTF-16 big-endian with trailing NULs removed. An empty name
                        // becomes the translated "Profile" plus " #" and m_profile, for example
                        // "Profile #3".
                        m_attribute[s_ProfileName] = Encoding.BigEndianUnicode.GetString(item2624.Payload).TrimEnd('\0');
                        if (m_attribute[s_ProfileName] == "")
                        {
                            m_attribute[s_ProfileName] = tr("Profile") + " #" + m_profile;
                        }
                    }

                    var item2595 = viprocTaggedConfig.GetItem(2595);  // Get Alarm Setting

                    if (item2595 != null)
                    {
                       VcaLog("SetValue","CONF_VIPROC_ALARM_MASK");
                       m_alarmMask = item2595.Payload;
                    }
                    break;

                case LoadedViprocConfig:
                    m_loadedProfileNr = Convert.ToInt32(val);


                    break;
            }
                               
            // Every reply that passes parsing and the camera lookup is counted. When a load's two
            // tagged replies are in, the controls are filled and ValueReceived is raised.
            m_receivedCount++;
            if (m_receivedCount == m_valuesToReceive)
            {
                SetValuesForRegistredControls();
                SendEventValueReceived();
            }
        }

        /// <summary>
        /// Posts the node's XML to the rule engine under collectionXPath plus xPath. If xPath does
        /// not end in digits, the "id" attribute of the first returned node is appended to the path
        /// and returned. For example, posting "Task" under ".../Profile/1" that returns id 4 gives
        /// ".../Profile/1/Task/4" and "4". A non-empty reply also sets m_ruleChanged.
        /// </summary>
        public string Add(string xPath, string collectionXPath, ref XmlElement xmlNode)
        {
            var p = collectionXPath;
            if( xPath != "")  p = collectionXPath + "/" + xPath;
            VcaLog("Add", p);
            string result = QueryXml("POST", p, xmlNode.OuterXml);
            var s = "";
            if (result != "")
            {
                m_xmlFragment.InnerXml = result;
                if (! Regex.Match( xPath , @"\d+$").Success) {
                    var xmlNode2 = m_xmlFragment.FirstChild;
                    foreach (XmlAttribute item in xmlNode2.Attributes)
                    {
                        if (item.Name == "id")
                        {
                            s = item.Value;
                            p = p + "/" + s;
                            break;
                        }
                    }
                }
                m_ruleChanged = true;
                SendValuesChanged();
            }
            // The response is cached under its path so that GetXML serves it without a query.
            // Adding the same path again replaces the cached response.
            m_attribute[p] = result;
            ignoreSetpath = p;
            return s;
        }

        private void SendValuesChanged()
        {
             OnValueChanged();
        }

        /// <summary>
        /// Applies only when the alarm state belongs to this profile. The comma list in "range"
        /// holds 1-based ids, turned into mask bits. For example, "1,3" gives 0b101, and state
        /// bytes 00 00 00 04 give 4, so 4 &amp; 5 ≠ 0 and the class becomes "alarmed". The range
        /// attribute is removed either way.
        /// </summary>
        private void FillAlarmMode( byte profile, XmlNode alarmnode)
        {        
            if( m_camera.VcaAlarmState[4] == profile) {
                var p = alarmnode.Attributes["range"];
                if (p!= null) {
                    var ids= p.Value.Split(',');
                    uint mask = 0;
                    foreach (var item in ids)
                    {
                        byte id;
                        if (byte.TryParse(item, out id))
                        {
                            mask |= (1u << (id - 1));
                        }
                    }                    
                    uint statemask = (((uint)m_camera.VcaAlarmState[0]) << 24) | (((uint)m_camera.VcaAlarmState[1]) << 16) | ((uint)m_camera.VcaAlarmState[2]) << 8 | m_camera.VcaAlarmState[3];
                    alarmnode.Attributes.Remove(p);
                    if ( ( statemask & mask) != 0) {
                        alarmnode.Attributes["class"].Value = "alarmed";
                    }
                    else {
                        alarmnode.Attributes["class"].Value = "active";
                    }
                }
            }
        }

        /// <summary>
        /// Ids 1–8 are read from state byte 3 and ids 9–16 from byte 2. For example, id 10 uses
        /// byte 2 with mask 0x02. The node text becomes "true" or "false" when the state belongs to
        /// this profile.
        /// </summary>
        private void FillAlarm( byte profile, byte id, XmlNode alarmnode)
        {
            if( m_camera.VcaAlarmState[4] == profile) {
                int stateindex = 3;
                if (id > 8)
                {
                    stateindex--;
                    id = (byte)(id - 8);
                }

                byte mask = (byte)(1 << (id-1));
                
                string v = ((m_camera.VcaAlarmState[stateindex] & mask) != 0) ? "true" : "false";
                alarmnode.InnerText = v;
            }

        }

        /// <summary>
        /// Serves a path from the Add cache or by a GET to the rule engine, then adds alarm state.
        /// Splitting "/data/Metadata/Profile/2/Task/3" on '/' gives an empty first segment, so
        /// segment 4 is "2", 5 is "Task" and 6 is "3". Once alarm state has arrived, a profile
        /// below 1 or a task id outside 1–16 is rejected as a bad request.
        /// </summary>
        public void GetXML(string xPath, XmlWriter xmlWriter, string nodeXPath)
        {
            VcaLog("GetXML", nodeXPath);
            
            string result = "";

            if (xPath != "")
                nodeXPath = nodeXPath + "/" + xPath;

           
            if ( m_attribute.ContainsKey( nodeXPath)){
                result = m_attribute[nodeXPath];
            }
            else {
                result = QueryXml("GET", nodeXPath, "");
            }
            m_xmlFragment.InnerXml = result;
            var sseg = nodeXPath.Split('/');

            if( m_camera.VcaAlarmState != null && sseg.Length > 5 && sseg[5] == "Task")
            {
                byte profile = 0;
                if (!byte.TryParse(sseg[4], out profile) || profile < 1) {
                    throw new ConfigServiceException(ConfigServiceException.ExceptionType.BadRequestParameters);
                }

                byte id = 0;
                if (sseg.Length > 6)
                {
                    if (!byte.TryParse(sseg[6], out id) || id < 1 || id > 16)
                    {
                            throw new ConfigServiceException(ConfigServiceException.ExceptionType.BadRequestParameters);
                    }
                }

                if (id != 0)
                {
                    // With a task id, the first Alarm node in the reply is filled.
                    var exact = m_xmlFragment.SelectSingleNode("//Alarm");
                    if (exact != null)
                    {
                        FillAlarm( profile, id, exact);
                    }
                }
                // concrete
                else
                {
                    foreach (XmlNode n in m_xmlFragment.ChildNodes)
                    {
                        var idstr = n.Attributes["id"];
                        if (idstr != null)
                        {
                            if (byte.TryParse(idstr.Value, out id))
                            {
                                var exact = n.SelectSingleNode("./Alarm");
                                if (exact != null)
                                {
                                    FillAlarm( profile, id, exact);
                                }
                            }
                        }
                    }
                }
            }

            // Detector replies get their alarm class set. With more than seven segments only the
            // first child of Detector is handled. With exactly seven, the children named by
            // segment 6 are handled. Otherwise every child of Detector is handled.
            if( m_camera.VcaAlarmState != null && sseg.Length > 5 && sseg[5] == "Detector")
            {
                byte profile = 0;
                if (!byte.TryParse(sseg[4], out profile) || profile < 1) {
                    throw new ConfigServiceException(ConfigServiceException.ExceptionType.BadRequestParameters);
                }

                XmlNodeList nl = null;
                if (sseg.Length > 6)
                {
                    if (sseg.Length > 7)
                    {
                        var exact = m_xmlFragment.SelectSingleNode("//Detector/*" );
                        if (exact != null)
                        {
                            FillAlarmMode(profile, exact);
                        }
                    }
                    else
                    {

                        nl = m_xmlFragment.SelectNodes("//Detector/" + sseg[6]);
                    }
                }
                else
                {
                    nl = m_xmlFragment.SelectNodes( "//Detector/*");
                }

                if( nl != null) {
                    foreach (XmlNode n in nl)
                    {
                        FillAlarmMode(profile, n);                        
                    }
                }
            }

            // The fragment written out is the one parsed above and possibly annotated, not the raw
            // reply.
            m_xmlFragment.WriteTo(xmlWriter);
            VcaLog("GetXML End", nodeXPath);
        }

        public string NodeName()
        {
            VcaLog("NodeName", this.Info.ControlID);

            return this.Info.ControlID;
        }

        /// <summary>
        /// Without a camera or rule engine, an empty string is returned. Any exception from the
        /// engine becomes an internal server error. A reply whose single root is "data" with a
        /// numeric "error" attribute is turned into an exception of that type. The reply is also
        /// parsed into the shared fragment.
        /// </summary>
        public string QueryXml(string type, string path, string xml)
        {
            string str = "";

            if (this.m_camera != null && m_camera.RuleEngine != null)
            {
                try
                {
                    str = this.m_camera.RuleEngine.QueryXML(type, path, xml);
                }
                catch (Exception)
                {
                    throw new ConfigServiceException(ConfigServiceException.ExceptionType.InternalServerError);
                }


                if (str != "")
                {
                    m_xmlFragment.InnerXml = str;

                    XmlNodeList xml2 = m_xmlFragment.ChildNodes;
                    if (xml2.Count == 1 && xml2[0].Name == "data")
                    {
                        int err = 0;
                        if( Int32.TryParse( xml2.Item(0).Attributes["error"].Value, out err)) {
                            VcaLog("Error Query: ", type + " " + path + " " + xml + " reason: " + str);
                            throw new ConfigServiceException( (ConfigServiceException.ExceptionType)err);
                        }
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Maps a control id to its ControlID through m_controlIDByName, giving Unknown when the
        /// name part is not found.
        /// </summary>
        ControlID GetControlID(string id)
        {
            ControlID controlID = ControlID.Unknown;
            if (!m_controlIDByName.TryGetValue(GetControlIDString(id), out controlID))
            {
                return ControlID.Unknown;
            }

            return controlID;
        }

        /// <summary>
        /// Controls IDs look like this:
        /// iq_cfg.control_name
        /// So simply return the 'control_name' part here.
        /// </summary>
        /// <param name="id"></param>
        string GetControlIDString(string id)
        {
            // An id with more than one dot gives an empty string, which GetControlID then maps to
            // Unknown.
            string[] controlIDSplitted = id.Split('.');
            if (controlIDSplitted == null) return "";

            switch (controlIDSplitted.Length)
            {
                case 1:
                    return controlIDSplitted[0];
                case 2:
                    return controlIDSplitted[1];
                default:
                    return "";
            }
        }
    }
}
