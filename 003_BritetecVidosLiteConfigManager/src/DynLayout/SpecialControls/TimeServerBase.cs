/*
 * Manages a composite time-settings control whose children are keyed "TimeZone", "TimeSettings",
 * "IpAddress", "NtpSyncMode", "OverwriteTimesrvipByDHCP" and a "DayLightSaveTimeTable" button, and
 * reads and writes their values on the selected devices. LoadValues sorts the devices by platform
 * and firmware version, chooses which children show, then starts the reads. When daylight saving
 * status is in use, those replies arrive first in AddValue, and once all are in, LoadSettings
 * issues the remaining reads. AddValue routes each reply to the child that owns it. SaveValues
 * writes changed values back, folding a checked daylight-saving box into the zone as one extra
 * hour.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using static Britetec.VidosLite.ConfigManager.DynLayout.Attributes;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.VersionTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class TimeServerBase : DynControlManager<object>
    {
        /// <summary>
        /// Key of the cached table value on each device; reading and writing both need at least 160
        /// bytes, which is 20 rows of two 4-byte integers.
        /// </summary>
        private const ushort DAYLIGHT_SAVE_TIME_TABLE_TAG = 0x0987;

        /// <summary>
        /// Shared by all instances and built once, lazily, in GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;

        // maps key to local dynControl
        internal Dictionary<string, IDynControl> m_clientControls = new Dictionary<string, IDynControl>();

        /// <summary>
        /// Rebuilt by each LoadValues run; the table dialog and SaveValues iterate it, so each
        /// entry must be an IDevice.
        /// </summary>
        private ArrayList m_devices = new ArrayList();
        /// <summary>
        /// The effective flag for the current selection, which LoadValues may switch off;
        /// m_useSummertimeSetting keeps the attribute value so each load starts again from it.
        /// </summary>
        private bool m_useSummertime = true;
        private bool m_useSummertimeSetting = true;
        /// <summary>
        /// Set when every device falls into the VipX/NBC, Autodome or VRM proxy groups counted in
        /// LoadValues; this selects the table-based layout and the DAYLIGHT_SAVE_* reads and
        /// writes.
        /// </summary>
        private bool m_isVipXFamilyV250;
        private bool m_mixedDevices;
        /// <summary>
        /// Set once a table edit is accepted, which makes SaveValues send the cached table to each
        /// device; Reset clears it.
        /// </summary>
        private bool m_dayLightSaveTimeTableChanged;
        /// <summary>
        /// Stays null until InitGui first runs, so it also serves as InitGui's run-once guard.
        /// </summary>
        private string m_timeZoneValueMap;
        private string m_ntpSyncModeValueMap = "";
        /// <summary>
        /// Number of devices passing the 0x620 and 0x630 firmware checks; each is compared with the
        /// device count, so a feature appears only when every device qualifies.
        /// </summary>
        private int m_fwVersionCountBe620;
        private int m_fwVersionCountBe630;

        public string TimeZoneValueMap { get { return m_timeZoneValueMap; } }
        public string NtpSyncModeValueMap { get { return m_ntpSyncModeValueMap; } }
        public bool IsVipXFamilyV250 { get { return m_isVipXFamilyV250; } }

        /// <summary>
        /// Besides base registration, records the control by key and wires the click handler for
        /// the table button; a control under that key that is not a DynButton gets no handler.
        /// </summary>
        public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.RegisterControl(iDynControl, attibuteName, key);
            m_clientControls[key] = iDynControl;

            if (key == "DayLightSaveTimeTable")
            {
                DynButton dynButton = iDynControl as DynButton;
                if (dynButton != null)
                {
                    dynButton.DControl.Click += new EventHandler(DControl_Click);
                }
            }
        }

        /// <summary>
        /// The key stays in m_clientControls with a null value. Removing a freshly created
        /// EventHandler works because delegates compare equal by target and method.
        /// </summary>
        public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            base.DeregisterControl(iDynControl, attibuteName, key);
            m_clientControls[key] = null;

            if (key == "DayLightSaveTimeTable")
            {
                DynButton dynButton = iDynControl as DynButton;
                if (dynButton != null)
                {
                    dynButton.DControl.Click -= new EventHandler(DControl_Click);
                }
            }
        }

        private void DControl_Click(object sender, EventArgs e)
        {
            ShowDaylightSaveTimeTableDialog(true);
        }

        public TimeServerBase()
        {
            m_control = new object();
            // The |= keeps whatever disable conditions are already set and adds HdRecordingActive.
            DisableCondition |= DisableConditionEnum.HdRecordingActive;
        }

        /// <summary>
        /// Runs its body only on the first call. The time zone map is a '|'-separated list of
        /// "seconds=label" pairs, so the value a device stores is an offset in seconds, e.g. -18000
        /// pairs with the UTC -5:00 label.
        /// </summary>
        private void InitGui()
        {
            if (m_timeZoneValueMap == null)
            {
                m_timeZoneValueMap = tr("-43200=(UTC -12:00) Dateline Std. Time|-39600=(UTC -11:00) Samoa Std. Time|-36000=(UTC -10:00) Hawaii Std. Time|-32400=(UTC -9:00)  Alaska Std. Time|-28800=(UTC -8:00)  Pacific Time|-25200=(UTC -7:00)  Mountain Time|-21600=(UTC -6:00)  Central Time|-18000=(UTC -5:00)  Eastern Time|-14400=(UTC -4:00)  Atlantic Time|-12600=(UTC -03:30) Newfoundland|-10800=(UTC -3:00)  Brasilia|-7200=(UTC -2:00)  Mid-Atlantic Std. Time|-3600=(UTC -1:00)  Azores Std. Time|0=(UTC +0:00)  Greenwich Mean Time|3600=(UTC +1:00)  Western and Central Europe|7200=(UTC +2:00)  Eastern Europe Std. Time|10800=(UTC +3:00)  Moscow|12600=(UTC +3:30)  Iran Std. Time|14400=(UTC +4:00)  Abu Dhabi, Muscat, Tbilisi|16200=(UTC +4:30)  Afghanistan Std. Time|18000=(UTC +5:00)  Islamabad, Karachi|19800=(UTC +5:30)  Bombay, Calcutta, Madras|20700=(UTC +5:45)  Kathmandu|21600=(UTC +6:00)  Almaty, Dhaka|23400=(UTC +6:30)  Yangon|25200=(UTC +7:00)  Bangkok Std. Time|28800=(UTC +8:00)  Beijing, Perth, Singapore, Taipei|32400=(UTC +9:00)  Tokyo, Osaka, Sapporo, Seoul|34200=(UTC +9:30)  Darwin, Adelaide|36000=(UTC +10:00)  Melbourne, Sydney|39600=(UTC +11:00) Magadan, New Caledonia|43200=(UTC +12:00)  Wellington, Auckland, Fiji|46800=(UTC +13:00)  Samoa|50400=(UTC +14:00)  Kiritimati Island");
                m_ntpSyncModeValueMap = "";

                DynComboBox dynComboBox = GetSlave("TimeZone") as DynComboBox;
                if (dynComboBox != null)
                {
                    dynComboBox.SetValueMap(TimeZoneValueMap);
                }

                DynCheckBox c = GetSlave("TimeSettings") as DynCheckBox;
                if (c != null)
                {
                    c.DControl.Text = tr("Use daylight saving time");
                }

                c = GetSlave("OverwriteTimesrvipByDHCP") as DynCheckBox;
                if (c != null)
                {
                    string tmp = tr("Overwrite by DHCP");
                    // Breaks the label at its first space, so "Overwrite by DHCP" shows as
                    // "Overwrite" over "by DHCP"; a translation with no space stays on one line.
                    int idx = tmp.IndexOf(' ');
                    if (idx != -1)
                    {
                        tmp = tmp.Substring(0, idx) + "\r\n" + tmp.Substring(idx + 1);
                    }

                    c.DControl.Text = tmp;
                }

                GetSlave("TimeZone").SetAttribute("valuemap", m_timeZoneValueMap);
            }
        }

        /// <summary>
        /// All 20 time and 20 offset containers are filled from every device in turn, so they start
        /// from the tables of the whole selection. Cancelling an interactive dialog returns without
        /// writing anything or marking a change. When interactive is false, GenerateTable fills the
        /// dialog without showing it, and the result is always written back.
        /// </summary>
        public void ShowDaylightSaveTimeTableDialog(bool interactive)
        {
            Int32ValueContainer[] ivcTime = new Int32ValueContainer[20];
            Int32ValueContainer[] ivcOffset = new Int32ValueContainer[20];

            for (int i = 0; i < 20; i++)
            {
                ivcTime[i] = new Int32ValueContainer();
                ivcOffset[i] = new Int32ValueContainer();
            }

            foreach (IDevice device in m_devices)
            {
                ReadDayLightSaveTimeTable(device, ref ivcTime, ref ivcOffset);
            }

            DaylightSaveTimeTableDialog dlg = new DaylightSaveTimeTableDialog();
            dlg.SetTime(ivcTime, ivcOffset);

            if (interactive)
            {
                DialogResult result = dlg.ShowDialog();
                if (result != DialogResult.OK)
                {
                    dlg.Dispose();
                    return;
                }
            }
            else
            {
                dlg.GenerateTable();
            }

            ivcTime = dlg.GetTime();
            ivcOffset = dlg.GetOffset();

            // This changes only each device's cached byte array; nothing goes to the device until
            // SaveValues sees m_dayLightSaveTimeTableChanged.
            foreach (IDevice device in m_devices)
            {
                WriteDayLightSaveTimeTable(device, ref ivcTime, ref ivcOffset);
            }

            dlg.Dispose();

            m_dayLightSaveTimeTableChanged = true;
            SetValueChanged();
        }

        /// <summary>
        /// Rows are 8 bytes: the time at 8*j and the offset at 8*j+4, e.g. row 2 uses bytes 16 and
        /// 20. A device with no cached value or a shorter array leaves the containers as they are.
        /// </summary>
        private void ReadDayLightSaveTimeTable(IDevice device, ref Int32ValueContainer[] ivcTime, ref Int32ValueContainer[] ivcOffset)
        {
            RcpPlusValue rcppValue = device.GetDeviceValue(DAYLIGHT_SAVE_TIME_TABLE_TAG);
            if (rcppValue == null) { return; }

            byte[] byteArray = rcppValue.GetByteArray(0);
            if (byteArray == null || byteArray.Length < 160) { return; }

            int i = 0;
            for (int j = 0; j < 20; j++)
            {
                ivcTime[j].Value = ConvertArray.ToInt32(byteArray, i); i += 4;
                ivcOffset[j].Value = ConvertArray.ToInt32(byteArray, i); i += 4;
            }
        }

        /// <summary>
        /// Rows whose container reports MultipleValue keep the device's own bytes, but i still
        /// advances by 4 so later rows stay aligned. A time container whose Tag is true writes 0
        /// instead of its value, so Tag must hold a bool. SetValue stores the edited array back
        /// into the cached value.
        /// </summary>
        private void WriteDayLightSaveTimeTable(IDevice device, ref Int32ValueContainer[] ivcTime, ref Int32ValueContainer[] ivcOffset)
        {
            byte[] buffer = new byte[4];

            RcpPlusValue rcppValue = device.GetDeviceValue(DAYLIGHT_SAVE_TIME_TABLE_TAG);
            if (rcppValue == null) { return; }

            byte[] byteArray = rcppValue.GetByteArray(0);
            if (byteArray == null || byteArray.Length < 160) { return; }
            
            int i = 0;

            for (int j = 0; j < 20; j++)
            {
                if (!ivcTime[j].MultipleValue)
                {
                    if ((bool)ivcTime[j].Tag)
                    {
                        buffer = ConvertArray.ToInt32Arr(0);
                    }
                    else
                    {
                        buffer = ConvertArray.ToInt32Arr(ivcTime[j].Value);
                    }
                    ConvertArray.Copy(ref byteArray, i, 4, buffer);
                }
                i += 4;

                if (!ivcOffset[j].MultipleValue)
                {
                    buffer = ConvertArray.ToInt32Arr(ivcOffset[j].Value);
                    ConvertArray.Copy(ref byteArray, i, 4, buffer);
                }
                i += 4;
            }

            rcppValue.SetValue(0, byteArray);
        }

        public void SynchronizeToPc()
        {
            int bias = 0;

            // get time zone information of the PC that used to synchronize
            TimeZoneInformation currentTimeZone = TimeZoneInformation.CurrentTimeZone;
            if (currentTimeZone != null)
            {
                // Bias is multiplied by 60 to give the seconds the time zone map uses, e.g. a Bias
                // of 60 becomes 3600.
                bias = currentTimeZone.Bias * 60;
            }
            else
            {
                bias = (int)TimeZoneInfo.Local.BaseUtcOffset.TotalSeconds;
            }

            GetSlave("TimeZone").ValueString = bias.ToString();
            // Regenerates the table without a dialog, so the table is marked changed along with
            // the zone.
            ShowDaylightSaveTimeTableDialog(false);
            SetValueChanged();
        }

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public override bool MultipleValue
        {
            // True when any of these four children holds differing values across the devices; the
            // setter discards assignments.
            get { return (GetSlave("TimeZone").MultipleValue || GetSlave("TimeSettings").MultipleValue || GetSlave("IpAddress").MultipleValue || GetSlave("NtpSyncMode").MultipleValue); }
            set { }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new TimeServerBase();
        }

        /// <summary>
        /// Builds the shared ClassInfo on first use, registering the name "timeserver" and the same
        /// factory for both the control and web-control delegates.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("timeserver");
                m_classInfo.createControl = m_classInfo.createWebControl = CreateDynControl;
            }

            return m_classInfo;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "usesummertime")
            {
                // Both fields take the value here; LoadValues later copies m_useSummertimeSetting
                // back into m_useSummertime before applying its per-device rules.
                m_useSummertime = DynLayoutTools.ToBool(val);
                m_useSummertimeSetting = m_useSummertime;
            }
        }

        private U GetSlave<U>(string key) where U : class, IDynControl
        {
            // Returns null when no control is registered under the key or it is not a U.
            IDynControl slave = GetSlave(key);
            return slave as U;
        }

        /// <summary>
        /// Called from OnValuesLoaded. With daylight saving in use, single values and the box
        /// checked, the zone shown is one hour below the loaded value, matching SaveValues, which
        /// adds 3600 back: a loaded 7200 shows as 3600 and saves as 7200 again. An unparsable zone
        /// counts as 0 and shows as -3600.
        /// </summary>
        private void InitGUI()
        {
            if (m_useSummertime && !m_mixedDevices)
            {
                // only day light saving time enabled
                IDynCheckBox checkbox = GetSlave<IDynCheckBox>("TimeSettings");
                if (!GetSlave("TimeSettings").MultipleValue && (checkbox != null) && (checkbox.Checked == true) && !GetSlave("TimeZone").MultipleValue)
                {
                    int timeBias = 0;
                    try { timeBias = Convert.ToInt32(GetSlave("TimeZone").ValueString); } catch { }
                    GetSlave("TimeZone").ValueString = (timeBias - 3600).ToString();
                }
            }
        }

        public override void LoadValues()
        {
            InitGui();

            // Reset clears the mixed and table-changed flags and all five children before the new
            // device list is read.
            Reset();

            foreach (IDynControl idc in m_registeredControlsByKey.Values)
            {
                idc.SetStatus(StatusMessages);
            }

            ArrayList list = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
            // With no device list the method returns before m_devices is rebuilt, so the previous
            // selection stays in it.
            if (list == null) 
            { 
                return; 
            }

            m_isVipXFamilyV250 = false;
            m_mixedDevices = false;
            m_useSummertime = m_useSummertimeSetting;
            m_devices.Clear();

            int vrmProxyCount = 0;
            int firmwareDeviceCount = 0;
            foreach (IDevice device in list)
            {
                m_devices.Add(device);

                if (device.TypeInfo.Platform == DTPlatform.VRM_Proxy) vrmProxyCount++;
                if (device.TypeInfo.Platform != DTPlatform.VideoJet) firmwareDeviceCount++;
            }
            
            // NBC devices at 0x100 or later are added to the VipX group, and all three group
            // counts feed the layout choice below.
            int deviceVipXAtLeastV250 = RcppUtil.DeviceFamilyCount(m_devices, DeviceFamilyType.VIPX, ">", 0x250u);
            deviceVipXAtLeastV250 += RcppUtil.DeviceFamilyCount(m_devices, DeviceFamilyType.NBC, ">=", 0x100u);
            int deviceAutodomeV267 = RcppUtil.DeviceAutodomeBetweenVersionCount(m_devices, "00000100", "00000250");
            int deviceVipXBelowV250 = RcppUtil.DeviceFamilyCount(m_devices, DeviceFamilyType.VIPX, "<", 0x250u);

            m_fwVersionCountBe620 = 0;
            m_fwVersionCountBe630 = 0;
            foreach (IDevice device in m_devices)
            {
                // For NTP (daylight saving part of NTP: see RcppID DAYLIGHT_SAVE_*)
                if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x620u))
                {
                    m_fwVersionCountBe620++;
                }

                // For DHCP spoof to std. time sync
                if (RcppUtil.IsDeviceFirmwareVersion(device, ">=", 0x630u))
                {
                    m_fwVersionCountBe630++;
                }
            }

            // With an empty selection both sides are 0, so the checkbox shows and the full
            // sync-mode map is offered.
            GetSlave("OverwriteTimesrvipByDHCP").Visible = (m_fwVersionCountBe630 == m_devices.Count);

            m_ntpSyncModeValueMap = tr("0=Time server|1=SNTP server");
            if (m_fwVersionCountBe620 == m_devices.Count)
            {
                // The sync-mode map grows from two to four entries only when every device passes
                // the 0x620 check.
                m_ntpSyncModeValueMap += "|" + tr("2=Off|3=TLS date");
            }

            GetSlave("NtpSyncMode").SetAttribute("valuemap", m_ntpSyncModeValueMap);

            // When some, but not all, devices are non-VideoJet, the control is locked and loading
            // ends at once without reading anything.
            if (firmwareDeviceCount > 0 && firmwareDeviceCount != m_devices.Count)
            {
                LockControl(tr("Not all of the selected devices can be configured at the same time."));

                SendEventValueReceived();
                return;
            }

            // Table mode needs the group counts to add up to the device count, e.g. two qualifying
            // VipX devices plus one VRM proxy out of three. Otherwise the selection is mixed when
            // a qualifying VipX sits beside older VipX or non-VideoJet devices.
            if (deviceVipXAtLeastV250 + deviceAutodomeV267 + vrmProxyCount == m_devices.Count)
            {
                m_isVipXFamilyV250 = true;
            }
            else if (deviceVipXAtLeastV250 > 0)
            {
                if (deviceVipXBelowV250 > 0 || firmwareDeviceCount > 0)
                {
                    m_mixedDevices = true;
                }
            }


            // One AVIOTEC 8K 8700 camera is enough to switch daylight saving status off for the
            // whole selection.
            foreach (IDevice device in m_devices)
            {
                if (device.Type == DeviceType.AVIOTEC_8K_8700_CAMERA)
                {
                    m_useSummertime = false;
                    break;
                }
            }

            // Three layouts: table mode shows the table button and sync mode; mixed mode locks the
            // zone and hides the rest; plain mode shows the daylight-saving checkbox.
            if (m_isVipXFamilyV250)
            {
                m_useSummertime = false;

                GetSlave("TimeZone").AlwaysDisabled = false;
                GetSlave("TimeSettings").Visible = false;
                GetSlave("DayLightSaveTimeTable").Visible = true;

                GetSlave("NtpSyncMode").Visible = true;
            }
            else if (m_mixedDevices)
            {
                GetSlave("TimeZone").AlwaysDisabled = true;
                GetSlave("TimeSettings").Visible = false;
                GetSlave("DayLightSaveTimeTable").Visible = false;

                GetSlave("NtpSyncMode").Visible = false;
            }
            else
            {
                GetSlave("TimeZone").AlwaysDisabled = false;
                GetSlave("TimeSettings").Visible = true;
                GetSlave("DayLightSaveTimeTable").Visible = false;

                GetSlave("NtpSyncMode").Visible = false;
            }

            // VRM proxies override the layout above: sync mode and the server address are always
            // hidden, and the table button shows only when the whole selection is in the
            // table-mode groups.
            if (vrmProxyCount > 0)
            {
                if (vrmProxyCount + deviceVipXAtLeastV250 + deviceAutodomeV267 == m_devices.Count)
                {
                    GetSlave("DayLightSaveTimeTable").Visible = true;
                }
                else
                {
                    GetSlave("DayLightSaveTimeTable").Visible = false;
                    GetSlave("TimeSettings").Visible = false;
                }

                GetSlave("NtpSyncMode").Visible = false;
                GetSlave("IpAddress").Visible = false;
            }

            // With daylight saving in use, its status is read first and AddValue chains to
            // LoadSettings; otherwise the checkbox stays disabled and LoadSettings runs directly.
            if (m_useSummertime)
            {
                GetSlave("TimeSettings").AlwaysDisabled = (m_isVipXFamilyV250 || m_mixedDevices);
                LoadSummertime();
            }
            else
            {
                GetSlave("TimeSettings").AlwaysDisabled = true;
                LoadSettings();
            }
        }

        /// <summary>
        /// One status read per device, each counted in m_requestCount so AddValue can tell when the
        /// last reply has arrived.
        /// </summary>
        private void LoadSummertime()
        {
            BeginLoad(0);
            foreach (IDevice device in m_devices)
            {
                m_requestCount++;
                device.ReadDeviceValue(RcppID.DAYLIGHT_SAVE_STATUS, 0, GetValueOptions(null));
            }
            EndLoad();
        }

        /// <summary>
        /// The number of reads per device depends on the mode. Plain mode reads the zone and server
        /// address; table mode reads the address, daylight zone, sync mode and table. Both add the
        /// DHCP flag when every device passes 0x630, e.g. 5 reads per device in table mode.
        /// </summary>
        private void LoadSettings()
        {
            BeginLoad(0);
            foreach (IDevice device in m_devices)
            {
                if (!m_isVipXFamilyV250 && !m_mixedDevices)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(RcppID.TIME_ZONE, 0, GetValueOptions(null));
                }

                m_requestCount++;
                device.ReadDeviceValue(RcppID.TIME_SERVER_IP_ADDRESS, 0, GetValueOptions(null));

                if (m_isVipXFamilyV250 && !m_mixedDevices)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(RcppID.DAYLIGHT_SAVE_TIMEZONE, 0, GetValueOptions(null));

                    m_requestCount++;
                    device.ReadDeviceValue(RcppID.NTP_SYNC_MODE, 0, GetValueOptions(null));

                    m_requestCount++;
                    device.ReadDeviceValue(RcppID.DAYLIGHT_SAVE_TIME_TABLE, 0, GetValueOptions(null));
                }

                if (m_fwVersionCountBe630 == m_devices.Count)
                {
                    m_requestCount++;
                    device.ReadDeviceValue(RcppID.TIME_SERVER_OVERWRITE_BY_DHCP, 0, GetValueOptions(null));
                }
            }
            EndLoad();
        }

        public override void SaveValues()
        {
            // With nothing changed, the save reports completion at once and sends no writes.
            if (!IsValueChanged)
            {
                SendEventValueSaved();
                return;
            }

            BeginSave();
            // One bias is computed for all devices. It stays 0 when the zone differs across
            // devices or the selection is mixed, and in those cases it is not written. A zone of
            // 3600 with the box checked saves as 7200.
            int timeBias = 0;
            if (!GetSlave("TimeZone").MultipleValue && !m_mixedDevices)
            {
                try { timeBias = Convert.ToInt32(GetSlave("TimeZone").ValueString); } catch { }

                IDynCheckBox checkbox = GetSlave<IDynCheckBox>("TimeSettings");
                if (m_useSummertime && !GetSlave("TimeSettings").MultipleValue && (checkbox != null) && checkbox.Checked)
                {
                    timeBias += 3600;
                }
            }

            foreach (IDevice device in m_devices)
            {
                if (!GetSlave("TimeZone").MultipleValue && !m_mixedDevices)
                {
                    // Table-mode devices take the zone through DAYLIGHT_SAVE_TIMEZONE_SET, all
                    // others through TIME_ZONE_SET.
                    if (m_isVipXFamilyV250)
                    {
                        m_requestCount++;
                        device.WriteDeviceValue(RcppID.DAYLIGHT_SAVE_TIMEZONE_SET, 0, timeBias, GetValueOptions(null));
                    }
                    else
                    {
                        m_requestCount++;
                        device.WriteDeviceValue(RcppID.TIME_ZONE_SET, 0, timeBias, GetValueOptions(null));
                    }
                }

                // Daylight status is written only when it is in use, uniform across devices and
                // changed.
                if (m_useSummertime && !GetSlave("TimeSettings").MultipleValue && GetSlave("TimeSettings").IsValueChanged)
                {
                    m_requestCount++;
                    bool summerTime = Convert.ToBoolean(GetSlave("TimeSettings").ValueString);
                    device.WriteDeviceValue(RcppID.DAYLIGHT_SAVE_STATUS_SET, 0, summerTime, GetValueOptions(null));
                }

                if (!GetSlave("IpAddress").MultipleValue && GetSlave("IpAddress").IsValueChanged)
                {
                    m_requestCount++;
                    device.WriteDeviceValue(RcppID.TIME_SERVER_IP_ADDRESS_SET, 0, GetSlave("IpAddress").ValueString, GetValueOptions(null));
                }

                if (!GetSlave("NtpSyncMode").MultipleValue && GetSlave("NtpSyncMode").IsValueChanged)
                {
                    m_requestCount++;
                    device.WriteDeviceValue(RcppID.NTP_SYNC_MODE_SET, 0, Convert.ToUInt32(GetSlave("NtpSyncMode").ValueString), GetValueOptions(null));
                }

                // If the time table has been changed
                if (m_dayLightSaveTimeTableChanged)
                {
                    RcpPlusValue dltTableValue = device.GetDeviceValue(RcppID.DAYLIGHT_SAVE_TIME_TABLE_SET);
                    if (dltTableValue != null)
                    {
                        object dltTableObject;
                        if (dltTableValue.TryGetValue(0, out dltTableObject))
                        {
                            m_requestCount++;
                            device.WriteDeviceValue(RcppID.DAYLIGHT_SAVE_TIME_TABLE_SET, 0, dltTableObject, GetValueOptions(null));
                        }
                    }
                }

                // Written only under the same all-devices-at-0x630 rule that made the checkbox
                // visible, with the value sent as 1 or 0.
                if (m_fwVersionCountBe630 == m_devices.Count && !GetSlave("OverwriteTimesrvipByDHCP").MultipleValue && GetSlave("OverwriteTimesrvipByDHCP").IsValueChanged)
                { 
                    m_requestCount++;
                    device.WriteDeviceValue(RcppID.TIME_SERVER_OVERWRITE_BY_DHCP_SET, 0, (GuardedConvert.ToBoolean(GetSlave("OverwriteTimesrvipByDHCP").ValueString) ? 1 : 0), GetValueOptions(null));
                }
            }

            EndSave();
        }

        private string tr(string text)
        {
            return Translator.Translate("TimeServer", text);
        }

        public override void Reset()
        {
            // m_isVipXFamilyV250 is not cleared here; LoadValues resets it itself.
            m_mixedDevices = false;
            m_dayLightSaveTimeTableChanged = false;

            GetSlave("TimeZone").Reset();
            GetSlave("TimeSettings").Reset();
            GetSlave("IpAddress").Reset();
            GetSlave("OverwriteTimesrvipByDHCP").Reset();
            GetSlave("NtpSyncMode").Reset();

            base.Reset();
        }

        /// <summary>
        /// Replies to the first read batch re-enable the checkbox and are counted on their own;
        /// when the last arrives, ReceivedCount returns to 0 and LoadSettings starts the second
        /// batch, so counting begins again. The early return keeps these replies out of
        /// CheckReceiveStatus.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // from subcontrol 'use summertime'
            if (id.CompareTo("rcpp:094D0030n0") == 0)
            {
                GetSlave("TimeSettings").AlwaysDisabled = false;

                ReceivedCount++;
                if (ReceivedCount == RequestCount)
                {
                    ReceivedCount = 0;
                    LoadSettings();
                }
                return;
            }

            if (id.CompareTo("rcpp:024E0430n0") == 0)
            {
                // The daylight-saving zone of table-mode devices goes to the time zone box, which
                // SaveValues writes back to it.
                GetSlave("TimeZone").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:031F0430n0") == 0)
            {
                // to subcontrol 'time zone' 
                GetSlave("TimeZone").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:024F1030n0") == 0)
            {
                GetSlave("IpAddress").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:031E0830n0") == 0)
            {
                GetSlave("NtpSyncMode").AddValue(id, val, vo);
            }
            else if (id.CompareTo("rcpp:0C0E0130n0") == 0)
            {
                GetSlave("OverwriteTimesrvipByDHCP").AddValue(id, val, vo);
            }

            // Every reply, whether routed above or not, is counted before CheckReceiveStatus.
            ReceivedCount++;
            CheckReceiveStatus();
        }

        /// <summary>
        /// A failed write of this one id shows an invalid-address status and goes on to
        /// CheckSaveStatus instead of the base handling; reads and all other ids take the base
        /// path.
        /// </summary>
        public override void RWError(string id, ValueOptions vo)
        {
            if (!vo.IsReadOperation && (id == "rcpp:024F1031n0"))
            {
                SetStatus(ControlStatus.Error, DisableConditionManager.s_ioError, tr("The entered time server address is not valid"));
                CheckSaveStatus();
                return;
            }

            base.RWError(id, vo);
        }

        protected override void OnValuesLoaded()
        {
            // The zone adjustment runs before the checkbox is re-enabled.
            InitGUI();	// check if it's summertime
            GetSlave("TimeSettings").AlwaysDisabled = false;
        }

        protected override void OnValueChanged(IDynControl idc)
        {
            // Changes from the table button are not forwarded; the table marks itself changed
            // through ShowDaylightSaveTimeTableDialog.
            if (idc.Info.ControlID == "DayLightSaveTimeTable") { return; }
            base.OnValueChanged(idc);
            SetValueChanged();
        }
    }
}
