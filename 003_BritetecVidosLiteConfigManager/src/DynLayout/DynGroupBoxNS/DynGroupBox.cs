/*
 * Declares a void delegate type whose handlers receive the FormsDynGroupBox involved.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxNS
{
    public delegate void MessageControlButtonOkClickedEvent( FormsDynGroupBox dynGroupBox );
}
