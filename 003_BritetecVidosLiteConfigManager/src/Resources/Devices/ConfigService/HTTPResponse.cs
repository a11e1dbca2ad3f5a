/*
 * Holds one reply of the config service: the body text, its MIME content type and the HTTP status
 * code, all set by the constructor and kept as public fields.
 */
using Britetec.VidosLite.ConfigManager.SystemConfig;
using System.Net;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Mime;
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
