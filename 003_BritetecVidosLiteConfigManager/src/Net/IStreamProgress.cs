/*
 * A contract for an object that exposes a settable progress callback taking two long values.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public interface IStreamProgress
    {
        Action<long, long> Progress { get; set; }
    }
}
