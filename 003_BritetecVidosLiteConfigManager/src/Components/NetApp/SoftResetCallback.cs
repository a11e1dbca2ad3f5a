/*
 * Holds one optional delegate that receives soft reset progress as a percentage.
 */
namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public class SoftResetCallback
    {
        public delegate void ProgressCallbackHandler(int percentage);
        public ProgressCallbackHandler progresshandler = null;
    }
}
