/*
 * Keeps the application's shared registry of devices and routes their events and initial-value
 * loading. Devices are stored in one master list plus five DeviceDictionary indexes, keyed by IP
 * address, MAC address, URL ID, full URL and domain name, and these are kept in step on add,
 * remove, URL change and MAC change. Device events are re-raised as static events, most of them
 * marshalled onto the GUI through SynchronizingObject. Initial-value requests are grouped into
 * tasks that run on a private delegate queue and end either when every device has answered or when
 * a one-second countdown runs out. Init must run before Remove, Replace, the marshalled event
 * handlers or AddDeviceToCheckDatabase, because they use the synchronizing object and timers it
 * creates.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public class DeviceManager
    {
        public delegate void DeviceAddedEvent(IDevice[] devices);
        public delegate void DeviceRemovedEvent(IDevice[] devices);
        public delegate void DeviceIsOnlineEvent(IDevice device);
        public delegate void StatusChangedEvent(IDevice device, DeviceStatus status);
        public delegate void DevicePropertyChangedEvent(IDevice device, DBProperty property);
        public delegate void DeviceCameraPropertyChangedEvent(Camera camera, DBProperty property);
        public delegate void ValueResponseEvent(string id, object val, ValueOptions vo);
        public delegate void InitialValuesReceivedEvent(bool succeeded);
        public delegate void FirmwareUploadStatusChangedEvent(IDevice device, FirmwareUploadStatusEn status);
        public delegate void FirmwareUploadProgressEvent(IDevice device, int val);
        /// <summary>
        /// These static events are raised from the thread that calls the matching method; Remove,
        /// Replace and the status, property and camera handlers first marshal through
        /// SynchronizingObject, while deviceIsOnline fires on the device's own thread.
        /// </summary>
        public static event DeviceAddedEvent deviceAdded;
        public static event DeviceRemovedEvent deviceRemoved;
        public static event DeviceIsOnlineEvent deviceIsOnline;
        public static event StatusChangedEvent statusChanged;
        public static event DevicePropertyChangedEvent devicePropertyChanged;
        public static event DeviceCameraPropertyChangedEvent deviceCameraPropertyChanged;
        public static event Action<IDevice, IDevice> deviceReplaced;
        #region private members

        /// <summary>
        /// Queue that runs initial-value work. The public LoadInitialValues posts tasks onto it,
        /// InitialValuesReceived re-posts itself onto it, and the task timer is marshalled onto it,
        /// so the task list is used from this one queue.
        /// </summary>
        static Sanford.Threading.DelegateQueue m_initialValuesQueue = new Sanford.Threading.DelegateQueue(typeof(DeviceManager).FullName);

        /// <summary>
        /// Master list of registered devices; its own lock also guards index updates in Add,
        /// Remove, URLChanged and Shutdown.
        /// </summary>
        private static List<IDevice> m_devices = new List<IDevice>();
        private static DeviceDictionary m_deviceByIpAddress = new DeviceDictionary();
        /// <summary>
        /// MAC keys are matched case-insensitively here, while the other indexes compare keys
        /// exactly.
        /// </summary>
        private static DeviceDictionary m_deviceByMacAddress = new DeviceDictionary(StringComparer.OrdinalIgnoreCase);
        private static DeviceDictionary m_deviceByUrlID = new DeviceDictionary();
        private static DeviceDictionary m_deviceByUrl = new DeviceDictionary();
        private static DeviceDictionary m_deviceByDomainName = new DeviceDictionary();

        private static bool m_shutdown = false;

        /// <summary>
        /// Devices waiting for a SystemConfigCollection.CheckDatabase call; drained in batches by
        /// DeviceToCheckDatabaseTimerElapsed.
        /// </summary>
        private static ConcurrentQueue<IDevice> m_deviceToCheckDatabase = new ConcurrentQueue<IDevice>();
        private static System.Timers.Timer m_deviceToCheckDatabaseTimer;
        /// <summary>
        /// Set while a batch is being processed so that an overlapping Elapsed call returns at once
        /// instead of draining the queue twice.
        /// </summary>
        private static bool m_deviceToCheckDatabaseTimerActive = false;

        private static System.Timers.Timer m_loadInitialValuesTaskTimer;
        /// <summary>
        /// Thread that reloads the device views after ReloadInitialValues completes; a new one
        /// replaces any that is still running.
        /// </summary>
        private static Thread m_reloadGUIThread = null;

        /// <summary>
        /// One request to load initial values for a set of devices. It counts answers and counts
        /// down a timeout in timer ticks of one second.
        /// </summary>
        private class LoadInitialValuesTask
        {
            /// <summary>
            /// Per-device answer state: 0 while waiting, 1 on success, -1 on failure.
            /// </summary>
            public class Status
            {
                public int Value;
                public Status(int status)
                {
                    Value = status;
                }
            }
            public LoadInitialValuesMode Mode;
            public Dictionary<IDevice, Status> Devices = new Dictionary<IDevice, Status>();
            /// <summary>
            /// Incremented once per device when its answer first arrives, or at once for devices
            /// skipped in NewDevicesOlny mode.
            /// </summary>
            public int ReceivedCount;
            public DeviceManager.InitialValuesReceivedEvent onTaskFinished;
            public Action progressAction;
            /// <summary>
            /// Remaining one-second ticks before LoadInitialValuesTaskTimerElapsed gives up; 7
            /// unless the constructor raises it.
            /// </summary>
            public int Timeout = 7;
            public bool Done
            {
                // With no devices this is 0 == 0, so an empty task is done as soon as
                // LoadInitialValues looks at it.
                get { return ReceivedCount == Devices.Count; }
            }
            public bool Succeeded
            {
                get
                {
                    // Only a device that answered with success (1) counts; a pending (0) or failed
                    // (-1) device makes the whole task unsuccessful, and an empty task succeeds.
                    foreach (var status in Devices)
                    {
                        if (status.Value.Value <= 0)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }
            public ISynchronizeInvoke InitialValuesQueue
            {
                get { return m_initialValuesQueue; }
            }

            /// <summary>
            /// Collects the devices without duplicates and picks a timeout from their kind and
            /// number.
            /// </summary>
            public LoadInitialValuesTask(IEnumerable<IDevice> devices, LoadInitialValuesMode mode, DeviceManager.InitialValuesReceivedEvent onTaskFinished = null, Action progress = null)
            {
                foreach (var device in devices)
                {
                    // A device whose URL ID equals this literal is never added to the task, so it
                    // neither delays nor fails the result.
                    if (device.URL.ID == "192.168.0.1")
                    {
                        continue;
                    }
                    if (!Devices.ContainsKey(device))
                    {
                        Devices.Add(device, new Status(0));
                    }
                }
                var count = Devices.Count;
                // These two checks run over the input sequence, including devices skipped above,
                // while count covers only the devices that were kept.
                var hasRemoters = devices.Any(d => d is OnvifDevice);
                var hasCBSes = devices.Any(d => d.IsCBSDevice);

                // CBS devices take precedence: any CBS device gives 30 ticks even if ONVIF devices
                // are also present; ONVIF alone gives 15.
                if (hasCBSes)
                {
                    this.Timeout = 30;
                }
                else if (hasRemoters)
                {
                    this.Timeout = 15;
                }
                // Scales the timeout per started thousand devices. Example: 2500 kept devices with
                // a CBS device gives 30 * (2500 / 1000 + 1) = 30 * 3 = 90 ticks, about 90 seconds.
                if (count > 1000)
                {
                    this.Timeout *= (count / 1000) + 1;
                }
                Mode = mode;
                this.progressAction = progress;
                this.onTaskFinished = onTaskFinished;

            }
        }

        /// <summary>
        /// Open tasks; added to in LoadInitialValues, and removed from in
        /// OnLoadInitialValueTaskCompleted, both on the initial-values queue.
        /// </summary>
        private static List<LoadInitialValuesTask> m_loadInitialValuesTask = new List<LoadInitialValuesTask>();

        #endregion

        /// <summary>
        /// Simple holder that bundles a response ID, value and its ValueOptions.
        /// </summary>
        public class QueueResponseParams
        {
            public string ID;
            public Object Value;
            public ValueOptions vo;

            public QueueResponseParams(string _id, Object _val, ValueOptions _vo)
            {
                ID = _id;
                Value = _val;
                vo = _vo;
            }
        }

        /// <summary>
        /// Reading or writing this field directly skips the SynchronizeInvoke wrapper that the
        /// property setter adds.
        /// </summary>
        public static ISynchronizeInvoke m_synchronizingObject;
        public static ISynchronizeInvoke SynchronizingObject
        {
            get { return m_synchronizingObject; }
            // Every assignment wraps the given object in a new SynchronizeInvoke, so a form passed
            // here can take calls before its window handle exists.
            set
            {
                m_synchronizingObject = new SynchronizeInvoke(value);
            }
        }

        // Get Java like thread sync by using SynchronizingObject property
        private class SynchronizeInvoke : ISynchronizeInvoke
        {
            /// <summary>
            /// The wrapped target; all calls pass straight to it once the workaround is no longer
            /// needed.
            /// </summary>
            private ISynchronizeInvoke m_internal;
            public bool InvokeRequired => m_internal.InvokeRequired;
            private System.Collections.Concurrent.ConcurrentQueue<Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult> m_queue = new System.Collections.Concurrent.ConcurrentQueue<Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult>();
            public SynchronizeInvoke(ISynchronizeInvoke @internal)
            {
                m_internal = @internal;
                // Hooks HandleCreated only when the target is a form control that has no handle
                // yet, so queued calls are run once the handle appears.
                if (@internal is System.Windows.Forms.Control && !(@internal as System.Windows.Forms.Control).IsHandleCreated)
                {
                    (@internal as System.Windows.Forms.Control).HandleCreated
                        += new EventHandler(SynchronizeInvoke_HandleCreated);
                }
            }

            bool UseWorkaround
            {
                // True while the wrapped control still has no handle; then calls are held in
                // m_queue rather than sent to the control.
                get { return m_internal is System.Windows.Forms.Control && !(m_internal as System.Windows.Forms.Control).IsHandleCreated; }
            }

            /// <summary>
            /// Runs every call queued before the handle existed, in the order they were queued, on
            /// the thread that raises HandleCreated.
            /// </summary>
            void SynchronizeInvoke_HandleCreated(object sender, EventArgs e)
            {
                Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult r;
                while (m_queue.TryDequeue(out r))
                {
                    r.Invoke();
                }
            }
            /// <summary>
            /// Without a handle the call is queued and its result returned unfinished; otherwise it
            /// is passed to the control's BeginInvoke.
            /// </summary>
            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                if (UseWorkaround)
                {
                    var asyncResult = new Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult(this, method, args, false, Sanford.Threading.DelegateQueue.NotificationType.None);
                    m_queue.Enqueue(asyncResult);
                    return asyncResult;
                }
                else
                    return m_internal.BeginInvoke(method, args);
            }
            /// <summary>
            /// Results created by this wrapper are waited on here and any exception the call threw
            /// is rethrown; a result owned by another wrapper causes an ArgumentException.
            /// </summary>
            public object EndInvoke(IAsyncResult result)
            {
                if (result is Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult)
                {
                    if (((Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult)result).Owner != this)
                    {
                        throw new ArgumentException();
                    }
                    Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult workaroundResult = (Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult)result;
                    workaroundResult.AsyncWaitHandle.WaitOne();
                    if (workaroundResult.Error != null)
                        throw workaroundResult.Error;
                    else
                        return workaroundResult.ReturnValue;
                }
                else
                    return m_internal.EndInvoke(result);
            }
            /// <summary>
            /// Without a handle this queues the call and then blocks in EndInvoke until
            /// HandleCreated runs it, so the caller waits until the control gets a handle.
            /// </summary>
            public object Invoke(Delegate method, object[] args)
            {
                if (UseWorkaround)
                {
                    var asyncResult = new Sanford.Threading.DelegateQueue.DelegateQueueAsyncResult(this, method, args, false, Sanford.Threading.DelegateQueue.NotificationType.None);
                    m_queue.Enqueue(asyncResult);
                    return EndInvoke(asyncResult);
                }
                else
                    return m_internal.Invoke(method, args);
            }
        }

        #region Device(s) to the collectioningDevice(s) to the collection


        public static IEnumerable<IDevice> Devices
        {
            get
            {
                // The copy is taken under the lock, so callers can enumerate it while devices are
                // added or removed.
                var devices = new List<IDevice>();
                // make a shallow copy to prevent
                // race conditions (File > New Device).
                lock (m_devices)
                {
                    foreach (var dev in m_devices)
                    {
                        devices.Add(dev);
                    }
                }
                return devices;
            }
        }

        // force event DeviceAdded to called only in the main thread (synchronized with GUI)
        private static bool m_collectDevicesInsteadOfSendDeviceAddedEvent = false;
        /// <summary>
        /// When true, Add stores new devices in m_deviceAddedList instead of raising deviceAdded;
        /// SendEventsDeviceAdded later raises one event for all of them.
        /// </summary>
        public static bool CollectDevicesInsteadOfSendDeviceAddedEvent 
        { 
            get => m_collectDevicesInsteadOfSendDeviceAddedEvent;
            set => m_collectDevicesInsteadOfSendDeviceAddedEvent = value;
        }

        private static List<IDevice> m_deviceAddedList = new List<IDevice>();

        /// <summary>
        /// Registers shutdown on both application exit and process exit; whichever comes first
        /// tears down the static state.
        /// </summary>
        public DeviceManager()
        {
            System.Windows.Forms.Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(Application_ApplicationExit);
        }

        void Application_ApplicationExit(object sender, EventArgs e)
        {
            Shutdown = true;
        }

        /// <summary>
        /// Sets the GUI synchronizer and starts the repeating one-second task timer; the
        /// database-check timer is only created here and is started later by
        /// AddDeviceToCheckDatabase.
        /// </summary>
        public static void Init(ISynchronizeInvoke syncObject)
        {
            SystemConfigCollection.scDBChanged += SystemConfigCollection_DBChanged;
            SynchronizingObject = syncObject;

            // loading initial values for device
            m_loadInitialValuesTaskTimer = new System.Timers.Timer();
            m_loadInitialValuesTaskTimer.Interval = 1000;
            m_loadInitialValuesTaskTimer.AutoReset = true;
            m_loadInitialValuesTaskTimer.Elapsed += new System.Timers.ElapsedEventHandler(LoadInitialValuesTaskTimerElapsed);
            m_loadInitialValuesTaskTimer.Start();
            m_loadInitialValuesTaskTimer.SynchronizingObject = (ISynchronizeInvoke)m_initialValuesQueue;

            // One-shot timer: each run decides for itself whether to start again, based on what is
            // left in the queue.
            m_deviceToCheckDatabaseTimer = new System.Timers.Timer();
            m_deviceToCheckDatabaseTimer.Interval = 1000;
            m_deviceToCheckDatabaseTimer.AutoReset = false;
            m_deviceToCheckDatabaseTimer.Elapsed += new System.Timers.ElapsedEventHandler(DeviceToCheckDatabaseTimerElapsed);
        }

        public static bool Shutdown
        {   
            get
            {
                return m_shutdown;
            }
            // Any assignment sets the flag to true and runs the teardown; the value assigned is
            // not used.
            set
            {
                m_shutdown = true;
                // Each device is detached from the manager's handlers before being disconnected
                // and disposed, so its last events don't reach the handlers during teardown.
                lock (m_devices)
                {
                    foreach (var dev in m_devices)
                    {
                        // Stop any port connect
                        DisconnectEvents(dev);
                        // For RCPP devices that carry an ONVIF companion object, that object is
                        // detached, shut down, disconnected and disposed too.
                        if (dev.OnvifDeviceClass != null && dev.DeviceClassType == DeviceClassType.Rcpp)
                        {
                            DisconnectEvents(dev.OnvifDeviceClass);
                            dev.OnvifDeviceClass.Shutdown = true;
                            dev.OnvifDeviceClass.Disconnect();
                            dev.OnvifDeviceClass.Dispose();
                        }
                        dev.Shutdown = true;
                        dev.Disconnect();
                        dev.Dispose();
                    }
                    m_devices.Clear();
                    m_deviceByIpAddress.Clear();
                    m_deviceByMacAddress.Clear();
                    m_deviceByUrlID.Clear();
                    m_deviceByUrl.Clear();
                    m_deviceByDomainName.Clear();
                }

                m_loadInitialValuesTaskTimer?.Stop();
                m_deviceToCheckDatabaseTimer?.Stop();

                // prevent other tasks to update device data while shutting down
                DeviceManager.m_initialValuesQueue?.Exit();
            }
        }

        #region Add Device(s)

        public static void Add(IDevice device)
        {
            Add(new List<IDevice>() { device });
        }

        /// <summary>
        /// Adds the devices that are not registered yet and indexes each one under every non-empty
        /// key it has. Does nothing after shutdown.
        /// </summary>
        public static void Add(IEnumerable<IDevice> devices)
        {
            if (m_shutdown)
            {
                return;
            }
            lock (m_devices)
            {
                foreach (var device in devices)
                {
                    // A device counts as already present when one with the same URL ID matches by
                    // MAC under GetByKeyAndMacAddress's rules; an empty or all-zero MAC matches
                    // any device under that ID.
                    if (m_deviceByUrlID.GetByKeyAndMacAddress(device.URL.ID, device.MacAddress) == null)
                    {
                        //összegyűjjük az összeset akinek az IP-je megegyezik
                        IEnumerable<IDevice> listDevicesByIP = m_deviceByUrlID.GetList(device.URL.ID);
                        if (listDevicesByIP.Count() > 0)
                        {
                            // Ha egy között is van olyan, aminek nincs MAC címe akkor manual hozzáadott eszkoz
                            if (listDevicesByIP.Any(dev => string.IsNullOrEmpty(dev.MacAddress)))
                            {
                                continue;
                            }
                        }

                        
                        m_devices.Add(device);
                        ConnectEvents(device);
                        // Empty keys are not indexed, so a device without a domain name, for
                        // example, can't be found through GetDeviceByDomainName.
                        if (device.URL.IpAddress.Length > 0)
                        {
                            m_deviceByIpAddress.Add(device.URL.IpAddress, device);

                        }
                        if (device.MacAddress.Length > 0)
                        {
                            m_deviceByMacAddress.Add(device.MacAddress, device);
                        }
                        if (device.URL.ID.Length > 0)
                        {
                            m_deviceByUrlID.Add(device.URL.ID, device);
                        }
                        if (device.URL.URL.Length > 0)
                        {
                            m_deviceByUrl.Add(device.URL.URL, device);
                        }
                        if (device.URL.DomainName.Length > 0)
                        {
                            m_deviceByDomainName.Add(device.URL.DomainName, device);
                        }
                    }
                }
                // In collect mode the whole input sequence, including skipped devices, is stored
                // for SendEventsDeviceAdded and no event is raised now.
                if (m_collectDevicesInsteadOfSendDeviceAddedEvent)
                {
                    lock (m_deviceAddedList)
                    {
                        m_deviceAddedList.AddRange(devices);
                        return;
                    }
                } 
                // The event carries the full input sequence and is raised while the m_devices lock
                // is still held, so handlers run inside that lock.
                if (deviceAdded != null)
                {
                    deviceAdded(devices.ToArray());
                }
               
            }
        }
        /// <summary>
        /// Queues a device for a database check unless it is already waiting, and starts the
        /// one-shot timer so that the batch runs about a second later.
        /// </summary>
        public static void AddDeviceToCheckDatabase(IDevice device)
        {
            if (!m_deviceToCheckDatabase.Contains(device))
            {
                m_deviceToCheckDatabase.Enqueue(device);
                m_deviceToCheckDatabaseTimer.Start();
            }
        }

        #endregion

        #region Remove device(s)

        /// <summary>
        /// Does the work on the GUI thread, through BeginInvoke when called from elsewhere, so in
        /// that case the devices are still registered when this returns.
        /// </summary>
        public static void Remove(IEnumerable<IDevice> devices)
        {
            Action action = () =>
            {
                foreach (var device in devices)
                {
                    // Handlers are detached even during shutdown; after that nothing more is done
                    // because Shutdown has already cleared the collections.
                    DisconnectEvents(device);
                }
                if (m_shutdown)
                {
                    return;
                }
                // deviceRemoved is raised before the devices leave the list and indexes, so
                // handlers can still look them up.
                if (deviceRemoved != null)
                {
                    deviceRemoved(devices.ToArray());
                }
                foreach (var device in devices)
                {
                    lock (m_devices)
                    {
                        m_devices.Remove(device);
                        // Each index removes the device under its current key;
                        // DeviceDictionary.Remove with an empty key scans all entries instead.
                        m_deviceByIpAddress.Remove(device.URL.IpAddress, device);
                        m_deviceByMacAddress.Remove(device.MacAddress, device);
                        m_deviceByUrlID.Remove(device.URL.ID, device);
                        m_deviceByUrl.Remove(device.URL.URL, device);
                        m_deviceByDomainName.Remove(device.URL.DomainName, device);
                    }
                    device.Shutdown = true;
                    device.Dispose();
                }
            };

            if (SynchronizingObject.InvokeRequired)
            {
                SynchronizingObject.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Removal, addition and the deviceReplaced event run together in one GUI-thread action.
        /// Inside it, Remove and Add run at once because the action is already on that thread.
        /// </summary>
        public static void Replace(IDevice oldDevice, IDevice newDevice)
        {

            Action action = () =>
            {
                Remove(oldDevice);
                Add(newDevice);

                if (deviceReplaced != null)
                {
                    deviceReplaced(oldDevice, newDevice);
                }
            };

            if (SynchronizingObject.InvokeRequired)
            {
                SynchronizingObject.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }

        public static void Remove(IDevice device)
        {
            Remove(new IDevice[] { device });
        }

        #endregion
        #region Device Event Handlers
        /// <summary>
        /// When another device already has the new URL and a different IP address, that device
        /// takes the URL and the given device is removed; when the IP is the same nothing changes;
        /// when no device has the URL, the given device takes it.
        /// </summary>
        public static void ReplaceURL(IDevice device, Url newUrl)
        {

            var dev = GetDeviceByUrl(newUrl.URL);

            if (dev != null)
            {
                if (device.URL.IpAddress != dev.URL.IpAddress)
                {
                    dev.SetUrl(newUrl);
                    Remove(device);
                }
            }
            else
            {
                device.SetUrl(newUrl);
            }
        }

        /// <summary>
        /// statusChanged gets two handlers, DeviceIsOnline and StatusChanged. Camera handlers are
        /// removed before being added so that a repeated call doesn't subscribe them twice, which
        /// is not done for the device-level handlers.
        /// </summary>
        public static void ConnectEvents(IDevice device)
        {
            device.statusChanged += new Device.StatusChangedEvent(DeviceIsOnline);
            device.initialValuesReceived += new Device.InitialValuesReceivedEvent(InitialValuesReceived);
            device.statusChanged += new Device.StatusChangedEvent(StatusChanged);
            device.urlChanged += new Device.URLChangedEvent(URLChanged);
            device.propertyChanged += new Action<IDeviceBase, DBProperty>(PropertyChanged);

            foreach (var camera in device.Camera)
            {
                camera.Value.propertiesChanged -= new Action<IDeviceBase, DBProperty[]>(CameraPropertyChanged);
                camera.Value.propertiesChanged += new Action<IDeviceBase, DBProperty[]>(CameraPropertyChanged);
            }
        }
        /// <summary>
        /// Each removal uses a new delegate over the same static method, which .NET treats as equal
        /// to the one added, so the subscription is found and removed.
        /// </summary>
        internal static void DisconnectEvents(IDevice device)
        {
            device.statusChanged -= new Device.StatusChangedEvent(DeviceIsOnline);
            device.initialValuesReceived -= new Device.InitialValuesReceivedEvent(InitialValuesReceived);
            device.statusChanged -= new Device.StatusChangedEvent(StatusChanged);
            device.urlChanged -= new Device.URLChangedEvent(URLChanged);
            device.propertyChanged -= new Action<IDeviceBase, DBProperty>(PropertyChanged);

            foreach (var camera in device.Camera)
            {
                camera.Value.propertiesChanged -= new Action<IDeviceBase, DBProperty[]>(CameraPropertyChanged);
            }
        }

        #endregion
        #region Get Device
        /// <summary>
        /// A device is included when its class type equals any entry of the array; a null array
        /// returns an empty list, and the break stops one device being added twice.
        /// </summary>
        public static IEnumerable<IDevice> GetDeviceList(DeviceClassType[] deviceClassType)
        {
            var devices = new List<IDevice>();
            if (deviceClassType == null)
            {
                return devices;
            }
            lock (m_devices)
            {
                foreach (var dev in m_devices)
                {
                    for (int i = 0; i < deviceClassType.Length; i++)
                    {
                        if (dev.DeviceClassType == deviceClassType[i])
                        {
                            devices.Add(dev);
                            break;
                        }
                    }
                }
            }
            return devices;
        }

        public static IDevice GetDeviceByUrlID(string urlID)
        {
            return m_deviceByUrlID.Get(urlID);
        }
        /// <summary>
        /// Tries the IPv4 address, then IPv6, then the domain name, each followed by ":port" when
        /// the port is non-zero; with port 8080 the keys tried are "&lt;ipv4&gt;:8080",
        /// "&lt;ipv6&gt;:8080" and "&lt;domain&gt;:8080".
        /// </summary>
        public static IDevice GetDeviceByAllPossibleUrlID(IUrl url)
        {
            var port = url.Port != 0 ? ":" + url.Port.ToString() : "";
            var device = GetDeviceByUrlID(url.IpAddressV4 + port);
            if (device != null)
            {
                return device;
            }
            device = GetDeviceByUrlID(url.IpAddressV6 + port);
            if (device != null)
            {
                return device;
            }
            device = GetDeviceByUrlID(url.DomainName + port);
            return device;
        }
        public static IEnumerable<IDevice> GetDeviceListByUrlID(string urlID)
        {
            return m_deviceByUrlID.GetList(urlID);
        }

        public static IDevice GetDeviceByMacAddress(string macAddress)
        {
            return m_deviceByMacAddress.Get(macAddress);
        }

        /// <summary>
        /// Returns the first device with this MAC (case-insensitive) whose URL port equals port, or
        /// null.
        /// </summary>
        public static IDevice GetDeviceByMacAddressAndPort(string macAddress, ushort port)
        {
            var devs = m_deviceByMacAddress.GetList(macAddress);
            foreach (var dev in devs)
            {
                if (dev.URL.Port == port)
                {
                    return dev;
                }
            }
            return null;
        }

        public static IDevice GetDeviceByIpAddress(string ipAddress)
        {
            return m_deviceByIpAddress.Get(ipAddress);
        }

        /// <summary>
        /// A match needs at least one non-zero port; see DeviceDictionary.Get for the rules.
        /// </summary>
        public static IDevice GetDeviceByIpAddress(
            string ipAddress,
            ushort rcppPort,
            ushort httpPort = 0,
            ushort httpsPort = 0)
        {
            return m_deviceByIpAddress.Get(ipAddress, rcppPort, httpPort, httpsPort);
        }

        public static IEnumerable<IDevice> GetDeviceListByIpAddress(
            string ipAddress,
            ushort rcppPort,
            ushort httpPort,
            ushort httpsPort,
            ushort urlPort,
            string urlProtocol
            )
        {
            return m_deviceByIpAddress.GetList(ipAddress, rcppPort, httpPort, httpsPort, urlPort, urlProtocol);
        }

        public static IEnumerable<IDevice> GetDeviceListByIpAddress(string ipAddress)
        {
            return m_deviceByIpAddress.GetList(ipAddress);
        }

        public static IEnumerable<IDevice> GetDeviceListByMacAddress(
            string macAddress,
            ushort rcppPort,
            ushort httpPort,
            ushort httpsPort,
            ushort urlPort,
            string urlProtocol
            )
        {
            return m_deviceByMacAddress.GetList(
                macAddress,
                rcppPort,
                httpPort,
                httpsPort,
                urlPort,
                urlProtocol);
        }

        public static IDevice GetDeviceByIpAndMacAddress(string ipAddress, string macAddress)
        {
            return m_deviceByIpAddress.GetByKeyAndMacAddress(ipAddress, macAddress);
        }
        public static IDevice GetDeviceByUrlIDAndMacAddress(string urlID, string macAddress)
        {
            return m_deviceByUrlID.GetByKeyAndMacAddress(urlID, macAddress);
        }
        /// <summary>
        /// First checks the device under the URL ID for the same port and exactly equal MAC
        /// (case-sensitive here); if that fails, any device with this MAC, compared
        /// case-insensitively through the index, and the same port is returned.
        /// </summary>
        public static IDevice TryGetDeviceByUrlIdOrPortAndMacAddress(Url url, string macAddress)
        {
            var device = m_deviceByUrlID.Get(url.ID);
            if (device != null && device.URL.Port == url.Port && device.MacAddress == macAddress)
            {
                return device;
            }
            var dvices = m_deviceByMacAddress.GetList(macAddress);
            foreach (var dev in dvices)
            {
                if (dev.URL.Port == url.Port)
                    return dev;
            }
            return null;
        }
        public static IDevice GetDeviceByUrl(Url url)
        {
            return m_deviceByUrl.Get(url.URL);
        }

        public static IDevice GetDeviceByUrl(string url)
        {
            return m_deviceByUrl.Get(url);
        }

        public static IDevice GetDeviceByDomainName(string domainName)
        {
            return m_deviceByDomainName.Get(domainName);
        }

        public static IDevice GetDeviceByDomainName(string domainName, ushort port)
        {
            var devices = m_deviceByDomainName.GetList(domainName);
            foreach (var device in devices)
            {
                if (device.URL.Port == port)
                {
                    return device;
                }
            }
            return null;
        }

        public static IEnumerable<IDevice> GetDeviceListByDomainName(string domainName)
        {
            return m_deviceByDomainName.GetList(domainName);
        }

        /// <summary>
        /// Returns a ServerInfo for each registered device whose type belongs to the
        /// storage-manager family.
        /// </summary>
        public static ArrayList GetServerList()
        {
            var servers = new ArrayList();
            lock (m_devices)
            {
                foreach (var dev in m_devices)
                {
                    if (RcppDevice.IsStorageManagerFamilyT(dev.Type))
                    {
                        servers.Add(new ServerInfo(dev));
                    }
                }
            }
            return servers;
        }

        /// <summary>
        /// Adds each device's counters to the values passed in without resetting them first, so
        /// callers must start from zero to get totals.
        /// </summary>
        public static void GetNetIoStat(ref int transmittedCount, ref int receivedCount)
        {
            lock (m_devices)
            {
                foreach (var dev in m_devices)
                {
                    if (dev != null)
                    {
                        transmittedCount += dev.TransmittedCount;
                        receivedCount += dev.ReceivedCount;
                    }
                }
            }
        }

        public static IDevice[] GetDevicesArr()
        {
            lock (m_devices)
            {
                return m_devices.ToArray();
            }
        }

        /// <summary>
        /// Maps a string key to the set of devices that share it. The concurrent dictionary guards
        /// the map itself, while lock(this) guards reading and changing the sets inside it.
        /// </summary>
        public class DeviceDictionary
        {
            private ConcurrentDictionary<string, HashSet<IDevice>> m_deviceDictionary;

            public IEnumerable<KeyValuePair<string, HashSet<IDevice>>> Devices { get { return m_deviceDictionary; } }

            public DeviceDictionary(StringComparer stringComparer)
            {
                m_deviceDictionary = new ConcurrentDictionary<string, HashSet<IDevice>>(stringComparer);
            }
            public DeviceDictionary()
            {
                m_deviceDictionary = new ConcurrentDictionary<string, HashSet<IDevice>>();
            }
            /// <summary>
            /// Called by AddOrUpdate when the key already exists; adds the device to the existing
            /// set under the lock and returns that same set.
            /// </summary>
            private HashSet<IDevice> Update(HashSet<IDevice> list, IDevice device)
            {
                lock (this)
                {
                    if (list == null)
                    {
                        list = new HashSet<IDevice>();
                    }
                    if (!list.Contains(device))
                    {
                        list.Add(device);
                    }
                    return list;
                }
            }
            /// <summary>
            /// Null or empty keys and null devices are ignored, so no entry is ever created for an
            /// empty key.
            /// </summary>
            public void Add(string key, IDevice device)
            {
                if (key == null || key.Length == 0 || device == null)
                {
                    return;
                }
                // adding and updating to the dictionary is thread safe.
                // Race condition can still occur when Update(...) is updating HashSet<IDevice> directly
                m_deviceDictionary.AddOrUpdate(key, new HashSet<IDevice>() { device }, (oldKey, oldValue) => { return Update(oldValue, device); });

            }

            public void Clear()
            {
                m_deviceDictionary.Clear();
            }
            static string invalidMAC = "00-00-00-00-00-00";

            /// <summary>
            /// With a key, the device is removed from that key's set and true is returned, and the
            /// key itself is dropped only when its set is found already empty. With a null or empty
            /// key, all entries are searched and the device is removed from the first set that
            /// holds it.
            /// </summary>
            public bool Remove(string key, IDevice device)
            {
                HashSet<IDevice> list = null;
                if (!string.IsNullOrEmpty(key) && m_deviceDictionary.TryGetValue(key, out list) && list != null)
                {
                    lock (this)
                    {
                        if (list != null && list.Contains(device))
                        {
                            list.Remove(device);
                            return true;
                        }
                        //if list empty remove whole entry
                        if (list == null || list.Count == 0)
                        {
                            return m_deviceDictionary.TryRemove(key, out list);
                        }
                    }
                }
                else
                {
                    bool found = false;
                    KeyValuePair<string, HashSet<IDevice>> pair = new KeyValuePair<string, HashSet<IDevice>>();
                    foreach (var newpair in m_deviceDictionary)
                    {
                        lock (this)
                        {
                            if (newpair.Value != null && newpair.Value.Contains(device))
                            {
                                newpair.Value.Remove(device);
                                pair = newpair;
                                found = true;
                                break;
                            }
                        }
                    }
                    //if list empty remove whole entry
                    if (found)
                    {
                        if (pair.Key != null && pair.Value == null)
                        {
                            if (pair.Value == null || pair.Value.Count == 0)
                            {
                                m_deviceDictionary.TryRemove(pair.Key, out list);
                            }
                        }
                    } 
                    return found;
                }
                return false;
            }

            /// <summary>
            /// Returns one device of the key's set, whichever the set enumerates first, or null for
            /// an empty key, a missing key or an empty set.
            /// </summary>
            public IDevice Get(string key)
            {
                if (key == null || key.Length == 0)
                {
                    return null;
                }
                HashSet<IDevice> devices = null;
                lock (this)
                {
                    if (m_deviceDictionary.TryGetValue(key, out devices))
                    {
                        if (devices.Count == 0)
                        {
                            return null;
                        }
                        return devices.First();
                    }
                }
                return null;

            }

            /// <summary>
            /// Returns the first device under the key whose URL port equals a non-zero port
            /// argument. Example: rcppPort 0, httpPort 80, httpsPort 0 returns a device on port 80;
            /// all three ports zero always return null.
            /// </summary>
            public IDevice Get(
                string key,
                ushort rcppPort,
                ushort httpPort,
                ushort httpsPort)
            {
                if (key == null || key.Length == 0)
                {
                    return null;
                }

                HashSet<IDevice> devices = null;
                lock (this)
                {
                    if (m_deviceDictionary.TryGetValue(key, out devices))
                    {
                        if (devices.Count == 0)
                        {
                            return null;
                        }

                        if (rcppPort == 0 && httpPort == 0 && httpsPort == 0)
                        {
                            return null;
                        }

                        // return first available item 
                        foreach (var d in devices)
                        {
                            if (rcppPort != 0 && d.URL.Port == rcppPort)
                            {
                                return d;
                            }
                            if (httpPort != 0 && d.URL.Port == httpPort)
                            {
                                return d;
                            }
                            if (httpsPort != 0 && d.URL.Port == httpsPort)
                            {
                                return d;
                            }
                        }
                        return null;
                    }
                }
                return null;

            }

            /// <summary>
            /// Returns the device under the key that has this MAC, compared case-insensitively. If
            /// the MAC argument is empty or the all-zero value, or the key holds exactly one device
            /// whose MAC is the all-zero value, the first device is returned without comparing.
            /// </summary>
            public IDevice GetByKeyAndMacAddress(string key, string macAddress)
            {
                if (key == null || key.Length == 0)
                {
                    return null;
                }
                
                HashSet<IDevice> devices = null;
                lock (this)
                {
                    if (m_deviceDictionary.TryGetValue(key, out devices))
                    {
                        if (devices.Count == 0)
                        {
                            return null;
                        }
                        if(
                            macAddress == invalidMAC ||
                            string.IsNullOrEmpty(macAddress) ||
                            (devices.Count == 1 && devices.FirstOrDefault().MacAddress == invalidMAC)
                        ) {
                            return devices.FirstOrDefault();
                        }
                        else
                        {
                            foreach (var d in devices)
                            {
                                if (string.Compare(d.MacAddress, macAddress, true) == 0)
                                {
                                    return d;
                                }
                            }
                        }
                        return null;
                    }
                }
                return null;
            }

            /// <summary>
            /// Keeps the devices under the key whose port equals any of the four port arguments.
            /// When a port argument is 0 and urlProtocol names that protocol, the protocol's
            /// default port from Url.Ports is accepted too; for example httpPort 0 and "http" match
            /// a device on the default HTTP port.
            /// </summary>
            public IEnumerable<IDevice> GetList(
                string key,
                ushort rcppPort,
                ushort httpPort,
                ushort httpsPort,
                ushort urlPort,
                string urlProtocol
                )
            {
                HashSet<IDevice> list = new HashSet<IDevice>();
                if (key == null || key.Length == 0)
                {
                    return list;
                }

                lock (this)
                { 
                    if (m_deviceDictionary.TryGetValue(key, out list))
                    {
                        list = list.Where(
                            (IDevice device) =>
                            {
                                bool have = false;
                                var port = device.URL.Port;
                                have = (port == rcppPort) || (port == httpPort) || (port == httpsPort) || (port == urlPort);
                                if (!have)
                                {
                                    if (rcppPort == 0 && urlProtocol == "rcpp" && port == Url.Ports["rcpp"])
                                    {
                                        have = true;
                                    }
                                    if (httpPort == 0 && urlProtocol == "http" && port == Url.Ports["http"])
                                    {
                                        have = true;
                                    }
                                    if (httpsPort == 0 && urlProtocol == "https" && port == Url.Ports["https"])
                                    {
                                        have = true;
                                    }
                                }
                                return have;
                            }).ToHashSet();
                    }
                    else
                    {
                        list = new HashSet<IDevice>();
                    }
                }
                return list;
            }

            /// <summary>
            /// Returns a new set, so callers can enumerate it while the dictionary changes; empty
            /// for an empty key, a missing key or an empty set.
            /// </summary>
            public IEnumerable<IDevice> GetList(string key)
            {
                HashSet<IDevice> list = new HashSet<IDevice>();
                if (key == null || key.Length == 0)
                {
                    return list;
                }

                HashSet<IDevice> devices = null;
                lock (this)
                {
                    if (m_deviceDictionary.TryGetValue(key, out devices))
                    {
                        if (devices.Count == 0)
                        {
                            return list;
                        }
                        // return all
                        foreach (var d in devices)
                        {
                            list.Add(d);
                        }
                        return list;
                    }
                }
                return list;

            }

            /// <summary>
            /// Moves a device to newKey: nothing happens if it is already there; otherwise Remove
            /// with an empty key takes it out of whatever set holds it, and it is added under
            /// newKey only if it was found, so a device that was never indexed stays unindexed.
            /// </summary>
            public void UpdateKey(string newKey, IDevice device)
            {
                HashSet<IDevice> list = new HashSet<IDevice>();
                if (m_deviceDictionary.TryGetValue(newKey, out list))
                {
                    if (list != null && list.Contains(device))
                    {
                        return;
                    }
                }
                if (Remove("", device))
                {
                    Add(newKey, device);
                }
            }
        }
        #endregion

        #endregion

        #region Initial Values

        #endregion

        #region LoadInitialValues
        /// <summary>
        /// Builds the task on the calling thread and posts it to the initial-values queue; the
        /// result comes later through onTaskFinished.
        /// </summary>
        public static void LoadInitialValues(IEnumerable<IDevice> devices, LoadInitialValuesMode mode, DeviceManager.InitialValuesReceivedEvent onTaskFinished = null, Action progress = null)
        {
            var task = new LoadInitialValuesTask(devices, mode, onTaskFinished, progress);
            m_initialValuesQueue.BeginInvoke(new Action<LoadInitialValuesTask>(LoadInitialValues), task);
        }

        /// <summary>
        /// Removes the task from the open list and reports Succeeded to the callback, on the GUI
        /// thread when called from elsewhere.
        /// </summary>
        private static void OnLoadInitialValueTaskCompleted(LoadInitialValuesTask task)
        {
            m_loadInitialValuesTask.Remove(task);
            if (task.onTaskFinished != null)
            {
                if (SynchronizingObject.InvokeRequired)
                {
                    SynchronizingObject.BeginInvoke(task.onTaskFinished, new object[] { task.Succeeded });
                }
                else
                {
                    task.onTaskFinished(task.Succeeded);
                }
            }
        }

        /// <summary>
        /// Registers the task before asking the devices, so that answers arriving on the same queue
        /// can find it.
        /// </summary>
        private static void LoadInitialValues(LoadInitialValuesTask task)
        {
            m_loadInitialValuesTask.Add(task);
            foreach (var kvp in task.Devices)
            {
                if (kvp.Key != null)
                {
                    switch (task.Mode)
                    {
                        case LoadInitialValuesMode.NewDevicesOlny:
                            // Devices that are not yet complete, not authenticated or are
                            // transcoders are asked for their missing values only; the rest are
                            // counted as successes at once.
                            if (kvp.Key.InitialValuesState != InitialValuesState.Complete ||
                                kvp.Key.Status != DeviceStatus.Authenticated ||
                                kvp.Key.IsTranscoder)
                            {
                                kvp.Key.LoadInitialValues(LoadInitialValuesMode.MissingValuesOnly, m_initialValuesQueue);
                            }
                            else
                            {
                                kvp.Value.Value = 1;
                                task.ReceivedCount++;
                            }
                            break;
                        default:
                            // In other modes every device is asked with the task's own mode and
                            // answers through InitialValuesReceived.
                            kvp.Key.LoadInitialValues(task.Mode, m_initialValuesQueue);
                            break;
                    }
                }
            }
            // Covers the case where no device had to be asked, for example an empty task or all
            // devices already complete, since then no answer would ever finish the task.
            if (task.Done)
            {
                OnLoadInitialValueTaskCompleted(task);
            }
        }

        #endregion

        #region ReloadInitialValues
        /// <summary>
        /// Loads all values again and, when the task ends, successful or not, reloads the device
        /// views on a new thread, aborting a reload still running.
        /// </summary>
        public static void ReloadInitialValues(IEnumerable<IDevice> deviceList)
        {
            LoadInitialValues(deviceList, LoadInitialValuesMode.All, (a) =>
            {
                if (m_reloadGUIThread != null && m_reloadGUIThread.ThreadState == ThreadState.Running)
                {
                    m_reloadGUIThread.Abort();
                }
                m_reloadGUIThread = new Thread(new ThreadStart(ThreadReloadGUI));
                m_reloadGUIThread.Start();
            });
        }

        /// <summary>
        /// For each IP address, groups devices by URL port and marks every device in a group as
        /// ambiguous when the group holds more than one live device; otherwise the duplicate
        /// message is cleared.
        /// </summary>
        public static void CheckDuplicateAddresses()
        {
            foreach (var pair in m_deviceByIpAddress.Devices)
            {
                // Locks the same object that DeviceDictionary uses for lock(this), so the sets of
                // this index can't change while they are grouped.
                lock (m_deviceByIpAddress)
                {
                    var dictAddrPort = new Dictionary<ushort, List<IDevice>>();
                    foreach (var device in pair.Value)
                    {
                        ushort port = device.URL.Port;
                        if (dictAddrPort.ContainsKey(port))
                        {
                            dictAddrPort[port].Add(device);
                        }
                        else
                        {
                            dictAddrPort.Add(port, new List<IDevice>() { device });
                        }
                    }
                    foreach (var device in dictAddrPort)
                    {
                        // A device is live when it is not an UnknownDevice and its ZombieTTL lies
                        // in the range [0, MaxTTL); with one or no live devices on a port, the
                        // message is cleared for all of them.
                        if (device.Value.Count(d => !(d is UnknownDevice) && d.ZombieTTL < d.MaxTTL && d.ZombieTTL >= 0) <= 1)
                        {
                            foreach (var d in device.Value)
                            {
                                d.SetMessage(Device.MessageType.ErrorDuplicateAddress, null);
                            }
                            continue;
                        }
                        foreach (var d in device.Value)
                        {
                            if (CmLog.Active.HasFlag(LoggingCategory.DiscoveryRCPP))
                            {
                                CmLog.Log(LoggingCategory.DiscoveryRCPP, DumpDevice(d));
                            }
                            d.SetMessage(Device.MessageType.ErrorDuplicateAddress, string.Format(Device.tr("Ambiguous device URL {0}."), d.URL.ID));
                        }
                    }
                    dictAddrPort.Clear();
                    dictAddrPort = null;
                }
            }

        }

        /// <summary>
        /// Builds the multi-line log text for an ambiguous device, with URL, MAC, GUID, serial
        /// number and, when present, the XML details.
        /// </summary>
        private static string DumpDevice(IDevice device)
        {
            var str = new System.Text.StringBuilder();
            str.AppendLine("\nAmbiguous device URL");
            str.AppendLine(string.Format("Device ID: \t\t\t\t{0}", device.URL.ID));
            str.AppendLine(string.Format("Device URL: \t\t\t\t\t{0}", device.URL.URL));
            str.AppendLine(string.Format("Device MAC: \t\t\t\t\t{0}", device.MacAddress));
            str.AppendLine(string.Format("Device GUID: \t\t\t\t\t{0}", device.GUID));
            str.AppendLine(string.Format("Device SerialNumber: \t\t\t\t{0}", device.SerialNumber));
            if (device.XmlDeviceDetails != null)
            {
                str.AppendLine(string.Format("Device XmlDeviceDetails.DeviceGUID: \t{0}", device.XmlDeviceDetails.DeviceGUID));
                str.AppendLine(string.Format("Device XmlDeviceDetails.IpAddressV4: \t{0}", device.XmlDeviceDetails.IpAddressV4));
                str.AppendLine(string.Format("Device XmlDeviceDetails.IpAddressV6: \t{0}", device.XmlDeviceDetails.IpAddressV6));
                str.AppendLine(string.Format("Device XmlDeviceDetails.HTTPPort: \t\t{0}", device.XmlDeviceDetails.HTTPPort));
                str.AppendLine(string.Format("Device XmlDeviceDetails.HTTPSPort: \t{0}", device.XmlDeviceDetails.HTTPSPort));
                str.AppendLine(string.Format("Device XmlDeviceDetails.RCPPort: \t\t{0}", device.XmlDeviceDetails.RCPPort));
                str.AppendLine(string.Format("Device XmlDeviceDetails.PhysAddress: \t{0}", device.XmlDeviceDetails.PhysAddress));
                str.AppendLine(string.Format("Device XmlDeviceDetails.DeviceGUID: \t{0}", device.XmlDeviceDetails.DeviceGUID));
            }
            return str.ToString();
        }


        public static bool ContainsDevice(IDevice device)
        {
            return m_devices.Contains(device);
        }

        #endregion

        #region config event handlers

        /// <summary>
        /// Only change replies are handled; other actions of the configuration database are
        /// ignored.
        /// </summary>
        private static void SystemConfigCollection_DBChanged(string srvID, SCDBChangedEventArgs e)
        {
            if (e.Action == SCDBChangedEventArgs.ActionEn.ChangeReplyO)
            {
                DBChangeReply(srvID, e.Xpath, e.Success, e.OTag);
            }
        }


        /// <summary>
        /// Answers the pending request stored in the tag, if it is a ValueOptions, using the xpath
        /// as command ID when none is set; success is sent as a write response and failure as error
        /// -1.
        /// </summary>
        public static void DBChangeReply(string srvID, string xpath, bool success, object oTag)
        {
            ValueOptions vo = oTag as ValueOptions;
            if (vo != null)
            {
                if (string.IsNullOrEmpty(vo.CommandID))
                {
                    vo.CommandID = xpath;
                }

                if (success)
                {
                    vo.IsReadOperation = false; //force write as response
                    vo.SendResponse(null, null);
                }
                else
                {
                    vo.SendError(-1, "");
                }
            }
        }

        #endregion
        #region events
        public static void DeviceIsOnline(IDevice device, DeviceStatus status)
        {
            if (m_shutdown)
            {
                return;
            }
            if (deviceIsOnline != null)
            {
                // Raised for any status other than None, so it fires on each such status change,
                // not only the first.
                if (status != DeviceStatus.None)
                {
                    deviceIsOnline(device);
                }
            }
        }

        /// <summary>
        /// Re-posts itself onto the initial-values queue when called from a device thread, so task
        /// state is changed only there.
        /// </summary>
        private static void InitialValuesReceived(IDevice device, bool succeeded)
        {
            if (m_initialValuesQueue.InvokeRequired)
            {
                m_initialValuesQueue.BeginInvoke(new Action<IDevice, bool>(InitialValuesReceived), device, succeeded);
                return;
            }

            if (m_shutdown)
            {
                return;
            }
            var listTasqToComplete = new List<LoadInitialValuesTask>();
            foreach (var task in m_loadInitialValuesTask)
            {
                // Only the first answer from a device counts for each task; later answers find a
                // non-zero status and are ignored, so ReceivedCount can't exceed the device count.
                if (task.Devices.ContainsKey(device) &&
                    task.Devices[device].Value == 0)
                {
                    task.Devices[device].Value = succeeded ? 1 : -1;
                    task.ReceivedCount++;

                    if (task.Done)
                    {
                        listTasqToComplete.Add(task);
                    }
                    task.progressAction?.Invoke();
                }
            }
            // Finished tasks are completed after the loop because completing removes them from
            // m_loadInitialValuesTask, which can't change while it is being enumerated.
            foreach (var loadedInitialValuesTaskToComplete in listTasqToComplete)
            {
                OnLoadInitialValueTaskCompleted(loadedInitialValuesTaskToComplete);
            }
        }

        private static void StatusChanged(IDevice device, DeviceStatus status)
        {
            if (m_shutdown)
            {
                return;
            }
            Action action = () =>
            {
                if (statusChanged != null)
                {
                    statusChanged(device, status);
                }
            };

            // Off the GUI thread the event is posted only while GlobalState allows invoking;
            // otherwise it is dropped.
            if (SynchronizingObject.InvokeRequired)
            {
                if(GlobalState.Instance.InvokePossibile)
                    SynchronizingObject.BeginInvoke(action, null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Moves the device to its new keys in the four URL-based indexes; the MAC index is handled
        /// in PropertyChanged.
        /// </summary>
        private static void URLChanged(IDevice device)
        {
            lock (m_devices)
            {
                m_deviceByIpAddress.UpdateKey(device.URL.IpAddress, device);
                m_deviceByUrlID.UpdateKey(device.URL.ID, device);
                m_deviceByUrl.UpdateKey(device.URL.URL, device);
                m_deviceByDomainName.UpdateKey(device.URL.DomainName, device);
            }
        }

        private static void PropertyChanged(IDeviceBase source, DBProperty property)
        {
            // The MAC index is updated even during shutdown, before the shutdown check, so it
            // follows the device's current MAC.
            if (property == DBProperty.MacAddress)
            {
                m_deviceByMacAddress.UpdateKey(((IDevice)source).MacAddress, (IDevice)source);
            }
            if (m_shutdown)
            {
                return;
            }
            Action action = () =>
            {
                if (devicePropertyChanged != null)
                {
                    devicePropertyChanged((IDevice)source, property);
                }
            };

            if (SynchronizingObject.InvokeRequired)
            {
                if (GlobalState.Instance.InvokePossibile)
                {
                    SynchronizingObject.BeginInvoke(action, null);
                }
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Raises deviceCameraPropertyChanged once per changed property, on the GUI thread when
        /// needed.
        /// </summary>
        private static void CameraPropertyChanged(IDeviceBase source, DBProperty[] properties)
        {
            Action action = () =>
            {
                foreach (var property in properties)
                {
                    if (deviceCameraPropertyChanged != null)
                    {
                        deviceCameraPropertyChanged((Camera)source, property);
                    }
                }
            };

            if (SynchronizingObject.InvokeRequired)
            {
                if (GlobalState.Instance.InvokePossibile)
                {
                    SynchronizingObject.BeginInvoke(action, null);
                }
            }
            else
            {
                action();
            }
        }

        #endregion
        #region timer events
        /// <summary>
        /// Runs every second on the initial-values queue and counts down every open task.
        /// </summary>
        private static void LoadInitialValuesTaskTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_shutdown)
            {
                return;
            }

            foreach (var task in m_loadInitialValuesTask)
            {
                task.Timeout--;
                if (task.Timeout <= 0)
                {
                    foreach (var devData in task.Devices)
                    {
                        // A timed-out task ends as soon as one device is still pending or failed,
                        // so Succeeded will be false.
                        if (devData.Value.Value <= 0)
                        {
                            if (CmLog.Active.HasFlag(LoggingCategory.System))
                            {
                                CmLog.Log(LoggingType.System, "DeviceManager.LoadInitialValuesTaskTimerElapsed: Timeout, Devices: " + task.Devices.Count);
                            }
                            OnLoadInitialValueTaskCompleted(task);
                            // Returns right away because completing the task removed it from the
                            // list being enumerated, so at most one task is ended per tick and
                            // others continue counting down.
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends at most 100 waiting devices to CheckDatabase per tick and starts the timer again
        /// while devices remain; with 250 queued, batches of 100, 100 and 50 run about a second
        /// apart.
        /// </summary>
        private static void DeviceToCheckDatabaseTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_shutdown || m_deviceToCheckDatabaseTimerActive)
            {
                return;
            }
            m_deviceToCheckDatabaseTimerActive = true;
            var deviceList = new List<IDevice>();
            IDevice dequeueDevice = null;
            var maxDevicesPerOneRequest = 100;
            var numDequeued = 0;
            while (maxDevicesPerOneRequest > 0 && m_deviceToCheckDatabase.TryDequeue(out dequeueDevice))
            {
                deviceList.Add(dequeueDevice);
                numDequeued++;
                maxDevicesPerOneRequest--;
            }
            if (numDequeued > 0)
            {
                // When CheckDatabase returns true, the batch goes back into the queue and is sent
                // again on a later tick.
                if (SystemConfigCollection.CheckDatabase(deviceList))
                {
                    foreach (var device in deviceList)
                    {
                        m_deviceToCheckDatabase.Enqueue(device);
                    }
                }
            }
            m_deviceToCheckDatabaseTimerActive = false;
            if (m_deviceToCheckDatabase.Count > 0)
            {
                m_deviceToCheckDatabaseTimer.Start();
            }
        }
        #endregion
        #region thread events
        /// <summary>
        /// Reloads the Devices and SystemDevices views when the main view resource and each view
        /// exist.
        /// </summary>
        private static void ThreadReloadGUI()
        {
            if (GlobalState.Instance != null)
            {
                var iRxV = GlobalState.Instance.MainViewResource != null ? GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.Devices) : null;
                if (iRxV != null)
                {
                    iRxV.Reload();
                }
                iRxV = GlobalState.Instance.MainViewResource != null ? GlobalState.Instance.MainViewResource.GetIResourceView(CM_Resource.SystemDevices) : null;
                if (iRxV != null)
                {
                    iRxV.Reload();
                }
            }
        }

        /// <summary>
        /// Raises one deviceAdded for all devices collected while
        /// CollectDevicesInsteadOfSendDeviceAddedEvent was set, then clears the list; an empty list
        /// still raises the event with an empty array.
        /// </summary>
        public static void SendEventsDeviceAdded()
        {
            lock (m_deviceAddedList)
            {
                deviceAdded?.Invoke(m_deviceAddedList.ToArray());
                m_deviceAddedList.Clear();
            }
        }
        #endregion
    }
}
