/*
 * Plain holder of six public string fields, each set to an empty string so they start out
 * non-null.
 */
namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class SmartCartInfo
    {
        public string Reader = string.Empty;
        public string ATR = string.Empty;

        public string Name = string.Empty;

        public string CSP = string.Empty;
        public string KSP = string.Empty;

        public string DLL = string.Empty;
    }
  }
