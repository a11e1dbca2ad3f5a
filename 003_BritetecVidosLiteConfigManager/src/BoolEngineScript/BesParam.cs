/*
 * Holds one named parameter and its list of string values, and writes it back as name(v1,v2).
 * SetBits replaces the values with the one-based positions of the bits set in a number.
 */
using System;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
    public class BesParam
    {
        private string m_name = "";
        private ArrayList m_values = new ArrayList();

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }
        public ArrayList Values
        {
            get
            {
                return m_values;
            }
            set
            {
                m_values = value;
            }
        }

        public BesParam()
        { }

        public BesParam(string name, string val)
        {
            m_name = name;
            m_values.Add(val);
        }

        /// <summary>
        /// Values are joined by commas with no spaces, and an empty list gives "name()".
        /// </summary>
        public string GetSourceCode()
        {
            string ret = m_name + "(";

            int i = 0;
            foreach (string sParam in this.m_values)
            {
                if (i > 0)
                {
                    ret = ret + ",";
                }
                ret = ret + sParam;
                i++;
            }
            return ret + ")";
        }
        /// <summary>
        /// Reads bitmask as a decimal integer and lists the one-based positions of its set bits
        /// among the lowest 16. For example, "5" gives "1" and "3". Text that does not parse gives
        /// an empty list.
        /// </summary>
        private ArrayList GetBits(string bitmask)
        {
            ArrayList ret = new ArrayList();
            int t = 0;

            try
            {
                t = Convert.ToInt32(bitmask);
            }
            catch
            {
                return ret;
            }

            UInt32 mask = 1;

            for (int i = 0; i < 16; i++)
            {
                if ((t & mask) == mask)
                {
                    ret.Add((i + 1).ToString());
                }
                mask = mask << 1;
            }
            return ret;
        }

        /// <summary>
        /// The new list replaces the old one rather than being added to it.
        /// </summary>
        public void SetBits(string value)
        {
            this.Values = GetBits(value);
        }
    }
}
