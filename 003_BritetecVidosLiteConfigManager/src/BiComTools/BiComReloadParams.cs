/*
 * Parses a comma-separated reload setting into the object to reload and a timeout, which defaults
 * to 1000.
 */
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComReloadParams
    {
        public ReloadObjectEn RObject { get; set; }
        public int Timeout { get; set; } = 1000;
        public BiComReloadParams()
        {

        }
        public BiComReloadParams(string sParams)
        {
            // For example "page,500" gives Page and 500. An unknown first part leaves RObject at
            // its default, and a missing second part keeps 1000.
            string[] parts = sParams.Split(new char[] { ',' });
            if (parts == null || parts.Length == 0)
            {
                return;
            }
            switch(parts[0])
            {
                case "me":
                    RObject = ReloadObjectEn.Me;
                    break;
                case "page":
                    RObject = ReloadObjectEn.Page;
                    break;
            }
            if(parts.Length > 1)
            {
                Timeout = GuardedConvert.ToInt32(parts[1]);
            }
        }
    }
}
