namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class CodingTypes
    {
        /// <summary>
        /// Each entry's index must match the numeric value of the same CodingType member.
        /// </summary>
        private static string[] TypeStringList = { "Unknown", "MPEG2", "MPEG4", "H264", "JPEG" };

        public CodingTypes()
        {
        }

        /// <summary>
        /// Get the coding type from an index
        /// </summary>
        /// <param name="type">Index of the type</param> 
        /// <returns>Coding type</returns>
        public static CodingType GetType(int type)
        {
            // Out-of-range indexes, including negative ones, map to Unknown.
            if (type >= 0 && type < TypeStringList.Length)
            {
                return (CodingType)type;
            }

            return CodingType.Unknown;
        }

        /// <summary>
        /// Get the coding type from string
        /// </summary>
        /// <param name="type">Type in string format</param>
        /// <returns>Coding type</returns>
        public static CodingType GetType(string type)
        {
            // The match is exact and case-sensitive. For example, "h264" gives Unknown.
            for (int i = 0; i < TypeStringList.Length; i++)
            {
                if (type == TypeStringList[i])
                    return (CodingType)i;
            }

            return CodingType.Unknown;
        }

        public static string GetTypeString(CodingType type)
        {
            if ((int)type < TypeStringList.Length)
                return TypeStringList[(int)type];

            return "Unknown";
        }

        /// <summary>
        /// Get type as string
        /// </summary>
        /// <param name="type">Integer value of the type</param>
        /// <returns>Type as string</returns>
        public static string GetTypeString(int type)
        {
            if (type >= 0 && type < TypeStringList.Length)
                return TypeStringList[type];

            return "Unknown";
        }

        /// <summary>
        /// Get array of string types
        /// </summary>
        /// <returns>Type as string array</returns>
        public static string[] GetTypeStringList()
        {
            // The shared array itself is returned, so changes by a caller alter every later
            // lookup.
            return TypeStringList;
        }

    }
}
