/*
 * Configures an OAuth2/OpenID Connect client. The constructor picks the authorization server,
 * falling back to the settings default when none is given. It then sets the realm, client id and
 * scopes, plus a custom-scheme redirect URI that carries a pipe name and a random number, and logs
 * the result. The read-only properties expose these values, with Authority built from server and
 * realm.
 */
using System;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Settings;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class BtUserHub : Oauth2
    {
        private const string pipeName = "obvaria-cm-bt-user-hub-oidcresponse";

        private const string clientID = "YOUR_CLIENT_ID";

        public string ProviderId { get { return "GarnerexId"; } }

        private static Random rnd = new Random();

        public string ClientID { get { return clientID; } }
        /// <summary>
        /// Server and realm are joined directly, so a server string that ends in a slash produces a
        /// double slash before the realm path.
        /// </summary>
        public string Authority { get { return m_authorizationServer + m_realm; } }
        public string ClientSecret { get { return null; } }
        public string Scopes { get { return m_scope; } }
        public string RedirectUri { get { return m_redirectUri; } }

        public BtUserHub(bool remember = false) : this(Settings.Settings.IxdalinRemotePortalAuthServer, remember) { }

        protected override bool LoadProfile { get; set; } = true;

        public BtUserHub(string authServer, bool remember = false)
        {
            if (String.IsNullOrEmpty(authServer))
            {
                // Default
                authServer = Settings.Settings.IxdalinRemotePortalAuthServer;
            }

            // The remember flag is kept in m_storeRefreshToken for the base class to use.
            m_storeRefreshToken = remember;
            m_authorizationServer = authServer;
            m_realm = "/realms/KF-01";
            m_clientID = clientID;
            m_scope = "openid profile email offline_access";
            // Next(1073741823, Int32.MaxValue) returns 1073741823 to 2147483646, so the number
            // always has ten digits; the path segment then differs between instances and becomes
            // the pipe name in the forwarder.
            m_redirectUri = String.Format("btcm://openidc/{0}-{1}/",
                                        pipeName, rnd.Next(1073741823, System.Int32.MaxValue));

            CmLog.Log(LoggingCategory.Oauth2, "BtUserHub created with authority: " + Authority + ", clientID: " + ClientID + ", scope: " + Scopes + ", redirectUri: " + RedirectUri);
        }
    }
}
