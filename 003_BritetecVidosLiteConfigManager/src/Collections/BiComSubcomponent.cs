/*
 * Holds one subcomponent record (numeric index, name string, family number, version) and builds it
 * from a text line of the form gen4comp[n]Array("NAME",family, version); through the static Parse.
 * Parse finds the bracketed index, then the text between "Array(" and the first ");", splits it on
 * commas into exactly three fields and converts both numbers. Each failure is logged through CmLog
 * and returns null instead of throwing, so callers must check for null.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;
namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class BiComSubcomponent
    {
        #region Variables and Members

        private int m_id;
        private int m_familyID;
        private int m_version;
        private string m_idString = "";

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string IdString
        {
            get { return m_idString; }
            set { m_idString = value; }
        }

        public int FamilyID
        {
            get { return m_familyID; }
            set { m_familyID = value; }
        }

        public int Version
        {
            get { return m_version; }
            set { m_version = value; }
        }  

        #endregion Variables and Members

        /// <summary>
        /// Stores the four values as given; no range or null checks are made here.
        /// </summary>
        public BiComSubcomponent(int id, string idString, int familyID, int version)
        {
            m_id = id;
            m_idString = idString;
            m_familyID = familyID;
            m_version = version;
        }

        /// <summary>
        /// Parse software configuration string. This format has changed two times.
        /// gen4comp[xx]Array("YYY",0xDDDD, 0xDDDDDDDD);   -> Original version
        /// gen4comp[xx]Array("YYY",DDDD, 0xDDDDDDDD);     -> Second version
        /// gen4comp[xx]Array("YYY",DDDD, DDDDDDDD);       -> New version
        /// regarding xx sub component string id; 
        /// YYY sub component string (eg. 'BIOS') , 
        /// DDDD sub component family id (eg 7),
        /// DDDDDDD version (eg 0x00).
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static BiComSubcomponent Parse(string val)
        {
            // gen4comp[10]Array("CAMERARUNTIME",2, 8126464);

            if (val == null || val.Length < 25)
                return null;

            // Each step below either fills one of these or returns null before any object is
            // built.
            int id = 0, familyId = 0, version = 0;
            string idString = "";

            // The marker may sit anywhere in the text; 9 is the length of "gen4comp[" and is added
            // below to reach the first index digit.
            int posStart = val.IndexOf("gen4comp[");
            if (posStart < 0)
            {
                CmLog.Log(LoggingType.General, $"{nameof(BiComSubcomponent)}.{nameof(Parse)}: 'gen4comp[' not found");
                return null;
            }

            // If no ']' follows, IndexOf gives -1, the computed length is negative, Substring
            // throws and the catch returns null; non-numeric text between the brackets fails the
            // same way.
            try
            {
                // The characters between 'gen4comp[' and ']' are read, so an index of 10 yields 10.
                int posIdEnd = val.IndexOf(']', posStart + 9);
                id = Convert.ToInt32(val.Substring(posStart + 9, posIdEnd - (posStart + 9)));
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.General, $"{nameof(BiComSubcomponent)}.{nameof(Parse)}: {e.Message}");
                return null;
            }

            // This search starts at the beginning of the text, not after the index; the 6 added
            // below is the length of "Array(".
            posStart = val.IndexOf("Array(");
            if (posStart < 0)
            {
                CmLog.Log(LoggingType.General, $"{nameof(BiComSubcomponent)}.{nameof(Parse)}: 'Array(' not found");
                return null;
            }

            int posEnd = val.IndexOf(");");
            if (posEnd < 0)
            {
                CmLog.Log(LoggingType.General, $"{nameof(BiComSubcomponent)}.{nameof(Parse)}: ');' not found");
                return null;
            }

            posStart += 6;

            // For gen4comp[10]Array("CAMERARUNTIME",2, 8126464); the slice is "CAMERARUNTIME",2,
            // 8126464, giving three fields; a comma inside the quoted name would give four and
            // fail.
            string[] arr = val.Substring(posStart, posEnd - posStart).Split(',');
            if (arr == null || arr.Length != 3)
            {
                CmLog.Log(LoggingType.General, $"{nameof(BiComSubcomponent)}.{nameof(Parse)}: Wrong number of parameters");
                return null;
            }

            //subcomponent string
            idString = arr[0].Trim('\"');

            //subcomponent family id
            string curPart = arr[1].Trim().Trim('\"');
            try
            {
                // Only a lowercase 0x prefix selects base 16, so 0x07 and 7 both give 7, while
                // 0X07 reaches the decimal branch and fails.
                if (curPart.StartsWith("0x"))
                    familyId = Convert.ToInt32(curPart.Substring(2), 16);
                else
                    familyId = Convert.ToInt32(curPart);
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.General, $"{nameof(BiComSubcomponent)}.{nameof(Parse)}: Error parsing family ID, {e.Message}");
                return null;
            }

            curPart = arr[2].Trim().Trim('\"');
            try
            {
                // A decimal version above int.MaxValue throws and returns null, while an
                // eight-digit hex value with the top bit set comes back negative.
                if (curPart.StartsWith("0x"))
                    version = Convert.ToInt32(curPart.Substring(2), 16);
                else
                    version = Convert.ToInt32(curPart);
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingType.General, $"{nameof(BiComSubcomponent)}.{nameof(Parse)}: Error parsing version, {e.Message}");
                return null;
            }

            // For the example above this yields ID 10, IdString CAMERARUNTIME, FamilyID 2, Version
            // 8126464.
            return new BiComSubcomponent(id, idString, familyId, version);

        }

    }
}
