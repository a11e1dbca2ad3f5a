/*
 * An internal callback that receives one AdvHttpClientResponse.
 */
namespace Britetec.VidosLite.ConfigManager.Net
{
    internal delegate void SendResponse( AdvHttpClientResponse response );
}
