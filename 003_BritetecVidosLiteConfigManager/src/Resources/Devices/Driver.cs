using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.StoreManagerUI;
using Britetec.VidosLite.ConfigManager.Components.NetApp;
using Britetec.VidosLite.ConfigManager.DynLayout.ESeries;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// The connection of an iSCSI device to its E-Series storage array through the storage SDK.
    /// Execute connects when needed and then runs the request's work (a
    /// Func&lt;IESeriesDevice, bool&gt; in the options' Tag) on a worker thread; a request without
    /// work only connects. The answer goes back through the options, an error with the SDK's text.
    /// </summary>
    public class Driver : IDriver
    {
        private readonly IESeriesDevice m_device = new ESeriesDeviceSY();
        private readonly object m_lock = new object();
        private readonly ISCSIDeviceType m_type;
        private Url m_url;

        public Driver(Url url, ISCSIDeviceType type)
        {
            m_url = url;
            m_type = type;
        }

        /// <summary>The driver of the storage array the device belongs to; null for other devices.</summary>
        public static Driver GetEseriesDriver(IDevice device)
        {
            return (device as IscsiDevice)?.Controller?.Driver as Driver;
        }

        public ConnectionState State { get; private set; } = ConnectionState.Disconnected;

        public DeviceStatus DeviceStatus { get; private set; } = DeviceStatus.Unknown;

        public IReadOnlyCollection<IPortResult> Ports
        {
            get { return State == ConnectionState.Connected ? m_device.getPortInformation() : new List<IPortResult>(); }
        }

        public IESeriesDevice ESeriesDevice
        {
            get { return m_device; }
        }

        public bool AuthenticationFailed()
        {
            return DeviceStatus == DeviceStatus.AuthenticationFailure;
        }

        /// <summary>Takes the new address; the next request connects there.</summary>
        public void UpdateURL(Url url)
        {
            lock (m_lock)
            {
                if (url.URL == m_url.URL && SecureStringTools.IsEqual(url.SecurePassword, m_url.SecurePassword))
                    return;
                m_url = url;
                Disconnect();
            }
        }

        public bool SetChapPassword(string password)
        {
            lock (m_lock)
            {
                return Connect() && m_device.setChapPassword(Password, password);
            }
        }

        public void Execute(ValueOptions vo)
        {
            Task.Run(() =>
            {
                bool ok;
                lock (m_lock)
                {
                    ok = Connect() && (!(vo.Tag is Func<IESeriesDevice, bool> work) || work(m_device));
                }
                if (ok)
                    vo.SendResponse(DeviceStatus);
                else
                    vo.SendError(-1, m_device.getLastError());
            });
        }

        private string Password => SecureStringTools.GetString(m_url.SecurePassword) ?? "";

        private bool Connect()
        {
            if (State == ConnectionState.Connected)
                return true;
            bool connected = m_device.connect(m_url.IpAddress, Password);
            State = connected ? ConnectionState.Connected : ConnectionState.Disconnected;
            DeviceStatus = connected ? DeviceStatus.Authenticated
                : (m_device.getLastError() ?? "").IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0 ? DeviceStatus.AuthenticationFailure
                : DeviceStatus.Unreachable;
            return connected;
        }

        private void Disconnect()
        {
            if (State != ConnectionState.Disconnected)
                m_device.disconnect();
            State = ConnectionState.Disconnected;
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                Disconnect();
                m_device.Dispose();
            }
        }
    }
}
