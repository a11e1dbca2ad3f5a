/*
 * Holds the translated placeholder for "<multiple>". It is looked up once in the "DynControl"
 * translation context when the class is first initialized and reused afterwards.
 */
using Britetec.VidosLite.ConfigManager.Logging; 
using Britetec.VidosLite.ConfigManager.Resources.Devices; 
using Britetec.VidosLite.ConfigManager.Resources; 
using Britetec.VidosLite.ConfigManager.RcppTools; 
using Encoding = System.Text.Encoding; 
using Britetec.VidosLite.ConfigManager.Utility; 
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public static class Translations
    {
        static string tr(string text)
        {
            return Translator.Translate("DynControl", text);
        }

        internal static readonly string Multiple = tr("<multiple>");
    }
}
