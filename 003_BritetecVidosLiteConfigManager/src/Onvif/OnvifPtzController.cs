/*
 * Drives an ONVIF camera's pan, tilt, zoom and presets. Each call becomes a PTZ request body plus
 * an operation path, which is handed to the device asynchronously. Requests pass through a
 * one-slot queue guarded by m_ptzLock: at most one is in flight, and a newer request replaces any
 * that is still waiting. When the device answers, FinishPTZRequest clears the in-flight slot,
 * reloads presets after one was saved or removed, and sends whatever waits. A timer resends the
 * last non-zero continuous move shortly before its device timeout, so motion continues until a
 * zero-speed call.
 */
using Ixdalin.VideoSDK.GCALib;
using Ixdalin.VideoSDK.Live;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class OnvifPtzController : CameraController, IPtzController
    {
        private OnvifDevice m_device = null;
        private OnvifPtzConfigurationOptions m_options = null;
        private OnvifPtzNode m_ptzNode = null;
        /// <summary>
        /// Profile token embedded in every request body; it stays empty until MediaProfileToken is
        /// set.
        /// </summary>
        private string m_mediaProfileToken = "";
        /// <summary>
        /// Continuous-move timeout in seconds, kept unless the device offers a shorter maximum.
        /// </summary>
        private const int DefaultPtzTimeout = 20;
        private List<OnvifPtzPreset> m_presets = null;
        /// <summary>
        /// Single waiting slot; a newer request overwrites it before it is sent.
        /// </summary>
        private PTZRequest m_ptzRequestNew = null;
        /// <summary>
        /// Request sent to the device and not yet answered; while it is set, nothing else is sent.
        /// </summary>
        private PTZRequest m_ptzRequestInProcess = null;
        /// <summary>
        /// Copy of the last non-zero continuous move, resent by the timer; null after a stop.
        /// </summary>
        private PTZRequest m_ptzRequestLastPTZ = null;

        /// <summary>
        /// One queued device call: the ONVIF body, the operation path and the callback that
        /// receives the response.
        /// </summary>
        public class PTZRequest
        {
            public string RequestXML = "";
            public string Operation = "";
            public Device.ValueResponseEvent Callback = null;
            public VOOnvif VOOnvif = null;

            public PTZRequest()
            {
                // The default callback forwards the response id to the Action<string> carried in
                // the options tag, which CheckSendPTZRequest sets to FinishPTZRequest.
                Callback = new Device.ValueResponseEvent(this.HandlePTZResponse);
            }

            /// <summary>
            /// Copies the fields, sharing the same Callback delegate and VOOnvif object; with a
            /// null source every field keeps its initializer, so Callback stays null.
            /// </summary>
            public PTZRequest(PTZRequest ptzRequest)
            {
                if (ptzRequest == null)
                {
                    return;
                }

                RequestXML = ptzRequest.RequestXML;
                Operation = ptzRequest.Operation;
                Callback = ptzRequest.Callback;
                VOOnvif = ptzRequest.VOOnvif;
            }

            private void HandlePTZResponse(string id, object val, ValueOptions vo)
            {
                // A null tag is skipped; a tag of another type throws InvalidCastException.
                Action<string> callback = (Action<string>)vo.Tag;
                if (callback != null)
                {
                    callback(id);
                }
            }
        }

        public string MediaProfileToken
        {
            // Write-only; loads the profile's presets into the Presets parameter first, then reads
            // its PTZ configuration options to pick the move timeout.
            set
            {
                m_mediaProfileToken = value;
                AddPresetsToParams();
                SetConfigurationOptions();
            }
        }

        /// <summary>
        /// Largest velocities from the node's continuous spaces, used as 100% speed; they stay 1
        /// when the node is null.
        /// </summary>
        private decimal PanSpeedMax = 1;
        private decimal TiltSpeedMax = 1;
        private decimal ZoomSpeedMax = 1;
        private int m_ptzTimeout = DefaultPtzTimeout;
        private PTZParams m_ptzParams = new PTZParams();
        private object m_ptzLock = new object();
        private System.Timers.Timer m_continuousMoveTimer = null;
        /// <summary>
        /// Passed as the options tag on every send so the default response callback reaches
        /// FinishPTZRequest.
        /// </summary>
        private Action<string> m_ptzReqestFinished = null;

        public OnvifPtzController(OnvifDevice device, OnvifPtzNode ptzNode)
        {
            m_device = device;
            m_ptzNode = ptzNode;
            m_continuousMoveTimer = new System.Timers.Timer();
            m_continuousMoveTimer.Elapsed += new ElapsedEventHandler(ContinuousMoveTimer_Elapsed);

            // Capability flags reported through Parameters: only normalized moves are advertised.
            m_ptzParams.AddItem(new PTZParam("PTZNormalizedAvailable", "True"));
            m_ptzParams.AddItem(new PTZParam("PTZAbsoluteAvailable", "False"));
            m_ptzParams.AddItem(new PTZParam("FocusAvailable", "False"));
            m_ptzParams.AddItem(new PTZParam("IrisAvailable", "False"));

            if (m_ptzNode != null)
            {
                PanSpeedMax = GuardedConvert.ToDecimal(m_ptzNode.ContinuousPanTiltVelocitySpace.XRange.Max);
                TiltSpeedMax = GuardedConvert.ToDecimal(m_ptzNode.ContinuousPanTiltVelocitySpace.YRange.Max);
                ZoomSpeedMax = GuardedConvert.ToDecimal(m_ptzNode.ContinuousZoomVelocitySpace.XRange.Max);

                m_ptzParams.AddItem(new PTZParam("MaximumNumberOfPresets", m_ptzNode.MaximumNumberOfPresets.ToString()));
            }

            // Starts empty and is filled by AddPresetsToParams once a profile token is set.
            m_ptzParams.AddItem(new PTZParam("Presets", ""));
            m_ptzParams.AddItem(new PTZParam("AddRemovePresetsSupported", "True"));

            m_ptzReqestFinished = new Action<string>((id) =>
            {
                FinishPTZRequest(id);
            });
        }

        /// <summary>
        /// Only lowers m_ptzTimeout: the device maximum is used only when both min and max are
        /// given and it parses to 1..19, so a result of 10 sets 10 seconds, while 0 or 30 keeps 20.
        /// </summary>
        private void SetConfigurationOptions()
        {
            if (m_device.MediaProfiles != null)
            {
                Resources.Devices.OnvifDevice.OnvifMediaProfile profile = m_device.MediaProfiles.Get(m_mediaProfileToken);
                if (profile != null)
                {
                    m_options = m_device.GetPtzConfigurationOptions(profile.PTZToken);
                    if (m_options != null)
                    {
                        if ((!string.IsNullOrEmpty(m_options.PTZTimeoutMin)) && (!string.IsNullOrEmpty(m_options.PTZTimeoutMax)))
                        {
                            int ptzTimeout = OnvifTools.ParseTime(m_options.PTZTimeoutMax);
                            if ((ptzTimeout > 0) && (ptzTimeout < DefaultPtzTimeout))
                            {
                                m_ptzTimeout = ptzTimeout;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the presets, caches them in m_presets for the numeric preset calls, and writes
        /// them as name=token pairs joined by '|'. Unnamed presets get "Preset i" with i their
        /// 1-based position: [("Door","t1"),("","t2")] gives "Door=t1|Preset 2=t2". A null list
        /// leaves the value empty.
        /// </summary>
        private void AddPresetsToParams()
        {
            StringBuilder sbParamStr = new StringBuilder();
            m_presets = m_device.GetPtzPresets(m_mediaProfileToken);
            if (m_presets != null)
            {
                int i = 0;
                foreach (OnvifPtzPreset preset in m_presets)
                {
                    if (sbParamStr.Length > 0)
                    {
                        sbParamStr.Append("|");
                    }

                    i++;
                    string name = (!string.IsNullOrEmpty(preset.Name)) ? preset.Name : $"Preset {i}";
                    sbParamStr.Append(name + "=" + preset.Token);
                }
            }

            foreach (PTZParam p in m_ptzParams)
            {
                if (p.Name == "Presets")
                {
                    p.Value = sbParamStr.ToString();
                }
            }
        }

        /// <summary>
        /// Speeds are percentages of the node maxima with their sign kept: panSpeed 50 with
        /// PanSpeedMax 1 gives x=0.5, and -100 gives -1. Mode is not read.
        /// </summary>
        public void PTZ(int panSpeed, int tiltSpeed, int zoomSpeed, PTZModeEnum Mode)
        {
            // Stopped first so the timer cannot resend the previous move while this one is set up.
            m_continuousMoveTimer.Stop();

            decimal pan = PanSpeedMax * ((decimal)panSpeed / (decimal)100);
            decimal tilt = TiltSpeedMax * ((decimal)tiltSpeed / (decimal)100);
            decimal zoom = ZoomSpeedMax * ((decimal)zoomSpeed / (decimal)100);

            PTZRequest ptzRequest = new PTZRequest();

            // InvariantCulture keeps '.' as the decimal mark in the XML; the timeout is an ISO
            // 8601 duration such as PT20S.
            ptzRequest.RequestXML = $"<tptz:ProfileToken>{m_mediaProfileToken}</tptz:ProfileToken>" +
                $"<tptz:Velocity><tt:PanTilt x=\"{pan.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" y=\"{tilt.ToString(System.Globalization.CultureInfo.InvariantCulture)}\"/><tt:Zoom x=\"{zoom.ToString(System.Globalization.CultureInfo.InvariantCulture)}\"/></tptz:Velocity>" +
                $"<tptz:Timeout>PT{m_ptzTimeout}S</tptz:Timeout>";
            ptzRequest.Operation = "onvif:/PTZ/ContinuousMove";

            lock (m_ptzLock)
            {
                // All-zero speeds act as a stop: clearing the last move keeps the timer from
                // restarting motion.
                if ((pan == 0) && (tilt == 0) && (zoom == 0))
                {
                    m_ptzRequestLastPTZ = null;
                }
                else
                {
                    m_ptzRequestLastPTZ = new PTZRequest(ptzRequest);

                    // Resends one second before the device ends the move: 20 s gives 19000 ms, and
                    // 1 s gives 0, which is raised to the 1000 ms floor.
                    int msPauseMs = (m_ptzTimeout * 1000) - 1000;
                    if (msPauseMs < 1000)
                    {
                        msPauseMs = 1000;
                    }

                    m_continuousMoveTimer.Interval = msPauseMs;
                    m_continuousMoveTimer.Start();
                }
            }

            AddPTZRequest(ptzRequest);
        }

        /// <summary>
        /// Preset is 1-based, matching its position in m_presets; 0, negatives, numbers past the
        /// list or a list not yet loaded return without sending.
        /// </summary>
        public void GotoPreset(int Preset)
        {
            Preset--;
            OnvifPtzPreset ptzPreset = null;
            if ((m_presets == null) || (Preset < 0) || (Preset >= m_presets.Count))
            {
                return;
            }

            ptzPreset = m_presets[Preset];

            PTZRequest ptzRequest = new PTZRequest();

            ptzRequest.RequestXML = $"<tptz:ProfileToken>{m_mediaProfileToken}</tptz:ProfileToken>" +
                $"<tptz:PresetToken>{ptzPreset.Token}</tptz:PresetToken>";
            ptzRequest.Operation = "onvif:/PTZ/GotoPreset";

            AddPTZRequest(ptzRequest);
        }

        public void SetPreset(int Preset)
        {
            Preset--;
            OnvifPtzPreset ptzPreset = null;
            if ((m_presets == null) || (Preset < 0) || (Preset >= m_presets.Count))
            {
                return;
            }

            ptzPreset = m_presets[Preset];

            PTZRequest ptzRequest = new PTZRequest();

            // Saves the current position under an existing preset's name and token.
            ptzRequest.RequestXML = $"<tptz:ProfileToken>{m_mediaProfileToken}</tptz:ProfileToken><tptz:PresetName>{ptzPreset.Name}</tptz:PresetName>" +
                $"<tptz:PresetToken>{ptzPreset.Token}</tptz:PresetToken>";
            ptzRequest.Operation = "onvif:/PTZ/SetPreset";

            AddPTZRequest(ptzRequest);
        }

        public void GotoPreset(string presetToken)
        {
            PTZRequest ptzRequest = new PTZRequest();

            ptzRequest.RequestXML = $"<tptz:ProfileToken>{m_mediaProfileToken}</tptz:ProfileToken>" + $"<tptz:PresetToken>{presetToken}</tptz:PresetToken>";
            ptzRequest.Operation = "onvif:/PTZ/GotoPreset";

            AddPTZRequest(ptzRequest);
        }

        /// <summary>
        /// An empty presetToken leaves out PresetToken, so the device is asked to create a new
        /// preset; name goes into the XML as given.
        /// </summary>
        public void SetPreset(string presetToken, string name)
        {
            string setToken = "";
            if (!string.IsNullOrEmpty(presetToken))
            {
                setToken = string.Format("<tptz:PresetToken>{0}</tptz:PresetToken>", presetToken);
            }

            PTZRequest ptzRequest = new PTZRequest();

            ptzRequest.RequestXML = $"<tptz:ProfileToken>{m_mediaProfileToken}</tptz:ProfileToken>" + $"<tptz:PresetName>{name}</tptz:PresetName>" + setToken;
            ptzRequest.Operation = "onvif:/PTZ/SetPreset";

            AddPTZRequest(ptzRequest);
        }

        public void RemovePreset(string presetToken)
        {
            PTZRequest ptzRequest = new PTZRequest();

            ptzRequest.RequestXML = $"<tptz:ProfileToken>{m_mediaProfileToken}</tptz:ProfileToken>" + $"<tptz:PresetToken>{presetToken}</tptz:PresetToken>";
            ptzRequest.Operation = "onvif:/PTZ/RemovePreset";

            AddPTZRequest(ptzRequest);
        }

        public AuxCommands AuxCommands
        {
            get { return null; }
        }

        public bool IsControllable
        {
            get { return true; }
        }

        /// <summary>
        /// Truncates the decimal maximum: 1.0 gives 1 and 0.5 gives 0.
        /// </summary>
        public int MaxAbsolutePanSpeed
        {
            get { return (int)PanSpeedMax; }
        }

        public int MaxAbsoluteTiltSpeed
        {
            get { return (int)TiltSpeedMax; }
        }

        public int MinAbsolutePanSpeed
        {
            get { return (int)PanSpeedMax; }
        }

        public int MinAbsoluteTiltSpeed
        {
            get { return (int)TiltSpeedMax; }
        }

        public IGCACollection ModelNames
        {
            get { return null; }
        }

        /// <summary>
        /// The live list; AddPresetsToParams rewrites the Presets value in place.
        /// </summary>
        public Ixdalin.VideoSDK.Live.NameValuePairs Parameters
        {
            get { return m_ptzParams; }
        }

        public void Focus(int Speed)
        {
        }

        public void Iris(int Speed)
        {
        }

        public void SendData(byte[] Data, int DataLength)
        {
        }

        public void SendData2(ref byte[] pData, int DataLength)
        {
        }

        public void SetController(string ModelName, string XmlConfig, int ComPortNumber)
        {
        }

        /// <summary>
        /// Raised with ["Presets"] after presets are reloaded from the device.
        /// </summary>
        public delegate void ParametersChangedEvent(List<string> names);
        public event ParametersChangedEvent parametersChanged;

        /// <summary>
        /// Puts the request in the waiting slot, replacing any request not yet sent, then tries to
        /// send it. After a burst of calls, only the latest survives.
        /// </summary>
        private void AddPTZRequest(PTZRequest ptzRequest)
        {
            lock (m_ptzLock)
            {
                m_ptzRequestNew = ptzRequest;
                CheckSendPTZRequest();
            }
        }

        /// <summary>
        /// Sends the waiting request only when none is in flight. It moves the request to the
        /// in-flight slot and issues one async call whose options use
        /// DeviceManager.SynchronizingObject, the request's callback and m_ptzReqestFinished as
        /// tag.
        /// </summary>
        private void CheckSendPTZRequest()
        {
            if (m_ptzRequestInProcess != null)
            {
                return;
            }

            lock (m_ptzLock)
            {
                if (m_ptzRequestNew == null)
                {
                    return;
                }

                m_ptzRequestInProcess = m_ptzRequestNew;
                m_ptzRequestNew = null;
                List<DeviceValueRequest> valueRequests = new List<DeviceValueRequest>();
                ValueOptions vo = new VOOnvif(DeviceManager.SynchronizingObject, m_ptzRequestInProcess.Callback, m_ptzReqestFinished);
                valueRequests.Add(new DeviceValueRequest(m_ptzRequestInProcess.Operation, m_ptzRequestInProcess.RequestXML, vo));
                m_device.RequestAsync(valueRequests);
            }
        }

        /// <summary>
        /// Ends the in-flight request named by its operation id, then sends whatever waits. Monitor
        /// locks are re-entrant, so the nested AddPTZRequest and CheckSendPTZRequest calls on this
        /// thread do not block.
        /// </summary>
        private void FinishPTZRequest(string id)
        {
            lock (m_ptzLock)
            {
                m_ptzRequestInProcess = null;
                switch (id)
                {
                    // After a preset is saved or removed, the list is fetched again, and the reply
                    // goes to the device's SetPTZGetPresets. Returning skips the final send
                    // because AddPTZRequest already tried it.
                    case "onvif:/PTZ/SetPreset":
                    case "onvif:/PTZ/RemovePreset":
                        PTZRequest ptzRequest = new PTZRequest();
                        ptzRequest.RequestXML = $"<tptz:ProfileToken>{m_mediaProfileToken}</tptz:ProfileToken>";
                        ptzRequest.Operation = "onvif:/PTZ/GetPresets";
                        ptzRequest.Callback = new Device.ValueResponseEvent(m_device.SetPTZGetPresets);
                        ptzRequest.VOOnvif = new VOOnvif();
                        ptzRequest.VOOnvif.Params = new List<StringPairObject>();
                        ptzRequest.VOOnvif.Params.Add(new StringPairObject("ProfileToken", m_mediaProfileToken));
                        AddPTZRequest(ptzRequest);
                        return;
                    // Presets reloaded: the parameter is rebuilt and listeners are told that
                    // Presets changed.
                    case "onvif:/PTZ/GetPresets":
                        {
                            AddPresetsToParams();
                            List<string> names = new List<string>();
                            names.Add("Presets");
                            if (parametersChanged != null)
                            {
                                parametersChanged(names);
                            }
                        }

                        break;
                }

                CheckSendPTZRequest();
            }
        }

        /// <summary>
        /// Keep-alive for continuous moves: resends a copy of the last move and restarts the timer.
        /// It skips when another request is waiting or in flight, or after a stop, which leaves the
        /// timer stopped until the next PTZ call.
        /// </summary>
        private void ContinuousMoveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_continuousMoveTimer.Stop();

            lock (m_ptzLock)
            {
                if ((m_ptzRequestNew != null) || (m_ptzRequestInProcess != null) || (m_ptzRequestLastPTZ == null))
                {
                    return;
                }

                AddPTZRequest(new PTZRequest(m_ptzRequestLastPTZ));
                m_continuousMoveTimer.Start();
            }
        }
    }

    /// <summary>
    /// Minimal NameValuePairs list backing Parameters; items keep insertion order.
    /// </summary>
    public class PTZParams : Ixdalin.VideoSDK.Live.NameValuePairs
    {
        private List<NameValuePair> m_params = new List<NameValuePair>();

        /// <summary>
        /// Matches by reference: returns the stored item only when Index is that same object,
        /// otherwise null.
        /// </summary>
        public NameValuePair this[object Index]
        {
            get
            {
                foreach (NameValuePair param in m_params)
                {
                    if ((object)param == Index)
                    {
                        return param;
                    }
                }

                return null;
            }
        }

        public int Count
        {
            get { return m_params.Count; }
        }

        public void AddItem(Ixdalin.VideoSDK.Live.NameValuePair pNameValuePair)
        {
            m_params.Add(pNameValuePair);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_params.GetEnumerator();
        }
    }

    /// <summary>
    /// Mutable name-value entry; Value can be rewritten after the entry is added, as the Presets
    /// entry is.
    /// </summary>
    public class PTZParam : Ixdalin.VideoSDK.Live.NameValuePair
    {
        private string m_name = "";
        private string m_value = "";

        public PTZParam(string name, string value)
        {
            m_name = name;
            m_value = value;
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
