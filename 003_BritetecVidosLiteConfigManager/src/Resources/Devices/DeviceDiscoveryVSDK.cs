using Ixdalin.VideoSDK.Device;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Probes a device through a device proxy of the video SDK: connects with the ProgID, takes
    /// the number of video inputs as the cameras, and reports whether the login was accepted.
    /// </summary>
    public class DeviceDiscoveryVSDK : DeviceDiscovery
    {
        private readonly string m_progId;
        private DeviceConnectorClass m_connector;

        public DeviceDiscoveryVSDK(Url url, string progId) : base(url)
        {
            m_progId = progId;
        }

        public override void StartS1()
        {
            m_connector = new DeviceConnectorClass();
            m_connector.ConnectResult += OnConnectResult;
            m_connector.ConnectAsync(m_url.URL, m_progId);
        }

        private void OnConnectResult(ConnectResultEnum result, string url, DeviceProxy proxy)
        {
            m_connector.ConnectResult -= OnConnectResult;
            m_authenticationValid = result != ConnectResultEnum.AuthorizationFailed;
            bool connected = result == ConnectResultEnum.Success || result == ConnectResultEnum.Tunnelled || result == ConnectResultEnum.Reconnected;
            if (connected && proxy != null)
            {
                m_cameraName.Clear();
                for (int i = 1; i <= proxy.VideoInputs.Count; i++)
                    m_cameraName[i] = "Camera " + i;
                proxy.Disconnect();
            }
            SendDoneEvent(connected, connected ? ResultEn.Ok : ResultEn.Error);
        }
    }
}
