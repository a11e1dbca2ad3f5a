/*
 * Hosts a settings object chosen by settings ID and tracks the ONVIF read and write requests sent
 * to the control's target devices, counting replies so that the settings object and the dynamic
 * control learn when a batch finishes. Init picks the IOnvifSettings. The LoadValues and
 * SaveValues overloads send requests and fix the expected counts. SetValue, ValueWritten and
 * RWError count arrivals and call CheckReceiveStatus or CheckSaveStatus. SaveValuesSequential
 * sends one request per device per round, starts the next round only when the current one is
 * answered, and reports the whole run as one saved or failed value at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;



using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Onvif;


namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Class OnvifBaseControl. 
    /// </summary>
    public class OnvifBaseControl
    {
        #region Classes
        public enum ControlsEn
        {
            DynTextBox,
            DynComboBox,
            DynCheckBox,
            DynIPBox,
            DynSpinBox,
            DynDateTimePicker,
            DynButton
        }

        /// <summary>
        /// Stage of a sequential save run; Running routes write replies to
        /// CheckSaveStatusSequentialRequest instead of CheckSaveStatus.
        /// </summary>
        public enum SequentialRequestStatusEn
        {
            None,
            Running,
            Done,
            Error
        }
        #endregion

        #region Attributes
        private string m_settingsID = "";
        private string m_mode = "";
        private OnvifBase m_iDynControl = null;
        private IOnvifSettings m_iOnvifSettings = null;
        private Dictionary<string, Label> m_labelByID = new Dictionary<string, Label>();
        /// <summary>
        /// Successful or handled read replies in the current batch, compared with
        /// m_valuesToReceive.
        /// </summary>
        private int m_receivedCount = 0;
        private int m_valuesToReceive = 0;
        /// <summary>
        /// Successful or handled write replies in the current batch, compared with m_valuesToSave.
        /// </summary>
        private int m_savedCount = 0;
        private int m_valuesToSave = 0;
        /// <summary>
        /// Unhandled failures in the current batch; shared by reads and writes and reset when a new
        /// batch starts.
        /// </summary>
        private int m_rwErrorCount = 0;
        /// <summary>
        /// False while a batch is being dispatched, so a reply arriving early cannot complete the
        /// batch before the expected count is final.
        /// </summary>
        private bool m_sendDone = false;
        /// <summary>
        /// Requests still to send per device in a sequential save; each round takes the first one
        /// off every list.
        /// </summary>
        private Dictionary<IDevice, List<DeviceValueRequest>> m_deviceValueSequentialSaveRequestByDevice = new Dictionary<IDevice, List<DeviceValueRequest>>();
        private SequentialRequestStatusEn m_sequentialRequestStatus = SequentialRequestStatusEn.None;
        /// <summary>
        /// Unhandled write failures across all rounds of a sequential run; decides between Done and
        /// Error at the end.
        /// </summary>
        private int m_sequentialRequestErrorCount = 0;
        #endregion

        #region Properties
        public string SettingsID
        {
            set
            {
                m_settingsID = value;
            }
        }
        public string Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }
        public OnvifBase IDynControl
        {
            get
            {
                return m_iDynControl;
            }
        }
        /// <summary>
        /// Returns the same object as IDynControl.
        /// </summary>
        public OnvifBase IControlManager
        {
            get
            {
                return m_iDynControl;
            }
        }

        /// <summary>
        /// Target devices of the parent resource view, read again on every access.
        /// </summary>
        public IEnumerable<IDevice> Devices
        {
            get
            {
                return m_iDynControl.Info.IDynParentControl.IResourceView.Targets.Devices;
            }
        }
        #endregion

        #region Ctor / Dtor
        public OnvifBaseControl(OnvifBase iDynControl)
        {
            this.m_iDynControl = iDynControl;
        }
        #endregion

        #region Public methodes

        private string tr(string text)
        {
            return Translator.Translate("OnvifBase", text);
        }

        /// <summary>
        /// Inits the Control, loads the settings-implementation
        /// </summary>
        public void Init()
        {
            // Factory lookup by settings ID. With no entry or a null result, m_iOnvifSettings
            // stays null, and the methods that check for null then skip the settings call.
            if (OnvifSettingsCollection.Control.ContainsKey(m_settingsID))
            {
                m_iOnvifSettings = OnvifSettingsCollection.Control[m_settingsID](this);
                if (null != m_iOnvifSettings)
                {
                    m_iOnvifSettings.Init();
                }
            }
        }

        /// <summary>
        /// Load the values for the Control.
        /// </summary>
        public void LoadValues()
        {
            // Reset runs first so counters from an earlier batch do not count toward this load.
            Reset();
            if (m_iOnvifSettings != null)
            {
                m_iOnvifSettings.LoadValues();
            }
        }

        /// <summary>
        /// Saves the values for the Control.
        /// </summary>
        public void SaveValues()
        {
            if (m_iOnvifSettings != null)
            {
                m_iOnvifSettings.SaveValues();
            }
        }

        /// <summary>
        /// Resets the Control.
        /// </summary>
        public void Reset()
        {
            if (m_iOnvifSettings != null)
            {
                m_iOnvifSettings.Reset();
            }
            // m_sendDone and the sequential-run state are not touched here.
            this.m_valuesToReceive = 0;
            this.m_savedCount = 0;
            this.m_valuesToSave = 0;
            this.m_rwErrorCount = 0;
            this.m_receivedCount = 0;
        }

        /// <summary>
        /// Sets the value to the Control.
        /// </summary>
        /// <param name="id">The id of the value.</param>
        /// <param name="val">The value.</param>
        /// <param name="vo">The options.</param>
        public void SetValue(string id, object val, ValueOptions vo)
        {
            // A reply without options is ignored and not counted.
            if (vo == null) return;

            if (m_iOnvifSettings != null)
                m_iOnvifSettings.SetValue(id, val, vo);
            // The value is counted after the settings object has taken it, so OnValuesReceived
            // runs only once every value of the batch is in.
            m_receivedCount++;
            CheckReceiveStatus();
        }

        /// <summary>
        /// Values the written.
        /// </summary>
        /// <param name="id">The id of the value.</param>
        /// <param name="vo">The options.</param>
        public void ValueWritten(string id, ValueOptions vo)
        {
            if (vo == null)
                return;

            // A reply carrying an error message is counted by RWError instead of as a saved value.
            if (!String.IsNullOrEmpty(vo.ErrorMessage))
            {
                RWError(id, vo);
                return;
            }
          
            if (m_iOnvifSettings != null)
                m_iOnvifSettings.ValueWritten(id, vo);
            m_savedCount++;
            // During a sequential run the count belongs to the current round only.
            if (m_sequentialRequestStatus == SequentialRequestStatusEn.Running)
            {
                CheckSaveStatusSequentialRequest();
                return;
            }
            CheckSaveStatus();
        }

        /// <summary>
        /// Returns the onvif data on error
        /// </summary>
        /// <param name="id"></param>
        /// <param name="vo"></param>
        public void RWError(string id, ValueOptions vo)
        {
            // The settings object may claim the error. A handled error counts like a success; an
            // unhandled one adds its message to the control and counts as an error. Example: a
            // load of 4 values with 3 arrivals and 1 unhandled error reaches 3 + 1 == 4 and is
            // reported as a failure.
            var handled = false;
            if (m_iOnvifSettings != null)
            {
                handled = m_iOnvifSettings.RWError(id, vo);
            }
            if (!handled)
            {
                if (vo.ErrorMessage.Length > 0)
                {
                    m_iDynControl.AddErrorMessage(vo.ErrorMessage);
                }
                m_rwErrorCount++;
            }
            else if (vo.IsReadOperation)
            {
                m_receivedCount++;
            }
            else
            {
                m_savedCount++;
            }
            if (vo.IsReadOperation)
            {
                CheckReceiveStatus();
            }
            else
            {
                if (m_sequentialRequestStatus == SequentialRequestStatusEn.Running)
                {
                    // Only unhandled errors mark the sequential run as failed.
                    if (!handled)
                    {
                        m_sequentialRequestErrorCount++;
                    }
                    CheckSaveStatusSequentialRequest();
                }
                else
                {
                    CheckSaveStatus();
                }
            }
        }

        /// <summary>
        /// Freezes the control.
        /// </summary>
        public void Freeze(bool on)
        {
            if (m_iOnvifSettings != null)
            {
                m_iOnvifSettings.Freeze(on);
            }
        }

        /// <summary>
        /// Determines whether [is valid data].
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>System.Boolean.</returns>
        public bool IsValidData(ref string message)
        {
            if (m_iOnvifSettings != null)
                return m_iOnvifSettings.IsValidData(ref message);
            return true;
        }

        /// <summary>
        /// Sets the value changed.
        /// </summary>
        /// <param name="changed">if set to <c>true</c> [changed].</param>
        public void SetValueChanged(bool changed)
        {
            m_iDynControl.IsValueChanged = changed;
            if (!changed)
            {
                // Only the false case touches the button, disabling it; true leaves its state
                // alone.
                m_iDynControl.Info.IDynParentControl.ButtonSetEnabled = changed;
            }
        }

        #region User methods

        /// <summary>
        /// The same paths go to every device, so the expected count is paths × devices. Example: 3
        /// paths and 2 devices expect 6 replies.
        /// </summary>
        public void LoadValues(List<string> pathList)
        {
            m_sendDone = false;
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            m_rwErrorCount = 0;
            List<DeviceValueRequest> requestList = new List<DeviceValueRequest>();
            foreach (string path in pathList)
            {
                requestList.Add(new DeviceValueRequest(path, m_iDynControl.GetValueOptions()));
            }

            m_valuesToReceive = requestList.Count * Devices.Count();
            // m_sendDone stays false until this call returns, so completion checks made by replies
            // before then do not finish the batch.
            OnvifRequest.RequestInOwnThread(requestList, Devices);

            m_sendDone = true;
        }

        /// <summary>
        /// Each device gets its own list, and the expected count is the sum of the list lengths;
        /// requests without options get the control's default options.
        /// </summary>
        public void LoadValues(Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice)
        {
            m_sendDone = false;
            m_receivedCount = 0;
            m_valuesToReceive = 0;
            m_rwErrorCount = 0;

            foreach (var kvp in deviceValueRequestByDevice)
            {
                List<DeviceValueRequest> deviceValueRequestList = kvp.Value;
                foreach (DeviceValueRequest deviceValueRequest in deviceValueRequestList)
                {
                    if (deviceValueRequest.ValueOptions == null)
                        deviceValueRequest.ValueOptions = m_iDynControl.GetValueOptions();
                }

                m_valuesToReceive += deviceValueRequestList.Count;
                kvp.Key.RequestAsync(deviceValueRequestList);
            }

            m_sendDone = true;
        }

        public void SaveValue(DeviceValueRequest request)
        {
            SaveValues(new List<DeviceValueRequest>() {
                request
            });
        }
        /// <summary>
        /// Nothing is sent when the target device list is null.
        /// </summary>
        public void SaveValues(List<DeviceValueRequest> requestList)
        {
            if (m_iDynControl.Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return;
            }

            m_sendDone = false;
            m_savedCount = 0;
            m_valuesToSave = 0;
            m_rwErrorCount = 0;
            foreach (DeviceValueRequest dvr in requestList)
            {
                // Each request gets a new options object built from its existing one (kept as
                // VOOnvif where it was), so the write flag below is set on that new object.
                if (dvr.ValueOptions is VOOnvif)
                {
                    dvr.ValueOptions = new VOOnvif(dvr.ValueOptions as VOOnvif);
                }
                else if (dvr.ValueOptions != null)
                {
                    dvr.ValueOptions = new ValueOptions(dvr.ValueOptions);
                }
                else
                {
                    dvr.ValueOptions = m_iDynControl.GetValueOptions();
                }
                // Marking these as writes makes RWError route their failures to the save counters.
                dvr.ValueOptions.IsReadOperation = false;
            }

            // As in the read overload, the expected count is requests × devices.
            m_valuesToSave = requestList.Count * Devices.Count();
            OnvifRequest.RequestInOwnThread(requestList, Devices);

            m_sendDone = true;
        }

        public void SaveValues(Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice)
        {
            m_sendDone = false;
            m_savedCount = 0;
            m_valuesToSave = 0;
            m_rwErrorCount = 0;

            foreach (var kvp in deviceValueRequestByDevice)
            {
                List<DeviceValueRequest> deviceValueRequestList = kvp.Value;
                foreach (DeviceValueRequest deviceValueRequest in deviceValueRequestList)
                {
                    if (deviceValueRequest.ValueOptions == null)
                        deviceValueRequest.ValueOptions = m_iDynControl.GetValueOptions();
                }

                m_valuesToSave += deviceValueRequestList.Count;
                kvp.Key.RequestAsync(deviceValueRequestList);
            }

            m_sendDone = true;
        }

        /// <summary>
        /// The dictionary is held by reference and its lists are emptied as requests go out, so the
        /// caller's lists change during the run.
        /// </summary>
        public void SaveValuesSequential(Dictionary<IDevice, List<DeviceValueRequest>> deviceValueRequestByDevice)
        {
            this.m_sequentialRequestErrorCount = 0;
            this.m_sequentialRequestStatus = SequentialRequestStatusEn.Running;
            this.m_deviceValueSequentialSaveRequestByDevice = deviceValueRequestByDevice;
            SaveNextValuesSequential();
        }
        /// <summary>
        /// Each round sends the first remaining request of every device, so devices run in parallel
        /// while each device's requests go one at a time. Example: A holds [a1, a2] and B holds
        /// [b1]. Round 1 sends a1 and b1 and removes B; round 2 sends a2 and removes A; the
        /// dictionary is then empty.
        /// </summary>
        private void SaveNextValuesSequential()
        {
            this.m_sendDone = false;
            this.m_savedCount = 0;
            this.m_valuesToSave = 0;
            this.m_rwErrorCount = 0;

            List<IDevice> devicesToRemove = new List<IDevice>();
            foreach (KeyValuePair<IDevice, List<DeviceValueRequest>> kvp in m_deviceValueSequentialSaveRequestByDevice)
            {
                if (kvp.Value.Count == 0)
                {
                    devicesToRemove.Add(kvp.Key);
                    continue;
                }
                DeviceValueRequest dvr = kvp.Value[0];
                // The request's options are always replaced with fresh ones from the control.
                dvr.ValueOptions = m_iDynControl.GetValueOptions();
                kvp.Value.Remove(dvr);
                if (kvp.Value.Count == 0)
                {
                    devicesToRemove.Add(kvp.Key);
                }
                List<DeviceValueRequest> dvrl = new List<DeviceValueRequest>();
                dvrl.Add(dvr);
                this.m_valuesToSave++;
                kvp.Key.RequestAsync(dvrl); 
            }
            // Removal waits until after the loop because the dictionary cannot change while it is
            // being enumerated.
            foreach (IDevice dev in devicesToRemove)
            {
                m_deviceValueSequentialSaveRequestByDevice.Remove(dev);
            }
            // While requests are still outstanding, their replies drive the next step; if nothing
            // was sent or all have already been answered, the check runs here instead.
            if (this.m_valuesToSave > 0 && this.m_savedCount + this.m_rwErrorCount < this.m_valuesToSave)
            {
                m_sendDone = true;
                return;
            }
            m_sendDone = true;
            CheckSaveStatusSequentialRequest();

        }

        /// <summary>
        /// On full success the settings object is told inside a window-update lock, and the control
        /// raises its received event if OnValuesReceived returns true. When unhandled errors fill
        /// the rest of the count, failure is reported and ReadWriteError is set. A batch expecting
        /// zero values never completes.
        /// </summary>
        public void CheckReceiveStatus()
        {
            if (m_valuesToReceive == 0)
            {
                return;
            }

            if (m_sendDone && m_receivedCount == m_valuesToReceive)
            {
                if (this.m_iDynControl.Info.IDynParentControl != null &&
                    m_iDynControl.Info.IDynParentControl.DynTabControl != null)
                {
                    m_iDynControl.Info.IDynParentControl.DynTabControl.LockWindowUpdate();
                }
                if (m_iOnvifSettings.OnValuesReceived(true))
                {
                    m_iDynControl.SendEventValueReceived();
                }
                if (this.m_iDynControl.Info.IDynParentControl != null &&
                    m_iDynControl.Info.IDynParentControl.DynTabControl != null)
                {
                    m_iDynControl.Info.IDynParentControl.DynTabControl.UnLockWindowUpdate();
                }
            }
            else if (m_sendDone && m_receivedCount + m_rwErrorCount == m_valuesToReceive)
            {
                m_iOnvifSettings.OnValuesReceived(false);
                m_iDynControl.ReadWriteError = true;
            }
        }

        /// <summary>
        /// Same completion rule as reads: all saved gives success and the saved event; saved plus
        /// unhandled errors reaching the total gives failure and sets ReadWriteError.
        /// </summary>
        public void CheckSaveStatus()
        {
            if (m_valuesToSave == 0)
            {
                return;
            }

            if (m_sendDone && m_savedCount == m_valuesToSave)
            {
                m_iOnvifSettings.OnValuesSaved(true);
                m_iDynControl.SendEventValueSaved();
            }
            else if (m_sendDone && m_savedCount + m_rwErrorCount == m_valuesToSave)
            {
                m_iOnvifSettings.OnValuesSaved(false);
                m_iDynControl.ReadWriteError = true;
            }
        }
        public void CheckSaveStatusSequentialRequest()
        {
            if (m_sequentialRequestStatus != SequentialRequestStatusEn.Running)
            {
                return;
            }

            // Waits until every request of the current round has been answered.
            if (!m_sendDone || m_savedCount + m_rwErrorCount < m_valuesToSave)
            {
                return;
            }

            // With nothing left, the counters are reshaped into a one-value batch so
            // CheckSaveStatus reports the whole run once: savedCount 1 on success or rwErrorCount
            // 1 on failure, matching its two branches.
            if (m_deviceValueSequentialSaveRequestByDevice.Count == 0)
            {
                this.m_valuesToSave = 1;
                if (this.m_sequentialRequestErrorCount > 0)
                {
                    this.m_sequentialRequestStatus = SequentialRequestStatusEn.Error;
                    this.m_savedCount = 0;
                    this.m_rwErrorCount = 1;
                }
                else
                {
                    this.m_sequentialRequestStatus = SequentialRequestStatusEn.Done;
                    this.m_savedCount = 1;
                    this.m_rwErrorCount = 0;
                }
                CheckSaveStatus();
            }
            else
            {
                // Requests remain, so the next round is sent.
                SaveNextValuesSequential();
            }
        }
        #endregion

        public void OnValueChanged(IDynControl idc, string key = null)
        {
            if (m_iOnvifSettings != null)
            {
                m_iOnvifSettings.OnValueChanged(idc, key);
            }
        }

        public void IndexControlIndexChanged(IDynControl iDynControl, ValueChangedAction action, CancelEventArgs cancelEventArgs)
        {
            if (m_iOnvifSettings != null)
            {
                m_iOnvifSettings.IndexControlIndexChanged(iDynControl, action, cancelEventArgs);
            }
        }

        public void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            this.m_iOnvifSettings.RegisterControl(iDynControl, attibuteName, key);
        }

        public void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
        {
            m_iOnvifSettings.DeregisterControl(iDynControl, attibuteName, key);
        }
        #endregion
    }
}
