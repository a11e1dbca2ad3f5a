/*
 * Tracks one Dropbox authentication check: its result status, a URL, a running flag and a counter
 * for URL updates.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class DropboxAuthCheck
    {
        public enum AuthStatusEn
        {
            NotAuthenticated,
            Authenticated,
            AuthenticationSessionTimedOut,
            Failed,
            Unknown = 0xff
        }

        public AuthStatusEn AuthStatus = AuthStatusEn.Unknown;
        public string URL = "";
        public bool Running = false;
        public int UrlSetCnt = 0;
        /// <summary>
        /// Returns every field to the value its initializer gives it.
        /// </summary>
        public void Reset()
        {
            AuthStatus = AuthStatusEn.Unknown;
            this.Running = false;
            this.URL = "";
            this.UrlSetCnt = 0;
        }
    }
}
