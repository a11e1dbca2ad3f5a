/*
 * A contract for objects whose timeout can be reset on demand.
 */
namespace Britetec.VidosLite.ConfigManager.Net
{
    public interface ITimeoutReset
    {
        void ResetTimeout();
    }
}
