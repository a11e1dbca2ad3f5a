using System.Net.Http;

namespace Britetec.VidosLite.ConfigManager.Net
{
    /// <summary>
    /// The HTTP client an AdvHttpClient asks for as "experimental" (the storage array's REST
    /// client); it sends through the same handler as HttpCli.
    /// </summary>
    class SocketHttpClient : HttpCli
    {
        public SocketHttpClient(HttpClientHandler handler) : base(handler)
        {
        }
    }
}
