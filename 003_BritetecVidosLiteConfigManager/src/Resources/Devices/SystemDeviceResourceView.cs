namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;

    using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

    using Britetec.VidosLite.ConfigManager.Controls;
    using Britetec.VidosLite.ConfigManager.Settings;
    using Britetec.VidosLite.ConfigManager.SystemConfig;

    /// <summary>
    /// The Device Config tree.
    /// </summary>
    public class SystemDeviceResourceView : ResourceView
    {
        #region enums
        /// <summary>
        /// Destination of a connection attempt to a system configuration server.
        /// </summary>
        public enum ConnectToServerDest
        {
            None,
            AppArg,
            ConfigServer
        }
        #endregion

        #region fields
        protected IDeviceConfigView m_deviceConfigViewSystemDevices;
        /// <summary>
        /// This field records a pending connection target for ServerLogInTimerEventProcessor, which
        /// resets it to None once it has handled it.
        /// </summary>
        protected ConnectToServerDest m_connectToServerDest;
        protected System.Timers.Timer m_serverLogInTimer;
        protected System.Timers.Timer m_firstNetworkScanDoneTimer;
        #endregion

        #region properties
        public override CM_Resource Resource
        {
            get { return CM_Resource.SystemDevices; }
        }

        public override bool ActiveView
        {
            get { return m_activeView; }
            set
            {
                m_activeView = value;
                if (m_deviceConfigViewSystemDevices != null)
                {
                    // A column change made in the settings takes effect only when the view is
                    // activated, and the flag is cleared so this runs only once.
                    if (Settings.SCTreeViewColumnChanged)
                    {
                        Settings.SCTreeViewColumnChanged = false;
                        FormsSystemDeviceResourceView.UpdateTreeHeaders();
                        SystemConfigCollection.ReconnectRootServer();
                    }

                    m_deviceConfigViewSystemDevices.ActiveView = value;
                    SendFreezeEvent();
                }
            }
        }

        public IDeviceConfigView DeviceConfigViewSystemDevices
        {
            get { return m_deviceConfigViewSystemDevices; }
            set { m_deviceConfigViewSystemDevices = value; }
        }

        public FormsSystemDeviceResourceView FormsSystemDeviceResourceView { get; set; }
        #endregion

        #region methods
        public static string tr(string text) { return Translator.Translate("DeviceResourceView", text); }

        /// <summary>
        /// Connect Events.
        /// </summary>
        protected void ConnectEvents()
        {
            NetworkScanRcpPlusDevices.networkScanDone += NetworkScanDone;
        }

        protected bool m_firstNetworkScan = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDeviceResourceView"/> class.
        /// Constructor.
        /// </summary>
        public SystemDeviceResourceView()
        {
            m_serverLogInTimer = new System.Timers.Timer();
            m_serverLogInTimer.Elapsed += ServerLogInTimerEventProcessor;
            m_serverLogInTimer.Interval = 1000;
            // Both timers raise Elapsed through the DeviceManager synchronizing object.
            m_serverLogInTimer.SynchronizingObject = DeviceManager.SynchronizingObject;

            m_firstNetworkScanDoneTimer = new System.Timers.Timer();
            m_firstNetworkScanDoneTimer.Elapsed += FirstNetworkScanDoneTimerEventProcessor;
            m_firstNetworkScanDoneTimer.Interval = 50;
            m_firstNetworkScanDoneTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
        }

        /// <summary>
        /// Shutdown resource.
        /// </summary>
        public override void Shutdown()
        {
            m_firstNetworkScanDoneTimer.Elapsed -= FirstNetworkScanDoneTimerEventProcessor;
            m_serverLogInTimer.Elapsed -= ServerLogInTimerEventProcessor;

            m_shutdown = true;
            DisconnectEvents();
            m_deviceConfigViewSystemDevices.Shutdown();

            base.Shutdown();
        }

        /// <summary>
        /// Disconnect Events.
        /// </summary>
        protected void DisconnectEvents()
        {
            NetworkScanRcpPlusDevices.networkScanDone -= NetworkScanDone;
            RemoveTreeEvents();
        }

        protected virtual void RemoveTreeEvents()
        {
        }

        /// <summary>
        /// Event that gets fired after the Timer has elapsed.
        /// </summary>
        /// <param name="myObject">The object where the event handler is attached.</param>
        /// <param name="myEventArgs">The event data.</param>
        protected virtual void FirstNetworkScanDoneTimerEventProcessor(Object myObject,
                EventArgs myEventArgs)
        {
            // Both timers are stopped first, so each handler runs only once per Start.
            m_firstNetworkScanDoneTimer.Stop();
            bool autoLogin = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServer", false);

            bool serverBool = Config.GetBoolValue(Config.ConfigFile.AppConfig, "/config/server/connectToServer", false);

            // A ConnectToDbServer command line takes priority over the config settings. If its
            // device is not yet available, the attempt is deferred and retried after a later scan.
            if (Utility.RemoteControl.Command("ConnectToDbServer").Length > 0) // Multi Monitor
            {
                // Create a URL from the Calling Parameter
                Britetec.VidosLite.ConfigManager.RcppTools.Url url =
                    new Britetec.VidosLite.ConfigManager.RcppTools.Url(Utility.RemoteControl.Command("ConnectToDbServer"));
                string serverAddress = url.IpAddress;
                IDevice device = DeviceManager.GetDeviceByIpAddress(serverAddress);
                if (device != null && device.StatusAvailable)
                {
                    device.URL.Username = url.Username;
                    device.URL.SecurePassword = url.SecurePassword;
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                }
                else
                {
                    // This retry is started from NetworkScanDone after a later scan finishes.
                    m_connectToServerDest = ConnectToServerDest.AppArg;
                }
            }
            else if (serverBool)
            {
                m_connectToServerDest = ConnectToServerDest.ConfigServer;
                m_serverLogInTimer.Start();
            }
            else if (autoLogin)
            {
                string systemConfigServerURL =
                    Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerURL", "");
                // The auto-login URL setting is looked up as an IP address, and nothing happens if
                // no scanned device matches it.
                IDevice device = DeviceManager.GetDeviceByIpAddress(systemConfigServerURL);
                if (device != null)
                {
                    device.URL.Username =
                        Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerUser", "");
                    device.URL.Password =
                        Config.GetValue(Config.ConfigFile.AppConfig, "/config/ConfigManager/General/AutoLoginToVIDOSServerPassword", "");
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                }
            }
        }

        /// <summary>
        /// Event that gets fired after the Timer has elapsed.
        /// </summary>
        /// <param name="myObject">The object where the event handler is attached.</param>
        /// <param name="myEventArgs">The event data.</param>
        protected virtual void ServerLogInTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            m_serverLogInTimer.Stop();
            if (m_connectToServerDest == ConnectToServerDest.AppArg)
            {
                m_connectToServerDest = ConnectToServerDest.None;
                // If the command has disappeared by the time of the retry, nothing is done.
                if (Utility.RemoteControl.Command("ConnectToDbServer").Length == 0)
                    return;

                // Create a URL from the Calling Parameter
                Britetec.VidosLite.ConfigManager.RcppTools.Url url =
                    new Britetec.VidosLite.ConfigManager.RcppTools.Url(Utility.RemoteControl.Command("ConnectToDbServer"));
                string serverAddress = url.IpAddress;
                IDevice device = DeviceManager.GetDeviceByIpAddress(serverAddress);
                if (device != null && device.StatusAvailable)
                {
                    device.URL.Username = url.Username;
                    device.URL.SecurePassword = url.SecurePassword;
                    SystemConfigCollection.ReplaceRootServerAndConnect(new SystemConfigServer(device, true), true);
                }
            }
            else if (m_connectToServerDest == ConnectToServerDest.ConfigServer)
            {
                m_connectToServerDest = ConnectToServerDest.None;
                string configServer = Config.GetValue(Config.ConfigFile.AppConfig, "/config/server/serverUrl", "");
                if (configServer.Length == 0)
                    return;

                Britetec.VidosLite.ConfigManager.RcppTools.Url url =
                    new Britetec.VidosLite.ConfigManager.RcppTools.Url(configServer);
                IDevice serverDevice = DeviceManager.GetDeviceByIpAddress(url.IpAddress);
                // With a ConfigServer target this branch only checks the device and returns. It
                // never connects.
                if (serverDevice != null && serverDevice.Type != DeviceType.OCTOPUS_BVE3)
                    return; //R-20684        //REM [2014-09-30] This code is implemented to resolve a problem in case the end user uses teh old configuration servr device and tries to login. Afetr login always a failure message "server not reachable comes up because of the wrong BVE version but the softrware does not communicate further as we have an amount of different BVE3 devices. With this workalound here the failure message does not come up. And after restart it works with the new environment. This workaround can stay as it deletes dified servers after connect if the access is wrong.
            }
        }

        /// <summary>
        /// Update the Network Scan Tree on State Change of a device.
        /// </summary>
        /// <param name="device">The device changed.</param>
        public override void DeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            // Status changes are handled only for devices in the current selection.
            if (!m_targets.Devices.Contains(device))
                return;
            base.DeviceStatusChanged(device, status);

            // Storage-manager devices trigger a full reload only when they become Online or
            // Authenticated.
            if (device.IsStorageManagerFamily)
            {
                if (status == DeviceStatus.Online || status == DeviceStatus.Authenticated)
                {
                    Reload();
                }
            }
        }

        /// <summary>
        /// Supervise Network Scan done fpr hooking on Timer.
        /// </summary>
        protected virtual void NetworkScanDone(IEnumerable<IDevice> devices)
        {
            // Only the first scan starts the startup timer. It runs after 50 ms, so the other
            // devices are applied before any login.
            if (m_firstNetworkScan)
            {
                //Storage Managementsoftware
                //Problem R-19440 resolved by adding a waiting period before logging in or selecting gui.Problem without further timer modifications: If server icon is shown on startup, the rest of the devices are not applied correctly. Bug id R-19056
                m_firstNetworkScan = false;
                m_firstNetworkScanDoneTimer.Start();
            }
            else if (m_connectToServerDest == ConnectToServerDest.AppArg)
            {
                // Later scans retry a deferred command-line connection after 50 ms instead of the
                // default 1000 ms.
                m_serverLogInTimer.Interval = 50;
                m_serverLogInTimer.Start();
            }
        }
        #endregion
    }
}
