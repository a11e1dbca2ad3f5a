using Britetec.VidosLite.ConfigManager.SystemConfig.Abstractions;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService.ResourceManager;
using Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService.RestManager;
using Britetec.VidosLite.ConfigManager.Helper;
using Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService.WebDAV;
using System.Net;
using System.Management;
using System.Net.NetworkInformation;
using Britetec.VidosLite.ConfigManager.SystemConfig.ConfigService;
using Britetec.VidosLite.ConfigManager.ApplicationFlow;
using Britetec.VidosLite.ConfigManager.Resources.Devices.WebDevice;
using Britetec.VidosLite.ConfigManager.Helper.DataStructures;
using System.Net.Mime;
using Britetec.VidosLite.ConfigManager.SystemConfig.Log;
using Britetec.VidosLite.ConfigManager.RcppTools.Helper;
using net_config2.Resources.Security;
using System.Security.Cryptography.X509Certificates;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices.ConfigService
{
    public class HTTPResponse
    {
        public string Content;
        public ContentType ContentType;
        public HttpStatusCode Status;

        public HTTPResponse(string content, ContentType contentType, HttpStatusCode status)
        {
            this.Content = content;
            this.ContentType = contentType;
            this.Status = status;
        }
    }
}
