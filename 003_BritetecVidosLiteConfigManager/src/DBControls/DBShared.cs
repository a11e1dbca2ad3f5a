/*
 * An empty public class whose only member is a constructor that does nothing.
 */
namespace Britetec.VidosLite.ConfigManager.DBControls
{
    public class DBShared
    {
        public DBShared()
        {
        }
    }
}
