/*
 * Edits the date, time and time zone of one or more ONVIF devices at once. LoadValues starts a
 * one-second refresh timer and requests GetSystemDateAndTime. When replies arrive,
 * OnValuesReceived hands off to SetReceivedValues, which parses each device's reply through
 * GetDateTime and fills the TimeZone, NtpSyncMode, Date and Time controls. While the page is
 * shown, the timer either keeps Time equal to the PC clock after SyncWithPC or advances the
 * received device time by one second per tick. SaveValues turns the controls back into individual
 * set requests under SystemDateAndTime, and errors collected by RWError are shown when loading or
 * saving fails.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Windows.Forms;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Comparer = Britetec.VidosLite.ConfigManager.Utility.Comparer;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Settings page registered under the ID from SettingsID. Its two flags decide what the refresh
    /// timer does and which time SaveValues sends.
    /// </summary>
    class OnvifSettingsDeviceSystemDateAndTime : OnvifSettings
    {
        #region CIDs

        /// <summary>
        /// Control IDs used with GetSlave. DateTimeType points at the control named "NtpSyncMode",
        /// and "Manual" and "NTP" are the only values of it the code reacts to.
        /// </summary>
        public class CIDs
        {
            public const string TimeZone = "TimeZone";
            public const string DateTimeType = "NtpSyncMode";
            public const string Date = "Date";
            public const string Time = "Time";
            public const string SyncWithPC = "SyncWithPC";
        }

        #endregion CIDs

        #region variables

        /// <summary>
        /// Read on load. CreateSetRequest derives the matching set path from it, so reading and
        /// writing share one base path.
        /// </summary>
        private const string GetSystemDateAndTimeOperation = "onvif:/Device/GetSystemDateAndTime";

        /// <summary>
        /// Created by the first LoadValues and reused after that; later loads only restart it.
        /// </summary>
        private Timer m_refreshTimer = null;

        /// <summary>
        /// Set by SyncWithPC. While it is true, every tick overwrites Time with the PC clock, and
        /// only Reset clears it.
        /// </summary>
        private bool m_isSynchronized = false;

        /// <summary>
        /// Set once a single device time has been shown. It lets the timer advance Time, and it
        /// makes SaveValues read time and date from the pickers instead of using DateTime.Now.
        /// </summary>
        private bool m_updateTime = false;

        #endregion variables

        #region Public

        /// <summary>
        /// The sync button copies the PC time, and a change of sync mode enables or disables the
        /// manual controls. Any non-null control marks the page as changed so that it gets saved.
        /// </summary>
        public override void OnValueChanged(IDynControl iDynControl, string key = null)
        {
            if (iDynControl == null)
            {
                return;
            }
            switch (iDynControl.Info.ControlID)
            {
                case CIDs.SyncWithPC:
                    SyncWithPC();
                    break;
                case CIDs.DateTimeType:
                    CheckEnableManuallyControls();
                    break;
            }
            m_onvifBaseControl.SetValueChanged(true);
        }

        #endregion Public

        #region Static

        /// <summary>
        /// Holds the UTC date and time fields parsed from GetSystemDateAndTime replies.
        /// SetReceivedValues passes a single instance through the replies of all devices.
        /// </summary>
        public class DateTimeContainer
        {
            public Int32ValueContainer Hour = new Int32ValueContainer();
            public Int32ValueContainer Minute = new Int32ValueContainer();
            public Int32ValueContainer Second = new Int32ValueContainer();
            public Int32ValueContainer Year = new Int32ValueContainer();
            public Int32ValueContainer Month = new Int32ValueContainer();
            public Int32ValueContainer Day = new Int32ValueContainer();

            /// <summary>
            /// Builds a UTC DateTime from the six fields. If they form no valid date, for example
            /// Month 13 or Day 31 in April, the constructor throws and the current local time is
            /// returned instead, so this getter does not throw.
            /// </summary>
            public DateTime DateTime
            {
                get
                {
                    DateTime ret = DateTime.Now;
                    try
                    {
                        ret = new DateTime(Year.Value, Month.Value, Day.Value, Hour.Value, Minute.Value, Second.Value, DateTimeKind.Utc);
                    }
                    catch
                    {
                        ret = DateTime.Now;
                    }
                    return ret;
                }
            }

            /// <summary>
            /// Unlike DateTime, this has no fallback, so invalid fields throw here and
            /// SetReceivedValues catches it. The result has a time of midnight and an unspecified
            /// kind.
            /// </summary>
            public DateTime Date
            {
                get
                {
                    return new DateTime(Year.Value, Month.Value, Day.Value);
                }
            }

            /// <summary>
            /// True if any time or date field reports MultipleValue. SetReceivedValues checks the
            /// time and date parts separately to decide what it can display.
            /// </summary>
            public bool MultipleValue
            {
                get { return MultipleTime || MultipleDate; }
            }

            public bool MultipleTime
            {
                get { return Hour.MultipleValue || Minute.MultipleValue || Second.MultipleValue; }
            }

            public bool MultipleDate
            {
                get { return Year.MultipleValue || Month.MultipleValue || Day.MultipleValue; }
            }
        }

        #endregion Static

        #region Private

        public static string SettingsID
        {
            get { return "device.systemdateandtime"; }
        }

        /// <summary>
        /// Translates UI text within this class's own translation context.
        /// </summary>
        private string tr(string text) { return Translator.Translate("OnvifSettingsDeviceSystemDateAndTime", text); }

        /// <summary>
        /// Holds the error texts passed to RWError, each text only once. Reset empties it.
        /// </summary>
        private System.Collections.Generic.HashSet<string> m_errorMessage = new System.Collections.Generic.HashSet<string>();

        public OnvifSettingsDeviceSystemDateAndTime(OnvifBaseControl parent)
            : base(parent)
        {
        }

        /// <summary>
        /// For example, subPath "TimeZone/TZ" targets the set counterpart of
        /// GetSystemDateAndTimeOperation followed by "/SystemDateAndTime/TimeZone/TZ". The third
        /// constructor argument is null.
        /// </summary>
        private static DeviceValueRequest CreateSetRequest(string subPath, string value)
        {
            return new DeviceValueRequest(OnvifTools.ConvertGetToSetProtocolServiceOperation(GetSystemDateAndTimeOperation) + "/SystemDateAndTime/" + subPath, value, null);
        }

        #endregion Private

        #region Abstract Functions

        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifSettingsDeviceSystemDateAndTime(parent);
        }

        /// <summary>
        /// Clears the shown errors, the collected messages and both timer flags. After a reset the
        /// timer leaves Time alone until new values arrive.
        /// </summary>
        public override void Reset()
        {
            ResetErrorMessageInAllGroups();
            m_errorMessage.Clear();
            m_isSynchronized = false;
            m_updateTime = false;
        }

        /// <summary>
        /// The timer starts before any reply arrives, but its ticks do nothing until
        /// SetReceivedValues or SyncWithPC sets one of the flags.
        /// </summary>
        public override void LoadValues()
        {
            if (m_refreshTimer == null)
            {
                m_refreshTimer = new Timer();
                m_refreshTimer.Interval = 1000;
                m_refreshTimer.Tick += new EventHandler(TimerEventProcessor);
            }
            m_refreshTimer.Start();

            System.Collections.Generic.List<string> optionalOperations = new System.Collections.Generic.List<string>();
            optionalOperations.Add(GetSystemDateAndTimeOperation);
            m_onvifBaseControl.LoadValues(optionalOperations);
        }

        public override void SaveValues()
        {
            System.Collections.Generic.List<DeviceValueRequest> requests = new System.Collections.Generic.List<DeviceValueRequest>();

            // The sync mode is sent only when all devices share one value and it was changed, so a
            // mixed selection never overwrites each device's own mode.
            if (!GetSlave(CIDs.DateTimeType).MultipleValue && GetSlave(CIDs.DateTimeType).IsValueChanged)
            {
                requests.Add(CreateSetRequest("DateTimeType", GetSlave(CIDs.DateTimeType).ValueString));
            }

            // DaylightSavings is sent as true on every save, whatever the other controls hold.
            requests.Add(CreateSetRequest("DaylightSavings", "true"));

            if (!GetSlave(CIDs.TimeZone).MultipleValue && GetSlave(CIDs.TimeZone).IsValueChanged)
            {
                // The control holds a display value, and the matching zone's POSIX identifier is
                // what gets sent. A zone string the collection does not know, such as a raw device
                // value that SetReceivedValues added to the map, is sent unchanged.
                string posixIdentifier = "";
                var ti = TimeZoneInformationCollection.GetTimeZone(GetSlave(CIDs.TimeZone).ValueString);
                if (ti != null)
                {
                    posixIdentifier = ti.PosixIdentifier;
                }
                else
                {
                    posixIdentifier = GetSlave(CIDs.TimeZone).ValueString;
                }
                requests.Add(CreateSetRequest("TimeZone/TZ", posixIdentifier));
            }

            // Time and date are written only in manual mode. In any other mode only the sync mode,
            // daylight saving and zone go out.
            if (GetSlave(CIDs.DateTimeType).ValueString == "Manual")
            {
                // If m_updateTime is false (no single device time was shown), the PC's current
                // time is sent.
                DateTime dtTime = DateTime.Now;
                if (m_updateTime)
                {
                    dtTime = (GetSlave(CIDs.Time) as FormsDynDateTimePicker).Value;
                }
                requests.Add(CreateSetRequest("UTCDateTime/Time/Hour", dtTime.ToUniversalTime().Hour.ToString()));
                requests.Add(CreateSetRequest("UTCDateTime/Time/Minute", dtTime.ToUniversalTime().Minute.ToString()));
                requests.Add(CreateSetRequest("UTCDateTime/Time/Second", dtTime.ToUniversalTime().Second.ToString()));

                DateTime dtDate = DateTime.Now;
                if (m_updateTime)
                {
                    // Date and time are combined before conversion because the UTC value can fall
                    // on another day. Local 00:30 on 2 March in a UTC+1 zone becomes 23:30 on 1
                    // March UTC, so the Day sent is 1, not 2.
                    dtDate = (GetSlave(CIDs.Date) as FormsDynDateTimePicker).Value.Date + dtTime.TimeOfDay;
                }
                requests.Add(CreateSetRequest("UTCDateTime/Date/Year", dtDate.ToUniversalTime().Year.ToString()));
                requests.Add(CreateSetRequest("UTCDateTime/Date/Month", dtDate.ToUniversalTime().Month.ToString()));
                requests.Add(CreateSetRequest("UTCDateTime/Date/Day", dtDate.ToUniversalTime().Day.ToString()));
            }

            // Save values with an new message
            m_onvifBaseControl.SaveValues(requests);
        }

        /// <summary>
        /// Overload that returns only the parsed date and time; the sync mode and time zone are
        /// parsed and dropped.
        /// </summary>
        public static DateTimeContainer GetDateTime(XmlNode xmlNodeOperation)
        {
            DateTimeContainer dateTimeContainer = new DateTimeContainer();
            StringValueContainer svcTimeZones = new StringValueContainer();
            string dateTimeType = null;
            GetDateTime(xmlNodeOperation, dateTimeContainer, svcTimeZones, out dateTimeType);
            return dateTimeContainer;
        }

        /// <summary>
        /// Matches children by LocalName, so namespace prefixes do not matter. Fields missing from
        /// the reply are left untouched, and a null node returns with dateTimeType null and both
        /// containers unchanged. Each field is plainly assigned, so when the same containers are
        /// passed for several devices, each device's values are written in turn.
        /// </summary>
        public static void GetDateTime(XmlNode xmlNodeOperation, DateTimeContainer dateTimeContainer, StringValueContainer svcTimeZones, out string dateTimeType)
        {
            dateTimeType = null;
            if (xmlNodeOperation == null)
            {
                return;
            }

            foreach (XmlNode xmlNodeLevel in xmlNodeOperation.ChildNodes)
            {
                if (xmlNodeLevel.LocalName == "SystemDateAndTime")
                {
                    foreach (XmlNode xmlNodeLevel2 in xmlNodeLevel.ChildNodes)
                    {
                        if (xmlNodeLevel2.LocalName == "DateTimeType")
                        {
                            dateTimeType = xmlNodeLevel2.InnerText;
                        }
                        else if (xmlNodeLevel2.LocalName == "TimeZone")
                        {
                            // Only the first TZ element is read; the break skips any that follow.
                            foreach (XmlNode xmlNodeLevel3 in xmlNodeLevel2.ChildNodes)
                            {
                                if (xmlNodeLevel3.LocalName == "TZ")
                                {
                                    svcTimeZones.Value = xmlNodeLevel3.InnerText;
                                    break;
                                }
                            }
                        }
                        else if (xmlNodeLevel2.LocalName == "UTCDateTime")
                        {
                            foreach (XmlNode xmlNodeLevel3 in xmlNodeLevel2.ChildNodes)
                            {
                                if (xmlNodeLevel3.LocalName == "Time")
                                {
                                    foreach (XmlNode xmlNodeLevel4 in xmlNodeLevel3.ChildNodes)
                                    {
                                        switch (xmlNodeLevel4.LocalName)
                                        {
                                            case "Hour":
                                                // These are UTC values as the device reports them.
                                                // Conversion to local time happens only when they
                                                // are displayed.
                                                dateTimeContainer.Hour.Value = GuardedConvert.ToInt32(xmlNodeLevel4.InnerText);
                                                break;

                                            case "Minute":
                                                dateTimeContainer.Minute.Value = GuardedConvert.ToInt32(xmlNodeLevel4.InnerText);
                                                break;

                                            case "Second":
                                                dateTimeContainer.Second.Value = GuardedConvert.ToInt32(xmlNodeLevel4.InnerText);
                                                break;
                                        }
                                    }
                                }
                                else if (xmlNodeLevel3.LocalName == "Date")
                                {
                                    foreach (XmlNode xmlNodeLevel4 in xmlNodeLevel3.ChildNodes)
                                    {
                                        switch (xmlNodeLevel4.LocalName)
                                        {
                                            case "Year":
                                                dateTimeContainer.Year.Value = GuardedConvert.ToInt32(xmlNodeLevel4.InnerText);
                                                break;

                                            case "Month":
                                                dateTimeContainer.Month.Value = GuardedConvert.ToInt32(xmlNodeLevel4.InnerText);
                                                break;

                                            case "Day":
                                                dateTimeContainer.Day.Value = GuardedConvert.ToInt32(xmlNodeLevel4.InnerText);
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SetReceivedValues()
        {
            StringValueContainer svcTimeZones = new StringValueContainer();
            DateTimeContainer dateTimeContainer = new DateTimeContainer();
            // Every device's reply goes into the same two containers, while each device's sync
            // mode is added to the mode control one at a time.
            foreach (Device d in Devices)
            {
                XmlNode xmlNodeOperation = d.OnvifDeviceClass.GetServiceOperationNode("Device/GetSystemDateAndTime", false, true);
                String dateTimeType = null;
                GetDateTime(xmlNodeOperation, dateTimeContainer, svcTimeZones, out dateTimeType);
                GetSlave(CIDs.DateTimeType).AddValue(null, dateTimeType);
            }

            DateTime date = DateTime.Now;

            bool sucess = true;
            try
            {
                // There are three cases. A single date and time gives the full UTC value, and a
                // single date with differing times gives only the date. With differing dates, date
                // stays at DateTime.Now and is never shown, because both controls are marked as
                // multiple below.
                if (!dateTimeContainer.MultipleDate && !dateTimeContainer.MultipleTime)
                {
                    date = dateTimeContainer.DateTime;
                }
                else if (!dateTimeContainer.MultipleDate)
                {
                    date = dateTimeContainer.Date;
                }
            }
            catch (Exception e)
            {
                // An invalid date read through the Date property ends up here, and both controls
                // are then marked with an error instead of showing a value.
                CmLog.Log(LoggingType.Severe, "OnvifSettingsDeviceSystemDateAndTime.SetReceivedValues: Error create DateTime: " + e.Message);
                sucess = false;
            }

            if (sucess)
            {
                if (dateTimeContainer.MultipleDate || dateTimeContainer.MultipleTime)
                {
                    GetSlave(CIDs.Time).MultipleValue = true;
                }
                else
                {
                    IDynControl dynTime = GetSlave(CIDs.Time);
                    // UTC is converted to the PC's local time for display, so 12:00:00 UTC appears
                    // as 13:00:00 on a PC at UTC+1. Setting m_updateTime then lets the timer tick
                    // this value on and SaveValues read it back.
                    dynTime.ValueString = date.ToLocalTime().ToString("HH:mm:ss");
                    DynDateTime.CheckTimeOffset(dynTime, false);
                    m_updateTime = true;
                }
                if (dateTimeContainer.MultipleDate)
                {
                    GetSlave(CIDs.Date).MultipleValue = true;
                }
                else
                {
                    IDynControl dynDate = GetSlave(CIDs.Date);
                    // The date is shown in day.month.year order, for example 01.03.2024.
                    dynDate.ValueString = date.ToLocalTime().ToString("dd.MM.yyyy");
                    DynDateTime.CheckTimeOffset(dynDate, true);
                }
            }
            else
            {
                GetSlave(CIDs.Date).SetStatus(ControlStatus.Error, tr("Invalid date"));
                GetSlave(CIDs.Time).SetStatus(ControlStatus.Error, tr("Invalid time"));
            }

            // The zone list is ordered by each zone's Bias, and each entry has the form
            // key=display name.
            var list = new System.Collections.Generic.SortedList<int, string>(new Comparer.SameKeyComparer<int>());
            string strValueMap = "";

            foreach (var tzi in TimeZoneInformationCollection.TimeZoneInformationByIdentifierInclName)
            {
                list.Add(tzi.Value.Bias, tzi.Key + "=" + tzi.Value.DisplayName);
            }

            TimeZoneInformation currentTZI = null;
            if (!svcTimeZones.MultipleValue)
            {
                currentTZI = TimeZoneInformationCollection.GetTimeZone(svcTimeZones.Value);

                if (currentTZI == null)
                {
                    // A device zone string the collection does not know is added at key 0 as
                    // "value=value", so it can still be shown and selected.
                    list.Add(0, svcTimeZones.Value + "=" + svcTimeZones.Value);
                }
            }

            // Joins the entries with "|", for example "A=Zone A|B=Zone B", into the control's
            // value map.
            foreach (var valueMap in list)
            {
                if (strValueMap.Length > 0)
                {
                    strValueMap += "|";
                }
                strValueMap += valueMap.Value;
            }

            GetSlave(CIDs.TimeZone).SetAttribute("valuemap", strValueMap);

            if (svcTimeZones.MultipleValue)
            {
                GetSlave(CIDs.TimeZone).MultipleValue = true;
            }
            else
            {
                if (currentTZI != null)
                {
                    // Known zones are selected by their PosixIdentifierInclName, and unknown ones
                    // by the raw string added to the map above.
                    GetSlave(CIDs.TimeZone).ValueString = currentTZI.PosixIdentifierInclName;
                }
                else
                {
                    GetSlave(CIDs.TimeZone).ValueString = svcTimeZones.Value;
                }
            }

            // Runs last because the sync mode was filled in during the device loop above.
            CheckEnableManuallyControls();
        }

        /// <summary>
        /// Freezing stops the refresh timer. Unfreezing does not restart it; in this class only
        /// LoadValues starts it again.
        /// </summary>
        public override void Freeze(bool on)
        {
            base.Freeze(on);
            if (on)
            {
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Stop();
                }
            }
        }

        /// <summary>
        /// "Manual" enables the date, time and sync button, and "NTP" disables them. Any other
        /// value, including an empty one, leaves their state as it is.
        /// </summary>
        private void CheckEnableManuallyControls()
        {
            string current = GetSlave(CIDs.DateTimeType).ValueString;
            switch (current)
            {
                case "Manual":
                    {
                        GetSlave(CIDs.Date).AlwaysDisabled = false;
                        GetSlave(CIDs.Time).AlwaysDisabled = false;
                        GetSlave(CIDs.SyncWithPC).AlwaysDisabled = false;
                        break;
                    }
                case "NTP":
                    {
                        GetSlave(CIDs.Date).AlwaysDisabled = true;
                        GetSlave(CIDs.Time).AlwaysDisabled = true;
                        GetSlave(CIDs.SyncWithPC).AlwaysDisabled = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Puts the PC time into Time using the default string format and sets m_isSynchronized.
        /// From then on, every tick keeps Time on the PC clock.
        /// </summary>
        private void SyncWithPC()
        {
            IDynControl dynTime = GetSlave(CIDs.Time);
            dynTime.Reset();
            dynTime.ValueString = DateTime.Now.ToLocalTime().ToString();
            m_isSynchronized = true;
        }

        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            IDynControl dynTime = GetSlave(CIDs.Time);
            if (m_isSynchronized)
            {
                dynTime.Set(null, DateTime.Now);
            }
            else
            {
                if (m_updateTime)
                {
                    // Reads the picker's current value and adds one second, so the shown device
                    // time keeps running between loads without another request.
                    DateTime dt = (DateTime)dynTime.Get("Value");
                    dynTime.Set(null, dt.AddSeconds(1));
                }
            }
        }

        /// <summary>
        /// Returns the flag unchanged. On failure, the messages collected by RWError are shown in
        /// every group.
        /// </summary>
        public override bool OnValuesReceived(bool successful)
        {
            if (successful)
            {
                SetReceivedValues();
            }
            else
            {
                SetErrorMessageInAllGroups(m_errorMessage);
            }
            return successful;
        }

        /// <summary>
        /// On success the base class completes the save; on failure the collected messages are
        /// shown instead.
        /// </summary>
        public override void OnValuesSaved(bool successful)
        {
            if (successful)
            {
                base.OnValuesSaved(successful);
            }
            else
            {
                SetErrorMessageInAllGroups(m_errorMessage);
            }
        }

        /// <summary>
        /// Records any non-empty error text and returns false for every error.
        /// </summary>
        public override bool RWError(string id, ValueOptions vo)
        {
            if (!string.IsNullOrEmpty(vo.ErrorMessage))
            {
                m_errorMessage.Add(vo.ErrorMessage);
            }
            return false;
        }

        #endregion Abstract Functions
    }
}
