/*
 * Answers "custom:" protocol requests; only the web server URL command is implemented. LoadValue
 * builds that URL from the first listener URI and the first web application's virtual path in the
 * startup options, and it answers every other command with an error.
 */
using System;
using System.Linq;
using Garnerex.DormeTra.ConfigManager.Shared;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class CustomProtocolManager : ProtocolManager
    {
        public override string Protocol { get { return "custom:"; } }

        public CustomProtocolManager(IResourceView resourceView) : base(resourceView)
        {

        }

        /// <summary>
        /// Marks the request as a read and records the command id before any answer is sent. If a
        /// step throws, or no URI or web app is configured, the caller still receives "Not ready"
        /// instead of no answer.
        /// </summary>
        public override void LoadValue(string id, ValueOptions vo, IIoTarget target, IDynControl dynControl = null)
        {
            vo.IsReadOperation = true;
            vo.CommandID = id;
            // custom:webserver:url
            if (id == "custom:webserver:url")
            {
                // Becomes true only when SendResponse reports success inside the callback, and it
                // decides whether the fallback is sent.
                bool responsed = false;
                try
                {
                    var serverGroup = MainStartup.Options.WebAppHost.WebServer;
                    if (serverGroup != null && serverGroup.WebApps.Count > 0 && serverGroup.Uris.Count > 0)
                    {
                        string baseUri = serverGroup.Uris.FirstOrDefault().ToString(); // currently, we support the first URI only
                        var webApp = serverGroup.WebApps.FirstOrDefault();
                        var virtualPath = webApp.Value;
                        if (virtualPath != null)
                        {
                            SecureStringTools.Use(virtualPath, (path) =>
                            {
                                if (path == null)
                                {
                                    return;
                                }
                                // Copies the characters passed in by SecureStringTools into a new
                                // string and appends them directly to the base URI with no
                                // separator, so a base URI plus the path "app" gives the base
                                // followed by "app".
                                string str = new string(path.ToCharArray());
                                responsed = vo.SendResponse(baseUri + str);
                            });
                        }
                    }
                }
                catch (Exception)
                {

                }
                if (!responsed)
                {
                    vo.SendResponse("Not ready");
                }
            }
            else
            {
                // error
                vo.SendError(57005, "Command not supported");
            }
        }

    }
}
