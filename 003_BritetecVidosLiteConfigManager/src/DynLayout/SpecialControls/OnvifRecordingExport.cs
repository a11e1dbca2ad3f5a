/*
 * Lets the user ask the first selected device to export recorded segments over a time window, and
 * tracks the resulting asynchronous export operations through pulled event notifications.
 * LoadValues fills the window with the last hour in UTC and wires the Start control to
 * StartExport. Each pulled message about the export operation updates per-token controls. The
 * first message for a token also creates the Delete hook that calls StopExport. The jobs
 * dictionary is the shared record of which operation tokens have already been set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class OnvifRecordingExport : OnvifSettings
    {
        public static string SettingsID
        {
            get { return "RecordingExport"; }
        }
        public static IOnvifSettings CreateOnvifSettings(OnvifBaseControl parent)
        {
            return new OnvifRecordingExport(parent);
        }
        public OnvifRecordingExport(OnvifBaseControl parent) : base(parent)
        {
            // Topic filter for asynchronous operation status events;
            // EventManagerPullMessagesReceived only acts on messages whose source names the export
            // operation.
            m_eventTopics = new string[] { "Monitoring/AsynchronousOperationStatus//." };
        }



        public override void LoadValues()
        {
            base.LoadValues();
            // Invariant culture keeps the digits and separators independent of the user's locale,
            // and "T" and "Z" are copied as literal characters. For example, at 12:30:00 UTC, From
            // becomes "…T11:30:00Z" and Until becomes "…T12:30:00Z".
            GetSlave("Create.From").ValueString = DateTime.UtcNow.AddHours(-1).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            GetSlave("Create.Until").ValueString = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            GetSlave("RecordingToken").ValueString = "Cam1Rec0";
            GetSlave("Target").ValueString = "";
            // The handler is detached before it is attached, so repeated loads keep a single
            // handler and one Start change sends one export request.
            GetSlave("Start").valueChanged -= StartExport;
            GetSlave("Start").valueChanged += StartExport;
        }

        /// <summary>
        /// Only the first device is used, and with no device nothing is sent. The current From,
        /// Until and RecordingToken strings are inserted into the request XML as they stand.
        /// </summary>
        void StartExport(IDynControl idc)
        {
            IDevice device = m_onvifBaseControl.Devices.FirstOrDefault();
            if (device != null)
            {
                device.OnvifDeviceClass.RequestAsync(
                    new DeviceValueRequest("onvif:/Recording/ExportRecordedSegments",
                        $"<trc:Time><tt:From>{GetSlave("Create.From").ValueString}</tt:From><tt:Until>{GetSlave("Create.Until").ValueString}</tt:Until></trc:Time><trc:RecordingToken>{GetSlave("RecordingToken").ValueString}</trc:RecordingToken>", null));
            }
        }
        /// <summary>
        /// Keyed by operation token. A token is added the first time it is seen, so the control
        /// setup below runs once per token.
        /// </summary>
        AutoDictionary<StringValuePairContainer> jobs = new AutoDictionary<StringValuePairContainer>();

        protected override void EventManagerPullMessagesReceived(OnvifEventManager sender, OEPullMessagesResponse response)
        {
            Dictionary<string, string> source = new Dictionary<string, string>();
            foreach (OENotificationMessage notificationMessage in response.NotificationMessages)
            {
                foreach (StringPairObject s in notificationMessage.Source)
                {
                    source[s.Name] = s.Value;
                }
                if (source.TryGetValue("OperationName", out string name) && name == "ExportRecordedSegment")
                {
                    if (source.TryGetValue("Token", out string token))
                    {
                        // On the first sighting of a token, the Jobs value map is rebuilt from all
                        // known tokens as "token=token" joined by "|", so tokens A and B give
                        // "A=A|B=B".
                        if (!jobs.ContainsKey(token))
                        {
                            jobs[token]["Token"] = token;
                            GetSlave("Jobs").SetAttribute("valuemap", String.Join("|", jobs.Keys.Select(k => k + "=" + k)));
                            GetSlave(token + ".Token").ValueString = token;
                            GetSlave(token + ".Delete").valueChanged += StopExport;
                        }
                        foreach (StringPairObject value in notificationMessage.Data.SimpleItems)
                        {
                            // A value that does not parse leaves fvalue at 0. Progress is shown as
                            // a percentage, so "0.25" becomes "25". Other items keep their raw
                            // text.
                            float.TryParse(value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float fvalue);
                            string tvalue = value.Name == "Progress" ? (fvalue * 100).ToString() : value.Value;
                            GetSlave(token + "." + value.Name).ValueString = tvalue;
                            // Deleting stops being offered once an error is reported or progress
                            // reaches exactly 1, that is 100 %.
                            if (value.Name == "Error" || (value.Name == "Progress" && fvalue == 1))
                            {
                                GetSlave(token + ".Delete").AlwaysDisabled = true;
                            }
                        }
                    }
                }
            }
        }

        void StopExport(IDynControl idc)
        {
            IDevice device = m_onvifBaseControl.Devices.FirstOrDefault();
            if (device != null)
            {
                // The operation token is the part of the Delete control's ID before the first '/';
                // an ID "ABC/Delete" gives "ABC".
                string token = idc.Info.ControlID.Split('/')[0];
                device.OnvifDeviceClass.RequestAsync(
                    new DeviceValueRequest("onvif:/Recording/StopExportRecordedSegments",
                        $"<trc:OperationToken>{token}</trc:OperationToken>", null));
            }
        }
    }

}
