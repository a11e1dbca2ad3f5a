/*
 * Keeps a system database open, mirrors its device, device group, pool and storage sections in
 * collections, and reports changes. Connect opens the source and FetchConfig builds the
 * collections. Connection events go to SystemConfigCollection and complete any ConnectAsync tasks.
 * Each change notice from the source rebuilds the affected collections under the shared lock, then
 * is passed on to scDBChanged and SystemConfigCollection. URLs of password-protected devices are
 * cleared in the document between uses and written back around each write, or each read that needs
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// A system database. This base class is the local file database (vdb.xml through
    /// SystemDataFileClient); SystemConfigServer, SystemConfigCBS and FixedRootSystemConfig derive
    /// from it and replace the data source. The collections are built from the database's nodes
    /// and rebuilt whenever the database reports a change below them.
    /// </summary>
    public class SystemConfig : ISystemConfig
    {
        /// <summary>
        /// srvID is the ID of the database that raised the event.
        /// </summary>
        public delegate void SCDBChangedEvent(string srvID, SCDBChangedEventArgs e);
        public delegate void ConnectionStateChangedEvent(string srvID, SCConnectEventArgs result);

        public event SCDBChangedEvent scDBChanged;

        private const string DevicesXPath = "/system/devices";
        private const string DeviceGroupsXPath = "/system/deviceGroups";
        private const string PoolsXPath = "/system/pools";
        private const string StorageXPath = "/system/storage";
        /// <summary>
        /// Written to a missing file on Connect. It holds only the devices node, so the other
        /// collections start over detached empty nodes built by Fetch.
        /// </summary>
        protected const string EmptyDatabase = "<?xml version=\"1.0\" encoding=\"utf-8\"?><system><devices></devices></system>";

        /// <summary>
        /// Shared by every instance and changed only through Interlocked in GetIncrementRuntimeID.
        /// </summary>
        private static int s_runtimeID;

        protected SCDBType m_type = SCDBType.File;
        protected bool m_isRootConfig;
        protected volatile SCDBConnectionStatus m_connectionStatus = SCDBConnectionStatus.Disconnected;
        /// <summary>
        /// Passed to the file client in OpenFile, so both use one lock. SupportsRecursion lets a
        /// thread that already holds it take it again without an exception.
        /// </summary>
        protected readonly ReaderWriterLockSlim m_safetyLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        protected volatile bool m_dbIsOpen;
        protected volatile bool m_isDBInitialized;
        protected bool m_disposed;

        private readonly string m_fileName;
        private SystemDataFileClient m_file;
        /// <summary>
        /// Assigned once per instance at construction, from the shared counter.
        /// </summary>
        private readonly uint m_runtimeID = GetIncrementRuntimeID();
        private readonly VrmLicenseInformation m_noLicenseInformation = new VrmLicenseInformation();
        private readonly List<string> m_childServers = new List<string>();
        /// <summary>
        /// Tasks handed out by ConnectAsync, all completed together by the next connection state
        /// event.
        /// </summary>
        private readonly List<TaskCompletionSource<Config.DbStatus>> m_connectWaiters = new List<TaskCompletionSource<Config.DbStatus>>();

        /// <summary>
        /// Replaced as a whole by Fetch on each rebuild, never updated in place. A reference kept
        /// elsewhere then points at the disposed former collection.
        /// </summary>
        private SCDeviceCollection m_scDeviceCollection = new SCDeviceCollection();
        private SCDeviceGroupCollection m_scDeviceGroupCollection = new SCDeviceGroupCollection();
        private SCPoolsCollection m_scPoolCollection = new SCPoolsCollection();
        private SCStorageCollection m_scStorageCollection = new SCStorageCollection();

        /// <summary>
        /// The file database at fileName, always a root database; null for the databases of the
        /// derived classes, which bring their own source.
        /// </summary>
        public SystemConfig(string fileName)
        {
            // Without a file name, ID stays null and the database is not a root one until a
            // derived class sets these.
            m_fileName = fileName;
            if (fileName != null)
            {
                ID = fileName;
                m_isRootConfig = true;
            }
        }

        protected static string tr(string text)
        {
            return Britetec.Translator.Translate("SystemConfig", text);
        }

        /// <summary>
        /// Runtime IDs are 32 apart, so a tree node can add its level (below 32) to one.
        /// </summary>
        public static uint GetIncrementRuntimeID()
        {
            // Interlocked.Add returns the new total, so the first ID is 32 and the next 64. The
            // int counter wraps on overflow, and the cast then turns negatives into large uint
            // values.
            return (uint)Interlocked.Add(ref s_runtimeID, 32);
        }

        /// <summary>
        /// Reads the id attribute value from an xpath such as /system/devices/device[@id='x']/name.
        /// </summary>
        public static bool GetAttrFromXPath(string xpath, string parentXPath, string nodeName, string attrName, out string value)
        {
            value = string.Empty;
            // Example: xpath /system/devices/device[@id='x']/name, with parent /system/devices,
            // node device and attribute id, gives the prefix /system/devices/device[@id=' and the
            // value x. A path lacking that prefix, or lacking a closing quote and bracket, returns
            // false with an empty value.
            string prefix = parentXPath + "/" + nodeName + "[@" + attrName + "='";
            if (xpath == null || !xpath.StartsWith(prefix))
                return false;

            int end = xpath.IndexOf("']", prefix.Length);
            if (end < 0)
                return false;

            value = xpath.Substring(prefix.Length, end - prefix.Length);
            return true;
        }

        #region Properties

        public string ID { get; protected set; }
        public uint RuntimeID => m_runtimeID;
        public SCDBType Type => m_type;
        public bool IsRootConfig => m_isRootConfig;
        public bool IsDBOpen => m_dbIsOpen;
        public bool IsDBInitialized => m_isDBInitialized;
        public SCDBConnectionStatus ConnectionStatus => m_connectionStatus;
        public ReaderWriterLockSlim SafetyLock => m_safetyLock;
        public List<string> ChildServers => m_childServers;

        public virtual IDevice Device => null;
        /// <summary>
        /// The file name part of the path, e.g. vdb.xml for data/vdb.xml; databases without a file
        /// show their ID.
        /// </summary>
        public virtual string Name => m_fileName != null ? Path.GetFileName(m_fileName) : ID;
        public virtual string IpAddress => string.Empty;
        public virtual string User => string.Empty;
        /// <summary>
        /// False while no file is open.
        /// </summary>
        public virtual bool IsPasswordProtected => m_file != null && m_file.IsPasswordProtected;
        public virtual VrmLicenseInformation VrmLicenseInformation => m_noLicenseInformation;
        public virtual bool IsBackupServer => false;
        public virtual bool IsStorageManagerFamily => false;
        public virtual int ManagedRecordingInstance => 0;
        public virtual bool SupportPools => false;

        /// <summary>
        /// The file database always keeps its groups under /system/deviceGroups; another database
        /// does when it holds that node.
        /// </summary>
        public virtual bool SupportDeviceGroups => m_type == SCDBType.File || GetValueAsNode(DeviceGroupsXPath) != null;

        /// <summary>
        /// Anything short of ReadWrite makes the database read-only, including NoAccess when no
        /// file is open.
        /// </summary>
        public virtual bool ReadOnly => Permissions != SCDBPermissions.ReadWrite;

        protected virtual SCDBPermissions Permissions => m_file != null ? m_file.XmlPermissions : SCDBPermissions.NoAccess;

        public SCDeviceCollection SCDeviceCollection => m_scDeviceCollection;
        public SCDeviceGroupCollection SCDeviceGroupCollection => m_scDeviceGroupCollection;
        public SCPoolsCollection SCPoolCollection => m_scPoolCollection;
        public SCStorageCollection SCStorageCollection => m_scStorageCollection;

        #endregion

        #region Connection

        /// <summary>
        /// Opens the file; a missing file is created empty first.
        /// </summary>
        public virtual void Connect()
        {
            // A second Connect while connected opens nothing; it only completes pending
            // ConnectAsync tasks with Opened.
            if (m_connectionStatus == SCDBConnectionStatus.Connected)
            {
                HandleAlreadyConnected();
                return;
            }

            // An error while opening or subscribing leaves no file and reports OpenError with the
            // exception message, which also completes pending tasks with that status.
            try
            {
                m_file = OpenFile();
                m_file.DatabaseChanged += OnDBChanged;
                m_file.ExternalDatabaseChanged += OnFileChangedByExternal;
            }
            catch (Exception e)
            {
                m_file = null;
                OnDBClosed(Config.DbStatus.OpenError, e.Message);
                return;
            }

            // Reached only when the file opened and both handlers are attached.
            OnDBOpened();
        }

        protected virtual SystemDataFileClient OpenFile()
        {
            // The file is created with EmptyDatabase only when absent; an existing file is never
            // overwritten here.
            if (!File.Exists(m_fileName))
                File.WriteAllText(m_fileName, EmptyDatabase);

            return new SystemDataFileClient(m_fileName, m_safetyLock, false, OnFileWrite);
        }

        /// <summary>
        /// Connects and completes once the database is opened or closed (at once for the file).
        /// </summary>
        public virtual Task<Config.DbStatus> ConnectAsync()
        {
            if (m_dbIsOpen)
                return Task.FromResult(Config.DbStatus.Opened);

            // The waiter is registered before Connect because the file database opens
            // synchronously. A waiter added afterwards would miss that completion and wait for
            // some later event.
            var waiter = new TaskCompletionSource<Config.DbStatus>();
            lock (m_connectWaiters)
                m_connectWaiters.Add(waiter);

            Connect();
            return waiter.Task;
        }

        protected void HandleAlreadyConnected()
        {
            CompleteConnectWaiters(Config.DbStatus.Opened);
        }

        public virtual void Disconnect()
        {
            Close(false);
        }

        /// <summary>
        /// Closes the database; silent sends no close notification.
        /// </summary>
        public virtual void Disconnect(bool silent)
        {
            Close(silent);
        }

        private void Close(bool silent)
        {
            // Taken before CloseDB clears the flag, so the close notice goes out only for a
            // database that really was open.
            bool wasOpen = m_dbIsOpen;
            CloseDB();

            // Without a file, only the flags are reset and no notice is sent.
            if (m_file != null)
            {
                // Pending writes are flushed while the file is still attached, before the handlers
                // are removed and the client disconnected.
                Flush();
                m_file.DatabaseChanged -= OnDBChanged;
                m_file.ExternalDatabaseChanged -= OnFileChangedByExternal;
                m_file.Disconnect();
                m_file = null;

                if (!silent && wasOpen)
                    OnDBClosed(Config.DbStatus.Closed, null);
            }
        }

        private void CloseDB()
        {
            m_dbIsOpen = false;
            m_isDBInitialized = false;
            m_connectionStatus = SCDBConnectionStatus.Disconnected;
        }

        public virtual void Flush(bool force = false)
        {
            m_file?.WriteSync(force);
        }

        public virtual void Dispose()
        {
            // Repeated calls return at once. Disposal closes silently and clears only the device
            // collection.
            if (m_disposed)
                return;

            m_disposed = true;
            Close(true);
            m_scDeviceCollection.Clear();
        }

        protected virtual void OnDBOpened()
        {
            // The collections are built before the flags and the event, so listeners told Opened
            // already see the data. A change notice raised during this fetch triggers no rebuild,
            // since m_dbIsOpen is still false.
            FetchConfig();
            m_dbIsOpen = true;
            m_isDBInitialized = true;
            m_connectionStatus = SCDBConnectionStatus.Connected;
            SendConnectionStateChangedEvent(Config.DbStatus.Opened, null);
        }

        protected void OnDBClosed(Config.DbStatus status, string message)
        {
            CloseDB();
            SendConnectionStateChangedEvent(status, message);
        }

        protected void SendConnectionStateChangedEvent(Config.DbStatus status, string message)
        {
            // Every connection state change goes to SystemConfigCollection first and then settles
            // the ConnectAsync tasks, including on close or error.
            SystemConfigCollection.OnConnectionStateChanged(ID, new SCConnectEventArgs(status, this, m_isRootConfig, message));
            CompleteConnectWaiters(status);
        }

        protected void SendLicenseInfoReadEvent()
        {
            // Repeats the Opened notice, which also settles any tasks waiting at that moment.
            SendConnectionStateChangedEvent(Config.DbStatus.Opened, null);
        }

        private void CompleteConnectWaiters(Config.DbStatus status)
        {
            List<TaskCompletionSource<Config.DbStatus>> waiters;
            lock (m_connectWaiters)
            {
                // Waiters are copied and the list cleared under the lock, then completed outside
                // it, so a waiter added while results are being set belongs to the next event.
                // TrySetResult ignores a task that is already completed.
                waiters = new List<TaskCompletionSource<Config.DbStatus>>(m_connectWaiters);
                m_connectWaiters.Clear();
            }

            foreach (var waiter in waiters)
                waiter.TrySetResult(status);
        }

        #endregion

        #region Collections

        /// <summary>
        /// Builds all collections from the database.
        /// </summary>
        public virtual void FetchConfig(bool checkChildServer = false)
        {
            // Rebuilds all four collections in a fixed order: devices, device groups, pools,
            // storage.
            FetchCollection(SCNodeType.devices);
            FetchCollection(SCNodeType.deviceGroups);
            FetchCollection(SCNodeType.pools);
            FetchCollection(SCNodeType.storage);
        }

        private void FetchCollection(SCNodeType type)
        {
            // Any type other than these four, such as camera, leaves every collection as it is.
            switch (type)
            {
                case SCNodeType.devices:
                    m_scDeviceCollection = Fetch(m_scDeviceCollection, DevicesXPath);
                    break;
                case SCNodeType.deviceGroups:
                    m_scDeviceGroupCollection = Fetch(m_scDeviceGroupCollection, DeviceGroupsXPath);
                    break;
                case SCNodeType.pools:
                    m_scPoolCollection = Fetch(m_scPoolCollection, PoolsXPath);
                    break;
                case SCNodeType.storage:
                    m_scStorageCollection = Fetch(m_scStorageCollection, StorageXPath);
                    break;
            }
        }

        /// <summary>
        /// A new collection over the node at xpath, or over an empty node when the database has
        /// none yet. The former collection is released.
        /// </summary>
        private T Fetch<T>(T old, string xpath) where T : SCElementBase, new()
        {
            XmlElement node = GetValueAsNode(xpath);
            if (node == null)
            {
                // When the node is missing, a detached system element gets an empty child named
                // after the last path step (pools for /system/pools), so the new collection reads
                // an empty section. Neither element is attached to a document tree.
                XmlElement system = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.system]);
                node = SCFactory.Instance.Doc.CreateElement(xpath.Substring(xpath.LastIndexOf('/') + 1));
                system.AppendChild(node);
            }

            T collection = new T();
            collection.Create(node, this, false);
            // The former collection is disposed only after the new one has been built from the
            // node.
            if (old != null && !ReferenceEquals(old, collection))
                old.Dispose();
            return collection;
        }

        /// <summary>
        /// The collection types below a changed xpath; every one for the root.
        /// </summary>
        private static Dictionary<SCNodeType, bool> ChangedCollections(string xpath)
        {
            var changed = new Dictionary<SCNodeType, bool>();
            // An empty path, /system or / marks all four collections; a path matching no prefix
            // gives an empty dictionary.
            if (string.IsNullOrEmpty(xpath) || xpath == "/system" || xpath == "/")
            {
                changed[SCNodeType.devices] = true;
                changed[SCNodeType.deviceGroups] = true;
                changed[SCNodeType.pools] = true;
                changed[SCNodeType.storage] = true;
            }
            else if (xpath.StartsWith(DevicesXPath))
            {
                changed[SCNodeType.devices] = true;
                // A device path that also contains the camera node name adds the camera type.
                // FetchCollection ignores that type, but SystemConfigCollection is told of it.
                if (xpath.Contains("/" + SCUtils.NodeNamesByTypes[SCNodeType.camera]))
                    changed[SCNodeType.camera] = true;
            }
            else if (xpath.StartsWith(DeviceGroupsXPath))
                changed[SCNodeType.deviceGroups] = true;
            else if (xpath.StartsWith(PoolsXPath))
                changed[SCNodeType.pools] = true;
            else if (xpath.StartsWith(StorageXPath))
                changed[SCNodeType.storage] = true;
            return changed;
        }

        /// <summary>
        /// The database changed at xpath: the collections below it are rebuilt, then listeners
        /// learn of the change. Writes come from several threads (each DeviceCreator writes from
        /// the pool): the rebuild holds the database's lock, so the last one sees every write.
        /// </summary>
        protected void OnDBChanged(string xpath, object val)
        {
            var changed = ChangedCollections(xpath);
            // Collections are rebuilt only while the database is open; the events below go out in
            // any case.
            if (m_dbIsOpen)
            {
                m_safetyLock.EnterWriteLock();
                try
                {
                    // URLs cleared in the document are restored first, so the rebuilt devices read
                    // them in full.
                    if (changed.ContainsKey(SCNodeType.devices))
                        RestoreDeviceUrls();
                    foreach (var type in changed.Keys)
                        FetchCollection(type);
                }
                finally
                {
                    m_safetyLock.ExitWriteLock();
                }
            }

            // Listeners get two notices per change, Changed before DataChanged.
            SendDBChangedEvent(SCDBChangedEventArgs.ActionEn.Changed, xpath);
            SendDBChangedEvent(SCDBChangedEventArgs.ActionEn.DataChanged, xpath);

            // A path outside the four sections sends no collective notice.
            if (changed.Count > 0)
                SystemConfigCollection.OnDBCollectiveChanged(ID, changed);
        }

        private void OnFileChangedByExternal(string filename)
        {
            // An external change notice refetches all collections when open, then is reported as
            // ChangedByExternal with an empty path.
            if (m_dbIsOpen)
                FetchConfig();
            SendDBChangedByExternalEvent();
        }

        public void SendDBChangedByExternalEvent()
        {
            SendDBChangedEvent(SCDBChangedEventArgs.ActionEn.ChangedByExternal, string.Empty);
        }

        protected void SendDBChangeReplyEvent(string xpath, bool success)
        {
            SendDBChangedEvent(new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.ChangeReply, xpath, success));
        }

        protected void SendDBChangeReplyOEvent(string xpath, bool success, object oTag)
        {
            SendDBChangedEvent(new SCDBChangedEventArgs(SCDBChangedEventArgs.ActionEn.ChangeReplyO, xpath, success, oTag));
        }

        private void SendDBChangedEvent(SCDBChangedEventArgs.ActionEn action, string xpath)
        {
            SendDBChangedEvent(new SCDBChangedEventArgs(action, xpath));
        }

        private void SendDBChangedEvent(SCDBChangedEventArgs e)
        {
            // Local subscribers hear first, then SystemConfigCollection, both with this database's
            // ID.
            scDBChanged?.Invoke(ID, e);
            SystemConfigCollection.OnSCDBChanged(ID, e);
        }

        /// <summary>
        /// SCDevice clears the URL text of a password-protected device from the file's document
        /// once read (UpdateURL); the URLs are put back before the devices are read again or the
        /// file is written, and cleared again after the write.
        /// </summary>
        private bool OnFileWrite(SystemDataXML.WriteConfigAction action, ISystemDataPriv target)
        {
            // Any action other than Before counts as after the write; both paths return true.
            if (action == SystemDataXML.WriteConfigAction.Before)
            {
                RestoreDeviceUrls();
                return true;
            }

            foreach (SCDevice device in m_scDeviceCollection.Devices)
            {
                XmlNode urlNode = device.DbXML?.SelectSingleNode("url");
                // Only the URL nodes of devices with a non-empty password are overwritten in
                // place. RestoreDeviceUrls later finds them with IsOverwriten.
                if (urlNode != null && device.URL.SecurePassword.Length > 0)
                    urlNode.InnerText.Overwrite();
            }
            return true;
        }

        private void RestoreDeviceUrls()
        {
            foreach (SCDevice device in m_scDeviceCollection.Devices)
            {
                XmlNode urlNode = device.DbXML?.SelectSingleNode("url");
                // Only nodes marked as overwritten are rebuilt from the device's SecureURL.
                // string.Copy gives the node its own string instance rather than the one UseUnsafe
                // passes in.
                if (urlNode != null && urlNode.InnerText.IsOverwriten())
                    device.URL.SecureURL.UseUnsafe(url => urlNode.InnerText = string.Copy(url));
            }
        }

        #endregion

        #region Values

        public virtual string GetValue(string path, string defVal)
        {
            bool ok = false;
            string ret = GetValue(path, ref ok);
            // Any failed read, including when no file is open, yields defVal.
            return ok ? ret : defVal;
        }

        public virtual string GetValue(string path, ref bool ok)
        {
            if (m_file == null)
            {
                ok = false;
                return "";
            }
            string value = m_file.GetElement(path, ref ok);
            // A read that takes in cleared device URLs (UpdateURL) gets them back, as a write does.
            if (value.Contains("&#x0;"))
            {
                m_safetyLock.EnterWriteLock();
                try
                {
                    RestoreDeviceUrls();
                    value = m_file.GetElement(path, ref ok);
                    // After the re-read, the URLs are cleared again the same way a finished write
                    // clears them, so the document keeps no plain URL.
                    OnFileWrite(SystemDataXML.WriteConfigAction.After, m_file);
                }
                finally
                {
                    m_safetyLock.ExitWriteLock();
                }
            }
            return value;
        }

        protected virtual XmlElement GetValueAsNode(string path)
        {
            // Null when no file is open, which SupportDeviceGroups and Fetch treat as a missing
            // node.
            return m_file?.GetElementAsNode(path);
        }

        public virtual ISystemData GetConfigFileRef() => m_file;

        public virtual bool SetValue(string path, string val)
        {
            return SetValue(path, val, null);
        }

        public virtual bool SetValue(string path, string val, object oTag)
        {
            // Returns true once the value is handed to the file; false only when no file is open.
            if (m_file == null)
                return false;

            m_file.SetElement(path, val, oTag);
            return true;
        }

        /// <summary>
        /// Stores val as text: the characters XML reserves are escaped.
        /// </summary>
        public bool SetEscapedValue(string path, string val)
        {
            // Example: a<b is stored as a&lt;b.
            return SetValue(path, SecurityElement.Escape(val));
        }

        public virtual bool RemoveValue(string path)
        {
            return RemoveValue(path, null);
        }

        public virtual bool RemoveValue(string path, object oTag)
        {
            if (m_file == null)
                return false;

            return m_file.RemoveElement(path, oTag);
        }

        /// <summary>
        /// The file database has no license, channel or database checks, so these three methods do
        /// nothing here.
        /// </summary>
        public virtual void SetVrmLicenseInformation(int licensedChannels, int usedChannels)
        {
        }

        public virtual void ReadLicenseInformation()
        {
        }

        public virtual void CheckDatabase(IEnumerable<IDevice> devices = null)
        {
        }

        #endregion

        #region Lookups

        public SCDevice GetDeviceByUrlID(string urlID)
        {
            // Lookups search the device collection as last fetched, so they miss changes that have
            // not been rebuilt yet.
            return m_scDeviceCollection.GetDeviceByUrlID(urlID);
        }

        public SCDevice GetDeviceByMAC(string mac)
        {
            return m_scDeviceCollection.GetDeviceByMAC(mac);
        }

        public bool ContainsChildSystemConfig(string id)
        {
            // Exact, case-sensitive match against the ChildServers list.
            return m_childServers.Contains(id);
        }

        public virtual string GetRemoteID(IEnumerable<IDevice> devices)
        {
            // The file database has no remote ID.
            return string.Empty;
        }

        #endregion

        public override string ToString() => Name;
    }

    /// <summary>
    /// Carries one connection state change: the new status, the database, whether it is a root
    /// database, and an optional error message.
    /// </summary>
    public class SCConnectEventArgs : EventArgs
    {
        public Config.DbStatus Status;
        public ISystemConfig SystemConfig;
        public bool RootSystemConfig;
        public string Message;

        public SCConnectEventArgs(Config.DbStatus status, ISystemConfig systemConfig, bool rootSystemConfig, string message)
        {
            Status = status;
            SystemConfig = systemConfig;
            RootSystemConfig = rootSystemConfig;
            Message = message;
        }
    }
}
