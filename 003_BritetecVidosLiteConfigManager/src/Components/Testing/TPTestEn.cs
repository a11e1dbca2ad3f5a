/*
 * Test actions; None is 0, so the default means no test.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Testing
{
    public enum TPTestEn
    {
        None,
        StartApp,
        StopApp,
        LoadDatabase
    }
}
