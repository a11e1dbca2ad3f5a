using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
    /// <summary>
    /// The remote portal (CBS) database. The portal is a sign-in service that is not part of
    /// this program: this stand-in never opens, so its database stays closed and empty.
    /// </summary>
    public class SystemConfigCBS : SystemConfig
    {
        public SystemConfigCBS() : base(null)
        {
            m_type = SCDBType.CBS;
            ID = "CBS";
            m_isRootConfig = true;
        }

        public override void Connect()
        {
            OnDBClosed(Config.DbStatus.NoAccess, tr("The remote portal is not available."));
        }

        public RemoteDeviceInfo GetDeviceInfo(string macAddress)
        {
            return null;
        }
    }
}
