/*
 * Removes devices from a system configuration database and batches configuration writes, and
 * treats each step as done only when a matching database change event comes back. DeviceDestroyer
 * issues one remove per device and waits for the reply for that node's xpath.
 * DeviceDestroyerManager adjusts licences or passwords, starts destroyers in batches, and
 * re-checks after each completion and on a one-second timer whether the list is empty before
 * raising finished. SCAddRemoveItem queues xpath writes or removals, applies them on a worker
 * thread tagged with a per-instance object, and matches returning events against its pending
 * paths. SCAddRemoveItemsCollection keeps one SCAddRemoveItems per system data server config,
 * suspends the network scan while they run, and replies once every config has reported.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// Result holder whose success flag defaults to true, with an optional error message.
    /// </summary>
    public class DCEventArgs
    {
        public string ErrorMessage;
        public bool Success = true;

        public DCEventArgs(bool success = true, string errorMessage = null)
        {
            Success = success;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Removes one device node from a system configuration and raises finished once the database
    /// replies for that node's xpath, or at once with false when no configuration was given.
    /// </summary>
    public class DeviceDestroyer
    {
        public IDevice Device;
        string m_url = "";
        public string UrlID = "";

        private ISystemConfig m_systemConfig;
        private bool m_finished = false;
        private static string succesStr = "DeviceDestroyer: Removed device from the database: ";
        private static string failureStr = "DeviceDestroyer: Error remove device from the database: ";

        public event System.Action<DeviceDestroyer, bool> finished;

        #region Constructor

        public DeviceDestroyer(ISystemConfig systemConfig, IDevice device, SCDevice scDevice)
        {
            m_systemConfig = systemConfig;
            Device = device;

            if (scDevice == null)
            {
                scDevice = m_systemConfig.SCDeviceCollection.GetDeviceByUrlID(device.URL.ID);
            }

            if (scDevice != null)
            {
                m_url = "/system/devices/device[@id='" + scDevice.ID + "']";
            }
            // UrlID comes from the device URL, not from the node ID used in the xpath; it is used
            // to clear the password and in log lines.
            UrlID = device.URL.ID;
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// The reply handler is attached before RemoveValue, so a reply raised while the remove is
        /// in progress is not missed. A VRM device that is itself registered as a system data
        /// server also has its own configuration removed from SystemConfigCollection.
        /// </summary>
        public void Start()
        {
            if (m_systemConfig != null)
            {
                DeviceTools.CheckClearDevicePassword(UrlID, m_systemConfig, true);
                m_systemConfig.scDBChanged += new SystemConfig.SCDBChangedEvent(m_systemConfig_DBChanged);
                m_systemConfig.RemoveValue(m_url);

                if (Device.Type == DeviceType.VRM
                    && SystemConfigCollection.SystemDataServerDictionary.ContainsKey(Device.URL.ID))
                {
                    var vrmSystemConfig = SystemConfigCollection.GetByURL(Device.URL);
                    if (vrmSystemConfig != null)
                    {
                        SystemConfigCollection.Remove(vrmSystemConfig, true);
                    }
                }
            }
            else
            {
                // With no configuration there is nothing to remove, so the destroyer completes as
                // failed straight away; handlers attached to finished before Start see this
                // synchronously.
                SendFinishedEvent(false);
            }
        }

        /// <summary>
        /// Detaches the reply handler so later database events no longer reach this destroyer; the
        /// manager calls this when the destroyer finishes.
        /// </summary>
        public void DisconnectEvents()
        {
            if (m_systemConfig != null)
            {
                m_systemConfig.scDBChanged -= new SystemConfig.SCDBChangedEvent(m_systemConfig_DBChanged);
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Formats "configID|urlID" for log lines, with an empty config part when there is no
        /// configuration.
        /// </summary>
        private string IdToLog
        {
            get
            {
                string sysId = m_systemConfig != null ? m_systemConfig.ID : string.Empty;
                return string.Format("{0}|{1}", sysId, UrlID);
            }
        }

        /// <summary>
        /// m_finished is set before notifying, so the reply handler ignores any further reply for
        /// the same path.
        /// </summary>
        private void SendFinishedEvent(bool success)
        {
            m_finished = true;

            if (finished != null)
            {
                finished(this, success);
            }

            CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Debug, (success ? succesStr : failureStr) + IdToLog);
        }

        #endregion Private methods

        #region Event handling

        /// <summary>
        /// Both reply kinds complete the destroyer, but only when the reply's xpath equals the
        /// exact string built in the constructor and the destroyer has not finished yet; every
        /// other action is ignored.
        /// </summary>
        private void m_systemConfig_DBChanged(string srvID, SCDBChangedEventArgs e)
        {
            switch (e.Action)
            {
                case SCDBChangedEventArgs.ActionEn.ChangeReply:
                case SCDBChangedEventArgs.ActionEn.ChangeReplyO:
                    if (m_finished) return;

                    if (m_url == e.Xpath)
                    {
                        SendFinishedEvent(e.Success);
                    }
                    break;

                default:
                    break;
            }
        }

        #endregion Event handling
    }

    /// <summary>
    /// Runs a set of DeviceDestroyers in batches and raises finished with true only if no destroyer
    /// failed. m_deviceDestroyer holds the destroyers that have not finished yet and also serves as
    /// the lock for the batch state.
    /// </summary>
    public class DeviceDestroyerManager
    {
        public event System.Action<DeviceDestroyerManager, bool> finished;

        private ISystemConfig m_systemConfig;
        /// <summary>
        /// m_erroneousDevice decides the value passed to finished when the run completes.
        /// </summary>
        private int m_erroneousDevice = 0;
        private int m_successfullDevice = 0;
        private int m_remainingDevice = 0;
        private List<DeviceDestroyer> m_deviceDestroyer;
        /// <summary>
        /// Kept false while Start builds its state, so that an early completion cannot declare the
        /// run finished halfway through setup.
        /// </summary>
        private bool m_canExit = false;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms, so status
        /// checks can run at the same time as reply callbacks.
        /// </summary>
        private System.Timers.Timer m_checkDeviceRemoveStatusTimer = new System.Timers.Timer(1000);
        private bool m_showDialogs = true;

        #region constructor

        /// <summary>
        /// finishedAction is subscribed first. With a null configuration it is therefore invoked
        /// from inside the constructor with false, and neither the destroyer list nor the timer is
        /// set up.
        /// </summary>
        public DeviceDestroyerManager(List<KeyValuePair<IDevice, SCDevice>> devices, ISystemConfig systemConfig, System.Action<DeviceDestroyerManager, bool> finishedAction, bool showDialogs = true)
        {
            m_showDialogs = showDialogs;
            m_systemConfig = systemConfig;
            finished += finishedAction;

            if (m_systemConfig == null)
            {
                if (finished != null)
                {
                    finished(this, false);
                }
            }
            else
            {
                m_deviceDestroyer = new List<DeviceDestroyer>();
                lock (m_deviceDestroyer)
                {
                    foreach (KeyValuePair<IDevice, SCDevice> device in devices)
                    {
                        m_deviceDestroyer.Add(new DeviceDestroyer(m_systemConfig, device.Key, device.Value));
                    }
                }
                m_checkDeviceRemoveStatusTimer.Elapsed += m_checkDeviceRemoveStatusTimer_Elapsed;
            }
        }

        #endregion constructor

        #region public properties

        /// <summary>
        /// Returns a copy, so callers can iterate while finished destroyers are being removed from
        /// the live list.
        /// </summary>
        public List<DeviceDestroyer> Destroyers
        {
            get
            {
                return new List<DeviceDestroyer>(m_deviceDestroyer);
            }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Every destroyer is subscribed to OnDestroyDeviceFinished before the first batch starts.
        /// On a server config, all URL IDs are also passed to RemoveCompleteFromVrmDb under a
        /// single key, the configuration's ID.
        /// </summary>
        public void Start()
        {
            var isFileType = m_systemConfig.Type == SCDBType.File;

            m_canExit = false;
            var deviceLicenseLockStates = new List<GenericContainer2<string, string>>();

            lock (m_deviceDestroyer)
            {
                // Distinct() keeps a device that appears in several pairs from having its channels
                // released or its password cleared more than once.
                var devices = m_deviceDestroyer.Select(destroyer => destroyer.Device).Distinct();
                foreach (var dev in devices)
                {
                    // On a server config, the used VRM licence channels are reduced by the
                    // device's camera count; on a file config, the stored device password is
                    // cleared instead.
                    if (m_systemConfig.Type == SCDBType.Server)
                    {
                        (m_systemConfig as SystemConfigServer).VrmLicenseInformation.RemoveUsedChannels(dev.Camera.Count());
                    }
                    else if (isFileType)
                    {
                        DeviceTools.CheckClearDevicePassword(dev.URL.ID, m_systemConfig, true);
                    }
                }

                var dictDevices = new Dictionary<string, List<string>>();
                dictDevices.Add(m_systemConfig.ID, new List<string>());
                foreach (var devDes in m_deviceDestroyer)
                {
                    dictDevices[m_systemConfig.ID].Add(devDes.UrlID);
                    m_remainingDevice++;
                    devDes.finished += new Action<DeviceDestroyer, bool>(OnDestroyDeviceFinished);
                }

                if (m_systemConfig.Type == SCDBType.Server)
                {
                    Controls.DynLayout.SpecialControls.StorageManagement.StorageList.StorageDescriptor.RemoveCompleteFromVrmDb(dictDevices);
                }
            }

            // From here on CheckDeviceRemoveStatus may complete the run. The first batch is
            // started directly, and later batches start from status checks once the in-flight
            // count drops to zero.
            m_canExit = true;
            ProgressRemoveDevices();

            //Start the timer
            m_checkDeviceRemoveStatusTimer.Start();
        }

        #endregion public methods

        #region private

        /// <summary>
        /// Number of destroyers that have been started and have not yet reported; decremented in
        /// OnDestroyDeviceFinished.
        /// </summary>
        int m_deviceDestroyerContingentCount = 0;
        bool m_running = false;
        /// <summary>
        /// Starts the next batch from the head of the list. Finished destroyers are removed from
        /// the list, and a batch is only requested when none is in flight, so the head holds
        /// unstarted destroyers. With 0 in flight, nrItems starts at 50 and the pre-decrement lets
        /// 49 destroyers start before it reaches 0.
        /// </summary>
        private void ProgressRemoveDevices()
        {
            lock (m_deviceDestroyer)
            {
                // The monitor is re-entrant on one thread. A destroyer that finishes synchronously
                // inside dd.Start could reach this method again on the same thread, and m_running
                // stops that nested call from starting a second batch.
                if (m_running)
                {
                    return;
                }

                m_running = true;
                var nrItems = 50 - m_deviceDestroyerContingentCount;
                var tmp = new List<DeviceDestroyer>();
                foreach (var item in m_deviceDestroyer)
                {
                    if (--nrItems <= 0)
                    {
                        break;
                    }
                    m_deviceDestroyerContingentCount++;
                    tmp.Add(item);
                }
                // The destroyers are started while the lock is held, so completions on other
                // threads wait until the whole batch has been started.
                tmp.ForEach((dd) =>
                {
                    dd.Start();
                });

                m_running = false;
            }
        }

        /// <summary>
        /// Runs after each completion and on every timer tick. An empty list means every destroyer
        /// has reported, so the timer is stopped and finished is raised. Otherwise a new batch
        /// starts only when every destroyer of the previous batch has reported.
        /// </summary>
        private void CheckDeviceRemoveStatus()
        {
            if (!m_canExit)
            {
                return;
            }

            int remainingDevices = 0;
            lock (m_deviceDestroyer)
            {
                remainingDevices = m_deviceDestroyer.Count;
            }

            if (remainingDevices == 0)
            {
                //Stop the timer
                m_checkDeviceRemoveStatusTimer.Elapsed -= m_checkDeviceRemoveStatusTimer_Elapsed;
                m_checkDeviceRemoveStatusTimer.Stop();

                //Invoke the finished event
                if (finished != null)
                {
                    finished(this, (m_erroneousDevice == 0));
                }
            }
            else
            {
                if (m_deviceDestroyerContingentCount == 0)
                {
                    ProgressRemoveDevices();
                }
            }
        }

        /// <summary>
        /// Unhooks the destroyer from the database event and from this manager, so it cannot report
        /// again. The list removal and the in-flight decrement happen together under the lock that
        /// ProgressRemoveDevices uses.
        /// </summary>
        private void OnDestroyDeviceFinished(DeviceDestroyer dd, bool success)
        {
            dd.DisconnectEvents();
            dd.finished -= new Action<DeviceDestroyer, bool>(OnDestroyDeviceFinished);

            lock (m_deviceDestroyer)
            {
                m_deviceDestroyer.Remove(dd);
                m_deviceDestroyerContingentCount--;
            }

            if (success)
            {
                m_successfullDevice++;
            }
            else
            {
                m_erroneousDevice++;
            }
            m_remainingDevice--;

            CheckDeviceRemoveStatus();
        }

        /// <summary>
        /// Timer callback on a pool thread; it runs the same check that a completion runs.
        /// </summary>
        private void m_checkDeviceRemoveStatusTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            CheckDeviceRemoveStatus();
        }

        public bool ShowDialogs
        {
            get
            {
                return m_showDialogs;
            }
        }

        #endregion private
    }

    /// <summary>
    /// Batches writes and removals of configuration values by xpath and reports once the database
    /// has confirmed each one. Items are queued, then applied on a worker thread with ValueOptions
    /// tagged by m_transactionID. Each path stays in m_pathToBeSet until a matching reply arrives,
    /// and Results records success per confirmed path.
    /// </summary>
    public class SCAddRemoveItem
    {
        #region public delegates/events/eventhandlers
        internal event Action<object, bool> onDone;
        #endregion public delegates/events/eventhandlers

        #region protected members
        /// <summary>
        /// A null value in either queue means the path is removed instead of set.
        /// </summary>
        protected ConcurrentQueue<KeyValuePair<string, string>> m_items = new ConcurrentQueue<KeyValuePair<string, string>>();
        protected ConcurrentQueue<KeyValuePair<string, SecureString>> m_secureItems = new ConcurrentQueue<KeyValuePair<string, SecureString>>();
        protected ISystemConfig m_systemConfig;
        protected List<string> m_pathToBeSet = new List<string>();
        protected Thread m_workingThread;
        /// <summary>
        /// A new object for each instance. Replies are matched against it by reference, so an
        /// instance ignores confirmations for another instance's writes, even on the same path.
        /// </summary>
        protected object m_transactionID;
        #endregion protected members

        #region public constructor/destructore
        public Dictionary<string, bool> Results = new Dictionary<string, bool>();
        public SCAddRemoveItem(Action<object, bool> onFinish, ISystemConfig systemConfig, string path, string value)
            : this(onFinish, systemConfig)
        {
            SetItem(path, value);
        }

        /// <summary>
        /// With a null configuration it returns before subscribing onFinish or the database event,
        /// leaving m_systemConfig null.
        /// </summary>
        public SCAddRemoveItem(Action<object, bool> onFinish, ISystemConfig systemConfig)
        {
            if (systemConfig == null)
                return;

            if (onFinish != null)
            {
                this.onDone += onFinish;
            }

            m_systemConfig = systemConfig;
            m_systemConfig.scDBChanged += new SystemConfig.SCDBChangedEvent(m_systemConfig_DBChanged);
            m_transactionID = new object();

            m_workingThread = new Thread(this.Execute);
        }

        /// <summary>
        /// Detaches from the database event and drops the configuration; a later Execute then
        /// reports failure straight away.
        /// </summary>
        public void Dispose()
        {
            if (m_systemConfig != null)
            {
                m_systemConfig.scDBChanged -= new SystemConfig.SCDBChangedEvent(m_systemConfig_DBChanged);
                m_systemConfig = null;
            }
        }
        #endregion public constructor/destructore

        #region protected functions
        /// <summary>
        /// A path already in the plain queue keeps its first value; later calls for that path are
        /// ignored until the queue is drained or cleared.
        /// </summary>
        protected void SetItem(string path, string val = null)
        {
            var existingItems = m_items.ToArray();
            foreach (var existingItem in existingItems)
            {
                if (existingItem.Key == path)
                    return;
            }

            m_items.Enqueue(new KeyValuePair<string, string>(path, val));
        }

        /// <summary>
        /// Same first-value-wins rule, checked only against the secure queue.
        /// </summary>
        protected void SetItem(string path, SecureString val = null)
        {
            var existingItems = m_secureItems.ToArray();
            foreach (var existingItem in existingItems)
            {
                if (existingItem.Key == path)
                    return;
            }

            m_secureItems.Enqueue(new KeyValuePair<string, SecureString>(path, val));
        }

        /// <summary>
        /// Resets the instance for reuse: both queues are drained with TryDequeue, and pending
        /// paths and recorded results are emptied.
        /// </summary>
        protected void ClearItems()
        {
            while (m_items.TryDequeue(out var result)) { }
            while (m_secureItems.TryDequeue(out var resultSecure)) { }

            m_pathToBeSet.Clear();
            this.Results.Clear();
        }
        #endregion protected functions

        #region public methods
        /// <summary>
        /// fireAndRemove unsubscribes itself and nulls the captured variable, so once it has run
        /// the timeout finds null and skips it. If the timeout fires first, it invokes only this
        /// wrapper with false, not the other onDone subscribers.
        /// </summary>
        public void Start(Action continueWith)
        {
            if (continueWith != null)
            {
                // When all things gets to the server the response wont take any longer time then 200 ms per item.
                // At the worst case try to protect that we dont wait forever to give the application opportunity to handle when all things goes wrong.
                // This approach removes the need to add a timeout on ui and handling all the timers complexity.
                // The effect is we sacrify the option to handle network delays

                Action<object, bool> fireAndRemove = null;

                fireAndRemove = (object val, bool result) =>
                {
                    this.onDone -= fireAndRemove;
                    continueWith?.Invoke();
                    fireAndRemove = null;
                };

                // The timeout allows 200 ms per queued item, plain or secure. It is taken before the
                // thread drains the queues. For 3 items it is 600 ms.
                var tsk = Task.Delay((this.m_items.Count + this.m_secureItems.Count) * 200);
                tsk.ContinueWith((t) =>
                {
                    var handler = fireAndRemove;
                    if (handler != null && this.onDone.GetInvocationList().Contains(handler))
                    {
                        handler(this, false);
                    }
                });

                this.onDone += fireAndRemove;
            }
            this.Start();
        }

        /// <summary>
        /// A new thread is created on every call, so the instance can run again after ClearItems
        /// and new SetItem calls.
        /// </summary>
        public void Start()
        {
            this.m_workingThread = new Thread(this.Execute);
            this.m_workingThread.Start();
        }
        #endregion public methods


        #region private functions
        /// <summary>
        /// Runs on the worker thread. Each path is added to m_pathToBeSet before SetValue or
        /// RemoveValue is called, and removed again if the call returns false because no
        /// confirmation will follow. The reply handler takes the same lock, so replies arriving on
        /// other threads wait until every queued item has been submitted.
        /// </summary>
        private void Execute()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in m_items)
            {
                sb.AppendLine(item.Key);
            }
            foreach (var item in m_secureItems)
            {
                sb.AppendLine(item.Key);
            }

            // With no configuration, never set or disposed, every subscriber is told the batch
            // failed.
            if (m_systemConfig == null)
            {
                if (this.onDone != null)
                {
                    this.onDone(this, false);
                }

                return;
            }
            lock (this.m_pathToBeSet)
            {
                while (m_items.TryDequeue(out var kvp))
                {
                    m_pathToBeSet.Add(kvp.Key);
                    if (kvp.Value == null)
                    {
                        if (!m_systemConfig.RemoveValue(kvp.Key, GetValueOptions()))
                            m_pathToBeSet.Remove(kvp.Key);
                    }
                    else
                    {
                        if (!m_systemConfig.SetValue(kvp.Key, kvp.Value, GetValueOptions()))
                            m_pathToBeSet.Remove(kvp.Key);
                    }
                }

                while (m_secureItems.TryDequeue(out var kvpSecure))
                {
                    m_pathToBeSet.Add(kvpSecure.Key);
                    if (kvpSecure.Value == null)
                    {
                        if (!m_systemConfig.RemoveValue(kvpSecure.Key, GetValueOptions()))
                            m_pathToBeSet.Remove(kvpSecure.Key);
                    }
                    else
                    {
                        // The secure value is turned into plain text only inside the callback
                        // given to SecureStringTools.Use, and the write happens there.
                        SecureStringTools.Use(kvpSecure.Value, (plainText) =>
                        {
                            if (!m_systemConfig.SetValue(kvpSecure.Key, plainText, GetValueOptions()))
                                m_pathToBeSet.Remove(kvpSecure.Key);
                        });
                    }
                }

                // No path is pending if nothing was queued or every call returned false. Both
                // cases report true here, because no reply can complete them later.
                if (m_pathToBeSet.Count == 0)
                {
                    this.onDone?.Invoke(this, true);
                }
            }
        }
        private ValueOptions GetValueOptions()
        {
            return new ValueOptions() { Tag = m_transactionID };
        }

        /// <summary>
        /// Server configs confirm through ChangeReplyO, which carries the success flag and the
        /// options tag. Other configs raise only Changed, which is turned into a successful reply
        /// carrying this instance's own tag so that it passes the tag check.
        /// </summary>
        private void m_systemConfig_DBChanged(string srvID, SCDBChangedEventArgs e)
        {
            switch (e.Action)
            {
                case SCDBChangedEventArgs.ActionEn.Changed:
                    {
                        if (m_systemConfig.Type != SCDBType.Server)
                        {
                            m_systemConfig_dbChanged(srvID, e.Xpath);
                        }
                        break;
                    }

                case SCDBChangedEventArgs.ActionEn.ChangeReplyO:
                    {
                        if (m_systemConfig.Type == SCDBType.Server)
                        {
                            systemConfig_dbChangeReplyO(srvID, e.Xpath, e.Success, e.OTag);
                        }

                        break;
                    }
            }
        }

        private void m_systemConfig_dbChanged(string srvID, string xpath)
        {
            lock (m_pathToBeSet)
            {
                if (!m_pathToBeSet.Contains(xpath))
                    return;
            }
            systemConfig_dbChangeReplyO(srvID, xpath, true, new ValueOptions() { Tag = m_transactionID });
        }

        /// <summary>
        /// Ignores replies whose tag is not a ValueOptions holding this instance's m_transactionID,
        /// and paths that are not pending. Example: with paths A and B pending, A replies true and
        /// then B replies false; Results then holds A=true and B=false, and onDone gets false.
        /// </summary>
        private void systemConfig_dbChangeReplyO(string srvID, string xpath, bool success, object oTag)
        {
            if (oTag == null || !(oTag is ValueOptions) || (oTag as ValueOptions).Tag != this.m_transactionID)
                return;

            lock (this.m_pathToBeSet)
            {
                if (!m_pathToBeSet.Contains(xpath))
                    return;

                Results[xpath] = success;
                if (!success)
                {
                    Britetec.Util.Logger.LogInfo("SCAddRemoveItems.DBChangeReply: Read/Write error \"" + xpath + "\"");
                }

                m_pathToBeSet.Remove(xpath);
                if (m_items.Count == 0 && m_pathToBeSet.Count == 0)
                {
                    this.onDone?.Invoke(this, Results.All(kvp => kvp.Value == true));
                }
            }
        }

        #endregion private functions
    }

    /// <summary>
    /// Public wrapper over SCAddRemoveItem; ItemsCount counts items still queued and drops to zero
    /// as Execute drains the queues.
    /// </summary>
    public class SCAddRemoveItems : SCAddRemoveItem
    {
        public int ItemsCount => m_items.Count + m_secureItems.Count;

        public SCAddRemoveItems(Action<object, bool> onFinish, ISystemConfig systemConfig, string path, string value)
            : base(onFinish, systemConfig, path, value)
        {
        }
        public SCAddRemoveItems(Action<object, bool> onFinish, ISystemConfig systemConfig)
            : base(onFinish, systemConfig)
        {
        }

        public void Set(string path, string val = null)
        {
            SetItem(path, val);
        }

        public void SetSecure(string path, SecureString val)
        {
            SetItem(path, val);
        }

        public void Clear()
        {
            ClearItems();
        }
    }

    /// <summary>
    /// Runs one SCAddRemoveItems per system config and raises reply once after all have reported,
    /// with true only if none failed. m_failed stays set until Clear.
    /// </summary>
    public class SCAddRemoveItemsCollection
    {
        public delegate void ReplyDelegate(SCAddRemoveItemsCollection instance, bool success);
        public event ReplyDelegate reply;
        Dictionary<string, SCAddRemoveItems> m_addRemoveItems = new Dictionary<string, SCAddRemoveItems>();
        int m_completed = 0;
        bool m_failed = false;

        #region public constructor/destructore
        public SCAddRemoveItemsCollection()
        {
        }

        public void Dispose()
        {
            Clear();
            m_addRemoveItems.Clear();
        }
        #endregion public constructor/destructore

        #region public methods
        /// <summary>
        /// Rebuilds the per-config batches from SystemConfigCollection.SystemDataServerDictionary,
        /// keyed by config ID. Clear runs first on the existing batches and resets the counters.
        /// </summary>
        public void Init()
        {
            Clear();
            foreach (var scKeyValue in SystemConfigCollection.SystemDataServerDictionary)
            {
                m_addRemoveItems[scKeyValue.Value.ID] = new SCAddRemoveItems(this.AddRemoveItemsReply, scKeyValue.Value);
            }
        }
        public bool AddItemUpdateSCDeviceURL(string systemConfigID, IUrl url, SCDevice scDevice, IDevice device)
        {
            if (scDevice == null || device == null) return false;
            SCAddRemoveItems addRemoveItem = null;
            if (!m_addRemoveItems.TryGetValue(systemConfigID, out addRemoveItem))
                return false;

            if (SCUtil.CreateDeviceGUID(SystemConfigCollection.Get(systemConfigID), device))
            {
                scDevice.UpdatableURL.ParseSecureUrl(url.SecureURL);
                addRemoveItem.SetSecure("/system/devices/device[@id='" + scDevice.ID + "']/url", url.SecureURL);
            }
            else
            {
                scDevice.SetID(url.ID);
                scDevice.UpdatableURL.ParseSecureUrl(url.SecureURL);
                if (device.URL.ID == scDevice.ID)
                {
                    addRemoveItem.SetSecure("/system/devices/device[@id='" + scDevice.ID + "']/url", url.SecureURL);
                }
                else
                {
                    addRemoveItem.Set("/system/devices/device[@id='" + device.URL.ID + "']/@id", scDevice.ID);
                }
            }

            return true;
        }

        /// <summary>
        /// Queues the password as a secure item and the user as a plain item under the iSCSI node's
        /// xpath; a null password queues a removal of the password element.
        /// </summary>
        public bool AddItemUpdateIscsiCredentials(string systemConfigID, string user, SecureString password, SCiSCSI sciSCSI)
        {
            if (sciSCSI == null)
                return false;

            SCAddRemoveItems addRemoveItem = null;
            if (!m_addRemoveItems.TryGetValue(systemConfigID, out addRemoveItem))
                return false;

            addRemoveItem.SetSecure($"/system/storage/iscsi[@id='{sciSCSI.ID}']/password", password);
            addRemoveItem.Set($"/system/storage/iscsi[@id='{sciSCSI.ID}']/user", user);

            return true;
        }

        /// <summary>
        /// The network scan is suspended first and resumed only once the last reply has arrived.
        /// Batches with no items report success synchronously, so they count toward completion.
        /// Example: with three configs, one of them with items, the two empty ones bring
        /// m_completed to 2, and the worker's reply makes it 3, which equals Count and raises
        /// reply.
        /// </summary>
        public void Start()
        {
            NetworkScanRcpPlusDevices.Suspend();

            foreach (var addRemoveItem in m_addRemoveItems.Values)
            {
                if (addRemoveItem.ItemsCount > 0)
                {
                    addRemoveItem.Start();
                }
                else
                {
                    AddRemoveItemsReply(addRemoveItem, true);
                }
            }

            // With no configs at all, no reply would ever arrive, so the scan is resumed and reply
            // is raised here.
            if (m_addRemoveItems.Count == 0)
            {
                NetworkScanRcpPlusDevices.Resume();
                this.reply?.Invoke(this, !m_failed);
            }
        }
        #endregion public methods

        #region private functions
        /// <summary>
        /// Empties every batch's queues and results and resets the completion count and failure
        /// flag, so the next Start counts from zero.
        /// </summary>
        private void Clear()
        {
            foreach (var addRemoveItem in m_addRemoveItems)
            {
                addRemoveItem.Value.Clear();
            }
            m_completed = 0;
            m_failed = false;
        }
        private void AddRemoveItemsReply(object instance, bool success)
        {
            // A single failing config marks the whole run as failed.
            if (!success)
                m_failed = true;

            // The reply fires once every config has reported. m_completed is incremented
            // atomically, because replies come from worker and reply threads.
            if (Interlocked.Increment(ref m_completed) == m_addRemoveItems.Count)
            {
                NetworkScanRcpPlusDevices.Resume();

                if (this.reply != null)
                {
                    this.reply(this, !m_failed);
                }
            }
        }
        #endregion
    }
}
