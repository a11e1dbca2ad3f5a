/*
 * Connects a configuration model to a remote system-data server on one recording device and keeps
 * that connection in step with the device's status. Connect builds a SystemDataServerClient whose
 * feedback callback either closes the database with a reason or opens it, and opening reads the
 * license block through a device value request that fills VrmLicenseInformation. Device status
 * changes, URL changes, certificate exceptions and DNS results all lead back into Connect or
 * ConnectAsync, while KillServerObject tears the client down on the synchronizing thread. Reads,
 * writes and removals go to the client and fall back to defaults or false while no client exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Threading;

using Britetec.RcpPlus;
using Britetec.SystemData;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DBControls;
using System.Collections.Concurrent;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// Server-backed configuration whose state lives in m_server; it is null whenever there is no
    /// live connection, and every data accessor checks for that.
    /// </summary>
    public class SystemConfigServer : SystemConfig
    {
        private static string tr(string text)
        {
            return Translator.Translate("SystemConfigServer", text);
        }

        RcppDevice m_device;
        VrmLicenseInformation m_vrmLicenseInformation = new VrmLicenseInformation();
        SystemDataServerClient m_server;
        /// <summary>
        /// Last feedback from the server client; Device_propertyChanged reads it so that a
        /// WrongPassword result stops automatic reconnects on authentication.
        /// </summary>
        protected SystemDataServerClient.ServerConnectionFeedbackEnum connectionFeedback;
        private CancellationTokenSource tokenSouce;
        /// <summary>
        /// Status seen at the last status change, after Active has been mapped to Online; repeated
        /// notifications with the same status are ignored.
        /// </summary>
        private DeviceStatus lastStatus;
        public override IDevice Device
        {
            get => m_device;
        }
        public override string Name
        {
            get => m_device.Name;
        }
        public override string IpAddress
        {
            get => m_device.URL.IpAddress;
        }

        public override bool IsPasswordProtected
        {
            // A device counts as protected when its URL carries a non-empty secure password.
            get => m_device != null && m_device.URL.SecurePassword.Length > 0;
        }

        public override VrmLicenseInformation VrmLicenseInformation
        {
            get => m_vrmLicenseInformation;
        }

        public override bool IsBackupServer
        {
            get
            {
                if (m_server == null)
                    return false;

                return m_server.IsBackup;
            }
        }

        public override bool IsStorageManagerFamily
        {
            get => m_device.IsStorageManagerFamily;
        }

        public override int ManagedRecordingInstance => m_device.ManagedRecordingInstance;

        public override bool SupportPools
        {
            get
            {
                // m_supportPools caches the firmware check: -1 means not yet checked, 0 means no,
                // 1 means yes, so the device is queried only once.
                if (m_supportPools < 0)
                    m_supportPools = RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 768) ? 1 : 0;
                return m_supportPools > 0;
            }
        }

        int m_supportPools = -1;
        /// <summary>
        /// Read-only when the base says so or when the server grants anything less than ReadWrite,
        /// which includes having no server at all.
        /// </summary>
        public override bool ReadOnly => base.ReadOnly || Permissions != SCDBPermissions.ReadWrite;

        protected override SCDBPermissions Permissions
        {
            get
            {
                if (m_server == null)
                    return SCDBPermissions.NoAccess;

                return m_server.XmlPermissions;
            }
        }

        /// <summary>
        /// The device's URL ID becomes this configuration's ID, and the constructor links itself
        /// back to the device so the device can find its configuration.
        /// </summary>
        public SystemConfigServer(IDevice device, bool isRootConfig) : base(null)
        {
            m_type = SCDBType.Server;
            m_device = device.RcppDeviceClass;
            m_device.urlChanged += OnUrlChanged;
            m_device.SystemConfig = this;
            m_isRootConfig = isRootConfig;

            if (device != null)
                ID = device.URL.ID;

            ConnectDeviceEvents();
        }

        /// <summary>
        /// Starts an asynchronous reconnect without awaiting it, so the event source is not
        /// blocked.
        /// </summary>
        private void OnUrlChanged(IDevice device)
        {
            var task = ConnectAsync();
        }

        public override void Connect()
        {
            // An already connected instance only hands off to HandleAlreadyConnected and builds no
            // second client.
            if (ConnectionStatus is SCDBConnectionStatus.Connected)
            {
                HandleAlreadyConnected();
                return;
            }

            // When the host is not a usable address but the domain name is valid, the name is
            // resolved first; DnsUpdate_done calls Connect again once resolution succeeds, and
            // until then the status stays Disconnected.
            if (!m_device.URL.IsValidHost && m_device.URL.IsValidDomainName)
            {
                // The device is registered with DeviceManager before resolution starts, if it is
                // not there already.
                if (!DeviceManager.ContainsDevice(m_device))
                    DeviceManager.Add(m_device);

                DnsUpdate.done += DnsUpdate_done;
                DnsUpdate.UpdateHostAddress(m_device.URL.DomainName);
                m_connectionStatus = SCDBConnectionStatus.Disconnected;
                return;
            }
            
            // A pending attempt is left running, so repeated calls do not stack clients.
            if (m_connectionStatus is SCDBConnectionStatus.ConnectPending)
                return;

            // Any other non-disconnected state is torn down first, so at most one client is
            // attached.
            if (m_connectionStatus != SCDBConnectionStatus.Disconnected)
                Disconnect();

            if (m_device.InitialValuesState == InitialValuesState.NotLoaded)
                m_device.LoadInitialValues(LoadInitialValuesMode.All);

            // The status stays ConnectPending until OnServerConnectionFeedback opens or closes the
            // database; the client reports back through that callback.
            m_connectionStatus = SCDBConnectionStatus.ConnectPending;
            m_server = new SystemDataServerClient(m_device.URL, m_safetyLock, OnServerConnectionFeedback);
            m_server.DatabaseChanged += new DatabaseChangedEvent(OnDBChanged);
            m_server.ChangeReply += new SystemDataServerClient.ChangeReplyEvent(OnDBChangeReply);
            m_server.ChangeReplyO += new SystemDataServerClient.ChangeReplyOEvent(OnDBChangeReplyO);
            m_server.ConnectionLost += new SystemDataServerClient.ConnectionLostEvent(OnConnectionLost);
        }

        public override void FetchConfig(bool checkChildServer = false)
        {
            // After the base fetch, server-specific settings such as the managed recording
            // instance are loaded into the device.
            base.FetchConfig(checkChildServer);
            ReadServerSettings();
        }

        public override void Disconnect()
        {
            base.Disconnect();
            // The database is reported Closed before the client is released.
            OnDBClosed(Config.DbStatus.Closed, null);

            if (m_server is not null)
                KillServerObject();
        }

        public override void Disconnect(bool silent)
        {
            base.Disconnect(silent);
            Disconnect();
        }
        /// <summary>
        /// Client teardown must happen on the DeviceManager synchronizing thread; calls from other
        /// threads are re-queued there with BeginInvoke and return at once.
        /// </summary>
        void KillServerObject()
        {
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(KillServerObject), null);
                return;
            }

            m_connectionStatus = SCDBConnectionStatus.Disconnected;
            // Removing the URL handler means later URL changes no longer trigger a reconnect for
            // this instance.
            if (m_device is not null)
                m_device.urlChanged -= OnUrlChanged;

            if (m_server is null)
                return;

            // Removing freshly built delegates works because delegate equality compares target and
            // method, so each matches the handler added in Connect.
            m_server.DatabaseChanged -= new DatabaseChangedEvent(OnDBChanged);
            m_server.ChangeReply -= new SystemDataServerClient.ChangeReplyEvent(OnDBChangeReply);
            m_server.ChangeReplyO -= new SystemDataServerClient.ChangeReplyOEvent(OnDBChangeReplyO);
            m_server.ConnectionLost -= new SystemDataServerClient.ConnectionLostEvent(OnConnectionLost);
            // Logs the client out before dropping the reference; after this, every data accessor
            // falls back to its default.
            m_server.Logout();
            m_server = null;
        }

        public override void Dispose()
        {
            if (m_disposed)
                return;

            base.Dispose();

            DisconnectDeviceEvents();
            KillServerObject();
        }

        /// <summary>
        /// Returns defVal when there is no client, when the server marks the element not found, or
        /// when the lookup throws.
        /// </summary>
        public override string GetValue(string path, string defVal)
        {
            if (m_server is null)
                return defVal;

            try
            {
                bool ok = true;
                // ok comes back false from the client when the path cannot be read.
                var ret = m_server.GetElement(path, ref ok);
                if (!ok)
                    ret = defVal;
                return ret;
            }
            catch
            {
            }

            return defVal;
        }

        protected override XmlElement GetValueAsNode(string path)
        {
            if (m_server is null)
                return null;
            XmlElement retNode = null;
            try
            {
                retNode = m_server.GetElementAsNode(path);
            }
            catch
            {
            }
            return retNode;
        }

        /// <summary>
        /// Same lookup as the default-value overload, but it reports failure through ok and returns
        /// an empty string instead.
        /// </summary>
        public override string GetValue(string path, ref bool ok)
        {
            if (m_server is null)
            {
                ok = false;
                return "";
            }

            try
            {
                string ret = m_server.GetElement(path, ref ok);
                if (!ok)
                    ret = "";
                return ret;
            }
            catch
            {
            }

            return "";
        }

        public override ISystemData GetConfigFileRef() => m_server;

        public override bool SetValue(string path, string val)
        {
            return SetValue(path, val, null);
        }

        public override bool SetValue(string path, string val, object oTag)
        {
            if (m_server is null)
                return false;

            return m_server.SetElement(path, val, oTag);
        }

        public override void SetVrmLicenseInformation(int licensedChannels, int usedChannels)
        {
            m_vrmLicenseInformation.LicensedChannels = licensedChannels;
            m_vrmLicenseInformation.UsedChannels = usedChannels;
        }

        /// <summary>
        /// Writes only into the client's local copy through SetElementLocal, unlike SetValue, which
        /// goes through SetElement with a tag.
        /// </summary>
        public void SetValueExternal(string path, string val)
        {
            if (m_server is null)
                return;

            m_server.SetElementLocal(path, val);
        }

        public override bool RemoveValue(string path)
        {
            if (m_server is null)
                return false;

            return m_server.RemoveElement(path);
        }

        public override bool RemoveValue(string path, object oTag)
        {
            if (m_server is null)
                return false;

            return m_server.RemoveElement(path, oTag);
        }

        /// <summary>
        /// Marks devices whose large LUNs clash with pool restrictions; this runs only when no
        /// device list is passed.
        /// </summary>
        public override void CheckDatabase(IEnumerable<IDevice> devices = null)
        {
            if (devices is not null)
                return;

            // Maps each pool with a numeric ID to its minimum firmware version; pools with
            // non-numeric IDs are left out, so they never trigger a message.
            var droppedPools = new Dictionary<int, int>();
            // read limited pools
            foreach (SCPool scPool in SCPoolCollection.Elements)
            {
                if (Int32.TryParse(scPool.ID, out int poolID))
                    droppedPools[poolID] = scPool.MinFwVersion;
            }
            // set largeLun error for dropped pools
            foreach (SCiSCSI iscsi in SCStorageCollection.Elements)
            {
                // Check target for large LUNs
                bool largeLUNFound = false;
                foreach (SCTarget target in iscsi.Elements)
                {
                    if (target.GetNodeValue("properties/largelun") == "1")
                        largeLUNFound = true;
                }
                // find provider device
                int firmwareMinVersion;
                // An iSCSI storage is flagged only when it has a target with largelun set to 1 and
                // its pool is known with a minimum version below 630. For example, a pool minimum
                // of 600 plus a large-LUN target gives the error, while 700 does not.
                bool dropped = droppedPools.TryGetValue(iscsi.PoolID, out firmwareMinVersion) && largeLUNFound 
                    && firmwareMinVersion < 630;

                var deviceProvider = DeviceManager.GetDeviceByIpAddress(iscsi.ID, 3260);
                // Passing null clears any earlier ErrorLun message, so a device that no longer
                // matches loses the warning.
                deviceProvider?.SetMessage(Resources.Devices.Device.MessageType.ErrorLun,
                    dropped ? tr("Drive contains large LUNs although pool is restricted to 2TB.") : null);
            }
            // find recording machines
            foreach (SCDevice entry in SCDeviceCollection.Elements)
            {
                string firmware = entry.Firmware;
                // Firmware strings that are not exactly 8 characters give 0, which turns the
                // firmware check below off for that device.
                int deviceFirmwareVersion = firmware.Length == 8 ? Ut.ParseInt(firmware, 4) : 0;
                // Flagged when the pool needs newer firmware than the device reports; for example,
                // a minimum of 700 against a device value of 650 sets the message.
                bool droppedFirmware = deviceFirmwareVersion > 0 && droppedPools.TryGetValue(entry.PoolID, out int firmwareMinVersion) && firmwareMinVersion > deviceFirmwareVersion;

                var deviceProvider = DeviceManager.GetDeviceByUrlID(entry.URL.ID);
                deviceProvider?.SetMessage(Resources.Devices.Device.MessageType.ErrorLun,
                    droppedFirmware ? tr("The device firmware does not support large LUNs.") : null);
            }
        }

        public void ReadServerSettings()
        {
            // The value is applied only when the server holds a non-empty string that
            // Convert.ToInt32 accepts; parse errors are ignored and the device keeps its old
            // value.
            string instance = GetValue("/system/config/managedrecordinginstance", "");
            if (instance.Length > 0)
            {
                try
                {
                    int readInstance = Convert.ToInt32(instance);
                    // Creates the details object before the instance is assigned, in case the
                    // device has none yet.
                    if (m_device.XmlDeviceDetails == null)
                    {
                        m_device.XmlDeviceDetails = new XmlDeviceDetails();
                    }
                    m_device.ManagedRecordingInstance = readInstance;
                }
                catch
                {
                }
            }
        }

        public override void ReadLicenseInformation()
        {
            // Asks the device for its status block; the reply arrives in OnLicenseResponse.
            m_device.ReadDeviceValue((OpCode)OpCodes.ReadSRCStatus, 0, new ValueOptions(OnLicenseResponse, null));
        }

        public void ConnectDeviceEvents()
        {
            m_device.propertyChanged += Device_propertyChanged;
            m_device.TLS.CertificateExceptionAdded += TLS_CertificateExceptionAdded;
        }

        /// <summary>
        /// A new certificate exception forces a full disconnect and a fresh connection attempt.
        /// </summary>
        private void TLS_CertificateExceptionAdded()
        {
            Disconnect();
            var task = ConnectAsync();
        }

        private void DisconnectDeviceEvents()
        {
            m_device.propertyChanged -= Device_propertyChanged;
            m_device.TLS.CertificateExceptionAdded -= TLS_CertificateExceptionAdded;
        }

        public override string ToString() => IpAddress;

        void OnLicenseResponse(string id, object val, ValueOptions vo)
        {
            // Only a reply without error and with data resets the counters and parses the bytes,
            // then announces the new license information.
            if (!vo.Error && val is not null)
            {
                m_vrmLicenseInformation.Reset();
                m_vrmLicenseInformation.Parse((byte[])val);
                SendLicenseInfoReadEvent();
            }
        }

        /// <summary>
        /// Retries with delays of 3^request seconds: starting from 1 this waits 3000, 9000 and
        /// 27000 ms, and after the third wait request becomes 4 and the chain stops. Each round
        /// acts only while the device status is Active.
        /// </summary>
        private void CheckOnlineStatus(int request = 1)
        {
            var cts = new CancellationTokenSource();
            // The token source is stored only for request 0, and Device_propertyChanged uses it to
            // cancel pending delays once the device is Online or Authenticated.
            if (request == 0)
            {
                this.tokenSouce = cts;
            }
            
            int delayTime = Convert.ToInt32(Math.Pow(3, request)*1000);
            Task.Delay(delayTime, cts.Token).ContinueWith(t =>
            {
                // A cancelled or failed delay ends the chain without touching the device.
                if (t.IsCanceled || t.Exception != null)
                   return;

                if (this.Device.Status == DeviceStatus.Active)
                {
                    m_device.Reconnect();
                    m_device.Ping(PingProtocolEn.Default);
                    if (++request <= 3)
                    {
                        CheckOnlineStatus(request);
                    }
                }
            });
        }

        private void Device_propertyChanged(IDeviceBase source, DBProperty property)
        {
            if (property != DBProperty.Status)
                return;

            // Locks on this so status changes from several threads are handled one at a time
            // against lastStatus.
            lock(this)
            {
                var status = m_device.Status;
                // Active with no zombie time left is treated as Online, so both statuses lead down
                // the same path.
                if (status == DeviceStatus.Active && m_device.ZombieTTL <= 0)
                    status = DeviceStatus.Online;

                if (lastStatus == status)
                    return;

                lastStatus = status;

                switch (status)
                {
                    case DeviceStatus.Online:
                        {
                            // Cancels any pending online-check retry before reacting to the new
                            // status.
                            tokenSouce?.Cancel();
                            if (m_connectionStatus is SCDBConnectionStatus.Disconnected)
                            {
                                // When Online but not yet connected, only the device link is
                                // restored and its initial values reloaded; the server client is
                                // created later, on Authenticated.
                                m_device.Reconnect();
                                m_device.LoadInitialValues(LoadInitialValuesMode.All);
                            }
                            break;
                        }
                    case DeviceStatus.Authenticated:
                        {
                            tokenSouce?.Cancel();
                            // Connects on authentication unless the last feedback was
                            // WrongPassword, which keeps a rejected password from being sent again
                            // on every status change.
                            if (m_connectionStatus is SCDBConnectionStatus.Disconnected
                                && connectionFeedback != SystemDataServerClient.ServerConnectionFeedbackEnum.WrongPassword)
                            {
                                Connect();
                            }
                            break;
                        }
                }
            }
        }

        private void OnServerConnectionFeedback(SystemDataServerClient serverClient, SystemDataServerClient.ServerConnectionFeedbackEnum status)
        {
            connectionFeedback = status;
            // Failed, WrongPassword and NoAccess each close the database with their own status and
            // return; any other feedback opens it.
            if (status == SystemDataServerClient.ServerConnectionFeedbackEnum.Failed)
            {
                OnDBClosed(Config.DbStatus.VServer, "");
                return;
            }
            else if (status == SystemDataServerClient.ServerConnectionFeedbackEnum.WrongPassword)
            {
                OnDBClosed(Config.DbStatus.NoPrivilege, "");
                return;
            }
            else
            {
                // Checking access permissions        
                SCDBPermissions permissions = Permissions;
                if (permissions == SCDBPermissions.NoAccess)
                {
                    OnDBClosed(Config.DbStatus.NoAccess, "");
                    return;
                }
            }

            // Copies the server's backup flag onto the device before listeners are told the
            // database is open.
            m_device.IsBackupServer = IsBackupServer;

            OnDBOpened();
        }

        protected override void OnDBOpened()
        {
            // The license request is sent before the base raises its opened event; its reply comes
            // back later through OnLicenseResponse.
            ReadLicenseInformation();
            base.OnDBOpened();
        }

        private void OnDBChangeReply(string xpath, bool success)
        {
            SendDBChangeReplyEvent(xpath, success);
        }

        private void OnDBChangeReplyO(string xpath, bool success, object oTag)
        {
            SendDBChangeReplyOEvent(xpath, success, oTag);
        }

        private void OnConnectionLost(string message)
        {
            // Resets the open and initialized flags and the status before teardown, so the
            // listeners notified below see a disconnected instance.
            m_dbIsOpen = false;
            m_isDBInitialized = false;
            m_connectionStatus = SCDBConnectionStatus.Disconnected;

            KillServerObject();
            SendConnectionStateChangedEvent(Config.DbStatus.ConnectionLost, message);
        }

        // feedback in case of domain name as ip address
        private void DnsUpdate_done(string domainName, bool successful)
        {
            // Replies for other domain names are ignored and the handler stays subscribed; a
            // matching reply unsubscribes it first so Connect can subscribe again if needed.
            if (m_device.URL.DomainName == domainName)
            {
                DnsUpdate.done -= DnsUpdate_done;
                if (successful)
                {
                    Connect();
                    return;
                }

                OnDBClosed(Config.DbStatus.UnknownError, "");
            }
        }
    }

    /// <summary>
    /// Holds the license type, remaining days and channel counts parsed from the device status
    /// bytes, plus a running tally of channels in use.
    /// </summary>
    public class VrmLicenseInformation
    {
#pragma warning disable 1591
        public enum LicenceTypeEn { Unknown = 0, DemoVersion = 1, FullVersion = 2, LicenseExpired = 3, AioVersion = 4, GARTEVO = 5 };
#pragma warning restore 1591

        public VrmLicenseInformation.LicenceTypeEn Type
        {
            get => m_licenceType;
        }

        public int RemainingDays
        {
            get => m_remainingDays;
        }

        public int LicensedChannels
        {
            get => m_licensedChannels;
            set => m_licensedChannels = value;
        }

        public int UsedChannels
        {
            get => m_usedChannels;
            set => m_usedChannels = value;
        }

        LicenceTypeEn m_licenceType;
        int m_remainingDays;
        int m_licensedChannels;
        int m_usedChannels;

        /// <summary>
        /// Grants channels only if they fit in the remaining license: with 16 licensed and 10 used,
        /// a request for 6 succeeds and leaves 16 used, while a request for 7 returns false and
        /// changes nothing.
        /// </summary>
        public bool AddUsedChannels(int channelsCount)
        {
            lock (this)
            {
                int availableChannels = m_licensedChannels - m_usedChannels;
                if (channelsCount > availableChannels)
                    return false;
                else
                {
                    m_usedChannels += channelsCount;
                    return true;
                }
            }
        }

        /// <summary>
        /// Clamps at zero, so removing more channels than are in use leaves 0 rather than a
        /// negative count.
        /// </summary>
        public void RemoveUsedChannels(int channelsCount)
        {
            m_usedChannels -= channelsCount;
            if (m_usedChannels < 0)
                m_usedChannels = 0;
        }

        /// <summary>
        /// Clears only the channel counts; type and remaining days keep their values until Parse
        /// overwrites them.
        /// </summary>
        public void Reset()
        {
            m_licensedChannels = 0;
            m_usedChannels = 0;
        }

        public void Parse(byte[] arr)
        {
            // Arrays shorter than 8 bytes are ignored, so after a Reset the channel counts stay at
            // zero.
            if (arr is null || arr.Length < 8)
                return;

            // Byte 0 is the license type, byte 1 is skipped, and bytes 2, 4 and 6 start the 16-bit
            // remaining days, licensed channels and used channels.
            m_licenceType = (LicenceTypeEn)arr[0];
            m_remainingDays = ConvertArray.ToUInt16(arr, 2);
            m_licensedChannels = ConvertArray.ToUInt16(arr, 4);
            m_usedChannels = ConvertArray.ToUInt16(arr, 6);
        }
    }
}
