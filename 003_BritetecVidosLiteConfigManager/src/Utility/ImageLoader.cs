/*
 * Loads images from the device configuration folder once per file name and returns the cached
 * Image on later calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class ImageLoader
    {
        static Dictionary<string, Image> m_cache = new Dictionary<string, Image>();
        public static Image Get(string file)
        {
            Image retVal;
            if (m_cache.TryGetValue(file, out retVal))
                return retVal;

            try
            {
                retVal = Image.FromFile(Config.GetDeviceConfigPath() + "/" + file);
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.Error, "Error load image " + e.Message);
            }
            // A failed load is logged once and then cached as null, so later calls for that name
            // return null without retrying the file.
            m_cache.Add(file, retVal);
            return retVal;
        }
    }
}
