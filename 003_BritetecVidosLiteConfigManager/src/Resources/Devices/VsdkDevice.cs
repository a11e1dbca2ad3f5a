/*
 * Loads a device's initial values by opening an SDK connection and turning the outcome into a load
 * state and a device status. LoadInitialValues must run first: it creates the connector and hooks
 * OnConnectResult before starting the asynchronous connect. OnConnectResult then sets
 * m_initialValuesState and Status and raises the received event.
 */
using System.ComponentModel;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Ixdalin.VideoSDK.Device;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// A device reached through a device proxy of the video SDK, chosen by its COM ProgID. Loading
    /// the initial values connects the proxy: a connection makes the device Authenticated, a
    /// refused login AuthenticationFailure.
    /// </summary>
    public class VsdkDevice : Device
    {
        /// <summary>
        /// Set by each LoadInitialValues that gets past its checks, and read back in
        /// OnConnectResult to detach the handler.
        /// </summary>
        private DeviceConnectorClass m_connector;

        public VsdkDevice(DeviceType type, string name, Url url)
            : base(type, name, url)
        {
        }

        /// <summary>URL the SDK connects to; a subclass may add a session key.</summary>
        public virtual Url DeviceDiscoveryURL
        {
            get { return URL; }
        }

        public override void LoadInitialValues(LoadInitialValuesMode mode = LoadInitialValuesMode.All, ISynchronizeInvoke sync = null)
        {
            // After shutdown nothing is loaded and no received event is sent.
            if (m_shutdown)
                return;
            // A failed encryption check reports LoadFailed at once without connecting, so
            // listeners still get their event.
            if (!EncryptionPassed())
            {
                m_initialValuesState = InitialValuesState.LoadFailed;
                SendInitialValuesReceivedEvent();
                return;
            }
            m_initialValuesState = InitialValuesState.Loading;
            m_connector = new DeviceConnectorClass();
            m_connector.ConnectResult += OnConnectResult;
            m_connector.ConnectAsync(DeviceDiscoveryURL.URL, m_progID);
        }

        private void OnConnectResult(ConnectResultEnum result, string url, DeviceProxy proxy)
        {
            // Detached first so that this connector's result is handled only once.
            m_connector.ConnectResult -= OnConnectResult;
            switch (result)
            {
                case ConnectResultEnum.Success:
                case ConnectResultEnum.Tunnelled:
                case ConnectResultEnum.Reconnected:
                    // Success, Tunnelled and Reconnected only prove the device accepts the login,
                    // so the proxy is dropped at once.
                    proxy?.Disconnect();
                    m_initialValuesState = InitialValuesState.Complete;
                    Status = DeviceStatus.Authenticated;
                    break;
                case ConnectResultEnum.AuthorizationFailed:
                    m_initialValuesState = InitialValuesState.LoadFailed;
                    Status = DeviceStatus.AuthenticationFailure;
                    break;
                // Every other result counts as unreachable.
                default:
                    m_initialValuesState = InitialValuesState.LoadFailed;
                    Status = DeviceStatus.Unreachable;
                    break;
            }
            // Reached from every branch, so a started connect ends in one received event.
            SendInitialValuesReceivedEvent();
        }
    }
}
