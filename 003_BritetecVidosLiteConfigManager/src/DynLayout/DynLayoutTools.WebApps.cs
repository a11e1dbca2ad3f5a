namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        /// <summary>
        /// Name under which the analytics configuration web app is registered with the web-app host.
        /// </summary>
        public const string WebAppAnalyticsConfiguration = "AnalyticsConfiguration";
    }
}
