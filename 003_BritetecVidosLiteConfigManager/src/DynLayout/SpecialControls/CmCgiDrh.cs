/*
 * Reads and writes CGI parameter values on target devices of the exact type DivarAN3k5kDevice,
 * using URLs built from the control's XML attributes. LoadValues parses cgiFile, action and query
 * from the config node into CGIParams and sends one read per target device. When loading finishes,
 * InitGUI copies each device's cached values for the action into the registered controls. Edits
 * from OnValueChanged or Set are kept only for names the first device knows for the action.
 * SaveValues turns those edits into one set-command URL and writes it to each matching device, and
 * Get also answers a fixed time-zone list.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.RcpPlus;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmCgiDrh : DynControlManager<Object>
    {
        #region Variables

        /// <summary>
        /// Shared by all instances and built once, on the first GetClassInfo call.
        /// </summary>
        static ClassInfo m_classInfo;
        /// <summary>
        /// Reads per target counted by BeginLoad: none, as LoadValues counts one request per
        /// device itself.
        /// </summary>
        const int ReadRCPValueAllOf = 0;
        protected List<IDevice> m_devices = new List<IDevice>();
        /// <summary>
        /// Holds the parsed cgiFile, action and query attributes; Reset clears it and LoadValues
        /// refills it, so Get, Set, InitGUI and SaveValues all use the action of the last load.
        /// </summary>
        protected CGIParams m_cgiParams = new CGIParams();
        /// <summary>
        /// Collects edited values keyed by name; SaveValues reads them to build the set command.
        /// </summary>
        DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();

        #endregion

        #region constructor
        public CmCgiDrh()
        {
            m_control = new object();
        }

        #endregion

        #region IDynControl Members

        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            // The flag is cleared at once and the edit is kept only in m_deviceValueCollection; a
            // name the first device doesn't know for the current action is dropped.
            iDynControl.IsValueChanged = false;
            String name = ControlManagerTools.GetTarget(iDynControl.Info.ID);
            
            if (DeviceContainsValue(name))
            {
                // Every entry uses index 0, so the name alone identifies the parameter when
                // CreateCgiCommand builds the URL.
                m_deviceValueCollection.ChangedControls.Add(0, name, iDynControl.ValueString);
                SetValueChanged();
            }
        }

        public override ClassInfo ClassInfo
        {
            get { return CmCgiDrh.GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmCgiDrh();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmCgiDrh();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmCgiDrh");
                // Both factories ignore the attributes and return a fresh instance.
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo;
        }

        public override object Get(string key)
        {
            // Checked before the device lookup, so this key returns the time-zone list even if a
            // device reports a value of that name.
            if (key == "VMTimeZones")
                return TimeZones;

            if (DeviceContainsValue(key))
                return GetValue(key);

            return base.Get(key);
        }

        /// <summary>
        /// Feeds the value of key from every DivarAN3k5kDevice that has cached values for the
        /// current action into one container, skipping devices with none; if the container flags
        /// MultipleValue, the marker "__MULTIPLE__" is returned instead of a single value.
        /// </summary>
        String GetValue(String key)
        {
            StringValueContainer valueContainer = new StringValueContainer();
            foreach (IDevice device in m_devices)
            {
                // GetType() equality matches the exact type only, so subclasses are skipped.
                if (device.GetType() == typeof(DivarAN3k5kDevice))
                {
                    DivarAN3k5kDevice.CgiValues values = ((DivarAN3k5kDevice)device).GetValues(m_cgiParams.Action);
                    if (values != null && values.Values.Count > 0)
                        valueContainer.Value = values.GetValue(key);
                }
            }
            if (valueContainer.MultipleValue)
                return "__MULTIPLE__";
            return valueContainer.Value;
        }

        public override void Set(string key, object val)
        {
            // Unknown keys, and every key while no device is loaded, go to the base class instead.
            if (DeviceContainsValue(key))
            {
                m_deviceValueCollection.ChangedControls.Add(0, key, val.ToString());
                SetValueChanged();
            }
            else
                base.Set(key, val);
        }

        public override void LoadValues()
        {
            // Without a device list nothing is reset, so values and parameters of an earlier load
            // stay in place.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null) { return; }

            Reset();

            // ToList makes a new list, so this load and the following save work on the targets
            // present now.
            m_devices = System.Linq.Enumerable.ToList(Info.IDynParentControl.IResourceView.Targets.Devices);

            BeginLoad(ReadRCPValueAllOf);
            // Parsed after Reset cleared the parameters; e.g. cgiFile "x.cgi", action "getA" and
            // query "a|b" give the URL "x.cgi?action=getA&name=a&name=b".
            m_cgiParams.ParseAttributes(Info.ConfigXmlNode.Attributes);
            String url = m_cgiParams.AssemblyGetURL();
            foreach (IDevice device in m_devices)
            {
                // Counted here, one request per device of any type, because BeginLoad was told to
                // count none.
                this.m_requestCount++;
                device.ReadDeviceValue(url, new ValueOptions(this, url));
            }
            EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();
            // String.Replace changes every occurrence of "get", case-sensitively, so "getA"
            // becomes "setA". The same command goes to each device; with no edits it carries only
            // the action.
            String url = CreateCgiCommand(m_cgiParams.Action.Replace("get", "set"), m_deviceValueCollection.ChangedControls);
            foreach (IDevice device in m_devices)
                if (device.GetType() == typeof(DivarAN3k5kDevice))
                {
                    // Only exact DivarAN3k5kDevice targets are written and counted; other devices
                    // get no request.
                    m_requestCount++;
                    ((DivarAN3k5kDevice)device).WriteDeviceValue(url, GetValueOptions(url));
                }
            EndSave();
        }

        /// <summary>
        /// Builds "&lt;cgiFile&gt;?action=&lt;action&gt;&amp;name=value..." from the changed
        /// controls. Names are appended unescaped; values are URL-escaped.
        /// </summary>
        protected String CreateCgiCommand(String action, ChangedControlsCollection changedControls)
        {
            StringBuilder command = new StringBuilder();
            command.Append(string.Format("{0}?action={1}", m_cgiParams.CgiFile, action));
            foreach (KeyValuePair<String, ChangedControl> cc in changedControls)
            {
                String name;
                // A key such as "abc+++2" is sent as "abc"; a key without "+++" is used whole.
                Int32 index = cc.Key.IndexOf("+++");
                if (index >= 0)
                    name = cc.Key.Substring(0, index);
                else
                    name = cc.Key;
                // A null value is sent as an empty string; e.g. name "abc" with value "a b"
                // appends "&abc=a%20b".
                command.Append(string.Format("&{0}={1}", name, Uri.EscapeDataString(cc.Value.Value ?? "")));
            }
            return command.ToString();
        }

        protected override void OnValuesLoaded()
        {
            // While frozen, the loaded values are not shown.
            if (State == ControlState.Freeze) return;
            InitGUI();
        }

        public override void Reset()
        {
            // Pending edits and parameters are cleared before the base reset, so a reload starts
            // with no changes queued.
            m_deviceValueCollection.Clear();
            m_cgiParams.Clear();
            base.Reset();
        }

        #endregion

        #region Worker

        private class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
        }

        private class ValueCollection : ValueCollectionBase
        {
        }

        public class CGIParams
        {
            public void Clear()
            {
                CgiFile = "";
                Action = "";
                Query.Clear();
            }

            public void ParseAttributes(IAttributesGetter attributes)
            {
                // Parsing starts from empty values, so an attribute missing from the node stays
                // empty instead of keeping an earlier value; unknown attribute names are ignored.
                Clear();

                foreach (KeyValuePair<String, String> kvp in attributes)
                    switch (kvp.Key)
                    {
                        case "cgiFile":
                            CgiFile = kvp.Value;
                            break;
                        case "action":
                            Action = kvp.Value;
                            break;
                        case "query":
                            // Entries are separated by '|'; empty ones are skipped and the set
                            // drops repeats, so "a||b|a" yields a and b.
                            String[] qs = kvp.Value.Split(new Char[] { '|' });
                            if (qs.Length > 0)
                                foreach (String s in qs)
                                    if (!string.IsNullOrEmpty(s))
                                        Query.Add(s);
                            break;
                    }
            }

            /// <summary>
            /// Initialized empty so that AssemblyGetURL works before any parse, giving "?action=".
            /// </summary>
            public String CgiFile { get; set; } = "";
            public String Action { get; set; } = "";
            public HashSet<String> Query { get; set; } = new HashSet<String>();
            /// <summary>
            /// Each query name becomes its own name parameter and is appended without escaping.
            /// </summary>
            public String AssemblyGetURL()
            {
                StringBuilder url = new StringBuilder();
                url.Append(string.Format("{0}?action={1}", CgiFile, Action));
                foreach (String q in this.Query)
                    url.Append("&name=" + q);
                return url.ToString();
            }
        }

        #endregion

        #region Cgi Parameters

        /// <summary>
        /// Looks up text in the translator under this class's name.
        /// </summary>
        static String tr(String text) { return Translator.Translate(nameof(CmCgiDrh), text); }
        /// <summary>
        /// Each exact DivarAN3k5kDevice with cached values for the action adds its value for every
        /// registered control key, so with two such devices each control receives two values.
        /// Layout is suspended around the updates.
        /// </summary>
        protected virtual void InitGUI()
        {
            this.SuspendLayout();
            foreach (IDevice device in m_devices)
                if (device.GetType() == typeof(DivarAN3k5kDevice))
                {
                    DivarAN3k5kDevice.CgiValues values = ((DivarAN3k5kDevice)device).GetValues(m_cgiParams.Action);
                    if (values != null && values.Values.Count > 0)
                        foreach (var control in m_registeredControlsByKey)
                            control.Value.AddValue("", values.GetValue(control.Key), null);
                }
            this.ResumeLayout();
        }

        private bool DeviceContainsValue(string key)
        {
            // Only the first device decides, and only if it is exactly a DivarAN3k5kDevice; an
            // empty list gives false, so before the first load Get and Set fall through to the
            // base class.
            if (m_devices.Count != 0 && m_devices[0].GetType() == typeof(DivarAN3k5kDevice))
                return ((DivarAN3k5kDevice)m_devices[0]).ExistValue(m_cgiParams.Action, key);
            return false;
        }

        /// <summary>
        /// Returned as one string by Get("VMTimeZones"); entries are separated by '|', each in the
        /// form number#KEY=label.
        /// </summary>
        String TimeZones = "31#MIDWAY_SAMOA_TEXT=-11:00 Midway, Samoa|" +
            "30#US_HAWAII_TEXT=-10:00 US/Hawaii|" +
            "29#US_ALASKA_TEXT=-09:00 US/Alaska|" +
            "28#US_CA_PACIFIC_TEXT=-08:00 US/ca pacific|" +
            "27#US_CA_MOUNTAIN_TEXT=-07:00 US/ca mount.|" +
            "26#CENTRAL_AMERICA_TEXT=-06:00 C. america|" +
            "26#US_CA_CENTRAL_TEXT=-06:00 US/ca central|" +
            "25#CENTRAL_NORTH_AMERICA_TEXT=-05:00 C. n-america|" +
            "25#CUBA_TEXT=-05:00 Cuba|" +
            "25#US_CA_EASTERN_TEXT=-05:00 Us/ca eastern|" +
            "25#WEST_SOUTH_AMERICA_TEXT=-05:00 W. s-america|" +
            "24#CA_ATLANTIC_TEXT=-04:00 Ca/atlantic|" +
            "24#CA_E_LABRADOR_TEXT=-04:00 Ca/e.labrador|" +
            "24#CENTRAL_SOUTH_AMERICA_TEXT=-04:00 C. s-america|" +
            "24#CHILE_TEXT=-04:00 Chile|" +
            "24#EAST_NORTH_AMERICA_TEXT=-04:00 E. N-America|" +
            "24#FALKLANDS_TEXT=-04:00 Falklands|" +
            "24#PARAQUAY_TEXT=-04:00 Paraguay|" +
            "23#CA_NEWFOUNDLAND_TEXT=-03:30 Ca/newfoundl.|" +
            "22#BRASILIA_TEXT=-03:00 Brasilia|" +
            "22#EAST_SOUTH_AMERICA_TEXT=-03:00 E. s-america|" +
            "22#GREENLAND_TEXT=-03:00 Greenland|" +
            "21#SOUTH_GEORGIA_TEXT=-02:00 S. georgia|" +
            "20#AZORES_TEXT=-01:00 Azores|" +
            "0#GREENWICH_TEXT=+00:00 Greenwich|" +
            "0#WEST_AFRICA_TEXT=+00:00 West africa|" +
            "1#WEST_CENTRAL_AFRICA_TEXT=+01:00 West c.africa|" +
            "1#NAMIBIA_TEXT=+01:00 Namibia|" +
            "1#WEST_EUROPE_TEXT=+01:00 West europe|" +
            "2#BELARUS_TEXT=+02:00 Belarus|" +
            "2#CYPRUS_TEXT=+02:00 Cyprus|" +
            "2#EAST_CENTRAL_AFRICA_TEXT=+02:00 East c.africa|" +
            "2#EAST_EUROPE_TEXT=+02:00 East europe|" +
            "2#EGYPT_TEXT=+02:00 Egypt|" +
            "2#ISRAEL_TEXT=+02:00 Israel|" +
            "2#JORDAN_TEXT=+02:00 Jordan|" +
            "2#LEBANON_TEXT=+02:00 Lebanon|" +
            "2#PALESTINE_TEXT=+02:00 Palestine|" +
            "2#SOUTH_AFRICA_TEXT=+02:00 South africa|" +
            "2#SYRIA_TEXT=+02:00 Syria|" +
            "3#KALININGRAD_TEXT=+03:00 Kaliningrad|" +
            "3#EAST_AFRICA_TEXT=+03:00 East africa|" +
            "3#IRAQ_TEXT=+03:00 Iraq|" +
            "3#MIDDLE_EAST_TEXT=+03:00 Middle east|" +
            "3#MOSCOW_TEXT=+03:00 Moscow|" +
            "4#IRAN_TEXT=+03:30 Iran|" +
            "5#ARMENIA_TEXT=+04:00 Armenia|" +
            "5#AZERBAIJAN_TEXT=+04:00 Azerbaijan|" +
            "5#SAMARA_TEXT=+04:00 Samara|" +
            "5#UNITED_ARAB_EMIRATES_TEXT=+04:00 U.arab emir|" +
            "7#KYRGYZSTAN_TEXT=+05:00 Kyrgyzstan|" +
            "7#PAKISTAN_TEXT=+05:00 Pakistan|" +
            "7#YEKATERINBURG_TEXT=+05:00 Yekaterinburg|" +
            "8#INDIA_TEXT=+05:30 India|" +
            "10#ALMATY_TEXT=+06:00 Almaty|" +
            "10#BANGLADESH_TEXT=+06:00 Bangladesh|" +
            "10#NOVOSIBIRSK_TEXT=+06:00 Novosibirsk|" +
            "12#ID_JAKARTA_TEXT=+07:00 Id/jakarta|" +
            "12#KRASNOYARSK_TEXT=+07:00 Krasnoyarsk|" +
            "12#THAILAND_TEXT=+07:00 Thailand|" +
            "13#AU_WEST_TEXT=+08:00 Au/west|" +
            "13#CHINA_TEXT=+08:00 China|" +
            "13#ID_MAKASSAR_TEXT=+08:00 Id/makassar|" +
            "13#IRKUTSK_TEXT=+08:00 Irkutsk|" +
            "13#MALAYSIA_TEXT=+08:00 Malaysia|" +
            "13#SINGAPORE_TEXT=+08:00 Singapore|" +
            "13#SRI_LANKA_TEXT=+08:00 Sri lanka|" +
            "13#TAIWAN_TEXT=+08:00 Taiwan|" +
            "14#ID_JAYAPURA_TEXT=+09:00 Id/jayapura|" +
            "14#JAPAN_TEXT=+09:00 Japan|" +
            "14#KOREA_TEXT=+09:00 Korea|" +
            "14#YAKUTSK_TEXT=+09:00 Yakutsk|" +
            "15#AU_NORTH_TEXT=+09:30 Au/north|" +
            "15#AU_SOUTH_TEXT=+09:30 Au/south|" +
            "16#AU_NW_S_WALES_TEXT=+10:00 Au/nw.s.wales|" +
            "16#AU_TASMANIA_TEXT=+10:00 Au/Tasmania|" +
            "16#AU_VICTORIA_TEXT=+10:00 Au/Victoria|" +
            "16#VLADIVOSTOK_TEXT=+10:00 Vladivostok|" +
            "34#AU_LORD_HOWE_TEXT=+10:30 Au/lord howe|" +
            "17#MAGADAN_TEXT=+11:00 Magadan|" +
            "17#SOLOMON_ISLAND_TEXT=+11:00 Solomon isl.|" +
            "18#KAMCHATKA_TEXT=+12:00 Kamchatka|" +
            "18#NEW_ZEALAND_TEXT=+12:00 New zealand|" +
            "18#FIJI_TEXT=+12:00 Fiji|" +
            "19#TONGA_TEXT=+13:00 Tonga";
        #endregion
    }
}
