/*
 * Declares a void callback that reports a success flag together with a StatusInfo.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public delegate void Callback( bool success, StatusInfo statusInfo );
}
