/*
 * Gives the shared Oauth2 base class the SST authorization server from settings, plus a fixed
 * realm and client id.
 */
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Components.SecurityAndSafetyThings
{
    public class SstOauth2 : Oauth2
    {
        public SstOauth2()
        {
            m_authorizationServer = Settings.Settings.SSTAuthorizationServerURL;
            m_realm               = "/auth/realms/sast";
            m_clientID            = "pip-external";
        }
    }
}
