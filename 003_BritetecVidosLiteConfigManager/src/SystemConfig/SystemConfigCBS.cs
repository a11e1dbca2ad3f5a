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

        /// <summary> The portal's sign-in client; none, as the portal is never reached. </summary>
        public Net.Oauth2 OAuth2 => null;

        /// <summary>
        /// Asks the portal for the technical password of an account; done gets the password and
        /// null, or null and an error. The portal is not available, so done gets the error.
        /// </summary>
        public void GetTechnicalPassword(string remoteID, System.Action<string, string> done)
        {
            done(null, tr("The remote portal is not available."));
        }
    }
}
