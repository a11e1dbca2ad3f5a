/*
 * Opens a resource embedded in this assembly, named by putting the API namespace before the given
 * name, and returns false with a null stream when no such resource exists.
 */
namespace Britetec.VidosLite.ConfigManager.API
{
        internal class API
        {
        public static bool TryGetApi(string apiName, out System.IO.Stream stream)
        {
            stream = ra.GetManifestResourceStream("Britetec.VidosLite.ConfigManager.API." + apiName);
            return stream != null;
        }
        public static readonly string AudioAI = "AudioAI.yaml";
        private static System.Reflection.Assembly ra = System.Reflection.Assembly.GetAssembly(typeof(API));
    }
}
