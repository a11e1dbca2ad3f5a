/*
 * Maps camera platform values to the display text shown for them, with a fixed fallback label for
 * any value not listed.
 */
namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    public static class Extensions
    {
        /// <summary>
        /// Called as platform.GuiName(); underscores become dots in the label, so CPP7_3 yields
        /// "CPP 7.3 Camera".
        /// </summary>
        public static string GuiName(this DTPlatform platform)
        {
            switch (platform)
            {
                case DTPlatform.CPP13: return "CPP 13 Camera";
                case DTPlatform.CPP14: return "CPP 14 Camera";
                case DTPlatform.CPP15: return "CPP 15 Camera";
                case DTPlatform.CPP16: return "CPP 16 Camera";
                case DTPlatform.CPP7_3: return "CPP 7.3 Camera";
                case DTPlatform.CPP7: return "CPP 7 Camera";
                case DTPlatform.CPP6: return "CPP 6 Camera";
                case DTPlatform.CPP5: return "CPP 5 Camera";
                case DTPlatform.CPP4: return "CPP 4 Camera";
                case DTPlatform.CPP3: return "CPP 3 Camera";
            }

            // Reached for any value without a case, including integers cast to the enum that match
            // no declared member.
            return "Unknown";
        }
    }
}
