/*
 * Builds HTTP Basic credentials for a device. BasicAuthHeader takes the user name and secure
 * password from the device URL, GetAuthHeader turns them into base64 of "user:password", and the
 * result is kept as a SecureString next to the scheme name. For user "admin" and password "pw" the
 * encoded text is "YWRtaW46cHc=".
 */
using System;
using System.Net;
using System.Text;
using System.Security;
using System.Resources;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
    class AuthHeader
    {
        public String Scheme;
        /// <summary>
        /// This initial SecureString is replaced by the constructor argument.
        /// </summary>
        public SecureString Content = new SecureString();
        public AuthHeader(String scheme, SecureString content)
        {
            Scheme = scheme;
            Content = content;
        }

        public static AuthHeader BasicAuthHeader(IDevice dev)
        {
            string authsecret = GetAuthHeader(dev.URL.Username, dev.URL.SecurePassword);
            // AuthenticationSchemes.Basic.ToString() gives the scheme name "Basic".
            return new AuthHeader(AuthenticationSchemes.Basic.ToString(), SecureStringTools.SecureString(authsecret, true));
        }

        /// <summary>
        /// Returns base64 of "user:password" in UTF-8; with an empty password the user name is
        /// encoded followed by a colon.
        /// </summary>
        public static String GetAuthHeader(String userName, SecureString password)
        {
            var bytes = new byte[0];
            string authString = null;
            // An empty password skips unwrapping the SecureString and yields "user:".
            if (password.Length > 0)
            {
                SecureStringTools.Use(password, pass =>
                {
                    authString = String.Format("{0}:{1}", userName, pass);
                });
            }
            else
            {
                authString = String.Format("{0}:", userName);
            }
            bytes = Encoding.UTF8.GetBytes(authString);
            // Once encoded, the plain text goes to SecureStringTools.Overwrite, and the byte copy
            // is zeroed after the base64 conversion.
            SecureStringTools.Overwrite(authString);
            string secret = Convert.ToBase64String(bytes);
            Array.Clear(bytes, 0, bytes.Length);

            return secret;
        }
    }
}
